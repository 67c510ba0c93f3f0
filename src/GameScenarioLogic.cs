/*
 * Bridges game events to the scenario runtime and the tutorial logic. Init creates the scenario
 * from the "Scenario/" path, gives it the game data, starts its missions and then builds the
 * tutorial. GameTick and the Notify methods use the tutorial and scenario without null checks, so
 * they must run only after Init. Each Notify method raises its matching event, and a few also
 * update the tutorial or the capsule-recycle state. Free tears everything down and drops every
 * event subscriber.
 */
using System;

public class GameScenarioLogic
{
	public GameScenarioLogic(GameData _gameData)
	{
		this.gameData = _gameData;
	}

	public GameData gameData { get; private set; }

	public ScenarioRTL.Scenario scenario { get; private set; }

	/// <summary>
	/// gameData is set on the scenario before any mission runs, so missions started here already
	/// see it; the tutorial is created last.
	/// </summary>
	public void Init()
	{
		this.scenario = ScenarioRTL.Scenario.Create("Scenario/");
		this.scenario.gameData = this.gameData;
		this.RunScenarioMissions();
		this.tutorialLogic = new GameTutorialLogic();
		this.tutorialLogic.Init(this.gameData);
	}

	/// <summary>
	/// Each part is released only while it is still present, so a second call just clears the
	/// already-empty events. Setting the events to null detaches every subscriber, so none are
	/// referenced or invoked after teardown.
	/// </summary>
	public void Free()
	{
		if (this.scenario != null)
		{
			this.CloseScenarioMissions();
			this.scenario.Close();
			this.scenario = null;
			// DebugTarget is static, so it outlives this instance unless it is reset here.
			ScenarioRTL.Scenario.DebugTarget = null;
		}
		if (this.tutorialLogic != null)
		{
			this.tutorialLogic.Free();
			this.tutorialLogic = null;
		}
		this.onTick = null;
		this.onSecond = null;
		this.onFiveSecond = null;
		this.onBuild = null;
		this.onGameStart = null;
		this.onVegetableMined = null;
		this.onRandomTip = null;
		this.onWarningTip = null;
		this.onTechResult = null;
		this.onUnlockTech = null;
		this.onUnlockRecipe = null;
		this.onPlanDysonNode = null;
		this.onPlanDysonFrame = null;
		this.onPlanDysonShell = null;
		this.onDeleteDysonNode = null;
		this.onDeleteDysonFrame = null;
		this.onDeleteDysonShell = null;
		this.onSailModeEnter = null;
		this.onWarpModeEnter = null;
	}

	private void RunScenarioMissions()
	{
		this.scenario.RunMission(0, 0);
		this.scenario.RunMission(0, 1);
		this.scenario.RunMission(0, 2);
		this.scenario.RunMission(0, 3);
		this.scenario.RunMission(0, 4);
	}

	/// <summary>
	/// Closes missions 1 to 4 first and mission 0 last, the reverse of its start position in
	/// RunScenarioMissions.
	/// </summary>
	private void CloseScenarioMissions()
	{
		this.scenario.CloseMission(0, 1);
		this.scenario.CloseMission(0, 2);
		this.scenario.CloseMission(0, 3);
		this.scenario.CloseMission(0, 4);
		this.scenario.CloseMission(0, 0);
	}

	/// <summary>
	/// time is a tick count, and the per-second events assume 60 ticks per second. For example,
	/// time 300 raises onTick(300), onSecond(5) and onFiveSecond(5), while time 0 raises none. The
	/// capsule progress is refreshed before any event, so handlers read the current value.
	/// </summary>
	public void GameTick(long time)
	{
		this.CollectSpaceCapsuleRecycleProgress();
		if (time > 0L)
		{
			// Copying the delegate to a local before the null check means a handler removed in
			// between cannot cause a null call; every Notify method uses the same pattern.
			Action<long> action = this.onTick;
			if (action != null)
			{
				action(time);
			}
		}
		if (time % 60L == 0L && time > 0L)
		{
			Action<int> action2 = this.onSecond;
			if (action2 != null)
			{
				action2((int)(time / 60L));
			}
		}
		if (time % 300L == 0L && time > 0L)
		{
			Action<int> action3 = this.onFiveSecond;
			if (action3 != null)
			{
				// Passes elapsed seconds (time / 60), not a count of five-second periods.
				action3((int)(time / 60L));
			}
		}
		// The tutorial and the scenario tick only after all events for this tick have been raised.
		this.tutorialLogic.GameTick(time);
		this.scenario.GameTick();
	}

