/*
 * The base terrain generator. Reset binds the seed and planet, GenerateTerrain gives every sample
 * one flat height and biome 0, and the vegetable and vein steps do nothing here. CalcLandPercent
 * is a static helper usable for any planet.
 */
using System;
using UnityEngine;

public class PlanetAlgorithm
{
	public void Reset(int _seed, PlanetData _planet)
	{
		this.seed = _seed;
		this.planet = _planet;
	}

	public virtual void GenerateTerrain(double modX, double modY)
	{
		PlanetRawData data = this.planet.data;
		// Heights are stored in hundredths of a unit, 20 above the radius: radius 200 gives 20020.
		ushort num = (ushort)(this.planet.radius * 100f + 20f);
		for (int i = 0; i < data.dataLength; i++)
		{
			data.heightData[i] = num;
			data.biomoData[i] = 0;
		}
	}

	public virtual void GenerateVegetables()
	{
	}

	public virtual void GenerateVeins(bool sketchOnly)
	{
	}

	public static void CalcLandPercent(PlanetData planet)
	{
		PlanetRawData data = planet.data;
		if (data == null)
		{
			return;
		}
		int num = 0;
		float num2 = (planet.radius + planet.waterHeight) * 100f;
		for (int i = 0; i < data.dataLength; i++)
		{
			// A sample counts as land when it is at or above the water level, in the same
			// hundredths.
			if ((float)data.heightData[i] >= num2)
			{
				num++;
			}
		}
		// With dataLength 0 this is 0/0, which gives NaN.
		planet.landPercent = (float)num / (float)data.dataLength;
	}

	public int seed;

	public PlanetData planet;
}
