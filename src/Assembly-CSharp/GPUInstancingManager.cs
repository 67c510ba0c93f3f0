/*
 * Keeps two lazily built tables of instanced renderers, one slot per model index below 1024: one
 * for built objects and one for prebuild ghosts drawn with prebuildMaterial. Add calls create a
 * renderer on first use from the model's prefab description and hand the instance to it. Remove
 * and alter calls only reach renderers that already exist. SyncAllGPUBuffer and Render walk both
 * tables, skipping empty slots and renderers without LOD batches; Render draws only while a camera
 * and activeFactory are set. Reset frees every renderer and releases every indirect-argument
 * buffer.
 */
using System;
using UnityEngine;

public class GPUInstancingManager
{
	/// <summary>
	/// Render does nothing while this is null and takes its planet's radius when set; Reset clears
	/// it.
	/// </summary>
	public PlanetFactory activeFactory;

	/// <summary>
	/// Indexed by model index; slot 0 is never filled, since every lookup requires an index above
	/// 0.
	/// </summary>
	public ObjectRenderer[] objRenderers;

	public ObjectRenderer[] prebuildRenderers;

	/// <summary>
	/// Indirect-argument buffers by model index, owned here and released in Reset; each renderer
	/// receives the same buffer in Init.
	/// </summary>
	public ComputeBuffer[] argBuffers;

	public ComputeBuffer[] prebuildArgBuffers;

	/// <summary>
	/// Passed as the replacement material when a prebuild renderer is created; changing it later
	/// leaves renderers already made untouched.
	/// </summary>
	public Material prebuildMaterial;

	/// <summary>
	/// Length of all four tables, so valid model indices run from 1 to 1023.
	/// </summary>
	public const int kModelCapacity = 1024;

	public GPUInstancingManager()
	{
		this.objRenderers = new ObjectRenderer[GPUInstancingManager.kModelCapacity];
		this.prebuildRenderers = new ObjectRenderer[GPUInstancingManager.kModelCapacity];
		this.argBuffers = new ComputeBuffer[GPUInstancingManager.kModelCapacity];
		this.prebuildArgBuffers = new ComputeBuffer[GPUInstancingManager.kModelCapacity];
	}

	private ObjectRenderer CreateRenderer(int modelIndex, ComputeBuffer[] buffers, Material replaceMat)
	{
		// Returns null when the model or its prefab description is missing; the caller stores that
		// null, so the next lookup tries again.
		ModelProto modelProto = LDB.models.Select(modelIndex);
		if (modelProto == null || modelProto.prefabDesc == null)
		{
			return null;
		}
		PrefabDesc desc = modelProto.prefabDesc;
		ComputeBuffer argBuffer = null;
		// Models without LODs get no argument buffer, and Init receives null.
		if (desc.lodCount > 0)
		{
			// Five uints per submesh, sized for up to eight submeshes per LOD; only index count
			// (slot 0) and start index (slot 2) are filled here. Slots are packed back to back, so
			// a 3-submesh LOD followed by a 2-submesh LOD fills uints 0-14 and 15-24.
			uint[] args = new uint[desc.lodCount * 8 * 5];
			int offset = 0;
			for (int i = 0; i < desc.lodCount; i++)
			{
				Mesh mesh = desc.lodMeshes[i];
				for (int j = 0; j < mesh.subMeshCount; j++)
				{
					args[offset + j * 5] = mesh.GetIndexCount(j);
					args[offset + j * 5 + 2] = mesh.GetIndexStart(j);
				}
				offset += mesh.subMeshCount * 5;
			}
			// Stride 4 for a uint; storing it in the table passed in is what lets Reset release it
			// later.
			argBuffer = new ComputeBuffer(args.Length, 4, ComputeBufferType.IndirectArguments);
			argBuffer.SetData(args);
			buffers[modelIndex] = argBuffer;
		}
		ObjectRenderer objectRenderer;
		// Inserters and labs are checked before vegetation, and isPrebuild depends on which table
		// the caller passed; a model counts as vegetation when any vege proto uses its index,
		// found by a linear scan.
		if (desc.isInserter)
		{
			objectRenderer = new InserterRenderer { isPrebuild = buffers == this.prebuildArgBuffers };
		}
		else if (desc.isLab)
		{
			objectRenderer = new LabRenderer { isPrebuild = buffers == this.prebuildArgBuffers };
		}
		else if (Array.Exists(LDB.veges.dataArray, (VegeProto vege) => vege.ModelIndex == modelIndex))
		{
			objectRenderer = new VegeRenderer();
		}
		else
		{
			objectRenderer = new ObjectRenderer();
		}
		objectRenderer.Init(this, modelIndex, desc, argBuffer, 0, replaceMat);
		return objectRenderer;
	}

	public ObjectRenderer GetObjectRenderer(int modelIndex)
	{
		// Index 0, negative indices and anything from 1024 up give null without touching the
		// table.
		if (modelIndex <= 0 || modelIndex >= GPUInstancingManager.kModelCapacity)
		{
			return null;
		}
		if (this.objRenderers[modelIndex] == null)
		{
			this.objRenderers[modelIndex] = this.CreateRenderer(modelIndex, this.argBuffers, null);
		}
		return this.objRenderers[modelIndex];
	}

