/*
 * Checks buildings on the local planet of a new game once they are placed and finished: vegetation
 * cleared under a storage, belt lines, a splitter's outputs and filter, stacked storages and
 * tanks, inserters, copied settings, items returned on removal, and area queries. Place adds a
 * prebuild and returns the negation of the id AddPrebuildDataWithComponents gives. Connections are
 * written between those placed ids with WriteObjectConn. Build then negates the id back for
 * BuildFinally, and in each test the links are written before their ends are built.
 */
namespace Tests;

using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Buildings are placed as prebuilds (as the build action does, with the connections it writes) and finished as the mecha's drones do.
[Collection("game")]
public class FactoryTests : IDisposable
{
	PlanetFactory factory;

	/// <summary>
	/// A fixed spot away from the poles: after normalizing, its y is about 0.19.
	/// </summary>
	Vector3 up = new Vector3(1f, 0.2f, 0.3f).normalized;

	public FactoryTests()
	{
		// xUnit makes a new instance for each fact, so each test gets its own game and factory.
		TestGame.NewGame(1);
		this.factory = GameMain.localPlanet.factory;
	}

	public void Dispose()
	{
		TestGame.EndGame();
	}

	// A point on the levelled ground, x metres east and z north of a spot away from the poles.
	Vector3 At(float x, float z)
	{
		// east is perpendicular to world up and this.up, and north is this.up crossed with east.
		// Offsets are taken at distance 200 from the centre, then scaled to realRadius + 0.2, so
		// one unit of x or z covers (realRadius + 0.2) / 200 on the ground, about one when the
		// radius is near 200.
		Vector3 east = Vector3.Cross(Vector3.up, this.up).normalized;
		return (this.up * 200f + east * x + Vector3.Cross(this.up, east) * z).normalized * (this.factory.planet.realRadius + 0.2f);
	}

	int Place(int protoId, Vector3 pos, Vector3 pos2, int filter = 0)
	{
		PrebuildData prebuild = default(PrebuildData);
		prebuild.protoId = (short)protoId;
		prebuild.pos = pos;
		prebuild.pos2 = pos2;
		// Both rotations come from pos alone, so a two-ended building gets the same rotation at
		// each end.
		prebuild.rot = prebuild.rot2 = Maths.SphericalRotation(pos, 90f);
		prebuild.filterId = filter;
		prebuild.refCount = 1;
		return -this.factory.AddPrebuildDataWithComponents(prebuild);
	}

	// Finishes a prebuild; the new entity's id.
	int Build(int prebuildObjId)
	{
		// The entity id is caught from onBuild during the call. The handler is removed afterwards,
		// so the factory keeps no handler from this call.
		int entityId = 0;
		Action<int> built = id => entityId = id;
		this.factory.onBuild += built;
		this.factory.BuildFinally(GameMain.mainPlayer, -prebuildObjId);
		this.factory.onBuild -= built;
		return entityId;
	}

	int Build(int protoId, Vector3 pos) => this.Build(this.Place(protoId, pos, pos));

	// Belts placed one after another, each one's output (slot 0) joined to the next one's input (slot 1).
	int[] BeltLine(params Vector3[] points)
	{
		// Each point gets its own belt prebuild, and n points make n - 1 links; one point gives a
		// lone belt. The ids are still prebuild ids, so more links can be written before Build.
		int[] belts = points.Select(p => this.Place(2001, p, p)).ToArray();
		for (int i = 1; i < belts.Length; i++)
		{
			this.factory.WriteObjectConn(belts[i - 1], 0, true, belts[i], 1);
		}
		return belts;
	}

	/// <summary>
	/// The entity's index in cargoTraffic's belt pool, the id CargoTraffic's methods take.
	/// </summary>
	int Belt(int entityId) => this.factory.entityPool[entityId].beltId;

	// Takes what a belt carries into a box; the count of the item.
	int TakeFromBelt(int entityId, int itemId)
	{
		// A fresh 10-slot box, so the count is only what this call took off the belt.
		StorageComponent box = new StorageComponent(10);
		this.factory.cargoTraffic.PickupBeltItems(box, this.Belt(entityId), true);
		return box.GetItemCount(itemId);
	}

	StorageComponent Storage(int entityId) => this.factory.factoryStorage.storagePool[this.factory.entityPool[entityId].storageId];

