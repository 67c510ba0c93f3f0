/*
 * Turns a model prototype into a ready PrefabDesc on preload. The desc is made if absent and
 * stamped with the proto's ID. It is filled from the prefab at PrefabPath when one is given, given
 * its first collider as the build collider, and, when it has no LODs, given a single placeholder
 * LOD.
 */
using System;
using UnityEngine;

public class ModelProto : Proto
{
	public string PrefabPath;

	public PrefabDesc prefabDesc;

	public override void Preload()
	{
		base.Preload();
		if (this.prefabDesc == null)
		{
			this.prefabDesc = new PrefabDesc();
		}
		// The desc carries the proto's ID as its model index.
		this.prefabDesc.modelIndex = this.ID;
		if (!string.IsNullOrEmpty(this.PrefabPath))
		{
			this.prefabDesc.ReadPrefab(Resources.Load<GameObject>(this.PrefabPath));
		}
		if (this.prefabDesc.colliders != null && this.prefabDesc.colliders.Length > 0)
		{
			this.prefabDesc.buildCollider = this.prefabDesc.colliders[0];
		}
		// A prefab without LODs, or no prefab at all, still ends with lodCount 1 and one empty
		// mesh, material and vertex buffer slot at index 0.
		if (this.prefabDesc.lodCount == 0)
		{
			this.prefabDesc.lodCount = 1;
			this.prefabDesc.lodMeshes = new Mesh[] { new Mesh() };
			this.prefabDesc.lodMaterials = new Material[][] { new Material[] { new Material((Shader)null) } };
			this.prefabDesc.lodVertas = new VertaBuffer[1];
		}
	}
}
