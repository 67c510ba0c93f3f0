namespace Tests;

using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The machine windows open on the building the player inspects, through UIGame, and act on it through their own buttons.
[Collection("game")]
public class MachineWindowTests
{
	static PlanetFactory Factory => GameMain.localPlanet.factory;

	static UIGame Game => UIRoot.instance.uiGame;

	// A point on the ground east of the mecha.
	static Vector3 Near(float east)
	{
		Vector3 up = GameMain.mainPlayer.position.normalized;
		return (up * GameMain.localPlanet.realRadius + Vector3.Cross(Vector3.up, up).normalized * east).normalized * GameMain.localPlanet.realRadius;
	}

	// A building finished at pos (on the veins given), as the mecha's drones finish a prebuild; the entity.
	static int Build(int itemId, Vector3 pos, int[] veins = null, int recipeId = 0) => TestGame.Finish(TestGame.Place(itemId, pos, recipeId, veins));

	/// <summary>
	/// Two frames for the window to open on the new inspectee.
	/// </summary>
	static void Inspect(int entityId)
	{
		GameMain.mainPlayer.controller.actionInspect.SetInspectee(EObjectType.Entity, entityId);
		Host.Frames(2);
	}

	// Clicks the button of a UIButton below the window, by its path.
	static void Click(Component window, string path)
	{
		((IPointerClickHandler)window.transform.Find(path).GetComponentInChildren<Button>()).OnPointerClick(new PointerEventData(EventSystem.current));
		Host.Frames(1);
	}

	// The assembler window's recipe button opens the recipe picker beside the window, on screen; the recipe clicked there is set. Iron taken from the
	// window's package grid into the hand goes into its serving box, where it stays when the window opens again, and the powered assembler makes gears
	// that its product button takes; its reset button gives back what is served and clears the recipe.
	[Fact]
	public void TheAssemblerWindowOpensOnTheInspectedAssemblerAndSetsTheRecipePicked()
	{
		TestGame.NewGame();
		int entity = Build(2303, Near(6f));
		// A coal plant with a tower between powers the assembler; the ten coal are its fuel.
		int plant = Build(2204, Near(14f));
		Build(2201, Near(10f));
		for (int i = 0; i < 10; i++)
			Factory.InsertInto(plant, 0, 1006);
		Inspect(entity);
		Assert.True(Game.assemblerWindow.active);
		Assert.False(Game.minerWindow.active);
		Assert.Equal(LDB.items.Select(2303).name, Game.assemblerWindow.transform.Find("title").GetComponent<Text>().text);
		TestGame.ClickAt(Game.assemblerWindow.transform.Find("recipe/recipeButton").position);
		Assert.True(UIRecipePicker.isOpened);
		RectTransform icons = (RectTransform)Game.recipePicker.transform.Find("icons");
		Rect screen = new Rect(0f, 0f, Screen.width, Screen.height);
		// The picker's grid lies wholly on screen and left of the window's left edge.
		Assert.True(screen.Contains(icons.TransformPoint(icons.rect.min)) && screen.Contains(icons.TransformPoint(icons.rect.max)));
		Assert.True(icons.TransformPoint(icons.rect.max).x < ((RectTransform)Game.assemblerWindow.transform).TransformPoint(((RectTransform)Game.assemblerWindow.transform).rect.min).x);
		TestGame.ClickAt(icons.position + new Vector3(10f, -10f, 0f)); // the first recipe of the picker's grid, the gear
		Assert.False(UIRecipePicker.isOpened);
		// A ref into the pool, so the later reads see the game's updates to this assembler.
		ref AssemblerComponent assembler = ref Factory.factorySystem.assemblerPool[Factory.entityPool[entity].assemblerId];
		Assert.Equal(1201, assembler.products[0]);

		// iron from the window's package grid into the hand, then into the serving box
		StorageComponent package = GameMain.mainPlayer.package;
		package.AddItem(1101, 10, 0, 1);
		Transform grid = Game.assemblerWindow.transform.Find("inventory/content");
		// (25, -25) is the middle of the grid's first slot of 50.
		TestGame.ClickAt(grid.position + new Vector3(25f, -25f, 0f));
		Assert.Equal(1101, GameMain.mainPlayer.inhandItemId);
		TestGame.ClickAt(Game.assemblerWindow.transform.Find("produce/serving/grid/content").position + new Vector3(25f, -25f, 0f));
		Assert.Equal(0, GameMain.mainPlayer.inhandItemId);
		int served = assembler.served[0];
		GameMain.mainPlayer.controller.actionInspect.InspectNothing(); // the window closed and opened again keeps the iron served
		Host.Frames(1);
		Inspect(entity);
		Assert.Equal(served, assembler.served[0]);
		// 200 frames for at least one gear.
		Host.Frames(200);
		Assert.True(assembler.produced[0] > 0);

		// its products taken by their button go to the mecha's package, with a toast of the count got
		int made = assembler.produced[0];
		int had = package.GetItemCount(1201);
		TestGame.ClickAt(Game.assemblerWindow.transform.Find("produce/products/productButton0").position);
		Assert.Equal(had + made, package.GetItemCount(1201));
		Assert.Equal(0, assembler.produced[0]);
		Host.Frames(2);
		// The toast names the count got, after ": + ".
		Assert.Contains(Host.Screen(), line => line.StartsWith("UI Root/uiGame/itemupTips/") && line.EndsWith(": + " + made));

		// the reset button gives the iron served back to the package and clears the recipe
		int iron = package.GetItemCount(1101) + assembler.served[0] + (assembler.replicating ? assembler.requireCounts[0] : 0);
		TestGame.ClickAt(Game.assemblerWindow.transform.Find("produce/resetButton").position);
		Assert.Equal(0, assembler.recipeId);
		Assert.Equal(iron, package.GetItemCount(1101));
		GameMain.mainPlayer.controller.actionInspect.InspectNothing();
		Host.Frames(1);
		Assert.False(Game.assemblerWindow.active);
	}

