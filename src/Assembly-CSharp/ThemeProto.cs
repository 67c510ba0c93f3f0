/*
 * Holds a theme's id lists and tuning arrays as loaded. In Preload it fetches the assets these
 * name from Resources. An empty path leaves the matching asset fields null.
 */
using System;
using UnityEngine;

public class ThemeProto : Proto
{
	public string MaterialPath;

	public int[] Algos;

	public int[] Vegetables0;

	public int[] Vegetables1;

	public int[] Vegetables2;

	public int[] Vegetables3;

	public int[] Vegetables4;

	public int[] Vegetables5;

	public int[] VeinSpot;

	public float[] VeinCount;

	public float[] VeinOpacity;

	public int[] RareVeins = new int[0];

	public float[] RareSettings = new float[0];

	public int[] GasItems = new int[0];

	public float[] GasSpeeds = new float[0];

	public int[] Musics = new int[0];

	public string SFXPath;

	public float SFXVolume;

	public Material thumbMat;

	public AudioClip ambientSfx;

	public AmbientDesc ambientDesc;

	public override void Preload()
	{
		base.Preload();
		if (!string.IsNullOrEmpty(this.MaterialPath))
		{
			// MaterialPath is used as a prefix: path P loads P+"thumb" as the material and
			// P+"ambient" as the ambient description.
			this.thumbMat = Resources.Load<Material>(this.MaterialPath + "thumb");
			this.ambientDesc = Resources.Load<AmbientDesc>(this.MaterialPath + "ambient");
		}
		if (!string.IsNullOrEmpty(this.SFXPath))
		{
			this.ambientSfx = Resources.Load<AudioClip>(this.SFXPath);
		}
	}
}
