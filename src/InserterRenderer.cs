/*
 * Extends the instance pool for inserters with a second pose per slot. pose2Pool holds a second
 * position, a second rotation and two flags, t1 and t2, mirrored in pose2Buffer and handed to
 * every LOD batch when it draws. Because SetInstCapacity is overridden, the base class grows
 * pose2Pool together with instPool, which is why base.AddInst must run before a slot's pose2 entry
 * is indexed. For prebuilds the second pose comes from the factory's prebuild data and the flags
 * from its two connections. For built inserters all of it comes from the inserter component.
 */
using System;
using UnityEngine;

public class InserterRenderer : ObjectRenderer
{
	/// <summary>
	/// GPU copy of pose2Pool, one element per instance slot.
	/// </summary>
	private ComputeBuffer pose2Buffer;

	private ADDPOSE[] pose2Pool;

	/// <summary>
	/// Chooses the data source: when true, objId is an index into prebuildPool; otherwise it is an
	/// entity id.
	/// </summary>
	public bool isPrebuild;

	public override void Init(GPUInstancingManager _manager, int _modelId, PrefabDesc _objectDesc, ComputeBuffer _argBuffer, int _argOffset, Material replaceMat)
	{
		base.Init(_manager, _modelId, _objectDesc, _argBuffer, _argOffset, replaceMat);
	}

	public override void Free()
	{
		base.Free();
		if (pose2Buffer != null)
		{
			pose2Buffer.Release();
			pose2Buffer = null;
		}
		pose2Pool = null;
	}

	protected override void SetInstCapacity(int newCapacity)
	{
		base.SetInstCapacity(newCapacity);
		// Copies every old entry, so newCapacity must be at least the old length. The base class
		// copies the smaller of the two instead.
		ADDPOSE[] array = pose2Pool;
		pose2Pool = new ADDPOSE[newCapacity];
		if (array != null)
		{
			Array.Copy(array, pose2Pool, array.Length);
		}
		if (pose2Buffer != null)
		{
			pose2Buffer.Release();
		}
		// 36 bytes per element, room for the nine 4-byte values (three position, four rotation,
		// t1, t2).
		pose2Buffer = new ComputeBuffer(newCapacity, 36);
		pose2Buffer.SetData(pose2Pool);
	}

	public override void SyncInstBuffer()
	{
		instBuffer.SetData(instPool);
		pose2Buffer.SetData(pose2Pool);
	}

	/// <summary>
	/// The sign of the id gives its kind: positive means an entity, negative means a prebuild at
	/// index -objId. The object exists when that pool slot still carries the same id; 0 gives
	/// false.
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

	/// <summary>
	/// Entities count as belts when they have a belt component; prebuilds count as belts when their
	/// item proto's prefab is a belt; an unknown proto counts as not a belt.
	/// </summary>
	private bool _object_is_belt(int objId)
	{
		if (objId > 0)
		{
			return manager.activeFactory.entityPool[objId].beltId > 0;
		}
		if (objId < 0)
		{
			int protoId = manager.activeFactory.prebuildPool[-objId].protoId;
			ItemProto itemProto = LDB.items.Select(protoId);
			if (itemProto == null)
			{
				return false;
			}
			return itemProto.prefabDesc.isBelt;
		}
		return false;
	}