	[Fact]
	public void ABuildingPlacedWhereVegetationStandsRemovesItAndDestructingItRemovesTheBuilding()
	{
		NearColliderLogic near = this.factory.planet.physics.nearColliderLogic;
		// The first vegetation that has a collider, lies away from the poles (|y| of its direction
		// under 0.5) and stands more than 0.5 above the radius.
		int vege = Enumerable.Range(1, this.factory.vegeCursor - 1).First(i => this.factory.vegePool[i].colliderId != 0 && Mathf.Abs(this.factory.vegePool[i].pos.normalized.y) < 0.5f && this.factory.vegePool[i].pos.magnitude > this.factory.planet.realRadius + 0.5f);
		Vector3 pos = this.factory.vegePool[vege].pos;
		int sand = GameMain.mainPlayer.sandCount;
		int entity = this.Build(2101, pos);
		Assert.True(entity > 0 && this.factory.entityPool[entity].storageId > 0 && this.factory.entityPool[entity].modelId > 0);
		Assert.Equal(0, this.factory.vegePool[vege].id);
		Assert.True(GameMain.mainPlayer.sandCount > sand);
		// Building there removes the vegetation, gives sand, levels the ground at that spot to mod
		// level 3 and leaves one entity within 3 of the point.
		Assert.Equal(3, this.factory.planet.data.GetModLevel(this.factory.planet.data.QueryIndex(pos)));
		int[] ids = new int[16];
		Assert.Equal(1, near.GetEntitiesInAreaNonAlloc(pos, 3f, ids));
		Assert.Equal(entity, ids[0]);

		int destructed = 0;
		this.factory.onDestruct += id => destructed = id;
		int protoId = 0;
		// Destructing hands back protoId 2101 through the ref argument, raises onDestruct with the
		// entity, frees its slot and leaves the area empty.
		this.factory.DestructFinally(GameMain.mainPlayer, entity, ref protoId);
		Assert.Equal(2101, protoId);
		Assert.Equal(entity, destructed);
		Assert.Equal(0, this.factory.entityPool[entity].id);
		Assert.Equal(0, near.GetEntitiesInAreaNonAlloc(pos, 3f, ids));
	}

	[Fact]
	public void ABeltLineCarriesAnItemFromItsHeadToItsRearAndEndsWhereABeltIsRemoved()
	{
		// Three belts a unit apart. A second insert at the head right after the first fails while
		// the first item is still there.
		int[] belts = this.BeltLine(this.At(0f, 0f), this.At(1f, 0f), this.At(2f, 0f)).Select(this.Build).ToArray();
		CargoTraffic traffic = this.factory.cargoTraffic;
		Assert.True(traffic.TryInsertItemAtHead(this.Belt(belts[0]), 1001));
		Assert.False(traffic.TryInsertItemAtHead(this.Belt(belts[0]), 1001));
		Host.Frames(60);
		Assert.Equal(1001, traffic.GetItemIdAtRear(this.Belt(belts[2])));
		Assert.Equal(traffic.beltPool[this.Belt(belts[0])].segPathId, traffic.beltPool[this.Belt(belts[2])].segPathId); // one path along the line
		BeltComponent head = traffic.beltPool[this.Belt(belts[0])];
		Assert.Equal(this.factory.entityPool[belts[1]].pos, traffic.beltRenderingBatch[head.modelBatchIndex].nodePool[head.modelIndex].pos); // drawn up to the belt built after it

		int protoId = 0;
		// Removing the middle belt clears the first belt's slot 0 link and its outputId, so the
		// first belt becomes a line end. A new item travels to its own rear within 40 frames and
		// can be picked there.
		this.factory.DestructFinally(GameMain.mainPlayer, belts[1], ref protoId);
		this.factory.ReadObjectConn(belts[0], 0, out bool _, out int next, out int _);
		Assert.Equal(0, next);
		Assert.Equal(0, traffic.beltPool[this.Belt(belts[0])].outputId);
		Assert.True(traffic.TryInsertItemAtHead(this.Belt(belts[0]), 1002));
		Host.Frames(40);
		Assert.Equal(1002, traffic.GetItemIdAtRear(this.Belt(belts[0])));
		Assert.Equal(1002, traffic.TryPickItemAtRear(this.Belt(belts[0]), 0, null));
	}

