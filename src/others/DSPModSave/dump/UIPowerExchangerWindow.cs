/*
 * Drives the inspection window for one power exchanger on the local planet's factory, showing its
 * charge, flow direction, power rate, item slot counts and mode, and letting the player move items
 * in and out of its two slots. `_OnOpen` caches the factory, power system and player, and
 * subscribes the click and item-transfer handlers; `_OnClose` unsubscribes the same handlers and
 * clears those references. `_OnUpdate` re-reads the exchanger from `excPool` every frame and
 * closes the window once the id is zero, the pool slot holds a different id, or the power network
 * is missing. Setting `exchangerId` refreshes the title only while the window is active, so
 * `_OnOpen` calls the refresh itself.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIPowerExchangerWindow : ManualBehaviour
{
    public int exchangerId
    {
        get
        {
            return this._exchangerId;
        }
        set
        {
            if (this._exchangerId != value)
            {
                this._exchangerId = value;
                // Runs only on a real change; assigning the current id again does not refresh the
                // title.
                this.OnExchangerIdChange();
            }
        }
    }

    protected override void _OnCreate()
    {
        // The embedded power network panel follows this window's lifecycle: create, init, open,
        // update, close, free and destroy are each forwarded to it.
        this.powerNetworkDesc._Create();
    }

    protected override void _OnDestroy()
    {
        this.powerNetworkDesc._Destroy();
    }

    protected override bool _OnInit()
    {
        // Both builders are reused every frame as targets of `WriteKMG` in `_OnUpdate`, so no new
        // string builder is made per update.
        this.sb1 = new StringBuilder("         W", 12);
        this.sb2 = new StringBuilder("         W", 12);
        // Records the layout positions of the two transition arrows so `_OnUpdate` can swap them
        // to show the reverse direction and restore them later.
        this.transition0Pos = this.transition0.anchoredPosition;
        this.transition1Pos = this.transition1.anchoredPosition;
        this.powerNetworkDesc._Init(this.data);
        return true;
    }

    protected override void _OnFree()
    {
        this.powerNetworkDesc._Free();
        this.transition0Pos = Vector2.zero;
        this.transition1Pos = Vector2.zero;
    }

    protected override void _OnOpen()
    {
        // Without a local planet factory there is no power system to read, so the window closes at
        // once.
        if (GameMain.localPlanet == null || GameMain.localPlanet.factory == null)
        {
            this._Close();
            return;
        }
        this.factory = GameMain.localPlanet.factory;
        this.powerSystem = this.factory.powerSystem;
        this.player = GameMain.mainPlayer;
        // The pool is indexed by exchanger id; a slot whose stored id differs is treated as not
        // holding this exchanger.
        PowerExchangerComponent powerExchangerComponent = this.powerSystem.excPool[this.exchangerId];
        if (powerExchangerComponent.id != this.exchangerId)
        {
            return;
        }
        // The slot buttons carry the empty and full item ids as their data, which
        // `OnEmptyOrFullUIButtonClick` receives as `itemId`.
        this.emptyUIButton.data = powerExchangerComponent.emptyId;
        this.fullUIButton.data = powerExchangerComponent.fullId;
        this.emptyUIButton.onClick += this.OnEmptyOrFullUIButtonClick;
        this.fullUIButton.onClick += this.OnEmptyOrFullUIButtonClick;
        this.exchangerMode1UIButton.onClick += this.OnModeButtonClick;
        this.exchangerMode2UIButton.onClick += this.OnModeButtonClick;
        this.exchangerMode3UIButton.onClick += this.OnModeButtonClick;
        // Called explicitly because the id setter may have fired while the window was inactive,
        // when `OnExchangerIdChange` returns early and sets no title.
        this.OnExchangerIdChange();
        this.powerNetworkDesc._Open();
        // Item transfers the player starts while this window is open are routed to the same slot
        // logic as a button click.
        this.player.onIntendToTransferItems += this.OnPlayerIntendToTransferItems;
        base.transform.SetAsLastSibling();
    }

    protected override void _OnClose()
    {
        if (this.player != null)
        {
            this.player.onIntendToTransferItems -= this.OnPlayerIntendToTransferItems;
        }
        this.powerNetworkDesc._Close();
        // If the player is still inspecting the entity that owns this exchanger, the inspection is
        // dropped so it ends together with the window.
        if (this.exchangerId != 0)
        {
            PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
            if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity && this.factory.entityPool[actionInspect.inspectId].powerExcId == this.exchangerId)
            {
                actionInspect.InspectNothing();
            }
        }
        // Clears the tooltip item ids and button data, then drops the cached references; the
        // handlers subscribed in `_OnOpen` are removed in matching pairs.
        this.emptyUIButton.tips.itemId = 0;
        this.fullUIButton.tips.itemId = 0;
        this.exchangerId = 0;
        this.player = null;
        this.powerSystem = null;
        this.factory = null;
        this.emptyUIButton.data = 0;
        this.fullUIButton.data = 0;
        this.emptyUIButton.onClick -= this.OnEmptyOrFullUIButtonClick;
        this.fullUIButton.onClick -= this.OnEmptyOrFullUIButtonClick;
        this.exchangerMode1UIButton.onClick -= this.OnModeButtonClick;
        this.exchangerMode2UIButton.onClick -= this.OnModeButtonClick;
        this.exchangerMode3UIButton.onClick -= this.OnModeButtonClick;
    }

    protected override void _OnUpdate()
    {
        bool flag = this.exchangerId == 0 || this.factory == null;
        if (flag)
        {
            this._Close();
        }
        else
        {
            PowerExchangerComponent powerExchangerComponent = this.powerSystem.excPool[this.exchangerId];
            bool flag2 = powerExchangerComponent.id != this.exchangerId;
            if (flag2)
            {
                this._Close();
            }
            else
            {
                // The exchanger's `networkId` selects its network; a null network closes the
                // window rather than updating the panel.
                PowerNetwork powerNetwork = this.powerSystem.netPool[powerExchangerComponent.networkId];
                this.powerNetworkDesc.powerNetwork = powerNetwork;
                Assert.NotNull(powerNetwork);
                bool flag3 = powerNetwork == null;
                if (flag3)
                {
                    this._Close();
                }
                else
                {
                    this.powerNetworkDesc._Update();
                // Fill ratio of the internal pool, computed in double; for example 300 of 1200
                // energy fills every progress image to 0.25.
                float amount = (float)((double)powerExchangerComponent.curPoolEnergy / (double)powerExchangerComponent.poolMaxEnergy);
                Image[] array = this.progressImages;
                for (int i = 0; i < array.Length; i++)
                {
                    array[i].fillAmount = amount;
                }
                bool flag4 = powerExchangerComponent.state == -1f;
                bool flag5 = powerExchangerComponent.state == 0f;
                bool flag6 = powerExchangerComponent.state == 1f;
                bool flag7 = powerExchangerComponent.targetState == -1f;
                bool flag8 = powerExchangerComponent.targetState == 0f;
                bool flag9 = powerExchangerComponent.targetState == 1f;
                // Branch order sets priority: a -1 in either the current or the target state wins,
                // then 0, then 1. For state 1 with target -1, the arrows show the -1 layout.
                bool flag10 = flag4 || flag7;
                if (flag10)
                {
                    // The -1 direction uses the recorded positions and shows both arrows, enabling
                    // them only when both are hidden.
                    this.transition0.anchoredPosition = this.transition0Pos;
                    this.transition1.anchoredPosition = this.transition1Pos;
                    bool flag11 = !this.transition0.gameObject.activeSelf && !this.transition1.gameObject.activeSelf;
                    if (flag11)
                    {
                        this.transition0.gameObject.SetActive(true);
                        this.transition1.gameObject.SetActive(true);
                    }
                }
                else
                {
                    bool flag12 = flag5 || flag8;
                    if (flag12)
                    {
                        // Mode 0 hides both arrows, disabling them only when both are shown.
                        bool flag13 = this.transition0.gameObject.activeSelf && this.transition1.gameObject.activeSelf;
                        if (flag13)
                        {
                            this.transition0.gameObject.SetActive(false);
                            this.transition1.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        bool flag14 = flag6 || flag9;
                        if (flag14)
                        {
                            // Mode 1 swaps the two recorded positions, which reverses the arrows'
                            // visual order.
                            this.transition0.anchoredPosition = this.transition1Pos;
                            this.transition1.anchoredPosition = this.transition0Pos;
                            bool flag15 = !this.transition0.gameObject.activeSelf && !this.transition1.gameObject.activeSelf;
                            if (flag15)
                            {
                                this.transition0.gameObject.SetActive(true);
                                this.transition1.gameObject.SetActive(true);
                            }
                        }
                    }
                }
                float num = 0f;
                float num2 = 0f;
                // Picks the marquee arrow index from pool fullness. State 1 uses fullness times 6,
                // state -1 uses emptiness times 6, and state 0 keeps 0. For example, state 1 at
                // 50% gives 3.0, so arrow 3 is lit.
                bool flag16 = flag6;
                if (flag16)
                {
                    num = (float)powerExchangerComponent.curPoolEnergy / (float)powerExchangerComponent.poolMaxEnergy * 6f;
                }
                else
                {
                    bool flag17 = flag4;
                    if (flag17)
                    {
                        num = (1f - (float)powerExchangerComponent.curPoolEnergy / (float)powerExchangerComponent.poolMaxEnergy) * 6f;
                    }
                }
                // Power rate as per-tick energy times 60, relative to pool capacity; the lit arrow
                // and the normal text colour both need this above 0.1.
                num2 = (float)powerExchangerComponent.curEnergyPerTick * 60f / (float)powerExchangerComponent.poolMaxEnergy;
                int num3 = (int)num;
                for (int j = 0; j < this.speedArrows.Length; j++)
                {
                    this.speedArrows[j].color = ((j == num3 && num2 > 0.1f) ? this.marqueeOnColor : this.marqueeOffColor);
                }
                // The first text shows the current rate and the second the rated rate, each
                // per-tick energy times 60, formatted with a K/M/G suffix in 8 characters.
                StringBuilderUtility.WriteKMG(this.sb1, 8, powerExchangerComponent.curEnergyPerTick * 60L, true);
                StringBuilderUtility.WriteKMG(this.sb2, 8, powerExchangerComponent.energyPerTick * 60L, true);
                this.powerTextValue1.text = this.sb1.ToString();
                this.powerTextValue2.text = this.sb2.ToString();
                bool flag18 = num2 > 0.1f;
                if (flag18)
                {
                    this.powerTextValue1.color = this.powerNormalColor;
                    this.powerTextValue2.color = this.powerNormalColor;
                }
                else
                {
                    this.powerTextValue1.color = this.powerLowColor;
                    this.powerTextValue2.color = this.powerLowColor;
                }
                // A null prototype, such as for item id 0, leaves the tooltip id at 0 and the icon
                // empty.
                ItemProto itemProto = LDB.items.Select(powerExchangerComponent.emptyId);
                ItemProto itemProto2 = LDB.items.Select(powerExchangerComponent.fullId);
                this.emptyUIButton.tips.itemId = ((itemProto == null) ? 0 : itemProto.ID);
                this.fullUIButton.tips.itemId = ((itemProto2 == null) ? 0 : itemProto2.ID);
                this.emptyCountText.text = powerExchangerComponent.emptyCount.ToString();
                this.fullCountText.text = powerExchangerComponent.fullCount.ToString();
                this.emptyIcon.sprite = ((itemProto == null) ? null : itemProto.iconSprite);
                this.fullIcon.sprite = ((itemProto2 == null) ? null : itemProto2.iconSprite);
                bool flag19;
                bool flag20;
                bool flag21;
                // Each button is highlighted when either state or target matches its mode: button
                // 1 for -1, button 2 for 0, button 3 for 1. Two buttons light when the states
                // differ, but the tap colour takes the first match in that order.
                this.exchangerMode1UIButton.highlighted = (flag19 = (flag4 || flag7));
                this.exchangerMode2UIButton.highlighted = (flag20 = (flag5 || flag8));
                this.exchangerMode3UIButton.highlighted = (flag21 = (flag6 || flag9));
                bool flag22 = flag19;
                if (flag22)
                {
                    this.tap.color = this.mode1TapColor;
                }
                else
                {
                    bool flag23 = flag20;
                    if (flag23)
                    {
                        this.tap.color = this.mode2TapColor;
                    }
                    else
                    {
                        bool flag24 = flag21;
                        if (flag24)
                        {
                            this.tap.color = this.mode3TapColor;
                        }
                    }
                }
                // The warnings show once a slot holds 20 or more, the same limit the deposit logic
                // fills up to.
                this.emptyCountWarning.gameObject.SetActive(powerExchangerComponent.emptyCount >= 20);
                this.fullCountWarning.gameObject.SetActive(powerExchangerComponent.fullCount >= 20);
            }
            }
        }
    }

    private void OnExchangerIdChange()
    {
        // While the window is inactive the change is only stored; `_OnOpen` applies it later.
        if (!this.active)
        {
            return;
        }
        bool flag = this.exchangerId == 0 || this.factory == null;
        if (flag)
        {
            this._Close();
        }
        else
        {
            PowerExchangerComponent powerExchangerComponent = this.powerSystem.excPool[this.exchangerId];
            bool flag2 = powerExchangerComponent.id != this.exchangerId;
            if (flag2)
            {
                this._Close();
            }
            else
            {
                // The title comes from the prototype of the entity that owns the exchanger, looked
                // up through `entityId`.
                ItemProto itemProto = LDB.items.Select((int)this.factory.entityPool[powerExchangerComponent.entityId].protoId);
                this.titleText.text = itemProto.name;
            }
        }
    }

    /// <summary>
    /// `itemId` is the item id from the clicked slot button's data, or the id passed with a player
    /// transfer. What happens depends on what the player holds in hand.
    /// </summary>
    public void OnEmptyOrFullUIButtonClick(int itemId)
    {
        if (this.exchangerId == 0 || this.factory == null || this.player == null)
        {
            return;
        }
        PowerExchangerComponent powerExchangerComponent = this.powerSystem.excPool[this.exchangerId];
        if (powerExchangerComponent.id != this.exchangerId)
        {
            return;
        }
        // A hand with an item id but zero count is cleared and nothing else happens.
        if (this.player.inhandItemId > 0 && this.player.inhandItemCount == 0)
        {
            this.player.SetHandItems(0, 0, 0);
        }
        else if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0)
        {
            // Deposits are accepted only into the slot whose item matches the held item.
            if (this.player.inhandItemId != itemId)
            {
                return;
            }
            // Each slot is filled up to 20; an over-full slot clamps to 0 free space. For example,
            // holding 15 with 12 in the slot gives space 8, so the slot reaches 20 and 7 stay in
            // hand.
            int freeSpace = 0;
            if (itemId == powerExchangerComponent.emptyId)
            {
                freeSpace = 20 - powerExchangerComponent.emptyCount;
            }
            else if (itemId == powerExchangerComponent.fullId)
            {
                freeSpace = 20 - powerExchangerComponent.fullCount;
            }
            if (freeSpace < 0)
            {
                freeSpace = 0;
            }
            int count = (this.player.inhandItemCount < freeSpace) ? this.player.inhandItemCount : freeSpace;
            if (count <= 0)
            {
                // Shows a translated "full" tip when nothing fits.
                UIRealtimeTip.Popup("栏位已满".Translate(), true, 0);
                return;
            }
            if (itemId == powerExchangerComponent.emptyId)
            {
                // Writes through the pool array because the component copied at the top of the
                // method would not change the stored one.
                this.powerSystem.excPool[this.exchangerId].SetEmptyCount(count + powerExchangerComponent.emptyCount);
            }
            else if (itemId == powerExchangerComponent.fullId)
            {
                this.powerSystem.excPool[this.exchangerId].SetFullCount(count + powerExchangerComponent.fullCount);
            }
            this.player.AddHandItemCount_Unsafe(-count);
            // An emptied hand is reset to no item and zero count.
            if (this.player.inhandItemCount <= 0)
            {
                this.player.SetHandItemId_Unsafe(0);
                this.player.SetHandItemCount_Unsafe(0);
            }
        }
        else if (this.player.inhandItemId == 0 && this.player.inhandItemCount == 0)
        {
            // With an empty hand, the click takes the whole content of the matching slot.
            if (itemId != powerExchangerComponent.emptyId && itemId != powerExchangerComponent.fullId)
            {
                return;
            }
            int count = (itemId == powerExchangerComponent.emptyId) ? powerExchangerComponent.emptyCount : powerExchangerComponent.fullCount;
            // Holding control or shift sends the items to the player's package. Whatever does not
            // fit goes to the hand, and a translated tip is shown.
            if (VFInput.control || VFInput.shift)
            {
                int added = this.player.package.AddItemStacked(itemId, count);
                if (added < count)
                {
                    this.player.SetHandItemId_Unsafe(itemId);
                    this.player.SetHandItemCount_Unsafe(count - added);
                    UIRealtimeTip.Popup("背包已满".Translate(), true, 0);
                }
                UIItemup.Up(itemId, added);
            }
            else
            {
                this.player.SetHandItemId_Unsafe(itemId);
                this.player.SetHandItemCount_Unsafe(count);
            }
            // The slot is emptied in every case, since all of its items went to the hand or the
            // package.
            if (itemId == powerExchangerComponent.emptyId)
            {
                this.powerSystem.excPool[this.exchangerId].SetEmptyCount(0);
            }
            else if (itemId == powerExchangerComponent.fullId)
            {
                this.powerSystem.excPool[this.exchangerId].SetFullCount(0);
            }
        }
    }

    public void OnPlayerIntendToTransferItems(int _itemId, int _itemCount)
    {
        // The transfer count is ignored; the call acts as a click on the slot for that item.
        this.OnEmptyOrFullUIButtonClick(_itemId);
    }

    public void OnModeButtonClick(int targetState)
    {
        // Sets only the target state; `_OnUpdate` reflects it through the highlighted button, tap
        // colour and arrows.
        this.powerSystem.excPool[this.exchangerId].targetState = targetState;
    }

    [SerializeField]
    private UIPowerNetworkDesc powerNetworkDesc;

    [SerializeField]
    private Text titleText;

    [SerializeField]
    private Image tap;

    [SerializeField]
    private Text emptyCountText;

    [SerializeField]
    private Text fullCountText;

    [SerializeField]
    private UIButton exchangerMode1UIButton;

    [SerializeField]
    private UIButton exchangerMode2UIButton;

    [SerializeField]
    private UIButton exchangerMode3UIButton;

    [SerializeField]
    private RectTransform transition0;

    [SerializeField]
    private RectTransform transition1;

    [SerializeField]
    private Image[] progressImages;

    [SerializeField]
    private Text powerTextValue1;

    [SerializeField]
    private Text powerTextValue2;

    [SerializeField]
    private Image[] speedArrows;

    [SerializeField]
    private UIButton emptyUIButton;

    [SerializeField]
    private UIButton fullUIButton;

    [SerializeField]
    private Image emptyCountWarning;

    [SerializeField]
    private Image fullCountWarning;

    [SerializeField]
    private Image emptyIcon;

    [SerializeField]
    private Image fullIcon;

    [SerializeField]
    private Color marqueeOnColor;

    [SerializeField]
    private Color marqueeOffColor;

    [SerializeField]
    private Color mode1TapColor;

    [SerializeField]
    private Color mode2TapColor;

    [SerializeField]
    private Color mode3TapColor;

    [SerializeField]
    private Color powerNormalColor;

    [SerializeField]
    private Color powerLowColor;

    /// <summary>
    /// Set in `_OnOpen` from the local planet and nulled in `_OnClose`; the handlers use a null
    /// value as "window not bound".
    /// </summary>
    public PlanetFactory factory;

    public PowerSystem powerSystem;

    public Player player;

    /// <summary>
    /// Backing value for `exchangerId`; 0 means no exchanger and makes `_OnUpdate` close the
    /// window.
    /// </summary>
    private int _exchangerId;

    private StringBuilder sb1;

    private StringBuilder sb2;

    /// <summary>
    /// Recorded in `_OnInit` and zeroed in `_OnFree`; mode 1 swaps these two positions between the
    /// arrows.
    /// </summary>
    private Vector2 transition0Pos;

    private Vector2 transition1Pos;
}
