/*
 * Owns the in-game UI windows and drives their lifecycle. Windows() lists them, and each create,
 * destroy, init, free, close, update and late-update pass walks that list, skipping null entries.
 * Init gives the mecha energy and mecha windows the player's mecha, gives the rest the GameData,
 * and subscribes to inspect changes so the matching building window opens. Each update handles Esc
 * in priority order, records the open large panels and the view mode in static fields, handles
 * hotkeys, and shows or hides the planet, star and sail panels.
 */
using System;
using UnityEngine;

public class UIGame : ManualBehaviour
{
	/// <summary>
	/// Builds a new array on every call, so each pass sees the current field values. The order here
	/// is the order in which windows are created, updated and closed.
	/// </summary>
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
			this.replicator,
			this.inventory,
			this.keyTips,
			this.starDetail,
			this.planetDetail,
			this.globemap,
			this.zoomWatcher,
			this.spaceGuide,
			this.sailPanel,
			this.powerGeneratorWindow,
			this.powerNodeWindow,
			this.powerExchangerWindow,
			this.assemblerWindow,
			this.minerWindow,
			this.labWindow,
			this.fractionateWindow,
			this.ejectorWindow,
			this.siloWindow,
			this.tankWindow,
			this.splitterWindow,
			this.beltWindow,
			this.stationWindow,
			this.storageWindow,
			this.itemPicker,
			this.recipePicker,
			this.slotPicker,
			this.inserterBuildTip,
			this.powerGizmo,
			this.tutorialManager,
			this.researchResult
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
		// Static fields outlive a single game, so the mode is reset here before any window
		// initialises.
		UIGame.viewMode = EViewMode.Normal;
		ManualBehaviour[] array = this.Windows();
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] != null)
			{
				// this.data must be a GameData with a main player at this point.
				array[i]._Init((array[i] == this.mechaEnergy || array[i] == this.mechaWindow) ? ((GameData)this.data).mainPlayer.mecha : this.data);
			}
		}
		((GameData)this.data).mainPlayer.controller.actionInspect.onInpecteeChange += this.OnPlayerInspecteeChange;
		return true;
	}

	protected override void _OnRegEvent()
	{
		((GameData)this.data).history.onTechUnlocked += this.OnTechUnlocked;
	}

	protected override void _OnUnregEvent()
	{
		((GameData)this.data).history.onTechUnlocked -= this.OnTechUnlocked;
	}

	private void OnTechUnlocked(int techId, int level)
	{
		this.researchResult.SetTechId(techId);
	}

	protected override void _OnFree()
	{
		GameData gameData = this.data as GameData;
		// The checks let freeing run even when data is not GameData or there is no player.
		if (gameData != null && gameData.mainPlayer != null)
		{
			gameData.mainPlayer.controller.actionInspect.onInpecteeChange -= this.OnPlayerInspecteeChange;
		}
		ManualBehaviour[] array = this.Windows();
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] != null)
			{
				// Each window is closed before it is freed.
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
		// Only the panels that are always visible open here; the rest wait for hotkeys or
		// inspection.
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
		// These six have no null check, so they must be assigned.
		this.functionPanel._Open();
		this.mechaEnergy._Open();
		this.keyTips._Open();
		this.zoomWatcher._Open();
		this.spaceGuide._Open();
		this.powerGizmo._Open();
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
		// Esc is handled only while running, and while paused only if the Esc menu is open. With
		// the tech tree and inventory both open, the first Esc closes the tree, the second closes
		// the inventory and inspection, and the third pauses and opens the Esc menu.
		if (VFInput.escape && GameMain.isRunning && (!GameMain.isPaused || (this.escMenu != null && this.escMenu.active)))
		{
			VFInput.UseEscape();
			if (GameMain.isPaused)
			{
				GameMain.Resume(); // which closes the Esc menu
			}
			else if (this.techTree != null && this.techTree.active)
			{
				this.techTree._Close();
			}
			else if (this.dysonmap != null && this.dysonmap.active)
			{
				this.dysonmap.CloseQuery();
			}
			else if (this.mechaWindow.active || this.inventory.active || GameMain.mainPlayer.controller.actionInspect.inspectId > 0)
			{
				this.mechaWindow._Close();
				this.inventory._Close();
				GameMain.mainPlayer.controller.actionInspect.InspectNothing(); // the inspected building's window closes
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
		// Rebuilt from nothing each frame, so a flag drops as soon as its panel closes.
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
		// Hotkeys are ignored while typing or paused. Keys pressed in the same frame are all
		// handled, in this order.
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
			if (Input.GetKeyDown(KeyCode.F))
			{
				this.On_F_Switch();
			}
			if (Input.GetKeyDown(KeyCode.E))
			{
				this.On_E_Switch();
			}
			if (Input.GetKeyDown(KeyCode.Y))
			{
				this.On_Y_Switch();
			}
			if (Input.GetKeyDown(KeyCode.P))
			{
				this.On_P_Switch();
			}
			if (Input.GetKeyDown(KeyCode.H))
			{
				this.On_H_Switch();
			}
		}
		// These run before the window update pass, so visibility is decided before those windows
		// update.
		this.researchQueue.DetermineVisible();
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
		// Starmap takes precedence over globe, and globe over build mode. Readiness follows the
		// starmap when it is active and otherwise the globe's modeReady.
		UIGame.viewMode = this.starmap.active ? EViewMode.Starmap : (this.globemap.active ? EViewMode.Globe : ((GameMain.mainPlayer.controller.cmd.type == ECommand.Build) ? EViewMode.Build : EViewMode.Normal));
		UIGame.viewModeReady = this.starmap.active ? this.starmap.isFullOpened : this.globemap.modeReady;
		// In the starmap a viewed planet takes the detail panel, and the star panel shows only
		// when no planet is viewed, so at most one is open. In globe view the local planet is
		// shown.
		PlanetData planet = this.starmap.active ? this.starmap.viewPlanet : (this.globemap.active ? GameMain.localPlanet : null);
		StarData star = (this.starmap.active && planet == null) ? this.starmap.viewStar : null;
		this.planetDetail.planet = planet;
		this.starDetail.star = star;
		UIGame.ShowWindow(this.planetDetail, planet != null);
		UIGame.ShowWindow(this.starDetail, star != null);
		// These three are opened or closed every frame, so their _Open and _Close are called
		// repeatedly while a state holds.
		UIGame.ShowWindow(this.sailPanel, GameMain.mainPlayer.sailing);
		if (!VFInput.inputing && GameMain.isRunning && !GameMain.isPaused && Input.GetKeyDown(KeyCode.T))
		{
			this.On_T_Switch(); // after the windows: opening the tree resets the input that they read
		}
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

	// the window that fits the inspected building opens on it; the others close
	private void OnPlayerInspecteeChange(EObjectType objType, int objId)
	{
		PlanetFactory factory = GameMain.mainPlayer.factory;
		// A non-entity, a non-positive id or a missing factory gives a default EntityData whose
		// ids are all 0, so every window below closes.
		EntityData entity = (objType == EObjectType.Entity && objId > 0 && factory != null) ? factory.entityPool[objId] : default(EntityData);
		UIGame.Inspect(this.powerGeneratorWindow, entity.powerGenId, delegate(int id)
		{
			this.powerGeneratorWindow.generatorId = id;
		});
		// A node that is also a generator or exchanger opens only that window, not the node window
		// as well.
		UIGame.Inspect(this.powerNodeWindow, (entity.powerGenId == 0 && entity.powerExcId == 0) ? entity.powerNodeId : 0, delegate(int id)
		{
			this.powerNodeWindow.nodeId = id;
		});
		UIGame.Inspect(this.powerExchangerWindow, entity.powerExcId, delegate(int id)
		{
			this.powerExchangerWindow.exchangerId = id;
		});
		UIGame.Inspect(this.assemblerWindow, entity.assemblerId, delegate(int id)
		{
			this.assemblerWindow.assemblerId = id;
		});
		UIGame.Inspect(this.minerWindow, entity.minerId, delegate(int id)
		{
			this.minerWindow.minerId = id;
		});
		UIGame.Inspect(this.labWindow, entity.labId, delegate(int id)
		{
			this.labWindow.labId = id;
		});
		UIGame.Inspect(this.fractionateWindow, entity.fractionateId, delegate(int id)
		{
			this.fractionateWindow.fractionateId = id;
		});
		UIGame.Inspect(this.ejectorWindow, entity.ejectorId, delegate(int id)
		{
			this.ejectorWindow.ejectorId = id;
		});
		UIGame.Inspect(this.siloWindow, entity.siloId, delegate(int id)
		{
			this.siloWindow.siloId = id;
		});
		UIGame.Inspect(this.tankWindow, entity.tankId, delegate(int id)
		{
			this.tankWindow.tankId = id;
		});
		UIGame.Inspect(this.splitterWindow, entity.splitterId, delegate(int id)
		{
			this.splitterWindow.splitterId = id;
		});
		UIGame.Inspect(this.beltWindow, entity.beltId, delegate(int id)
		{
			this.beltWindow.beltId = id;
		});
		UIGame.Inspect(this.stationWindow, entity.stationId, delegate(int id)
		{
			this.stationWindow.stationId = id;
		});
		UIGame.Inspect(this.storageWindow, entity.storageId, delegate(int id)
		{
			this.storageWindow.storageId = id;
		});
	}

	private static void Inspect(ManualBehaviour window, int id, Action<int> setId)
	{
		if (id > 0)
		{
			// The id is set before _Open, so the window opens on the new building.
			setId(id);
			window._Open();
		}
		else
		{
			window._Close();
		}
	}

	public void OpenDysonMap()
	{
		// A map that is already open is left as it is.
		if (this.dysonmap != null && !this.dysonmap.active)
		{
			this.dysonmap._Open();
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
		// The globe opens only on a planet and never over the starmap.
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
		// The globe closes at once instead of fading before the starmap fades in.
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

	/// <summary>
	/// Toggles an optional window; a null window is ignored.
	/// </summary>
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
		UIGame.Switch(this.replicator);
	}

	public void On_E_Switch()
	{
		UIGame.Switch(this.inventory);
	}

	public bool isAnyFunctionWindowActive
	{
		get
		{
			// Only inventory, mecha, storage and production count; the other building windows do
			// not.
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
		this.replicateFocusItemId = itemId; // the replicator selects the item's recipe
		this.replicator._Open();
	}

	public void OpenGridSplit(int count, Vector3 mousePosition)
	{
		if (this.gridSplit == null)
		{
			return;
		}
		// Both values are set before _Open so the window has them when it opens.
		this.gridSplit.maxCount = count;
		this.gridSplit.beginPosition = mousePosition;
		this.gridSplit._Open();
	}

	public int CloseGridSplit()
	{
		// Returns 0 when no split is open; otherwise it returns the chosen value, read before the
		// window closes.
		if (this.gridSplit == null || !this.gridSplit.active)
		{
			return 0;
		}
		int value = this.gridSplit.value;
		this.gridSplit._Close();
		return value;
	}

	/// <summary>
	/// Set on each update; as statics, these keep their last values after the UI closes.
	/// </summary>
	public static EViewMode viewMode;

	public static bool viewModeReady;

	/// <summary>
	/// Bit set of the large panels open this frame, rebuilt on each update.
	/// </summary>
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

	/// <summary>
	/// Switched by ToggleVeinDistributionDetail; starts off.
	/// </summary>
	public bool dfVeinOn;

	public bool hideAllUI0;

	/// <summary>
	/// Switched by ToggleStarGuideDetail; starts on.
	/// </summary>
	public bool dfSpaceGuideOn = true;

	public UIReplicatorWindow replicator;

	public UIStarDetail starDetail;

	public UIPlanetDetail planetDetail;

	public UIGlobemap globemap;

	public UIZoomWatcher zoomWatcher;

	public UISpaceGuide spaceGuide;

	public UISailPanel sailPanel;

	public UIResearchResultWindow researchResult;

	public UIPowerGeneratorWindow powerGeneratorWindow;

	public UIPowerNodeWindow powerNodeWindow;

	public UIPowerExchangerWindow powerExchangerWindow;

	public UIAssemblerWindow assemblerWindow;

	public UIMinerWindow minerWindow;

	public UILabWindow labWindow;

	public UIFractionateWindow fractionateWindow;

	public UIEjectorWindow ejectorWindow;

	public UISiloWindow siloWindow;

	public UITankWindow tankWindow;

	public UISplitterWindow splitterWindow;

	public UIBeltWindow beltWindow;

	public UIStationWindow stationWindow;

	public UIItemPicker itemPicker;

	public UIRecipePicker recipePicker;

	public UISlotPicker slotPicker;

	public UIInserterBuildTip inserterBuildTip;

	public UIPowerGizmo powerGizmo;
}
