namespace Tests;

using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("game")]
public class FactoryTests : IDisposable
{
	public void Dispose()
	{
		UIRoot.instance.backToMainMenu = true;
		DSPGame.EndGame();
		Host.Frames(5);
	}

	// Places a prebuild as the build action does and finishes it as the mecha's drones do; the new entity's id.
	static int Build(PlanetFactory factory, int protoId, Vector3 pos, float yaw = 0f)
	{
		PrebuildData prebuild = default(PrebuildData);
		prebuild.protoId = (short)protoId;
		prebuild.pos = prebuild.pos2 = pos;
		prebuild.rot = prebuild.rot2 = Maths.SphericalRotation(pos, yaw);
		int entityId = 0;
		Action<int> built = id => entityId = id;
		factory.onBuild += built;
		factory.BuildFinally(GameMain.mainPlayer, factory.AddPrebuildDataWithComponents(prebuild));
		factory.onBuild -= built;
		return entityId;
	}

	[Fact]
	public void ABuildingPlacedWhereVegetationStandsRemovesItAndDestructingItRemovesTheBuilding()
	{
		TestGame.NewGame();
		PlanetFactory factory = GameMain.localPlanet.factory;
		NearColliderLogic near = factory.planet.physics.nearColliderLogic;
		int vege = Enumerable.Range(1, factory.vegeCursor - 1).First(i => factory.vegePool[i].colliderId != 0 && Mathf.Abs(factory.vegePool[i].pos.normalized.y) < 0.5f && factory.vegePool[i].pos.magnitude > factory.planet.realRadius + 0.5f);
		Vector3 pos = factory.vegePool[vege].pos;
		int sand = GameMain.mainPlayer.sandCount;
		int entity = Build(factory, 2101, pos);
		Assert.True(entity > 0 && factory.entityPool[entity].storageId > 0 && factory.entityPool[entity].modelId > 0);
		Assert.Equal(0, factory.vegePool[vege].id);
		Assert.True(GameMain.mainPlayer.sandCount > sand);
		Assert.Equal(3, factory.planet.data.GetModLevel(factory.planet.data.QueryIndex(pos)));
		int[] ids = new int[16];
		Assert.Equal(1, near.GetEntitiesInAreaNonAlloc(pos, 3f, ids));
		Assert.Equal(entity, ids[0]);

		int destructed = 0;
		factory.onDestruct += id => destructed = id;
		int protoId = 0;
		factory.DestructFinally(GameMain.mainPlayer, entity, ref protoId);
		Assert.Equal(2101, protoId);
		Assert.Equal(entity, destructed);
		Assert.Equal(0, factory.entityPool[entity].id);
		Assert.Equal(0, near.GetEntitiesInAreaNonAlloc(pos, 3f, ids));
	}
}
