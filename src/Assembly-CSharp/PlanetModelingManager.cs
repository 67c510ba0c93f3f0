/*
 * Brings a planet into play. On first load, LoadPlanet generates terrain, plus vegetation and
 * veins when there is no factory yet. On every call it makes whatever runtime pieces are missing:
 * theme sounds, heightmap cubemap, physics, audio, factory, atmosphere material and factory audio.
 * For a factory not yet loaded, new or imported, every building, prebuild, vegetable and vein has
 * its display and collider ids cleared and rebuilt. ActivateFactoryModel builds the drawn model
 * for the local planet, and Algorithm picks a seeded terrain generator after PrepareWorks fills
 * the static lookup tables.
 */
using System;
using UnityEngine;

public static class PlanetModelingManager
{
	public static void LoadPlanet(PlanetData planet)
	{
		// Terrain is generated only once; later calls go straight to the pieces below, each built
		// only if it is missing.
		if (!planet.loaded)
		{
			if (planet.data == null)
			{
				planet.data = new PlanetRawData(planet.precision, planet.radius);
			}
			// Vertices are computed even for imported data, whose fresh PlanetRawData holds none.
			planet.data.CalcVerts();
			planet.aux = new PlanetAuxData(planet);
			PlanetAlgorithm planetAlgorithm = PlanetModelingManager.Algorithm(planet);
			planetAlgorithm.GenerateTerrain(planet.mod_x, planet.mod_y);
			// Terrain changed, so the land percent must be recomputed.
			planet.landPercentDirty = true;
			// a factory imported from a save holds the planet's vegetation and veins as they were left
			if (planet.factory == null)
			{
				planetAlgorithm.GenerateVegetables();
				planetAlgorithm.GenerateVeins(false);
			}
		}
		planet.loaded = true;
		// With no theme found, the ambient sound settings are left as they were.
		ThemeProto themeProto = LDB.themes.Select(planet.theme);
		if (themeProto != null)
		{
			planet.ambientSfx = themeProto.ambientSfx;
			planet.ambientSfxVolume = themeProto.SFXVolume;
			planet.ambientDesc = themeProto.ambientDesc;
		}
		// One shared camera for all planets, made once and kept disabled.
		if (PlanetModelingManager.heightmapCamera == null)
		{
			GameObject gameObject = new GameObject("Heightmap Camera");
			PlanetModelingManager.heightmapCamera = gameObject.AddComponent<Camera>();
			PlanetModelingManager.heightmapCamera.enabled = false;
		}
		if (planet.heightmap == null)
		{
			// 512 pixels per face, RGBA32, no mipmaps.
			planet.heightmap = new Cubemap(512, TextureFormat.RGBA32, false);
		}
		if (planet.physics == null)
		{
			// Physics must exist here, before the collider rebuild below adds to it.
			planet.physics = new PlanetPhysics(planet);
			planet.physics.Init();
		}
		if (planet.audio == null)
		{
			if (AudioPool.instance == null)
			{
				AudioPool.Create();
			}
			planet.audio = new PlanetAudio(planet);
			planet.audio.Init();
		}
		if (!planet.factoryLoaded)
		{
			PlanetFactory planetFactory = planet.factory;
			if (planetFactory == null)
			{
				planetFactory = new PlanetFactory();
				// An index is taken from the game's counter only when none is assigned, so a
				// planet keeps its index and statistics slot.
				if (planet.factoryIndex < 0)
				{
					planet.factoryIndex = GameMain.data.factoryCount++;
				}
				planetFactory.Init(GameMain.data, planet, planet.factoryIndex);
				GameMain.data.statistics.production.CreateFactoryStat(planet.factoryIndex);
			}
			// the buildings of an imported factory get their models, colliders, minimap blocks and sounds again
			for (int i = 1; i < planetFactory.entityCursor; i++)
			{
				ref EntityData entity = ref planetFactory.entityPool[i];
				ModelProto modelProto = LDB.models.Select((int)entity.modelIndex);
				// Stored display and collider ids are cleared first so no id from before survives;
				// only live slots (id equal to the index) with a model get new ones.
				entity.modelId = entity.mmblockId = entity.colliderId = entity.audioId = 0;
				if (entity.id == i && modelProto != null && modelProto.prefabDesc != null)
				{
					planetFactory.CreateEntityDisplayComponents(i, modelProto.prefabDesc, entity.modelIndex);
				}
			}
			for (int i = 1; i < planetFactory.prebuildCursor; i++)
			{
				ref PrebuildData prebuild = ref planetFactory.prebuildPool[i];
				ModelProto modelProto = LDB.models.Select((int)prebuild.modelIndex);
				prebuild.modelId = prebuild.colliderId = 0;
				if (prebuild.id != i || modelProto == null || modelProto.prefabDesc == null)
				{
					continue;
				}
				PrefabDesc desc = modelProto.prefabDesc;
				prebuild.modelId = GameMain.gpuiManager.AddPrebuildModel((int)prebuild.modelIndex, i, prebuild.pos, prebuild.rot, true);
				for (int j = 0; desc.colliders != null && j < desc.colliders.Length; j++)
				{
					ColliderData collider = desc.colliders[j];
					// An inserter's collider sits midway between its two ends, faces from pos to
					// pos2 with the surface normal as up, and its z extent grows by half the
					// distance between the ends; for example, ends 4 apart add 2.
					Vector3 pos = desc.isInserter ? Vector3.Lerp(prebuild.pos, prebuild.pos2, 0.5f) : prebuild.pos;
					Quaternion rot = desc.isInserter ? Quaternion.LookRotation(prebuild.pos2 - prebuild.pos, pos.normalized) : prebuild.rot;
					if (desc.isInserter)
					{
						collider.ext = new Vector3(collider.ext.x, collider.ext.y, Vector3.Distance(prebuild.pos2, prebuild.pos) * 0.5f + collider.ext.z);
					}
					// The object's current collider id is passed to BindToObject with each
					// collider, and the newest id returned is stored on the prebuild.
					prebuild.colliderId = planet.physics.AddColliderData(collider.BindToObject(i, prebuild.colliderId, EObjectType.Prebuild, pos, rot));
				}
			}
			for (int i = 1; i < planetFactory.vegeCursor; i++)
			{
				ref VegeData vege = ref planetFactory.vegePool[i];
				vege.colliderId = 0;
				VegeProto vegeProto = LDB.veges.Select((int)vege.protoId);
				ColliderData[] colliders = (vege.id == i && vegeProto != null && vegeProto.prefabDesc != null) ? vegeProto.prefabDesc.colliders : null;
				for (int j = 0; colliders != null && j < colliders.Length; j++)
				{
					vege.colliderId = planet.physics.AddColliderData(colliders[j].BindToObject(i, vege.colliderId, EObjectType.Vegetable, vege.pos, vege.rot, vege.scl));
				}
			}
			for (int i = 1; i < planetFactory.veinCursor; i++)
			{
				ref VeinData vein = ref planetFactory.veinPool[i];
				vein.colliderId = vein.minerBaseModelId = vein.minerCircleModelId0 = vein.minerCircleModelId1 = vein.minerCircleModelId2 = vein.minerCircleModelId3 = 0;
				// The mining display is redrawn only for veins that have miners.
				if (vein.minerCount > 0)
				{
					planetFactory.RefreshVeinMiningDisplay(i, 0, 0);
				}
				VeinProto veinProto = LDB.veins.Select((int)vein.type);
				ColliderData[] colliders = (vein.id == i && veinProto != null && veinProto.prefabDesc != null) ? veinProto.prefabDesc.colliders : null;
				for (int j = 0; colliders != null && j < colliders.Length; j++)
				{
					// Vein colliders use no rotation.
					vein.colliderId = planet.physics.AddColliderData(colliders[j].BindToObject(i, vein.colliderId, EObjectType.Vein, vein.pos, Quaternion.identity));
				}
			}
		}
		if (planet.atmosMaterial == null)
		{
			// A private copy of the theme's atmosphere material, loaded from its MaterialPath plus
			// atmosphere.
			planet.atmosMaterial = UnityEngine.Object.Instantiate(Resources.Load<Material>(LDB.themes.Select(planet.theme).MaterialPath + "atmosphere"));
		}
		// Only the local planet gets a drawn factory model.
		if (planet == GameMain.localPlanet)
		{
			PlanetModelingManager.ActivateFactoryModel(planet);
		}
		if (planet.factoryAudio == null)
		{
			planet.factoryAudio = new GameObject("Factory Audio").AddComponent<FactoryAudio>();
			planet.factoryAudio.planet = planet;
			planet.factoryAudio.Init();
		}
		// The flag is set before the event fires, so listeners see a loaded factory.
		planet.factoryLoaded = true;
		planet.NotifyFactoryLoaded();
	}

