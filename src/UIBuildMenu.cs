/*
 * Runs the build bar. A static table, filled once from every item's BuildIndex, maps each category
 * and slot to an item. Each frame _OnUpdate fades the canvas groups in, enables the categories
 * that hold an unlocked item, and reads the number-row, F-key, X and back keys. It also refreshes
 * item counts and the reform controls and schedules the reminder tips. Category clicks, hotkeys
 * and package changes all go through SetCurrentCategory, which rebuilds the child row and moves
 * the player's command into or out of remove mode. StaticLoad must run before any lookup into
 * protos, and _OnCreate makes sure of that.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;


public class UIBuildMenu : ManualBehaviour
{
    public UIButton[] categoryButtons;
    public Image[] categoryIcons;
    public Text[] categoryTips;
    public UIButton[] childButtons;
    public Image[] childIcons;
    public Text[] childNumTexts;
    public Text[] childTips;
    public UISandPanel sandPanel;
    public UIButton reformTypeButton0;
    public UIButton reformTypeButton1;
    public UIButton veinBuriedButton;
    /// <summary>
    /// Each tip's featureId uses the same encoding as BuildIndex (category * 100 + slot). _OnCreate
    /// sets it to 0 when no item sits at that position.
    /// </summary>
    public UIRandomTip[] randRemindTips;

    public GameObject childGroup;
    public GameObject reformGroup;
    public GameObject reformSelectGroup;

    public CanvasGroup mainCanvas;
    public CanvasGroup childCanvas;
    public CanvasGroup reformCanvas;
    public CanvasGroup reformSelectCanvas;

    public Color buriedNormalColor;
    public Color buriedMouseoverColor;
    public Color buriedPressedColor;
    public Color excavateNormalColor;
    public Color excavateMouseoverColor;
    public Color excavatePressedColor;
    public Image buriedIcon;
    public Sprite buriedSprite;
    public Sprite excavateSprite;

    /// <summary>
    /// 0 means no category is open, 1 to 9 are build categories with a child row, and 10 is remove
    /// mode (isRemoveMode).
    /// </summary>
    public int currentCategory;

    public Color tipTextColor = Color.white;
    public Color tipTextHidingColor = new Color(1f, 1f, 1f, 0.0f);

    /// <summary>
    /// Scratch buffer reused by every count label. WriteKMG writes into it with width 5, and the
    /// text is trimmed before display.
    /// </summary>
    private StringBuilder strb = new StringBuilder("      ", 6);

    /// <summary>
    /// Alphas start at -0.5, so a group stays invisible for a moment before fading in. At 4 per
    /// second, -0.5 reaches 0 after 0.125 s and 1 after 0.375 s.
    /// </summary>
    private float mainAlpha = -0.5f;
    private float childAlpha = -0.5f;
    private float reformAlpha = -0.5f;
    private float reformSelectAlpha = -0.5f;

    public bool isRemoveMode => currentCategory == 10;

    /// <summary>
    /// Upper bounds accepted when StaticLoad fills protos. protos is 13 by 13, so indexes 0 to 12
    /// fit.
    /// </summary>
    private const int kMaxCategory = 12;
    private const int kMaxChild = 12;

    /// <summary>
    /// A hotkey sets this just before it calls a click handler. SetCurrentCategory or
    /// OnChildButtonClick then plays the menu sound and clears it, so mouse clicks stay silent
    /// here.
    /// </summary>
    private bool isKeyDownCallingAudio;
    /// <summary>
    /// Recomputed on every update from categories 1 to 9. It enables or disables the remove button
    /// (category 10).
    /// </summary>
    public bool isAnyCategoryUnlocked = false;

    /// <summary>
    /// Counted in 60-frame ticks. Opening a tip sets it to 60, so about 3600 frames pass before the
    /// next tip can open.
    /// </summary>
    private float remindCdTime = 0;

    /// <summary>
    /// These mirror which of the two reform type buttons is selected. While category 9 is open,
    /// _OnUpdate overwrites them from actionBuild.reformType, where 1 selects the second button.
    /// </summary>
    public bool reformTypeRemoveOpened = false;
    public bool reformTypeOpened = false;

    /// <summary>
    /// The slot and game time of the last child click. A second click on the same slot within 0.33
    /// s counts as a double click.
    /// </summary>
    private double dblClickTime;
    private int dblClickIndex;

    /// <summary>
    /// Returns true at the first slot holding an unlocked item. It scans only as many slots as
    /// childNumTexts has, capped at kMaxChild, which is the same test _OnUpdate applies to
    /// categories 1 to 9.
    /// </summary>
    public bool CategoryUnlocked(int category)
    {
        GameHistoryData history = GameMain.history;
        for (int i = 0; i < kMaxChild && i < childNumTexts.Length; i++)
        {
            if (protos[category, i] != null)
            {
                int protoId = protos[category, i].ID;
                if (history.ItemUnlocked(protoId))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private static bool staticLoaded = false;
    /// <summary>
    /// Shared by all instances and indexed [category, slot]. Slots without an item stay null, and
    /// so does [0,0], because BuildIndex 0 is skipped.
    /// </summary>
    private static ItemProto[,] protos = new ItemProto[13, 13];

    public static void StaticLoad()
    {
        if (staticLoaded)
        {
            return;
        }
        for (int i = 0; i < LDB.items.dataArray.Length; i++)
        {
            // BuildIndex 305 gives category 3 and slot 5. Zero or negative means the item is not
            // on the bar.
            int num = LDB.items.dataArray[i].BuildIndex;
            if (num > 0)
            {
                int num2 = num / 100;
                int num3 = num % 100;
                // Indexes past 12 are dropped. If two items share a BuildIndex, the later one in
                // dataArray overwrites the earlier.
                if (num2 <= kMaxCategory && num3 <= kMaxChild)
                {
                    protos[num2, num3] = LDB.items.dataArray[i];
                }
            }
        }
        // Set only after the fill, so later calls from any instance return at once.
        staticLoaded = true;
    }

    protected override void _OnCreate()
    {
        StaticLoad();
        sandPanel._Create();
        for (int i = 0; i < randRemindTips.Length; i++)
        {
            if (randRemindTips[i] != null)
            {
                // A tip whose featureId has no item gets featureId 0. All later lookups then read
                // the always-null protos[0,0], so the tip is never counted as unlocked.
                int featureId = randRemindTips[i].featureId;
                int num = featureId / 100;
                int num2 = featureId % 100;
                ItemProto itemProto = protos[num, num2];
                if (itemProto != null)
                {
                    randRemindTips[i]._Create();
                }
                else
                {
                    randRemindTips[i].featureId = 0;
                }
            }
        }
    }

    protected override bool _OnInit()
    {
        // The sand panel and every non-null tip get the same data object this menu received.
        sandPanel._Init(this.data);
        isKeyDownCallingAudio = false;
        for (int i = 0; i < randRemindTips.Length; i++)
        {
            if (randRemindTips[i] != null)
            {
                randRemindTips[i]._Init(this.data);
            }
        }
        return true;
    }

    protected override void _OnFree()
    {
        sandPanel._Free();
        isKeyDownCallingAudio = false;
        dblClickTime = -1.0; // a click in the game that ended is no first half of a double click in the next
        for (int i = 0; i < randRemindTips.Length; i++)
        {
            if (randRemindTips[i] != null)
            {
                randRemindTips[i]._Free();
            }
        }
    }

    protected override void _OnOpen()
    {
        // Resetting the alphas makes the bar fade in again on every open. Choosing category 0
        // needs a player because SetCurrentCategory does nothing without one.
        ResetGroupAlphas();
        if (GameMain.mainPlayer != null)
        {
            SetCurrentCategory(0);
        }
        this.reformTypeRemoveOpened = false;
        this.reformTypeOpened = false;
    }

    protected override void _OnClose()
    {
        ResetGroupAlphas();
        this.reformTypeRemoveOpened = false;
        this.reformTypeOpened = false;
    }

    /// <summary>
    /// Hides and disables the groups and restarts the main and child fades from -0.5.
    /// </summary>
    void ResetGroupAlphas()
    {
        mainAlpha = -0.5f;
        childAlpha = -0.5f;
        mainCanvas.alpha = 0f;
        mainCanvas.interactable = false;
        childCanvas.alpha = 0f;
        childCanvas.interactable = false;
        reformCanvas.alpha = 0f;
        reformCanvas.interactable = false;
        childGroup.SetActive(false);
        reformGroup.SetActive(false);
        reformSelectGroup.SetActive(false);
    }

    protected override void _OnUpdate()
    {
        // The main fade always advances. The other fades advance only while their group is active
        // and restart from -0.5 as soon as it is hidden.
        mainAlpha += Time.deltaTime * 4f;
        if (childGroup.activeSelf)
        {
            childAlpha += Time.deltaTime * 4f;
        }
        else
        {
            childAlpha = -0.5f;
        }
        if (reformGroup.activeSelf)
        {
            reformAlpha += Time.deltaTime * 4f;
        }
        else
        {
            reformAlpha = -0.5f;
        }
        if (reformSelectGroup.activeSelf)
        {
            reformSelectAlpha += Time.deltaTime * 4f;
        }
        else
        {
            reformSelectAlpha = -0.5f;
        }
        // The -0.5 floor keeps the start delay intact. Negative values are shown as alpha 0 below.
        mainAlpha = Mathf.Clamp(mainAlpha, -0.5f, 1f);
        childAlpha = Mathf.Clamp(childAlpha, -0.5f, 1f);
        reformAlpha = Mathf.Clamp(reformAlpha, -0.5f, 1f);
        reformSelectAlpha = Mathf.Clamp(reformSelectAlpha, -0.5f, 1f);
        mainCanvas.alpha = Mathf.Max(0f, mainAlpha);
        childCanvas.alpha = Mathf.Max(0f, childAlpha);
        reformCanvas.alpha = Mathf.Max(0f, reformAlpha);
        reformSelectCanvas.alpha = Mathf.Max(0f, reformSelectAlpha);
        // A group accepts input only above 0.8 alpha, which is about 0.325 s after its fade
        // starts.
        mainCanvas.interactable = mainCanvas.alpha > 0.8f;
        childCanvas.interactable = childCanvas.alpha > 0.8f;
        reformCanvas.interactable = reformCanvas.alpha > 0.8f;
        reformSelectCanvas.interactable = reformSelectCanvas.alpha > 0.8f;
        GameHistoryData history = GameMain.history;
        if (GameMain.mainPlayer == null)
        {
            return;
        }
        // Leaving the build-ready state closes the open category. currentCategory is zeroed first,
        // so SetCurrentCategory sees 0 as the previous value and skips its leave-remove-mode
        // branch.
        if (!VFInput.readyToBuild && currentCategory != 0)
        {
            currentCategory = 0;
            SetCurrentCategory(0);
        }
        isAnyCategoryUnlocked = false;

        // land build (1 ~ 9)
        for (int cat1 = 1; cat1 <= 9; cat1++)
        {
            var unlocked = false;
            for (int i = 0; i < kMaxChild && i < childNumTexts.Length; i++)
            {
                if (protos[cat1, i] != null)
                {
                    int protoId = protos[cat1, i].ID;
                    if (history.ItemUnlocked(protoId))
                    {
                        unlocked = true;
                        isAnyCategoryUnlocked = true;
                        break;
                    }
                }
            }

            if (unlocked)
            {
                categoryButtons[cat1].button.interactable = true;
                categoryTips[cat1].gameObject.SetActive(true);
                // Unity's KeyCode 49 is Alpha1, so category 1 maps to Alpha1 and 9 to Alpha9.
                // Pressing the key of the open category closes it, because OnCategoryButtonClick
                // toggles.
                KeyCode key = (KeyCode)(49 + cat1 - 1);
                if (Input.GetKeyDown(key) && VFInput.inScreen && VFInput.readyToBuild && !VFInput.inputing)
                {
                    isKeyDownCallingAudio = true;
                    OnCategoryButtonClick(cat1);
                }
            }
            else
            {
                categoryButtons[cat1].button.interactable = false;
                categoryTips[cat1].gameObject.SetActive(false);
            }
        }

        // remove building button (10)
        if (isAnyCategoryUnlocked == false)
        {
            categoryButtons[10].button.interactable = false;
            categoryTips[10].gameObject.SetActive(false);
        }
        else
        {
            categoryButtons[10].button.interactable = true;
            categoryTips[10].gameObject.SetActive(true);
        }

        if (childGroup.gameObject.activeSelf)
        {
            // KeyCode 282 is F1, so F1 to F10 pick slots 1 to 10. Slot 0 has no hotkey.
            for (int j = 1; j <= 10; j++)
            {
                KeyCode key2 = (KeyCode)(282 + j - 1);
                if (Input.GetKeyDown(key2) && VFInput.inScreen && VFInput.readyToBuild && !VFInput.inputing)
                {
                    isKeyDownCallingAudio = true;
                    OnChildButtonClick(j);
                }
            }
        }

        // remove building button hotkey (x)
        if (Input.GetKeyDown(KeyCode.X) && !VFInput.inputing && VFInput.inScreen && VFInput.readyToBuild)
        {
            isKeyDownCallingAudio = true;
            OnCategoryButtonClick(10);
        }

        // Escape, Backspace and BackQuote all close the open category and play the category sound.
        if (VFInput.escape || (Input.GetKeyDown(KeyCode.Backspace) && !VFInput.inputing) || (Input.GetKeyDown(KeyCode.BackQuote) && !VFInput.inputing))
        {
            isKeyDownCallingAudio = true;
            SetCurrentCategory(0);
        }

        Player player = GameMain.mainPlayer;

        // child button
        if (currentCategory >= 1 && currentCategory <= 9)
        {
            // Per-frame refresh of the child row. A held stack counts toward its item, so 3 in the
            // package plus 2 in hand shows "5". A zero count shows an empty label.
            StorageComponent package = GameMain.mainPlayer.package;
            for (int i = 0; i < kMaxChild && i < childNumTexts.Length; i++)
            {
                if (protos[currentCategory, i] != null)
                {
                    int protoId = protos[currentCategory, i].ID;
                    if (history.ItemUnlocked(protoId))
                    {
                        childButtons[i].tips.itemId = protoId;
                        childButtons[i].tips.corner = 8;
                        childButtons[i].tips.delay = 0.2f;
                        childButtons[i].button.gameObject.SetActive(true);
                        int itemCount = package.GetItemCount(protoId);
                        bool isInHand = (GameMain.mainPlayer.inhandItemId == protoId);
                        if (isInHand)
                        {
                            itemCount += GameMain.mainPlayer.inhandItemCount;
                        }
                        StringBuilderUtility.WriteKMG(strb, 5, itemCount);
                        childNumTexts[i].text = (itemCount > 0) ? (strb.ToString().Trim()) : (string.Empty);
                        childButtons[i].button.interactable = true;
                        // The icon is set here only if it is empty. SetCurrentCategory normally
                        // assigns it when the row is built.
                        if (childIcons[i].sprite == null && protos[currentCategory, i] != null)
                        {
                            childIcons[i].sprite = protos[currentCategory, i].iconSprite;
                        }
                        childTips[i].color = tipTextColor;
                        childButtons[i].highlighted = isInHand;
                    }
                    else
                    {
                        childButtons[i].tips.itemId = 0;
                        childButtons[i].button.interactable = false;
                        childButtons[i].button.gameObject.SetActive(false);
                    }
                }
            }

            // sand box
            PlayerAction_Build playerAction_Build = player.controller.actionBuild;
            // reformType 1 highlights the second reform button; any other value highlights the
            // first.
            bool isReformTypeDig = (playerAction_Build.reformType == 1);
            if (currentCategory == 9)
            {
                // While category 9 is open, the sand panel is opened and updated every frame. The
                // reform and vein buttons are re-enabled and recoloured from the current
                // actionBuild state.
                sandPanel._Open();
                sandPanel._Update();
                reformTypeButton0.tips.itemId = 0;
                reformTypeButton0.button.interactable = true;
                reformTypeButton0.button.gameObject.SetActive(true);
                reformTypeButton0.highlighted = (!isReformTypeDig);
                this.reformTypeRemoveOpened = (!isReformTypeDig);
                reformTypeButton1.tips.itemId = 0;
                reformTypeButton1.button.interactable = true;
                reformTypeButton1.button.gameObject.SetActive(true);
                reformTypeButton1.highlighted = isReformTypeDig;
                this.reformTypeOpened = isReformTypeDig;
                bool veinBuried = playerAction_Build.veinBuried;
                veinBuriedButton.tips.itemId = 0;
                veinBuriedButton.button.interactable = true;
                veinBuriedButton.button.gameObject.SetActive(true);
                // The three transition colours follow veinBuried, so the button shows the mode
                // that is currently active.
                veinBuriedButton.transitions[0].normalColor = (veinBuried ? buriedNormalColor : excavateNormalColor);
                veinBuriedButton.transitions[0].mouseoverColor = (veinBuried ? buriedMouseoverColor : excavateMouseoverColor);
                veinBuriedButton.transitions[0].pressedColor = (veinBuried ? buriedPressedColor : excavatePressedColor);
                veinBuriedButton.highlighted = true;
                buriedIcon.sprite = veinBuried ? buriedSprite : excavateSprite;
            }
            else
            {
                // The sand panel and the reform buttons are hidden for categories 1 to 8.
                sandPanel._Close();
                reformTypeButton0.tips.itemId = 0;
                reformTypeButton0.button.interactable = false;
                reformTypeButton0.button.gameObject.SetActive(false);
                reformTypeButton1.tips.itemId = 0;
                reformTypeButton1.button.interactable = false;
                reformTypeButton1.button.gameObject.SetActive(false);
                veinBuriedButton.tips.itemId = 0;
                veinBuriedButton.button.interactable = false;
                veinBuriedButton.button.gameObject.SetActive(false);
            }
        }

        // destruct collision clear
        if (isRemoveMode && GameMain.mainPlayer.controller.cmd.mode >= 0)
        {
            currentCategory = 0;
            SetCurrentCategory(0);
        }

        // remind tips open
        if (Time.frameCount % 60 == 0 && VFInput.readyToBuild)
        {
            for (int i = 0; i < randRemindTips.Length; i++)
            {
                if (randRemindTips[i] != null && !randRemindTips[i].popOver)
                {
                    int featureId = randRemindTips[i].featureId;
                    int num = featureId / 100;
                    int num2 = featureId % 100;
                    ItemProto itemProto = protos[num, num2];
                    bool flag = itemProto != null && history.HasFeatureKey(itemProto.ID);
                    // stop tech handicraft special case
                    if (featureId == 301 && !history.HasFeatureKey(protos[2, 1].ID))
                    {
                        continue;
                    }
                    // stop frame splitter special case
                    if (featureId == 304 && !history.HasFeatureKey(protos[3, 1].ID))
                    {
                        continue;
                    }
                    if (itemProto != null && history.ItemUnlocked(itemProto.ID) && !flag)
                    {
                        randRemindTips[i].delay += 1f;
                    }
                    if (flag)
                    {
                        randRemindTips[i].pop = randRemindTips[i].popCount;
                    }
                }
            }
            // The cooldown drops by one per 60-frame tick and is floored at 0.
            this.remindCdTime -= 1;
            if (this.remindCdTime < 0)
            {
                this.remindCdTime = 0f;
            }
        }
        // Every 200 frames with no cooldown, only the first eligible tip in array order opens, and
        // the cooldown restarts at 60.
        if (this.remindCdTime == 0f && Time.frameCount % 200 == 0 && VFInput.readyToBuild)
        {
            for (int i = 0; i < randRemindTips.Length; i++)
            {
                if (randRemindTips[i] != null && !randRemindTips[i].popOver && randRemindTips[i].delayOver)
                {
                    randRemindTips[i]._Open();
                    this.remindCdTime = 60f;

                    break;
                }
            }
        }
        for (int i = 0; i < randRemindTips.Length; i++)
        {
            if (randRemindTips[i] != null && randRemindTips[i].active)
            {
                int featureId = randRemindTips[i].featureId;
                int cat = featureId / 100;
                int ch = featureId % 100;
                // when opening child
                if (currentCategory == cat)
                { 
                    // Placement uses 52 units per step minus 286. An open category places the tip
                    // by slot at y 40, so slot 3 gives x = 156 - 286 = -130. Otherwise it is
                    // placed by category at y -32.
                    randRemindTips[i].position = new Vector2(ch * 52 - 5 * 7 * 8 - 6, 40);
                }
                else
                {
                    randRemindTips[i].position = new Vector2(cat * 52 - 5 * 7 * 8 - 6, -32);
                }
            }
        }
        // mutual exclusion with reforming etc.
        if (!VFInput.readyToBuild)
        {
            for (int i = 0; i < randRemindTips.Length; i++)
            {
                if (randRemindTips[i] != null && randRemindTips[i].active)
                {
                    randRemindTips[i]._Close();
                }
            }
        }
    }

    // 大分类按钮点击事件
    // click Category in main groups
    public void OnCategoryButtonClick(int index)
    {
        if (GameMain.mainPlayer != null)
        {
            if (currentCategory != index)
            {
                SetCurrentCategory(index);
            }
            else
            {
                SetCurrentCategory(0);
            }
        }
    }

    // 小分类按钮点击事件
    // click Button in any Category(1~12)
    public void OnChildButtonClick(int index)
    {
        bool doublePick = false;
        if (GameMain.mainPlayer == null)
        {
            return;
        }
        if (protos[currentCategory, index] == null)
        {
            return;
        }
        int num = protos[currentCategory, index].ID;
        GameHistoryData history = GameMain.history;
        if (!history.ItemUnlocked(num))
        {
            return;
        }
        if (index == dblClickIndex && GameMain.gameTime - dblClickTime < 0.33f)
        {
            UIRoot.instance.uiGame.FocusOnReplicate(num);
            dblClickTime = 0.0;
            dblClickIndex = 0;
            doublePick = true;
        }
        dblClickIndex = index;
        dblClickTime = GameMain.gameTime;
        for (int i = 0; i < randRemindTips.Length; i++)
        {
            if (randRemindTips[i] != null && randRemindTips[i].active)
            {
                int featureId = randRemindTips[i].featureId;
                int num2 = featureId / 100;
                int num3 = featureId % 100;
                if (currentCategory == num2 && index == num3)
                {
                    randRemindTips[i]._Close();
                }
            }
        }
        // Slot [9,1] may be picked with zero stock. Any other empty item shows a hint popup unless
        // this click already opened the replicator as a double click.
        int itemCount = GameMain.mainPlayer.package.GetItemCount(num);
        if (itemCount <= 0 && (currentCategory != 9 || index != 1))
        {
            if (!doublePick)
            {
                UIRealtimeTip.Popup(StringTranslate.Translate("双击打开合成器"));
            }
            return;
        }
        // Clicking the item that is already in hand empties the hand.
        if (GameMain.mainPlayer.inhandItemId == num)
        {
            GameMain.mainPlayer.SetHandItems(0, 0, 0);
        }
        else
        {
            StorageComponent package = GameMain.mainPlayer.package;
            int num4 = package.GetItemCount(num);
            if (num4 > 0 || (currentCategory == 9 && index == 1))
            {
                GameMain.mainPlayer.SetHandItems(num, 0, 0);
            }
            else
            {
                GameMain.mainPlayer.SetHandItems(0, 0, 0);
            }
        }
        if (isKeyDownCallingAudio)
        {
            VFAudio obj = VFAudio.Create("build-menu-child");
            obj.Play();
            isKeyDownCallingAudio = false;
        }
    }

    /// <summary>
    /// Selects the first reform type, writes type to actionBuild and deselects the other type. If
    /// slot 1 of the open category is not yet in hand, it picks it.
    /// </summary>
    public void OnReformTypeRemoveClick(int type)
    {
        if (!this.reformTypeRemoveOpened)
        {
            this.reformTypeRemoveOpened = true;
            this.reformTypeButton0.highlighted = true;
            Player mainPlayer = GameMain.mainPlayer;
            if (mainPlayer != null)
            {
                mainPlayer.controller.actionBuild.reformType = type;
            }
        }
        // The flag is cleared outside the if, so a repeated click still leaves the other type
        // deselected.
        this.reformTypeOpened = false;
        if (!this.childButtons[1].highlighted)
        {
            this.OnChildButtonClick(1);
        }
    }

    /// <summary>
    /// Same as OnReformTypeRemoveClick, with the roles of the two buttons swapped.
    /// </summary>
    public void OnReformTypeClick(int type)
    {
        if (!this.reformTypeOpened)
        {
            this.reformTypeOpened = true;
            this.reformTypeButton1.highlighted = true;
            Player mainPlayer = GameMain.mainPlayer;
            if (mainPlayer != null)
            {
                mainPlayer.controller.actionBuild.reformType = type;
            }
        }
        this.reformTypeRemoveOpened = false;
        if (!this.childButtons[1].highlighted)
        {
            this.OnChildButtonClick(1);
        }
    }

    /// <summary>
    /// Flips actionBuild.veinBuried. The button colours, tip keys and icon are set to the new mode,
    /// and the tip is refreshed. Slot 1 is picked as well if it is not already in hand.
    /// </summary>
    public void OnVeinBuriedClick()
    {
        Player mainPlayer = GameMain.mainPlayer;
        if (mainPlayer != null)
        {
            this.veinBuriedButton.highlighted = true;
            if (mainPlayer.controller.actionBuild.veinBuried)
            {
                this.veinBuriedButton.transitions[0].normalColor = this.excavateNormalColor;
                this.veinBuriedButton.transitions[0].mouseoverColor = this.excavateMouseoverColor;
                this.veinBuriedButton.transitions[0].pressedColor = this.excavatePressedColor;
                this.veinBuriedButton.tips.tipTitle = "矿物还原标题";
                this.veinBuriedButton.tips.tipText = "矿物还原";
                this.buriedIcon.sprite = this.excavateSprite;
                mainPlayer.controller.actionBuild.veinBuried = false;
            }
            else
            {
                this.veinBuriedButton.transitions[0].normalColor = this.buriedNormalColor;
                this.veinBuriedButton.transitions[0].mouseoverColor = this.buriedMouseoverColor;
                this.veinBuriedButton.transitions[0].pressedColor = this.buriedPressedColor;
                this.veinBuriedButton.tips.tipTitle = "矿物掩埋标题";
                this.veinBuriedButton.tips.tipText = "矿物掩埋";
                this.buriedIcon.sprite = this.buriedSprite;
                mainPlayer.controller.actionBuild.veinBuried = true;
            }
            this.veinBuriedButton.UpdateTip();
            if (!this.childButtons[1].highlighted)
            {
                this.OnChildButtonClick(1);
            }
        }
    }

    /// <summary>
    /// Rebuilds the open child row so counts and icons follow the package. It runs only for
    /// categories 1 to 9, so the remove-mode command logic is never touched.
    /// </summary>
    public void OnPlayerPackageChange()
    {
        // Update child icon and amount
        if (currentCategory >= 1 && currentCategory <= 9)
        {
            SetCurrentCategory(currentCategory);
        }
    }

    /// <summary>
    /// num keeps the previous category so that leaving remove mode (10 to 0) can be detected after
    /// currentCategory changes.
    /// </summary>
    public void SetCurrentCategory(int category)
    {
        if (GameMain.mainPlayer != null)
        {
            int num = currentCategory;
            currentCategory = category;
            GameHistoryData history = GameMain.history;
            if (category >= 1 && category <= 9)
            {
                childGroup.gameObject.SetActive(true);
                StorageComponent package = GameMain.mainPlayer.package;
                for (int i = 0; i < childButtons.Length; i++)
                {
                    if (childButtons[i] != null)
                    {
                        // Only entity items, or items with BuildMode 4, get a visible button. All
                        // other slots are hidden with their icon and label cleared.
                        if (protos[category, i] != null && (protos[category, i].IsEntity || protos[category, i].BuildMode == 4))
                        {
                            int protoId = protos[category, i].ID;
                            if (history.ItemUnlocked(protoId))
                            {
                                int itemCount_ = package.GetItemCount(protos[category, i].ID);
                                if (protos[category, i].ID == GameMain.mainPlayer.inhandItemId)
                                {
                                    itemCount_ += GameMain.mainPlayer.inhandItemCount;
                                }
                                childButtons[i].gameObject.SetActive(true);
                                childIcons[i].sprite = protos[category, i].iconSprite;
                                StringBuilderUtility.WriteKMG(strb, 5, itemCount_);
                                childNumTexts[i].text = (itemCount_ > 0) ? (strb.ToString().Trim()) : (string.Empty);
                                childButtons[i].button.interactable = true;
                                childTips[i].color = tipTextColor;
                            }
                            else
                            {
                                childButtons[i].gameObject.SetActive(false);
                                childIcons[i].sprite = null;
                                StringBuilderUtility.WriteKMG(strb, 5, 0);
                                childNumTexts[i].text = string.Empty;
                            }
                        }
                        else
                        {
                            childButtons[i].gameObject.SetActive(false);
                            childIcons[i].sprite = null;
                            StringBuilderUtility.WriteKMG(strb, 5, 0);
                            childNumTexts[i].text = string.Empty;
                        }
                    }
                    // For category 9, the reform group and sand panel open and the vein tip keys
                    // are chosen from veinBuried. This block sits inside the per-button loop.
                    if (category == 9)
                    {
                        reformGroup.SetActive(true);
                        sandPanel._Open();
                        bool veinBuried = GameMain.mainPlayer.controller.actionBuild.veinBuried;
                        reformTypeButton0.gameObject.SetActive(true);
                        reformTypeButton1.gameObject.SetActive(true);
                        veinBuriedButton.gameObject.SetActive(true);
                        reformTypeButton0.button.interactable = true;
                        reformTypeButton1.button.interactable = true;
                        veinBuriedButton.button.interactable = true;
                        buriedIcon.sprite = (veinBuried ? buriedSprite : excavateSprite);
                        veinBuriedButton.tips.tipTitle = (veinBuried ? "矿物掩埋标题" : "矿物还原标题");
                        veinBuriedButton.tips.tipText = (veinBuried ? "矿物掩埋" : "矿物还原");
                    }
                    else
                    {
                        reformGroup.SetActive(false);
                    }
                }
            }
            else
            {
                // Categories 0, 10 and any index above 9 hide the child row, the reform controls
                // and every child button.
                childGroup.gameObject.SetActive(false);
                reformGroup.SetActive(false);
                sandPanel._Close();
                reformTypeButton0.gameObject.SetActive(false);
                reformTypeButton1.gameObject.SetActive(false);
                veinBuriedButton.gameObject.SetActive(false);
                for (int j = 0; j < childButtons.Length; j++)
                {
                    if (childButtons[j] != null)
                    {
                        childButtons[j].gameObject.SetActive(false);
                    }
                }
            }
            bool flag2 = childGroup.gameObject.activeSelf;
            for (int k = 0; k < categoryButtons.Length; k++)
            {
                if (categoryButtons[k] != null)
                {
                    // Exactly the button whose index equals currentCategory is highlighted; all
                    // others are cleared.
                    categoryButtons[k].highlighted = (currentCategory == k);
                }
            }
            // A child button is highlighted only when its item is the one in hand.
            if (flag2 && currentCategory <= 9)
            {
                for (int l = 0; l < childButtons.Length; l++)
                {
                    if (childButtons[l] != null)
                    {
                        if (protos[currentCategory, l] != null)
                        {
                            bool isInHand = (GameMain.mainPlayer.inhandItemId == protos[currentCategory, l].ID);
                            childButtons[l].highlighted = isInHand;
                        }
                    }
                }
            }
            // Entering remove mode empties the hand and sets a Build command with mode -1, except
            // while sailing.
            if (isRemoveMode)
            {
                if (!GameMain.mainPlayer.sailing)
                {

                    if (GameMain.mainPlayer.inhandItemId > 0)
                    {
                        GameMain.mainPlayer.SetHandItems(0, 0, 0);
                    }
                    GameMain.mainPlayer.controller.cmd.type = ECommand.Build;
                    GameMain.mainPlayer.controller.cmd.mode = -1;
                }
            }
            else if (currentCategory == 0 && num == 10)
            {
                if (GameMain.mainPlayer.inhandItemId > 0)
                {
                    GameMain.mainPlayer.SetHandItems(0, 0, 0);
                }
                GameMain.mainPlayer.controller.cmd.mode = 0;
                if (GameMain.mainPlayer.controller.actionBuild.handItemBeforeDestructing == 0)
                {
                    GameMain.mainPlayer.controller.cmd.type = ECommand.None;
                    VFInput.ResetAllAxes();
                }
            }
            if (isKeyDownCallingAudio)
            {
                VFAudio obj = VFAudio.Create("build-menu-category");
                obj.Play();
                isKeyDownCallingAudio = false;
            }
        }
    }
}
