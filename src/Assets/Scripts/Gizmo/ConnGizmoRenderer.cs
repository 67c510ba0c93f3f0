/*
 * Builds and draws instanced gizmos for belt prebuilds and for the cursor's connection graph.
 * Update clears three per-frame lists, fills them from the factory's prebuild pool and the cursor
 * graph, and copies them into compute buffers. The fourth list, of X signs, persists until
 * ClearXSigns. Draw then writes indirect draw arguments and issues one instanced indirect draw per
 * mesh and material pair, each material reading its instances from "_ObjBuffer". Update must run
 * before Draw in a frame, because Draw takes its instance counts from the list sizes.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

public class ConnGizmoRenderer
{
	/// <summary>
	/// Source of prebuilds and entities; while it is null, Update adds no belt or cursor-graph
	/// instances but still uploads the lists.
	/// </summary>
	public PlanetFactory factory;

	//物品
	private List<ConnGizmoObj> objs_0;
	private ComputeBuffer cbuffer_0;
	private const int maxBufferSize_0 = 1024;

	//传送带
	private List<ConnGizmoObj> objs_1;
	/// <summary>
	/// Belts not placed in objs_0 and the middle points of the cursor graph go here; at most 8192
	/// of them are uploaded.
	/// </summary>
	private ComputeBuffer cbuffer_1;
	private const int maxBufferSize_1 = 1024 * 8;

	//箭头
	private List<ConnGizmoObj> objs_2;
	/// <summary>
	/// Connection arrows: one per linked slot of each belt plus one per cursor-graph segment.
	/// </summary>
	private ComputeBuffer cbuffer_2;
	private const int maxBufferSize_2 = 1024 * 8;

	//物品2
	private List<ConnGizmoObj> objs_3;
	/// <summary>
	/// X signs from AddXSign; unlike the other lists, Update never clears this one.
	/// </summary>
	private ComputeBuffer cbuffer_3;
	private const int maxBufferSize_3 = 1024;

	//材质和网格
	private Material mat_0, mat_1, mat_2, mat_3;
	private Mesh mesh_0, mesh_1, mesh_2, mesh_3;

	//额外网格
	public ConnGizmoGraph cursorGizmoGraph;

	// argbuffer
	private ComputeBuffer argBuffer;

	/// <summary>
	/// Five ints per draw (index count, instance count, start index, base vertex, start instance)
	/// for four draws gives 20 entries.
	/// </summary>
	private int[] argArr = new int[20];

	/// <summary>
	/// Meshes and materials come from slots 0 to 3 of the built-in config, and any buffer still
	/// bound to "_ObjBuffer" on these materials is cleared first.
	/// </summary>
	public ConnGizmoRenderer()
	{
		mesh_0 = Configs.builtin.solidGizmoMeshes[0];
		mesh_1 = Configs.builtin.solidGizmoMeshes[1];
		mesh_2 = Configs.builtin.solidGizmoMeshes[2];
		mesh_3 = Configs.builtin.solidGizmoMeshes[3];

		mat_0 = Configs.builtin.solidGizmoMats[0];
		mat_1 = Configs.builtin.solidGizmoMats[1];
		mat_2 = Configs.builtin.solidGizmoMats[2];
		mat_3 = Configs.builtin.solidGizmoMats[3];

		mat_0.SetBuffer("_ObjBuffer", null);
		mat_1.SetBuffer("_ObjBuffer", null);
		mat_2.SetBuffer("_ObjBuffer", null);
		mat_3.SetBuffer("_ObjBuffer", null);

		objs_0 = new List<ConnGizmoObj>(maxBufferSize_0);
		// The stride is Marshal.SizeOf(ConnGizmoObj), so each GPU element holds exactly one list
		// entry.
		cbuffer_0 = new ComputeBuffer(maxBufferSize_0, Marshal.SizeOf(typeof(ConnGizmoObj)));

		objs_1 = new List<ConnGizmoObj>(maxBufferSize_0);
		cbuffer_1 = new ComputeBuffer(maxBufferSize_1, Marshal.SizeOf(typeof(ConnGizmoObj)));

		objs_2 = new List<ConnGizmoObj>(maxBufferSize_0);
		cbuffer_2 = new ComputeBuffer(maxBufferSize_2, Marshal.SizeOf(typeof(ConnGizmoObj)));

		objs_3 = new List<ConnGizmoObj>(maxBufferSize_0);
		cbuffer_3 = new ComputeBuffer(maxBufferSize_3, Marshal.SizeOf(typeof(ConnGizmoObj)));

		// Indirect-argument buffer of 20 ints that backs the four draws in Draw.
		argBuffer = new ComputeBuffer(20, sizeof(int), ComputeBufferType.IndirectArguments);

		cursorGizmoGraph = new ConnGizmoGraph();
	}

	/// <summary>
	/// Releases the GPU buffers and unbinds them from the materials; afterwards the lists and
	/// buffers are null, so Update, Draw and AddXSign must not be called again.
	/// </summary>
	public void Destroy()
	{
		if (objs_0 != null)
		{
			objs_0.Clear();
			objs_0 = null;
		}
		if (cbuffer_0 != null)
		{
			cbuffer_0.Release();
			cbuffer_0 = null;
		}
		if (objs_1 != null)
		{
			objs_1.Clear();
			objs_1 = null;
		}
		if (cbuffer_1 != null)
		{
			cbuffer_1.Release();
			cbuffer_1 = null;
		}
		if (objs_2 != null)
		{
			objs_2.Clear();
			objs_2 = null;
		}
		if (cbuffer_2 != null)
		{
			cbuffer_2.Release();
			cbuffer_2 = null;
		}
		if (objs_3 != null)
		{
			objs_3.Clear();
			objs_3 = null;
		}
		if (cbuffer_3 != null)
		{
			cbuffer_3.Release();
			cbuffer_3 = null;
		}
		if (argBuffer != null)
		{
			argBuffer.Release();
			argBuffer = null;
		}

		mat_0.SetBuffer("_ObjBuffer", null);
		mat_1.SetBuffer("_ObjBuffer", null);
		mat_2.SetBuffer("_ObjBuffer", null);
		mat_3.SetBuffer("_ObjBuffer", null);
	}

	public void ClearXSigns()
	{
		if (objs_3 != null)
		{
			objs_3.Clear();
		}
	}

	/// <summary>
	/// Queues an X-sign instance drawn with mesh 3 until ClearXSigns empties the list.
	/// </summary>
	public void AddXSign(Vector3 pos, Quaternion rot, float size)
	{
		ConnGizmoObj obj = new ConnGizmoObj();

		obj.pos = pos;
		obj.rot = rot;
		obj.size = 1.0f;
		obj.color = 0U;

		objs_3.Add(obj);
	}

	public void Update()
	{
		// Only the three per-frame lists are rebuilt here; objs_3 keeps its X signs across frames.
		objs_0.Clear();
		objs_1.Clear();
		objs_2.Clear();

		cursorGizmoGraph.UpdatePoints();

		if (factory != null)
		{
			ConnGizmoObj tempObj = new ConnGizmoObj();
			PrebuildData[] prebuildPool = factory.prebuildPool;
			EntityData[] entityPool = factory.entityPool;
			// Index 0 is skipped, and a slot counts as live only when its stored id equals its
			// index, so freed slots are passed over.
			for (int i = 1; i < factory.prebuildCursor; ++i)
			{
				if (prebuildPool[i].id == i)
				{
					ItemProto itemProto = LDB.items.Select(prebuildPool[i].protoId);
					if (itemProto != null)
					{
						int beltSpeed = itemProto.prefabDesc.beltSpeed;
						// Only prefabs with a positive belt speed produce gizmos.
						if (beltSpeed > 0)
						{
							tempObj.pos = prebuildPool[i].pos;
							tempObj.rot = prebuildPool[i].rot;
							tempObj.size = 1.0f;

							// The colour encodes belt speed capped at 3; for example, a speed of 5
							// becomes 3.
							tempObj.color = (uint)beltSpeed;
							if (tempObj.color > 3) tempObj.color = 3;

							//物品
							int tempOutputObjId, tempInputObjId, tempInputOtherObjId, tempOutputOtherObjId;

							// Reads connection slots 0 to 3 of prebuild -i. As the code below uses
							// the returned id, a positive value indexes entityPool, a negative
							// value indexes prebuildPool after negation, and zero adds no arrow.
							factory.ReadObjectConn(-i, 0, out var _, out tempOutputObjId, out var _);

							factory.ReadObjectConn(-i, 1, out var _, out tempInputObjId, out var _);

							factory.ReadObjectConn(-i, 2, out var _, out tempOutputOtherObjId, out var _);

							factory.ReadObjectConn(-i, 3, out var _, out tempInputOtherObjId, out var _);

							// The belt goes to objs_0 (mesh 0) when slot 0 or slot 1 has no link,
							// or when slot 2 has one; otherwise it goes to objs_1 (mesh 1).
							bool hasConnEntity = false;
							if (tempOutputObjId == 0) { hasConnEntity = true; }
							if (tempInputObjId == 0) { hasConnEntity = true; }
							if (tempOutputOtherObjId != 0) { hasConnEntity = true; }
							if (hasConnEntity)
							{
								objs_0.Add(tempObj);
							}
							else
							{
								objs_1.Add(tempObj);
							}

							//箭头
							//output
							tempObj.color = 4;
							// Every arrow from this belt is drawn with colour 4; the next belt
							// iteration overwrites all fields of tempObj again.
							Vector3 tempVec;
							// An arrow starts at its base point, faces along the offset with the
							// base point's direction from the origin as up, and takes the offset
							// length as its size; for example, going from (0,100,0) to (0,100,3)
							// gives size 3 facing +z.
							if (tempOutputObjId > 0)
							{
								tempVec = entityPool[tempOutputObjId].pos - prebuildPool[i].pos;

								tempObj.pos = prebuildPool[i].pos;
								tempObj.rot = Quaternion.LookRotation(tempVec.normalized, tempObj.pos.normalized);
								tempObj.size = tempVec.magnitude;
								objs_2.Add(tempObj);
							}
							else if (tempOutputObjId < 0)
							{
								tempOutputObjId = -tempOutputObjId;
								tempVec = prebuildPool[tempOutputObjId].pos - prebuildPool[i].pos;

								tempObj.pos = prebuildPool[i].pos;
								tempObj.rot = Quaternion.LookRotation(tempVec.normalized, tempObj.pos.normalized);
								tempObj.size = tempVec.magnitude;
								objs_2.Add(tempObj);
							}

							//input
							if (tempInputObjId > 0)
							{
								// Input arrows run from the linked object toward this belt, the
								// reverse of the output arrow.
								tempVec = prebuildPool[i].pos - entityPool[tempInputObjId].pos;

								tempObj.pos = entityPool[tempInputObjId].pos;
								tempObj.rot = Quaternion.LookRotation(tempVec.normalized, tempObj.pos.normalized);
								tempObj.size = tempVec.magnitude;
								objs_2.Add(tempObj);
							}
							else if (tempInputObjId < 0)
							{
								tempInputObjId = -tempInputObjId;

								tempVec = prebuildPool[i].pos - prebuildPool[tempInputObjId].pos;

								tempObj.pos = prebuildPool[tempInputObjId].pos;
								tempObj.rot = Quaternion.LookRotation(tempVec.normalized, tempObj.pos.normalized);
								tempObj.size = tempVec.magnitude;
								objs_2.Add(tempObj);
							}

							//output 2
							if (tempOutputOtherObjId > 0)
							{
								// The slot 2 arrow also runs from the linked object to this belt.
								tempVec = prebuildPool[i].pos - entityPool[tempOutputOtherObjId].pos;

								tempObj.pos = entityPool[tempOutputOtherObjId].pos;
								tempObj.rot = Quaternion.LookRotation(tempVec.normalized, tempObj.pos.normalized);
								tempObj.size = tempVec.magnitude;
								objs_2.Add(tempObj);
							}
							else if (tempOutputOtherObjId < 0)
							{
								tempOutputOtherObjId = -tempOutputOtherObjId;
								tempVec = prebuildPool[i].pos - prebuildPool[tempOutputOtherObjId].pos;

								tempObj.pos = prebuildPool[tempOutputOtherObjId].pos;
								tempObj.rot = Quaternion.LookRotation(tempVec.normalized, tempObj.pos.normalized);
								tempObj.size = tempVec.magnitude;
								objs_2.Add(tempObj);
							}

							//input 2
							if (tempInputOtherObjId > 0)
							{
								tempVec = prebuildPool[i].pos - entityPool[tempInputOtherObjId].pos;

								tempObj.pos = entityPool[tempInputOtherObjId].pos;
								tempObj.rot = Quaternion.LookRotation(tempVec.normalized, tempObj.pos.normalized);
								tempObj.size = tempVec.magnitude;
								objs_2.Add(tempObj);
							}
							else if (tempInputOtherObjId < 0)
							{
								tempInputOtherObjId = -tempInputOtherObjId;
								tempVec = prebuildPool[i].pos - prebuildPool[tempInputOtherObjId].pos;

								tempObj.pos = prebuildPool[tempInputOtherObjId].pos;
								tempObj.rot = Quaternion.LookRotation(tempVec.normalized, tempObj.pos.normalized);
								tempObj.size = tempVec.magnitude;
								objs_2.Add(tempObj);
							}
						}
					}
				}
			}


			//额外箭头图像
			for (int i = 0; i < cursorGizmoGraph.pointCount; ++i)
			{
				// Cursor-graph points at the origin count as empty and are skipped; this loop only
				// runs while a factory is set.
				if (cursorGizmoGraph.pointsCurrent[i] == Vector3.zero)
				{
					continue;
				}

				tempObj.pos = cursorGizmoGraph.pointsCurrent[i];
				tempObj.rot = Quaternion.FromToRotation(Vector3.up, cursorGizmoGraph.pointsCurrent[i].normalized);
				tempObj.color = cursorGizmoGraph.colors[i];
				tempObj.size = 1.0f;
				// The first and last points use mesh 0, and the points in between use mesh 1.
				if (i == 0 || i == cursorGizmoGraph.pointCount - 1)
				{
					objs_0.Add(tempObj);
				}
				else
				{
					objs_1.Add(tempObj);
				}

				//箭头
				if (i < cursorGizmoGraph.pointCount - 1)
				{
					// A segment arrow to the next point is drawn unless that point is empty; it
					// takes point i's colour, or 0 when the next point's colour is 0.
					if (cursorGizmoGraph.pointsCurrent[i + 1] == Vector3.zero)
					{
						continue;
					}

					Vector3 tempVec = cursorGizmoGraph.pointsCurrent[i + 1] - cursorGizmoGraph.pointsCurrent[i];
					tempObj.rot = Quaternion.LookRotation(tempVec.normalized, cursorGizmoGraph.pointsCurrent[i].normalized);
					tempObj.color = cursorGizmoGraph.colors[i];
					if (cursorGizmoGraph.colors[i + 1] == 0) tempObj.color = 0;
					tempObj.size = tempVec.magnitude;
					objs_2.Add(tempObj);
				}
			}
		}

		// objs_1 and objs_2 are clipped to their 8192-element capacity on upload, while objs_0 and
		// objs_3 are uploaded whole.
		cbuffer_0.SetData(objs_0);
		cbuffer_1.SetData(objs_1, 0, 0, objs_1.Count < cbuffer_1.count ? objs_1.Count : cbuffer_1.count);
		cbuffer_2.SetData(objs_2, 0, 0, objs_2.Count < cbuffer_2.count ? objs_2.Count : cbuffer_2.count);
		cbuffer_3.SetData(objs_3);
	}

	/// <summary>
	/// Fills one argument block per mesh from submesh 0's index count and the current list size,
	/// then binds each buffer to its material and draws.
	/// </summary>
	public void Draw()
	{
		argArr[0] = (int)mesh_0.GetIndexCount(0);
		argArr[1] = objs_0.Count;
		argArr[2] = 0;
		argArr[3] = 0;
		argArr[4] = 0;
		argArr[5] = (int)mesh_1.GetIndexCount(0);
		argArr[6] = objs_1.Count;
		argArr[7] = 0;
		argArr[8] = 0;
		argArr[9] = 0;
		argArr[10] = (int)mesh_2.GetIndexCount(0);
		argArr[11] = objs_2.Count;
		argArr[12] = 0;
		argArr[13] = 0;
		argArr[14] = 0;
		argArr[15] = (int)mesh_3.GetIndexCount(0);
		argArr[16] = objs_3.Count;
		argArr[17] = 0;
		argArr[18] = 0;
		argArr[19] = 0;
		argBuffer.SetData(argArr);

		mat_0.SetBuffer("_ObjBuffer", cbuffer_0);
		mat_1.SetBuffer("_ObjBuffer", cbuffer_1);
		mat_2.SetBuffer("_ObjBuffer", cbuffer_2);
		mat_3.SetBuffer("_ObjBuffer", cbuffer_3);
		// The 10000-unit bounds around the origin keep these draws from being culled.
		Graphics.DrawMeshInstancedIndirect(mesh_0, 0, mat_0, new Bounds(Vector3.zero, new Vector3(10000, 10000, 10000)), argBuffer);
		// Each argument block is 5 ints of 4 bytes, so the second draw reads from byte offset 20,
		// the third from 40 and the fourth from 60.
		Graphics.DrawMeshInstancedIndirect(mesh_1, 0, mat_1, new Bounds(Vector3.zero, new Vector3(10000, 10000, 10000)), argBuffer, 20);
		Graphics.DrawMeshInstancedIndirect(mesh_2, 0, mat_2, new Bounds(Vector3.zero, new Vector3(10000, 10000, 10000)), argBuffer, 40);
		Graphics.DrawMeshInstancedIndirect(mesh_3, 0, mat_3, new Bounds(Vector3.zero, new Vector3(10000, 10000, 10000)), argBuffer, 60);
	}
}