	// the local planet's factory is drawn: a model made for it (anew on each arrival) takes the instancing manager and puts the factory's buildings in it
	public static void ActivateFactoryModel(PlanetData planet)
	{
		// Without a factory, or with a model already made, there is nothing to do.
		if (planet.factory == null || planet.factoryModel != null)
		{
			return;
		}
		GameObject modelObject = new GameObject("Factory Model");
		// Kept inactive while it is filled, and enabled only after every model is added.
		modelObject.SetActive(false);
		FactoryModel factoryModel = modelObject.AddComponent<FactoryModel>();
		planet.factoryModel = factoryModel;
		factoryModel.planet = planet;
		factoryModel.Init();
		factoryModel.RefreshPowerNodes();
		factoryModel.RefreshPowerConsumers();
		PlanetFactory factory = planet.factory;
		// The instancing manager is pointed at this factory before its models are added.
		GameMain.gpuiManager.activeFactory = factory;
		for (int i = 1; i < factory.entityCursor; i++)
		{
			if (factory.entityPool[i].id == i)
			{
				factory.entityPool[i].modelId = GameMain.gpuiManager.AddModel(factory.entityPool[i].modelIndex, i, factory.entityPool[i].pos, factory.entityPool[i].rot, true);
			}
		}
		for (int j = 1; j < factory.prebuildCursor; j++)
		{
			if (factory.prebuildPool[j].id == j)
			{
				factory.prebuildPool[j].modelId = GameMain.gpuiManager.AddPrebuildModel(factory.prebuildPool[j].modelIndex, j, factory.prebuildPool[j].pos, factory.prebuildPool[j].rot, true);
			}
		}
		factoryModel.gameObject.SetActive(true);
	}

