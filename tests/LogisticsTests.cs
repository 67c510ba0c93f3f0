namespace Tests;

using UnityEngine;
using Xunit;

[Collection("game")]
public class LogisticsTests : System.IDisposable
{
	public void Dispose()
	{
		TestGame.EndGame();
	}

	static int Build(int protoId, Vector3 dir)
	{
		PlanetFactory factory = GameMain.localPlanet.factory;
		Vector3 pos = dir.normalized * factory.planet.realRadius;
		Quaternion rot = Maths.SphericalRotation(pos, 0f);
		PrebuildData prebuild = new PrebuildData { protoId = (short)protoId, modelIndex = (short)LDB.items.Select(protoId).ModelIndex, pos = pos, rot = rot, pos2 = pos, rot2 = rot };
		factory.BuildFinally(GameMain.mainPlayer, factory.AddPrebuildDataWithComponents(prebuild));
		return factory.entityCursor - 1;
	}

	[Fact]
	public void ItemsDemandedAtOneStationAndSuppliedAtAnotherArriveByDrone()
	{
		TestGame.NewGame();
		PlanetFactory factory = GameMain.localPlanet.factory;
		PlanetTransport transport = factory.transport;
		Vector3 up = new Vector3(0.2f, 1f, 0.3f).normalized;
		Vector3 side = Vector3.Cross(up, Vector3.right).normalized;
		int supplier = Build(2103, up);
		int demander = Build(2103, up + side * 0.1f);
		Build(2201, up + side * 0.05f);
		for (int i = 0; i < 6; i++)
		{
			Build(2203, up + side * (0.04f + i * 0.03f) + Vector3.Cross(up, side) * 0.03f);
		}
		StationComponent from = transport.stationPool[factory.entityPool[supplier].stationId];
		StationComponent to = transport.stationPool[factory.entityPool[demander].stationId];
		transport.SetStationStorage(from.id, 0, 1101, 5000, ELogisticStorage.Supply, ELogisticStorage.None, GameMain.mainPlayer.package);
		transport.SetStationStorage(to.id, 0, 1101, 5000, ELogisticStorage.Demand, ELogisticStorage.None, GameMain.mainPlayer.package);
		Host.Frames(1);
		for (int i = 0; i < 40; i++)
		{
			Assert.True(factory.InsertInto(supplier, 0, 1101));
		}
		Assert.False(factory.InsertInto(supplier, 0, 1102));
		to.idleDroneCount = 2;
		for (int i = 0; i < 600 && to.workDroneCount == 0; i++)
		{
			Host.Frames(1); // the station charges from the grid until it has a drone trip's energy
		}
		Assert.True(to.workDroneCount > 0);
		Host.Frames(20);
		LogisticDroneRenderer drawn = transport.droneRenderer; // the factory model keeps the flying drones for drawing, on their way out
		Assert.Equal(to.workDroneCount, drawn.droneCount);
		Vector3 home = factory.entityPool[demander].pos;
		Assert.True(Vector3.Distance(drawn.dronesArr[0].pos, home) > 8f && Vector3.Distance(drawn.dronesArr[0].pos, home) < Vector3.Distance(factory.entityPool[supplier].pos, home) + 20f);
		Assert.Equal(2, to.idleDroneCount + to.workDroneCount);
		Assert.True(from.storage[0].count <= 40 - GameMain.history.logisticDroneCarries);
		Assert.Equal(40, from.storage[0].count + to.storage[0].count + to.storage[0].totalOrdered);
		for (int i = 0; i < 1200 && to.storage[0].count == 0; i++)
		{
			Host.Frames(1);
		}
		Assert.True(to.storage[0].count > 0);
		Assert.Equal(40, from.storage[0].count + to.storage[0].count + to.storage[0].totalOrdered);
		Assert.Equal(1101, factory.PickFrom(demander, 0, 0, null));

		transport.SetStationStorage(to.id, 0, 1102, 5000, ELogisticStorage.Demand, ELogisticStorage.None, GameMain.mainPlayer.package);
		Assert.Equal(0, to.storage[0].count);
		Assert.True(GameMain.mainPlayer.package.GetItemCount(1101) > 0);
	}
}
