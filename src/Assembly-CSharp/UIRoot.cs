/*
 * Acts as the single root of the interface, published through the static instance. Awake creates
 * the main menu, galaxy select and in-game UI, and creates and initializes the fatal error tip and
 * the optional windows. Start initializes the menus and opens the main menu, and OnDestroy closes,
 * frees and destroys the main parts. Each frame it drives updates on all parts and late updates on
 * the three main ones. Game events switch between the menu and the in-game UI, and static helpers
 * convert points using a null camera.
 */
using System;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	private void Awake()
	{
		// Set before any part is created, so the static reference is already in place while they
		// are set up.
		UIRoot.instance = this;
		this.uiMainMenu._Create();
		this.galaxySelect._Create();
		this.uiGame._Create();
		if (this.fatalErrorTip != null)
		{
			this.fatalErrorTip._Create();
			this.fatalErrorTip._Init(null);
		}
		// Null slots in the window list are skipped everywhere, so any of the four windows may be
		// left unassigned.
		ManualBehaviour[] windows = this.Windows();
		for (int i = 0; i < windows.Length; i++)
		{
			if (windows[i] != null)
			{
				windows[i]._Create();
				windows[i]._Init(null);
			}
		}
	}

	private ManualBehaviour[] Windows()
	{
		return new ManualBehaviour[]
		{
			this.optionWindow,
			this.loadGameWindow,
			this.saveGameWindow,
			this.creditsScreen
		};
	}

	private void Start()
	{
		this.uiMainMenu._Init(null);
		this.galaxySelect._Init(null);
		this.OpenMainMenu();
	}

	private void OnDestroy()
	{
		// Message boxes go first. Then the in-game UI, galaxy select and main menu are each
		// closed, freed and destroyed, and the fatal error tip is freed and destroyed.
		UIMessageBox.CloseAll();
		this.uiGame._Close();
		this.uiGame._Free();
		this.uiGame._Destroy();
		this.galaxySelect._Close();
		this.galaxySelect._Free();
		this.galaxySelect._Destroy();
		this.uiMainMenu._Close();
		this.uiMainMenu._Free();
		this.uiMainMenu._Destroy();
		if (this.fatalErrorTip != null)
		{
			this.fatalErrorTip._Free();
			this.fatalErrorTip._Destroy();
		}
		// The static reference is cleared only if it still points here, so a newer root is kept.
		if (UIRoot.instance == this)
		{
			UIRoot.instance = null;
		}
	}

	private void Update()
	{
		ManualBehaviour[] windows = this.Windows(); // the windows above the menus take the Esc first
		for (int i = 0; i < windows.Length; i++)
		{
			if (windows[i] != null)
			{
				windows[i]._Update();
			}
		}
		this.uiMainMenu._Update();
		this.galaxySelect._Update();
		this.uiGame._Update();
	}

	private void LateUpdate()
	{
		this.uiMainMenu._LateUpdate();
		this.galaxySelect._LateUpdate();
		this.uiGame._LateUpdate();
	}

	private static void OpenWindow(ManualBehaviour window)
	{
		if (window != null)
		{
			window._Open();
		}
	}

	public void OpenMainMenu()
	{
		// Galaxy select and every window close before the main menu opens.
		this.galaxySelect._Close();
		this.CloseWindows();
		this.uiMainMenu._Open();
	}

	public void CloseWindows()
	{
		ManualBehaviour[] windows = this.Windows();
		for (int i = 0; i < windows.Length; i++)
		{
			if (windows[i] != null)
			{
				windows[i]._Close();
			}
		}
	}

	public void OpenLoadGameWindow()
	{
		UIRoot.OpenWindow(this.loadGameWindow);
	}

	public void OpenSaveGameWindow()
	{
		UIRoot.OpenWindow(this.saveGameWindow);
	}

	public void OpenOptionWindow()
	{
		UIRoot.OpenWindow(this.optionWindow);
	}

	public void OpenCreditsScreen()
	{
		UIRoot.OpenWindow(this.creditsScreen);
	}

	public void OnGameLoadStart()
	{
		this.uiMainMenu._Close();
		this.galaxySelect._Close();
		this.CloseWindows();
	}

	public void OnGameLoadFailed()
	{
		this.OpenMainMenu();
	}

	public void OnGameBegin()
	{
		// The menu demo game returns to the main menu instead of opening the in-game UI.
		if (GameMain.instance.isMenuDemo)
		{
			this.OpenMainMenu();
			return;
		}
		// Binds the in-game UI to the current game data before opening it.
		this.uiGame._Init(GameMain.data);
		this.uiGame._Open();
	}

	public void OnGameResume()
	{
		this.uiGame.OnGameResume();
	}

	public void OnGameEnd()
	{
		this.CloseWindows();
		this.uiGame._Close();
		this.uiGame._Free();
		// The flag is one-shot and is cleared as it opens the menu; without it, ending a game
		// leaves no menu open.
		if (this.backToMainMenu)
		{
			this.backToMainMenu = false;
			this.OpenMainMenu();
		}
	}

	public void ExitProgramSplash()
	{
		this.exitProgramSplashTweener.gameObject.SetActive(true);
		this.uiMainMenu._Close();
		this.galaxySelect._Close();
		this.CloseWindows();
		Application.Quit();
	}

	public static Vector2 WorldToScreenPoint(Vector3 worldPoint)
	{
		// A null camera makes Unity treat the point as on a screen-space overlay canvas.
		return RectTransformUtility.WorldToScreenPoint(null, worldPoint);
	}

	public static bool ScreenPointIntoRect(Vector3 screenPoint, RectTransform rect, out Vector2 localPos)
	{
		// localPos is relative to the rect's pivot, with y growing upward.
		return RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screenPoint, null, out localPos);
	}

	public static UIRoot instance;

	public static int tipLevel = 2;

	public UIMainMenu uiMainMenu;

	public UIGalaxySelect galaxySelect;

	public UIGame uiGame;

	public UIFatalErrorTip fatalErrorTip;

	public UIOptionWindow optionWindow;

	public UILoadGameWindow loadGameWindow;

	public UISaveGameWindow saveGameWindow;

	public UICredits creditsScreen;

	public UIMessageBox messageBoxPrefab;

	public Canvas overlayCanvas;

	public GameObject alwaysOnTopGroup;

	public RectTransform itemTipTransform;

	public RectTransform buttonTipTransform;

	public RectTransform buttonTopTipTransform;

	public bool backToMainMenu;

	public VFPreload launchSplash;

	public GALRIDOR.Tweener exitProgramSplashTweener;
}
