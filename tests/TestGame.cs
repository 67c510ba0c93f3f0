using UnityEngine;

// Starts a new game from the main menu as a player does (New Game, then the galaxy screen's start), for the tests that need one running.
static class TestGame
{
	public static void NewGame()
	{
		Host.Start();
		if (DSPGame.Game != null)
		{
			UIRoot.instance.backToMainMenu = true;
			DSPGame.EndGame();
			Host.Frames(5);
		}
		Xunit.Assert.True(Host.Click("newGameButton"));
		Xunit.Assert.True(Host.Click("startButton"));
		for (int i = 0; i < 600 && !(GameMain.isRunning && GameMain.gameTick > 0); i++)
			Host.Frames(1);
		Xunit.Assert.True(GameMain.isRunning);
	}
}