	[Fact]
	public void ASplitterAlternatesItsOutputsAndSendsTheFilteredItemToItsPriorityOutput()
	{
		// The splitter is placed first so its id can be linked: the input belt feeds splitter slot
		// 0, and splitter slots 1 and 2 feed slot 1 of each output belt. Everything is built only
		// after the links are written.
		int splitter = this.Place(2020, this.At(0f, 0f), this.At(0f, 0f));
		int[] line = this.BeltLine(this.At(-2f, 0f));
		int[] outputs = this.BeltLine(this.At(0f, 2f), this.At(0f, -2f));
		this.factory.WriteObjectConn(line[0], 0, true, splitter, 0);
		this.factory.WriteObjectConn(splitter, 1, true, outputs[0], 1);
		this.factory.WriteObjectConn(splitter, 2, true, outputs[1], 1);
		splitter = this.Build(splitter);
		int input = this.Build(line[0]);
		int[] outs = outputs.Select(this.Build).ToArray();
		CargoTraffic traffic = this.factory.cargoTraffic;
		// One item every 15 frames, then 30 more so the last reaches an output; four items
		// alternate, two to each output.
		Action<int[]> feed = items =>
		{
			foreach (int item in items)
			{
				Assert.True(traffic.TryInsertItemAtHead(this.Belt(input), item));
				Host.Frames(15);
			}
			Host.Frames(30);
		};
		feed(new int[] { 1001, 1001, 1001, 1001 });
		Assert.Equal(2, this.TakeFromBelt(outs[0], 1001));
		Assert.Equal(2, this.TakeFromBelt(outs[1], 1001));

		// in its window a click on an output's circle gives that output priority, and its filter circle picks the filter in the item picker
		GameMain.mainPlayer.position = this.factory.entityPool[splitter].pos; // the mecha walks to it
		GameMain.mainPlayer.controller.actionInspect.SetInspectee(EObjectType.Entity, splitter);
		Host.Frames(2);
		UISplitterWindow window = UIRoot.instance.uiGame.splitterWindow;
		Assert.True(window.active);
		Assert.True(window.transform.Find("legends").position.y < window.transform.Find("beltDCircle").position.y); // the legend at the window's foot, clear of the circles
		// click calls the Button's pointer-click handler directly instead of a screen click, then
		// runs one frame.
		Action<string> click = path =>
		{
			((UnityEngine.EventSystems.IPointerClickHandler)window.transform.Find(path).GetComponentInChildren<UnityEngine.UI.Button>()).OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
			Host.Frames(1);
		};
		click("beltCCircle");
		Input.SetMousePosition(window.transform.Find("beltCCircle").position); // its tip says what a click on it does
		Host.Frames(2);
		Assert.Equal("Cancel the port's priority", UIRoot.instance.buttonTipTransform.GetComponentsInChildren<UnityEngine.UI.Text>()[1].text);
		click("beltCFilterCircle");
		Assert.True(UIItemPicker.isOpened);
		Input.SetMousePosition(UIRoot.instance.uiGame.itemPicker.transform.Find("icons").position + new Vector3(10f, -56f, 0f)); // the iron ingot
		Host.Frames(1);
		Input.SetMouseButton(0, true);
		Host.Frames(1);
		Input.SetMouseButton(0, false);
		Host.Frames(1);
		// Once the filter is picked, outFilter holds it, and feeding two filtered and two other
		// items sends the filtered pair to outs[1] and the rest to outs[0].
		Assert.Equal(1101, traffic.splitterPool[this.factory.entityPool[splitter].splitterId].outFilter);
		feed(new int[] { 1101, 1001, 1101, 1001 });
		Assert.Equal(2, this.TakeFromBelt(outs[1], 1101));
		Assert.Equal(2, this.TakeFromBelt(outs[0], 1001));
	}

