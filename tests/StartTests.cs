/*
 * Drives the path from the main menu into a new game and back out, through simulated frames and
 * input. The constructor resets the shared state before every test: it starts the host, ends any
 * running game and empties the save folder, so Continue and the last-exit save see only what the
 * current test writes. Tests press controls either by name through Host.Click or at their screen
 * position through TestGame.ClickAt, and they check the result with AtMainMenu. Some tests hook
 * Application.logMessageReceived around their steps and fail if any error or exception was logged.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("game")]
public class StartTests
{
	/// <summary>
	/// xUnit makes a new instance for each test, so this reset runs before each one.
	/// </summary>
	public StartTests()
	{
		Host.Start();
		TestGame.EndGame(); // each test starts at the main menu, whatever the test before left running
		// The folder is created first so that GetFiles finds it on a fresh temp path.
		Directory.CreateDirectory(GameConfig.gameSaveFolder);
		foreach (string file in Directory.GetFiles(GameConfig.gameSaveFolder))
		{
			File.Delete(file);
		}
	}

	/// <summary>
	/// True only when the main menu shows without the galaxy screen or game UI, no game runs, and
	/// no GameLoader object remains in the engine, so a load still in progress counts as not at the
	/// menu.
	/// </summary>
	static bool AtMainMenu()
	{
		return UIRoot.instance.uiMainMenu.active && !UIRoot.instance.galaxySelect.active && !UIRoot.instance.uiGame.active && !GameMain.isRunning
			&& !Engine.objects.Any(o => o.GetComponent<GameLoader>() != null);
	}

	[Fact]
	public void ANewGameRunsAndTheEscMenuEndsItBackAtTheMainMenu()
	{
		System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();
		// Keeps errors and exceptions with their stack traces, so a failure shows where the logged
		// error came from.
		Application.LogCallback log = (condition, stackTrace, type) =>
		{
			if (type == LogType.Exception || type == LogType.Error)
				errors.Add(condition + "\n" + stackTrace);
		};
		Application.logMessageReceived += log;
		Xunit.Assert.True(Host.Click("newGameButton"));
		Xunit.Assert.True(UIRoot.instance.galaxySelect.active);
		Xunit.Assert.True(Host.Click("startButton"));
		Host.Frames(300);
		TestGame.SkipPrologue();
		Xunit.Assert.True(GameMain.isRunning);
		Xunit.Assert.True(UIRoot.instance.uiGame.active);
		// The tick must advance once per frame: a tick of 500 becomes exactly 560 after 60 frames.
		long tick = GameMain.gameTick;
		Host.Frames(60);
		Xunit.Assert.Equal(tick + 60, GameMain.gameTick);

		// The key is held for one frame, which the game reads as a single press.
		Input.SetKey(KeyCode.Escape, true);
		Host.Frames(1);
		Input.SetKey(KeyCode.Escape, false);
		Xunit.Assert.True(GameMain.isPaused);
		Xunit.Assert.True(Host.Click("button5"));
		Host.Frames(5);
		Xunit.Assert.True(AtMainMenu());
		Xunit.Assert.Null(DSPGame.Game);
		// The handler is removed before the assertion so later tests' logs do not land in this
		// list.
		Application.logMessageReceived -= log;
		Xunit.Assert.Empty(errors);
	}

	static void Esc()
	{
		Input.SetKey(KeyCode.Escape, true);
		Host.Frames(1);
		Input.SetKey(KeyCode.Escape, false);
		Host.Frames(1);
	}

	[Fact]
	public void AGameLeftDuringTheLandingPrologueContinuesLandedOnItsBirthPlanet()
	{
		Xunit.Assert.True(Host.Click("newGameButton"));
		Xunit.Assert.True(Host.Click("startButton"));
		Host.Frames(200);
		Xunit.Assert.True(GameMain.data.guideRunning);
		Esc();
		Xunit.Assert.True(Host.Click("button5"));
		Host.Frames(5);
		// The exit save made during the prologue records tick 0, which is the case Continue must
		// cope with.
		Xunit.Assert.Equal(0L, GameSave.ReadHeader(GameSave.LastExit, false).gameTick);
		int errors = 0;
		// Only exceptions count here, not logged errors.
		Application.LogCallback log = (condition, stackTrace, type) => errors += (type == LogType.Exception) ? 1 : 0;
		Application.logMessageReceived += log;
		Xunit.Assert.True(Host.Click("continueButton"));
		// Waits up to 600 frames until the game runs with a tick past 0.
		for (int i = 0; i < 600 && !(GameMain.isRunning && GameMain.gameTick > 0); i++)
		{
			Host.Frames(1);
		}
		Host.Frames(60);
		Application.logMessageReceived -= log;
		Xunit.Assert.Equal(0, errors);
		Xunit.Assert.True(GameMain.gameTick > 60L);
		Xunit.Assert.Equal(GameMain.galaxy.birthPlanetId, GameMain.mainPlayer.planetId);
		float ground = GameMain.localPlanet.data.QueryModifiedHeight(GameMain.mainPlayer.position);
		// Example: with a real radius of 200 and ground at 200.5, the distance from the centre
		// must lie in [199.5, 203.5].
		Xunit.Assert.InRange(GameMain.mainPlayer.position.magnitude, ground - 1f, Mathf.Max(GameMain.localPlanet.realRadius, ground) + 3f); // landed, on its way down to the ground at most
		TestGame.EndGame();
	}

	[Fact]
	public void EscClosesTheOptionsAndTheLoadGameWindowsOverTheMainMenu()
	{
		// Both windows are checked in turn, and each one must leave the bare main menu after it
		// closes.
		foreach ((string button, ManualBehaviour window) in new (string, ManualBehaviour)[] { ("optionsButton", UIRoot.instance.optionWindow), ("loadGameButton", UIRoot.instance.loadGameWindow) })
		{
			Xunit.Assert.True(Host.Click(button));
			Xunit.Assert.True(window.active);
			Esc();
			Xunit.Assert.False(window.active);
			Xunit.Assert.True(AtMainMenu());
		}
	}

	[Fact]
	public void InAGameEscClosesTheInspectedStorageWindowThenOpensAndClosesTheEscMenu()
	{
		TestGame.NewGame();
		Player player = GameMain.mainPlayer;
		// Place and then Finish give the entity id three units ahead of the player, which is
		// inspected directly.
		int box = TestGame.Finish(TestGame.Place(2101, player.position + player.transform.localRotation * Vector3.forward * 3f));
		player.controller.actionInspect.SetInspectee(EObjectType.Entity, box);
		Host.Frames(2);
		Xunit.Assert.True(UIRoot.instance.uiGame.storageWindow.active);
		// The first Esc closes only the window and leaves the game unpaused, the second opens the
		// Esc menu and pauses, and the third closes it and resumes.
		Esc();
		Xunit.Assert.False(UIRoot.instance.uiGame.storageWindow.active);
		Xunit.Assert.False(GameMain.isPaused);
		Esc();
		Xunit.Assert.True(GameMain.isPaused);
		Xunit.Assert.True(UIRoot.instance.uiGame.escMenu.active);
		Esc();
		Xunit.Assert.False(GameMain.isPaused);
		Xunit.Assert.False(UIRoot.instance.uiGame.escMenu.active);
		TestGame.EndGame();
	}

	// Where the window's control of that name stands on the screen.
	static Vector3 At(Component window, string name)
	{
		return window.transform.Find(name).position;
	}

	[Fact]
	public void TheMenusStartANewGameAndSkipItsPrologueByThePointer()
	{
		TestGame.EndGame();
		TestGame.ClickAt(At(UIRoot.instance.uiMainMenu, "newGameButton"));
		Xunit.Assert.True(UIRoot.instance.galaxySelect.active);
		TestGame.ClickAt(At(UIRoot.instance.galaxySelect, "startButton"));
		for (int i = 0; i < 600 && !GameMain.isRunning; i++)
			Host.Frames(1);
		Xunit.Assert.True(GameMain.data.guideRunning);
		Input.SetKey(KeyCode.Escape, true);
		Host.Frames(1);
		Input.SetKey(KeyCode.Escape, false);
		TestGame.ClickAt(At(UIRoot.instance.uiGame.escMenu, "button2"));
		for (int i = 0; i < 600 && !GameMain.isRunning; i++)
			Host.Frames(1);
		Xunit.Assert.False(GameMain.data.guideRunning);
	}

	[Fact]
	public void TheEscMenusButtonsAnswerThePointer()
	{
		TestGame.NewGame();
		Input.SetKey(KeyCode.Escape, true);
		Host.Frames(1);
		Input.SetKey(KeyCode.Escape, false);
		Xunit.Assert.True(GameMain.isPaused);
		// button1 closes the menu and resumes the game, as the next assertion shows.
		TestGame.ClickAt(At(UIRoot.instance.uiGame.escMenu, "button1"));
		Xunit.Assert.False(GameMain.isPaused);
		Input.SetKey(KeyCode.Escape, true);
		Host.Frames(1);
		Input.SetKey(KeyCode.Escape, false);
		TestGame.ClickAt(At(UIRoot.instance.uiGame.escMenu, "button2"));
		Xunit.Assert.True(UIRoot.instance.saveGameWindow.active);
		TestGame.ClickAt(At(UIRoot.instance.uiGame.escMenu, "button3")); // the save window's background above it takes the click
		// The load window stays closed, which shows the click went to the save window.
		Xunit.Assert.False(UIRoot.instance.loadGameWindow.active);
		TestGame.ClickAt(At(UIRoot.instance.saveGameWindow, "cancel-button"));
		Xunit.Assert.False(UIRoot.instance.saveGameWindow.active);
		Xunit.Assert.False(GameMain.isPaused);
		Input.SetKey(KeyCode.Escape, true);
		Host.Frames(1);
		Input.SetKey(KeyCode.Escape, false);
		TestGame.ClickAt(At(UIRoot.instance.uiGame.escMenu, "button5"));
		Host.Frames(5);
		Xunit.Assert.True(AtMainMenu());
	}

	[Fact]
	public void ContinueWithNoSaveLeavesTheMenuAsItIs()
	{
		// The constructor emptied the save folder, so there is nothing to continue.
		Xunit.Assert.True(Host.Click("continueButton"));
		Host.Frames(5);
		Xunit.Assert.True(AtMainMenu());
	}

	[Fact]
	public void ABrokenSaveComesBackToTheMenuWithTheMessageBox()
	{
		// A file of three bytes under the save extension, which loading must refuse.
		File.WriteAllBytes(GameConfig.gameSaveFolder + "broken" + GameSave.saveExt, new byte[] { 1, 2, 3 });
		DSPGame.StartGame("broken");
		Host.Frames(10);
		// Assert.Single fails on zero or several boxes and returns the only one.
		UIMessageBox box = Xunit.Assert.Single(UIMessageBox.opened);
		Xunit.Assert.True(box.gameObject.activeInHierarchy);
		Xunit.Assert.True(Host.Click("messageButton1"));
		Host.Frames(2);
		Xunit.Assert.Empty(UIMessageBox.opened);
		Xunit.Assert.True(AtMainMenu());
	}
}
