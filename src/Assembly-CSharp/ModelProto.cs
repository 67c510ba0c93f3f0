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
		this.prefabDesc.modelIndex = this.ID;
		if (!string.IsNullOrEmpty(this.PrefabPath))
		{
			this.prefabDesc.ReadPrefab(Resources.Load<GameObject>(this.PrefabPath));
		}
	}
}