	[Fact]
	public void AStackOfStoragesAndAStackOfTanksTakeTheOverflow()
	{
		int lower = this.Build(2101, this.At(0f, 0f));
		int upper = this.Place(2101, this.At(0f, 0f), this.At(0f, 0f));
		// The upper storage shares the lower one's spot and is linked from lower slot 15 to upper
		// slot 14 before it is built, which makes it lower's nextStorage.
		this.factory.WriteObjectConn(lower, 15, true, upper, 14);
		upper = this.Build(upper);
		Assert.Same(this.Storage(upper), this.Storage(lower).nextStorage);
		// With SetBans(29) the lower storage holds 100 of this item, so of 101 inserts the last
		// goes up. A pick through the lower storage then takes the one in upper, leaving it empty.
		this.Storage(lower).SetBans(29);
		for (int i = 0; i < 101; i++)
		{
			Assert.True(this.factory.InsertInto(lower, 0, 1101));
		}
		Assert.Equal(100, this.Storage(lower).GetItemCount(1101));
		Assert.Equal(1, this.Storage(upper).GetItemCount(1101));
		Assert.Equal(1101, this.factory.PickFrom(lower, 0, 0, null));
		Assert.Equal(0, this.Storage(upper).GetItemCount(1101));

		// Two tanks stacked by the same slot 15 to slot 14 link, with a belt feeding the lower
		// tank's slot 0.
		int lowerTank = this.Place(2106, this.At(6f, 0f), this.At(6f, 0f));
		int topTank = this.Place(2106, this.At(6f, 0f), this.At(6f, 0f));
		int input = this.BeltLine(this.At(3f, 0f))[0];
		this.factory.WriteObjectConn(input, 0, true, lowerTank, 0);
		this.factory.WriteObjectConn(lowerTank, 15, true, topTank, 14);
		lowerTank = this.Build(lowerTank);
		int tank = this.factory.entityPool[lowerTank].tankId;
		int top = this.factory.entityPool[this.Build(topTank)].tankId;
		input = this.Belt(this.Build(input));
		TankComponent[] tanks = this.factory.factoryStorage.tankPool;
		Assert.True(this.factory.cargoTraffic.TryInsertItemAtHead(input, 1000));
		Host.Frames(30);
		Assert.Equal(1000, tanks[tank].fluidId);
		Assert.Equal(1, tanks[tank].currentCount);
		// Filling the lower tank to fluidStorageCount by hand sends the next unit up to the top
		// tank.
		tanks[tank].currentCount = tanks[tank].fluidStorageCount;
		Assert.True(this.factory.cargoTraffic.TryInsertItemAtHead(input, 1000));
		Host.Frames(30);
		Assert.Equal(tanks[tank].fluidStorageCount, tanks[tank].currentCount);
		Assert.Equal(1, tanks[top].currentCount);
		Assert.Equal(1000, tanks[top].fluidId);
		// Taking 10 from the lower tank lets the top tank's one unit fall back: the top goes to 0
		// and the lower to capacity - 10 + 1 = capacity - 9.
		tanks[tank].currentCount -= 10;
		Host.Frames(2);
		Assert.Equal(0, tanks[top].currentCount);
		Assert.Equal(tanks[tank].fluidStorageCount - 9, tanks[tank].currentCount);

		int output = this.Place(2001, this.At(9f, 0f), this.At(9f, 0f));
		// A belt linked to the lower tank's slot 1 draws the fluid out within 30 frames.
		this.factory.WriteObjectConn(lowerTank, 1, true, output, 1);
		output = this.Belt(this.Build(output));
		Host.Frames(30);
		Assert.Equal(1000, this.factory.cargoTraffic.GetItemIdAtRear(output));
	}

	[Fact]
	public void AnInserterMovesTheItemsOfItsFilterFromAStorageIntoAnother()
	{
		int from = this.Build(2101, this.At(-2f, 0f));
		int to = this.Build(2101, this.At(2f, 0f));
		this.Build(2203, this.At(0f, 3f));
		// The inserter runs from -0.6 to 0.6 between storages at -2 and 2, with filter 1101. It is
		// linked to pick from the source (slot 1) and put into the target (slot 0), with another
		// building at (0, 3).
		int inserter = this.Place(2011, this.At(-0.6f, 0f), this.At(0.6f, 0f), 1101);
		this.factory.WriteObjectConn(inserter, 1, false, from, -1);
		this.factory.WriteObjectConn(inserter, 0, true, to, -1);
		inserter = this.Build(inserter);
		// Two of each item go into the source: after 60 frames one filtered item has moved, after
		// 150 both have, and the other item stays put.
		this.Storage(from).AddItem(1101, 2);
		this.Storage(from).AddItem(1102, 2);
		Host.Frames(60);
		Assert.Equal(1, this.Storage(to).GetItemCount(1101));
		Host.Frames(90);
		Assert.Equal(2, this.Storage(to).GetItemCount(1101));
		Assert.Equal(0, this.Storage(to).GetItemCount(1102));
		Assert.Equal(2, this.Storage(from).GetItemCount(1102));

		// a belt built under the pick end of a standing inserter joins it
		inserter = this.Build(this.Place(2011, this.At(0f, -4f), this.At(0f, -2.8f)));
		// Scaling At(0, -4) by 1 + 0.25 / realRadius raises the belt about 0.25 above the
		// inserter's pick end. Building it must make that belt the inserter's pickTarget.
		int belt = this.Build(this.BeltLine(this.At(0f, -4f) * (1f + 0.25f / this.factory.planet.realRadius))[0]);
		Assert.Equal(belt, this.factory.factorySystem.inserterPool[this.factory.entityPool[inserter].inserterId].pickTarget);
	}

