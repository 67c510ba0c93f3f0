/*
 * Keeps the game session's global state and hooks VFInput and VFListener into the Unity loop.
 * Awake records the single instance and loads options; Start applies them and initializes input
 * and listener; each update callback forwards to them. The Start* methods end any running game,
 * set the static session fields (description, save file, demo index, menu-demo and prologue flags)
 * and create a GameLoader. The loader later reads IsMenuDemo and SkipPrologue and calls
 * CreateGameMainObject.
 */
using System;
using UnityEngine;

public class DSPGame : MonoBehaviour
{
	public static bool MenuDemoLoaded
	{
		get
		{
			// True only while a game object exists, is flagged as the menu demo and is running.
			return DSPGame.Game != null && DSPGame.Game.isMenuDemo && DSPGame.Game.running;
		}
	}

	private void Awake()
	{
		DSPGame.instance = this;
		DSPGame.globalOption.LoadGlobal();
	}

	private void OnDestroy()
	{
		VFPreload.Free();
		DSPGame.instance = null;
	}

	private void Start()
	{
		DSPGame.globalOption.Apply();
		VFInput.Init();
		VFListener.Init();
	}

	private void Update()
	{
		VFInput.OnUpdate();
	}

	private void FixedUpdate()
	{
		VFInput.OnFixedUpdate();
	}

	private void LateUpdate()
	{
		VFListener.ListenerUpdate();
	}

	public static void CreateGameMainObject()
	{
		// Needs Awake to have run, since the prefab comes from instance; does nothing if a game
		// object already exists.
		if (DSPGame.Game == null)
		{
			DSPGame.Game = UnityEngine.Object.Instantiate<GameMain>(DSPGame.instance.gamePrefab, Vector3.zero, Quaternion.identity, null);
			DSPGame.Game.gameObject.name = "Game Main";
		}
	}

	private static void DestroyGameMainObject()
	{
		if (DSPGame.Game != null)
		{
			UnityEngine.Object.Destroy(DSPGame.Game.gameObject);
			DSPGame.Game = null;
			// Session fields are cleared together with the object, so a later start cannot reuse a
			// stale save or description.
			DSPGame.GameDesc = null;
			DSPGame.LoadFile = string.Empty;
			DSPGame.LoadDemoIndex = 0;
		}
	}

	public static void ShutApplicationImmediate()
	{
		Application.Quit();
	}

	public static void HandleMonoApplicationQuit()
	{
		GameMain.HandleApplicationQuit();
		UIRunner.HandleApplicationQuit();
	}

	public static void StartGame(GameDesc _gameDesc)
	{
		if (DSPGame.Game != null)
		{
			DSPGame.EndGame();
		}
		DSPGame.GameDesc = _gameDesc;
		DSPGame.LoadFile = string.Empty;
		DSPGame.LoadDemoIndex = 0;
		DSPGame.IsMenuDemo = false;
		DSPGame.SkipPrologue = false;
		GameLoader.CreateLoader();
	}

	public static void StartGameSkipPrologue(GameDesc _gameDesc)
	{
		if (DSPGame.Game != null)
		{
			DSPGame.EndGame();
		}
		DSPGame.GameDesc = _gameDesc;
		DSPGame.LoadFile = string.Empty;
		DSPGame.LoadDemoIndex = 0;
		DSPGame.IsMenuDemo = false;
		DSPGame.SkipPrologue = true;
		GameLoader.CreateLoader();
	}

	public static void StartGame(string _loadFile)
	{
		// The flag is held true only across EndGame below and is cleared afterwards, so ending the
		// current game is told not to write LastExit while that same file is about to load;
		// _loadFile must not be null.
		if (_loadFile.Equals(GameSave.LastExit))
		{
			GameSave.dontSaveToLastExit = true;
		}
		if (DSPGame.Game != null)
		{
			DSPGame.EndGame();
		}
		GameSave.dontSaveToLastExit = false;
		DSPGame.GameDesc = null;
		DSPGame.LoadFile = _loadFile;
		DSPGame.LoadDemoIndex = 0;
		DSPGame.IsMenuDemo = false;
		DSPGame.SkipPrologue = true;
		GameLoader.CreateLoader();
	}

	public static void StartDemoGame(int index)
	{
		if (DSPGame.Game != null)
		{
			DSPGame.EndGame();
		}
		DSPGame.GameDesc = null;
		DSPGame.LoadFile = string.Empty;
		DSPGame.LoadDemoIndex = index;
		// Only demo index 0 counts as the menu demo.
		DSPGame.IsMenuDemo = (index == 0);
		DSPGame.SkipPrologue = true;
		GameLoader.CreateLoader();
	}

	public static void EndGame()
	{
		if (DSPGame.Game != null)
		{
			GameMain.End();
			DSPGame.DestroyGameMainObject();
		}
		// Cleared even when no game exists.
		DSPGame.LoadFile = string.Empty;
		DSPGame.LoadDemoIndex = 0;
	}

	public static void ExitProgram()
	{
		UIRoot.instance.ExitProgramSplash();
	}

	private static DSPGame instance;

	public static GameMain Game;

	public static GameDesc GameDesc;

	public static string LoadFile;

	public static int LoadDemoIndex;

	public static bool IsMenuDemo;

	public static bool SkipPrologue;

	public static GameOption globalOption;

	[SerializeField]
	private GameMain gamePrefab;
}
