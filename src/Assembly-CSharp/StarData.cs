/*
 * Holds one star's generated properties and its planets. Load sets the star as the simulator's
 * local star, loads each planet, and gives any planet without a game object a new one under the
 * simulator with a PlanetSimulator, then marks the star loaded. The resource queries sum one vein
 * type over the first planetCount planets, generating vein sketches where they are missing.
 */
using System;
using UnityEngine;

public class StarData
{
	public string displayName
	{
		get
		{
			// An empty overrideName counts as none, so the generated name shows.
			if (!string.IsNullOrEmpty(this.overrideName))
			{
				return this.overrideName;
			}
			return this.name;
		}
	}

	public float physicsRadius
	{
		get
		{
			return this.radius * 1200f;
		}
	}

	public float viewRadius
	{
		get
		{
			return this.radius * 800f;
		}
	}

	public float dysonLumino
	{
		get
		{
			// Luminosity rounded to three decimals, so 1.23456 gives 1.235.
			return (float)(Math.Round((double)this.luminosity * 1000.0) / 1000.0);
		}
	}

	public void Load()
	{
		UniverseSimulator universeSimulator = GameMain.universeSimulator;
		if (universeSimulator != null)
		{
			universeSimulator.SetLocalStar(this);
		}
		for (int i = 0; i < this.planetCount; i++)
		{
			this.planets[i].Load();
			// A planet that already has a game object is not given another.
			if (universeSimulator != null && this.planets[i].gameObject == null)
			{
				GameObject gameObject = new GameObject(this.planets[i].displayName);
				gameObject.transform.SetParent(universeSimulator.transform, false);
				universeSimulator.SetPlanetSimulator(gameObject.AddComponent<PlanetSimulator>(), this.planets[i]);
			}
		}
		this.loaded = true;
	}

	public GalaxyData galaxy;

	public int seed;

	public int index;

	public int id;

	public string name;

	public string overrideName;

	public VectorLF3 position;

	public VectorLF3 uPosition;

	public float mass;

	public float age;

	public float lifetime;

	public float temperature;

	public EStarType type;

	public ESpectrType spectr;

	public float color;

	public float classFactor;

	public float luminosity;

	public float radius;

	public float habitableRadius;

	public float resourceCoef = 1f;

	public float dysonRadius;

	public float orbitScaler;

	public string typeString;

	public int planetCount;

	public PlanetData[] planets;

	public bool loaded;

	public float systemRadius;

	public long GetResourceAmount(int type)
	{
		long num = 0L;
		for (int i = 0; i < this.planetCount; i++)
		{
			// type must be a valid index into every planet's veinAmounts.
			num += this.planets[i].veinAmounts[type];
		}
		return num;
	}

	public long GetResourceSpots(int type)
	{
		long num = 0L;
		for (int i = 0; i < this.planetCount; i++)
		{
			if (this.planets[i].veinSpotsSketch == null)
			{
				// A planet with no sketch gets its veins generated first. If the sketch is still
				// null or too short for type, that planet adds nothing.
				PlanetModelingManager.Algorithm(this.planets[i]).GenerateVeins(true);
			}
			int[] veinSpotsSketch = this.planets[i].veinSpotsSketch;
			if (veinSpotsSketch != null && type < veinSpotsSketch.Length)
			{
				num += (long)veinSpotsSketch[type];
			}
		}
		return num;
	}
}
