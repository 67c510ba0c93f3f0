using UnityEngine;

// Starts a new game from the main menu as a player does (New Game, then the galaxy screen's start, of the seed given, galaxy 1 unless a test names another, so that what a test finds on screen stands where it did, then the prologue's skip), for the tests that need one running.
static class TestGame
{
	/// <summary>
	/// The seed defaults to 1. A seed of 0 or below keeps the seed the galaxy screen already has.
	/// </summary>
	public static void NewGame(int seed = 1)
	{
		Host.Start();
		TestGame.EndGame();
		Input.SetMousePosition(new Vector3(Screen.width - 1, Screen.height - 1, 0f)); // in the screen's corner, away from the UI, wherever a test before left it
		Xunit.Assert.True(Host.Click("newGameButton"));
		if (seed > 0)
		{
			UIRoot.instance.galaxySelect.SetSeed(seed, 64);
		}
		Xunit.Assert.True(Host.Click("startButton"));
		// Waits up to 600 frames for the game to run, stopping as soon as it does.
		for (int i = 0; i < 600 && !GameMain.isRunning; i++)
			Host.Frames(1);
		TestGame.SkipPrologue();
		Xunit.Assert.True(GameMain.isRunning);
	}

	// The landing prologue runs first in a new game: its own skip (Esc menu, Skip Prologue) starts the game again on the birth planet.
	public static void SkipPrologue()
	{
		if (GameMain.data.guideRunning)
		{
			Input.SetKey(KeyCode.Escape, true);
			Host.Frames(1);
			Input.SetKey(KeyCode.Escape, false);
			Xunit.Assert.True(Host.Click("button2"));
		}
		// Waits for the tick to pass 0 as well as for running, because the skip starts the game
		// again.
		for (int i = 0; i < 600 && !(GameMain.isRunning && GameMain.gameTick > 0); i++)
			Host.Frames(1);
	}

	// Places the item's prebuild as the build action does: a recipe (labs: below zero for research) and the veins under it.
	public static int Place(int itemId, Vector3 pos, int recipeId = 0, int[] veins = null)
	{
		PrebuildData prebuild = default(PrebuildData);
		prebuild.protoId = (short)itemId;
		prebuild.modelIndex = (short)LDB.items.Select(itemId).ModelIndex;
		prebuild.pos = pos;
		// Upright on the sphere at pos, with no turn.
		prebuild.rot = Maths.SphericalRotation(pos, 0f);
		prebuild.recipeId = recipeId;
		if (veins != null)
		{
			// The count follows the array; with no veins given, both stay at their defaults.
			prebuild.refCount = veins.Length;
			prebuild.refArr = veins;
		}
		return GameMain.localPlanet.factory.AddPrebuildDataWithComponents(prebuild);
	}

	// Finishes the prebuild as the mecha's drones do; returns the entity.
	public static int Finish(int prebuildId)
	{
		int built = 0;
		// The entity's id comes from the onBuild event, and the handler comes off again. The
		// result stays 0 if no build fires.
		System.Action<int> onBuild = id => built = id;
		GameMain.localPlanet.factory.onBuild += onBuild;
		GameMain.localPlanet.factory.BuildFinally(GameMain.mainPlayer, prebuildId);
		GameMain.localPlanet.factory.onBuild -= onBuild;
		return built;
	}

	// A click of the left mouse button at a screen point, after the pointer moves there.
	public static void ClickAt(Vector3 screen)
	{
		Input.SetMousePosition(screen);
		Host.Frames(1);
		Input.SetMouseButton(0, true);
		Host.Frames(1);
		Input.SetMouseButton(0, false);
		Host.Frames(1);
	}

	// Ends the running game, if any, back to the main menu.
	public static void EndGame()
	{
		if (DSPGame.Game != null)
		{
			// Set before the end, so the game ends to the main menu.
			UIRoot.instance.backToMainMenu = true;
			DSPGame.EndGame();
			Host.Frames(5);
		}
	}
}
