using System;
using UnityEngine;

public class ThemeProto : Proto
{
	public string MaterialPath;

	public Material thumbMat;

	public override void Preload()
	{
		base.Preload();
		if (!string.IsNullOrEmpty(this.MaterialPath))
		{
			this.thumbMat = Resources.Load<Material>(this.MaterialPath + "thumb");
		}
	}
}
