/*
 * Keeps a pool of instance records (object id, position, rotation) for one model, both on the CPU
 * in instPool and on the GPU in instBuffer, and draws them through one BatchRenderer per LOD.
 * Slots come from a stack of freed indices first and from a growing cursor after that. Each change
 * is written to instPool and, unless setBuffer is false, uploaded for that one slot. Render runs
 * an LOD culling compute kernel over every slot below instCursor, with each batch's id buffer
 * bound to it, and then asks every batch to draw. Init must run before any other call, and Free
 * releases the GPU buffers and resets the counters so Init can run again.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ObjectRenderer
{
	protected ComputeBuffer instBuffer;

	protected ComputeBuffer argBuffer;

	/// <summary>
	/// Index in argBuffer where this renderer's indirect-argument records begin; the LOD batches
	/// take consecutive blocks from here.
	/// </summary>
	protected int argOffset;

	protected int csKernelId;

	/// <summary>
	/// Thread-group size in x of the culling kernel, used by Render to work out how many groups to
	/// dispatch.
	/// </summary>
	protected uint csThreads;

	public GPUOBJECT[] instPool;

	public int instCapacity;

	/// <summary>
	/// Stack of freed slot indices; instRecycleCursor is the number of entries on it.
	/// </summary>
	public int[] instRecycle;

	public int instRecycleCursor;

	/// <summary>
	/// Next never-used slot. It starts at 1, so AddInst never hands out slot 0 and 0 can mean "no
	/// slot".
	/// </summary>
	public int instCursor = 1;

	/// <summary>
	/// Indexed by the LOD count. Init returns before the lookup when lodCount is 0, so entry 0 is
	/// never chosen there.
	/// </summary>
	protected static string[] csKernelNames = new string[8] { "_0LODCulling", "_1LODCulling", "_2LODCulling", "_3LODCulling", "_4LODCulling", "_5LODCulling", "_6LODCulling", "_7LODCulling" };

	public BatchRenderer[] lodBatches;

	public GPUInstancingManager manager { get; private set; }

	public int modelId { get; private set; }

	public PrefabDesc objectDesc { get; private set; }

	public virtual void Init(GPUInstancingManager _manager, int _modelId, PrefabDesc _objectDesc, ComputeBuffer _argBuffer, int _argOffset, Material replaceMat)
	{
		manager = _manager;
		modelId = _modelId;
		objectDesc = _objectDesc;
		// With no LODs only manager, modelId and objectDesc are set; no pools, GPU buffers or
		// batches are created.
		if (_objectDesc.lodCount == 0)
		{
			return;
		}
		// This is a virtual call, so subclasses allocate their parallel pools here too. lodBatches
		// is still null at this point, so the batches get instBuffer through their constructor
		// instead.
		SetInstCapacity(_objectDesc.startInstCapacity);
		argBuffer = _argBuffer;
		argOffset = _argOffset;
		lodBatches = new BatchRenderer[_objectDesc.lodCount];
		int num = argOffset;
		Material[] array = null;
		// A replacement material overrides every submesh material, up to eight of them.
		if (replaceMat != null)
		{
			array = new Material[8];
			for (int i = 0; i < 8; i++)
			{
				array[i] = replaceMat;
			}
		}
		for (int j = 0; j < _objectDesc.lodCount; j++)
		{
			lodBatches[j] = new BatchRenderer(_objectDesc.lodMeshes[j], (array == null) ? _objectDesc.lodMaterials[j] : array, j, _objectDesc.batchCapacity, instBuffer, argBuffer, num, _objectDesc.lodVertas[j]);
			// Advances by five ints per submesh, one indirect-args record (index count, instance
			// count, start index, base vertex, start instance) each. Example: with argOffset 10
			// and a two-submesh LOD 0, LOD 1 starts at 20.
			num += _objectDesc.lodMeshes[j].subMeshCount * 5;
		}
		uint num2 = default(uint);
		uint num3 = default(uint);
		ComputeShader lODCullingShader = Configs.GPGPU.LODCullingShader;
		csKernelId = lODCullingShader.FindKernel(csKernelNames[_objectDesc.lodCount]);
		// Only the x size is kept; the y and z sizes are discarded.
		lODCullingShader.GetKernelThreadGroupSizes(csKernelId, out csThreads, out num2, out num3);
	}

	public virtual void Free()
	{
		manager = null;
		objectDesc = null;
		argBuffer = null;
		argOffset = 0;
		instPool = null;
		instRecycle = null;
		// Set back to 1 to match the field's initial value, so a later Init starts from the same
		// state.
		instCursor = 1;
		instCapacity = 0;
		instRecycleCursor = 0;
		if (instBuffer != null)
		{
			instBuffer.Release();
			instBuffer = null;
		}
		// Checking for null in the loop condition covers Free after an Init that returned early on
		// zero LODs.
		for (int i = 0; lodBatches != null && i < lodBatches.Length; i++)
		{
			if (lodBatches[i] != null)
			{
				lodBatches[i].Free();
				lodBatches[i] = null;
			}
		}
		lodBatches = null;
		csKernelId = 0;
		csThreads = 0u;
	}

	/// <summary>
	/// Allocates new pools and copies the smaller of the old and new capacities. instRecycle starts
	/// empty; AddInst only grows the pool when the recycle stack is empty, so no freed index is
	/// lost. It then replaces the GPU buffer and points every existing batch at it.
	/// </summary>
	protected virtual void SetInstCapacity(int newCapacity)
	{
		GPUOBJECT[] array = instPool;
		instPool = new GPUOBJECT[newCapacity];
		instRecycle = new int[newCapacity];
		if (array != null)
		{
			Array.Copy(array, instPool, (newCapacity > instCapacity) ? instCapacity : newCapacity);
		}
		instCapacity = newCapacity;
		if (instBuffer != null)
		{
			instBuffer.Release();
		}
		// 32 bytes per element, room for the eight 4-byte values (objId, three position and four
		// rotation values) written per slot.
		instBuffer = new ComputeBuffer(newCapacity, 32);
		instBuffer.SetData(instPool);
		for (int i = 0; lodBatches != null && i < lodBatches.Length; i++)
		{
			lodBatches[i].instBuffer = instBuffer;
		}
	}

	/// <summary>
	/// Uploads the whole pool; use it after a run of calls made with setBuffer false.
	/// </summary>
	public virtual void SyncInstBuffer()
	{
		instBuffer.SetData(instPool);
	}

	public virtual int AddInst(int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
	{
		int num;
		// Freed slots are reused last-in first-out before the cursor is extended.
		if (instRecycleCursor > 0)
		{
			num = instRecycle[--instRecycleCursor];
		}
		else
		{
			num = instCursor++;
			// Example: with capacity 4, slots 1 to 3 are used, so the next slot is 4, which equals
			// the capacity. The pool then doubles to 8 before slot 4 is written.
			if (num == instCapacity)
			{
				SetInstCapacity(instCapacity * 2);
			}
		}
		instPool[num].objId = (uint)objId;
		instPool[num].posx = pos.x;
		instPool[num].posy = pos.y;
		instPool[num].posz = pos.z;
		instPool[num].rotx = rot.x;
		instPool[num].roty = rot.y;
		instPool[num].rotz = rot.z;
		instPool[num].rotw = rot.w;
		// With setBuffer false the GPU copy stays stale until SyncInstBuffer is called.
		if (setBuffer)
		{
			instBuffer.SetData(instPool, num, num, 1);
		}
		return num;
	}

	public virtual void AlterInst(int index, int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
	{
		instPool[index].objId = (uint)objId;
		instPool[index].posx = pos.x;
		instPool[index].posy = pos.y;
		instPool[index].posz = pos.z;
		instPool[index].rotx = rot.x;
		instPool[index].roty = rot.y;
		instPool[index].rotz = rot.z;
		instPool[index].rotw = rot.w;
		if (setBuffer)
		{
			instBuffer.SetData(instPool, index, index, 1);
		}
	}

	/// <summary>
	/// This overload keeps the slot's existing rotation.
	/// </summary>
	public virtual void AlterInst(int index, int objId, Vector3 pos, bool setBuffer = true)
	{
		instPool[index].objId = (uint)objId;
		instPool[index].posx = pos.x;
		instPool[index].posy = pos.y;
		instPool[index].posz = pos.z;
		if (setBuffer)
		{
			instBuffer.SetData(instPool, index, index, 1);
		}
	}

	public virtual void RemoveInst(int id, bool setBuffer = true)
	{
		// objId 0 marks an empty slot; returning here keeps a slot from being pushed twice onto
		// the recycle stack.
		if (instPool[id].objId == 0)
		{
			return;
		}
		instPool[id].objId = 0u;
		instPool[id].posx = 0f;
		instPool[id].posy = 0f;
		instPool[id].posz = 0f;
		instPool[id].rotx = 0f;
		instPool[id].roty = 0f;
		instPool[id].rotz = 0f;
		instPool[id].rotw = 0f;
		instRecycle[instRecycleCursor++] = id;
		// Once the freed count equals the number of slots handed out (instCursor - 1), every slot
		// is empty and the pool is reset. Example: with instCursor 4, the third removal makes the
		// count 3, so everything resets. The full upload happens whatever setBuffer says.
		if (instRecycleCursor == instCursor - 1)
		{
			Array.Clear(instPool, 0, instCapacity);
			Array.Clear(instRecycle, 0, instRecycle.Length);
			instCursor = 1;
			instRecycleCursor = 0;
			instBuffer.SetData(instPool);
		}
		else if (instRecycleCursor < instCursor - 1)
		{
			if (setBuffer)
			{
				instBuffer.SetData(instPool, id, id, 1);
			}
		}
		else
		{
			Assert.CannotBeReached();
		}
	}

	/// <summary>
	/// Empties every slot and resets the cursors but keeps the capacity and GPU buffers.
	/// </summary>
	public virtual void Clear()
	{
		Array.Clear(instPool, 0, instCapacity);
		Array.Clear(instRecycle, 0, instRecycle.Length);
		instCursor = 1;
		instRecycleCursor = 0;
		instBuffer.SetData(instPool);
	}

	public virtual void Render(Vector3 camPos, Vector3 camFwd, float camCullDot, float planetRadius, float cullingRadius, ComputeBuffer animBuffer)
	{
		// No slot has been handed out since the last reset, so there is nothing to cull or draw.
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
		// Four distances are read whatever lodCount is, so lodDistances needs at least four
		// entries.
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
		// Counters are zeroed before the dispatch so that each frame's counts start at zero rather
		// than at last frame's totals.
		for (int i = 0; i < lodCount; i++)
		{
			lodBatches[i].idBuffer.SetCounterValue(0u);
		}
		// Covers every slot below instCursor, freed ones included. Example: instCursor 130 and
		// csThreads 64 give ceil(2.03), so 3 groups; Max keeps at least one group.
		lODCullingShader.Dispatch(csKernelId, Mathf.Max(1, Mathf.CeilToInt((float)instCursor / (float)csThreads)), 1, 1);
		for (int j = 0; j < lodCount; j++)
		{
			lodBatches[j].SetAdditionalBuffer("_AnimBuffer", animBuffer);
			lodBatches[j].Render();
		}
	}
}
