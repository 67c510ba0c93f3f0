/*
 * Drives the running game through simulated input to check the mecha's movement, energy, travel,
 * camera and building. Input set through Input.SetKey, SetMouseButton, SetMousePosition and
 * SetScroll takes effect as Host.Frames steps the game, so each helper sets input and then steps
 * frames. Most tests start from TestGame.NewGame; points on the terrain come from Ahead and Ground
 * and reach the pointer through MouseAt. Factory pools are read by index, a slot counting as live
 * when its id equals its index. The "game" collection keeps these tests from running alongside
 * others that share the one game.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("game")]
public class PlayerTests
{
	/// <summary>
	/// The key is held one frame and released one, so two Press calls in a row arrive as two
	/// presses, not one hold.
	/// </summary>
	static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Host.Frames(1);
		Input.SetKey(key, false);
		Host.Frames(1);
	}

	// the mecha walks a second ahead, off the landing capsule beside it, and stops
	static void WalkOff()
	{
		Input.SetKey(KeyCode.W, true);
		Host.Frames(60);
		Input.SetKey(KeyCode.W, false);
		Host.Frames(30);
	}

	// a new game, the mecha off the capsule with the item in hand
	static Player InHand(int item, int count)
	{
		TestGame.NewGame(1);
		WalkOff();
		Player player = GameMain.mainPlayer;
		// builds draw on this count, so InHand(2001, 20) leaves 20 less the prebuilds placed
		player.package.AddItem(item, count, false);
		player.SetHandItems(item, 0, 0);
		return player;
	}

	[Fact]
	public void KeysReachTheGameUntilAFullscreenMenuHoldsThemAndTheBuiltinKeysNameThem()
	{
		TestGame.NewGame();
		Input.SetKey(KeyCode.W, true);
		Host.Frames(2);
		Xunit.Assert.True(VFInput.moveForward.pressing);
		Input.SetKey(KeyCode.W, false);
		Host.Frames(2);
		Xunit.Assert.False(VFInput.moveForward.pressing);
		// Escape pauses the game behind a fullscreen menu, after which a held W no longer reaches
		// moveForward
		Press(KeyCode.Escape);
		Xunit.Assert.True(GameMain.isPaused);
		Input.SetKey(KeyCode.W, true);
		Host.Frames(2);
		Xunit.Assert.False(VFInput.moveForward.pressing);
		Input.SetKey(KeyCode.W, false);
		// each name is looked up in the builtin key table, First throwing if one is missing, and
		// the bound keys must print as W, Space and B
		Xunit.Assert.Equal(new[] { "W", "Space", "B" }, new[] { "向前移动", "跳跃", "建造模式" }.Select(n => Configs.key.builtinKeys.First(k => k.name == n).key.ToString()));
	}

	/// <summary>
	/// Distance from the planet's centre minus the ground's radius below, so standing gives zero:
	/// 200.3 from the centre over ground at 200.0 gives 0.3.
	/// </summary>
	static float Altitude(Player player)
	{
		return player.position.magnitude - player.planetData.data.QueryModifiedHeight(player.position);
	}

	[Fact]
	public void TheMechaStandsOnTheBirthPlanetWalksWhereTheCameraLooksJumpsAndTakesOffOnADoubleJump()
	{
		TestGame.NewGame(1);
		Player player = GameMain.mainPlayer;
		Host.Frames(60);
		Xunit.Assert.Same(GameMain.localPlanet, player.planetData);
		Xunit.Assert.InRange(Altitude(player), -0.5f, 0.5f);
		Input.SetKey(KeyCode.W, true);
		Host.Frames(30); // the woken mecha leaves the landing capsule's collider
		Vector3 start = player.position;
		Host.Frames(60);
		// the two run animations' weights summing past 0.9 show the mecha is running
		Xunit.Assert.True(player.animator.runSlow.weight + player.animator.runFast.weight > 0.9f);
		Input.SetKey(KeyCode.W, false);
		Vector3 moved = player.position - start;
		Xunit.Assert.InRange(moved.magnitude, 3f, 7f);
		// a positive dot with the camera's forward means it moved where the camera looks
		Xunit.Assert.True(Vector3.Dot(moved, Camera.main.transform.forward) > 0f);
		Xunit.Assert.InRange(Altitude(player), -0.5f, 0.5f);
		Host.Frames(30);
		// one Space press is a jump: shortly after, the state is still Walk with the mecha above
		// half a metre
		Press(KeyCode.Space);
		Host.Frames(8);
		Xunit.Assert.Equal(EMovementState.Walk, player.movementState);
		Xunit.Assert.True(Altitude(player) > 0.5f);
		// a second press while airborne takes off into Fly and climbs past ten metres within 120
		// frames
		Press(KeyCode.Space);
		Host.Frames(120);
		Xunit.Assert.Equal(EMovementState.Fly, player.movementState);
		Xunit.Assert.True(Altitude(player) > 10f);
		Xunit.Assert.True(player.animator.fly.weight > 0.9f);
	}

	[Fact]
	public void FuelInTheReactorRaisesCoreEnergyFasterThanTheCoreAloneUpToItsCap()
	{
		TestGame.NewGame();
		Mecha mecha = GameMain.mainPlayer.mecha;
		// the core starts 2.5e6 below its cap so charging stays under it; sixty frames must gain
		// corePowerGen within one percent
		mecha.coreEnergy = mecha.coreEnergyCap - 2.5e6;
		Host.Frames(60);
		double coreOnly = mecha.coreEnergy - (mecha.coreEnergyCap - 2.5e6);
		// with fuel in, the next sixty frames must gain core and reactor generation together, one
		// of the ten items going into the reactor
		mecha.reactorStorage.AddItem(1006, 10, false);
		double before = mecha.coreEnergy;
		Host.Frames(60);
		Xunit.Assert.InRange(coreOnly, 0.99 * mecha.corePowerGen, 1.01 * mecha.corePowerGen);
		Xunit.Assert.InRange(mecha.coreEnergy - before, 0.99 * (mecha.corePowerGen + mecha.reactorPowerGen), 1.01 * (mecha.corePowerGen + mecha.reactorPowerGen));
		Xunit.Assert.Equal(1006, mecha.reactorItemId);
		Xunit.Assert.Equal(9, mecha.reactorStorage.grids.Sum(g => g.count));
		// a further sixty frames must land exactly on the cap, so charging stops there
		Host.Frames(60);
		Xunit.Assert.Equal(mecha.coreEnergyCap, mecha.coreEnergy);
	}

	[Fact]
	public void NavigationToAnotherPlanetFliesUpSailsAndLeavesTheBirthPlanetWhereAWarperWarps()
	{
		TestGame.NewGame();
		Player player = GameMain.mainPlayer;
		PlanetData birth = player.planetData;
		player.mecha.thrusterLevel = 2;
		PlanetData target = GameMain.localStar.planets.First(p => p != birth);
		double distance = (target.uPosition - player.uPosition).magnitude;
		player.navigation.Navigate(target.id, Vector3.up * target.realRadius);
		// after 600 frames the mecha has left the birth planet, no planet is local, and it is over
		// 1000 closer to the target
		Host.Frames(600);
		Xunit.Assert.True(player.sailing);
		Xunit.Assert.Null(player.planetData);
		Xunit.Assert.Null(GameMain.localPlanet);
		Xunit.Assert.True(player.navigation.navigating);
		Xunit.Assert.True(player.navigation.absoluteDistToTarget < distance - 1000.0);

		player.mecha.thrusterLevel = 3;
		player.mecha.warpStorage.AddItem(Mecha.WARPER_ITEMID, 1, false);
		// with a warper in warpStorage, CapsLock gives the warp command and uses the warper up
		// before Press returns
		Press(KeyCode.CapsLock);
		Xunit.Assert.True(player.warpCommand);
		Xunit.Assert.False(player.mecha.HasWarper());
		Host.Frames(60);
		Xunit.Assert.True(player.warpState > 0.2f);
	}

	/// <summary>
	/// Projects a world point through the main camera onto the pointer, dropping depth; callers
	/// read the build condition or raycast right after, so two frames are stepped first.
	/// </summary>
	static void MouseAt(Vector3 world)
	{
		Vector3 screen = Camera.main.WorldToScreenPoint(world);
		Input.SetMousePosition(new Vector3(screen.x, screen.y, 0f));
		Host.Frames(2);
	}

	/// <summary>
	/// Button 0 is the left button and 1 the right, each held one frame and released one.
	/// </summary>
	static void Click(int button = 0)
	{
		Input.SetMouseButton(button, true);
		Host.Frames(1);
		Input.SetMouseButton(button, false);
		Host.Frames(1);
	}

	// a point on the ground d metres ahead of the mecha where the camera looks, and the direction to its right
	static Vector3 Ahead(Player player, float d, out Vector3 right)
	{
		Vector3 point = Ground(player.position + Camera.main.transform.forward * d);
		// right is the cross of the mecha's up, its position from the centre, with the way to the
		// point, so it runs along the ground across the look
		right = Vector3.Cross(player.position, point - player.position).normalized;
		return point;
	}

	// the point on the ground at the planet's height above or below the given one
	static Vector3 Ground(Vector3 point)
	{
		return point.normalized * GameMain.localPlanet.data.QueryModifiedHeight(point);
	}

	/// <summary>
	/// Counts live prebuilds, slots 1 to prebuildCursor - 1 whose id equals the slot; a cursor of 1
	/// gives zero, and the tests expect zero once the drones finish.
	/// </summary>
	static int Alive(PlanetFactory factory)
	{
		return Enumerable.Range(1, factory.prebuildCursor - 1).Count(i => factory.prebuildPool[i].id == i);
	}

	[Fact]
	public void BeltsInHandClickedFromAStartToAnEndBecomePrebuildsThatTheDronesBuildIntoAConnectedLine()
	{
		Player player = InHand(2001, 20);
		PlanetFactory factory = player.factory;
		Vector3 right;
		Vector3 start = Ahead(player, 6f, out right);
		MouseAt(start);
		Click();
		// the first click fixes the line's start, putting the build command at stage 1; the
		// second, at the end, commits it
		Xunit.Assert.Equal(1, player.controller.cmd.stage);
		MouseAt(Ground(start + right * 6f));
		// six metres across gives four to eight previews
		Xunit.Assert.InRange(player.controller.actionBuild.buildPreviews.Count, 4, 8);
		Click();
		int count = Alive(factory);
		Xunit.Assert.InRange(count, 4, 8);
		// each prebuild took one item from the package, e.g. six prebuilds leave 14
		Xunit.Assert.Equal(20 - count, player.package.GetItemCount(2001));
		double energy = player.mecha.coreEnergy;
		Host.Frames(900);
		Xunit.Assert.Equal(0, Alive(factory));
		int[] belts = Enumerable.Range(1, factory.entityCursor - 1).Where(i => factory.entityPool[i].id == i && factory.entityPool[i].beltId > 0).Select(i => factory.entityPool[i].beltId).ToArray();
		Xunit.Assert.Equal(count, belts.Length);
		// all belts but the last feed another, so they form one chain
		Xunit.Assert.Equal(count - 1, belts.Count(b => factory.cargoTraffic.beltPool[b].outputId > 0));
		CargoPath path = factory.cargoTraffic.GetCargoPath(factory.cargoTraffic.beltPool[belts[0]].segPathId); // one path along the line's belts
		Xunit.Assert.Equal(count, path.belts.Count);
		// the path's ends are over count - 2 apart, so it runs along the line rather than folding
		// back
		Xunit.Assert.True((path.pointPos[0] - path.pointPos[path.pathLength - 1]).magnitude > count - 2);
		Xunit.Assert.True(player.mecha.coreEnergy < energy);
		Xunit.Assert.Equal(player.mecha.droneCount, player.mecha.idleDroneCount);
	}

	// An inserter dragged from a box to another takes from the first and puts into the second: its tip shows both ends, the trips a second
	// over the cells it spans and the box's items to filter by; it is built joining them, with the filter chosen.
	[Fact]
	public void AnInserterDraggedFromABoxToAnotherShowsItsTipAndIsBuiltJoiningThem()
	{
		Player player = InHand(2101, 2);
		PlanetFactory factory = player.factory;
		Vector3 right;
		Vector3 from = Ahead(player, 6f, out right);
		Vector3 to = Ground(from + right * 5f);
		foreach (Vector3 spot in new Vector3[] { from, to })
		{
			MouseAt(spot);
			Click();
		}
		Host.Frames(600); // the drones build the boxes
		int[] boxes = Enumerable.Range(1, factory.entityCursor - 1).Where(i => factory.entityPool[i].id == i && factory.entityPool[i].storageId > 0).ToArray();
		// only the first box gets items, making it the pick end and the source of the filter
		// choices
		factory.factoryStorage.storagePool[factory.entityPool[boxes[0]].storageId].AddItemStacked(1101, 10);
		player.package.AddItem(2011, 1, false);
		player.SetHandItems(2011, 0, 0);
		MouseAt(factory.entityPool[boxes[0]].pos);
		Click();
		MouseAt(factory.entityPool[boxes[1]].pos);
		UIInserterBuildTip tip = UIRoot.instance.uiGame.inserterBuildTip;
		Xunit.Assert.True(tip.active);
		Xunit.Assert.True(tip.input && tip.output);
		int cells = tip.gridLen;
		Xunit.Assert.InRange(cells, 3, 4);
		Xunit.Assert.Equal(boxes[0], tip.outputEntityId);
		// Host.Screen lists on-screen text as UI path and text; one line under the tip must end
		// with the translated trips label
		Xunit.Assert.Contains(Host.Screen(), line => line.StartsWith("UI Root/uiGame/inserterBuildTip/") && line.EndsWith(StringTranslate.Translate("往返每秒")));
		Input.SetKey(KeyCode.RightArrow, true); // the arrow keys choose the filter among the box's items
		Host.Frames(1);
		Input.SetKey(KeyCode.RightArrow, false);
		Xunit.Assert.Equal(1101, tip.selectedFilter);
		Click();
		Click(1); // right clicks put the inserter out of hand and the tip goes
		Click(1);
		Xunit.Assert.False(tip.active);
		Host.Frames(600);
		int inserter = Enumerable.Range(1, factory.factorySystem.inserterCursor - 1).First(i => factory.factorySystem.inserterPool[i].id == i);
		Xunit.Assert.Equal(boxes[0], factory.factorySystem.inserterPool[inserter].pickTarget);
		Xunit.Assert.Equal(boxes[1], factory.factorySystem.inserterPool[inserter].insertTarget);
		Xunit.Assert.Equal(1101, factory.factorySystem.inserterPool[inserter].filter);
		// e.g. a span of three cells gives three times the item's inserterSTT
		Xunit.Assert.Equal(LDB.items.Select(2011).prefabDesc.inserterSTT * cells, factory.factorySystem.inserterPool[inserter].stt); // its swing over the cells it spans
	}

	// A belt line dragged onto a splitter ends in one of its slots as its input; each dragged from the splitter starts in another as its output.
	[Fact]
	public void ABeltLineDraggedOntoASplitterAndOneDraggedFromItJoinItsSlots()
	{
		Player player = InHand(2001, 20);
		PlanetFactory factory = player.factory;
		Vector3 right;
		Vector3 at = Ahead(player, 6f, out right);
		// the splitter is placed on a grid-snapped point and finished at once by TestGame, which
		// returns the entity id
		int splitter = TestGame.Finish(TestGame.Place(2020, player.planetData.aux.Snap(at, true, false)));
		Vector3 center = factory.entityPool[splitter].pos;
		Vector3 top = center + center.normalized * 1.2f; // the pointer on the splitter's top
		Vector3 leg = Vector3.zero;
		// one line runs from four metres aside onto the splitter's top, the other from the top out
		// four metres to the other side
		foreach (Vector3[] ends in new Vector3[][] { new Vector3[] { Ground(center - right * 4f), top }, new Vector3[] { top, Ground(center + right * 4f) } })
		{
			MouseAt(ends[0]);
			Click();
			MouseAt(ends[1]);
			Xunit.Assert.Equal(EBuildCondition.Ok, player.controller.actionBuild.condition);
			// after the loop leg is the second line's first preview offset from the centre, toward
			// the first output
			leg = player.controller.actionBuild.buildPreviews[0].lpos - center;
			Click();
		}
		Vector3 away = Vector3.Cross(right, center.normalized).normalized; // across the line in, off the side the first output leaves by
		// away is negated when it points along leg: a dot of 0.7 gives Sign 1 and flips it,
		// sending the second output off the other side
		away *= -Mathf.Sign(Vector3.Dot(away, leg) + 0.01f);
		MouseAt(top + leg.normalized * 0.8f); // a second output from the splitter's top pointed at its edge beside the first output's belt
		Click();
		MouseAt(Ground(center + away * 4f));
		Xunit.Assert.Equal(EBuildCondition.Ok, player.controller.actionBuild.condition);
		Click();
		Host.Frames(900);
		SplitterComponent sp = factory.cargoTraffic.splitterPool[factory.entityPool[splitter].splitterId];
		int[] ins = new int[] { sp.input0, sp.input1, sp.input2, sp.input3 }.Where(b => b > 0).ToArray();
		int[] outs = new int[] { sp.output0, sp.output1, sp.output2, sp.output3 }.Where(b => b > 0).ToArray();
		Xunit.Assert.Single(ins);
		Xunit.Assert.Equal(2, outs.Length);
		Xunit.Assert.True((factory.entityPool[factory.cargoTraffic.beltPool[ins[0]].entityId].pos - center).magnitude < 1.5f); // the first line ends beside it, on the side it comes in by where the grid's lines bend
		// the input line's last belt has no outputId, its end being the splitter's slot
		Xunit.Assert.Equal(0, factory.cargoTraffic.beltPool[ins[0]].outputId);
		Xunit.Assert.Equal(0, factory.cargoTraffic.beltPool[outs[0]].backInputId);
	}

	// A box placed on a box stands on its top and takes its overflow.
	[Fact]
	public void ABoxPlacedOnABoxStacksOnIt()
	{
		Player player = InHand(2101, 2);
		PlanetFactory factory = player.factory;
		Vector3 right;
		Vector3 spot = Ahead(player, 6f, out right);
		MouseAt(spot);
		Click();
		Host.Frames(600);
		int lower = factory.entityCursor - 1;
		MouseAt(factory.entityPool[lower].pos);
		Xunit.Assert.Equal(EBuildCondition.Ok, player.controller.actionBuild.condition);
		Click();
		Host.Frames(600);
		int upper = factory.entityCursor - 1;
		Xunit.Assert.True(factory.entityPool[upper].pos.magnitude > factory.entityPool[lower].pos.magnitude + 1.5f);
		// the lower storage's next is the upper one, the link overflow passes along
		Xunit.Assert.Equal(factory.entityPool[upper].storageId, factory.factoryStorage.storagePool[factory.entityPool[lower].storageId].next);
	}

	// A miner clicked over a vein takes the veins under it and mines them into its count; away from veins it is refused, and so is a water
	// pump on dry land; an inserter dragged over more than four cells is refused, its tip counting four.
	[Fact]
	public void AMinerTakesTheVeinsUnderItAndMinesThemWhereAPumpWithoutWaterAndALongInserterAreRefused()
	{
		Player player = InHand(2301, 1);
		PlanetFactory factory = player.factory;
		// nearest live non-oil vein standing over 0.3 above the planet's radius
		int vein = Enumerable.Range(1, factory.veinCursor - 1).Where(i => factory.veinPool[i].id == i && factory.veinPool[i].type != EVeinType.Oil && factory.veinPool[i].pos.magnitude > factory.planet.realRadius + 0.3f).OrderBy(i => (factory.veinPool[i].pos - player.position).sqrMagnitude).First();
		Vector3 pos = factory.veinPool[vein].pos;
		Vector3 look = Camera.main.transform.forward;
		// the look is flattened onto the ground at the vein by removing its part along the vein's
		// up
		look -= pos.normalized * Vector3.Dot(look, pos.normalized);
		player.position = (pos - look.normalized * 10f).normalized * factory.planet.realRadius; // the mecha ten metres before the vein, looking at it
		Host.Frames(90);
		player.package.AddItem(2306, 1, false);
		player.SetHandItems(2306, 0, 0);
		MouseAt(pos); // the vein's dry land
		Xunit.Assert.Equal(EBuildCondition.NeedWater, player.controller.actionBuild.condition);
		player.SetHandItems(2301, 0, 0);
		// three metres ahead is short of the vein ten metres off, so no vein lies under the miner
		MouseAt(player.position + look.normalized * 3f);
		Click();
		Xunit.Assert.Equal(EBuildCondition.NeedResource, player.controller.actionBuild.condition);
		MouseAt(pos);
		Xunit.Assert.Equal(EBuildCondition.Ok, player.controller.actionBuild.condition);
		Click();
		// another building 3.5 metres to the vein's side, finished at once
		TestGame.Finish(TestGame.Place(2203, (pos + Vector3.Cross(pos, look).normalized * 3.5f).normalized * factory.planet.realRadius));
		Host.Frames(1500);
		MinerComponent miner = factory.factorySystem.minerPool.First(m => m.id > 0);
		Xunit.Assert.Contains(vein, miner.veins.Take(miner.veinCount));
		Xunit.Assert.True(miner.productCount > 0);

		player.package.AddItem(2011, 1, false);
		player.SetHandItems(2011, 0, 0);
		// an inserter dragged from three metres ahead to eight metres aside spans more than four
		// cells
		MouseAt(Ground(player.position + look.normalized * 3f));
		Click();
		MouseAt(Ground(player.position + look.normalized * 3f + Vector3.Cross(pos, look).normalized * 8f));
		Xunit.Assert.Equal(EBuildCondition.TooFar, player.controller.actionBuild.condition);
		Xunit.Assert.Equal(4, UIRoot.instance.uiGame.inserterBuildTip.gridLen);
	}

	[Fact]
	public void AClickPlacesOnlyWhereTheConditionsHoldAndSaysWhichFailsRemoveModeTakesBackAndFoundationPaves()
	{
		Player player = InHand(2101, 1);
		PlanetFactory factory = player.factory;
		PlayerAction_Build build = player.controller.actionBuild;
		// the build grid is found by scanning every engine object; First throws if none has it
		UIBuildingGrid grid = Engine.objects.Select(o => o.GetComponent<UIBuildingGrid>()).First(g => g != null);
		Vector3 right;
		Vector3 spot = Ahead(player, 6f, out right);
		MouseAt(spot);
		Material tint = grid.gridRnd.sharedMaterial;
		Xunit.Assert.True(grid.gridRnd.enabled); // the build grid is drawn in the build mode's tint
		Xunit.Assert.Equal(grid.buildColor, tint.GetColor("_TintColor"));
		Click();
		Host.Frames(2);
		Xunit.Assert.Equal(1, Alive(factory));
		Xunit.Assert.Equal(EBuildCondition.Collide, build.condition);
		Click();
		// the only box is already placed, so clear ground eight metres aside gives NotEnoughItem
		MouseAt(Ground(spot + right * 8f));
		Xunit.Assert.Equal(EBuildCondition.NotEnoughItem, build.condition);
		Click();
		Xunit.Assert.Equal(1, Alive(factory));
		// both failed conditions share one tip line, joined by ' | '
		Xunit.Assert.Contains(Host.Screen(), l => l == "UI Root/tipText: Collides with another building | Not enough items");

		player.SetHandItems(0, 0, 0);
		player.controller.cmd.type = ECommand.Build;
		// an empty hand and mode -1 on the build command select removal, drawn in the destruct
		// tint
		player.controller.cmd.mode = -1;
		Vector3 placed = factory.prebuildPool[1].pos;
		MouseAt(placed + placed.normalized * 0.5f);
		Xunit.Assert.Equal(grid.destructColor, tint.GetColor("_TintColor"));
		Click();
		Xunit.Assert.Equal(0, Alive(factory));
		Xunit.Assert.Equal(1, player.package.GetItemCount(2101));
		Click(1);
		Xunit.Assert.NotEqual(ECommand.Build, player.controller.cmd.type);
		Xunit.Assert.False(grid.gridRnd.enabled);

		player.package.AddItem(1131, 10, false);
		player.SetSandCount(1000000);
		player.SetHandItems(1131, 0, 0);
		MouseAt(Ground(spot - right * 4f));
		Xunit.Assert.Equal(1f, tint.GetFloat("_ReformMode"));
		// the cells the foundation will pave, each counted once however often the first
		// reformCount entries of reformIndices repeat it
		int cells = build.reformIndices.Take(build.reformCount).Distinct().Count();
		Click();
		Xunit.Assert.Equal(10 - cells, player.package.GetItemCount(1131)); // one a cell paved
		Xunit.Assert.True(player.sandCount < 1000000);
		Xunit.Assert.NotEqual(0, factory.platformSystem.GetReformType(factory.platformSystem.GetReformIndexForPosition(build.reformCenter)));
	}

	[Fact]
	public void QOverAVeinBelowTheRadiusTakesAMinerAndARightClickWalksTheMechaThereAndMinesItIntoThePackageUntilTheStopKey()
	{
		TestGame.NewGame(1);
		Player player = GameMain.mainPlayer;
		PlanetFactory factory = player.factory;
		// nearest live non-oil vein lying over a metre below the radius
		int vein = Enumerable.Range(1, factory.veinCursor - 1).Where(i => factory.veinPool[i].id == i && factory.veinPool[i].type != EVeinType.Oil && factory.veinPool[i].pos.magnitude < factory.planet.realRadius - 1f).OrderBy(i => (factory.veinPool[i].pos - player.position).sqrMagnitude).First();
		Vector3 pos = factory.veinPool[vein].pos;
		// the item the vein yields comes from its type's entry; planetAmount is the planet's total
		// of that type
		int item = LDB.veins.Select((int)factory.veinPool[vein].type).MiningItem;
		int amount = factory.veinPool[vein].amount;
		long planetAmount = factory.planet.veinAmounts[(int)factory.veinPool[vein].type];
		Host.Frames(30);
		Vector3 look = Camera.main.transform.forward;
		look -= pos.normalized * Vector3.Dot(look, pos.normalized);
		player.position = (pos - look.normalized * 10f).normalized * factory.planet.realRadius; // the mecha ten metres before the vein, looking at it
		Host.Frames(90);
		MouseAt(pos);
		Xunit.Assert.Equal(ECommand.Mine, player.controller.cmd.type);
		// Q over the vein takes a miner in hand and switches to the build view
		Press(KeyCode.Q);
		Xunit.Assert.Equal(2301, player.inhandItemId);
		Xunit.Assert.Equal(EViewMode.Build, UIGame.viewMode);
		Click(1); // the miner put back
		Click(1); // out of build mode
		Host.Frames(2);
		Xunit.Assert.Equal(ECommand.Mine, player.controller.cmd.type);
		Click(1);
		Xunit.Assert.Equal(EOrderType.Mine, player.currentOrder.type);
		Host.Frames(300);
		Xunit.Assert.True((player.position - pos).magnitude < 5f);
		Xunit.Assert.Equal(vein, player.controller.actionMine.miningId);
		int mined = player.package.GetItemCount(item);
		Xunit.Assert.InRange(mined, 2, 5);
		// each mined item comes off both the vein's amount and the planet's total
		Xunit.Assert.Equal(amount - mined, factory.veinPool[vein].amount);
		Xunit.Assert.Equal(planetAmount - mined, factory.planet.veinAmounts[(int)factory.veinPool[vein].type]);
		// S stops the mining; the count then stays put for 120 frames
		Press(KeyCode.S);
		Host.Frames(120);
		Xunit.Assert.Equal(0, player.controller.actionMine.miningId);
		Xunit.Assert.Equal(mined, player.package.GetItemCount(item));
	}

	static float CameraDistance()
	{
		return (Camera.main.transform.position - GameMain.mainPlayer.position).magnitude;
	}

	static void Scroll(float notches)
	{
		Input.SetScroll(notches);
		Host.Frames(60);
	}

	// the wheel moves the ground camera (not while the prologue holds its distance), a middle drag turns it, and build mode moves to the build view where the options ask for it
	[Fact]
	public void TheWheelMovesTheGroundCameraADragTurnsItAndBuildModeMovesToTheBuildViewAndBack()
	{
		TestGame.NewGame(1);
		Host.Frames(30);
		float near = CameraDistance();
		Scroll(-5f);
		Xunit.Assert.True(CameraDistance() > near + 2f);
		// with disableDist set, scrolling moves the distance by under 0.2; cleared, scrolling in
		// brings it closer
		GameCamera.instance.rtsPoser.disableDist = true;
		float far = CameraDistance();
		Scroll(5f);
		Xunit.Assert.InRange(CameraDistance(), far - 0.2f, far + 0.2f);
		GameCamera.instance.rtsPoser.disableDist = false;
		Scroll(5f);
		Xunit.Assert.True(CameraDistance() < far - 2f);

		Vector3 forward = Camera.main.transform.forward;
		// a hundred-pixel drag with the middle button held turns the view 30 to 70 degrees
		Input.SetMousePosition(new Vector3(900f, 500f, 0f));
		Input.SetKey(KeyCode.Mouse2, true);
		Host.Frames(1);
		Input.SetMousePosition(new Vector3(1000f, 500f, 0f));
		Host.Frames(1);
		Input.SetKey(KeyCode.Mouse2, false);
		Host.Frames(60);
		Xunit.Assert.InRange(Vector3.Angle(forward, Camera.main.transform.forward), 30f, 70f);

		// buildingViewMode 0, once applied, makes build mode move the camera to a steeper view and
		// back
		DSPGame.globalOption.buildingViewMode = 0;
		DSPGame.globalOption.Apply();
		float pitch = Vector3.Angle(Camera.main.transform.forward, -GameMain.mainPlayer.position);
		Press(KeyCode.B);
		Host.Frames(60);
		Xunit.Assert.Equal(EViewMode.Build, UIGame.viewMode);
		Xunit.Assert.True(Vector3.Angle(Camera.main.transform.forward, -GameMain.mainPlayer.position) < pitch - 10f);
		Click(1);
		Host.Frames(60);
		Xunit.Assert.Equal(EViewMode.Normal, UIGame.viewMode);
		Xunit.Assert.Equal(pitch, Vector3.Angle(Camera.main.transform.forward, -GameMain.mainPlayer.position), 0);
		// the option goes back to 1 so later tests in the collection start from it
		DSPGame.globalOption.buildingViewMode = 1;
		DSPGame.globalOption.Apply();
	}

	[Fact]
	public void AClickOnABuildingSelectsItAndAShiftClickTakesItsItemInHand()
	{
		Player player = InHand(2101, 1);
		PlanetFactory factory = player.factory;
		Vector3 right;
		Vector3 spot = Ahead(player, 8f, out right);
		MouseAt(spot);
		Click();
		Click(1); // the item put back
		Click(1); // out of build mode
		Host.Frames(600);
		int entity = Enumerable.Range(1, factory.entityCursor - 1).First(i => factory.entityPool[i].id == i && factory.entityPool[i].protoId == 2101);
		int inspected = 0;
		// the handler records the id each time the inspected object changes
		player.controller.actionInspect.onInpecteeChange += (type, id) => inspected = id;
		MouseAt(factory.entityPool[entity].pos + factory.entityPool[entity].pos.normalized * 0.5f);
		Xunit.Assert.Equal(entity, player.controller.cmd.raycast.castEntity.id);
		Click();
		Xunit.Assert.Equal(EObjectType.Entity, player.controller.actionInspect.inspectType);
		Xunit.Assert.Equal(entity, player.controller.actionInspect.inspectId);
		Xunit.Assert.Equal(entity, inspected);
		// a shift click on the selected box takes its item in hand and sets up a copy of it
		Input.SetKey(KeyCode.LeftShift, true);
		Host.Frames(2);
		Click();
		Input.SetKey(KeyCode.LeftShift, false);
		Host.Frames(2);
		Xunit.Assert.Equal(2101, player.inhandItemId);
		Xunit.Assert.Equal(ECommand.Build, player.controller.cmd.type);
		Xunit.Assert.Equal(entity, player.controller.actionBuild.copyObjId);
	}
}