	/// <summary>
	/// Subscribers receive the planet and prototype ids, while the tutorial receives the prototype
	/// and entity ids instead.
	/// </summary>
	public void NotifyOnBuild(int planetId, int protoId, int entityId)
	{
		Action<int, int> action = this.onBuild;
		if (action != null)
		{
			action(planetId, protoId);
		}
		this.tutorialLogic.NotifyOnBuild(protoId, entityId);
	}

	public void NotifyOnGameStart()
	{
		Action action = this.onGameStart;
		if (action != null)
		{
			action();
		}
	}

	public void NotifyOnVegetableMined(int protoId)
	{
		// Mining the capsule registers feature key 1000103, after which
		// CollectSpaceCapsuleRecycleProgress reports 1 on every tick.
		if (protoId == SPACE_CAPSULE_VEGE_ID)
		{
			this.gameData.history.RegFeatureKey(1000103);
			this.spaceCapsuleRecycleProgress = 1f;
		}
		Action<int> action = this.onVegetableMined;
		if (action != null)
		{
			action(protoId);
		}
	}

	public void NotifyOnRandomTip(int tipId)
	{
		Action<int> action = this.onRandomTip;
		if (action != null)
		{
			action(tipId);
		}
	}

	public void NotifyOnWarningTip(int tipId)
	{
		Action<int> action = this.onWarningTip;
		if (action != null)
		{
			action(tipId);
		}
	}

	public void NotifyTechResult(int techId)
	{
		Action<int> action = this.onTechResult;
		if (action != null)
		{
			action(techId);
		}
	}

	public void NotifyOnUnlockTech(int techId)
	{
		Action<int> action = this.onUnlockTech;
		if (action != null)
		{
			action(techId);
		}
	}

	public void NotifyOnUnlockRecipe(int recipeId)
	{
		Action<int> action = this.onUnlockRecipe;
		if (action != null)
		{
			action(recipeId);
		}
	}

	public void NotifyOnPlanDysonNode()
	{
		Action action = this.onPlanDysonNode;
		if (action != null)
		{
			action();
		}
	}

	public void NotifyOnPlanDysonFrame()
	{
		Action action = this.onPlanDysonFrame;
		if (action != null)
		{
			action();
		}
	}

	public void NotifyOnPlanDysonShell()
	{
		Action action = this.onPlanDysonShell;
		if (action != null)
		{
			action();
		}
	}

	public void NotifyOnDeleteDysonNode()
	{
		Action action = this.onDeleteDysonNode;
		if (action != null)
		{
			action();
		}
	}

	public void NotifyOnDeleteDysonFrame()
	{
		Action action = this.onDeleteDysonFrame;
		if (action != null)
		{
			action();
		}
	}

	public void NotifyOnDeleteDysonShell()
	{
		Action action = this.onDeleteDysonShell;
		if (action != null)
		{
			action();
		}
	}

	public void NotifyOnSailModeEnter()
	{
		Action action = this.onSailModeEnter;
		if (action != null)
		{
			action();
		}
	}

	public void NotifyOnWarpModeEnter()
	{
		Action action = this.onWarpModeEnter;
		if (action != null)
		{
			action();
		}
	}

	public event Action<long> onTick;

	public event Action<int> onSecond;

	public event Action<int> onFiveSecond;

	public event Action<int, int> onBuild;

	public event Action onGameStart;

	public event Action<int> onVegetableMined;

	public event Action<int> onRandomTip;

	public event Action<int> onWarningTip;

	public event Action<int> onTechResult;

	public event Action<int> onUnlockTech;

	public event Action<int> onUnlockRecipe;

	public event Action onPlanDysonNode;

	public event Action onPlanDysonFrame;

	public event Action onPlanDysonShell;

	public event Action onDeleteDysonNode;

	public event Action onDeleteDysonFrame;

	public event Action onDeleteDysonShell;

	public event Action onSailModeEnter;

	public event Action onWarpModeEnter;

	/// <summary>
	/// Progress is 1 once the feature key is registered, the mining percent while the main player
	/// mines the capsule vegetable, and 0 otherwise, so stopping midway drops it back to 0.
	/// </summary>
	private void CollectSpaceCapsuleRecycleProgress()
	{
		if (this.gameData.history.HasFeatureKey(1000103))
		{
			this.spaceCapsuleRecycleProgress = 1f;
			return;
		}
		PlayerAction_Mine actionMine = this.gameData.mainPlayer.controller.actionMine;
		if (actionMine.miningProtoId == SPACE_CAPSULE_VEGE_ID && actionMine.miningType == EObjectType.Vegetable)
		{
			this.spaceCapsuleRecycleProgress = actionMine.percent;
			return;
		}
		this.spaceCapsuleRecycleProgress = 0f;
	}

	public GameTutorialLogic tutorialLogic;

	public const int SPACE_CAPSULE_VEGE_ID = 9999;

	public float spaceCapsuleRecycleProgress;
}
