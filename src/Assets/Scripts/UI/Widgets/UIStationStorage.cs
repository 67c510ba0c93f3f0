/*
 * Shows and edits one storage slot of a station. Every update reads `station.storage[index]` and
 * sets the item icon, the count, order and max texts, the count and order bars, the max slider and
 * the local and remote logistic buttons. It shows the empty layout instead when the item or the
 * building proto can't be found. Picker, take-back, slider and popup option actions do not edit
 * the slot directly; they call `stationWindow.transport.SetStationStorage`, and the next refresh
 * shows the result. The only direct changes are hand transfers on the icon. `pointerInIcon`,
 * `poppedRemote` and `insplit` carry state from one pointer or button event to the next.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UIStationStorage : ManualBehaviour
{
    /// <summary>
    /// Owning window; its `factory` resolves the station's building entity and its `transport`
    /// applies every slot change.
    /// </summary>
    public UIStationWindow stationWindow;
    public StationComponent station;
    /// <summary>
    /// Slot position in `station.storage`; the click handlers return early when it is not below the
    /// array length.
    /// </summary>
    public int index;
    
    [SerializeField]
    private UIButton selectItemButton;
    [SerializeField]
    private UIButton itemButton;
    [SerializeField]
    private UIButton takeBackButton;
    [SerializeField]
    private Image itemImage;
    [SerializeField]
    private Text countValueText;
    [SerializeField]
    private Text orderLabelText;
    [SerializeField]
    private Text orderValueText;
    [SerializeField]
    private Text maxValueText;
    [SerializeField]
    private Image countBar;
    [SerializeField]
    private Image orderBar;
    [SerializeField]
    private Slider maxSlider;
    [SerializeField]
    private Button localSdButton;
    [SerializeField]
    private Button remoteSdButton;
    [SerializeField]
    private Image localSdImage;
    [SerializeField]
    private Image remoteSdImage;
    [SerializeField]
    private Text localSdText;
    [SerializeField]
    private Text remoteSdText;
    [SerializeField]
    private RectTransform popupBoxRect;
    [SerializeField]
    private RectTransform collectionPopupRect;
    [SerializeField]
    private Button optionButton0;
    [SerializeField]
    private Button optionButton1;
    [SerializeField]
    private Button optionButton2;
    [SerializeField]
    private Image optionImage0;
    [SerializeField]
    private Image optionImage1;
    [SerializeField]
    private Image optionImage2;
    [SerializeField]
    private Text optionText0;
    [SerializeField]
    private Text optionText1;
    [SerializeField]
    private Text optionText2;
    [SerializeField]
    private Image leftBar;
    [SerializeField]
    private GameObject[] itemRelatedGos;
    [SerializeField]
    private GameObject[] emptyRelatedGos;

    [Header("Colors & Settings")]
    [SerializeField]
    private Color supplyColor;
    [SerializeField]
    private Color demandColor;
    [SerializeField]
    private Color noneSpColor;
    [SerializeField]
    private Color noneItemColor;
    [SerializeField]
    private Color orderInColor;
    [SerializeField]
    private Color orderOutColor;
    [SerializeField]
    private Color orderInTextColor;
    [SerializeField]
    private Color orderOutTextColor;
    [SerializeField]
    private Color orderNoneTextColor;

    /// <summary>
    /// Set by `OnIconEnter` and `OnIconExit`; `_OnUpdate` reads it to show the take-back button
    /// only while the pointer is over the icon.
    /// </summary>
    private bool pointerInIcon;
    /// <summary>
    /// Records whether the shared popup was opened from the remote button, so the option handlers
    /// know whether to change the local or the remote logic.
    /// </summary>
    private bool poppedRemote;

    /// <summary>
    /// True from a right-click that opens a grid split until mouse-up, close or focus loss; it
    /// tells `OnItemIconMouseUp` that a split result is pending.
    /// </summary>
    private bool insplit;

    /// <summary>
    /// Refreshes first so the row shows current data before any handler can fire. The two
    /// `UIButton` click events use `+=` with int-argument handlers, while the Unity events use
    /// `AddListener`; `_OnClose` must undo each one the same way, or a reopened row would receive
    /// duplicate callbacks.
    /// </summary>
    protected override void _OnOpen()
    {
        RefreshValues();

        this.selectItemButton.onClick += OnSelectItemButtonClick;
        this.takeBackButton.onClick += OnTakeBackButtonClick;
        this.maxSlider.onValueChanged.AddListener(OnMaxSliderValueChange);
        this.localSdButton.onClick.AddListener(OnLocalSdButtonClick);
        this.remoteSdButton.onClick.AddListener(OnRemoteSdButtonClick);
        this.optionButton0.onClick.AddListener(OnOptionButton0Click);
        this.optionButton1.onClick.AddListener(OnOptionButton1Click);
        this.optionButton2.onClick.AddListener(OnOptionButton2Click);
    }

    protected override void _OnClose()
    {
        this.selectItemButton.onClick -= OnSelectItemButtonClick;
        this.takeBackButton.onClick -= OnTakeBackButtonClick;
        this.maxSlider.onValueChanged.RemoveListener(OnMaxSliderValueChange);
        this.localSdButton.onClick.RemoveListener(OnLocalSdButtonClick);
        this.remoteSdButton.onClick.RemoveListener(OnRemoteSdButtonClick);
        this.optionButton0.onClick.RemoveListener(OnOptionButton0Click);
        this.optionButton1.onClick.RemoveListener(OnOptionButton1Click);
        this.optionButton2.onClick.RemoveListener(OnOptionButton2Click);
        // Cancels a split begun in this row, clears the hover flag and hides the logistic popup,
        // so a reopened row starts with no pending interaction.
        insplit = false;
        if (UIRoot.instance != null)
        {
            UIRoot.instance.uiGame.CloseGridSplit();
        }
        OnIconExit();
        ClosePopMenu();
    }

    protected override void _OnUpdate()
    {
        RefreshValues();
        takeBackButton.gameObject.SetActive(pointerInIcon && !station.isCollector);
    }

    public void ClosePopMenu()
    {
        popupBoxRect.gameObject.SetActive(false);
    }

    void RefreshValues()
    {
        // Falls back to a default-constructed `StationStore` when the station is missing or the
        // index is out of range. The proto check below then decides whether the empty layout is
        // shown.
        StationStore storeInfo = new StationStore();
        if (station != null && index < station.storage.Length)
        {
            storeInfo = station.storage[index];
        }
        ItemProto itemProto = LDB.items.Select(storeInfo.itemId);
        // The building proto's `prefabDesc.stationMaxItemCount` sets both the bar scale and the
        // slider range below.
        ItemProto buildingProto = LDB.items.Select(stationWindow.factory.entityPool[station.entityId].protoId);

        // Empty layout: hides the item objects, the remote button and the popup, paints the left
        // bar with the neutral colour and skips all value updates.
        if (itemProto == null || buildingProto == null)
        {
            OnIconExit();
            foreach (var go in itemRelatedGos)
            {
                go.SetActive(false);
            }
            foreach (var go in emptyRelatedGos)
            {
                go.SetActive(true);
            }
            remoteSdButton.gameObject.SetActive(false);
            popupBoxRect.gameObject.SetActive(false);
            leftBar.color = noneSpColor;
            return;
        }
        else
        {
            foreach (var go in emptyRelatedGos)
            {
                go.SetActive(false);
            }
        }

        itemButton.tips.itemId = storeInfo.itemId;
        itemImage.sprite = itemProto.iconSprite;
        countValueText.text = storeInfo.count.ToString();
        // A positive `totalOrdered` shows as "+n" in the incoming colour and a negative one as
        // "-n" with its magnitude in the outgoing colour. Zero shows "0" in the neutral colour.
        if (storeInfo.totalOrdered > 0)
        {
            orderValueText.text = "+" + (storeInfo.totalOrdered).ToString();
            orderValueText.color = orderInTextColor;
        }
        else if (storeInfo.totalOrdered < 0)
        {
            orderValueText.text = "-" + (-storeInfo.totalOrdered).ToString();
            orderValueText.color = orderOutTextColor;
        }
        else
        {
            orderValueText.text = "0";
            orderValueText.color = orderNoneTextColor;
        }
        maxValueText.text = storeInfo.max.ToString();

        // The slider works in units of 100 items. For example, a capacity of 5000 gives a slider
        // range of 0 to 50.
        int maxSliderValue = buildingProto.prefabDesc.stationMaxItemCount;
        int maxSliderSet = maxSliderValue / 100;

        // Both fractions are relative to building capacity, not to the slot's own max.
        float barFillPercent = (float)storeInfo.count / (float)maxSliderValue;
        float orderFillPercent = (float)storeInfo.totalOrdered / (float)maxSliderValue;
        // The bars are 200 units wide. The order width is the rounded width of count plus order,
        // minus the rounded count width, so the two bars meet without a gap. Example: capacity
        // 5000, count 1000, ordered +500 gives width 40 and order width (int)60.49 - 40 = 20.
        int width = (int)(200 * barFillPercent + 0.49f);
        int orderFillWidth = (int)(200 * (Mathf.Abs(orderFillPercent) + barFillPercent) + 0.49f) - width;
        if (width > 200) width = 200;
        // An incoming order bar extends right from the count bar and is cut at the 200 edge. An
        // outgoing one extends left inside the count bar and is cut at its width. Example: count
        // 1000, ordered -1500 gives 100 - 40 = 60, which is cut to 40.
        if (orderFillPercent > 0)
        {
            if (width + orderFillWidth > 200)
                orderFillWidth = 200 - width;
        }
        else if (orderFillPercent < 0 && width - orderFillWidth < 0)
        {
            orderFillWidth = width;
        }
        this.countBar.rectTransform.sizeDelta = new Vector2(width, 0f);
        this.orderBar.rectTransform.sizeDelta = new Vector2(orderFillWidth, 0f);
        // The `else` branch also covers zero orders, which get the outgoing colour with a width
        // that rounds to 0.
        if (orderFillPercent > 0)
        {
            this.orderBar.rectTransform.anchoredPosition = new Vector2(width, 0f);
            this.orderBar.color = orderInColor;
        }
        else
        {
            this.orderBar.rectTransform.anchoredPosition = new Vector2(width - orderFillWidth, 0f);
            this.orderBar.color = orderOutColor;
        }

        maxSlider.minValue = 0;
        maxSlider.maxValue = maxSliderSet;
        // Integer division truncates, so a max of 2450 puts the slider at 24.
        maxSlider.value = storeInfo.max / 100;

        // Stellar stations show two stacked half-height buttons (y +14 and -14, height 26), and
        // the left bar follows the remote logic. Other stations show one full-height button
        // (height 50), and the left bar follows the local logic.
        if (station.isStellar)
        {
            remoteSdButton.gameObject.SetActive(true);
            this.localSdImage.color = (GetLogisticColor(storeInfo.localLogic));
            this.remoteSdImage.color = (GetLogisticColor(storeInfo.remoteLogic));
            localSdText.text = GetLogisticText(storeInfo.localLogic, false, true);
            remoteSdText.text = GetLogisticText(storeInfo.remoteLogic, true, true);
            this.leftBar.color = GetLogisticColor(storeInfo.remoteLogic);
            localSdImage.rectTransform.anchoredPosition = new Vector2(-12, 14);
            remoteSdImage.rectTransform.anchoredPosition = new Vector2(-12, -14);
            localSdImage.rectTransform.sizeDelta = new Vector2(80, 26);
            remoteSdImage.rectTransform.sizeDelta = new Vector2(80, 26);
        }
        else
        {
            remoteSdButton.gameObject.SetActive(false);
            this.localSdImage.color = (GetLogisticColor(storeInfo.localLogic));
            localSdText.text = GetLogisticText(storeInfo.localLogic, false, false);
            this.leftBar.color = GetLogisticColor(storeInfo.localLogic);
            localSdImage.rectTransform.anchoredPosition = new Vector2(-12, 0);
            localSdImage.rectTransform.sizeDelta = new Vector2(80, 50);
        }

        // Item objects are enabled last, after every value has been written.
        foreach (var go in itemRelatedGos)
        {
            go.SetActive(true);
        }
    }

    /// <summary>
    /// Supply and Demand get their own colours; every other value, including None, gets
    /// `noneSpColor`.
    /// </summary>
    private Color GetLogisticColor(ELogisticStorage logic)
    {
        if (logic == ELogisticStorage.Supply)
        {
            return this.supplyColor;
        }
        else if (logic == ELogisticStorage.Demand)
        {
            return this.demandColor;
        }
        return this.noneSpColor;
    }

    /// <summary>
    /// Used together with `GetSuggestLogistic1`, it offers the two states other than the current
    /// one. None offers Demand and Supply, Supply offers None and Demand, and Demand offers None
    /// and Supply.
    /// </summary>
    private ELogisticStorage GetSuggestLogistic0(ELogisticStorage logic)
    {
        if (logic == ELogisticStorage.Supply)
        {
            return ELogisticStorage.None;
        }
        else if (logic == ELogisticStorage.Demand)
        {
            return ELogisticStorage.None;
        }
        return ELogisticStorage.Demand;
    }

    /// <summary>
    /// The second popup choice: it swaps Supply and Demand and turns any other value into Supply.
    /// </summary>
    private ELogisticStorage GetSuggestLogistic1(ELogisticStorage logic)
    {
        if (logic == ELogisticStorage.Supply)
        {
            return ELogisticStorage.Demand;
        }
        else if (logic == ELogisticStorage.Demand)
        {
            return ELogisticStorage.Supply;
        }
        return ELogisticStorage.Supply;
    }

    /// <summary>
    /// The single remote choice for collector stations: Supply becomes None, and any other value
    /// becomes Supply.
    /// </summary>
    private ELogisticStorage GetSuggestLogistic2(ELogisticStorage logic)
    {
        if (logic == ELogisticStorage.Supply)
        {
            return ELogisticStorage.None;
        }
        return ELogisticStorage.Supply;
    }

    /// <summary>
    /// With `careStellar` false the plain label set is used. With it true, `isStellar` chooses
    /// between the local-prefixed and the stellar-prefixed set. Each set maps Supply, Demand and
    /// any other value to its own translated key.
    /// </summary>
    private string GetLogisticText(ELogisticStorage logic, bool isStellar, bool careStellar)
    {
        if (careStellar && !isStellar)
        {
            if (logic == ELogisticStorage.Supply)
            {
                return "本地供应".Translate();
            }
            else if (logic == ELogisticStorage.Demand)
            {
                return "本地需求".Translate();
            }
            return "本地仓储".Translate();
        }
        else if (careStellar && isStellar)
        {
            if (logic == ELogisticStorage.Supply)
            {
                return "星际供应".Translate();
            }
            else if (logic == ELogisticStorage.Demand)
            {
                return "星际需求".Translate();
            }
            return "星际仓储".Translate();
        }
        if (logic == ELogisticStorage.Supply)
        {
            return "供应".Translate();
        }
        else if (logic == ELogisticStorage.Demand)
        {
            return "需求".Translate();
        }
        return "仓储".Translate();
    }

    public void OnIconEnter()
    {
        pointerInIcon = true;
    }

    public void OnIconExit()
    {
        pointerInIcon = false;
    }

    /// <summary>
    /// Acts as a toggle: a second click closes an open picker. Otherwise it opens the picker 300
    /// units left of the window and routes the choice to `OnItemPickerReturn`.
    /// </summary>
    private void OnSelectItemButtonClick(int obj)
    {
        if (UIItemPicker.isOpened)
        {
            UIItemPicker.Close();
            return;
        }
        UIItemPicker.Popup(((stationWindow.transform as RectTransform).anchoredPosition) + new Vector2(-300, 0f), OnItemPickerReturn);
    }

    /// <summary>
    /// Two cases are handled. An empty hand with a right-click opens a split dialog for the slot
    /// count, only when the count is positive. A hand holding the slot's item with a left-click
    /// deposits items. Every other combination is ignored.
    /// </summary>
    public void OnItemIconMouseDown(BaseEventData evt)
    {
        PointerEventData pointerEventData = evt as PointerEventData;
        if (pointerEventData == null)
        {
            return;
        }
        Player player = GameMain.mainPlayer;
        if (player.inhandItemId == 0)
        {
            if (pointerEventData.button == PointerEventData.InputButton.Right)
            {
                int count = station.storage[index].count;
                if (count > 0)
                {
                    UIRoot.instance.uiGame.OpenGridSplit(count, Input.mousePosition);
                    insplit = true;
                }
            }
        }
        else if (player.inhandItemId == station.storage[index].itemId && pointerEventData.button == PointerEventData.InputButton.Left)
        {
            // The deposit is min(max - count, hand count) and is floored at 0 when the count
            // already exceeds max. Example: max 5000, count 4900 and 300 in hand moves 100 and
            // leaves 200 in hand.
            int remainSpace = station.storage[index].max - station.storage[index].count;
            int count2 = (remainSpace < player.inhandItemCount) ? remainSpace : player.inhandItemCount;
            if (count2 < 0) count2 = 0;
            station.storage[index].count += count2;
            player.AddHandItemCount_Unsafe(-count2);
            // Clears the hand entirely once it is emptied, rather than leaving the item id with a
            // zero count.
            if (player.inhandItemCount <= 0)
            {
                player.SetHandItems(0, 0, 0);
            }
        }
    }

    public void OnItemIconMouseUp(BaseEventData evt)
    {
        // `CloseGridSplit` returns the amount chosen in the dialog. Items move into the hand only
        // if it is still empty, capped at the current slot count, and are subtracted from the
        // slot.
        if (insplit)
        {
            int num = UIRoot.instance.uiGame.CloseGridSplit();
            Player player = GameMain.mainPlayer;
            if (player.inhandItemId == 0 && player.inhandItemCount == 0)
            {
                int num2 = (num < station.storage[index].count) ? num : station.storage[index].count;
                player.SetHandItemId_Unsafe(station.storage[index].itemId);
                player.SetHandItemCount_Unsafe(num2);
                station.storage[index].count -= num2;
            }
            // Cleared whether or not items moved, so a later mouse-up doesn't reopen the transfer.
            this.insplit = false;
        }
    }

    private void OnItemPickerReturn(ItemProto itemProto)
    {
        if (itemProto == null)
        {
            return;
        }
        if (station == null || index >= station.storage.Length)
        {
            return;
        }
        ItemProto buildingProto = LDB.items.Select(stationWindow.factory.entityPool[station.entityId].protoId);
        if (buildingProto == null)
        {
            return;
        }
        // Rejects an item already held by any slot, this one included, with a popup tip.
        for (int i = 0; i < station.storage.Length; i++)
        {
            if (station.storage[i].itemId == itemProto.ID)
            {
                UIRealtimeTip.Popup("不选择重复物品".Translate(), true, 0);
                return;
            }
        }
        // A new item starts with max equal to building capacity and local Supply. Remote is Supply
        // on stellar stations and None otherwise.
        stationWindow.transport.SetStationStorage(station.id, index, itemProto.ID, buildingProto.prefabDesc.stationMaxItemCount, ELogisticStorage.Supply, station.isStellar ? ELogisticStorage.Supply : ELogisticStorage.None, GameMain.mainPlayer.package);
    }

    private void OnTakeBackButtonClick(int obj)
    {
        if (station == null || index >= station.storage.Length)
        {
            return;
        }
        ItemProto buildingProto = LDB.items.Select(stationWindow.factory.entityPool[station.entityId].protoId);
        if (buildingProto == null)
        {
            return;
        }
        // Resets the slot to item 0, max 0 and None on both sides, passing the player's package
        // along with the call.
        stationWindow.transport.SetStationStorage(station.id, index, 0, 0, ELogisticStorage.None, ELogisticStorage.None, GameMain.mainPlayer.package);
    }

    private void OnMaxSliderValueChange(float val)
    {
        if (station == null || index >= station.storage.Length)
        {
            return;
        }
        ItemProto buildingProto = LDB.items.Select(stationWindow.factory.entityPool[station.entityId].protoId);
        if (buildingProto == null)
        {
            return;
        }
        // Converts slider units back to items with rounding, so 24 becomes 2400. The item and both
        // logic settings are kept.
        stationWindow.transport.SetStationStorage(station.id, index, station.storage[index].itemId, (int)(val * 100 + 0.5f), station.storage[index].localLogic, station.storage[index].remoteLogic, GameMain.mainPlayer.package);
    }

    private void OnLocalSdButtonClick()
    {
        // Collector stations have no editable local logic, so the local popup never opens for
        // them.
        if (station.isCollector)
        {
            return;
        }
        StationStore storeInfo = new StationStore();
        if (station != null && index < station.storage.Length)
        {
            storeInfo = station.storage[index];
        }
        ItemProto itemProto = LDB.items.Select(storeInfo.itemId);
        ItemProto buildingProto = LDB.items.Select(stationWindow.factory.entityPool[station.entityId].protoId);
        if (itemProto == null || buildingProto == null)
        {
            return;
        }
        // Fills options 0 and 1 with the two alternatives to the current local logic. The labels
        // use the local-prefixed set only on stellar stations, then the popup's visibility is
        // toggled.
        poppedRemote = false;
        optionImage0.color = GetLogisticColor(GetSuggestLogistic0(storeInfo.localLogic));
        optionImage1.color = GetLogisticColor(GetSuggestLogistic1(storeInfo.localLogic));
        optionText0.text = GetLogisticText(GetSuggestLogistic0(storeInfo.localLogic), false, station.isStellar);
        optionText1.text = GetLogisticText(GetSuggestLogistic1(storeInfo.localLogic), false, station.isStellar);
        popupBoxRect.gameObject.SetActive(!popupBoxRect.gameObject.activeSelf);
    }

    private void OnRemoteSdButtonClick()
    {
        StationStore storeInfo = new StationStore();
        if (station != null && index < station.storage.Length)
        {
            storeInfo = station.storage[index];
        }
        ItemProto itemProto = LDB.items.Select(storeInfo.itemId);
        ItemProto buildingProto = LDB.items.Select(stationWindow.factory.entityPool[station.entityId].protoId);
        if (itemProto == null || buildingProto == null)
        {
            return;
        }
        // Non-collectors get the same two-option popup for the remote logic. Collectors get a
        // separate single-option popup built from `GetSuggestLogistic2`.
        poppedRemote = true;
        if (!station.isCollector)
        {
            optionImage0.color = GetLogisticColor(GetSuggestLogistic0(storeInfo.remoteLogic));
            optionImage1.color = GetLogisticColor(GetSuggestLogistic1(storeInfo.remoteLogic));
            optionText0.text = GetLogisticText(GetSuggestLogistic0(storeInfo.remoteLogic), true, true);
            optionText1.text = GetLogisticText(GetSuggestLogistic1(storeInfo.remoteLogic), true, true);
            popupBoxRect.gameObject.SetActive(!popupBoxRect.gameObject.activeSelf);
        }
        else
        {
            optionImage2.color = GetLogisticColor(GetSuggestLogistic2(storeInfo.remoteLogic));
            optionText2.text = GetLogisticText(GetSuggestLogistic2(storeInfo.remoteLogic), true, true);
            collectionPopupRect.gameObject.SetActive(!collectionPopupRect.gameObject.activeSelf);
        }
    }

    private void OnOptionButton0Click()
    {
        StationStore storeInfo = new StationStore();
        if (station != null && index < station.storage.Length)
        {
            storeInfo = station.storage[index];
        }
        ItemProto itemProto = LDB.items.Select(storeInfo.itemId);
        ItemProto buildingProto = LDB.items.Select(stationWindow.factory.entityPool[station.entityId].protoId);
        if (itemProto == null || buildingProto == null)
        {
            return;
        }
        // Recomputes the choice from the slot's current logic on the side chosen by
        // `poppedRemote`, which matches the popup label as long as that logic hasn't changed since
        // the popup opened. The item, max and other side stay as they are.
        if (poppedRemote)
        {
            ELogisticStorage localLog = GetSuggestLogistic0(storeInfo.remoteLogic);
            stationWindow.transport.SetStationStorage(station.id, index, station.storage[index].itemId, station.storage[index].max, station.storage[index].localLogic, localLog, GameMain.mainPlayer.package);
        }
        else
        {
            ELogisticStorage localLog = GetSuggestLogistic0(storeInfo.localLogic);
            stationWindow.transport.SetStationStorage(station.id, index, station.storage[index].itemId, station.storage[index].max, localLog, station.storage[index].remoteLogic, GameMain.mainPlayer.package);
        }
        popupBoxRect.gameObject.SetActive(false);
    }

    private void OnOptionButton1Click()
    {
        StationStore storeInfo = new StationStore();
        if (station != null && index < station.storage.Length)
        {
            storeInfo = station.storage[index];
        }
        ItemProto itemProto = LDB.items.Select(storeInfo.itemId);
        ItemProto buildingProto = LDB.items.Select(stationWindow.factory.entityPool[station.entityId].protoId);
        if (itemProto == null || buildingProto == null)
        {
            return;
        }
        // Same as option 0 but applies the `GetSuggestLogistic1` choice to the side recorded in
        // `poppedRemote`.
        if (poppedRemote)
        {
            ELogisticStorage localLog = GetSuggestLogistic1(storeInfo.remoteLogic);
            stationWindow.transport.SetStationStorage(station.id, index, station.storage[index].itemId, station.storage[index].max, station.storage[index].localLogic, localLog, GameMain.mainPlayer.package);
        }
        else
        {
            ELogisticStorage localLog = GetSuggestLogistic1(storeInfo.localLogic);
            stationWindow.transport.SetStationStorage(station.id, index, station.storage[index].itemId, station.storage[index].max, localLog, station.storage[index].remoteLogic, GameMain.mainPlayer.package);
        }
        popupBoxRect.gameObject.SetActive(false);
    }

    private void OnOptionButton2Click()
    {
        StationStore storeInfo = new StationStore();
        if (station != null && index < station.storage.Length)
        {
            storeInfo = station.storage[index];
        }
        ItemProto itemProto = LDB.items.Select(storeInfo.itemId);
        ItemProto buildingProto = LDB.items.Select(stationWindow.factory.entityPool[station.entityId].protoId);
        if (itemProto == null || buildingProto == null)
        {
            return;
        }
        // Only the remote logic changes here, and only the collector popup is hidden afterwards.
        ELogisticStorage remoteLog = GetSuggestLogistic2(storeInfo.remoteLogic);
        stationWindow.transport.SetStationStorage(station.id, index, station.storage[index].itemId, station.storage[index].max, station.storage[index].localLogic, remoteLog, GameMain.mainPlayer.package);
        collectionPopupRect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Losing focus can swallow the mouse-up, so any split in progress is cancelled here instead of
    /// being left open with `insplit` still set.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            this.insplit = false;
            if (UIRoot.instance != null)
            {
                UIRoot.instance.uiGame.CloseGridSplit();
            }
        }
    }
}
