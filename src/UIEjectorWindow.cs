/*
 * Drives an inspection window for one ejector in the local planet's factory. _OnOpen binds the
 * window to that planet's factory, power system, player and Dyson swarm. _OnUpdate then re-reads
 * the ejector's pool entry every frame to redraw power, charge progress, status, aiming angles,
 * sail count and orbit selection. Any frame where the id is 0, no factory is bound, or the pool
 * entry's id no longer matches closes the window. A one-slot filtered storage mirrors the
 * ejector's bulletId and bulletCount so the player can load it through a storage grid, and edits
 * flow back to the ejector through the storage change event. _OnClose detaches the orbit picker
 * handlers, frees the mirror and drops every reference.
 */
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIEjectorWindow : ManualBehaviour
{
	/// <summary>
	/// Unlike a plain field, setting this always reruns OnEjectorIdChange, even when the value is
	/// unchanged, so assigning the same id refreshes the title, serving box and orbit picker.
	/// </summary>
	public int ejectorId
	{
		get
		{
			return this._ejectorId;
		}
		set
		{
			this._ejectorId = value;
			this.OnEjectorIdChange();
		}
	}

	/// <summary>
	/// The storage grid widget follows this window's lifecycle: it is created here, destroyed in
	/// _OnDestroy, and closed and freed in _OnFree.
	/// </summary>
	protected override void _OnCreate()
	{
		this.servingBox._Create();
	}

	protected override void _OnDestroy()
	{
		this.servingBox._Destroy();
	}

	protected override bool _OnInit()
	{
		// The template's fixed positions are overwritten in place each frame by _OnUpdate, which
		// writes the power value at index 8 and the percentage at index 12, so one builder is
		// reused instead of new strings being built.
		this.powerServedSB = new StringBuilder("         W     %", 20);
		return true;
	}

	protected override void _OnFree()
	{
		this.servingBox._Close();
		this.servingBox._Free();
	}

	protected override void _OnRegEvent()
	{
	}

	protected override void _OnUnregEvent()
	{
	}

	protected override void _OnOpen()
	{
		// Without a local factory nothing is bound and OnEjectorIdChange is not called, so the
		// next _OnUpdate sees a null factory and closes the window.
		if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
		{
			this.factory = GameMain.localPlanet.factory;
			this.factorySystem = this.factory.factorySystem;
			this.powerSystem = this.factory.powerSystem;
			this.player = GameMain.mainPlayer;
			// The swarm can be null when the factory has no Dyson sphere; every later use checks
			// for that.
			this.dysonSwarm = ((this.factory.dysonSphere == null) ? null : this.factory.dysonSphere.swarm);
			// Empties the player's hand whenever the window opens.
			this.player.SetHandItems(0, 0, 0);
			// Runs only after the factory fields are set, because OnEjectorIdChange closes the
			// window when factory is null.
			this.OnEjectorIdChange();
			this.orbitPicker.RegInnerEvents();
			this.orbitPicker.onOrbitButtonClick += this.OnSetOrbit;
			this.orbitPicker.onOrbitEditClick += this.OnEditOrbitClick;
		}
		base.transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
		// If the player is still inspecting the entity that owns this ejector, the inspection is
		// cleared so it does not outlive the window.
		if (this.ejectorId != 0)
		{
			PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
			if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity && this.factory.entityPool[actionInspect.inspectId].ejectorId == this.ejectorId)
			{
				actionInspect.InspectNothing();
			}
		}
		this.orbitPicker.UnregInnerEvents();
		this.orbitPicker.onOrbitButtonClick -= this.OnSetOrbit;
		this.orbitPicker.onOrbitEditClick -= this.OnEditOrbitClick;
		this.FreeServingBox();
		// Writes the backing field rather than the property, so the setter's call to
		// OnEjectorIdChange, which can call _Close, is not triggered from inside closing.
		this._ejectorId = 0;
		this.factory = null;
		this.factorySystem = null;
		this.powerSystem = null;
		this.player = null;
		this.dysonSwarm = null;
	}

	/// <summary>
	/// Validates the id against the pool, sets the title from the owning entity's item prototype,
	/// rebuilds the serving box and syncs the orbit picker. It does nothing while the window is
	/// inactive, which is why _OnOpen calls it again once binding is done.
	/// </summary>
	private void OnEjectorIdChange()
	{
		if (!this.active)
		{
			return;
		}
		if (this.ejectorId == 0 || this.factory == null)
		{
			base._Close();
			return;
		}
		EjectorComponent ejectorComponent = this.factorySystem.ejectorPool[this.ejectorId];
		// A pool slot whose stored id differs from the requested id no longer holds this ejector,
		// so the window closes rather than showing another entry.
		if (ejectorComponent.id != this.ejectorId)
		{
			base._Close();
			return;
		}
		ItemProto itemProto = LDB.items.Select((int)this.factory.entityPool[ejectorComponent.entityId].protoId);
		this.titleText.text = itemProto.name;
		this.OnServingBoxChange();
		this.orbitPicker.orbitId = ejectorComponent.orbitId;
		this.orbitPicker.UpdateEnables((this.dysonSwarm == null) ? null : this.dysonSwarm.orbits, (this.dysonSwarm == null) ? 0 : this.dysonSwarm.orbitCursor);
	}

	/// <summary>
	/// Unsubscribes before freeing so a freed storage can no longer call back into this window;
	/// then releases the grid widget's binding.
	/// </summary>
	private void FreeServingBox()
	{
		if (this.servingStorage != null)
		{
			this.servingStorage.onStorageChange -= this.OnManualServingContentChange;
			this.servingStorage.Free();
			this.servingStorage = null;
		}
		this.servingBox._Free();
	}

	/// <summary>
	/// Storage change callback from the mirror: copies the single grid's count back into the
	/// ejector, so loading or removing items in the grid changes the ejector's bulletCount.
	/// </summary>
	public void OnManualServingContentChange()
	{
		if (this.ejectorId == 0 || this.factory == null)
		{
			return;
		}
		EjectorComponent ejectorComponent = this.factorySystem.ejectorPool[this.ejectorId];
		if (ejectorComponent.id != this.ejectorId)
		{
			return;
		}
		if (this.servingStorage == null)
		{
			return;
		}
		// Assigns on the pool entry itself, not on the local copy read above.
		this.factorySystem.ejectorPool[this.ejectorId].bulletCount = this.servingStorage.grids[0].count;
	}

	/// <summary>
	/// Rebuilds the mirror storage from scratch. It frees any previous one first, so switching
	/// ejectors never leaves an old storage subscribed.
	/// </summary>
	private void OnServingBoxChange()
	{
		this.FreeServingBox();
		if (this.ejectorId == 0 || this.factory == null)
		{
			return;
		}
		EjectorComponent ejectorComponent = this.factorySystem.ejectorPool[this.ejectorId];
		if (ejectorComponent.id != this.ejectorId)
		{
			return;
		}
		// One grid, filtered to the ejector's bulletId with a stack size of 20, seeded with the
		// current bulletCount before the widget is bound and opened.
		this.servingStorage = new StorageComponent(1);
		this.servingStorage.onStorageChange += this.OnManualServingContentChange;
		this.servingStorage.type = EStorageType.Filtered;
		this.servingStorage.SetFilter(0, ejectorComponent.bulletId, 20);
		this.servingStorage.grids[0].count = ejectorComponent.bulletCount;
		this.servingBox.colCount = 1;
		this.servingBox._Init(this.servingStorage);
		this.servingBox._Open();
		this.servingBox.OnStorageContentChanged();
	}

	/// <summary>
	/// Per-frame redraw. It closes on the same invalid-id conditions as OnEjectorIdChange, then
	/// updates in order: power text, the serving mirror, charge bar and rate, the status block, the
	/// angle readouts, sail count and the orbit picker.
	/// </summary>
	protected override void _OnUpdate()
	{
		if (this.ejectorId == 0 || this.factory == null)
		{
			base._Close();
			return;
		}
		EjectorComponent ejectorComponent = this.factorySystem.ejectorPool[this.ejectorId];
		if (ejectorComponent.id != this.ejectorId)
		{
			base._Close();
			return;
		}
		PowerConsumerComponent powerConsumerComponent = this.powerSystem.consumerPool[ejectorComponent.pcId];
		int networkId = powerConsumerComponent.networkId;
		PowerNetwork powerNetwork = this.powerSystem.netPool[networkId];
		// The served ratio is 0 when the consumer has no network (networkId 0) or the network slot
		// is empty; otherwise it is the network's consumerRatio.
		float num = (powerNetwork != null && networkId > 0) ? ((float)powerNetwork.consumerRatio) : 0f;
		double num2 = powerConsumerComponent.requiredEnergy * 60.0;
		// Example: requiredEnergy 1000 gives 60000, and at a ratio of 0.5 the value written is
		// 30000.
		long num3 = (long)(num2 * (double)num);
		StringBuilderUtility.WriteKMG(this.powerServedSB, 8, num3, false);
		// The percentage is truncated, not rounded: a ratio of 0.756 writes 75.
		StringBuilderUtility.WriteUInt(this.powerServedSB, 12, 3, (uint)(num * 100f), 1, ' ');
		// Only an exact ratio of 1 counts as full power; anything above 0.1 shows the low-power
		// colours, and 0.1 or less replaces the number with the unpowered text and hides the icon.
		if (num == 1f)
		{
			this.powerText.text = this.powerServedSB.ToString();
			this.powerIcon.color = this.powerNormalIconColor;
			this.powerText.color = this.powerNormalColor;
		}
		else if (num > 0.1f)
		{
			this.powerText.text = this.powerServedSB.ToString();
			this.powerIcon.color = this.powerLowIconColor;
			this.powerText.color = this.powerLowColor;
		}
		else
		{
			this.powerText.text = "未供电".Translate();
			this.powerIcon.color = Color.clear;
			this.powerText.color = this.powerOffColor;
		}
		// The ejector is the source of truth: every frame the mirror's filter, item, stack size
		// and count are overwritten from the pool entry, then the grid is told to redraw.
		if (this.servingStorage != null)
		{
			this.servingStorage.grids[0].filter = ejectorComponent.bulletId;
			this.servingStorage.grids[0].itemId = ejectorComponent.bulletId;
			this.servingStorage.grids[0].stackSize = 20;
			this.servingStorage.grids[0].count = ejectorComponent.bulletCount;
			this.servingBox.OnStorageContentChanged();
		}
		int direction = ejectorComponent.direction;
		// Example: chargeSpend plus coldSpend of 3,600,000 gives 60 / 3,600,000 × 600000 = 10.0,
		// shown in valueText5.
		float num4 = 60f / (float)(ejectorComponent.chargeSpend + ejectorComponent.coldSpend) * 600000f;
		if (direction > 0)
		{
			this.chargeFg.color = this.chargeColor;
		}
		else if (direction < 0)
		{
			this.chargeFg.color = this.coldColor;
		}
		else
		{
			this.chargeFg.color = this.idleColor;
		}
		this.valueText5.text = num4.ToString("0.0") + "每分钟".Translate();
		// While charging (direction > 0) the bar is time over chargeSpend; otherwise, including
		// idle, it is time over coldSpend, clamped to 0–1. Example: time 30000 with chargeSpend
		// 60000 fills half the bar.
		float amount = (direction > 0) ? Mathf.Clamp01((float)((double)ejectorComponent.time / (double)ejectorComponent.chargeSpend)) : Mathf.Clamp01((float)((double)ejectorComponent.time / (double)ejectorComponent.coldSpend));
		this.chargeFg.fillAmount = amount;
		// Status checks run in priority order: no orbit, no bullets, power below 0.1, targetState
		// None, Blocked, AngleLimit, then charging or cooling, else idle. An earlier condition
		// hides every later one.
		if (ejectorComponent.orbitId == 0)
		{
			this.stateText.text = "轨道未设置".Translate();
			this.stateText.color = this.idleColor;
			this.valueText1.text = "-";
			this.valueText2.text = "-";
			this.valueText2.color = this.idleColor;
			this.valueText3.color = this.idleColor;
		}
		else if (ejectorComponent.bulletCount == 0)
		{
			this.stateText.text = "缺少弹射物".Translate();
			this.stateText.color = this.workStoppedColor;
			this.valueText1.text = "-";
			this.valueText2.text = "-";
			this.valueText2.color = this.idleColor;
			// valueText3 turns to the stopped colour here only when the target state is
			// AngleLimit, even though bullets are missing.
			this.valueText3.color = ((ejectorComponent.targetState == EjectorComponent.ETargetState.AngleLimit) ? this.workStoppedColor : this.idleColor);
		}
		else if (num < 0.1f)
		{
			this.stateText.text = "电力不足".Translate();
			this.stateText.color = this.powerOffColor;
			this.valueText1.text = "-";
			this.valueText2.text = "-";
			this.valueText2.color = this.idleColor;
			this.valueText3.color = this.idleColor;
			// Also dims the charge bar, overriding the direction colour chosen above.
			this.chargeFg.color = this.powerOffColor * 0.5f;
		}
		else if (ejectorComponent.targetState == EjectorComponent.ETargetState.None)
		{
			this.stateText.text = "待机".Translate();
			this.stateText.color = this.workStoppedColor;
			this.valueText1.text = "-";
			this.valueText2.text = "-";
			this.valueText2.color = this.idleColor;
			this.valueText3.color = this.idleColor;
		}
		else if (ejectorComponent.targetState == EjectorComponent.ETargetState.Blocked)
		{
			this.stateText.text = "路径被遮挡".Translate();
			this.stateText.color = this.workStoppedColor;
			// targetDist is divided by 40000 and formatted with two decimals and an AU suffix.
			this.valueText1.text = (ejectorComponent.targetDist / 40000.0).ToString("0.00 AU");
			this.valueText2.text = "路径被遮挡".Translate();
			this.valueText2.color = this.workStoppedColor;
			this.valueText3.color = this.idleColor;
		}
		else if (ejectorComponent.targetState == EjectorComponent.ETargetState.AngleLimit)
		{
			this.stateText.text = "俯仰限制".Translate();
			this.stateText.color = this.workStoppedColor;
			this.valueText1.text = (ejectorComponent.targetDist / 40000.0).ToString("0.00 AU");
			this.valueText2.text = "俯仰限制".Translate();
			this.valueText2.color = this.workStoppedColor;
			this.valueText3.color = this.workStoppedColor;
		}
		else if (ejectorComponent.direction != 0)
		{
			if (num == 1f)
			{
				// Below full power the status shows low power instead of charging or cooling, even
				// though the ejector is moving.
				this.stateText.text = ((ejectorComponent.direction > 0) ? "充能中".Translate() : "冷却中".Translate());
				this.stateText.color = this.workNormalColor;
			}
			else
			{
				this.stateText.text = "电力不足".Translate();
				this.stateText.color = this.powerLowColor;
			}
			this.valueText1.text = (ejectorComponent.targetDist / 40000.0).ToString("0.00 AU");
			this.valueText2.text = "可弹射".Translate();
			this.valueText2.color = this.idleColor;
			this.valueText3.color = this.idleColor;
		}
		else
		{
			this.stateText.text = "待机".Translate();
			this.stateText.color = this.idleColor;
			this.valueText1.text = "-";
			this.valueText2.text = "-";
			this.valueText2.color = this.idleColor;
			this.valueText3.color = this.idleColor;
		}
		int num5;
		int num6;
		int num7;
		int num8;
		double num9;
		bool flag;
		bool flag2;
		// The first degree/minute pair goes to valueText3, with a leading minus when the last out
		// flag is set. The second pair goes to valueText4 unsigned.
		Maths.GetLatitudeLongitudeSpace(ejectorComponent.localDir * 10f, out num5, out num6, out num7, out num8, out num9, out flag, out flag2);
		if (flag2)
		{
			this.valueText3.text = string.Format("-{0}° {1:00}′", num5, num6);
		}
		else
		{
			this.valueText3.text = string.Format("{0}° {1:00}′", num5, num6);
		}
		this.valueText4.text = string.Format("{0}° {1:00}′", num7, num8);
		if (this.dysonSwarm != null)
		{
			// The sail count shown is sailCursor minus sailRecycleCursor; it shows 0 when there is
			// no swarm.
			int num10 = this.dysonSwarm.sailCursor - this.dysonSwarm.sailRecycleCursor;
			this.valueText6.text = num10.ToString();
		}
		else
		{
			this.valueText6.text = "0";
		}
		// The orbit picker is refreshed every frame, so orbits added or disabled elsewhere show up
		// while the window stays open.
		this.orbitPicker.orbitId = ejectorComponent.orbitId;
		this.orbitPicker.UpdateEnables((this.dysonSwarm == null) ? null : this.dysonSwarm.orbits, (this.dysonSwarm == null) ? 0 : this.dysonSwarm.orbitCursor);
	}

	private void OnEditOrbitClick()
	{
		UIRoot.instance.uiGame.OpenDysonMap();
	}

	/// <summary>
	/// Handles an orbit picker click. Without a swarm nothing changes, not even clearing.
	/// </summary>
	private void OnSetOrbit(int orbitId)
	{
		if (this.ejectorId == 0 || this.factory == null)
		{
			return;
		}
		EjectorComponent ejectorComponent = this.factorySystem.ejectorPool[this.ejectorId];
		if (ejectorComponent.id != this.ejectorId)
		{
			return;
		}
		if (this.dysonSwarm == null)
		{
			return;
		}
		// Zero or a negative id clears the ejector's orbit.
		if (orbitId <= 0)
		{
			this.factorySystem.ejectorPool[this.ejectorId].SetOrbit(0);
			return;
		}
		// A positive id is applied only if it is below orbitCursor, the slot's stored id matches,
		// and that orbit is enabled; otherwise the click is ignored.
		if (orbitId < this.dysonSwarm.orbitCursor && orbitId == this.dysonSwarm.orbits[orbitId].id && this.dysonSwarm.orbits[orbitId].enabled)
		{
			this.factorySystem.ejectorPool[this.ejectorId].SetOrbit(orbitId);
		}
	}

	[SerializeField]
	private RectTransform windowTrans;

	[SerializeField]
	private Text titleText;

	[SerializeField]
	private Image powerIcon;

	[SerializeField]
	private Text powerText;

	[SerializeField]
	private Text stateText;

	[SerializeField]
	private Text valueText1;

	[SerializeField]
	private Text valueText2;

	[SerializeField]
	private Text valueText3;

	[SerializeField]
	private Text valueText4;

	[SerializeField]
	private Text valueText5;

	[SerializeField]
	private Text valueText6;

	[SerializeField]
	private RectTransform servingGroup;

	[SerializeField]
	private UIStorageGrid servingBox;

	[SerializeField]
	private Image chargeFg;

	[SerializeField]
	private UIOrbitPicker orbitPicker;

	[Header("Colors & Settings")]
	[SerializeField]
	private Color powerNormalColor;

	[SerializeField]
	private Color powerLowColor;

	[SerializeField]
	private Color powerNormalIconColor;

	[SerializeField]
	private Color powerLowIconColor;

	[SerializeField]
	private Color powerOffColor;

	[SerializeField]
	private Color idleColor;

	[SerializeField]
	private Color workNormalColor;

	[SerializeField]
	private Color workStoppedColor;

	[SerializeField]
	private Color chargeColor;

	[SerializeField]
	private Color coldColor;

	/// <summary>
	/// Backing field for ejectorId; 0 means no ejector is bound.
	/// </summary>
	private int _ejectorId;

	public PlanetFactory factory;

	public FactorySystem factorySystem;

	public PowerSystem powerSystem;

	public Player player;

	public DysonSwarm dysonSwarm;

	/// <summary>
	/// One-slot storage that mirrors the ejector's bullets. It is non-null only while a valid
	/// ejector is shown, and is owned and freed by this window.
	/// </summary>
	private StorageComponent servingStorage;

	/// <summary>
	/// Fixed-layout power readout reused every frame; created in _OnInit.
	/// </summary>
	private StringBuilder powerServedSB;
}
