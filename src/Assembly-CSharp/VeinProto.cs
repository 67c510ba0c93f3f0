/*
 * Preload runs the base preload, then sets description to the Translate result of Description
 * (empty when Description is null) and loads iconSprite from Resources only when IconPath is
 * non-empty.
 */
using System;
using UnityEngine;

public class VeinProto : Proto
{
	public string IconPath;

	public string Description;

	public int ModelIndex;

	public PrefabDesc prefabDesc;

	public int ModelCount;

	public float CircleRadius;

	public int MinerBaseModelIndex;

	public int MinerCircleModelIndex;

	public int MiningItem;

	public int MiningTime;

	public int MiningAudio;

	public int MiningEffect;

	public string description;

	public Sprite iconSprite;

	public override void Preload()
	{
		base.Preload();
		this.description = ((this.Description == null) ? string.Empty : this.Description.Translate());
		if (!string.IsNullOrEmpty(this.IconPath))
		{
			this.iconSprite = Resources.Load<Sprite>(this.IconPath);
		}
	}
}
