/*
 * Shows a live inspection panel for one conveyor belt in the local factory: setting beltId binds
 * it, and every _OnUpdate reads the belt's cargo path to show segment length, speed, path id, node
 * and cargo counts and the item at the belt's pivot. While the take-back control is pressed with
 * items in hand, one item per frame goes onto the belt; with an empty hand, the belt's items are
 * picked up each frame while an item is at the pivot. The press state comes from
 * OnTakeBackPointerDown and OnTakeBackPointerUp and is cleared on close or when the application
 * loses focus.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIBeltWindow : ManualBehaviour
{
    [SerializeField]
    private RectTransform windowTrans;
    [SerializeField]
    private UnityEngine.UI.Text titleText;
    [SerializeField]
    private UnityEngine.UI.Text idText;
    [SerializeField]
    private UnityEngine.UI.Text lengthText;
    [SerializeField]
    private UnityEngine.UI.Text speedText;
    [SerializeField]
    private UnityEngine.UI.Text pathIdText;
    [SerializeField]
    private UnityEngine.UI.Text pathNodeCntText;
    [SerializeField]
    private UnityEngine.UI.Text pathCargoCntText;
    [SerializeField]
    private UnityEngine.UI.Image itemIcon;
    [SerializeField]
    private UIButton itemUIButton;
    private int _beltId;
    /// <summary>
    /// Seconds since an item was last seen at the pivot; the tooltip is cleared once it exceeds 2.
    /// </summary>
    private float emptyTime;
    private bool pointerPress;
    /// <summary>
    /// Set when a press starts: true if the hand held items, which selects putting over picking up
    /// for that whole press.
    /// </summary>
    private bool pointerPut;
    /// <summary>
    /// The setter reacts only to a different value, so assigning the same id does not run
    /// OnBeltIdChange again.
    /// </summary>
    public int beltId
    {
        get
        {
            return this._beltId;
        }
        set
        {
            if (this._beltId != value)
            {
                this._beltId = value;
                this.OnBeltIdChange();
            }
        }
    }
    public PlanetFactory factory;
    public CargoTraffic traffic;
    public Player player;
    protected override void _OnCreate()
    {
    }
    protected override void _OnDestroy()
    {
    }
    protected override bool _OnInit()
    {
        return true;
    }
    protected override void _OnFree()
    {
    }
    protected override void _OnOpen()
    {
        if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
        {
            this.factory = GameMain.localPlanet.factory;
            this.traffic = this.factory.cargoTraffic;
            this.player = GameMain.mainPlayer;
            this.OnBeltIdChange();
        }
        this.emptyTime = 0f;
        base.transform.SetAsLastSibling();
    }
    protected override void _OnClose()
    {
        // Ends the player's inspection if it targets this belt's entity.
        if (this.beltId != 0)
        {
            PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
            if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity && this.factory.entityPool[actionInspect.inspectId].beltId == this.beltId)
            {
                actionInspect.InspectNothing();
            }
        }
        this.beltId = 0;
        this.factory = null;
        this.traffic = null;
        this.player = null;
        this.pointerPress = false;
        this.pointerPut = false;
        this.emptyTime = 0f;
    }
    protected override void _OnUpdate()
    {
        if (this.beltId == 0 || this.factory == null)
        {
            this._Close();
            return;
        }
        BeltComponent beltComponent = this.traffic.beltPool[this.beltId];
        if (beltComponent.id != this.beltId)
        {
            this._Close();
            return;
        }
        int segPathId = beltComponent.segPathId;
        CargoPath cargoPath = this.traffic.GetCargoPath(segPathId);
        float num = 0f;
        int j = 0;
        int i = 0;
        int num4 = 0;
        ItemProto itemProto = null;
        if (cargoPath != null)
        {
            // Measures the segment: the point range is clamped to indices 4 through pathLength -
            // 6. For example, segIndex 2 and segLength 10 on a 100-point path give 4..11, and the
            // distances between consecutive points from 4 to 11 are summed.
            int num2 = beltComponent.segIndex;
            int num3 = beltComponent.segIndex + beltComponent.segLength - 1;
            if (num2 < 4)
            {
                num2 = 4;
            }
            if (num3 > cargoPath.pathLength - 5 - 1)
            {
                num3 = cargoPath.pathLength - 5 - 1;
            }
            for (int k = num2; k < num3; k++)
            {
                Vector3 a = cargoPath.pointPos[k];
                Vector3 b = cargoPath.pointPos[k + 1];
                num += Vector3.Distance(a, b);
            }
            // Half of the neighbouring step is added on each side that was not clamped.
            if (num2 > 4)
            {
                Vector3 a2 = cargoPath.pointPos[num2];
                Vector3 b2 = cargoPath.pointPos[num2 - 1];
                num += Vector3.Distance(a2, b2) * 0.5f;
            }
            if (num3 < cargoPath.pathLength - 5 - 1)
            {
                Vector3 a3 = cargoPath.pointPos[num3];
                Vector3 b3 = cargoPath.pointPos[num3 + 1];
                num += Vector3.Distance(a3, b3) * 0.5f;
            }
            j = cargoPath.belts.Count;
            // Counts bytes equal to 246 in the buffer, skipping the 9 bytes after each match; the
            // total is shown as the path's cargo count.
            for (int l = 0; l < cargoPath.pathLength; l++)
            {
                if (cargoPath.buffer[l] == 246)
                {
                    i++;
                    l += 9;
                }
            }
            // Looks up the item at the belt's pivot: a zero byte there means none; otherwise the
            // nearest 246 at or before the pivot is searched for backward.
            int num5 = beltComponent.segIndex + beltComponent.segPivotOffset;
            byte b4 = cargoPath.buffer[num5];
            if (b4 == 0)
            {
                num4 = 0;
            }
            else
            {
                int num6 = -1;
                for (int m = num5; m >= 0; m--)
                {
                    if (cargoPath.buffer[m] == 246)
                    {
                        num6 = m;
                        break;
                    }
                }
                if (num6 >= 0)
                {
                    int num7 = num6 + 4;
                    // Bytes 5 to 8 after the match form a base-100 id, each stored plus one: bytes
                    // 3, 2, 1, 1 give 2 + 1 * 100 = 102.
                    int num8 = (cargoPath.buffer[num7 + 1] - 1) + (cargoPath.buffer[num7 + 2] - 1) * 100 + (cargoPath.buffer[num7 + 3] - 1) * 10000 + (cargoPath.buffer[num7 + 4] - 1) * 1000000;
                    Cargo cargo = this.traffic.container.cargoPool[num8];
                    num4 = cargo.item;
                    itemProto = LDB.items.Select(num4);
                }
            }
            // Acts on every frame while pressed: with items in hand, one is put on the belt and
            // the hand is emptied when it runs out; otherwise the belt's items go into the package
            // if an item is at the pivot.
            if (this.pointerPress)
            {
                if (this.pointerPut)
                {
                    if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0 && this.traffic.PutItemOnBelt(this.beltId, this.player.inhandItemId))
                    {
                        this.player.UseHandItems(1);
                        if (this.player.inhandItemCount == 0)
                        {
                            this.player.SetHandItems(0, 0, 0);
                        }
                    }
                }
                else if (itemProto != null)
                {
                    this.traffic.PickupBeltItems(this.player.package, this.beltId, false);
                }
            }
        }
        // Shown speed is speed * 60 / 10, so speed 1 shows 6.
        float num9 = beltComponent.speed * 60f / 10f;
        this.idText.text = "节点号".Translate() + this.beltId.ToString();
        this.lengthText.text = "带长度".Translate() + num.ToString("0.00") + " m";
        this.speedText.text = "带速度".Translate() + num9.ToString() + "货物每秒".Translate();
        this.pathIdText.text = "线路号".Translate() + segPathId.ToString();
        this.pathNodeCntText.text = "线路节点数".Translate() + j.ToString();
        this.pathCargoCntText.text = "线路货物数".Translate() + i.ToString();
        this.itemIcon.sprite = ((itemProto != null) ? itemProto.iconSprite : null);
        this.itemIcon.enabled = (this.itemIcon.sprite != null);
        // The tooltip keeps the last item until no item has been seen for more than 2 seconds.
        if (itemProto != null)
        {
            this.itemUIButton.tips.itemId = itemProto.ID;
            this.emptyTime = 0f;
            return;
        }
        this.emptyTime += Time.deltaTime;
        if (this.emptyTime > 2f)
        {
            this.itemUIButton.tips.itemId = 0;
        }
    }
    private void OnBeltIdChange()
    {
        if (!this.active)
        {
            return;
        }
        if (this.beltId == 0 || this.factory == null)
        {
            this._Close();
            return;
        }
        BeltComponent beltComponent = this.traffic.beltPool[this.beltId];
        if (beltComponent.id != this.beltId)
        {
            this._Close();
            return;
        }
        ItemProto itemProto = LDB.items.Select((int)this.factory.entityPool[beltComponent.entityId].protoId);
        this.titleText.text = itemProto.name;
        this.itemUIButton.tips.itemId = 0;
    }
    /// <summary>
    /// Decides at press time whether this press puts items (hand not empty) or picks them up.
    /// </summary>
    public void OnTakeBackPointerDown()
    {
        this.pointerPress = true;
        if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0)
        {
            this.pointerPut = true;
            return;
        }
        this.pointerPut = false;
    }
    public void OnTakeBackPointerUp()
    {
        this.pointerPress = false;
        this.pointerPut = false;
    }
    /// <summary>
    /// Unity calls this when focus changes; losing focus drops the press, so a release missed while
    /// unfocused does not keep acting.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            this.pointerPress = false;
            this.pointerPut = false;
        }
    }
}
