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

	// A press of the left mouse button at the control's middle, or at an offset from it.
	static void Press(Transform control, Vector3 offset = default(Vector3))
	{
		RectTransform rect = (RectTransform)control;
		TestGame.ClickAt(rect.TransformPoint(rect.rect.center) + offset);
	}

	[Fact]
	public void ItemsDemandedAtOneStationAndSuppliedAtAnotherArriveByDrone()
	{
		TestGame.NewGame();
		PlanetFactory factory = GameMain.localPlanet.factory;
		PlanetTransport transport = factory.transport;
		Vector3 up = GameMain.mainPlayer.position.normalized; // where the mecha stands, whose windows open near it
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
		Player player = GameMain.mainPlayer;
		UIStationWindow window = UIRoot.instance.uiGame.stationWindow;
		// each station's window by the mouse: its first row's item from the picker (a supply), the demander's row a demand with a
		// maximum of a tenth, the supplier's iron and the demander's drones put in from the hand
		player.controller.actionInspect.SetInspectee(EObjectType.Entity, supplier);
		Host.Frames(2);
		Transform row = window.GetComponentsInChildren<UIStationStorage>()[0].transform;
		Press(row.Find("select"));
		Press(UIRoot.instance.uiGame.itemPicker.transform.Find("icons"), new Vector3(-253f, 138f, 0f)); // its first cell, iron ore
		player.SetHandItemId_Unsafe(1001);
		player.SetHandItemCount_Unsafe(40);
		Press(row.Find("item"));
		Assert.Equal(40, from.storage[0].count);
		player.controller.actionInspect.SetInspectee(EObjectType.Entity, demander);
		Host.Frames(2);
		Press(row.Find("select"));
		Press(UIRoot.instance.uiGame.itemPicker.transform.Find("icons"), new Vector3(-253f, 138f, 0f));
		Assert.Equal(ELogisticStorage.Supply, to.storage[0].localLogic);
		Press(row.Find("local"));
		Press(row.Find("options/option1"));
		Assert.Equal(ELogisticStorage.Demand, to.storage[0].localLogic);
		Press(row.Find("values/max-slider"), new Vector3(-80f, 0f, 0f));
		Assert.Equal(500, to.storage[0].max);
		player.SetHandItemId_Unsafe(5001);
		player.SetHandItemCount_Unsafe(2);
		Press(window.transform.Find("down/drone"));
		Assert.Equal(2, to.idleDroneCount);
		Assert.Equal(0, player.inhandItemCount);
		Host.Frames(1);
		Assert.False(factory.InsertInto(supplier, 0, 1002));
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
		Assert.Equal(1001, factory.PickFrom(demander, 0, 0, null));

		transport.SetStationStorage(to.id, 0, 1002, 5000, ELogisticStorage.Demand, ELogisticStorage.None, GameMain.mainPlayer.package);
		Assert.Equal(0, to.storage[0].count);
		Assert.True(GameMain.mainPlayer.package.GetItemCount(1001) > 0);

		// the take-back button, shown while the pointer is on the item, keeps in the slot what a full package cannot hold
		player.SetHandItemId_Unsafe(1002);
		player.SetHandItemCount_Unsafe(30);
		Press(row.Find("item"));
		Assert.Equal(30, to.storage[0].count);
		player.package.AddItemStacked(1001, 100000);
		Input.SetMousePosition(((RectTransform)row.Find("item")).TransformPoint(Vector3.zero));
		Host.Frames(2);
		Press(row.Find("item/take-back"));
		Assert.Equal(1002, to.storage[0].itemId);
		Assert.Equal(30, to.storage[0].count);
	}
}
