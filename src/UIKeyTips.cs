/*
 * Shows on-screen key and mouse hints that fit what the player is doing. On open, RegisterAllTips
 * clones one node per hint from the prefab. Each _OnUpdate then runs in a fixed order:
 * UpdateTipDesiredState sets every node's desired flag from controller, player and window state.
 * Nodes that became desired but are inactive join a queue, and nodes no longer desired slide out.
 * Desired nodes get consecutive indexes, and at most one queued node slides in per cooldown.
 * allTips, slideIns and cdTime persist between frames; _OnFree destroys the nodes and clears both
 * lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIKeyTips : ManualBehaviour
{
    [SerializeField] private UIKeyTipNode prefab;
    /// <summary>
    /// Every node made by CreateTip, in creation order. Index numbering in _OnUpdate follows this
    /// order, and null entries are skipped in every loop.
    /// </summary>
    private List<UIKeyTipNode> allTips;
    /// <summary>
    /// Queue of desired but inactive nodes waiting to slide in, oldest first. Adds check Contains
    /// first, so a node is never queued twice.
    /// </summary>
    private List<UIKeyTipNode> slideIns;
    private Player player;
    private PlayerController controller;
    private UIGame uiGame;
    /// <summary>
    /// Seconds left before the next queued node may slide in. It is clamped to zero or more and
    /// reset to kFirstCoolDown whenever the queue is empty.
    /// </summary>
    private float cdTime;//防止瞬间出现的数量太多
    const float kCoolDown = 0.15f;
    const float kFirstCoolDown = 0.8f;

    [System.NonSerialized] public UIKeyTipNode mouseLeftInPackageEmptyHand;
    [System.NonSerialized] public UIKeyTipNode mouseRightInPackageEmptyHand;
    [System.NonSerialized] public UIKeyTipNode shiftInPackageEmptyHand;
    [System.NonSerialized] public UIKeyTipNode ctrlInPackageEmptyHand;
    [System.NonSerialized] public UIKeyTipNode shiftTransPackageEmptyHand;
    [System.NonSerialized] public UIKeyTipNode ctrlTransPackageEmptyHand;
    [System.NonSerialized] public UIKeyTipNode mouseRightInBuildMode0;
    [System.NonSerialized] public UIKeyTipNode mouseLeftInBuildMode1;
    [System.NonSerialized] public UIKeyTipNode rKeyInBuildMode1;
    [System.NonSerialized] public UIKeyTipNode rKeyInBuildMode2;
    [System.NonSerialized] public UIKeyTipNode tabInBuildMode1;
    [System.NonSerialized] public UIKeyTipNode shiftInBuildMode0;
    [System.NonSerialized] public UIKeyTipNode shiftInBuildMode1;
    [System.NonSerialized] public UIKeyTipNode shiftInBuildMode2;
    [System.NonSerialized] public UIKeyTipNode mouseLeftInBuildMode2Stage0;
    [System.NonSerialized] public UIKeyTipNode mouseLeftInBuildMode2Stage1;
    [System.NonSerialized] public UIKeyTipNode mouseRightInBuildMode2Stage1;
    [System.NonSerialized] public UIKeyTipNode mouseLeftInBuildMode3Stage0;
    [System.NonSerialized] public UIKeyTipNode mouseLeftInBuildMode3Stage1;
    [System.NonSerialized] public UIKeyTipNode mouseRightInBuildMode3Stage1;
    [System.NonSerialized] public UIKeyTipNode mouseLeftInBuildModeX;
    [System.NonSerialized] public UIKeyTipNode mouseRightInBuildModeX;
    [System.NonSerialized] public UIKeyTipNode upKeyInBuildMode2;
    [System.NonSerialized] public UIKeyTipNode downKeyInBuildMode2;
    [System.NonSerialized] public UIKeyTipNode zeroKeyInBuildMode2;
    [System.NonSerialized] public UIKeyTipNode plusKeyInBuildMode4;
    [System.NonSerialized] public UIKeyTipNode minusKeyInBuildMode4;
    [System.NonSerialized] public UIKeyTipNode putBackKeyInHand;
    [System.NonSerialized] public UIKeyTipNode deleteKeyInHand;
    [System.NonSerialized] public UIKeyTipNode altKeyWhenFly;

    /// <summary>
    /// Counts consecutive desired-state updates with a nonzero in-hand count, and drops to 0 as
    /// soon as the hand count is zero. deleteKeyInHand reads it.
    /// </summary>
    int handItemCounter;


    /// <summary>
    /// Each overload returns null before init without creating a node. Otherwise it creates a node
    /// and differs from the others only in the Set call that fills the key, mouse or combined
    /// content.
    /// </summary>
    public UIKeyTipNode RegisterTip(string key, string tipText)
    {
        if (!inited) return null;
        var newTip = CreateTip();
        newTip.SetKeyTip(key, tipText);
        return newTip;
    }

    public UIKeyTipNode RegisterTip(int mouseButton, string tipText)
    {
        if (!inited) return null;
        var newTip = CreateTip();
        newTip.SetMouseTip(mouseButton, tipText);
        return newTip;
    }

    public UIKeyTipNode RegisterTip(string holdkey, string key, string tipText)
    {
        if (!inited) return null;
        var newTip = CreateTip();
        newTip.SetCombineKeyTip(holdkey, key, tipText);
        return newTip;
    }

    public UIKeyTipNode RegisterTip(string key, int mouseButton, string tipText)
    {
        if (!inited) return null;
        var newTip = CreateTip();
        newTip.SetCombineKeyMouseTip(key, mouseButton, tipText);
        return newTip;
    }

    /// <summary>
    /// Clones the prefab as a sibling under the prefab's parent and runs _Create, then _Init with
    /// this behaviour's data. It appends the clone to allTips, so creation order fixes display
    /// order.
    /// </summary>
    public UIKeyTipNode CreateTip()
    {
        UIKeyTipNode newTip = Instantiate(prefab, prefab.transform.parent);
        newTip._Create();
        newTip._Init(data);
        allTips.Add(newTip);
        return newTip;
    }

    protected override void _OnCreate()
    {
        allTips = new List<UIKeyTipNode>();
        slideIns = new List<UIKeyTipNode>();
    }

    protected override void _OnDestroy()
    {
        allTips = null;
        slideIns = null;
    }

    protected override bool _OnInit()
    {
        player = (data as GameData).mainPlayer;
        controller = player.controller;
        uiGame = UIRoot.instance.uiGame;
        return true;
    }
    /// <summary>
    /// Calls _Destroy on every live node before clearing both lists. Cached player, controller and
    /// uiGame references are dropped, and _OnInit must run again before another update.
    /// </summary>
    protected override void _OnFree()
    {
        for (int i = 0; i < allTips.Count; i++)
        {
            if (allTips[i] != null)
            {
                allTips[i]._Destroy();
            }
        }
        allTips.Clear();
        slideIns.Clear();
        player = null;
        controller = null;
        uiGame = null;
    }

    protected override void _OnOpen()
    {
        RegisterAllTips();
    }

    protected override void _OnUpdate()
    {
        UpdateTipDesiredState();
        // A node that turns undesired while still queued is removed from the queue, so it never
        // slides in late. A node that is both undesired and active slides out at once, without
        // waiting for the cooldown.
        for (int i = 0; i < allTips.Count; i++)
        {
            UIKeyTipNode tip = allTips[i];
            if (tip != null)
            {
                if (tip.desired)
                {
                    if (!tip.active && !slideIns.Contains(tip)) slideIns.Add(tip);
                }
                else
                {
                    if (slideIns.Contains(tip)) slideIns.Remove(tip);
                    if (tip.active) tip.SlideOut();
                }
            }
        }

        // Only desired nodes take an index, so indexes stay contiguous. Example: with nodes A, B,
        // C where only B is undesired, A gets 0 and C gets 1.
        int counter = 0;
        for (int i = 0; i < allTips.Count; i++)
        {
            UIKeyTipNode tip = allTips[i];
            if (tip != null && tip.desired)
            {
                tip.index = counter;
                counter++;
            }
        }

        // Pops the oldest queued node and restarts the short cooldown. SetAsLastSibling moves this
        // object last among its siblings.
        if (cdTime <= 0 && slideIns.Count > 0)
        {
            slideIns[0].SlideIn();
            slideIns.RemoveAt(0);
            cdTime = kCoolDown;
            transform.SetAsLastSibling();
        }
        cdTime -= Time.deltaTime;
        // An empty queue holds cdTime at kFirstCoolDown. Example: after the last queued node
        // slides in, the next burst waits about 0.8 s for its first node, then about 0.15 s
        // between the following ones.
        if (slideIns.Count == 0)
        {
            cdTime = kFirstCoolDown;
        }
        if (cdTime < 0)
        {
            cdTime = 0;
        }

        // Nodes update after their desired flags, indexes and slide calls are settled for this
        // frame.
        for (int i = 0; i < allTips.Count; i++)
        {
            if (allTips[i] != null)
            {
                allTips[i]._Update();
            }
        }
    }

    /// <summary>
    /// Registration order is the order of allTips, so it also decides relative index order. Mouse
    /// buttons are passed as 0 and 1, matching the fields named left and right. Text is translated
    /// once here, at open.
    /// </summary>
    void RegisterAllTips()
    {
        mouseLeftInPackageEmptyHand = RegisterTip(0, StringTranslate.Translate("拿起物品"));
        mouseRightInPackageEmptyHand = RegisterTip(1, StringTranslate.Translate("拆分物品"));
        shiftInPackageEmptyHand = RegisterTip("SHIFT", 0, StringTranslate.Translate("拿起多格同类物品"));
        ctrlInPackageEmptyHand = RegisterTip("CTRL", 0, StringTranslate.Translate("拿起全部同类物品"));
        shiftTransPackageEmptyHand = RegisterTip("SHIFT", 0, StringTranslate.Translate("转移一组物品"));
        ctrlTransPackageEmptyHand = RegisterTip("CTRL", 0, StringTranslate.Translate("转移全部物品"));
        mouseRightInBuildMode0 = RegisterTip(1, StringTranslate.Translate("退出建造模式"));
        mouseLeftInBuildMode1 = RegisterTip(0, StringTranslate.Translate("确定建造"));
        rKeyInBuildMode1 = RegisterTip("R", StringTranslate.Translate("旋转建筑"));
        tabInBuildMode1 = RegisterTip("TAB", StringTranslate.Translate("切换样式"));
        shiftInBuildMode0 = RegisterTip("SHIFT", StringTranslate.Translate("建造模式下移动"));
        shiftInBuildMode1 = RegisterTip("SHIFT", StringTranslate.Translate("按住忽略吸附"));
        mouseLeftInBuildMode2Stage0 = RegisterTip(0, StringTranslate.Translate("确定起始点"));
        mouseLeftInBuildMode2Stage1 = RegisterTip(0, StringTranslate.Translate("确定线路"));
        mouseRightInBuildMode2Stage1 = RegisterTip(1, StringTranslate.Translate("重新绘制"));
        mouseLeftInBuildMode3Stage0 = RegisterTip(0, StringTranslate.Translate("点击确定起始点"));
        mouseLeftInBuildMode3Stage1 = RegisterTip(0, StringTranslate.Translate("确定建造"));
        mouseRightInBuildMode3Stage1 = RegisterTip(1, StringTranslate.Translate("返回上一步"));
        mouseLeftInBuildModeX = RegisterTip(0, StringTranslate.Translate("点击建筑确认拆除"));
        mouseRightInBuildModeX = RegisterTip(1, StringTranslate.Translate("退出拆除模式"));
        rKeyInBuildMode2 = RegisterTip("R/→", StringTranslate.Translate("切换路径"));
        shiftInBuildMode2 = RegisterTip("SHIFT", StringTranslate.Translate("按住忽略建筑吸附"));
        upKeyInBuildMode2 = RegisterTip("↑", StringTranslate.Translate("升高一级"));
        downKeyInBuildMode2 = RegisterTip("↓", StringTranslate.Translate("下降一级"));
        zeroKeyInBuildMode2 = RegisterTip("0", StringTranslate.Translate("重置至地面"));
        plusKeyInBuildMode4 = RegisterTip("+", StringTranslate.Translate("扩大光标"));
        minusKeyInBuildMode4 = RegisterTip("-", StringTranslate.Translate("缩小光标"));
        putBackKeyInHand = RegisterTip(1, StringTranslate.Translate("放回物品"));
        deleteKeyInHand = RegisterTip("Delete", StringTranslate.Translate("丢弃物品"));
        altKeyWhenFly = RegisterTip("ALT", StringTranslate.Translate("返回陆地"));
    }

    /// <summary>
    /// Computes the shared conditions first, then assigns every field's desired flag. Most flags
    /// also require !onGUI and !_du. shiftInBuildMode0, shiftInBuildMode1 and shiftInBuildMode2
    /// skip both checks.
    /// </summary>
    void UpdateTipDesiredState()
    {
        var cmdType = controller.cmd.type;
        // The sign of cmd.mode separates build (zero or above) from destruct (below zero) under
        // the same Build command, so the two flags never hold together.
        bool inBuildMode = cmdType == ECommand.Build && controller.cmd.mode >= 0;
        bool inDestruct = cmdType == ECommand.Build && controller.cmd.mode < 0;
        bool onGUI = VFInput.onGUI;
        int mode = controller.cmd.mode;
        int stage = controller.cmd.stage;
        bool handEmpty = player.inhandItemId == 0 && player.inhandItemCount == 0;
        bool inventoryActive = uiGame.inventory.active;
        bool storageActive = uiGame.storageWindow.active;
        bool hasMulStorageActive = UIStorageGrid.openedStorages.Count > 1;
        bool anyFunctionWindow = uiGame.isAnyFunctionWindowActive && !storageActive;
        //检测有没有已打开的仓库还有存货
        bool someOneHaveStuff = false;
        // itemProto can be null, for example with an empty hand. Every flag that reads it checks
        // for null first.
        var itemProto = LDB.items.Select(player.inhandItemId);
        // Scans opened storage grids until the first grid slot with a positive count. Entries
        // whose data is not a StorageComponent are skipped. With no opened grids the result stays
        // false.
        for (int i = 0; i < UIStorageGrid.openedStorages.Count; i++)
        {
            var gird = UIStorageGrid.openedStorages[i];
            StorageComponent storage = gird.data as StorageComponent;
            if (storage != null)
            {
                for (int j = 0; j < storage.size; j++)
                {
                    if (storage.grids[j].count > 0)
                    {
                        someOneHaveStuff = true;
                        break;
                    }
                }
            }
            if (someOneHaveStuff) break;
        }
        // The storage window must be open exactly when more than one storage grid is open.
        // Example: two grids open need storageActive, and one grid needs it closed.
        // anyFunctionWindow already excludes the storage window.
        bool inPackage = !inBuildMode && someOneHaveStuff && handEmpty && inventoryActive && ((hasMulStorageActive && storageActive) || (!hasMulStorageActive && !storageActive)) && !anyFunctionWindow;

        if (player.inhandItemCount > 0)
        {
            handItemCounter++;
        }
        else
        {
            handItemCounter = 0;
        }

        // _du is true when viewMode, cast to int, is 3 or more. Most flags below then go false.
        var _du = ((int)UIGame.viewMode >= 3);

        mouseLeftInPackageEmptyHand.desired = inPackage && !_du;
        mouseRightInPackageEmptyHand.desired = inPackage && !_du;
        shiftInPackageEmptyHand.desired = inPackage && !storageActive && !_du;
        ctrlInPackageEmptyHand.desired = inPackage && !storageActive && !_du;
        shiftTransPackageEmptyHand.desired = inPackage && storageActive && !_du;
        ctrlTransPackageEmptyHand.desired = inPackage && storageActive && !_du;
        mouseRightInBuildMode0.desired = inBuildMode && mode == 0 && !_du;
        mouseLeftInBuildMode1.desired = inBuildMode && mode == 1 && !onGUI && !_du;
        rKeyInBuildMode1.desired = inBuildMode && mode == 1 && !onGUI && !_du;
        tabInBuildMode1.desired = inBuildMode && mode == 1 && itemProto != null && itemProto.ModelCount > 1 && !onGUI && !_du;
        shiftInBuildMode1.desired = inBuildMode && mode == 1 && itemProto != null && itemProto.prefabDesc.minerType == EMinerType.Vein;
        shiftInBuildMode2.desired = inBuildMode && mode == 2 && itemProto != null && itemProto.prefabDesc.isBelt;
        // Shown in build or destruct mode when not paused, but only if neither the mode-1 vein
        // shift hint nor the mode-2 belt shift hint is desired. That leaves at most one of the
        // three SHIFT build hints desired at a time.
        shiftInBuildMode0.desired = (inBuildMode || inDestruct) && !GameMain.isPaused && !shiftInBuildMode1.desired && !shiftInBuildMode2.desired;
        rKeyInBuildMode2.desired = inBuildMode && mode == 2 && stage == 1 && !onGUI && !_du;
        mouseLeftInBuildMode2Stage0.desired = inBuildMode && mode == 2 && stage == 0 && !onGUI && !_du;
        mouseLeftInBuildMode2Stage1.desired = inBuildMode && mode == 2 && stage == 1 && !onGUI && !_du;
        mouseRightInBuildMode2Stage1.desired = inBuildMode && mode == 2 && stage == 1 && !onGUI && !_du;
        mouseLeftInBuildMode3Stage0.desired = inBuildMode && mode == 3 && stage == 0 && !onGUI && !_du;
        mouseLeftInBuildMode3Stage1.desired = inBuildMode && mode == 3 && stage == 1 && !onGUI && !_du;
        mouseRightInBuildMode3Stage1.desired = inBuildMode && mode == 3 && stage == 1 && !onGUI && !_du;
        mouseLeftInBuildModeX.desired = inDestruct && !onGUI && !_du;
        mouseRightInBuildModeX.desired = inDestruct && !onGUI && !_du;
        upKeyInBuildMode2.desired = inBuildMode && mode == 2 && !onGUI && !_du;
        downKeyInBuildMode2.desired = inBuildMode && mode == 2 && !onGUI && !_du;
        zeroKeyInBuildMode2.desired = inBuildMode && mode == 2 && !onGUI && !_du;
        plusKeyInBuildMode4.desired = inBuildMode && mode == 4 && !onGUI && !_du;
        minusKeyInBuildMode4.desired = inBuildMode && mode == 4 && !onGUI && !_du;
        // Requires an item id in hand. Outside build mode, including destruct, that is enough. In
        // build mode it also needs mode above 0 at stage 0.
        putBackKeyInHand.desired = player.inhandItemId > 0 && (!inBuildMode || (mode > 0 && stage == 0)) && !onGUI && !_du;
        // handItemCounter must exceed 2, so this hint waits until at least the third consecutive
        // update with an item in hand.
        deleteKeyInHand.desired = handItemCounter > 2 && !onGUI && !_du;
        // Needs fly movement outside build mode and a non-null local planet whose type is not Gas.
        altKeyWhenFly.desired = player.movementState == EMovementState.Fly && !inBuildMode && !_du && GameMain.localPlanet != null && GameMain.localPlanet.type != EPlanetType.Gas;
    }
}
