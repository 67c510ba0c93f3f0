/*
 * Shows the inspection window for one assembler in the local planet's factory. Setting assemblerId
 * binds the window to an entry of factorySystem.assemblerPool, and every _OnUpdate re-reads that
 * entry to show power draw, recipe, products, speed, progress arrows and a status line. Input
 * buffers are mirrored into a private filtered StorageComponent shown by servingBox: edits in that
 * grid are written back to the assembler's served counts through its change event, and the update
 * loop copies the factory's counts back into the grid. Every handler first checks for a nonzero
 * id, a bound factory and a pool slot that still carries that id, and otherwise returns or closes
 * the window.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIAssemblerWindow : ManualBehaviour
{
    [SerializeField]
    private RectTransform windowTrans;
    [SerializeField]
    private UnityEngine.UI.Text titleText;
    [SerializeField]
    private UnityEngine.UI.Image powerIcon;
    [SerializeField]
    private UnityEngine.UI.Text powerText;
    [SerializeField]
    private UnityEngine.UI.Text stateText;
    [SerializeField]
    private UIStorageGrid playerInventory;
    [SerializeField]
    private RectTransform recipeGroup;
    [SerializeField]
    private RectTransform produceGroup;
    [SerializeField]
    private UIButton recipeButton;
    [SerializeField]
    private UIButton productButton0;
    [SerializeField]
    private UIButton productButton1;
    [SerializeField]
    private UIButton resetButton;
    [SerializeField]
    private UIButton copyButton;
    [SerializeField]
    private UIButton pasteButton;
    [SerializeField]
    private UnityEngine.UI.Image productProgress0;
    [SerializeField]
    private UnityEngine.UI.Image productProgress1;
    [SerializeField]
    private UnityEngine.UI.Image productIcon0;
    [SerializeField]
    private UnityEngine.UI.Image productIcon1;
    [SerializeField]
    private UnityEngine.UI.Text productCountText0;
    [SerializeField]
    private UnityEngine.UI.Text productCountText1;
    [SerializeField]
    private RectTransform productGroup;
    [SerializeField]
    private RectTransform speedGroup;
    [SerializeField]
    private RectTransform servingGroup;
    [SerializeField]
    private UIStorageGrid servingBox;
    [SerializeField]
    private UnityEngine.UI.Image[] speedArrows;
    [SerializeField]
    private UnityEngine.UI.Text speedText;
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
    private Color marqueeOnColor;
    [SerializeField]
    private Color marqueeOffColor;
    /// <summary>
    /// Backing field for assemblerId; _OnClose clears it directly so that closing does not run
    /// OnAssemblerIdChange again.
    /// </summary>
    private int _assemblerId;
    /// <summary>
    /// Recipe id the serving grid was last built for; _OnUpdate rebuilds the grid whenever the
    /// assembler's recipe differs from it. FreeServingBox resets it to 0, so an assembler with no
    /// recipe matches and is not rebuilt every frame.
    /// </summary>
    private int servingBoxRecipeId;
    /// <summary>
    /// The setter always calls OnAssemblerIdChange, even when the value is the same, which rebinds
    /// the title and serving grid or closes the window if the id is invalid.
    /// </summary>
    public int assemblerId
    {
        get
        {
            return this._assemblerId;
        }
        set
        {
            this._assemblerId = value;
            this.OnAssemblerIdChange();
        }
    }
    /// <summary>
    /// Bound in _OnOpen from the local planet and cleared in _OnClose; the handlers treat a null
    /// factory as nothing to show.
    /// </summary>
    public PlanetFactory factory;
    public FactorySystem factorySystem;
    public PowerSystem powerSystem;
    public Player player;
    /// <summary>
    /// Backing storage for servingBox; it exists only while a recipe with inputs is set, and its
    /// slot i mirrors served[i] of the assembler.
    /// </summary>
    private StorageComponent servingStorage;
    /// <summary>
    /// Reusable power label text, filled in place by _OnUpdate instead of building a new string
    /// every frame.
    /// </summary>
    private System.Text.StringBuilder powerServedSB;
    protected override void _OnCreate()
    {
        this.playerInventory._Create();
        this.servingBox._Create();
    }
    protected override void _OnDestroy()
    {
        this.playerInventory._Destroy();
        this.servingBox._Destroy();
    }
    protected override bool _OnInit()
    {
        // _OnUpdate writes the power value and the percentage into this fixed template through
        // StringBuilderUtility.
        powerServedSB = new System.Text.StringBuilder("         W     %", 20);
        return true;
    }
    protected override void _OnFree()
    {
        // The serving grid is closed and freed here as well as in FreeServingBox, so nothing stays
        // bound when the window is released.
        servingBox._Close();
        servingBox._Free();
    }
    protected override void _OnRegEvent()
    {
        // Each listener added here has a matching RemoveListener in _OnUnregEvent; adding one
        // without the other would leave a handler attached.
        recipeButton.button.onClick.AddListener(OnSelectRecipeClick);
        productButton0.button.onClick.AddListener(this.OnProductIcon0Click);
        productButton1.button.onClick.AddListener(this.OnProductIcon1Click);
        resetButton.button.onClick.AddListener(this.OnRecipeResetClick);
        copyButton.button.onClick.AddListener(this.OnCopyClick);
        pasteButton.button.onClick.AddListener(this.OnPasteClick);
    }
    protected override void _OnUnregEvent()
    {
        recipeButton.button.onClick.RemoveListener(OnSelectRecipeClick);
        productButton0.button.onClick.RemoveListener(this.OnProductIcon0Click);
        productButton1.button.onClick.RemoveListener(this.OnProductIcon1Click);
        resetButton.button.onClick.RemoveListener(this.OnRecipeResetClick);
        copyButton.button.onClick.RemoveListener(this.OnCopyClick);
        pasteButton.button.onClick.RemoveListener(this.OnPasteClick);
    }
    protected override void _OnOpen()
    {
        // Binds only when the local planet has a factory; otherwise factory stays null and the
        // first _OnUpdate closes the window.
        if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
        {
            this.factory = GameMain.localPlanet.factory;
            this.factorySystem = this.factory.factorySystem;
            this.powerSystem = this.factory.powerSystem;
            this.player = GameMain.mainPlayer;
            // Clears the player's hand items before the inventory grid is opened.
            this.player.SetHandItems(0, 0, 0);
            this.playerInventory._Init(this.player.package);
            this.playerInventory._Open();
            // Must come after factory, factorySystem and player are set, because
            // OnAssemblerIdChange closes the window while factory is null.
            this.OnAssemblerIdChange();
        }
        // Moves the window to the end of its siblings so it draws above the others.
        base.transform.SetAsLastSibling();
    }
    protected override void _OnClose()
    {
        if (UIRecipePicker.isOpened)
        {
            UIRecipePicker.Close();
        }
        // If the player is still inspecting this assembler's entity, the inspect target is
        // cleared, so closing the window also ends that inspection.
        if (this.assemblerId != 0)
        {
            PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
            if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity && this.factory.entityPool[actionInspect.inspectId].assemblerId == this.assemblerId)
            {
                actionInspect.InspectNothing();
            }
        }
        this.playerInventory._Close();
        this.playerInventory._Free();
        // Drops the serving storage and its change handler before the factory references are
        // nulled below.
        this.FreeServingBox();
        this.resetButton.button.interactable = false;
        // Writes the backing field, not assemblerId, so the setter does not call
        // OnAssemblerIdChange, which would try to close the window again.
        this._assemblerId = 0;
        this.factory = null;
        this.factorySystem = null;
        this.powerSystem = null;
        this.player = null;
    }
    private void OnAssemblerIdChange()
    {
        // Ignored while the window is inactive; _OnOpen calls this again once the factory is
        // bound.
        if (!this.active)
        {
            return;
        }
        if (this.assemblerId == 0 || this.factory == null)
        {
            this._Close();
            return;
        }
        // A slot whose id no longer equals assemblerId is treated as not belonging to this
        // assembler, and the window closes.
        AssemblerComponent assemblerComponent = this.factorySystem.assemblerPool[this.assemblerId];
        if (assemblerComponent.id != this.assemblerId)
        {
            this._Close();
            return;
        }
        // Closes an open recipe picker, because its callback uses the current assemblerId and
        // would otherwise apply a pick to the newly bound assembler.
        if (UIRecipePicker.isOpened)
        {
            UIRecipePicker.Close();
        }
        // The title is the name of the item proto of the assembler's entity.
        ItemProto itemProto = LDB.items.Select((int)this.factory.entityPool[assemblerComponent.entityId].protoId);
        this.titleText.text = itemProto.name;
        this.OnServingBoxChange();
    }
    private void FreeServingBox()
    {
        if (this.servingStorage != null)
        {
            this.servingStorage.onStorageChange -= this.OnManualServingContentChange;
            this.servingStorage.Free();
            this.servingStorage = null;
        }
        this.servingBox._Free();
        this.servingBoxRecipeId = 0;
    }
    /// <summary>
    /// Change handler of servingStorage: copies each grid slot count back into served of the pooled
    /// assembler, so items the player puts into or takes out of the serving grid change the
    /// factory's input buffers. Nothing is written when the window is unbound, the slot is stale,
    /// there is no recipe, no inputs or no storage.
    /// </summary>
    public void OnManualServingContentChange()
    {
        if (this.assemblerId == 0 || this.factory == null)
        {
            return;
        }
        AssemblerComponent assemblerComponent = this.factorySystem.assemblerPool[this.assemblerId];
        if (assemblerComponent.id != this.assemblerId)
        {
            return;
        }
        if (assemblerComponent.recipeId == 0)
        {
            return;
        }
        int num = assemblerComponent.served.Length;
        if (num == 0)
        {
            return;
        }
        if (this.servingStorage == null)
        {
            return;
        }
        for (int i = 0; i < num; i++)
        {
            // Writes through the pool entry; slot i lines up with served[i] because
            // OnServingBoxChange built one slot per served entry in the same order.
            this.factorySystem.assemblerPool[this.assemblerId].served[i] = this.servingStorage.grids[i].count;
        }
    }
    private void OnServingBoxChange()
    {
        // Always starts from a freed grid, so calling this again rebuilds the storage rather than
        // adding a second storage and handler.
        this.FreeServingBox();
        if (this.assemblerId == 0 || this.factory == null)
        {
            return;
        }
        AssemblerComponent assemblerComponent = this.factorySystem.assemblerPool[this.assemblerId];
        if (assemblerComponent.id != this.assemblerId)
        {
            return;
        }
        // Reset is enabled only while a recipe is set; recipeId 0 disables it.
        this.resetButton.button.interactable = (assemblerComponent.recipeId > 0);
        if (assemblerComponent.recipeId > 0)
        {
            int num = assemblerComponent.served.Length;
            if (num > 0)
            {
                // One slot per input of the recipe; for example, three inputs give a three-slot,
                // three-column grid.
                this.servingStorage = new StorageComponent(num);
                this.servingStorage.onStorageChange += this.OnManualServingContentChange;
                this.servingStorage.type = EStorageType.Filtered;
                for (int i = 0; i < num; i++)
                {
                    // Each slot is filtered to its required item with a limit of 20 times the
                    // per-craft count, so a recipe needing 2 of an item allows 40; the count
                    // starts at the assembler's current served value.
                    this.servingStorage.SetFilter(i, assemblerComponent.requires[i], assemblerComponent.requireCounts[i] * 20);
                    this.servingStorage.grids[i].count = assemblerComponent.served[i];
                }
                this.servingBox.colCount = num;
                this.servingBox._Init(this.servingStorage);
                this.servingBox._Open();
                this.servingBox.OnStorageContentChanged();
                // Recorded only after a grid was built; with a recipe but no inputs it stays 0.
                this.servingBoxRecipeId = assemblerComponent.recipeId;
            }
        }
    }
    /// <summary>
    /// Runs every frame: validates the binding, rebuilds the serving grid on a recipe change, then
    /// refreshes power, layout, products, serving counts, speed, progress and status from the
    /// pooled assembler.
    /// </summary>
    protected override void _OnUpdate()
    {
        if (this.assemblerId == 0 || this.factory == null)
        {
            this._Close();
            return;
        }
        AssemblerComponent assemblerComponent = this.factorySystem.assemblerPool[this.assemblerId];
        if (assemblerComponent.id != this.assemblerId)
        {
            this._Close();
            return;
        }
        if (assemblerComponent.recipeId != this.servingBoxRecipeId)
        {
            Debug.Log("serving box change");
            this.OnServingBoxChange();
        }
        // Paste is shown only while the factory reports it can paste onto this entity.
        this.pasteButton.gameObject.SetActive(this.factory.CanPasteEntitySetting((int)assemblerComponent.entityId));
        // Height follows the inventory rows: 6 rows give 6 * 50 + 220 = 520.
        this.windowTrans.sizeDelta = new Vector2(this.windowTrans.sizeDelta.x, (float)(this.playerInventory.rowCount * 50 + 220));
        PowerConsumerComponent powerConsumerComponent = this.powerSystem.consumerPool[(int)assemblerComponent.pcId];
        int num = powerConsumerComponent.networkId;
        PowerNetwork powerNetwork = this.powerSystem.netPool[num];
        // num2 is the network's consumer ratio, or 0 when the consumer has no network (networkId
        // 0) or the slot is null. It drives the power line, speed, arrows and status below.
        float num2 = (powerNetwork != null && num > 0) ? ((float)powerNetwork.consumerRatio) : 0f;
        double num3 = (double)powerConsumerComponent.requiredEnergy * 60.0;
        // Drawn power is requiredEnergy * 60 * ratio; for example, requiredEnergy 5000 at ratio
        // 0.5 gives 150000.
        long num4 = (long)(num3 * (double)num2);
        StringBuilderUtility.WriteKMG(powerServedSB, 8, num4, false);
        StringBuilderUtility.WriteUInt(powerServedSB, 12, 3, (uint)(num2 * 100f), 1, ' ');

        // A ratio of exactly 1 uses the normal colors and above 0.1 the low colors with the same
        // text; at 0.1 or below the numbers are replaced by a translated label and the icon is
        // hidden.
        if (num2 == 1f)
        {
            this.powerText.text = powerServedSB.ToString();
            this.powerIcon.color = this.powerNormalIconColor;
            this.powerText.color = this.powerNormalColor;
        }
        else if (num2 > 0.1f)
        {
            this.powerText.text = powerServedSB.ToString();
            this.powerIcon.color = this.powerLowIconColor;
            this.powerText.color = this.powerLowColor;
        }
        else
        {
            this.powerText.text = "未供电".Translate();
            this.powerIcon.color = Color.clear;
            this.powerText.color = this.powerOffColor;
        }
        // With no recipe, the recipe chooser shows, the production panel hides, the state uses the
        // idle color and both product tooltips are cleared.
        if (assemblerComponent.recipeId == 0)
        {
            this.recipeGroup.gameObject.SetActive(true);
            this.produceGroup.gameObject.SetActive(false);
            this.stateText.text = "待机".Translate();
            this.stateText.color = this.idleColor;
            this.productButton0.tips.itemId = 0;
            this.productButton1.tips.itemId = 0;
        }
        else
        {
            this.recipeGroup.gameObject.SetActive(false);
            this.produceGroup.gameObject.SetActive(true);
            // One-product layout: a 64-wide group with the speed panel at x 80 and the serving
            // panel at x 160; the second product's widgets are hidden.
            if (assemblerComponent.products.Length == 1)
            {
                ItemProto itemProto = LDB.items.Select((int)assemblerComponent.products[0]);
                this.productIcon0.sprite = ((itemProto == null) ? null : itemProto.iconSprite);
                this.productCountText0.text = assemblerComponent.produced[0].ToString();
                this.productButton0.tips.itemId = assemblerComponent.products[0];
                this.productButton0.tips.corner = 2;
                this.productButton0.tips.delay = 0.2f;
                this.productGroup.sizeDelta = new Vector2(64f, 64f);
                this.speedGroup.anchoredPosition = new Vector2(80f, this.speedGroup.anchoredPosition.y);
                this.servingGroup.anchoredPosition = new Vector2(160f, this.speedGroup.anchoredPosition.y);
                // Taking products is possible only while some are stored.
                this.productButton0.button.interactable = (assemblerComponent.produced[0] > 0);
                this.productProgress1.gameObject.SetActive(false);
                this.productIcon1.gameObject.SetActive(false);
                this.productCountText1.gameObject.SetActive(false);
            }
            else if (assemblerComponent.products.Length > 1)
            {
                ItemProto itemProto2 = LDB.items.Select((int)assemblerComponent.products[0]);
                ItemProto itemProto3 = LDB.items.Select((int)assemblerComponent.products[1]);
                this.productIcon0.sprite = ((itemProto2 == null) ? null : itemProto2.iconSprite);
                this.productIcon1.sprite = ((itemProto3 == null) ? null : itemProto3.iconSprite);
                this.productButton0.tips.itemId = assemblerComponent.products[0];
                this.productButton0.tips.corner = 2;
                this.productButton0.tips.delay = 0.2f;
                this.productButton1.tips.itemId = assemblerComponent.products[1];
                this.productButton1.tips.corner = 2;
                this.productButton1.tips.delay = 0.2f;
                this.productCountText0.text = assemblerComponent.produced[0].ToString();
                this.productCountText1.text = assemblerComponent.produced[1].ToString();
                this.productGroup.sizeDelta = new Vector2(128f, 64f);
                this.speedGroup.anchoredPosition = new Vector2(144f, this.speedGroup.anchoredPosition.y);
                this.servingGroup.anchoredPosition = new Vector2(224f, this.speedGroup.anchoredPosition.y);
                this.productButton0.button.interactable = (assemblerComponent.produced[0] > 0);
                this.productButton1.button.interactable = (assemblerComponent.produced[1] > 0);
                this.productProgress1.gameObject.SetActive(true);
                this.productIcon1.gameObject.SetActive(true);
                this.productCountText1.gameObject.SetActive(true);
            }
            // Copies the factory's current input state into the serving grid each frame, so
            // changes made outside the window show up without a rebuild.
            int num5 = assemblerComponent.served.Length;
            if (num5 > 0 && this.servingStorage != null)
            {
                for (int i = 0; i < num5; i++)
                {
                    this.servingStorage.grids[i].filter = assemblerComponent.requires[i];
                    this.servingStorage.grids[i].itemId = assemblerComponent.requires[i];
                    this.servingStorage.grids[i].stackSize = assemblerComponent.requireCounts[i] * 20;
                    this.servingStorage.grids[i].count = assemblerComponent.served[i];
                }
                this.servingBox.OnStorageContentChanged();
            }
            // timeSpend / 600000 gives the craft time used here: timeSpend 600000 gives 1, so 60 /
            // 1 = 60 crafts per minute before scaling.
            float num6 = (float)(assemblerComponent.timeSpend / 600000.0);
            float num7 = 60f / num6;
            // The scale is speed * 0.0001 * power ratio; speed 10000 at full power gives 1.0 and
            // shows 60.0. It is forced to 0 while the assembler is not replicating or is
            // outputting.
            float num8 = (float)(0.0001 * (double)assemblerComponent.speed * (double)num2);
            if (!assemblerComponent.replicating || assemblerComponent.outputing)
            {
                num8 = 0f;
            }
            num7 *= num8;
            this.speedText.text = num7.ToString("0.0") + "每分钟".Translate();
            // Fraction of the current craft, clamped to 0..1 and shared by both product bars.
            float num9 = Mathf.Clamp01((float)((double)assemblerComponent.time / (double)assemblerComponent.timeSpend));
            this.productProgress0.fillAmount = num9;
            this.productProgress1.fillAmount = num9;
            // Picks the lit arrow: with 3 arrows, progress 0.5 gives (int)(0.5 * 0.999 * 3) = 1,
            // and progress 1 gives 2 rather than 3.
            int num10 = (int)(num9 * 0.999f * (float)this.speedArrows.Length) % this.speedArrows.Length;
            for (int j = 0; j < this.speedArrows.Length; j++)
            {
                // Only the chosen arrow is lit, and only while replicating, not outputting and
                // supplied above 0.1.
                this.speedArrows[j].color = ((j == num10 && assemblerComponent.replicating && !assemblerComponent.outputing && num2 > 0.1f) ? this.marqueeOnColor : this.marqueeOffColor);
            }
            // Status priority: outputting comes first, then replicating graded by power, then a
            // non-replicating assembler is checked for missing inputs before power.
            if (assemblerComponent.outputing)
            {
                this.stateText.text = "产物堆积".Translate();
                this.stateText.color = this.workStoppedColor;
            }
            else if (assemblerComponent.replicating)
            {
                if (num2 == 1f)
                {
                    this.stateText.text = "正常运转".Translate();
                    this.stateText.color = this.workNormalColor;
                }
                else if (num2 > 0.1f)
                {
                    this.stateText.text = "电力不足".Translate();
                    this.stateText.color = this.powerLowColor;
                }
                else
                {
                    this.stateText.text = "停止运转".Translate();
                    this.stateText.color = this.powerOffColor;
                }
            }
            else
            {
                // flag becomes true when any input has fewer served than one craft requires, for
                // example 1 served of a required 2.
                bool flag = false;
                for (int k = 0; k < assemblerComponent.requireCounts.Length; k++)
                {
                    if (assemblerComponent.served[k] < assemblerComponent.requireCounts[k])
                    {
                        flag = true;
                        break;
                    }
                }
                if (flag)
                {
                    this.stateText.text = "缺少原材料".Translate();
                    this.stateText.color = this.workStoppedColor;
                }
                else if (num2 == 1f)
                {
                    this.stateText.text = "待机".Translate();
                    this.stateText.color = this.idleColor;
                }
                else if (num2 > 0.1f)
                {
                    this.stateText.text = "电力不足".Translate();
                    this.stateText.color = this.powerLowColor;
                }
                else
                {
                    this.stateText.text = "停止运转".Translate();
                    this.stateText.color = this.powerOffColor;
                }
            }
        }
    }
    /// <summary>
    /// Moves all of product 0 into the player's package and is refused while the player holds an
    /// item. AddItemStacked returns how many were added, and only that many leave the assembler; 30
    /// produced with room for 20 leaves 10 and shows a tip.
    /// </summary>
    private void OnProductIcon0Click()
    {
        if (this.assemblerId == 0 || this.factory == null)
        {
            return;
        }
        AssemblerComponent assemblerComponent = this.factorySystem.assemblerPool[this.assemblerId];
        if (assemblerComponent.id != this.assemblerId)
        {
            return;
        }
        if (assemblerComponent.recipeId == 0)
        {
            return;
        }
        if (assemblerComponent.products.Length == 0)
        {
            return;
        }
        if (assemblerComponent.produced[0] <= 0)
        {
            return;
        }
        if (this.player.inhandItemId > 0)
        {
            UIRealtimeTip.Popup("不能手动放入物品".Translate(), true, 0);
            return;
        }
        int num = assemblerComponent.produced[0];
        int num2 = this.player.package.AddItemStacked((int)assemblerComponent.products[0], num);
        this.factorySystem.assemblerPool[this.assemblerId].produced[0] -= num2;
        if (num != num2)
        {
            UIRealtimeTip.Popup("无法添加物品".Translate(), true, 0);
        }
        // Keeps the stored count from going below zero.
        if (this.factorySystem.assemblerPool[this.assemblerId].produced[0] <= 0)
        {
            this.factorySystem.assemblerPool[this.assemblerId].produced[0] = 0;
        }
        // Reports the amount actually added, which can be less than the amount requested.
        UIItemup.Up((int)assemblerComponent.products[0], num2);
    }
    /// <summary>
    /// Same as OnProductIcon0Click for the second product; it requires at least two products.
    /// </summary>
    private void OnProductIcon1Click()
    {
        if (this.assemblerId == 0 || this.factory == null)
        {
            return;
        }
        AssemblerComponent assemblerComponent = this.factorySystem.assemblerPool[this.assemblerId];
        if (assemblerComponent.id != this.assemblerId)
        {
            return;
        }
        if (assemblerComponent.recipeId == 0)
        {
            return;
        }
        if (assemblerComponent.products.Length < 2)
        {
            return;
        }
        if (assemblerComponent.produced[1] <= 0)
        {
            return;
        }
        if (this.player.inhandItemId > 0)
        {
            UIRealtimeTip.Popup("不能手动放入物品".Translate(), true, 0);
            return;
        }
        int num = assemblerComponent.produced[1];
        int num2 = this.player.package.AddItemStacked((int)assemblerComponent.products[1], (int)assemblerComponent.produced[1]);
        this.factorySystem.assemblerPool[this.assemblerId].produced[1] -= num2;
        if (num != num2)
        {
            UIRealtimeTip.Popup("无法添加物品".Translate(), true, 0);
        }
        if (this.factorySystem.assemblerPool[this.assemblerId].produced[1] <= 0)
        {
            this.factorySystem.assemblerPool[this.assemblerId].produced[1] = 0;
        }
        UIItemup.Up((int)assemblerComponent.products[1], num2);
    }
    /// <summary>
    /// Returns the assembler's items to the player's package through TakeBackItems_Assembler, then
    /// rebuilds the serving grid from the resulting state.
    /// </summary>
    private void OnRecipeResetClick()
    {
        if (this.assemblerId == 0 || this.factory == null)
        {
            return;
        }
        AssemblerComponent assemblerComponent = this.factorySystem.assemblerPool[this.assemblerId];
        if (assemblerComponent.id != this.assemblerId)
        {
            return;
        }
        this.factorySystem.TakeBackItems_Assembler(this.player.package, this.assemblerId);
        this.OnServingBoxChange();
    }
    /// <summary>
    /// Toggles the recipe picker: closes it if it is open, otherwise opens it offset by (-300,
    /// -135) from the window, limited to the recipe type of the entity's prefab.
    /// </summary>
    private void OnSelectRecipeClick()
    {
        if (this.assemblerId == 0 || this.factory == null)
        {
            return;
        }
        AssemblerComponent assemblerComponent = this.factorySystem.assemblerPool[this.assemblerId];
        if (assemblerComponent.id != this.assemblerId)
        {
            return;
        }
        int entityId = this.factorySystem.assemblerPool[this.assemblerId].entityId;
        if (entityId != 0)
        {
            ItemProto itemProto = LDB.items.Select((int)this.factory.entityPool[entityId].protoId);
            if (itemProto != null)
            {
                ERecipeType assemblerRecipeType = itemProto.prefabDesc.assemblerRecipeType;
                if (UIRecipePicker.isOpened)
                {
                    UIRecipePicker.Close();
                }
                else
                {
                    UIRecipePicker.Popup(this.windowTrans.anchoredPosition + new Vector2(-300f, -135f), new System.Action<RecipeProto>(this.OnRecipePickerReturn), assemblerRecipeType);
                }
            }
        }
    }
    /// <summary>
    /// Picker callback; a null recipe sets recipe 0. The serving grid is rebuilt right away instead
    /// of waiting for _OnUpdate to see the recipe change.
    /// </summary>
    private void OnRecipePickerReturn(RecipeProto recipe)
    {
        if (this.assemblerId == 0 || this.factory == null)
        {
            return;
        }
        AssemblerComponent assemblerComponent = this.factorySystem.assemblerPool[this.assemblerId];
        if (assemblerComponent.id != this.assemblerId)
        {
            return;
        }
        this.factorySystem.assemblerPool[this.assemblerId].SetRecipe((recipe != null) ? recipe.ID : 0, this.factory.entitySignPool);
        this.OnServingBoxChange();
        if (recipe != null)
        {
            GameMain.history.RegFeatureKey(1000109);
            GameMain.gameScenario.tutorialLogic.NotifyOnRecipeCopyTip();
        }
    }
    /// <summary>
    /// Copies this entity's setting in the factory; the tutorial is notified only when a recipe is
    /// set.
    /// </summary>
    private void OnCopyClick()
    {
        if (this.assemblerId == 0 || this.factory == null)
        {
            return;
        }
        AssemblerComponent assemblerComponent = this.factorySystem.assemblerPool[this.assemblerId];
        if (assemblerComponent.id != this.assemblerId)
        {
            return;
        }
        this.factory.CopyEntitySetting((int)assemblerComponent.entityId);
        if (assemblerComponent.recipeId > 0)
        {
            GameMain.gameScenario.tutorialLogic.NotifyOnRecipeCopyTip();
        }
    }
    /// <summary>
    /// Pastes the factory's copied setting onto this entity; the button is shown only while
    /// CanPasteEntitySetting allows it.
    /// </summary>
    private void OnPasteClick()
    {
        if (this.assemblerId == 0 || this.factory == null)
        {
            return;
        }
        AssemblerComponent assemblerComponent = this.factorySystem.assemblerPool[this.assemblerId];
        if (assemblerComponent.id != this.assemblerId)
        {
            return;
        }
        this.factory.PasteEntitySetting((int)assemblerComponent.entityId);
    }
}