	[Fact]
	public void AnInserterFilterIsCopiedAndPastedOntoAnother()
	{
		int first = this.Build(this.Place(2011, this.At(-0.6f, 0f), this.At(0.6f, 0f), 1101));
		int second = this.Build(this.Place(2011, this.At(-0.6f, 2f), this.At(0.6f, 2f)));
		// Copying the filtered inserter sets the clipboard to Inserter. Pasting gives the
		// unfiltered one the filter and sign icon, and a storage cannot take the setting.
		this.factory.CopyEntitySetting(first);
		Assert.Equal(EntitySettingType.Inserter, EntitySettingDesc.clipboard.type);
		Assert.True(this.factory.CanPasteEntitySetting(second));
		this.factory.PasteEntitySetting(second);
		Assert.Equal(1101, this.factory.factorySystem.inserterPool[this.factory.entityPool[second].inserterId].filter);
		Assert.Equal(1101u, this.factory.entitySignPool[second].iconId0);
		Assert.False(this.factory.CanPasteEntitySetting(this.Build(2101, this.At(4f, 0f))));
	}

	[Fact]
	public void RemovingABuildingGivesItsItemsBackToThePlayer()
	{
		StorageComponent package = GameMain.mainPlayer.package;
		int storage = this.Build(2101, this.At(0f, 0f));
		// 150 items in a storage and one on a belt must be in the package after both are
		// destructed.
		this.Storage(storage).AddItem(1101, 150);
		int belt = this.Build(this.BeltLine(this.At(3f, 0f))[0]);
		Assert.True(this.factory.cargoTraffic.TryInsertItemAtHead(this.Belt(belt), 1102));
		int protoId = 0;
		this.factory.DestructFinally(GameMain.mainPlayer, storage, ref protoId);
		this.factory.DestructFinally(GameMain.mainPlayer, belt, ref protoId);
		Assert.Equal(150, package.GetItemCount(1101));
		Assert.Equal(1, package.GetItemCount(1102));
	}

	[Fact]
	public void AreaQueriesFindTheBuildingsAndPrebuildsNearAPointAndThePlayerGetsLiveCollidersNearIt()
	{
		Assert.NotNull(ColliderPool.instance);
		int storage = this.Build(2101, this.At(0f, 0f));
		int prebuild = this.Place(2101, this.At(4f, 0f), this.At(4f, 0f));
		this.Build(2101, this.At(30f, 0f));
		int[] ids = new int[16];
		NearColliderLogic near = this.factory.planet.physics.nearColliderLogic;
		// A storage at 0, a prebuild at 4 and a storage at 30: a radius-4 query around 2 finds the
		// first two. The building query gives the prebuild under the id Place returned, and the
		// prebuild query gives it negated.
		Assert.Equal(2, near.GetBuildingsInAreaNonAlloc(this.At(2f, 0f), 4f, ids));
		Assert.Equal(new int[] { storage, prebuild }.OrderBy(i => i), ids.Take(2).OrderBy(i => i));
		Assert.Equal(1, near.GetPrebuildsInAreaNonAlloc(this.At(2f, 0f), 4f, ids));
		Assert.Equal(-prebuild, ids[0]);

		int vege = Enumerable.Range(1, this.factory.vegeCursor - 1).First(i => this.factory.vegePool[i].colliderId != 0 && this.factory.vegePool[i].protoId != 9999); // a tree, not the landing capsule
		// With the player at the tree, two frames must bring up a live SphereCollider under
		// ColliderPool whose id is the tree's and whose position matches the physics data.
		GameMain.mainPlayer.position = this.factory.vegePool[vege].pos;
		Host.Frames(2);
		SphereCollider live = ColliderPool.instance.GetComponentsInChildren<SphereCollider>().FirstOrDefault(c => near.FindColliderId(c) == this.factory.vegePool[vege].colliderId);
		Assert.NotNull(live);
		Assert.Equal(this.factory.planet.physics.GetColliderData(this.factory.vegePool[vege].colliderId).pos, live.transform.position);
	}
}