	public static PlanetAlgorithm Algorithm(PlanetData planet)
	{
		if (PlanetModelingManager.vegeProtos == null)
		{
			PlanetModelingManager.PrepareWorks();
		}
		ThemeProto themeProto = LDB.themes.Select(planet.theme);
		int num = 0;
		if (themeProto != null && themeProto.Algos != null && themeProto.Algos.Length > 0)
		{
			// The choice is seeded by the planet's seed, so the same planet always gets the same
			// generator; for example, Algos {5, 7} picks by Next(2).
			num = themeProto.Algos[new System.Random(planet.seed).Next(themeProto.Algos.Length)];
		}
		PlanetAlgorithm planetAlgorithm;
		// Any other number, and a theme without algos, uses the flat base generator.
		if (num == 5)
		{
			planetAlgorithm = new PlanetAlgorithm5();
		}
		else if (num == 6)
		{
			planetAlgorithm = new PlanetAlgorithm6();
		}
		else if (num == 7)
		{
			planetAlgorithm = new PlanetAlgorithm7();
		}
		else
		{
			planetAlgorithm = new PlanetAlgorithm();
		}
		planetAlgorithm.Reset(planet.seed, planet);
		return planetAlgorithm;
	}

	public static void PrepareWorks()
	{
		VegeProto[] dataArray = LDB.veges.dataArray;
		int num = 0;
		for (int i = 0; i < dataArray.Length; i++)
		{
			// Tables are sized to the highest ID plus one so that IDs index them directly; gaps
			// stay null or zero.
			num = Math.Max(num, dataArray[i].ID + 1);
		}
		PlanetModelingManager.vegeProtos = new VegeProto[num];
		PlanetModelingManager.vegeScaleRanges = new Vector4[num];
		PlanetModelingManager.vegeHps = new short[num];
		for (int j = 0; j < dataArray.Length; j++)
		{
			int id = dataArray[j].ID;
			PlanetModelingManager.vegeProtos[id] = dataArray[j];
			PlanetModelingManager.vegeScaleRanges[id] = dataArray[j].ScaleRange;
			PlanetModelingManager.vegeHps[id] = (short)dataArray[j].HpMax;
		}
		VeinProto[] dataArray2 = LDB.veins.dataArray;
		// The vein tables are at least EVeinType.Max long even when there are fewer protos.
		int num2 = (int)EVeinType.Max;
		for (int k = 0; k < dataArray2.Length; k++)
		{
			num2 = Math.Max(num2, dataArray2[k].ID + 1);
		}
		PlanetModelingManager.veinProtos = new VeinProto[num2];
		PlanetModelingManager.veinModelIndexs = new int[num2];
		PlanetModelingManager.veinModelCounts = new int[num2];
		PlanetModelingManager.veinProducts = new int[num2];
		for (int l = 0; l < dataArray2.Length; l++)
		{
			int id2 = dataArray2[l].ID;
			PlanetModelingManager.veinProtos[id2] = dataArray2[l];
			PlanetModelingManager.veinModelIndexs[id2] = dataArray2[l].ModelIndex;
			PlanetModelingManager.veinModelCounts[id2] = dataArray2[l].ModelCount;
			PlanetModelingManager.veinProducts[id2] = dataArray2[l].MiningItem;
		}
	}

	public static Camera heightmapCamera;

	/// <summary>
	/// Null until PrepareWorks runs; Algorithm uses this to decide whether to call it.
	/// </summary>
	public static VegeProto[] vegeProtos;

	public static Vector4[] vegeScaleRanges;

	public static short[] vegeHps;

	public static VeinProto[] veinProtos;

	public static int[] veinModelIndexs;

	public static int[] veinModelCounts;

	public static int[] veinProducts;
}
