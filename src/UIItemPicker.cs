/*
 * Shows a grid of unlocked item icons, 12 columns by 7 rows, and reports the clicked item through
 * a callback. Popup opens the single picker held by UIRoot, or calls the callback with null at
 * once when there is no root, the picker isn't inited, or it is already open. Every icon is drawn
 * by one RawImage whose material copy reads a compute buffer of icon indices. RefreshIcons fills
 * indexArray and protoArray for the chosen type, and each update uploads indexArray, finds the
 * hovered cell and shows a delayed item tip. A click records the hovered item and closes; closing
 * passes selectedProto, or null, to the callback once and then clears it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIItemPicker : ManualBehaviour
{
    /// <summary>
    /// The visible grid is 12 x 7 = 84 cells; the arrays hold 120, and cells past 84 stay empty
    /// because RefreshIcons only fills rows under 7.
    /// </summary>
    private const int colCount = 12;
    private const int rowCount = 7;

    /// <summary>
    /// Cell pitch in UI units, used for hover hit-testing and tip placement.
    /// </summary>
    private const int kGridSize = 46;
    private const int kPadding = 3;

    [SerializeField]
    private RectTransform pickerTrans;
    [SerializeField]
    private UIButton typeButton1;
    [SerializeField]
    private UIButton typeButton2;

    [SerializeField]
    private Image selImage;
    [SerializeField]
    private RawImage iconImage;
    private EventTrigger eventTrigger;
    private Material iconMat;

    private uint[] indexArray;
    private ItemProto[] protoArray;
    private ComputeBuffer indexBuffer;

    private ItemProto selectedProto;
    private int hoveredIndex;
    /// <summary>
    /// Item group shown, 1 or 2 from the type buttons; _OnOpen replaces 0 with 1.
    /// </summary>
    private int currentType = 1;

    /// <summary>
    /// Set by Popup and called from _OnClose.
    /// </summary>
    public Action<ItemProto> onReturn;
    [SerializeField]
    private bool showTips = true;
    [SerializeField]
    private float showTipsDelay = 0.4f;
    [SerializeField]
    private int tipAnchor = 7;

    private UIItemTip screenTip;
    /// <summary>
    /// Hover time on item cells; it keeps growing when moving between items and resets only over an
    /// empty cell or outside the box.
    /// </summary>
    private float mouseInTime;
    private bool mouseInBox;

    /// <summary>
    /// Every path ends in either an opened picker holding the callback or an immediate null reply,
    /// so a caller always gets an answer.
    /// </summary>
    public static void Popup(Vector2 pos, Action<ItemProto> _onReturn)
    {
        if ((UnityEngine.Object)UIRoot.instance == (UnityEngine.Object)null)
        {
            if ((Delegate)_onReturn != (Delegate)null)
            {
                _onReturn((ItemProto)null);
            }
        }
        else
        {
            UIItemPicker itemPicker = UIRoot.instance.uiGame.itemPicker;
            if (!itemPicker.inited || itemPicker.active)
            {
                if ((Delegate)_onReturn != (Delegate)null)
                {
                    _onReturn((ItemProto)null);
                }
            }
            else
            {
                // The callback is stored before _Open, and the position is applied after _Open has
                // run.
                itemPicker.onReturn = _onReturn;
                itemPicker._Open();
                itemPicker.pickerTrans.anchoredPosition = pos;
            }
        }
    }

    /// <summary>
    /// Closing runs _OnClose, which reports selectedProto, and that is null unless a cell was
    /// clicked.
    /// </summary>
    public static void Close()
    {
        if ((UnityEngine.Object)UIRoot.instance == (UnityEngine.Object)null)
        {
            return;
        }
        UIItemPicker itemPicker = UIRoot.instance.uiGame.itemPicker;
        if (!itemPicker.active)
        {
            return;
        }
        itemPicker._Close();
    }

    public static bool isOpened
    {
        get
        {
            if ((UnityEngine.Object)UIRoot.instance == (UnityEngine.Object)null)
            {
                return false;
            }
            UIItemPicker itemPicker = UIRoot.instance.uiGame.itemPicker;
            return itemPicker.active;
        }
    }

    protected override void _OnCreate()
    {
        // A copy of the material, so setting the buffer and vectors here doesn't change the
        // material asset other images use.
        iconMat = UnityEngine.Object.Instantiate<Material>(iconImage.material);
        iconImage.material = iconMat;

        indexArray = new uint[120];
        // A stride of 4 bytes matches one uint per cell.
        indexBuffer = new ComputeBuffer(indexArray.Length, 4);
        protoArray = new ItemProto[120];

        // Tags the two buttons with the type values 1 and 2 that OnTypeButtonClick compares
        // against.
        typeButton1.data = 1;
        typeButton2.data = 2;

        // Pointer events on the icon image drive hover tracking and the click that picks an item.
        eventTrigger = iconImage.gameObject.AddComponent<EventTrigger>();

        EventTrigger.Entry entry = null;
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerDown;
        entry.callback.AddListener(OnBoxMouseDown);
        eventTrigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerEnter;
        entry.callback.AddListener(OnBoxMouseEnter);
        eventTrigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerExit;
        entry.callback.AddListener(OnBoxMouseExit);
        eventTrigger.triggers.Add(entry);

        SetMaterialProps();
    }

    protected override void _OnDestroy()
    {
        if (screenTip != null)
        {
            UnityEngine.Object.Destroy(screenTip.gameObject);
            screenTip = null;
        }
        UnityEngine.Object.Destroy(iconMat);
        iconMat = null;
        indexBuffer.Release();
        indexBuffer = null;
    }

    protected override bool _OnInit()
    {
        Array.Clear(indexArray, 0, indexArray.Length);
        Array.Clear(protoArray, 0, protoArray.Length);
        iconImage.texture = GameMain.iconSet.texture;
        return true;
    }

    protected override void _OnFree()
    {
        Array.Clear(indexArray, 0, indexArray.Length);
        Array.Clear(protoArray, 0, protoArray.Length);
    }

    protected override void _OnRegEvent()
    {
        typeButton1.onClick += OnTypeButtonClick;
        typeButton2.onClick += OnTypeButtonClick;
    }

    protected override void _OnUnregEvent()
    {
        typeButton1.onClick -= OnTypeButtonClick;
        typeButton2.onClick -= OnTypeButtonClick;
    }

    protected override void _OnOpen()
    {
        // Order matters: OnTypeButtonClick rebuilds the arrays for currentType, then SetBufferData
        // uploads them and SetMaterialProps rebinds the buffer.
        Array.Clear(indexArray, 0, indexArray.Length);
        Array.Clear(protoArray, 0, protoArray.Length);
        if (currentType == 0)
        {
            currentType = 1;
        }
        iconImage.texture = GameMain.iconSet.texture;
        OnTypeButtonClick(currentType);
        SetBufferData();
        SetMaterialProps();

        mouseInBox = false;
        hoveredIndex = -1;
        selectedProto = null;
    }

    protected override void _OnClose()
    {
        if (onReturn != null)
        {
            // The callback runs once and is cleared, so a later close reports nothing.
            onReturn(selectedProto);
            onReturn = null;
        }
        if (screenTip != null)
        {
            screenTip.gameObject.SetActive(false);
        }
        Array.Clear(indexArray, 0, indexArray.Length);
        Array.Clear(protoArray, 0, protoArray.Length);

        mouseInBox = false;
        hoveredIndex = -1;
        selectedProto = null;
        onReturn = null;
    }

    protected override void _OnUpdate()
    {
        // Hover is tested and the index array re-uploaded every frame.
        TestMouseIndex();
        SetBufferData();

        if (showTips)
        {
            int hoveredX = -1;
            int hoveredY = -1;
            int num = 0;
            if (hoveredIndex >= 0)
            {
                num = (protoArray[hoveredIndex] == null) ? 0 : protoArray[hoveredIndex].ID;
                hoveredX = hoveredIndex % colCount;
                hoveredY = hoveredIndex / colCount;
            }
            ItemProto itemProto = (num == 0) ? null : LDB.items.Select(num);
            if (itemProto != null)
            {
                mouseInTime += Time.deltaTime;
                if (mouseInTime > showTipsDelay)
                {
                    if (screenTip == null)
                    {
                        // The tip is created once and then reused, anchored to the icon image at
                        // the hovered cell's offset, so cell (2,1) gives (107, -96). SetTip runs
                        // only when the tip was hidden or the item changed.
                        screenTip = UIItemTip.Create(num, tipAnchor, new Vector2(hoveredX * kGridSize + 15, -hoveredY * kGridSize - 50), iconImage.transform, false);
                    }
                    if (!screenTip.gameObject.activeSelf)
                    {
                        screenTip.gameObject.SetActive(true);
                        screenTip.SetTip(num, tipAnchor, new Vector2(hoveredX * kGridSize + 15, -hoveredY * kGridSize - 50), iconImage.transform, false);
                    }
                    else if (screenTip.showingItemId != num)
                    {
                        screenTip.SetTip(num, tipAnchor, new Vector2(hoveredX * kGridSize + 15, -hoveredY * kGridSize - 50), iconImage.transform, false);
                    }
                }
            }
            else
            {
                if (mouseInTime > 0f)
                {
                    mouseInTime = 0f;
                }
                if (screenTip != null)
                {
                    screenTip.showingItemId = 0;
                    screenTip.gameObject.SetActive(false);
                }
            }
        }
    }

    private void SetMaterialProps()
    {
        iconMat.SetBuffer("_IndexBuffer", indexBuffer);
        // The grid and icon-rectangle values go to the shader as given; colCount and rowCount must
        // match the layout that TestMouseIndex and RefreshIcons use.
        float iconSize = 0.06521739f;
        float iconScale = 1.15f;
        Vector4 gridParam = new Vector4(colCount, rowCount, 0.04f, 0.04f);
        Vector4 texcoordRect = new Vector4(iconSize, iconSize, iconScale, iconScale);
        iconMat.SetVector("_Grid", gridParam);
        iconMat.SetVector("_Rect", texcoordRect);
    }

    private void SetBufferData()
    {
        indexBuffer.SetData(indexArray);
    }

    private void RefreshIcons()
    {
        Array.Clear(indexArray, 0, indexArray.Length);
        Array.Clear(protoArray, 0, protoArray.Length);
        GameHistoryData history = GameMain.history;
        ItemProto[] dataArray = LDB.items.dataArray;
        IconSet iconPool = GameMain.iconSet;
        for (int i = 0; i < dataArray.Length; i++)
        {
            // GridIndex is read as type*1000 + row*100 + column, with row and column counted from
            // 1; here gridX is the row and gridY the column. For example, 1203 gives type 1 and
            // zero-based row 1, column 2, so cell 1*12+2 = 14.
            if (dataArray[i].GridIndex >= 1101)
            {
                if (history.ItemUnlocked(dataArray[i].ID))
                {
                    int type = dataArray[i].GridIndex / 1000;
                    int gridX = (dataArray[i].GridIndex - type * 1000) / 100 - 1;
                    int gridY = dataArray[i].GridIndex % 100 - 1;
                    if (gridX < 0 || gridY < 0 || gridX >= rowCount || gridY >= colCount)
                    {
                        continue;
                    }
                    int gridIndex = gridX * colCount + gridY;
                    if (gridIndex < 0 || gridIndex >= indexArray.Length)
                    {
                        continue;
                    }
                    // Only unlocked items of currentType in range are placed; a later item with
                    // the same cell overwrites an earlier one.
                    if (type == currentType)
                    {
                        indexArray[gridIndex] = iconPool.itemIconIndex[dataArray[i].ID];
                        protoArray[gridIndex] = dataArray[i];
                    }
                }
            }
        }
    }

    private void OnTypeButtonClick(int type)
    {
        currentType = type;
        RefreshIcons();
        // The active type's button is highlighted and made non-interactable; the other is
        // re-enabled.
        typeButton1.highlighted = (type == 1);
        typeButton2.highlighted = (type == 2);
        typeButton1.button.interactable = (type != 1);
        typeButton2.button.interactable = (type != 2);
    }

    private void TestMouseIndex()
    {
        int num = -1;
        if (mouseInBox)
        {
            Vector2 empty;
            if (UIRoot.ScreenPointIntoRect(Input.mousePosition, iconImage.rectTransform, out empty))
            {
                // The local point is split into 46-unit cells, with y negated so points below the
                // origin give rows from 0: (100, -60) is column 2, row 1, index 14.
                int num2 = Mathf.FloorToInt(empty.x / kGridSize);
                int num3 = Mathf.FloorToInt(-empty.y / kGridSize);
                if (num2 >= 0 && num3 >= 0 && num2 < colCount && num3 < rowCount)
                {
                    num = num2 + num3 * colCount;
                }
            }
            // An empty cell counts as no hover, which also hides the highlight below.
            if (num >= 0 && num < protoArray.Length && protoArray[num] == null)
            {
                num = -1;
            }
        }
        hoveredIndex = num;
        if (hoveredIndex >= 0)
        {
            // The highlight frame is drawn one unit up and left of the cell.
            selImage.rectTransform.anchoredPosition = new Vector2(hoveredIndex % colCount * 46 - 1, -(hoveredIndex / colCount) * 46 + 1);
            selImage.gameObject.SetActive(true);
        }
        else
        {
            selImage.rectTransform.anchoredPosition = new Vector2(-1f, 1f);
            selImage.gameObject.SetActive(false);
        }
    }

    private void OnBoxMouseDown(BaseEventData evtData)
    {
        // Only a hovered, non-empty cell counts; _Close then passes the item on through _OnClose.
        if (hoveredIndex >= 0)
        {
            selectedProto = protoArray[hoveredIndex];
            VFInput.UseRtsConfirm();
            _Close();
        }
    }

    private void OnBoxMouseEnter(BaseEventData evtData)
    {
        mouseInBox = true;
    }

    private void OnBoxMouseExit(BaseEventData evtData)
    {
        mouseInBox = false;
        // Hover is cleared at once; TestMouseIndex would also yield -1 on the next update now that
        // mouseInBox is false.
        hoveredIndex = -1;
    }
}
