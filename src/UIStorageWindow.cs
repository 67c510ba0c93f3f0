/*
 * Shows one factory storage box of the local planet: its title, an item grid and a slider that
 * sets how many slots are banned. The window reads `GameMain` when it opens, and the storage id is
 * then assigned from outside; each change of id rebuilds the grid through `OnStorageIdChange`.
 * `_OnUpdate` checks every frame that the storage still exists, closes the window when it does
 * not, and otherwise resizes the window and syncs the slider. `eventLock` separates slider updates
 * made by code from slider moves made by the player.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIStorageWindow : ManualBehaviour
{
	public int storageId
	{
		get
		{
			return this._storageId;
		}
		set
		{
			// Assigning the same id again does nothing, so the grid is only rebuilt when the id
			// actually changes.
			if (this._storageId != value)
			{
				this._storageId = value;
				this.OnStorageIdChange();
			}
		}
	}

	protected override void _OnCreate()
	{
		this.storageUI._Create();
	}

	protected override void _OnDestroy()
	{
		this.storageUI._Destroy();
	}

	protected override bool _OnInit()
	{
		return true;
	}

	protected override void _OnFree()
	{
	}

	protected override void _OnRegEvent()
	{
		this.bansSlider.onValueChanged.AddListener(new UnityAction<float>(this.OnBansSliderValueChange));
	}

	protected override void _OnUnregEvent()
	{
		this.bansSlider.onValueChanged.RemoveAllListeners();
	}

	protected override void _OnOpen()
	{
		if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
		{
			this.factory = GameMain.localPlanet.factory;
			this.factoryStorage = this.factory.factoryStorage;
			this.player = GameMain.mainPlayer;
			// `OnStorageIdChange` returns early while the window is inactive, so an id set before
			// opening is applied here once `factory` is known.
			this.OnStorageIdChange();
			this.eventLock = true;
		}
		base.transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
		this.eventLock = true;
		if (this.storageId != 0)
		{
			PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
			// If the player is still inspecting the entity that owns this storage, the inspection
			// is cleared so the window is not reopened for it.
			if (actionInspect.inspectId > 0 && actionInspect.inspectType == 0 && this.factory.entityPool[actionInspect.inspectId].storageId == this.storageId)
			{
				actionInspect.InspectNothing();
			}
		}
		// Setting the id to 0 here also resets the setter's comparison, so the next storage opened
		// always triggers a rebuild.
		this.storageId = 0;
		this.factory = null;
		this.factoryStorage = null;
		this.player = null;
		this.storageUI._Free();
	}

	protected override void _OnUpdate()
	{
		if (this.storageId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		StorageComponent storageComponent = this.factoryStorage.storagePool[this.storageId];
		// A pool slot can hold a different storage or be empty, so the stored id must match;
		// otherwise the window closes.
		if (storageComponent == null || storageComponent.id != this.storageId)
		{
			this._Close();
			return;
		}
		// The height grows with the grid, 50 per row plus 130 for the frame; for example, 4 rows
		// give 330.
		this.windowTrans.sizeDelta = new Vector2(this.windowTrans.sizeDelta.x, (float)(this.storageUI.rowCount * 50 + 130));
		// Setting `maxValue` and `value` fires `onValueChanged`, and the lock keeps that from
		// being taken as a change by the player.
		this.eventLock = true;
		this.bansSlider.maxValue = (float)storageComponent.size;
		// The slider shows usable slots. A size of 30 with 5 bans shows 25.
		this.bansSlider.value = (float)(storageComponent.size - storageComponent.bans);
		this.bansValueText.text = this.bansSlider.value.ToString();
		this.eventLock = false;
	}

	private void OnStorageIdChange()
	{
		if (!this.active)
		{
			return;
		}
		if (this.storageId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		StorageComponent storageComponent = this.factoryStorage.storagePool[this.storageId];
		if (storageComponent == null || storageComponent.id != this.storageId)
		{
			this._Close();
			return;
		}
		this.eventLock = true;
		// The title comes from the item prototype of the entity that holds this storage.
		ItemProto itemProto = LDB.items.Select(this.factory.entityPool[storageComponent.entityId].protoId);
		this.titleText.text = itemProto.name;
		// The grid is freed before it is re-initialised so that it binds only to the new storage,
		// and it is then opened and refreshed.
		this.storageUI._Free();
		this.storageUI._Init(storageComponent);
		this.storageUI._Open();
		this.storageUI.OnStorageDataChanged();
		this.bansSlider.maxValue = (float)storageComponent.size;
		this.bansSlider.value = (float)(storageComponent.size - storageComponent.bans);
		this.bansValueText.text = this.bansSlider.value.ToString();
		this.eventLock = false;
	}

	public void OnSortClick()
	{
		if (this.storageId == 0 || this.factory == null)
		{
			return;
		}
		StorageComponent storageComponent = this.factoryStorage.storagePool[this.storageId];
		if (storageComponent == null || storageComponent.id != this.storageId)
		{
			return;
		}
		// Filtered storages are left unsorted.
		if (storageComponent.type != EStorageType.Filtered)
		{
			storageComponent.Sort(true);
		}
	}

	public void OnBansSliderValueChange(float value)
	{
		if (this.eventLock)
		{
			return;
		}
		if (this.storageId == 0 || this.factory == null)
		{
			return;
		}
		StorageComponent storageComponent = this.factoryStorage.storagePool[this.storageId];
		if (storageComponent == null || storageComponent.id != this.storageId)
		{
			return;
		}
		// Bans are only written for the plain `Storage` type.
		if (storageComponent.type == EStorageType.Storage && storageComponent.id > 0)
		{
			int bans = storageComponent.bans;
			// The inverse of the display mapping: with a size of 30, moving the slider to 20 asks
			// for round(30 − 20) = 10 bans.
			int wantedBans = Mathf.RoundToInt(this.bansSlider.maxValue - this.bansSlider.value);
			if (bans != wantedBans)
			{
				// `SetBans` is only called when the value differs, so a slider event that repeats
				// the current value changes nothing.
				storageComponent.SetBans(wantedBans);
			}
		}
	}

	[SerializeField]
	private RectTransform windowTrans;

	[SerializeField]
	private Text titleText;

	[SerializeField]
	private UIStorageGrid storageUI;

	[SerializeField]
	private Slider bansSlider;

	[SerializeField]
	private Text bansValueText;

	public PlanetFactory factory;

	public FactoryStorage factoryStorage;

	public Player player;

	private int _storageId;

	private bool eventLock;
}
