/*
 * Draws the player's mecha drones with a single indirect instanced call. Update rebuilds a fixed
 * 256-entry array of instance records from mecha.drones and uploads all of it. Draw then fills a
 * five-int argument buffer and issues the draw with cbuffer_0 bound as _InstBuffer. Destroy
 * releases both GPU buffers.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class MechaDroneRenderer
{
	private GPUOBJECT[] objs_0;

	public Player player;

	public Mecha mecha;

	private ComputeBuffer cbuffer_0;

	private Material mat_0;

	private Mesh mesh_0;

	private ComputeBuffer argBuffer;

	private int[] argArr = new int[5];

	public MechaDroneRenderer(Player _player)
	{
		player = _player;
		mecha = _player.mecha;
		mesh_0 = Configs.builtin.mechaDroneMesh;
		mat_0 = Configs.builtin.mechaDroneMat;
		mat_0.SetBuffer("_InstBuffer", null);
		// Fixed size, so the drone index must stay below 256 for both objs_0 and cbuffer_0.
		objs_0 = new GPUOBJECT[256];
		cbuffer_0 = new ComputeBuffer(256, 32);
		argBuffer = new ComputeBuffer(5, 4, ComputeBufferType.IndirectArguments);
	}

	public void Destroy()
	{
		objs_0 = null;
		if (cbuffer_0 != null)
		{
			cbuffer_0.Release();
			cbuffer_0 = null;
		}
		if (argBuffer != null)
		{
			argBuffer.Release();
			argBuffer = null;
		}
		mat_0.SetBuffer("_InstBuffer", null);
	}

	public void Update()
	{
		if (player == null)
		{
			return;
		}
		// Entries past droneCount stay zero.
		Array.Clear(objs_0, 0, objs_0.Length);
		for (int i = 0; i < mecha.droneCount; i++)
		{
			if (mecha.drones[i].stage > 0)
			{
				Vector3 position = mecha.drones[i].position;
				// objId is the drone index plus one, so 0 marks an inactive drone.
				objs_0[i].objId = (uint)(i + 1);
				objs_0[i].posx = position.x;
				objs_0[i].posy = position.y;
				objs_0[i].posz = position.z;
				// Faces along the drone's heading, with up pointing from the world origin out
				// through the drone's position.
				Quaternion quaternion = Quaternion.LookRotation(mecha.drones[i].forward, position.normalized);
				objs_0[i].rotx = quaternion.x;
				objs_0[i].roty = quaternion.y;
				objs_0[i].rotz = quaternion.z;
				objs_0[i].rotw = quaternion.w;
			}
			else
			{
				objs_0[i].objId = 0u;
				objs_0[i].posx = 0f;
				objs_0[i].posy = 0f;
				objs_0[i].posz = 0f;
				objs_0[i].rotx = 0f;
				objs_0[i].roty = 0f;
				objs_0[i].rotz = 0f;
				objs_0[i].rotw = 0f;
			}
		}
		cbuffer_0.SetData(objs_0);
	}

	public void Draw()
	{
		if (player != null)
		{
			argArr[0] = (int)mesh_0.GetIndexCount(0);
			// The instance count is droneCount, so inactive drones are drawn too, carrying objId 0
			// and zeroed transforms.
			argArr[1] = mecha.droneCount;
			argArr[2] = 0;
			argArr[3] = 0;
			argArr[4] = 0;
			argBuffer.SetData(argArr);
			mat_0.SetBuffer("_InstBuffer", cbuffer_0);
			// Bounds are a 10000-unit cube centred on the origin.
			Graphics.DrawMeshInstancedIndirect(mesh_0, 0, mat_0, new Bounds(Vector3.zero, new Vector3(10000f, 10000f, 10000f)), argBuffer, 0, null, ShadowCastingMode.On, receiveShadows: true, 0);
		}
	}
}
