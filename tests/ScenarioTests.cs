/*
 * Drives the scenario runtime of a freshly started game through its statements, missions, advisor
 * tips, tutorials and console. Statement lines in the NAME|key=value form are parsed into raw
 * statements, instantiated by class name and bound to the first running mission of role 0. This
 * lets conditions, actions and listeners be exercised alone. Other tests go through the UI with
 * simulated keys, clicks and frame steps, then read back game state or the rendered screen lines.
 * The shared "game" collection keeps these tests from running at the same time as the other
 * classes that drive the same game.
 */
using System.Collections.Generic;
using System.Linq;
using ScenarioRTL;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("game")]
public class ScenarioTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so every test starts from a new game.
	/// </summary>
	public ScenarioTests()
	{
		TestGame.NewGame();
	}

	// a statement line as the missions and the console write it: NAME|key=value|...
	static ScenarioRTL.IO.StatementRaw Raw(string line)
	{
		string[] parts = line.Split('|');
		ScenarioRTL.IO.StatementRaw raw = new ScenarioRTL.IO.StatementRaw();
		raw.classname = parts[0];
		// The parameter slots are sized to the number of parts after the name, and each slot is
		// filled in the order the parts appear.
		raw.parameters = new ScenarioRTL.IO.ParamRaw(parts.Length - 1);
		for (int i = 1; i < parts.Length; i++)
		{
			// Splitting on the first '=' only keeps operators whole: "c=>=" gives key "c" and
			// value ">=", and "c==" gives key "c" and value "=".
			string[] kv = parts[i].Split('=', 2);
			raw.parameters.Set(i - 1, kv[0], kv[1]);
		}
		return raw;
	}

	static Statement Make(string line)
	{
		// The concrete type comes from the name before the first '|'. Init binds it to the first
		// running mission of role 0, so any statement made here needs at least one mission running
		// there.
		Statement statement = Asm.CreateInstance(line.Split('|')[0]);
		statement.Init(GameMain.gameScenario.scenario.Role(0).RunningMissions[0], Raw(line));
		return statement;
	}

	/// <summary>
	/// The cast throws if the named class is not a Condition.
	/// </summary>
	static bool Check(string line) => ((Condition)Make(line)).Check();

	/// <summary>
	/// The key is held down across one frame and then released, so the game sees one press per
	/// call.
	/// </summary>
	static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Host.Frames(1);
		Input.SetKey(key, false);
	}

	[Fact]
	public void AMissionRunsItsActionsInOrderOnlyWhenItsListenerPostsAndItsConditionsHold()
	{
		Scenario scenario = GameMain.gameScenario.scenario;
		// The new game starts role 0 with missions 0 to 4 running; the added mission goes to role
		// 1 as id 9, apart from those.
		Xunit.Assert.Equal(new[] { 0, 1, 2, 3, 4 }, scenario.Role(0).RunningMissions.Select(m => m.id));
		Mission mission = new Mission();
		mission.scenario = scenario;
		mission.id = 9;
		// The mission listens for random tip 5, needs feature 3000001, waits three frames and then
		// sets feature 3000002, so 3000002 is the sign below that the whole chain ran.
		foreach (string line in new[] { "ON RANDOM TIP|rt=5", "HAS FEATURE|key=3000001|b=true", "WAIT|f=3", "SET FEATURE|key=3000002|b=true" })
			mission.statements.Add(Raw(line));
		scenario.Role(1).missions.Add(mission);
		scenario.RunMission(1, 9);
		GameHistoryData history = GameMain.history;

		// Tip 5 arrives while 3000001 is unset, so the condition fails and nothing is set even
		// after ten frames.
		GameMain.gameScenario.NotifyOnRandomTip(5);
		Host.Frames(10);
		Xunit.Assert.False(history.HasFeatureKey(3000002));
		history.RegFeatureKey(3000001);
		// With the feature now present, tip 4 does not match the listener, so still nothing is
		// set.
		GameMain.gameScenario.NotifyOnRandomTip(4);
		Host.Frames(10);
		Xunit.Assert.False(history.HasFeatureKey(3000002));
		// The matching tip now passes the condition, and the set lands only on the third frame,
		// after the three-frame WAIT: not yet after two frames, done after one more.
		GameMain.gameScenario.NotifyOnRandomTip(5);
		Host.Frames(2);
		Xunit.Assert.False(history.HasFeatureKey(3000002));
		Host.Frames(1);
		Xunit.Assert.True(history.HasFeatureKey(3000002));

		// Once closed, the mission leaves role 1's running list, and a later matching tip no
		// longer reaches its actions.
		scenario.CloseMission(1, 9);
		Xunit.Assert.Empty(scenario.Role(1).RunningMissions);
		history.UnregFeatureKey(3000002);
		GameMain.gameScenario.NotifyOnRandomTip(5);
		Host.Frames(5);
		Xunit.Assert.False(history.HasFeatureKey(3000002));
	}

	[Fact]
	public void ListenersPostOnTheGameEventsTheyNameUntilClosed()
	{
		string[] lines =
		{
			"ON TICK|n=2", "ON SECOND|n=1", "ON FIVE SECOND|n=1", "ON BUILD|item=2101", "ON TECH UNLOCKED|tech=1001", "ON TECH RESULT|tech=1201",
			"ON RANDOM TIP|rt=3", "ON SPACECAPSULE RECYCLED", "ON SAILMODE ENTER", "ON OPEN WARP", "ON PLAN NODE", "ON PLAN FRAME",
			"ON PLAN SHELL", "ON DELETE NODE", "ON DELETE FRAME", "ON DELETE SHELL", "ON GAME START"
		};
		// Counters are keyed by class name, which is what each post carries back in e.classname.
		Dictionary<string, int> posts = lines.ToDictionary(l => l.Split('|')[0], l => 0);
		List<EventListener> listeners = lines.Select(l => (EventListener)Make(l)).ToList();
		foreach (EventListener listener in listeners)
		{
			listener.OnPost += e => posts[e.classname]++;
			listener.Listen();
		}
		// Each periodic listener must post once per multiple of its period crossed between the two
		// readings. Example: t0 = 100 and t1 = 400 give 400/60 - 100/60 = 6 - 1 = 5 posts for ON
		// SECOND.
		long t0 = GameMain.gameTick;
		Host.Frames(300);
		long t1 = GameMain.gameTick;
		int Multiples(long n) => (int)(t1 / n - t0 / n);
		Xunit.Assert.Equal(Multiples(2), posts["ON TICK"]);
		Xunit.Assert.Equal(Multiples(60), posts["ON SECOND"]);
		Xunit.Assert.Equal(Multiples(300), posts["ON FIVE SECOND"]);

		// Raises each event the listeners name, paired with a near miss where one exists: item
		// 2001 beside 2101, tech 1002 beside 1001, tip 4 beside 3 and vegetable 1 beside 9999. A
		// listener that ignored its parameter would therefore count two.
		void Fire()
		{
			PlanetFactory factory = GameMain.mainPlayer.factory;
			foreach (short item in new short[] { 2101, 2001 })
			{
				PrebuildData prebuild = new PrebuildData();
				prebuild.protoId = item;
				prebuild.pos = prebuild.pos2 = GameMain.mainPlayer.position;
				prebuild.rot = prebuild.rot2 = Quaternion.identity;
				factory.BuildFinally(GameMain.mainPlayer, factory.AddPrebuildDataWithComponents(prebuild));
			}
			GameMain.history.UnlockTech(1002);
			GameMain.history.UnlockTech(1001);
			GameScenarioLogic logic = GameMain.gameScenario;
			logic.NotifyTechResult(1201);
			logic.NotifyOnRandomTip(4);
			logic.NotifyOnRandomTip(3);
			logic.NotifyOnVegetableMined(1);
			logic.NotifyOnVegetableMined(9999);
			logic.NotifyOnSailModeEnter();
			logic.NotifyOnWarpModeEnter();
			logic.NotifyOnPlanDysonNode();
			logic.NotifyOnPlanDysonFrame();
			logic.NotifyOnPlanDysonShell();
			logic.NotifyOnDeleteDysonNode();
			logic.NotifyOnDeleteDysonFrame();
			logic.NotifyOnDeleteDysonShell();
			logic.NotifyOnGameStart();
		}
		Fire();
		// Skip(3) leaves out the three time-based listeners listed first; every other listener
		// must post exactly once.
		foreach (string name in posts.Keys.Skip(3))
			Xunit.Assert.True(posts[name] == 1, name + " posted " + posts[name] + " times");

		foreach (EventListener listener in listeners)
			listener.Close();
		// After Close, firing everything again and stepping 300 frames must leave every counter
		// unchanged, the periodic ones included.
		Dictionary<string, int> before = new Dictionary<string, int>(posts);
		Fire();
		Host.Frames(300);
		Xunit.Assert.Equal(before, posts);
	}

	[Fact]
	public void ConditionsReadTheGameState()
	{
		Player player = GameMain.mainPlayer;
		GameHistoryData history = GameMain.history;
		Xunit.Assert.True(Check("ALWAYS"));
		// The check runs within the same frame, so the tick compared equals the one read here: >=
		// holds and > does not.
		Xunit.Assert.True(Check("GAME TICK|c=>=|n=" + GameMain.gameTick));
		Xunit.Assert.False(Check("GAME TICK|c=>|n=" + GameMain.gameTick));
		Xunit.Assert.True(Check("IS BIRTH PLANET|b=true"));
		Xunit.Assert.False(Check("IS PLANET VIEW"));
		Xunit.Assert.True(Check("ENTITY COUNT|c==|count=0|local=true"));
		Xunit.Assert.True(Check("SOLARSAIL COUNT|c=<=|count=0|local=false"));
		Xunit.Assert.False(Check("OUT OF BUILD RANGE|b=true"));
		// The expected value is built from the current VFInput.onGUI, so the check holds wherever
		// the pointer is.
		Xunit.Assert.True(Check("MOUSE ON GUI|b=" + VFInput.onGUI));

		Xunit.Assert.False(Check("IN UIPANEL|ui=6|b=true"));
		// On_V_Switch toggles the panel checked as ui=6. One frame lets it open, and the second
		// call below restores the state for the later checks.
		UIRoot.instance.uiGame.On_V_Switch();
		Host.Frames(1);
		Xunit.Assert.True(Check("IN UIPANEL|ui=6|b=true"));
		Xunit.Assert.False(Check("IN UIPANEL|ui=6|b=false"));
		UIRoot.instance.uiGame.On_V_Switch();

		Xunit.Assert.False(Check("HAS FEATURE|key=3000003|b=true"));
		history.RegFeatureKey(3000003);
		Xunit.Assert.True(Check("HAS FEATURE|key=3000003|b=true"));
		Xunit.Assert.False(Check("TECH UNLOCKED|tech=1201|unlocked=true"));
		Xunit.Assert.False(Check("RECIPE UNLOCKED|recipe=9|unlocked=true"));
		history.UnlockTech(1201);
		history.UnlockRecipe(9);
		Xunit.Assert.True(Check("TECH UNLOCKED|tech=1201|unlocked=true"));
		Xunit.Assert.True(Check("RECIPE UNLOCKED|recipe=9|unlocked=true"));

		Xunit.Assert.False(Check("ITEM IN HAND|item=1101|c=>=|count=3"));
		player.package.AddItemStacked(1101, 5);
		// The hand slot is given as the package grid index where the stack of 1101 landed.
		player.SetHandItems(1101, 5, System.Array.FindIndex(player.package.grids, g => g.itemId == 1101));
		Xunit.Assert.True(Check("ITEM IN HAND|item=1101|c=>=|count=3"));
		Xunit.Assert.False(Check("ITEM IN HAND|item=1102|c=>=|count=3"));
		player.SetHandItems(0, 0);

		// Core energy at 10% of capacity is below 15% and not above it.
		player.mecha.coreEnergy = player.mecha.coreEnergyCap * 0.1;
		Xunit.Assert.True(Check("CORE ENERGY|c=<|percent=15"));
		Xunit.Assert.False(Check("CORE ENERGY|c=>|percent=15"));
		// With item=-1 the count covers the chamber as a whole. Empty gives 0; after 7 of 1030 and
		// 2 of 1006 it gives 9, while item=1030 alone gives 7.
		Xunit.Assert.True(Check("FUEL CHAMBER|item=-1|c==|count=0|b=false"));
		player.mecha.reactorStorage.AddItem(1030, 7);
		player.mecha.reactorStorage.AddItem(1006, 2);
		Xunit.Assert.True(Check("FUEL CHAMBER|item=1030|c==|count=7|b=false"));
		Xunit.Assert.True(Check("FUEL CHAMBER|item=-1|c==|count=9|b=false"));
		Xunit.Assert.False(Check("FUEL CHAMBER|item=-1|c=>|count=0|b=true"));

		Xunit.Assert.False(Check("SPACECAPSULE RECYCLE PROGRESS|c=>=|percent=100"));
		// Mining vegetable 9999 sets feature 1000103 within one frame, and the recycle progress
		// condition then reads at least 100 percent.
		GameMain.gameScenario.NotifyOnVegetableMined(9999);
		Host.Frames(1);
		Xunit.Assert.True(history.HasFeatureKey(1000103));
		Xunit.Assert.True(Check("SPACECAPSULE RECYCLE PROGRESS|c=>=|percent=100"));
	}

	[Fact]
	public void ActionsSetFeaturesPlayAdvisorTipsAndWait()
	{
		GameHistoryData history = GameMain.history;
		// Logic returns true for an action finished in one call; SET FEATURE sets or clears the
		// key according to b.
		Xunit.Assert.True(((ScenarioRTL.Action)Make("SET FEATURE|key=3000004|b=true")).Logic());
		Xunit.Assert.True(history.HasFeatureKey(3000004));
		((ScenarioRTL.Action)Make("SET FEATURE|key=3000004|b=false")).Logic();
		Xunit.Assert.False(history.HasFeatureKey(3000004));
		Xunit.Assert.True(((ScenarioRTL.Action)Make("LOG|log=scenario log")).Logic());

		ScenarioRTL.Action wait = (ScenarioRTL.Action)Make("WAIT|f=3");
		// WAIT f=3 counts its own calls: the first two return false and the third returns true.
		Xunit.Assert.Equal(new[] { false, false, true }, new[] { wait.Logic(), wait.Logic(), wait.Logic() });

		((ScenarioRTL.Action)Make("PLAY ADVISORTIP|tip=9")).Logic();
		// After 120 frames, tip 9 is the one playing and its text fills the advisor's label.
		Host.Frames(120);
		UIAdvisorTip advisor = UIRoot.instance.uiGame.advisorTip;
		Xunit.Assert.Equal(9, advisor.playingTip.ID);
		Xunit.Assert.Equal("Warp engaged. Mind your space warpers.", advisor.tipText.text);
	}

	[Fact]
	public void AdvisorTipsPlayByPriorityAndAreRecordedOnce()
	{
		UIGame uiGame = UIRoot.instance.uiGame;
		UIAdvisorTip advisor = uiGame.advisorTip;
		uiGame.RequestAdvisorTip(8);
		Host.Frames(90);
		Xunit.Assert.Equal(8, advisor.playingTip.ID);
		// Tip 6, asked for after 10, plays first while 10 stays queued in requests.
		uiGame.RequestAdvisorTip(10);
		uiGame.RequestAdvisorTip(6);
		Host.Frames(90);
		Xunit.Assert.Equal(6, advisor.playingTip.ID);
		Xunit.Assert.Equal(new[] { 10 }, advisor.requests);
		List<int> played = new List<int>();
		// Steps up to 1800 frames, stopping once the advisor goes idle, and records each distinct
		// tip id that plays from here on.
		for (int i = 0; i < 1800 && advisor.active; i++)
		{
			Host.Frames(1);
			if (advisor.playingTip != null && !played.Contains(advisor.playingTip.ID))
				played.Add(advisor.playingTip.ID);
		}
		Xunit.Assert.Equal(new[] { 6, 10 }, played);
		// A played tip is recorded as feature key 2000000 plus its id, and requesting a recorded
		// tip again leaves the advisor idle.
		Xunit.Assert.True(GameMain.history.HasFeatureKey(2000006) && GameMain.history.HasFeatureKey(2000010));
		uiGame.RequestAdvisorTip(6);
		Host.Frames(60);
		Xunit.Assert.False(advisor.active);
	}

	[Fact]
	public void TutorialTipsPopOverTimeAndUnlockTheirTutorials()
	{
		GameHistoryData history = GameMain.history;
		// At 150 frames after the start, the tips of tutorials 1 and 2 are shown and both are
		// unlocked, while tutorial 3 is not.
		Host.Frames(150);
		string[] shown = Host.Screen().Where(s => s.Contains("tutorialTip/")).ToArray();
		Xunit.Assert.Contains(shown, s => s.EndsWith(": Basic Controls"));
		Xunit.Assert.Contains(shown, s => s.EndsWith(": Gathering Resources"));
		Xunit.Assert.True(history.TutorialUnlocked(1) && history.TutorialUnlocked(2));
		Xunit.Assert.False(history.TutorialUnlocked(3));
		// Steps a second of frames at a time until the tick passes 26 * 60 = 1560, by which point
		// tutorial 3 must be unlocked.
		while (GameMain.gameTick <= 26 * 60)
			Host.Frames(60);
		Xunit.Assert.True(history.TutorialUnlocked(3));
	}

	static void ClickOn(string name)
	{
		// Clicks the first active object with that name; inactive objects with the same name are
		// passed over.
		TestGame.ClickAt(Engine.objects.First(o => o.name == name && o.activeInHierarchy).transform.position);
	}

	// the suggestion slides in at the screen's right edge: cancelled, then suggested again and started
	[Fact]
	public void ASuggestedStepTutorialIsCancelledOrStartedByItsButtonsAndRunsStepByStepUntilMarkedFinished()
	{
		Host.Frames(150);
		UITutorialManager manager = UIRoot.instance.uiGame.tutorialManager;
		// The entry button of tutorial 1's tip; its position is kept and clicked twice.
		Vector3 tip = UIRoot.instance.uiGame.tutorialTip.entryShowed.First(e => e.tutorialId == 1).entryButton.transform.position;
		TestGame.ClickAt(tip);
		Host.Frames(30);
		Xunit.Assert.Equal(UITutorialManager.TU_BASIC_OP, manager.suggestIndex);
		ClickOn("suggestCancelButton");
		// Cancelling clears the suggestion at once, so suggestIndex reads 0 without a frame step.
		Xunit.Assert.Equal(0, manager.suggestIndex);
		Host.Frames(30);
		TestGame.ClickAt(tip);
		Host.Frames(30);
		ClickOn("suggestStartButton");
		UITutorial tutorial = manager.currentTutorial;
		Xunit.Assert.Equal(0, tutorial.stepIndex);
		// T at step 0 does not advance the tutorial, but W does. Each T after that moves one step,
		// and the T at step 2 finishes the tutorial.
		Press(KeyCode.T);
		Xunit.Assert.Equal(0, tutorial.stepIndex);
		Press(KeyCode.W);
		Xunit.Assert.Equal(1, tutorial.stepIndex);
		Press(KeyCode.T);
		Xunit.Assert.Equal(2, tutorial.stepIndex);
		Xunit.Assert.False(tutorial.finished);
		Press(KeyCode.T);
		Xunit.Assert.True(tutorial.finished);
		Host.Frames(1);
		Xunit.Assert.Contains(Host.Screen(), l => l.EndsWith("tutorialManager/completeText: Tutorial complete: Basic Controls"));
		Press(KeyCode.T); // the tree closed, the done button shows
		ClickOn("tutorialDoneButton");
		// The done button ends the tutorial and leaves no suggestion behind.
		Xunit.Assert.Null(manager.currentTutorial);
		Xunit.Assert.Equal(0, manager.suggestIndex);
	}

	// A tip with no step tutorial (Gathering Resources) suggests none; the game menu's help button opens the window listing the unlocked ones.
	[Fact]
	public void ATipWithoutAStepTutorialSuggestsNoneAndTheTutorialWindowListsTheUnlockedOnes()
	{
		Host.Frames(150);
		UIGame game = UIRoot.instance.uiGame;
		Button tip = game.tutorialTip.entryShowed.First(e => e.tutorialId == 2).entryButton;
		TestGame.ClickAt(tip.transform.position);
		Xunit.Assert.Equal(0, game.tutorialManager.suggestIndex);
		Press(KeyCode.T); // the windows still update: T opens the tree
		Xunit.Assert.True(game.techTree.active);
		Press(KeyCode.T);
		TestGame.ClickAt(game.gameMenu.button1.transform.position);
		Xunit.Assert.True(game.tutorialWindow.active);
		// Each name is the text after the last ": " of its screen line. The first two are the
		// tutorials of the shown tips, and the list length equals how many of ids 1 to 12 are
		// unlocked.
		string[] names = Host.Screen().Where(l => l.Contains("tutorialWindow/list/entry(Clone)/name: ")).ToArray();
		Xunit.Assert.Equal(new[] { "Basic Controls", "Gathering Resources" }, names.Take(2).Select(l => l.Substring(l.LastIndexOf(": ") + 2)));
		Xunit.Assert.Equal(Enumerable.Range(1, 12).Count(id => GameMain.history.TutorialUnlocked(id)), names.Length);
		// button1 toggles the window, so a second click closes it.
		TestGame.ClickAt(game.gameMenu.button1.transform.position);
		Xunit.Assert.False(game.tutorialWindow.active);
	}

	[Fact]
	public void TheConsoleOpensOnItsPasswordAndRunsTypedCommands()
	{
		// These six presses, in this order, bring up the console window.
		foreach (KeyCode key in new[] { KeyCode.O, KeyCode.Keypad1, KeyCode.Keypad2, KeyCode.Keypad3, KeyCode.Keypad4, KeyCode.O }) // O first drops digits typed before
			Press(key);
		Xunit.Assert.Contains("GUI Window: Game Console", Host.Screen());
		int before = GameMain.mainPlayer.package.GetItemCount(1101);
		// Return is pressed once before any text. Each command is then typed, entered and given
		// one more frame so its output lands before the next command.
		Press(KeyCode.Return);
		foreach (string command in new[] { "-giveitem 1101,7", "-nosuch", "-cdt IS BIRTH PLANET|b=true", "-cdt ENTITY COUNT|c=>=|count=0|local=true" })
		{
			Input.TypeText(command);
			Press(KeyCode.Return);
			Host.Frames(1);
		}
		Xunit.Assert.Equal(before + 7, GameMain.mainPlayer.package.GetItemCount(1101));
		string text = Host.Screen().First(s => s.StartsWith("GUI Game Console/TextArea: >>"));
		// The text area joins lines with " | ", each starting ">> ". The command name is shown in
		// yellow, an unknown command answers "Bad command." in grey, and -cdt reports the named
		// condition's result.
		Xunit.Assert.Contains(">> -<color=\"yellow\">giveitem</color> 1101,7 | >> ok |", text);
		Xunit.Assert.Contains(">> -nosuch | >> <color=\"grey\">Bad command.</color> |", text);
		Xunit.Assert.Contains(">> [IS BIRTH PLANET] check result is True |", text);
		Xunit.Assert.Contains(">> [ENTITY COUNT] check result is True |", text); // a value holding '=' is split off once

		// The mouse position is saved and restored, so the click that closes the console leaves
		// the pointer where later tests expect it.
		Vector3 mouse = Input.mousePosition;
		Input.SetMousePosition(new Vector3(1890f, 1065f, 0f));
		Input.SetMouseButton(0, true);
		Host.Frames(1);
		Input.SetMouseButton(0, false);
		Host.Frames(2);
		Xunit.Assert.DoesNotContain("GUI Window: Game Console", Host.Screen());
		Input.SetMousePosition(mouse);
	}
}