	// A player-built lab starts idle: its first matrix button makes it make electromagnetic matrices, the back button makes it idle again and its
	// research button puts it and the lab stacked on it into research; matrices put in from the hand by the first button research the queued tech.
	[Fact]
	public void TheLabWindowChoosesAMatrixRecipeOrResearchAndTakesMatricesFromTheHand()
	{
		TestGame.NewGame();
		GameHistoryData history = GameMain.history;
		// The prerequisites are unlocked so that 1411 can be queued.
		foreach (int pre in new int[] { 1001, 1002, 1201, 1401 })
			history.UnlockTech(pre);
		Assert.True(history.EnqueueTech(1411));
		Vector3 pos = Near(6f);
		int lower = Build(2901, pos);
		// The upper lab is placed 2% farther from the centre. It is joined, slot 14 to the lower's
		// 15, while still a prebuild with a negative id, so it is finished stacked.
		int upperPrebuild = TestGame.Place(2901, pos * 1.02f);
		Factory.WriteObjectConn(-upperPrebuild, 14, false, lower, 15);
		int upper = TestGame.Finish(upperPrebuild);
		int plant = Build(2204, Near(14f));
		Build(2201, Near(10f));
		for (int i = 0; i < 10; i++)
			Factory.InsertInto(plant, 0, 1006);
		LabComponent[] labs = Factory.factorySystem.labPool;
		int lab = Factory.entityPool[lower].labId;
		Inspect(lower);
		Assert.True(Game.labWindow.active);
		TestGame.ClickAt(Game.labWindow.transform.Find("items/0").position);
		Assert.True(labs[lab].matrixMode);
		Assert.Equal(6001, labs[lab].products[0]);
		TestGame.ClickAt(Game.labWindow.transform.Find("back").position);
		Assert.False(labs[lab].matrixMode);
		TestGame.ClickAt(Game.labWindow.transform.Find("product").position);
		Assert.True(labs[lab].researchMode);
		// Research mode set on the lower lab reaches the stacked one.
		Assert.True(labs[Factory.entityPool[upper].labId].researchMode);
		GameMain.mainPlayer.SetHandItemId_Unsafe(6001);
		GameMain.mainPlayer.SetHandItemCount_Unsafe(10);
		// The first item button, with matrices in hand, puts them into the lab.
		TestGame.ClickAt(Game.labWindow.transform.Find("items/0").position);
		Assert.Equal(0, GameMain.mainPlayer.inhandItemId);
		long uploaded = history.techStates[1411].hashUploaded;
		Host.Frames(120);
		Assert.True(history.techStates[1411].hashUploaded > uploaded);
		Assert.True(labs[Factory.entityPool[upper].labId].matrixServed[0] > 0); // the lower lab passes matrices up the stack
	}

