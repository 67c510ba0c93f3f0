using System;
using UnityEngine;

public class UIGame : ManualBehaviour
{
	private ManualBehaviour[] Windows()
	{
		return new ManualBehaviour[]
		{
			this.techTree,
			this.dysonmap,
			this.starmap,
			this.planetGlobe,
			this.production,
			this.tutorialWindow,
			this.gridSplit,
			this.buildMenu,
			this.itemupTips,
			this.researchQueue,
			this.escMenu,
			this.advisorTip,
			this.tutorialTip,
			this.functionPanel,
			this.gameMenu,
			this.mechaEnergy,
			this.mechaWindow,
			this.mechaLab,
			this.inventory,
			this.keyTips,
			this.starDetail,
			this.planetDetail,
			this.globemap,
			this.zoomWatcher,
			this.spaceGuide,
			this.sailPanel,
			this.tutorialManager
		};
	}

	protected override void _OnCreate()
	{
		ManualBehaviour[] array = this.Windows();
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] != null)
			{
				array[i]._Create();
			}
		}
	}

	protected override void _OnDestroy()
	{
		ManualBehaviour[] array = this.Windows();
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] != null)
			{
				array[i]._Destroy();
			}
		}
	}

	protected override bool _OnInit()
	{
		UIGame.viewMode = EViewMode.Normal;
		ManualBehaviour[] array = this.Windows();
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] != null)
			{
				array[i]._Init((array[i] == this.mechaEnergy || array[i] == this.mechaWindow) ? ((GameData)this.data).mainPlayer.mecha : this.data);
			}
		}
		return true;
	}

	protected override void _OnFree()
	{
		ManualBehaviour[] array = this.Windows();
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] != null)
			{
				array[i]._Close();
				array[i]._Free();
			}
		}
	}

	protected override void _OnOpen()
	{
		if (this.canvasGroup != null)
		{
			this.canvasGroup.alpha = 1f;
		}
		if (this.buildMenu != null)
		{
			this.buildMenu._Open();
		}
		if (this.researchQueue != null)
		{
			this.researchQueue._Open();
		}
		if (this.tutorialManager != null)
		{
			this.tutorialManager._Open();
		}
		this.functionPanel._Open();
		this.mechaEnergy._Open();
		this.keyTips._Open();
		this.zoomWatcher._Open();
		this.spaceGuide._Open();
	}

	protected override void _OnClose()
	{
		ManualBehaviour[] array = this.Windows();
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] != null)
			{
				array[i]._Close();
			}
		}
	}

	protected override void _OnUpdate()
	{
		if (VFInput.escape && GameMain.isRunning && !GameMain.isPaused)
		{
			VFInput.UseEscape();
			if (this.techTree != null && this.techTree.active)
			{
				this.techTree._Close();
			}
			else if (this.dysonmap != null && this.dysonmap.active)
			{
				this.dysonmap.CloseQuery();
			}
			else if (this.mechaWindow.active || this.inventory.active)
			{
				this.mechaWindow._Close();
				this.inventory._Close();
			}
			else
			{
				GameMain.Pause();
				if (this.escMenu != null)
				{
					this.escMenu._Open();
				}
			}
		}
		EUIPanel euipanel = (EUIPanel)0;
		if (this.production != null && this.production.active)
		{
			euipanel |= EUIPanel.Statistics;
		}
		if (this.techTree != null && this.techTree.active)
		{
			euipanel |= EUIPanel.TechTree;
		}
		if (this.dysonmap != null && this.dysonmap.active)
		{
			euipanel |= EUIPanel.DysonEditor;
		}
		if (this.starmap != null && this.starmap.active)
		{
			euipanel |= EUIPanel.Starmap;
		}
		UIGame.uiPanelActiveMask = euipanel;
		if (!VFInput.inputing && GameMain.isRunning && !GameMain.isPaused)
		{
			if (Input.GetKeyDown(KeyCode.V))
			{
				this.On_V_Switch();
			}
			if (Input.GetKeyDown(KeyCode.M))
			{
				this.On_M_Switch();
			}
			if (Input.GetKeyDown(KeyCode.C))
			{
				this.On_C_Switch();
			}
			if (Input.GetKeyDown(KeyCode.E))
			{
				this.On_E_Switch();
			}
			if (Input.GetKeyDown(KeyCode.Y))
			{
				this.On_Y_Switch();
			}
		}
		this.mechaLab.DetermineVisible();
		if (this.advisorTip != null)
		{
			this.advisorTip.Determine();
		}
		if (this.tutorialTip != null)
		{
			this.tutorialTip.Determine();
		}
		ManualBehaviour[] array = this.Windows();
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] != null)
			{
				array[i]._Update();
			}
		}
		UIGame.viewMode = this.starmap.active ? EViewMode.Starmap : (this.globemap.active ? EViewMode.Globe : EViewMode.Normal);
		UIGame.viewModeReady = this.starmap.active ? this.starmap.isFullOpened : this.globemap.modeReady;
		PlanetData planet = this.starmap.active ? this.starmap.viewPlanet : (this.globemap.active ? GameMain.localPlanet : null);
		StarData star = (this.starmap.active && planet == null) ? this.starmap.viewStar : null;
		this.planetDetail.planet = planet;
		this.starDetail.star = star;
		UIGame.ShowWindow(this.planetDetail, planet != null);
		UIGame.ShowWindow(this.starDetail, star != null);
		UIGame.ShowWindow(this.sailPanel, GameMain.mainPlayer.sailing);
	}

	private static void ShowWindow(ManualBehaviour window, bool show)
	{
		if (show)
		{
			window._Open();
		}
		else
		{
			window._Close();
		}
	}

	protected override void _OnLateUpdate()
	{
		ManualBehaviour[] array = this.Windows();
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] != null)
			{
				array[i]._LateUpdate();
			}
		}
	}

	public void OnGameResume()
	{
		if (this.escMenu != null)
		{
			this.escMenu._Close();
		}
	}

	public void On_T_Switch()
	{
		if (this.techTree == null)
		{
			return;
		}
		if (this.techTree.active)
		{
			this.techTree._Close();
		}
		else
		{
			this.techTree._Open();
		}
	}

	public void On_M_Switch()
	{
		if (this.globemap.active)
		{
			this.globemap.FadeOut();
		}
		else if (GameMain.localPlanet != null && !this.starmap.active)
		{
			this.globemap.FadeIn();
		}
	}

	public void On_V_Switch()
	{
		if (this.starmap.active)
		{
			this.starmap.FadeOut();
		}
		else
		{
			this.OpenStarmapWithCurrentLocation();
		}
	}

	public void OpenStarmapWithCurrentLocation()
	{
		if (this.globemap.active)
		{
			this.globemap.CloseImmediate();
		}
		this.starmap.FadeIn();
	}

	public void On_Y_Switch()
	{
		if (this.dysonmap == null)
		{
			return;
		}
		if (this.dysonmap.active)
		{
			this.dysonmap.CloseQuery();
		}
		else
		{
			this.dysonmap._Open();
		}
	}

	private static void Switch(ManualBehaviour window)
	{
		if (window == null)
		{
			return;
		}
		if (window.active)
		{
			window._Close();
		}
		else
		{
			window._Open();
		}
	}

	public void On_H_Switch()
	{
		UIGame.Switch(this.tutorialWindow);
	}

	public void On_C_Switch()
	{
		UIGame.Switch(this.mechaWindow);
	}

	public void On_F_Switch()
	{
	}

	public void On_E_Switch()
	{
		UIGame.Switch(this.inventory);
	}

	public bool isAnyFunctionWindowActive
	{
		get
		{
			return this.inventory.active || this.mechaWindow.active || this.storageWindow.active || (this.production != null && this.production.active);
		}
	}

	public void On_P_Switch()
	{
		UIGame.Switch(this.production);
	}

	public void ToggleVeinDistributionDetail()
	{
		this.dfVeinOn = !this.dfVeinOn;
	}

	public void ToggleStarGuideDetail()
	{
		this.dfSpaceGuideOn = !this.dfSpaceGuideOn;
	}

	public void RequestAdvisorTip(int tipId)
	{
		if (this.advisorTip != null)
		{
			this.advisorTip.RequestAdvisorTip(tipId);
		}
	}

	public void FocusOnReplicate(int itemId)
	{
		this.replicateFocusItemId = itemId;
	}

	public void OpenGridSplit(int count, Vector3 mousePosition)
	{
		if (this.gridSplit == null)
		{
			return;
		}
		this.gridSplit.maxCount = count;
		this.gridSplit.beginPosition = mousePosition;
		this.gridSplit._Open();
	}

	public int CloseGridSplit()
	{
		if (this.gridSplit == null || !this.gridSplit.active)
		{
			return 0;
		}
		int value = this.gridSplit.value;
		this.gridSplit._Close();
		return value;
	}

	public static EViewMode viewMode;

	public static bool viewModeReady;

	public static EUIPanel uiPanelActiveMask;

	public CanvasGroup canvasGroup;

	public UIEscMenu escMenu;

	public UITechTree techTree;

	public UIDysonPanel dysonmap;

	public UIStarmap starmap;

	public UIPlanetGlobe planetGlobe;

	public UIProductionStatWindow production;

	public UITutorialWindow tutorialWindow;

	public UIGridSplit gridSplit;

	public UIBuildMenu buildMenu;

	public UIItemup itemupTips;

	public UIResearchQueue researchQueue;

	public UIAdvisorTip advisorTip;

	public UITutorialTip tutorialTip;

	public UITutorialManager tutorialManager;

	public int replicateFocusItemId;

	public UIFunctionPanel functionPanel;

	public UIGameMenu gameMenu;

	public UIMechaEnergy mechaEnergy;

	public UIMechaWindow mechaWindow;

	public UIMechaLab mechaLab;

	public UIInventory inventory;

	public UIStorageWindow storageWindow;

	public UIKeyTips keyTips;

	public bool dfVeinOn;

	public bool hideAllUI0;

	public bool dfSpaceGuideOn = true;

	public UIReplicatorWindow replicator;

	public UIStarDetail starDetail;

	public UIPlanetDetail planetDetail;

	public UIGlobemap globemap;

	public UIZoomWatcher zoomWatcher;

	public UISpaceGuide spaceGuide;

	public UISailPanel sailPanel;
}
