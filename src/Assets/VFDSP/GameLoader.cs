/*
 * Loads a game over several FixedUpdate ticks on a temporary object, using frame as a step
 * counter. Tick 1 creates GameMain, tick 3 aborts if it did not come up, and tick 5 loads the
 * local star. Ticks 7 and 8 repeat until the star and the local planet's factory are loaded, tick
 * 9 marks data and camera ready, and tick 10 begins the game and destroys the loader. While the
 * loader is enabled, vsync and the main camera's flare layer are off; disabling restores them and
 * logs the load time.
 */
using System;
using UnityEngine;

public class GameLoader : MonoBehaviour
{
	public static GameLoader CreateLoader()
	{
		GameLoader gameLoader = new GameObject("The game is loading..").AddComponent<GameLoader>();
		return gameLoader;
	}

	private void Start()
	{
		UIRoot.instance.OnGameLoadStart();
	}

	private void OnEnable()
	{
		this.timer = new HighStopwatch();
		this.timer.Begin();
		if (Camera.main != null)
		{
			this.vsync = QualitySettings.vSyncCount;
			QualitySettings.vSyncCount = 0;
			FlareLayer component = Camera.main.GetComponent<FlareLayer>();
			if (component != null)
			{
				component.enabled = false;
			}
		}
	}

	private void OnDisable()
	{
		if (Camera.main != null)
		{
			QualitySettings.vSyncCount = this.vsync;
			FlareLayer component = Camera.main.GetComponent<FlareLayer>();
			if (component != null)
			{
				component.enabled = true;
			}
		}
		double duration = this.timer.duration;
		Debug.Log("Game loaded. Loading total time: " + duration.ToString("0.000") + " s");
	}

	private void FixedUpdate()
	{
		if (this.frame == 1)
		{
			DSPGame.CreateGameMainObject();
			DSPGame.Game.isMenuDemo = DSPGame.IsMenuDemo;
		}
		if (this.frame == 3 && GameMain.isNull)
		{
			this.LoadFailed();
			// LoadFailed has already disabled the component, so no later steps run.
			this.frame = 3;
		}
		if (this.frame == 5 && GameMain.localStar != null)
		{
			GameMain.localStar.Load();
		}
		if (this.frame >= 7)
		{
			if (GameMain.localStar != null && !GameMain.localStar.loaded)
			{
				// Set to 7 and then incremented to 8, so later ticks keep repeating this check
				// until both are loaded.
				this.frame = 7;
			}
			if (GameMain.localPlanet != null && !GameMain.localPlanet.factoryLoaded)
			{
				this.frame = 7;
			}
		}
		if (this.frame == 9)
		{
			GameMain.data.SetReady();
			GameCamera.instance.SetReady();
		}
		if (this.frame == 10)
		{
			// Tick zero means a fresh game, so only then is the guide started or skipped.
			if (GameMain.gameTick == 0L)
			{
				if (DSPGame.SkipPrologue)
				{
					GameMain.data.SkipStandardModeGuide();
				}
				else
				{
					GameMain.data.StartStandardModeGuide();
				}
			}
			GameMain.Begin();
			this.SelfDestroy();
		}
		this.frame++;
	}

	private void LoadFailed()
	{
		base.enabled = false;
		// The menu demo fails without a prompt; otherwise the player confirms a message box before
		// cleanup.
		if (!DSPGame.IsMenuDemo)
		{
			UIMessageBox.Show("无效存档".Translate(), "加载存档失败".Translate(), "确定".Translate(), 3, new UIMessageBox.Response(this.LoadFailedMBCallback));
		}
		else
		{
			this.LoadFailedMBCallback();
		}
	}

	private void LoadFailedMBCallback()
	{
		UIRoot.instance.OnGameLoadFailed();
		this.SelfDestroy();
	}

	private void SelfDestroy()
	{
		base.enabled = false;
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private HighStopwatch timer;

	private int vsync;

	private int frame;
}