	// Each building the game builds opens its own window (and only it) with no error while it updates, its buttons apart on screen and the
	// groups of other kinds hidden; ending the inspection closes it.
	[Fact]
	public void EachBuildingOpensItsOwnWindow()
	{
		TestGame.NewGame();
		System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();
		// Exceptions logged while the windows update are collected and asserted empty at the end.
		Application.LogCallback log = (condition, stackTrace, type) =>
		{
			if (type == LogType.Exception)
				errors.Add(condition + stackTrace);
		};
		Application.logMessageReceived += log;
		(int item, ManualBehaviour window)[] buildings =
		{
			(2203, Game.powerGeneratorWindow), (2204, Game.powerGeneratorWindow), (2205, Game.powerGeneratorWindow), (2206, Game.powerNodeWindow),
			(2201, Game.powerNodeWindow), (2209, Game.powerExchangerWindow), (2301, Game.minerWindow),
			(2901, Game.labWindow), (2314, Game.fractionateWindow), (2311, Game.ejectorWindow), (2312, Game.siloWindow), (2106, Game.tankWindow),
			(2020, Game.splitterWindow), (2001, Game.beltWindow), (2103, Game.stationWindow), (2101, Game.storageWindow)
		};
		for (int i = 0; i < buildings.Length; i++)
		{
			// The first iron vein, under which the miner is placed.
			int vein = System.Array.FindIndex(Factory.veinPool, v => v.id > 0 && v.type == EVeinType.Iron);
			if (buildings[i].item == 2301)
				GameMain.mainPlayer.position = Factory.veinPool[vein].pos; // the mecha walks to a vein
			// The other buildings stand 8, 12, 16 and 20 west of the mecha, cycling with i.
			int entity = (buildings[i].item == 2301) ? Build(2301, Factory.veinPool[vein].pos, new int[] { vein }) : Build(buildings[i].item, Near(-8f - 4f * (i % 4)));
			Inspect(entity);
			Host.Frames(3);
			Assert.True(buildings[i].window.active, buildings[i].window.name);
			// Of the distinct windows in the table, exactly one is open.
			Assert.Single(buildings.Select(b => b.window).Distinct(), w => w.active);
			Vector3[] buttons = buildings[i].window.GetComponentsInChildren<Button>().Select(b => b.transform.position).ToArray();
			if (i < 9 || buildings[i].item == 2020) // the generator, node, exchanger, miner, lab, fractionator and splitter windows
			{
				// No two buttons share a position, and each lies on the screen.
				Assert.Equal(buttons.Length, buttons.Distinct().Count());
				Assert.All(buttons, p => Assert.True(new Rect(0f, 0f, Screen.width, Screen.height).Contains(p)));
			}
			if (buildings[i].item == 2204) // a thermal plant shows no wind or light strength
				Assert.False(Game.powerGeneratorWindow.transform.Find("strength").gameObject.activeSelf);
			if (buildings[i].item == 2201) // the inspected tower's coverage is drawn around it
				Assert.Contains(Game.powerGizmo.areas, area => area.gameObject.activeSelf && area.transform.localPosition == Factory.entityPool[entity].pos);
			if (buildings[i].item == 2209)
			{
				TestGame.ClickAt(Game.powerExchangerWindow.transform.Find("mode/charge").position); // the exchanger's mode buttons set its target state
				// Charge sets the target state to 1.
				Assert.Equal(1f, Factory.powerSystem.excPool[Factory.entityPool[entity].powerExcId].targetState);
			}
		}
		GameMain.mainPlayer.controller.actionInspect.InspectNothing();
		Host.Frames(1);
		Application.logMessageReceived -= log;
		// Ending the inspection closes whichever window was open.
		Assert.DoesNotContain(buildings, b => b.window.active);
		Assert.Empty(errors);
	}

