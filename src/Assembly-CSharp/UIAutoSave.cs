/*
 * Saves automatically once autoSaveTime times 60 game ticks have passed in running, unpaused play.
 */
using System;
using UnityEngine;

public class UIAutoSave : MonoBehaviour
{
	private void FixedUpdate()
	{
		if (!GameMain.isRunning || GameMain.isPaused || GameMain.instance.isMenuDemo || GameMain.errored)
		{
			// While the game is not running, or is paused, demo or errored, the start tick keeps
			// moving, so time spent in those states never counts toward a save.
			UIAutoSave.lastSaveTick = GameMain.gameTick;
			return;
		}
		if (UIAutoSave.autoSaveTime <= 0 || GameMain.data.guideRunning)
		{
			return;
		}
		// With the default 480, a save comes every 28800 ticks. Zero or below disables saving, as
		// does a running guide; neither of these resets the timer.
		if (GameMain.gameTick - UIAutoSave.lastSaveTick >= (long)UIAutoSave.autoSaveTime * 60L)
		{
			UIAutoSave.lastSaveTick = GameMain.gameTick;
			GameSave.AutoSave();
		}
	}

	public static int autoSaveTime = 480;

	public static long lastSaveTick;
}