	public ObjectRenderer GetPrebuildRenderer(int modelIndex)
	{
		if (modelIndex <= 0 || modelIndex >= GPUInstancingManager.kModelCapacity)
		{
			return null;
		}
		if (this.prebuildRenderers[modelIndex] == null)
		{
			// Prebuild renderers keep their own argument buffers, separate from those of built
			// renderers for the same model.
			this.prebuildRenderers[modelIndex] = this.CreateRenderer(modelIndex, this.prebuildArgBuffers, this.prebuildMaterial);
		}
		return this.prebuildRenderers[modelIndex];
	}

	public int AddModel(int modelIndex, int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
	{
		ObjectRenderer objectRenderer = this.GetObjectRenderer(modelIndex);
		// A renderer without LOD batches can't hold instances, so the call gives 0, as for an
		// invalid model; otherwise the result is whatever AddInst returns.
		if (objectRenderer == null || objectRenderer.lodBatches == null)
		{
			return 0;
		}
		return objectRenderer.AddInst(objId, pos, rot, setBuffer);
	}

	public int AddPrebuildModel(int modelIndex, int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
	{
		ObjectRenderer objectRenderer = this.GetPrebuildRenderer(modelIndex);
		if (objectRenderer == null || objectRenderer.lodBatches == null)
		{
			return 0;
		}
		return objectRenderer.AddInst(objId, pos, rot, setBuffer);
	}

	public void RemoveModel(int modelIndex, int modelId, bool setBuffer = true)
	{
		// Unlike AddModel this never creates a renderer; an index never added to, or a modelId of
		// 0 or less, is ignored.
		ObjectRenderer objectRenderer = (modelIndex > 0 && modelIndex < GPUInstancingManager.kModelCapacity) ? this.objRenderers[modelIndex] : null;
		if (objectRenderer != null && modelId > 0)
		{
			objectRenderer.RemoveInst(modelId, setBuffer);
		}
	}

	public void RemovePrebuildModel(int modelIndex, int modelId, bool setBuffer = true)
	{
		ObjectRenderer objectRenderer = (modelIndex > 0 && modelIndex < GPUInstancingManager.kModelCapacity) ? this.prebuildRenderers[modelIndex] : null;
		if (objectRenderer != null && modelId > 0)
		{
			objectRenderer.RemoveInst(modelId, setBuffer);
		}
	}

	public void AlterModel(int modelIndex, int modelId, int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
	{
		ObjectRenderer objectRenderer = (modelIndex > 0 && modelIndex < GPUInstancingManager.kModelCapacity) ? this.objRenderers[modelIndex] : null;
		if (objectRenderer != null && modelId > 0)
		{
			objectRenderer.AlterInst(modelId, objId, pos, rot, setBuffer);
		}
	}

	/// <summary>
	/// Same lookup and guards as the overload above, with no rotation passed on.
	/// </summary>
	public void AlterModel(int modelIndex, int modelId, int objId, Vector3 pos, bool setBuffer = true)
	{
		ObjectRenderer objectRenderer = (modelIndex > 0 && modelIndex < GPUInstancingManager.kModelCapacity) ? this.objRenderers[modelIndex] : null;
		if (objectRenderer != null && modelId > 0)
		{
			objectRenderer.AlterInst(modelId, objId, pos, setBuffer);
		}
	}

	public void SyncAllGPUBuffer()
	{
		for (int i = 0; i < GPUInstancingManager.kModelCapacity; i++)
		{
			if (this.objRenderers[i] != null && this.objRenderers[i].lodBatches != null)
			{
				this.objRenderers[i].SyncInstBuffer();
			}
			if (this.prebuildRenderers[i] != null && this.prebuildRenderers[i].lodBatches != null)
			{
				this.prebuildRenderers[i].SyncInstBuffer();
			}
		}
	}

	public void Render()
	{
		Camera cam = Camera.main;
		if (cam == null || this.activeFactory == null)
		{
			return;
		}
		Vector3 camPos = cam.transform.position;
		Vector3 camFwd = cam.transform.forward;
		// The same planet radius goes to both radius arguments of every renderer.
		float planetRadius = this.activeFactory.planet.realRadius;
		for (int i = 0; i < GPUInstancingManager.kModelCapacity; i++)
		{
			if (this.objRenderers[i] != null && this.objRenderers[i].lodBatches != null)
			{
				this.objRenderers[i].Render(camPos, camFwd, 0f, planetRadius, planetRadius, null);
			}
			if (this.prebuildRenderers[i] != null && this.prebuildRenderers[i].lodBatches != null)
			{
				this.prebuildRenderers[i].Render(camPos, camFwd, 0f, planetRadius, planetRadius, null);
			}
		}
	}

	public void Reset()
	{
		for (int i = 0; i < GPUInstancingManager.kModelCapacity; i++)
		{
			if (this.objRenderers[i] != null)
			{
				// Renderers are freed before the argument buffers they were given are released.
				this.objRenderers[i].Free();
				this.objRenderers[i] = null;
			}
			if (this.prebuildRenderers[i] != null)
			{
				this.prebuildRenderers[i].Free();
				this.prebuildRenderers[i] = null;
			}
			if (this.argBuffers[i] != null)
			{
				this.argBuffers[i].Release();
				this.argBuffers[i] = null;
			}
			if (this.prebuildArgBuffers[i] != null)
			{
				this.prebuildArgBuffers[i].Release();
				this.prebuildArgBuffers[i] = null;
			}
		}
		this.activeFactory = null;
	}
}