	// The generator window's fuel button loads the fuel in hand into a thermal plant, and with an empty hand takes it back.
	[Fact]
	public void TheGeneratorWindowLoadsAndUnloadsTheFuelInHand()
	{
		TestGame.NewGame();
		int entity = Build(2204, Near(-8f));
		Inspect(entity);
		Assert.True(Game.powerGeneratorWindow.active);
		GameMain.mainPlayer.SetHandItemId_Unsafe(1006); // five coal in hand
		GameMain.mainPlayer.SetHandItemCount_Unsafe(5);
		TestGame.ClickAt(Game.powerGeneratorWindow.transform.Find("fuel/fuel-button").position);
		// A ref into the pool, so the reads after the second click see it emptied.
		ref PowerGeneratorComponent generator = ref Factory.powerSystem.genPool[Factory.entityPool[entity].powerGenId];
		Assert.Equal(1006, generator.fuelId);
		Assert.Equal(5, generator.fuelCount);
		Assert.Equal(0, GameMain.mainPlayer.inhandItemId);
		// With an empty hand, the same button takes the fuel back.
		TestGame.ClickAt(Game.powerGeneratorWindow.transform.Find("fuel/fuel-button").position);
		Assert.Equal(0, generator.fuelId);
		Assert.Equal(1006, GameMain.mainPlayer.inhandItemId);
		Assert.Equal(5, GameMain.mainPlayer.inhandItemCount);
	}

	// A station row's item button opens the item picker; the item hovered there shows its tip, and the one clicked is the row's item. The row's
	// icon takes the items in hand into its slot, and its take-back button empties the slot into the package.
	[Fact]
	public void TheItemPickerSetsTheItemOfAStationRowAndTipsTheHoveredItem()
	{
		TestGame.NewGame();
		int entity = Build(2103, Near(-10f));
		Inspect(entity);
		UIStationStorage row = Game.stationWindow.GetComponentsInChildren<UIStationStorage>()[0];
		TestGame.ClickAt(row.transform.Find("select").position);
		Assert.True(UIItemPicker.isOpened);
		RectTransform icons = (RectTransform)Game.itemPicker.transform.Find("icons");
		Input.SetMousePosition(icons.position + new Vector3(10f, -10f, 0f)); // the iron ore's cell, the first of the grid
		// 40 frames for the hover tip to show.
		Host.Frames(40);
		Assert.Contains(Host.Screen(), line => line.StartsWith("UI Root/uiGame/itemPicker/") && line.EndsWith("nameText: " + LDB.items.Select(1001).name));
		Input.SetMouseButton(0, true);
		Host.Frames(1);
		Input.SetMouseButton(0, false);
		Host.Frames(1);
		Assert.False(UIItemPicker.isOpened);
		StationStore[] slots = Factory.transport.stationPool[Factory.entityPool[entity].stationId].storage;
		Assert.Equal(1001, slots[0].itemId);

		// the row's icon pressed with iron ore in hand takes it into the slot; the pointer on it shows the take-back button, which empties the slot
		GameMain.mainPlayer.SetHandItemId_Unsafe(1001);
		GameMain.mainPlayer.SetHandItemCount_Unsafe(10);
		Transform icon = row.transform.Find("item");
		TestGame.ClickAt(icon.position);
		Assert.Equal(10, slots[0].count);
		Assert.Equal(0, GameMain.mainPlayer.inhandItemId);
		Transform takeBack = icon.Find("take-back");
		Assert.True(takeBack.gameObject.activeSelf);
		int had = GameMain.mainPlayer.package.GetItemCount(1001);
		TestGame.ClickAt(takeBack.position);
		Assert.Equal(0, slots[0].itemId);
		Assert.Equal(had + 10, GameMain.mainPlayer.package.GetItemCount(1001));
	}

