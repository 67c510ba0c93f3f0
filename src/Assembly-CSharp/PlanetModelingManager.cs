using System;
using UnityEngine;

public static class PlanetModelingManager
{
	public static void LoadPlanet(PlanetData planet)
	{
		if (planet.data == null)
		{
			planet.data = new PlanetRawData(planet.precision, planet.radius);
			planet.data.CalcVerts();
			PlanetAlgorithm planetAlgorithm = PlanetModelingManager.Algorithm(planet);
			planetAlgorithm.GenerateTerrain(planet.mod_x, planet.mod_y);
			planetAlgorithm.GenerateVegetables();
			planetAlgorithm.GenerateVeins(false);
		}
		planet.loaded = true;
		if (PlanetModelingManager.heightmapCamera == null)
		{
			GameObject gameObject = new GameObject("Heightmap Camera");
			PlanetModelingManager.heightmapCamera = gameObject.AddComponent<Camera>();
			PlanetModelingManager.heightmapCamera.enabled = false;
		}
		if (planet.heightmap == null)
		{
			planet.heightmap = new Cubemap(512, TextureFormat.RGBA32, false);
		}
		if (planet.physics == null)
		{
			planet.physics = new PlanetPhysics(planet);
			planet.physics.Init();
		}
		if (planet.factory == null)
		{
			PlanetFactory planetFactory = new PlanetFactory();
			planetFactory.Init(GameMain.data, planet, planet.factoryIndex);
			GameMain.data.statistics.production.CreateFactoryStat(planet.factoryIndex);
		}
		planet.factoryLoaded = true;
	}

	public static PlanetAlgorithm Algorithm(PlanetData planet)
	{
		PlanetAlgorithm planetAlgorithm = new PlanetAlgorithm();
		planetAlgorithm.Reset(planet.seed, planet);
		return planetAlgorithm;
	}

	public static Camera heightmapCamera;
}
