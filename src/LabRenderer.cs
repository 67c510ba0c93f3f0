/*
 * Extends the instance pool for labs with one uint state per slot, kept in statePool and mirrored
 * in stateBuffer. Every LOD batch receives it as _StateBuffer when it draws. The state is 1 when
 * the object's connection slot 14 points at another object and 0 otherwise, and it is read again
 * on each AddInst and AlterInst. Prebuild indices are passed negated to ReadObjectConn; entity ids
 * are passed as they are.
 */
using System;
using UnityEngine;

public class LabRenderer : ObjectRenderer
{
	private ComputeBuffer stateBuffer;

	private uint[] statePool;

	/// <summary>
	/// When true, objId is a prebuild index and is negated before the connection lookup.
	/// </summary>
	public bool isPrebuild;

	public override void Init(GPUInstancingManager _manager, int _modelId, PrefabDesc _objectDesc, ComputeBuffer _argBuffer, int _argOffset, Material replaceMat)
	{
		base.Init(_manager, _modelId, _objectDesc, _argBuffer, _argOffset, replaceMat);
	}

	public override void Free()
	{
		base.Free();
		if (stateBuffer != null)
		{
			stateBuffer.Release();
			stateBuffer = null;
		}
		statePool = null;
	}

	protected override void SetInstCapacity(int newCapacity)
	{
		base.SetInstCapacity(newCapacity);
		uint[] array = statePool;
		statePool = new uint[newCapacity];
		if (array != null)
		{
			// Copies every old entry, so newCapacity must be at least the old length.
			Array.Copy(array, statePool, array.Length);
		}
		if (stateBuffer != null)
		{
			stateBuffer.Release();
		}
		// 4 bytes per element, one uint per slot.
		stateBuffer = new ComputeBuffer(newCapacity, 4);
		stateBuffer.SetData(statePool);
	}

	public override void SyncInstBuffer()
	{
		instBuffer.SetData(instPool);
		stateBuffer.SetData(statePool);
	}

	/// <summary>
	/// A positive id is an entity and a negative id is a prebuild at -objId; it exists when that
	/// slot's id still matches, and 0 gives false.
	/// </summary>
	private bool _object_exist(int objId)
	{
		if (objId > 0)
		{
			return manager.activeFactory.entityPool[objId].id == objId;
		}
		if (objId < 0)
		{
			return manager.activeFactory.prebuildPool[-objId].id == -objId;
		}
		return false;
	}

	public override int AddInst(int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
	{
		// Runs first so that a pool growth also grows statePool before statePool[num] is written.
		int num = base.AddInst(objId, pos, rot, setBuffer);
		int otherObjId;
		if (isPrebuild)
		{
			manager.activeFactory.ReadObjectConn(-objId, 14, out var _, out otherObjId, out var _);
		}
		else
		{
			manager.activeFactory.ReadObjectConn(objId, 14, out var _, out otherObjId, out var _);
		}
		// Example: connection slot 14 holding object 57 gives state 1; an empty slot 14 gives 0.
		statePool[num] = (uint)((otherObjId == 0) ? 0 : 1);
		if (setBuffer)
		{
			stateBuffer.SetData(statePool, num, num, 1);
		}
		return num;
	}

	public override void AlterInst(int index, int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
	{
		base.AlterInst(index, objId, pos, rot, setBuffer);
		int otherObjId;
		if (isPrebuild)
		{
			manager.activeFactory.ReadObjectConn(-objId, 14, out var _, out otherObjId, out var _);
		}
		else
		{
			manager.activeFactory.ReadObjectConn(objId, 14, out var _, out otherObjId, out var _);
		}
		statePool[index] = (uint)((otherObjId == 0) ? 0 : 1);
		if (setBuffer)
		{
			stateBuffer.SetData(statePool, index, index, 1);
		}
	}

	public override void RemoveInst(int id, bool setBuffer = true)
	{
		base.RemoveInst(id, setBuffer);
		// Zeroed on every removal, so statePool is already all zero when the base class resets
		// after the last removal.
		statePool[id] = 0u;
		if (setBuffer)
		{
			stateBuffer.SetData(statePool, id, id, 1);
		}
	}

	public override void Clear()
	{
		base.Clear();
		Array.Clear(statePool, 0, instCapacity);
		stateBuffer.SetData(statePool);
	}

	/// <summary>
	/// Does not call base.Render. It repeats the culling setup and also binds _StateBuffer, so any
	/// change to the base Render has to be copied here.
	/// </summary>
	public override void Render(Vector3 camPos, Vector3 camFwd, float camCullDot, float planetRadius, float cullingRadius, ComputeBuffer animBuffer)
	{
		if (instCursor <= 1)
		{
			return;
		}
		ComputeShader lODCullingShader = Configs.GPGPU.LODCullingShader;
		int lodCount = objectDesc.lodCount;
		lODCullingShader.SetVector("_CameraPos", camPos);
		lODCullingShader.SetVector("_CameraFwd", camFwd);
		lODCullingShader.SetFloat("_CullingDot", camCullDot);
		lODCullingShader.SetFloat("_PlanetRadius", planetRadius);
		lODCullingShader.SetFloat("_CullingRadius", cullingRadius);
		lODCullingShader.SetFloat("_CullingHeight", objectDesc.cullingHeight);
		lODCullingShader.SetInt("_LODCount", lodCount);
		lODCullingShader.SetFloat("_LOD_0_Dist", objectDesc.lodDistances[0]);
		lODCullingShader.SetFloat("_LOD_1_Dist", objectDesc.lodDistances[1]);
		lODCullingShader.SetFloat("_LOD_2_Dist", objectDesc.lodDistances[2]);
		lODCullingShader.SetFloat("_LOD_3_Dist", objectDesc.lodDistances[3]);
		lODCullingShader.SetBuffer(csKernelId, "_InstBuffer", instBuffer);
		if (lodCount > 0)
		{
			lODCullingShader.SetBuffer(csKernelId, "_LOD_0_ID_Buffer", lodBatches[0].idBuffer);
		}
		if (lodCount > 1)
		{
			lODCullingShader.SetBuffer(csKernelId, "_LOD_1_ID_Buffer", lodBatches[1].idBuffer);
		}
		if (lodCount > 2)
		{
			lODCullingShader.SetBuffer(csKernelId, "_LOD_2_ID_Buffer", lodBatches[2].idBuffer);
		}
		if (lodCount > 3)
		{
			lODCullingShader.SetBuffer(csKernelId, "_LOD_3_ID_Buffer", lodBatches[3].idBuffer);
		}
		for (int i = 0; i < lodCount; i++)
		{
			lodBatches[i].idBuffer.SetCounterValue(0u);
		}
		lODCullingShader.Dispatch(csKernelId, Mathf.Max(1, Mathf.CeilToInt((float)instCursor / (float)csThreads)), 1, 1);
		for (int j = 0; j < lodCount; j++)
		{
			lodBatches[j].SetAdditionalBuffer("_AnimBuffer", animBuffer);
			lodBatches[j].SetAdditionalBuffer("_StateBuffer", stateBuffer);
			lodBatches[j].Render();
		}
	}
}