	// Pressing the belt window's item icon takes the belt's items into the package, or puts the held item on the belt.
	[Fact]
	public void TheBeltWindowsIconTakesTheBeltsItemsAndPutsTheHeldOne()
	{
		TestGame.NewGame();
		int entity = Build(2001, Near(-6f));
		int belt = Factory.entityPool[entity].beltId;
		Assert.True(Factory.cargoTraffic.TryInsertItemAtHead(belt, 1101));
		Inspect(entity);
		StorageComponent package = GameMain.mainPlayer.package;
		int had = package.GetItemCount(1101);
		// The pointer rests a frame on the icon before the press, and the button is held two
		// frames.
		Input.SetMousePosition(Game.beltWindow.transform.Find("item").position);
		Host.Frames(1);
		Input.SetMouseButton(0, true);
		Host.Frames(2);
		Input.SetMouseButton(0, false);
		Host.Frames(1);
		Assert.Equal(had + 1, package.GetItemCount(1101));
		GameMain.mainPlayer.SetHandItems(1101, 1, 0);
		Input.SetMouseButton(0, true);
		Host.Frames(2);
		Input.SetMouseButton(0, false);
		Host.Frames(1);
		Assert.Equal(0, GameMain.mainPlayer.inhandItemId);
		Host.Frames(60); // it runs to the belt's end
		Assert.Equal(1101, Factory.cargoTraffic.GetItemIdAtRear(belt));
	}

	// A click on a slot of the storage window's grid takes its stack into the mecha's hand.
	[Fact]
	public void TheStorageGridMovesAStackToTheHand()
	{
		TestGame.NewGame();
		int entity = Build(2101, Near(6f));
		StorageComponent storage = Factory.factoryStorage.storagePool[Factory.entityPool[entity].storageId];
		storage.AddItem(1101, 30, 0, storage.size);
		Inspect(entity);
		Assert.True(Game.storageWindow.active);
		// (10, -10) falls inside the first slot.
		Input.SetMousePosition(Game.storageWindow.transform.Find("grid/content").position + new Vector3(10f, -10f, 0f));
		Host.Frames(1);
		Input.SetMouseButton(0, true);
		Host.Frames(1);
		Input.SetMouseButton(0, false);
		Host.Frames(1);
		Assert.Equal(1101, GameMain.mainPlayer.inhandItemId);
		Assert.Equal(30, GameMain.mainPlayer.inhandItemCount);
		Assert.Equal(0, storage.GetItemCount(1101));
	}

	// With the package open beside the box, a stack clicked from the package into the box's grid fills the box, and a click takes it back; a press on
	// the bans slider leaves open the slots left of it, and the tank window's switches turn by the pointer.
	[Fact]
	public void TheStorageWindowTakesAStackFromTheHandAndGivesItBackAndItsSliderBansSlots()
	{
		TestGame.NewGame();
		Player player = GameMain.mainPlayer;
		player.package.AddItem(1006, 20, 0, 1);
		int entity = Build(2101, Near(6f));
		StorageComponent storage = Factory.factoryStorage.storagePool[Factory.entityPool[entity].storageId];
		Inspect(entity);
		// E opens the package beside the box's window, so both grids take clicks.
		Press(KeyCode.E);
		Vector3 package = Game.inventory.transform.Find("grid/content").position + new Vector3(25f, -25f, 0f);
		Vector3 box = Game.storageWindow.transform.Find("grid/content").position + new Vector3(25f, -25f, 0f);
		TestGame.ClickAt(package);
		// At 50 a slot, 100 right of the first slot's middle is the third slot, grids[2].
		TestGame.ClickAt(box + new Vector3(100f, 0f, 0f));
		Assert.Equal(0, player.inhandItemCount);
		Assert.Equal(20, storage.grids[2].count);
		// The same slot clicked with an empty hand gives the stack back.
		TestGame.ClickAt(box + new Vector3(100f, 0f, 0f));
		Assert.Equal(20, player.inhandItemCount);
		// 50 right is the package's second slot.
		TestGame.ClickAt(package + new Vector3(50f, 0f, 0f));
		Assert.Equal(20, player.package.grids[1].count);
		Assert.Equal(0, storage.GetItemCount(1006));
		RectTransform bans = (RectTransform)Game.storageWindow.transform.Find("bans");
		// The offset from the slider's middle to a quarter of its width; with 30 slots the press
		// leaves 8 open.
		TestGame.ClickAt(bans.position + new Vector3(bans.rect.width * 0.25f - bans.rect.width * 0.5f, 0f, 0f)); // a quarter along: 8 of 30 open
		Assert.Equal(storage.size - 8, storage.bans);

		int tank = Build(2106, Near(12f));
		Inspect(tank);
		Assert.True(Game.tankWindow.active);
		// The switch is compared to its starting state, whichever it is.
		bool input = Factory.factoryStorage.tankPool[Factory.entityPool[tank].tankId].inputSwitch;
		TestGame.ClickAt(Game.tankWindow.transform.Find("input").position);
		Assert.NotEqual(input, Factory.factoryStorage.tankPool[Factory.entityPool[tank].tankId].inputSwitch);
	}