	public override int AddInst(int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
	{
		// Runs first because it may grow the pools through the overridden SetInstCapacity, so
		// pose2Pool[num] is in range afterwards.
		int num = base.AddInst(objId, pos, rot, setBuffer);
		if (isPrebuild)
		{
			PrebuildData prebuildData = manager.activeFactory.prebuildPool[objId];
			Assert.Positive(prebuildData.id);
			// Returns 0, the index AddInst never hands out, without filling or uploading the pose2
			// entry, even though base.AddInst has already filled slot num.
			if (prebuildData.id == 0)
			{
				return 0;
			}
			pose2Pool[num].px = prebuildData.pos2.x;
			pose2Pool[num].py = prebuildData.pos2.y;
			pose2Pool[num].pz = prebuildData.pos2.z;
			pose2Pool[num].rx = prebuildData.rot2.x;
			pose2Pool[num].ry = prebuildData.rot2.y;
			pose2Pool[num].rz = prebuildData.rot2.z;
			pose2Pool[num].rw = prebuildData.rot2.w;
			pose2Pool[num].t1 = 0f;
			pose2Pool[num].t2 = 0f;
			// The prebuild index is negated to mark it as a prebuild; otherObjId comes from
			// connection slot 0 and otherObjId2 from slot 1.
			manager.activeFactory.ReadObjectConn(-objId, 0, out var _, out var otherObjId, out var _);
			manager.activeFactory.ReadObjectConn(-objId, 1, out var _, out var otherObjId2, out var _);
			// t1 follows connection slot 1 and t2 follows slot 0, and each flag is 1 only when the
			// connected object is not a belt. Example: slot 1 linked to an entity with beltId 0
			// gives t1 = 1; slot 0 linked to a belt leaves t2 at 0.
			if (otherObjId2 != 0 && !_object_is_belt(otherObjId2))
			{
				pose2Pool[num].t1 = 1f;
			}
			if (otherObjId != 0 && !_object_is_belt(otherObjId))
			{
				pose2Pool[num].t2 = 1f;
			}
		}
		else
		{
			// The entity's inserterId indexes factorySystem.inserterPool, which supplies the
			// second pose and both flags.
			int inserterId = manager.activeFactory.entityPool[objId].inserterId;
			InserterComponent inserterComponent = manager.activeFactory.factorySystem.inserterPool[inserterId];
			Assert.Positive(inserterComponent.id);
			if (inserterComponent.id == 0)
			{
				return 0;
			}
			pose2Pool[num].px = inserterComponent.pos2.x;
			pose2Pool[num].py = inserterComponent.pos2.y;
			pose2Pool[num].pz = inserterComponent.pos2.z;
			pose2Pool[num].rx = inserterComponent.rot2.x;
			pose2Pool[num].ry = inserterComponent.rot2.y;
			pose2Pool[num].rz = inserterComponent.rot2.z;
			pose2Pool[num].rw = inserterComponent.rot2.w;
			pose2Pool[num].t1 = inserterComponent.t1;
			pose2Pool[num].t2 = inserterComponent.t2;
		}
		// Follows the same setBuffer rule as the base upload; the SyncInstBuffer override uploads
		// both pools.
		if (setBuffer)
		{
			pose2Buffer.SetData(pose2Pool, num, num, 1);
		}
		return num;
	}

	public override void AlterInst(int index, int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
	{
		base.AlterInst(index, objId, pos, rot, setBuffer);
		if (isPrebuild)
		{
			PrebuildData prebuildData = manager.activeFactory.prebuildPool[objId];
			Assert.Positive(prebuildData.id);
			if (prebuildData.id == 0)
			{
				return;
			}
			pose2Pool[index].px = prebuildData.pos2.x;
			pose2Pool[index].py = prebuildData.pos2.y;
			pose2Pool[index].pz = prebuildData.pos2.z;
			pose2Pool[index].rx = prebuildData.rot2.x;
			pose2Pool[index].ry = prebuildData.rot2.y;
			pose2Pool[index].rz = prebuildData.rot2.z;
			pose2Pool[index].rw = prebuildData.rot2.w;
			pose2Pool[index].t1 = 0f;
			pose2Pool[index].t2 = 0f;
			// Unlike AddInst, which only tests for a nonzero id, this path also requires the
			// connected object to still exist, so a stale connection leaves its flag at 0.
			manager.activeFactory.ReadObjectConn(-objId, 0, out var _, out var otherObjId, out var _);
			manager.activeFactory.ReadObjectConn(-objId, 1, out var _, out var otherObjId2, out var _);
			if (_object_exist(otherObjId2) && !_object_is_belt(otherObjId2))
			{
				pose2Pool[index].t1 = 1f;
			}
			if (_object_exist(otherObjId) && !_object_is_belt(otherObjId))
			{
				pose2Pool[index].t2 = 1f;
			}
		}
		else
		{
			int inserterId = manager.activeFactory.entityPool[objId].inserterId;
			InserterComponent inserterComponent = manager.activeFactory.factorySystem.inserterPool[inserterId];
			Assert.Positive(inserterComponent.id);
			if (inserterComponent.id == 0)
			{
				return;
			}
			pose2Pool[index].px = inserterComponent.pos2.x;
			pose2Pool[index].py = inserterComponent.pos2.y;
			pose2Pool[index].pz = inserterComponent.pos2.z;
			pose2Pool[index].rx = inserterComponent.rot2.x;
			pose2Pool[index].ry = inserterComponent.rot2.y;
			pose2Pool[index].rz = inserterComponent.rot2.z;
			pose2Pool[index].rw = inserterComponent.rot2.w;
			pose2Pool[index].t1 = inserterComponent.t1;
			pose2Pool[index].t2 = inserterComponent.t2;
		}
		if (setBuffer)
		{
			pose2Buffer.SetData(pose2Pool, index, index, 1);
		}
	}

	public override void RemoveInst(int id, bool setBuffer = true)
	{
		base.RemoveInst(id, setBuffer);
		// Each removal zeroes its entry here, so when the base class resets after the last
		// removal, pose2Pool is already all zero.
		pose2Pool[id].SetZero();
		if (setBuffer)
		{
			pose2Buffer.SetData(pose2Pool, id, id, 1);
		}
	}

	public override void Clear()
	{
		base.Clear();
		// Clears the same range as the base Clear does for instPool.
		Array.Clear(pose2Pool, 0, instCapacity);
		pose2Buffer.SetData(pose2Pool);
	}

	/// <summary>
	/// Does not call base.Render. It repeats the culling setup and also binds _Pose2Buffer, so any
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
			lodBatches[j].SetAdditionalBuffer("_Pose2Buffer", pose2Buffer);
			lodBatches[j].Render();
		}
	}
}
