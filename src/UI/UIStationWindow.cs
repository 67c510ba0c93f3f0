/*
 * Drives the window that inspects one station from the local planet's transport station pool.
 * _OnOpen binds the factory, transport, power system and player, then OnStationIdChange lays out
 * the window for the current station: title, name, up to six storage rows, which count buttons are
 * visible, and the charge slider. _OnUpdate re-resolves the station each frame, refreshes the
 * power, energy bar and counts, and forwards the update to the storage rows. Clicks on the count
 * buttons and the player's transfer event move drones, ships and warpers between the player's hand
 * or package and the station. _OnClose unregisters listeners and nulls the bound references.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Text;

public class UIStationWindow : ManualBehaviour
{
    /// <summary>
    /// Its height is recomputed in OnStationIdChange from the number of visible storage rows.
    /// </summary>
    [SerializeField]
    private RectTransform windowTrans;
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private InputField nameInput;

    [SerializeField]
    private RectTransform powerGroupRect;
    [SerializeField]
    private Image powerIcon;
    [SerializeField]
    private Text powerText;
    [SerializeField]
    private Text stateText;
    [SerializeField]
    private Text energyText;
    [SerializeField]
    private Image energyBar;

    [SerializeField]
    private UIButton droneIconButton;
    [SerializeField]
    private Image droneIconImage;
    [SerializeField]
    private Text droneCountText;

    [SerializeField]
    private UIButton shipIconButton;
    [SerializeField]
    private Image shipIconImage;
    [SerializeField]
    private Text shipCountText;

    [SerializeField]
    private UIButton warperIconButton;
    [SerializeField]
    private Image warperIconImage;
    [SerializeField]
    private Text warperCountText;

    [SerializeField]
    private GameObject panelDown;
    [SerializeField]
    private UIStationStorage storageUIPrefab;
    /// <summary>
    /// Holds six rows cloned from storageUIPrefab in _OnCreate; rows beyond the station's slot
    /// count are closed, not destroyed.
    /// </summary>
    private UIStationStorage[] storageUIs;

    // 拓展配置界面
    [Header("Configuration UIs")]
    [SerializeField]
    private RectTransform configGroup;
    /// <summary>
    /// The slider works in units of 50000 energy per tick; OnMaxChargePowerSliderValueChange turns
    /// its value back into the consumer's workEnergyPerTick.
    /// </summary>
    [SerializeField]
    private Slider maxChargePowerSlider;
    [SerializeField]
    private Text maxChargePowerValue;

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
    private Color powerOffIconColor;
    [SerializeField]
    private Color energyBarColor0;
    [SerializeField]
    private Color energyBarColor1;
    [SerializeField]
    private Color energyTextColor0;
    [SerializeField]
    private Color energyTextColor1;
    [SerializeField]
    private Color energyTextColor2;
    [SerializeField]
    private Color idleColor;
    [SerializeField]
    private Color chargeColor;
    [SerializeField]
    private Color orderInColor;
    [SerializeField]
    private Color orderOutColor;

    /// <summary>
    /// Zero means no station; _OnClose writes this field directly.
    /// </summary>
    private int _stationId;

    /// <summary>
    /// Assigning runs OnStationIdChange at once, which rebuilds the layout or closes the window
    /// when the id does not resolve to a live station.
    /// </summary>
    public int stationId
    {
        get
        {
            return _stationId;
        }
        set
        {
            _stationId = value;
            OnStationIdChange();
        }
    }

    public PlanetFactory factory;
    public PlanetTransport transport;
    public PowerSystem powerSystem;
    public Player player;

    /// <summary>
    /// These are reused buffers that WriteKMG rewrites in place; powerServedSB is shared by the
    /// charge slider label and the per-frame power text.
    /// </summary>
    private StringBuilder powerServedSB;
    private StringBuilder powerAccumulatedSB;
    /// <summary>
    /// Set while OnStationIdChange writes the slider bounds and value, so the slider's change
    /// listener does not write them back to the power consumer.
    /// </summary>
    private bool event_lock;

    protected override void _OnCreate()
    {
        this.storageUIs = new UIStationStorage[6];
        for (int i = 0; i < this.storageUIs.Length; i++)
        {
            // Each row is cloned beside the prefab under the same parent, and the rows are stacked
            // 90 units apart. Row 0 sits at y -100 and row 5 at y -550.
            this.storageUIs[i] = Instantiate<UIStationStorage>(this.storageUIPrefab, this.storageUIPrefab.transform.parent);
            (this.storageUIs[i].transform as RectTransform).anchoredPosition = new Vector2(40f, (float)(-100 - 90 * i));
            this.storageUIs[i].stationWindow = this;
            this.storageUIs[i]._Create();
        }
    }

    protected override void _OnDestroy()
    {
        for (int i = 0; i < this.storageUIs.Length; i++)
        {
            this.storageUIs[i]._Destroy();
        }
        this.storageUIs = null;
    }

    protected override bool _OnInit()
    {
        // Each buffer starts as padding followed by its unit letter. Later WriteKMG calls rewrite
        // it in place, and the energy label trims leading spaces when it reads the buffer.
        powerServedSB = new StringBuilder("         W", 12);
        powerAccumulatedSB = new StringBuilder("         J", 12);
        for (int i = 0; i < this.storageUIs.Length; i++)
        {
            this.storageUIs[i]._Init(this.data);
        }
        // The same three item ids are hard-wired into the click handlers and
        // OnPlayerIntendToTransferItems, so a change here needs the same change there.
        this.droneIconButton.tips.itemId = 5001;
        this.shipIconButton.tips.itemId = 5002;
        this.warperIconButton.tips.itemId = 1210;
        ItemProto ipDrone = LDB.items.Select(5001);
        this.droneIconImage.sprite = ipDrone.iconSprite;
        ItemProto ipShip = LDB.items.Select(5002);
        this.shipIconImage.sprite = ipShip.iconSprite;
        ItemProto ipWarper = LDB.items.Select(1210);
        this.warperIconImage.sprite = ipWarper.iconSprite;
        return true;
    }

    protected override void _OnFree()
    {
        for (int i = 0; i < this.storageUIs.Length; i++)
        {
            this.storageUIs[i]._Free();
        }
    }

    protected override void _OnRegEvent()
    {
        this.droneIconButton.onClick += OnDroneIconClick;
        this.shipIconButton.onClick += OnShipIconClick;
        this.warperIconButton.onClick += OnWarperIconClick;
        // It is removed in _OnUnregEvent with RemoveAllListeners, which also drops any other
        // listener on this slider.
        this.maxChargePowerSlider.onValueChanged.AddListener(OnMaxChargePowerSliderValueChange);
    }

    protected override void _OnUnregEvent()
    {
        this.droneIconButton.onClick -= OnDroneIconClick;
        this.shipIconButton.onClick -= OnShipIconClick;
        this.warperIconButton.onClick -= OnWarperIconClick;
        this.maxChargePowerSlider.onValueChanged.RemoveAllListeners();
    }

    protected override void _OnOpen()
    {
        // Without a local planet factory nothing is bound and factory stays null, so every handler
        // returns early and _OnUpdate closes the window.
        if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
        {
            this.factory = GameMain.localPlanet.factory;
            this.transport = this.factory.transport;
            this.powerSystem = this.factory.powerSystem;
            this.player = GameMain.mainPlayer;
            // Re-runs the layout for the id already set, now that factory and transport exist. It
            // may close the window, so listeners are attached only if the window is still active.
            OnStationIdChange();
            if (this.active)
            {
                this.nameInput.onValueChanged.AddListener(OnNameInputSubmit);
                this.nameInput.onEndEdit.AddListener(OnNameInputSubmit);
                this.player.onIntendToTransferItems += OnPlayerIntendToTransferItems;
            }
        }
        // Brings the window in front of its siblings.
        base.transform.SetAsLastSibling();
    }

    protected override void _OnClose()
    {
        if (this.player != null)
        {
            this.player.onIntendToTransferItems -= OnPlayerIntendToTransferItems;
        }
        // The name input listeners are added on each open, so all of them are removed here.
        this.nameInput.onValueChanged.RemoveAllListeners();
        this.nameInput.onEndEdit.RemoveAllListeners();
        for (int i = 0; i < this.storageUIs.Length; i++)
        {
            this.storageUIs[i]._Close();
        }
        if (UIItemPicker.isOpened)
        {
            UIItemPicker.Close();
        }
        // Clears the player's inspect target when it is the entity that owns this station.
        if (this.stationId != 0)
        {
            PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
            if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity)
            {
                if (this.factory.entityPool[actionInspect.inspectId].stationId == this.stationId)
                {
                    actionInspect.InspectNothing();
                }
            }
        }
        // Writing the backing field skips the setter's OnStationIdChange. Nulling factory makes
        // every handler's guard fail until the next open.
        this._stationId = 0;
        this.factory = null;
        this.transport = null;
        this.powerSystem = null;
        this.player = null;
    }

    private void OnStationIdChange()
    {
        // While the window is inactive, setting stationId only stores the id, and _OnOpen lays it
        // out later.
        if (!this.active)
        {
            return;
        }
        if (this.stationId == 0 || this.factory == null)
        {
            this._Close();
            return;
        }
        // Pool slots can be null or reused, so the station's own id must match stationId; the same
        // check opens every handler below.
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            this._Close();
            return;
        }
        // Deselects any focused UI element before the name field's text is replaced.
        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
        ItemProto protoData = LDB.items.Select(this.factory.entityPool[sc.entityId].protoId);
        if (protoData == null)
        {
            this._Close();
            return;
        }
        this.titleText.text = protoData.name;
        // A blank station name falls back to a translated prefix plus gid for stellar stations, or
        // plus id for local ones.
        string text = (!string.IsNullOrEmpty(sc.name)) ?
            sc.name :
            (sc.isStellar ? StringTranslate.Translate("星际站点号") + sc.gid.ToString() : StringTranslate.Translate("本地站点号") + sc.id.ToString());
        this.nameInput.text = text;
        // Collectors get one row per collection id and other stations one row per storage slot.
        // Rows past that count are unbound and closed, and every row has its pop menu closed.
        int uiCount = sc.isCollector ? sc.collectionIds.Length : sc.storage.Length;
        for (int i = 0; i < this.storageUIs.Length; ++i)
        {
            if (i < uiCount)
            {
                this.storageUIs[i].station = sc;
                this.storageUIs[i].index = i;
                this.storageUIs[i]._Open();
            }
            else
            {
                this.storageUIs[i].station = null;
                this.storageUIs[i].index = 0;
                this.storageUIs[i]._Close();
            }
            this.storageUIs[i].ClosePopMenu();
        }
        // Height is a base value plus 90 per row plus 70, with a smaller base for collectors,
        // whose lower panel is hidden below. For example, a collector with 2 rows gives 140+180+70
        // = 390, and a station with 5 rows gives 240+450+70 = 760.
        if (sc.isCollector)
        {
            this.windowTrans.sizeDelta = new Vector2(600f, 140 + 90 * uiCount + 70);
        }
        else
        {
            this.windowTrans.sizeDelta = new Vector2(600f, 240 + 90 * uiCount + 70);
        }
        bool warpEnabled = GameMain.history.logisticShipWarpDrive;
        this.panelDown.SetActive(!sc.isCollector);
        this.shipIconButton.gameObject.SetActive(sc.isStellar);
        this.warperIconButton.gameObject.SetActive(sc.isStellar && warpEnabled);
        // The power group narrows for each extra button: 440 for local, 380 for stellar, and 320
        // for stellar with warp enabled. _OnUpdate uses bar widths 130 smaller to match.
        this.powerGroupRect.sizeDelta = new Vector2(sc.isStellar ? (warpEnabled ? 320 : 380) : 440, 40f);

        this.event_lock = true;
        // The slider ranges from half to five times the prototype's workEnergyPerTick, and its
        // value is the consumer's current setting, all in units of 50000. For example, a prototype
        // value of 1,000,000 gives min 10 and max 100.
        long consumerPoolByte = protoData.prefabDesc.workEnergyPerTick;
        long maxval = consumerPoolByte * 5L;
        long minval = consumerPoolByte / 2L;
        long chargeval = factory.powerSystem.consumerPool[sc.pcId].workEnergyPerTick;
        this.maxChargePowerSlider.maxValue = Mathf.RoundToInt(maxval / 50000);
        this.maxChargePowerSlider.minValue = Mathf.RoundToInt(minval / 50000);
        this.maxChargePowerSlider.value = Mathf.RoundToInt(chargeval / 50000);

        // The label shows the consumer's per-tick value multiplied by 60.
        StringBuilderUtility.WriteKMG(powerServedSB, 8, chargeval * 60L, true);
        this.maxChargePowerValue.text = powerServedSB.ToString();
        this.event_lock = false;
    }

    protected override void _OnUpdate()
    {
        // Stops updating and closes the window as soon as the station id no longer resolves.
        if (this.stationId == 0 || this.factory == null)
        {
            this._Close();
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            this._Close();
            return;
        }
        bool warpEnabled = GameMain.history.logisticShipWarpDrive;
        // Shows the warper button if warp becomes available while the window is open, since
        // OnStationIdChange sets it only at layout time.
        if (sc.isStellar && warpEnabled)
        {
            this.warperIconButton.gameObject.SetActive(true);
        }

        // servedRatio is 0 when the consumer has no network id or the network slot is null.
        PowerConsumerComponent pcc = this.powerSystem.consumerPool[sc.pcId];
        int netId = pcc.networkId;
        PowerNetwork powerNet = this.powerSystem.netPool[netId];
        // 供能比例
        float servedRatio = (powerNet != null && netId > 0) ? ((float)powerNet.consumerRatio) : 0f;
        // 当前电量
        float energyScale = (float)((double)sc.energy / (double)sc.energyMax);
        // 最大充电速度
        double requireEnergy = pcc.requiredEnergy * 60L;
        // For example, a requiredEnergy of 10,000 per tick gives 600,000, and a consumer ratio of
        // 0.5 makes servedEnergy 300,000.
        long servedEnergy = (long)((double)requireEnergy * servedRatio);

        if (servedRatio > 0)
        {
            StringBuilderUtility.WriteKMG(this.powerServedSB, 8, servedEnergy, false);
            this.powerText.text = this.powerServedSB.ToString();
            // A full battery shows its own label in the idle color even while powered. Otherwise
            // the label and color depend on whether the consumer still requests energy.
            if (energyScale == 1f)
            {
                this.stateText.text = StringTranslate.Translate("已充满");
                this.stateText.color = this.idleColor;
            }
            else
            {
                this.stateText.text = requireEnergy > 0 ? StringTranslate.Translate("充电中") : StringTranslate.Translate("待机中");
                this.stateText.color = requireEnergy > 0 ? this.chargeColor : this.idleColor;
            }
        }
        else
        {
            // With no supply, the power and state texts switch to their off labels and color,
            // whatever the stored charge.
            this.powerText.text = StringTranslate.Translate("断电");
            this.stateText.text = StringTranslate.Translate("无法充电");
            this.stateText.color = this.powerOffColor;
        }
        StringBuilderUtility.WriteKMG(this.powerAccumulatedSB, 8, sc.energy, false);
        this.energyText.text = this.powerAccumulatedSB.ToString().TrimStart();

        // The icon keeps its normal color while powered, or while stored energy is above 12%.
        this.powerIcon.color = (servedRatio > 0) || (energyScale > 0.12f) ? this.powerNormalIconColor : this.powerOffIconColor;
        this.powerText.color = this.powerNormalColor;
        this.energyBar.fillAmount = energyScale;
        this.powerText.color = servedRatio > 0 ? this.powerNormalColor : this.powerOffColor;
        // These widths match the power group widths set in OnStationIdChange, each 130 smaller.
        float maxWidth = sc.isStellar ? (warpEnabled ? 190f : 250f) : 310f;
        // Above 70% the energy label sits 30 to the left of the fill edge; otherwise it sits 30 to
        // the right. For example, width 310 at 80% gives x 218, and at 50% gives x 185.
        if (energyScale > 0.7f)
        {
            this.energyText.rectTransform.anchoredPosition = new Vector2(Mathf.Round(maxWidth * energyScale - 30f), 0f);
            this.energyText.color = this.energyTextColor1;
            this.energyBar.color = this.energyBarColor0;
        }
        else
        {
            this.energyText.rectTransform.anchoredPosition = new Vector2(Mathf.Round(maxWidth * energyScale + 30f), 0f);
            // Below 12% the low-energy text and bar colors apply.
            this.energyText.color = (energyScale < 0.12f) ? this.energyTextColor2 : this.energyTextColor0;
            this.energyBar.color = (energyScale < 0.12f) ? this.energyBarColor1 : this.energyBarColor0;
        }

        // Counts read idle/total, and ship and warper counts are written only for stellar
        // stations.
        this.droneCountText.text = sc.idleDroneCount.ToString() + "/" + (sc.idleDroneCount + sc.workDroneCount).ToString();
        if (sc.isStellar)
        {
            this.shipCountText.text = sc.idleShipCount.ToString() + "/" + (sc.idleShipCount + sc.workShipCount).ToString();
            this.warperCountText.text = sc.warperCount.ToString();
        }

        for (int i = 0; i < this.storageUIs.Length; i++)
        {
            this.storageUIs[i]._Update();
        }
    }

    /// <summary>
    /// It is registered for both value changes and end of edit, so the trimmed name is stored on
    /// every keystroke.
    /// </summary>
    private void OnNameInputSubmit(string s)
    {
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        sc.name = this.nameInput.text.Trim();
    }

    /// <summary>
    /// The int argument is ignored. A hand holding an id with count 0 is cleared, a stack of drones
    /// is added up to free capacity, and an empty hand takes all idle drones. Any other hand state,
    /// or a collector station, does nothing.
    /// </summary>
    private void OnDroneIconClick(int obj)
    {
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        if (sc.isCollector)
        {
            return;
        }
        if (player.inhandItemId > 0 && player.inhandItemCount == 0) // 光标有物品模板
        {
            player.SetHandItems(0, 0, 0);
        }
        else if (player.inhandItemId > 0 && player.inhandItemCount > 0) // 光标有物品
        {
            int addonlyItemId = 5001;
            ItemProto itemProto = LDB.items.Select(addonlyItemId);
            if (player.inhandItemId != addonlyItemId)
            {
                UIRealtimeTip.Popup(StringTranslate.Translate("只能放入") + itemProto.name, true, 0);
                return;
            }
            ItemProto protoData = LDB.items.Select(this.factory.entityPool[sc.entityId].protoId);
            // Capacity comes from the station prototype, or is 10 when the prototype is missing,
            // and a negative free count is clamped to 0. For example, capacity 50 with 45 present
            // and 10 in hand adds 5 and leaves 5 in hand.
            int maxCount = (protoData != null) ? protoData.prefabDesc.stationMaxDroneCount : 10;
            int currentCount = sc.idleDroneCount + sc.workDroneCount;
            int freeSlots = maxCount - currentCount;
            if (freeSlots < 0)
            {
                freeSlots = 0;
            }
            int addCount = (player.inhandItemCount >= freeSlots) ? freeSlots : player.inhandItemCount;
            if (addCount <= 0)
            {
                UIRealtimeTip.Popup(StringTranslate.Translate("栏位已满"), true, 0);
                return;
            }
            sc.idleDroneCount += addCount;
            player.AddHandItemCount_Unsafe(-addCount);
            // Once the hand count reaches 0, the hand's id and count are both reset.
            if (player.inhandItemCount <= 0)
            {
                player.SetHandItemId_Unsafe(0);
                player.SetHandItemCount_Unsafe(0);
            }
        }
        else if (player.inhandItemId == 0 && player.inhandItemCount == 0) // 光标没有物品
        {
            // Only idle drones can be taken, and working ones stay assigned.
            int idleCount = sc.idleDroneCount;
            int takeCount = idleCount;
            if (takeCount <= 0)
            {
                return;
            }
            // With shift or control the drones go to the package. AddItemStacked's result is
            // treated as the amount added, so any remainder stays in the station and a tip is
            // shown.
            if (VFInput.shift || VFInput.control)
            {
                takeCount = player.package.AddItemStacked(5001, takeCount);
                if (idleCount != takeCount)
                {
                    UIRealtimeTip.Popup(StringTranslate.Translate("无法添加物品"), true, 0);
                }
                UIItemup.Up(5001, takeCount);
            }
            else
            {
                // Otherwise every idle drone moves into the hand.
                player.SetHandItemId_Unsafe(5001);
                player.SetHandItemCount_Unsafe(takeCount);
            }
            sc.idleDroneCount -= takeCount;
            // The counter is clamped back to 0 if it went negative.
            if (sc.idleDroneCount < 0)
            {
                Assert.CannotBeReached();
                sc.idleDroneCount = 0;
            }
        }
    }

    /// <summary>
    /// Follows the same flow as OnDroneIconClick for ships, with an added check that the station is
    /// stellar. Capacity comes from stationMaxShipCount.
    /// </summary>
    private void OnShipIconClick(int obj)
    {
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        if (!sc.isStellar)
        {
            return;
        }
        if (sc.isCollector)
        {
            return;
        }
        if (player.inhandItemId > 0 && player.inhandItemCount == 0) // 光标有物品模板
        {
            player.SetHandItems(0, 0, 0);
        }
        else if (player.inhandItemId > 0 && player.inhandItemCount > 0) // 光标有物品
        {
            int addonlyItemId = 5002;
            ItemProto itemProto = LDB.items.Select(addonlyItemId);
            if (player.inhandItemId != addonlyItemId)
            {
                UIRealtimeTip.Popup(StringTranslate.Translate("只能放入") + itemProto.name, true, 0);
                return;
            }
            ItemProto protoData = LDB.items.Select(this.factory.entityPool[sc.entityId].protoId);
            // Falls back to a capacity of 10 when the prototype is missing, as for drones.
            int maxCount = (protoData != null) ? protoData.prefabDesc.stationMaxShipCount : 10;
            int currentCount = sc.idleShipCount + sc.workShipCount;
            int freeSlots = maxCount - currentCount;
            if (freeSlots < 0)
            {
                freeSlots = 0;
            }
            int addCount = (player.inhandItemCount >= freeSlots) ? freeSlots : player.inhandItemCount;
            if (addCount <= 0)
            {
                UIRealtimeTip.Popup(StringTranslate.Translate("栏位已满"), true, 0);
                return;
            }
            sc.idleShipCount += addCount;
            player.AddHandItemCount_Unsafe(-addCount);
            if (player.inhandItemCount <= 0)
            {
                player.SetHandItemId_Unsafe(0);
                player.SetHandItemCount_Unsafe(0);
            }
        }
        else if (player.inhandItemId == 0 && player.inhandItemCount == 0) // 光标没有物品
        {
            int idleCount = sc.idleShipCount;
            int takeCount = idleCount;
            if (takeCount <= 0)
            {
                return;
            }
            // The shift or control path sends ships to the package, and any ships that cannot be
            // added stay idle in the station.
            if (VFInput.shift || VFInput.control)
            {
                takeCount = player.package.AddItemStacked(5002, takeCount);
                if (idleCount != takeCount)
                {
                    UIRealtimeTip.Popup(StringTranslate.Translate("无法添加物品"), true, 0);
                }
                UIItemup.Up(5002, takeCount);
            }
            else
            {
                player.SetHandItemId_Unsafe(5002);
                player.SetHandItemCount_Unsafe(takeCount);
            }
            sc.idleShipCount -= takeCount;
            if (sc.idleShipCount < 0)
            {
                Assert.CannotBeReached();
                sc.idleShipCount = 0;
            }
        }
    }

    /// <summary>
    /// Follows the same flow for warpers, limited to stellar stations and with no collector check.
    /// Capacity is a fixed 50 rather than a prototype value.
    /// </summary>
    private void OnWarperIconClick(int obj)
    {
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        if (!sc.isStellar)
        {
            return;
        }
        if (player.inhandItemId > 0 && player.inhandItemCount == 0) // 光标有物品模板
        {
            player.SetHandItems(0, 0, 0);
        }
        else if (player.inhandItemId > 0 && player.inhandItemCount > 0) // 光标有物品
        {
            int addonlyItemId = 1210;
            ItemProto itemProto = LDB.items.Select(addonlyItemId);
            if (player.inhandItemId != addonlyItemId)
            {
                UIRealtimeTip.Popup(StringTranslate.Translate("只能放入") + itemProto.name, true, 0);
                return;
            }
            // For example, 48 stored with 5 in hand adds 2 and leaves 3 in hand.
            int maxCount = 50;
            int currentCount = sc.warperCount;
            int freeSlots = maxCount - currentCount;
            if (freeSlots < 0)
            {
                freeSlots = 0;
            }
            int addCount = (player.inhandItemCount >= freeSlots) ? freeSlots : player.inhandItemCount;
            if (addCount <= 0)
            {
                UIRealtimeTip.Popup(StringTranslate.Translate("栏位已满"), true, 0);
                return;
            }
            sc.warperCount += addCount;
            player.AddHandItemCount_Unsafe(-addCount);
            if (player.inhandItemCount <= 0)
            {
                player.SetHandItemId_Unsafe(0);
                player.SetHandItemCount_Unsafe(0);
            }
        }
        else if (player.inhandItemId == 0 && player.inhandItemCount == 0) // 光标没有物品
        {
            // Every stored warper can be taken, because warpers have no working count.
            int storedCount = sc.warperCount;
            int takeCount = storedCount;
            if (takeCount <= 0)
            {
                return;
            }
            if (VFInput.shift || VFInput.control)
            {
                takeCount = player.package.AddItemStacked(1210, takeCount);
                if (storedCount != takeCount)
                {
                    UIRealtimeTip.Popup(StringTranslate.Translate("无法添加物品"), true, 0);
                }
                UIItemup.Up(1210, takeCount);
            }
            else
            {
                player.SetHandItemId_Unsafe(1210);
                player.SetHandItemCount_Unsafe(takeCount);
            }
            sc.warperCount -= takeCount;
            if (sc.warperCount < 0)
            {
                Assert.CannotBeReached();
                sc.warperCount = 0;
            }
        }
    }

    /// <summary>
    /// Routes the player's transfer request to the click handler for the matching item id, but only
    /// if that button is interactable. Ship and warper ids are routed only for stellar stations,
    /// and other ids are ignored.
    /// </summary>
    private void OnPlayerIntendToTransferItems(int _itemId, int _itemCount)
    {
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        if (_itemId == 5001)
        {
            if (this.droneIconButton.button.interactable)
            {
                OnDroneIconClick(_itemId);
            }
        }
        else if (sc.isStellar && _itemId == 5002)
        {
            if (this.shipIconButton.button.interactable)
            {
                OnShipIconClick(_itemId);
            }
        }
        else if (sc.isStellar && _itemId == 1210)
        {
            if (this.warperIconButton.button.interactable)
            {
                OnWarperIconClick(_itemId);
            }
        }
    }

    /// <summary>
    /// Writes workEnergyPerTick as 50000 × value, rounded to the nearest whole number. For example,
    /// a value of 20 becomes 1,000,000 per tick, and the label shows 60,000,000. Calls are ignored
    /// while event_lock is set.
    /// </summary>
    public void OnMaxChargePowerSliderValueChange(float value)
    {
        if (this.event_lock)
        {
            return;
        }
        if (this.stationId == 0 || this.factory == null)
        {
            return;
        }
        StationComponent sc = this.transport.stationPool[this.stationId];
        if (sc == null || sc.id != this.stationId)
        {
            return;
        }
        this.factory.powerSystem.consumerPool[sc.pcId].workEnergyPerTick = (long)(50000D * (double)value + 0.5);
        StringBuilderUtility.WriteKMG(this.powerServedSB, 8, (long)(60D * 50000D * (double)value + 0.5), false);
        this.maxChargePowerValue.text = this.powerServedSB.ToString();
    }
}