	// The game menu's statistics button opens the statistics window, whose product tab lists what the factory made.
	[Fact]
	public void TheStatisticsWindowListsAnItemTheFactoryProduced()
	{
		TestGame.NewGame();
		Host.Frames(90); // the game menu slides in
		Assert.True(Host.Click("statistics-button"));
		Host.Frames(1);
		Assert.True(Game.production.active); // on its products tab
		int assembler = Build(2303, Near(6f), null, 5); // gears from iron ingots, powered by a coal plant through a tower
		int plant = Build(2204, Near(14f));
		Build(2201, Near(10f));
		// A frame for the new buildings to join before fuel and iron go in.
		Host.Frames(1);
		Factory.InsertInto(plant, 0, 1006);
		Factory.InsertInto(assembler, 0, 1101);
		// 150 frames for gears to be made and counted.
		Host.Frames(150);
		Assert.Contains(Host.Screen(), line => line.StartsWith("UI Root/uiGame/production/") && line.EndsWith("itemName: " + LDB.items.Select(1201).name));
		UIProductEntry gears = System.Array.Find(Game.production.GetComponentsInChildren<UIProductEntry>(), e => e.itemId == 1201);
		TestGame.ClickAt(gears.transform.Find("favorite1").position); // a row's first favourite button marks its item, and the first filter lists only those
		Assert.Equal(1, GameMain.statistics.production.favoriteIds[1201]);
		TestGame.ClickAt(Game.production.transform.Find("favorite/1").position);
		Assert.Equal(new int[] { 1201 }, System.Array.ConvertAll(Game.production.transform.Find("product/list").GetComponentsInChildren<UIProductEntry>(), e => e.itemId));
		// The tab buttons sit under one parent or the other, depending on the window's layout.
		string tabs = Game.production.transform.Find("vertical-tab").gameObject.activeSelf ? "vertical-tab/" : "horizontal-tab/";
		TestGame.ClickAt(Game.production.transform.Find(tabs + "power").position); // the power tab shows the planet's generation instead of the products
		Assert.False(Game.production.transform.Find("product").gameObject.activeSelf);
		Assert.Contains(Host.Screen(), line => line.StartsWith("UI Root/uiGame/production/power/generation/productText: ") && line.EndsWith(" M"));
	}

	// P switches the statistics window and H the tutorial window, as their game menu buttons do.
	[Fact]
	public void PAndHSwitchTheStatisticsAndTutorialWindows()
	{
		TestGame.NewGame();
		Press(KeyCode.P);
		Assert.True(Game.production.active);
		Press(KeyCode.P);
		Assert.False(Game.production.active);
		Press(KeyCode.H);
		Assert.True(Game.tutorialWindow.active);
		Press(KeyCode.H);
		Assert.False(Game.tutorialWindow.active);
	}

