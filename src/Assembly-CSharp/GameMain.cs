/*
 * Owns the one live game session. Awake builds the GameData from a new-game description, a save
 * file or a built-in demo. The static accessors then read through instance and give null or false
 * while no session exists. Begin starts ticking, and FixedUpdate advances the tick counter and
 * drives the data, universe simulator and scenario. LateUpdate draws, and End frees everything and
 * clears instance. The static fields are session state that Awake and End reset.
 */
using System;
using UnityEngine;

public class GameMain : MonoBehaviour
{
	public static GameData data
	{
		get
		{
			return GameMain.instance != null ? GameMain.instance.gameData : null;
		}
	}

	public static bool isNull
	{
		get
		{
			return GameMain.instance == null || GameMain.instance.gameData == null;
		}
	}

	public static bool isRunning
	{
		get
		{
			return GameMain.instance != null && GameMain.instance.running;
		}
	}

	public static bool isLoading
	{
		get
		{
			// True between Awake and Begin, and also after a failed load, because ended only
			// becomes true inside End.
			return GameMain.instance != null && !GameMain.instance.running && !GameMain.instance.ended;
		}
	}

	public static bool isPaused
	{
		get
		{
			return GameMain.instance != null && GameMain.instance.paused;
		}
	}

	public static bool isFullscreenPaused
	{
		get
		{
			// The flag and the input system's fullscreen-GUI state must both hold, so setting the
			// flag alone pauses nothing.
			return GameMain.fullscreenPaused && VFInput.inFullscreenGUI;
		}
		set
		{
			GameMain.fullscreenPaused = value;
		}
	}

	public static void UnlockFullscreenPauseOneFrame()
	{
		// Lets one FixedUpdate through a fullscreen pause; FixedUpdate clears the flag once it has
		// used it.
		GameMain.fullscreenPauseUnlockOneFrame = true;
	}

	public static double gameTime
	{
		get
		{
			// Ticks count at 60 per second, so tick 3600 gives 60.0 seconds.
			return (double)GameMain.gameTick / 60.0;
		}
	}

	public static GalaxyData galaxy
	{
		get
		{
			return GameMain.data != null ? GameMain.data.galaxy : null;
		}
	}

	public static GameHistoryData history
	{
		get
		{
			return GameMain.data != null ? GameMain.data.history : null;
		}
	}

	public static GameStatData statistics
	{
		get
		{
			return GameMain.data != null ? GameMain.data.statistics : null;
		}
	}

	public static Player mainPlayer
	{
		get
		{
			return GameMain.data != null ? GameMain.data.mainPlayer : null;
		}
	}

	public static StarData localStar
	{
		get
		{
			return GameMain.data != null ? GameMain.data.localStar : null;
		}
	}

	public static PlanetData localPlanet
	{
		get
		{
			return GameMain.data != null ? GameMain.data.localPlanet : null;
		}
	}

	public static UniverseSimulator universeSimulator
	{
		get
		{
			return GameMain.instance != null ? GameMain.instance._universeSimulator : null;
		}
	}

	private void Awake()
	{
		// Static state is reset here so a new session does not inherit the previous tick count,
		// error flag or name.
		GameMain.instance = this;
		DSPGame.Game = this;
		GameMain.gameTick = 0L;
		GameMain.errored = false;
		GameMain.gameName = string.Empty;
		this.running = false;
		this.paused = false;
		this.ended = false;
		GameMain.gpuiManager = new GPUInstancingManager();
		GameMain.iconSet = new IconSet();
		GameMain.iconSet.Create();
		GameData gameData = new GameData();
		this.gameData = gameData;
		bool flag;
		try
		{
			// Source priority: a new-game description wins, then a named save file, then the demo
			// chosen by LoadDemoIndex.
			if (DSPGame.GameDesc != null)
			{
				gameData.NewGame(DSPGame.GameDesc);
				flag = true;
			}
			else if (!string.IsNullOrEmpty(DSPGame.LoadFile))
			{
				flag = GameSave.LoadCurrentGame(DSPGame.LoadFile);
				if (flag)
				{
					// Only a successful file load names the session; new games and demos keep the
					// empty name.
					GameMain.gameName = DSPGame.LoadFile;
				}
			}
			else
			{
				flag = GameSave.LoadCurrentGameInResource(DSPGame.LoadDemoIndex);
			}
		}
		catch (Exception exception)
		{
			// An exception while loading is treated the same as a load that returned false.
			Debug.LogException(exception);
			flag = false;
		}
		if (!flag)
		{
			gameData.Destroy(); // what a broken save made before failing (the player's object) goes too
			// With gameData null, isNull reports true and Begin, FixedUpdate and LateUpdate all do
			// nothing.
			this.gameData = null;
			return;
		}
		GameMain.gameScenario = new GameScenarioLogic(this.gameData);
		GameMain.gameScenario.Init();
		// The simulator comes from the inspector and may be unassigned, so every use checks it
		// first.
		if (this._universeSimulator != null)
		{
			this._universeSimulator.galaxyData = this.gameData.galaxy;
			this._universeSimulator.OnGameLoaded();
		}
	}

