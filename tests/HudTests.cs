using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Options, credits and the in-game HUD, driven from the start as a player does.
[Collection("game")]
public class HudTests
{
	/// <summary>
	/// Ends any game an earlier test left running, so each test starts from the main menu as a
	/// player does.
	/// </summary>
	static void MainMenu()
	{
		Host.Start();
		TestGame.EndGame();
	}

	/// <summary>
	/// Inactive objects with the same name are passed over. First throws when no active one exists,
	/// which fails the test at the lookup.
	/// </summary>
	static GameObject Find(string name)
	{
		return Engine.objects.First(o => o.name == name && o.activeInHierarchy);
	}

	/// <summary>
	/// The world point of the rect's centre. This differs from transform.position whenever the
	/// pivot is not centred. The cast throws for a control without a RectTransform.
	/// </summary>
	static Vector3 Middle(Component control)
	{
		RectTransform rect = (RectTransform)control.transform;
		return rect.TransformPoint(rect.rect.center);
	}

	/// <summary>
	/// The key is held one frame so its press is seen, and two more frames let the HUD react before
	/// the caller asserts.
	/// </summary>
	static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Host.Frames(1);
		Input.SetKey(key, false);
		Host.Frames(2);
	}

	[Fact]
	public void CreditsPagesShowInTurnFasterOnPlusAndTheScreenClosesAfterTheLastOrOnBack()
	{
		MainMenu();
		Xunit.Assert.True(Host.Click("creditsButton"));
		UICredits credits = UIRoot.instance.creditsScreen;
		Xunit.Assert.True(credits.active);
		// Two presses of plus; the frame count asserted below expects the credits to run at three
		// times the speed.
		TestGame.ClickAt(Find("plus-button").transform.position);
		TestGame.ClickAt(Find("plus-button").transform.position);
		List<string> shown = new List<string>();
		int frames = 0;
		// At most 3000 frames, ending as soon as the screen closes, so a screen that never closes
		// fails on the assertions below and does not hang.
		for (; frames < 3000 && credits.active; frames++)
		{
			Host.Frames(1);
			// The page on show is the first active child that is neither a button nor unnamed.
			string page = credits.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.GetComponent<Button>() == null && t.name != "").Select(t => t.name).FirstOrDefault();
			// A page stays on screen many frames, so each name is recorded once, in the order it
			// first appears.
			if (page != null && !shown.Contains(page))
			{
				shown.Add(page);
				if (shown.Count == 2)
				{
					TestGame.ClickAt(Find("pause-button").transform.position); // paused, the page waits
					// These 300 paused frames are not added to frames, so the speed check below
					// counts only running time.
					Host.Frames(300);
					Xunit.Assert.True(Find("page-2").activeSelf);
					TestGame.ClickAt(Find("pause-button").transform.position);
				}
			}
		}
		Xunit.Assert.False(credits.active);
		Xunit.Assert.Equal(new[] { "page-1", "page-2", "thanks-1", "thanks-2" }, shown);
		// 30 s of credits is 1800 frames at 60 a second; at three times the speed that is 600,
		// inside the 1000 allowed.
		Xunit.Assert.True(frames < 1000, "at three times the speed the pages take a third of their time: " + frames); // 18 s of pages and 12 s of scrolling

		Xunit.Assert.True(Host.Click("creditsButton")); // the back button closes the screen on the first page
		// 60 frames for the screen to open on its first page before back is clicked.
		Host.Frames(60);
		TestGame.ClickAt(Find("back-button").transform.position);
		Host.Frames(30);
		Xunit.Assert.False(credits.active);
	}

	[Fact]
	public void TheGameMenuShowsTheResearchOnItsTechButtonAndItsTipAndItsDetailToggles()
	{
		TestGame.NewGame();
		UIGame ui = UIRoot.instance.uiGame;
		GameHistoryData history = GameMain.history;
		// First throws if no tech can be queued at the start of a new game.
		TechProto tech = LDB.techs.dataArray.First(t => history.CanEnqueueTech(t.ID));
		Xunit.Assert.True(history.EnqueueTech(tech.ID));
		TechState state = history.techStates[tech.ID];
		// hashNeeded / 4 is integer division; its remainder is too small to move the fill at the
		// two decimals checked.
		state.hashUploaded = state.hashNeeded / 4;
		history.techStates[tech.ID] = state;
		// 90 frames let the game menu slide in and refresh its tech button.
		Host.Frames(90);
		Xunit.Assert.True(ui.gameMenu.active);
		Xunit.Assert.Equal(0.25f, ui.gameMenu.techProgress.fillAmount, 2);
		// A tech without an icon shows the menu's default icon.
		Xunit.Assert.Same(tech.iconSprite ?? ui.gameMenu.defaultTechIcon, ui.gameMenu.techImage.sprite);

		Input.SetMousePosition(ui.gameMenu.button0.transform.position); // the pointer on the tech button shows its tip
		Host.Frames(2);
		Text[] tip = UIRoot.instance.buttonTipTransform.GetComponentsInChildren<Text>();
		Xunit.Assert.Equal("Tech Tree", tip[0].text);
		Xunit.Assert.EndsWith("Researching <color=\"#FD965EC0\">" + tech.name + "</color>", tip[1].text); // a one-level tech, named without a level
		Xunit.Assert.Contains(tech.name, tip[1].text);
		Input.SetMousePosition(Vector3.zero);
		Host.Frames(1);
		Xunit.Assert.Empty(UIRoot.instance.buttonTipTransform.GetComponentsInChildren<Text>());

		// The assertions compare to the flag's starting value, so the test holds whichever way it
		// starts.
		bool sign = EntitySignRenderer.showSign;
		// The sign button takes no click until the details toggle is on.
		Xunit.Assert.False(Host.Click("sign-button"));
		Xunit.Assert.True(Host.Click("details-toggle"));
		Xunit.Assert.True(Host.Click("sign-button"));
		Host.Frames(1);
		Xunit.Assert.Equal(!sign, EntitySignRenderer.showSign);
		Xunit.Assert.Equal(!sign, ui.gameMenu.dfSignButton.highlighted);
		Xunit.Assert.True(Host.Click("mecha-button"));
		Xunit.Assert.True(ui.mechaWindow.active);
	}

	[Fact]
	public void TheEnergyBarFollowsCoreEnergyAndTheMechaWindowOpensOnItsKeyAndDrags()
	{
		TestGame.NewGame();
		UIGame ui = UIRoot.instance.uiGame;
		Mecha mecha = GameMain.mainPlayer.mecha;
		mecha.coreEnergy = mecha.coreEnergyCap * 0.1;
		Host.Frames(2);
		Image bar = ui.mechaEnergy.GetComponentInChildren<Image>();
		// The bar's fill is the core's share of its cap, here 0.1, checked to three decimals.
		Xunit.Assert.Equal((float)(mecha.coreEnergy / mecha.coreEnergyCap), bar.fillAmount, 3);
		Xunit.Assert.Matches(@"^5\.0\d* MJ$", Find("energy-text").GetComponent<Text>().text.Trim()); // a tenth of 50 MJ
		// The arrow shows only while the total energy change is positive.
		Xunit.Assert.Equal(mecha.totalEnergyChange > 0 ? 1 : 0, ui.mechaEnergy.GetComponentsInChildren<Image>().Count(i => i.enabled && i.name.StartsWith("arrow")));

		Input.SetKey(KeyCode.C, true);
		Host.Frames(1);
		Input.SetKey(KeyCode.C, false);
		Host.Frames(10);
		Xunit.Assert.True(ui.mechaWindow.active);
		Xunit.Assert.Equal("No fuel", Find("propValue5").GetComponent<Text>().text);
		Xunit.Assert.Equal(mecha.idleDroneCount + " / " + mecha.droneCount, Find("droneCountText").GetComponent<Text>().text);

		Vector3 title = Find("title").transform.position; // dragged by its title bar
		Vector3 window = ui.mechaWindow.transform.position;
		Input.SetMousePosition(title);
		// The button goes down on the title and stays down two frames before the pointer moves, so
		// the drag starts on the title bar.
		Input.SetMouseButton(0, true);
		Host.Frames(2);
		Input.SetMousePosition(title + new Vector3(-200f, -100f, 0f));
		Host.Frames(60);
		Input.SetMouseButton(0, false);
		Host.Frames(60);
		// The window moves by exactly the pointer's offset, (-200, -100).
		Xunit.Assert.Equal(window + new Vector3(-200f, -100f, 0f), ui.mechaWindow.transform.position);

		Input.SetKey(KeyCode.Escape, true);
		Host.Frames(1);
		Input.SetKey(KeyCode.Escape, false);
		// Checked with no frame after the release: the window closes in the frame Escape is down,
		// and the game does not pause.
		Xunit.Assert.False(ui.mechaWindow.active);
		Xunit.Assert.False(GameMain.isPaused);
	}

	[Fact]
	public void TheMechaLabTakesTheResearchItemsFromThePackageShowsThemAndResearches()
	{
		TestGame.NewGame();
		UIGame ui = UIRoot.instance.uiGame;
		GameHistoryData history = GameMain.history;
		Player player = GameMain.mainPlayer;
		TechProto tech = LDB.techs.Select(1001);
		// Two of each item; the lab takes one of the first into its rows.
		player.package.AddItem(tech.Items[0], 2);
		player.package.AddItem(tech.Items[1], 2);
		Xunit.Assert.True(history.EnqueueTech(1001));
		Host.Frames(60);
		Xunit.Assert.True(ui.mechaLab.active);
		UIMechaLabItem[] rows = ui.mechaLab.GetComponentsInChildren<UIMechaLabItem>();
		Xunit.Assert.Equal(tech.Items, rows.Select(r => r.itemId).OrderBy(i => i));
		Xunit.Assert.Equal(1, player.package.GetItemCount(tech.Items[0])); // one taken in, a hash a tick uses it up
		long hashes = history.TechState(1001).hashUploaded;
		// At a hash a tick, 60 frames make about 60 hashes. The range 50 to 60 allows for the
		// start.
		Xunit.Assert.InRange(hashes, 50, 60);
		// One item holds 3600 points and each hash uses ItemPoints[0] of them. With 55 hashes at
		// 60 points, 3600 - 3300 = 300 are left, a fill of 300 / 3600 ≈ 0.08.
		int left = 3600 - (int)hashes * tech.ItemPoints[0];
		Text count = rows[0].GetComponentInChildren<Text>();
		// Items still needed, by integer division: ItemPoints[0] × (HashNeeded − hashes) / 3600.
		Xunit.Assert.Equal("0 / " + (tech.ItemPoints[0] * (tech.HashNeeded - hashes) / 3600), count.text);
		Xunit.Assert.Equal(left / 3600f, rows[0].transform.Find("percent").GetComponent<Image>().fillAmount, 2);

		Xunit.Assert.True(Host.Click("supply-button")); // no more supply: the research stops when the points run out
		Xunit.Assert.False(history.autoManageLabItems);
		// 400 frames outlast the points of the one item taken in; with supply off, the second item
		// stays in the package.
		Host.Frames(400);
		Xunit.Assert.Equal(1, player.package.GetItemCount(tech.Items[0]));
		// So one item gives 3600 / ItemPoints[0] hashes.
		Xunit.Assert.Equal(3600 / tech.ItemPoints[0], history.TechState(1001).hashUploaded);
	}

	// F opens the replicator on the unlocked hand-craft recipes; its make button takes the inputs of the picked recipe, at its multiplier, from the
	// package and makes the products into it in the recipe's time on replicator power; with too few inputs it takes nothing and says so.
	[Fact]
	public void TheReplicatorMakesThePickedRecipeFromThePackageInItsTime()
	{
		TestGame.NewGame();
		UIGame ui = UIRoot.instance.uiGame;
		StorageComponent package = GameMain.mainPlayer.package;
		package.AddItem(1001, 20);
		// Counted after the add, as a new game's package may already hold ore or ingots.
		int ore = package.GetItemCount(1001);
		int ingots = package.GetItemCount(1101);
		Input.SetKey(KeyCode.F, true);
		Host.Frames(1);
		Input.SetKey(KeyCode.F, false);
		Host.Frames(1);
		Xunit.Assert.True(ui.replicator.active);
		// Recipe cells are 46 wide, so (23, -23) is the middle of the first one.
		Vector3 cell = ui.replicator.recipeImage.transform.position + new Vector3(23f, -23f, 0f); // the first cell: iron ingot's recipe
		TestGame.ClickAt(cell);
		// Plus sets the multiplier to 2, shown as the "/ 2" of the input line.
		TestGame.ClickAt(Find("plus-button").transform.position);
		Xunit.Assert.Equal(LDB.items.Select(1001).name + "  " + ore + " / 2\r\n", ui.replicator.inputText.text);
		Vector3 make = Find("replicate-button").transform.position;
		TestGame.ClickAt(make);
		// The inputs leave the package at the click, before anything is made.
		Xunit.Assert.Equal(ore - 2, package.GetItemCount(1001));
		Host.Frames(30);
		Xunit.Assert.Equal(ingots, package.GetItemCount(1101));
		// Each tick draws a sixtieth of the replicator's power, booked as a negative change.
		Xunit.Assert.Equal(-GameMain.mainPlayer.mecha.replicatePower / 60.0, GameMain.mainPlayer.mecha.energyChanges[Mecha.EC_REPLICATE], 0);
		Host.Frames(90); // two of 60 ticks at speed 1
		Xunit.Assert.Equal(ingots + 2, package.GetItemCount(1101));
		Xunit.Assert.Empty(GameMain.mainPlayer.mecha.forge.tasks);

		// Six cells of 46 to the right is the seventh cell.
		TestGame.ClickAt(cell + new Vector3(6 * 46f, 0f, 0f)); // the circuit board's: no copper
		TestGame.ClickAt(make);
		Xunit.Assert.Equal(ingots + 2, package.GetItemCount(1101));
		Xunit.Assert.Empty(GameMain.mainPlayer.mecha.forge.tasks);
		Xunit.Assert.Contains("Not enough items", UIRealtimeTip.tips);
		TestGame.ClickAt(ui.gameMenu.button3.transform.position);
		Xunit.Assert.False(ui.replicator.active);
	}

	// A double click on a build-menu item opens the replicator on its recipe.
	[Fact]
	public void ADoubleClickInTheBuildMenuOpensTheReplicatorOnTheItemsRecipe()
	{
		TestGame.NewGame();
		UIGame ui = UIRoot.instance.uiGame;
		TestGame.ClickAt(ui.buildMenu.categoryButtons[2].transform.position);
		TestGame.ClickAt(ui.buildMenu.childButtons[1].transform.position);
		Xunit.Assert.False(ui.replicator.active);
		// The second click, with no frame between the two, makes the double click.
		TestGame.ClickAt(ui.buildMenu.childButtons[1].transform.position);
		Xunit.Assert.True(ui.replicator.active);
		Xunit.Assert.Equal(LDB.items.Select(2001).name, ui.replicator.nameText.text);
	}

	[Fact]
	public void AKeyTipSlidesInWhenAnItemIsInHandAndOutWhenItIsPutBack()
	{
		TestGame.NewGame();
		Player player = GameMain.mainPlayer;
		UIKeyTips tips = UIRoot.instance.uiGame.keyTips;
		// 60 frames first, so tips from the game's start are not taken for the in-hand ones.
		Host.Frames(60);
		Xunit.Assert.False(tips.putBackKeyInHand.active);
		int item = LDB.items.dataArray.First(i => !i.CanBuild).ID; // not a building: a building in hand on the planet is build mode, with its own tips
		player.package.AddItem(item, 5);
		player.SetHandItems(item, 5); // picked up from the package: the build tips come too, one after another
		// 180 frames let the tips slide in one after another.
		Host.Frames(180);
		Xunit.Assert.True(tips.putBackKeyInHand.active);
		Xunit.Assert.Equal("Put back", tips.putBackKeyInHand.GetComponentsInChildren<Text>().Last().text);
		Xunit.Assert.True(tips.deleteKeyInHand.active); // then the discard key, below it
		Xunit.Assert.Equal("Delete", tips.deleteKeyInHand.GetComponentsInChildren<Text>().First().text);
		// The delete tip sits exactly 50 below the put-back tip.
		Xunit.Assert.Equal(tips.putBackKeyInHand.transform.localPosition.y - 50f, tips.deleteKeyInHand.transform.localPosition.y, 0);

		player.SetHandItems(0, 0);
		Host.Frames(90);
		Xunit.Assert.False(tips.putBackKeyInHand.active);
		Xunit.Assert.False(tips.deleteKeyInHand.active);
	}

	// With a finished tech's result on screen, a click at the middle of the build menu's first category button opens it.
	[Fact]
	public void TheFirstCategoryButtonTakesAClickWhileATechsResultShows()
	{
		TestGame.NewGame();
		UIBuildMenu menu = UIRoot.instance.uiGame.buildMenu;
		GameMain.history.UnlockTech(1001);
		// 300 frames for the research result to show before the click.
		Host.Frames(300);
		Xunit.Assert.True(UIRoot.instance.uiGame.researchResult.active);
		TestGame.ClickAt(menu.categoryButtons[1].transform.position);
		Xunit.Assert.Equal(1, menu.currentCategory);
	}

	// The planet globe's buttons at the bottom left open the starmap and the Dyson editor; above the build menu's foundation item its
	// group's paint button picks painting over digging, with the foundation in hand.
	[Fact]
	public void TheGlobesButtonsOpenTheStarmapAndTheDysonEditorAndTheFoundationsPaintButtonPicksPainting()
	{
		TestGame.NewGame();
		UIGame ui = UIRoot.instance.uiGame;
		GameMain.history.UnlockTech(1502); // the Dyson sphere system brings the globe's Dyson button
		GameMain.history.UnlockRecipe(49);
		Host.Frames(120); // the globe comes with the game menu, a second into the game
		// The globe's buttons are clicked at their rect's middle, as their pivots need not be
		// there.
		TestGame.ClickAt(Middle(ui.planetGlobe.button2));
		Xunit.Assert.True(ui.starmap.active);
		Press(KeyCode.V);
		TestGame.ClickAt(Middle(ui.planetGlobe.button1));
		Xunit.Assert.True(ui.dysonmap.active);
		Press(KeyCode.Y);

		UIBuildMenu menu = ui.buildMenu;
		// Category 9 is the foundation's group, as the 9 key is.
		TestGame.ClickAt(menu.categoryButtons[9].transform.position);
		// The dig button goes first, so the paint button's click below has a change to show.
		TestGame.ClickAt(menu.reformTypeButton1.transform.position);
		Xunit.Assert.Equal(1, GameMain.mainPlayer.controller.actionBuild.reformType);
		Vector3 paint = menu.reformTypeButton0.transform.position;
		Xunit.Assert.True(new Rect(0f, 0f, Screen.width, Screen.height).Contains(paint)); // on the screen, where the pointer goes
		TestGame.ClickAt(paint);
		Xunit.Assert.Equal(0, GameMain.mainPlayer.controller.actionBuild.reformType);
		Xunit.Assert.Equal(1131, GameMain.mainPlayer.inhandItemId);
	}

	// A building in hand shows the build mode's SHIFT tip; Escape opens the Esc menu over the paused game, which the tip leaves.
	[Fact]
	public void TheBuildModesShiftTipLeavesWhenEscapeOpensTheEscMenu()
	{
		TestGame.NewGame();
		Player player = GameMain.mainPlayer;
		UIKeyTips tips = UIRoot.instance.uiGame.keyTips;
		player.package.AddItem(2101, 1);
		player.SetHandItems(2101, 0);
		Host.Frames(180);
		Xunit.Assert.True(tips.shiftInBuildMode0.active);
		Input.SetKey(KeyCode.Escape, true);
		Host.Frames(1);
		Input.SetKey(KeyCode.Escape, false);
		// 90 frames for the Esc menu to open and the tip to leave.
		Host.Frames(90);
		Xunit.Assert.True(GameMain.isPaused);
		Xunit.Assert.False(tips.shiftInBuildMode0.active);
	}

	// E opens the package; a click on a slot takes its stack into the hand, a click on another puts it there.
	[Fact]
	public void ThePackageGridTakesAStackIntoTheHandAndPutsItInAnotherSlot()
	{
		TestGame.NewGame();
		Player player = GameMain.mainPlayer;
		player.package.AddItem(1006, 20, 0, 1);
		Input.SetKey(KeyCode.E, true);
		Host.Frames(1);
		Input.SetKey(KeyCode.E, false);
		Host.Frames(1);
		UIGame ui = UIRoot.instance.uiGame;
		Xunit.Assert.True(ui.inventory.active);
		Vector3 slot0 = ui.inventory.transform.Find("grid/content").position + new Vector3(25f, -25f, 0f); // slots of 50 from its top left corner
		TestGame.ClickAt(slot0);
		Xunit.Assert.Equal(1006, player.inhandItemId);
		Xunit.Assert.Equal(20, player.inhandItemCount);
		Xunit.Assert.Equal(0, player.package.grids[0].count);
		// Slots are 50 apart and a row holds ten. Moving 200 right and 50 down reaches column 4 of
		// row 1: slot 1 × 10 + 4 = 14.
		TestGame.ClickAt(slot0 + new Vector3(200f, -50f, 0f));
		Xunit.Assert.Equal(0, player.inhandItemId);
		Xunit.Assert.Equal(1006, player.package.grids[14].itemId);
		Xunit.Assert.Equal(20, player.package.grids[14].count);
	}

	// Coal taken from the package and clicked into the mecha window's fuel grid goes into the reactor, which raises the core's energy; ore is refused.
	[Fact]
	public void CoalPutIntoTheMechaWindowsFuelGridRaisesCoreEnergy()
	{
		TestGame.NewGame();
		Player player = GameMain.mainPlayer;
		player.mecha.coreEnergy = player.mecha.coreEnergyCap * 0.5;
		player.package.AddItem(1006, 20, 0, 1);
		// E and then C open the package and the mecha window together, so both grids take clicks.
		foreach (KeyCode key in new[] { KeyCode.E, KeyCode.C })
		{
			Input.SetKey(key, true);
			Host.Frames(1);
			Input.SetKey(key, false);
			Host.Frames(1);
		}
		UIGame ui = UIRoot.instance.uiGame;
		player.SetHandItemId_Unsafe(1001); // iron ore, which does not burn, stays in the hand with a tip
		player.SetHandItemCount_Unsafe(5);
		// (75, -25) from the fuel grid's corner is the middle of its second slot.
		TestGame.ClickAt(ui.mechaWindow.transform.Find("fuel/content").position + new Vector3(75f, -25f, 0f));
		Xunit.Assert.Equal(5, player.inhandItemCount);
		Xunit.Assert.Equal(0, player.mecha.reactorStorage.GetItemCount(1001));
		Xunit.Assert.Contains(Host.Screen(), line => line.EndsWith(": Only fuel can be placed here"));
		player.SetHandItemId_Unsafe(0);
		player.SetHandItemCount_Unsafe(0);
		TestGame.ClickAt(ui.inventory.transform.Find("grid/content").position + new Vector3(25f, -25f, 0f));
		TestGame.ClickAt(ui.mechaWindow.transform.Find("fuel/content").position + new Vector3(75f, -25f, 0f));
		Xunit.Assert.Equal(0, player.inhandItemCount);
		// One coal may already be burning in the reactor, outside its storage.
		Xunit.Assert.Equal(20, player.mecha.reactorStorage.GetItemCount(1006) + (player.mecha.reactorItemId == 1006 ? 1 : 0));
		double energy = player.mecha.coreEnergy;
		Host.Frames(60);
		// 1.6 MW for a second is 1.6e6 J; the check asks only for more than 1e6.
		Xunit.Assert.True(player.mecha.coreEnergy > energy + 1e6, "a second of the reactor's 1.6 MW: " + (player.mecha.coreEnergy - energy));
	}

	// The pointer on a tree shows what mining it gives over it, for a while after the pointer leaves.
	[Fact]
	public void TheResourceTipShowsWhatThePointedTreeGives()
	{
		TestGame.NewGame();
		Host.Frames(300); // the camera settles down to the mecha
		// Only live trees that give an item count. Each is aimed one unit outward from its
		// position, where the tip stands.
		Vector3 screen = GameMain.localPlanet.factory.vegePool.Where(v => v.id > 0 && LDB.veges.Select(v.protoId).MiningItem.Length > 0)
			.Select(v => GameCamera.main.WorldToScreenPoint(v.pos.normalized + v.pos)).Where(p => p.z > 0f && p.x > 300f && p.x < 1600f && p.y > 300f && p.y < 900f)
			.OrderBy(p => (new Vector2(p.x, p.y) - new Vector2(960f, 540f)).sqrMagnitude).First(); // a tree on screen, away from the HUD
		Input.SetMousePosition(new Vector3(screen.x, screen.y, 0f));
		Host.Frames(2);
		VegeData vege = GameMain.mainPlayer.controller.cmd.raycast.castVege; // the one the pointer meets
		VegeProto proto = LDB.veges.Select(vege.protoId);
		UIResourceTip tip = UIResourceTip.tips.Single();
		Xunit.Assert.Equal(LDB.items.Select(proto.MiningItem[0]).name, tip.nameText.text);
		// The count scales with the square of the tree's height scale, rounded to the nearest; 4 ×
		// 1.2² = 5.76 shows 6.
		Xunit.Assert.Equal(((int)(proto.MiningCount[0] * vege.scl.y * vege.scl.y + 0.5f)).ToString(), tip.amountText.text);
		Vector3 place = GameCamera.main.WorldToScreenPoint(vege.pos.normalized + vege.pos);
		Xunit.Assert.True(Vector2.Distance(new Vector2(place.x, place.y), tip.transform.position) < 0.5f); // at the tree, to a rounding
		// The far corner meets no tree.
		Input.SetMousePosition(new Vector3(Screen.width - 1, Screen.height - 1, 0f));
		Host.Frames(60);
		Xunit.Assert.Empty(UIResourceTip.tips);
		Xunit.Assert.Null(Engine.objects.FirstOrDefault(o => o.name == "resourceTip(Clone)"));
	}

	[Fact]
	public void TheTipsShowOnTheirOccasions()
	{
		TestGame.NewGame();
		// Cleared first, so an error logged earlier cannot satisfy the assertions.
		UIFatalErrorTip.ClearError();
		Debug.LogException(new System.InvalidOperationException("broken")); // an error the log reports
		Xunit.Assert.True(UIFatalErrorTip.instance.active);
		Xunit.Assert.StartsWith("InvalidOperationException: broken", UIFatalErrorTip.instance.GetComponentsInChildren<Text>().Last().text);
		Xunit.Assert.True(GameMain.errored);
		UIFatalErrorTip.ClearError();

		CanvasGroup hint = Find("cameraRotateTip").GetComponent<CanvasGroup>(); // a right drag brings the middle-button hint
		Input.SetMousePosition(new Vector3(900f, 500f, 0f));
		Input.SetMouseButton(1, true);
		// Ten frames of 20 each, 180 in all, make the right drag.
		for (int i = 0; i < 10; i++)
		{
			Input.SetMousePosition(new Vector3(900f + 20f * i, 500f, 0f));
			Host.Frames(1);
		}
		Input.SetMouseButton(1, false);
		Host.Frames(30);
		Xunit.Assert.Equal(1f, hint.alpha);
		Input.SetMouseButton(2, true);
		for (int i = 0; i < 5; i++)
		{
			Input.SetMousePosition(new Vector3(1080f, 500f + 20f * i, 0f));
			Host.Frames(1);
		}
		Input.SetMouseButton(2, false);
		Host.Frames(30);
		Xunit.Assert.Equal(0f, hint.alpha);

		UIRandomTip tip = UIRoot.instance.uiGame.gameMenu.randTipButton0; // the tech tip pops once its delay is over, then fades
		// Setting the delay to its full time makes the tip due at the menu's next look.
		tip.delay = tip.delayTime;
		for (int i = 0; i < 200 && !tip.active; i++) // the menu looks at its tips every 200 frames
			Host.Frames(1);
		Xunit.Assert.True(tip.active);
		Xunit.Assert.Equal("Research new technologies here", tip.GetComponentInChildren<Text>().text);
		Host.Frames(200);
		Xunit.Assert.False(tip.active);

		UIFatalErrorTip.ClearError();
	}

	[Fact]
	public void OptionsApplyWritesSavesAndAppliesTheSettingsAndCancelAndDefaultDoWhatTheySay()
	{
		MainMenu();
		// Defaults first, so the window shows 60 fps and the steps below start from known values.
		DSPGame.globalOption.SetDefault();
		UIOptionWindow window = UIRoot.instance.optionWindow;
		Xunit.Assert.True(Host.Click("optionsButton"));
		Xunit.Assert.Equal("60", Find("fps").GetComponent<UIComboBox>().text); // the controls show the current settings
		Xunit.Assert.True(Host.Click("vsync"));
		Xunit.Assert.True(Host.Click("fps-button"));
		// Unlimited applies as 200 fps.
		Xunit.Assert.True(Host.Click("Unlimited"));
		Xunit.Assert.True(Host.Click("tab-1"));
		Host.Frames(2);
		Input.SetMousePosition(Find("music-volume").transform.position + new Vector3(25f, 0f, 0f)); // three quarters along its track
		Input.SetMouseButton(0, true);
		Host.Frames(1);
		Input.SetMouseButton(0, false);
		Host.Frames(1);
		Xunit.Assert.Equal("75%", Find("music-volume-text").GetComponent<Text>().text);
		Xunit.Assert.True(Host.Click("tab-4"));
		TestGame.ClickAt(Find("tip-level-button").transform.position); // each item of the open list takes the click where it shows
		TestGame.ClickAt(Find("Off").transform.position);
		Xunit.Assert.True(Host.Click("language-button"));
		Xunit.Assert.True(Host.Click("Français"));
		Host.Frames(1);
		Xunit.Assert.True(Host.Click("apply-button"));
		Xunit.Assert.False(window.active);
		Xunit.Assert.True(DSPGame.globalOption.vSync && FPSController.vSync);
		Xunit.Assert.Equal(200, FPSController.targetFPS);
		Xunit.Assert.Equal(0.75f, VFAudio.musicVolume);
		Xunit.Assert.Equal(Language.frFR, Localization.language);
		// A fresh GameOption read from the saved global options, so these checks cover what was
		// written, not the live settings.
		GameOption saved = default(GameOption);
		saved.LoadGlobal();
		Xunit.Assert.Equal(200, saved.maxFps);
		Xunit.Assert.Equal(0.75f, saved.musicVolume);
		Xunit.Assert.Equal(Language.frFR, saved.language);
		Xunit.Assert.Equal(0, saved.tipLevel);

		Xunit.Assert.True(Host.Click("optionsButton")); // cancel leaves them
		Xunit.Assert.Equal("Affichage", Find("tab-0").GetComponentInChildren<Text>().text);
		Xunit.Assert.True(Host.Click("vsync"));
		Host.Frames(1);
		Xunit.Assert.True(Host.Click("cancel-button"));
		Xunit.Assert.True(DSPGame.globalOption.vSync);

		Xunit.Assert.True(Host.Click("optionsButton")); // the page's default button sets its defaults
		Xunit.Assert.True(Host.Click("default-button"));
		Host.Frames(1);
		Xunit.Assert.True(Host.Click("apply-button"));
		Xunit.Assert.False(DSPGame.globalOption.vSync);
		Xunit.Assert.Equal(60, FPSController.targetFPS);
		// The default button resets only the open page, so the music volume set on another tab
		// stays 0.75.
		Xunit.Assert.Equal(0.75f, DSPGame.globalOption.musicVolume);
		// Defaults are saved back, so later tests start from them.
		DSPGame.globalOption.SetDefault();
		DSPGame.globalOption.Apply();
	}
}