	// The build menu's keys and buttons put a building in hand: 2 opens the logistics category, F1 takes its first item, the belt, and a click on it
	// puts it back; X is the remove mode; 9 opens the foundation's group, whose dig button takes it in hand to dig. A stack held with the package full
	// stays in hand.
	[Fact]
	public void TheBuildMenuKeysAndButtonsPutTheBeltInHand()
	{
		TestGame.NewGame();
		GameMain.mainPlayer.package.AddItem(2001, 10, 0, GameMain.mainPlayer.package.size);
		GameMain.history.UnlockRecipe(35); // the belt
		Press(KeyCode.Alpha2);
		Assert.Equal(2, Game.buildMenu.currentCategory);
		Press(KeyCode.F1);
		Assert.Equal(2001, GameMain.mainPlayer.inhandItemId);
		Assert.Equal(ECommand.Build, GameMain.mainPlayer.controller.cmd.type);
		Host.Frames(30);
		TestGame.ClickAt(Game.buildMenu.childButtons[1].transform.position);
		Assert.Equal(0, GameMain.mainPlayer.inhandItemId);
		TestGame.ClickAt(Game.buildMenu.categoryButtons[2].transform.position); // the open category's button closes it
		Assert.Equal(0, Game.buildMenu.currentCategory);
		Press(KeyCode.X);
		Assert.True(Game.buildMenu.isRemoveMode);
		GameMain.history.UnlockRecipe(49); // the foundation: its group's dig button takes it in hand to dig
		Press(KeyCode.Alpha9);
		TestGame.ClickAt(Game.buildMenu.reformTypeButton1.transform.position);
		Assert.Equal(1, GameMain.mainPlayer.controller.actionBuild.reformType);
		Assert.Equal(1131, GameMain.mainPlayer.inhandItemId);

		// with the package full, the stack held stays in hand when another item is taken, as it has nowhere to go
		GameMain.mainPlayer.package.AddItem(1005, GameMain.mainPlayer.package.size * 1000);
		// The package is now full of 1005, added up to size × 1000, so the held ingots have no
		// slot to go to.
		GameMain.mainPlayer.SetHandItemId_Unsafe(1101);
		GameMain.mainPlayer.SetHandItemCount_Unsafe(5);
		Press(KeyCode.Alpha2);
		Press(KeyCode.F1);
		Assert.Equal(1101, GameMain.mainPlayer.inhandItemId);
		Assert.Equal(5, GameMain.mainPlayer.inhandItemCount);
	}

	/// <summary>
	/// The key is held one frame, then one frame lets the game react.
	/// </summary>
	static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Host.Frames(1);
		Input.SetKey(key, false);
		Host.Frames(1);
	}

	// The statistics window's power, research and Dyson tabs, each opened by its button, list their entries one below another below the combo
	// boxes, as the product rows are, and these entries have no favourite buttons.
	[Fact]
	public void TheStatisticsPowerResearchAndDysonTabsListTheirEntriesOneBelowAnother()
	{
		TestGame.NewGame();
		Press(KeyCode.P);
		string tabs = Game.production.transform.Find("vertical-tab").gameObject.activeSelf ? "vertical-tab/" : "horizontal-tab/";
		foreach (string tab in new[] { "power", "research", "dyson" })
		{
			TestGame.ClickAt(Game.production.transform.Find(tabs + tab).position);
			Transform panel = Game.production.transform.Find(tab);
			RectTransform time = (RectTransform)panel.Find("time");
			// The bottom of the time box. y grows upward, so each entry's top must be at or below
			// the bottom of the one above.
			float below = time.TransformPoint(time.rect.min).y;
			foreach (RectTransform entry in panel.GetComponentsInChildren<UIProductEntry>().Select(e => e.rectTransform))
			{
				Assert.True(entry.TransformPoint(entry.rect.max).y <= below);
				below = entry.TransformPoint(entry.rect.min).y;
			}
			// No UIButton in the panel means no favourite buttons.
			Assert.Empty(panel.GetComponentsInChildren<UIButton>());
		}
	}
}