	private void FixedUpdate()
	{
		if (!this.running || this.paused || this.gameData == null)
		{
			return;
		}
		// The tick is skipped unless UnlockFullscreenPauseOneFrame was called since the last tick.
		if (GameMain.isFullscreenPaused && !GameMain.fullscreenPauseUnlockOneFrame)
		{
			return;
		}
		GameMain.fullscreenPauseUnlockOneFrame = false;
		// While the guide runs, the counter stays put, but GameTick is still called every step
		// with the same tick value.
		if (!this.gameData.guideRunning)
		{
			GameMain.gameTick += 1L;
		}
		this.gameData.GameTick(GameMain.gameTick);
		if (this._universeSimulator != null)
		{
			this._universeSimulator.GameTick(GameMain.gameTime);
		}
		if (GameMain.gameScenario != null)
		{
			GameMain.gameScenario.GameTick(GameMain.gameTick);
		}
	}

	private void LateUpdate()
	{
		if (this.running && this.gameData != null)
		{
			this.gameData.OnDraw();
		}
	}

	private void OnDestroy()
	{
		// Only the current instance ends the session, so destroying a stale GameMain leaves the
		// live one alone. End nulls instance, so End never runs twice.
		if (GameMain.instance == this)
		{
			GameMain.End();
		}
	}

	public static void Begin()
	{
		// A failed load leaves gameData null, so that session can never start.
		if (GameMain.instance == null || GameMain.instance.gameData == null)
		{
			return;
		}
		GameMain.instance.running = true;
		GameMain.instance.paused = false;
		if (GameMain.universeSimulator != null)
		{
			GameMain.universeSimulator.OnGameBegin();
		}
		if (UIRoot.instance != null)
		{
			UIRoot.instance.OnGameBegin();
		}
		GameMain.data.preferences.Restore(); // the save's UI choices: reform size, multipliers, shown tips, detail toggles
	}

	public static void Pause()
	{
		// Pause needs a running game and Resume needs a paused one, so repeated calls change
		// nothing.
		if (GameMain.instance != null && GameMain.instance.running)
		{
			GameMain.instance.paused = true;
			if (GameMain.mainPlayer != null)
			{
				GameMain.mainPlayer.ApplyGamePauseState(true);
			}
		}
	}

	public static void Resume()
	{
		if (GameMain.instance != null && GameMain.instance.paused)
		{
			GameMain.instance.paused = false;
			if (GameMain.mainPlayer != null)
			{
				GameMain.mainPlayer.ApplyGamePauseState(false);
			}
			if (UIRoot.instance != null)
			{
				UIRoot.instance.OnGameResume();
			}
		}
	}

	public static event Action onGameEnded;

	public static void End()
	{
		if (GameMain.instance == null)
		{
			return;
		}
		GameMain.HandleApplicationQuit(); // a game left by the menu is kept as the last exit too
		// The save above must come first: isRunning inside HandleApplicationQuit reads running
		// before this line clears it.
		GameMain.instance.running = false;
		GameMain.instance.paused = false;
		GameMain.instance.ended = true;
		if (GameMain.universeSimulator != null)
		{
			GameMain.universeSimulator.OnGameEnd();
			// OnGameShut is skipped when the load failed and no game data exists.
			if (GameMain.instance.gameData != null)
			{
				GameMain.universeSimulator.OnGameShut();
			}
		}
		if (UIRoot.instance != null)
		{
			UIRoot.instance.OnGameEnd();
		}
		// Listeners run before the scenario and game data are freed, so they can still read them
		// through GameMain.data.
		if (GameMain.onGameEnded != null)
		{
			GameMain.onGameEnded();
		}
		if (GameMain.gameScenario != null)
		{
			GameMain.gameScenario.Free();
			GameMain.gameScenario = null;
		}
		if (GameMain.instance.gameData != null)
		{
			GameMain.instance.gameData.Destroy();
			GameMain.instance.gameData = null;
		}
		if (GameMain.iconSet != null)
		{
			GameMain.iconSet.Destroy();
			GameMain.iconSet = null;
		}
		GameMain.gpuiManager = null;
		GameAudio.ClearAudio();
		GameMain.gameTick = 0L;
		// Clearing instance last makes every static accessor give null or false from here on.
		GameMain.instance = null;
	}

	public static void HandleApplicationQuit()
	{
		// Saves only a real running session: not the menu demo, not after an error, and not when
		// saving to last exit is switched off.
		if (GameMain.isRunning && !GameMain.instance.isMenuDemo && !GameMain.errored && !GameSave.dontSaveToLastExit)
		{
			GameSave.SaveAsLastExit();
		}
	}

	public static GameMain instance;

	public static long gameTick;

	public static string gameName;

	public static bool errored;

	public static GPUInstancingManager gpuiManager;

	public static IconSet iconSet;

	public static GameScenarioLogic gameScenario;

	private static bool fullscreenPaused;

	private static bool fullscreenPauseUnlockOneFrame;

	public bool isMenuDemo;

	public bool running;

	private bool paused;

	private bool ended;

	private GameData gameData;

	[SerializeField]
	private UniverseSimulator _universeSimulator;
}
