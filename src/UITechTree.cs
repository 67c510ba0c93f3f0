using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UITechTree : ManualBehaviour
{
    /// <summary>
    /// Template instantiated once per tech in _OnInit; each copy is parented to graphGroup0 or
    /// graphGroup1 according to the tech's page.
    /// </summary>
    [SerializeField] private UITechNode nodePrefab;
    /// <summary>
    /// Container for page 0 nodes. SetPanelTrans moves and scales it from scrollPos0 and viewScale,
    /// and only one of the two groups is active at a time.
    /// </summary>
    [SerializeField] private RectTransform graphGroup0;
    [SerializeField] private RectTransform graphGroup1;
    [SerializeField] private UIRandomTip randTip1;
    [SerializeField] private UIRandomTip randTip2;
    [SerializeField] private UIResearchQueue resQueueUI;

    /// <summary>
    /// Seconds since the panel last opened; _OnUpdate adds to it and the random-tip check waits
    /// until it passes 1.5.
    /// </summary>
    private float openedTime;
    /// <summary>
    /// Seconds since ResetTipDelay last ran (each tech unlock calls it); the random-tip check also
    /// needs it above 3.
    /// </summary>
    private float tipDelay;
    /// <summary>
    /// Within this class only ShowRandomTip1 sets this flag, and nothing here clears it.
    /// </summary>
    private bool randTip1Shown;
    private bool randTip2Shown;
    [SerializeField] private Button tabButton0;
    [SerializeField] private Button tabButton1;
    [SerializeField] private Text tabButtonText0;
    [SerializeField] private Text tabButtonText1;
    [SerializeField] private Image tabButtonBar0;
    [SerializeField] private Image tabButtonBar1;
    [SerializeField] private Color pageActiveColor;
    [SerializeField] private Color pageDeactiveColor;
    [SerializeField] private Color pageActiveColor1;
    [SerializeField] private Color pageDeactiveColor1;
    [SerializeField] private Text dataValueText;
    [SerializeField] private RectTransform dataValueGroup;
    public Vector2 initScrollPos0;
    public Vector2 initScrollPos1;
    /// <summary>
    /// Per-page scroll position saved at the end of each _OnUpdate and restored by OnPageChanged,
    /// so each page reopens where it was left.
    /// </summary>
    private Vector2 lastScrollPos0;
    private Vector2 lastScrollPos1;
    /// <summary>
    /// Per-page zoom target saved each frame and restored by OnPageChanged; _OnInit starts both at
    /// 0.5.
    /// </summary>
    private float lastViewScale0;
    private float lastViewScale1;
    private Vector2 scrollPos0;
    private Vector2 scrollPos1;
    /// <summary>
    /// Current rendered scale; UpdateScale tweens it toward viewScaleTarget. Targets take the
    /// discrete values 1/3, 0.5 and 1.
    /// </summary>
    private float viewScale = 0.5f;
    private float viewScaleTarget = 0.5f;
    /// <summary>
    /// Clamp range for the scroll position, rebuilt every frame in _OnUpdate from node positions,
    /// screen size and viewScale.
    /// </summary>
    public Rect allNodeArea = new Rect(0, 0, 0, 0);
    private UITechNode _selected;
    private int _page = 0;

    public Dictionary<int, UITechNode> nodes;
    /// <summary>
    /// Row index (truncated techProto.Position.y) to the largest squeezeAmount of any node in that
    /// row; GetSqueezedPos reads it to pull lower rows upward.
    /// </summary>
    private Dictionary<int, int> squeezes;
    /// <summary>
    /// While set, UpdateCenterView glides the scroll position toward this node; dragging and the
    /// zoom-out steps clear it.
    /// </summary>
    public UITechNode centerViewNode;
    /// <summary>
    /// Wheel direction seen on the previous frame (-1, 0 or 1); a step only fires when the
    /// direction changes, so holding the wheel in one direction gives a single step.
    /// </summary>
    private int lastMouseWheelDir;
    /// <summary>
    /// Direction of the last wheel step that actually fired; UpdateScale compares it with the
    /// current direction to clear the cooldown on reversal.
    /// </summary>
    private int lastWorkedMouseWheelDir;
    private float mouseWheelCd;
    public bool isDragging;
    private Vector3 beginDragMousePos;
    private Vector2 beginDragPanelPos;
    /// <summary>
    /// Set by the blank-area pointer enter/exit handlers; UpdateDrag copies it into
    /// mouseOpInTechTree only while no mouse button is held.
    /// </summary>
    public bool mouseInTechTree;
    public bool mouseOpInTechTree;
    /// <summary>
    /// Number buffers reused by RefreshDataValueText through StringBuilderUtility.WriteKMG instead
    /// of allocating new builders each refresh.
    /// </summary>
    private StringBuilder strbld_j = new StringBuilder();
    private StringBuilder strbld_w = new StringBuilder();
    private StringBuilder strbld_s = new StringBuilder();

    public void SetPanelTrans()
    {
        // The value is snapped to a grid of 1/viewScale² in scroll units before scaling. Example:
        // scrollPos0.x = 101 at viewScale 0.5 gives Round(25.25) = 25, then 25 / 0.5 = 50.
        graphGroup0.anchoredPosition = new Vector2(Mathf.Round(scrollPos0.x * viewScale * viewScale) / viewScale, Mathf.Round(scrollPos0.y * viewScale * viewScale) / viewScale);
        graphGroup1.anchoredPosition = new Vector2(Mathf.Round(scrollPos1.x * viewScale * viewScale) / viewScale, Mathf.Round(scrollPos1.y * viewScale * viewScale) / viewScale);
        graphGroup0.localScale = new Vector3(viewScale, viewScale, viewScale);
        graphGroup1.localScale = new Vector3(viewScale, viewScale, viewScale);
    }

    /// <summary>
    /// 0 at full scale, rising to 1 at scale 0.5 and below. Example: viewScale 0.75 gives (0.25 ×
    /// 2) = 0.5.
    /// </summary>
    public float zoomed => Mathf.Clamp01((1f - viewScale) * 2f);
    /// <summary>
    /// Stays 0 down to scale 0.5 and reaches 1 at about 0.333. Example: viewScale 0.4 gives 0.1 × 6
    /// = 0.6.
    /// </summary>
    public float zoomed2 => Mathf.Clamp01((0.5f - viewScale) * 6f);

    public UITechNode selected
    {
        get
        {
            return _selected;
        }
        set
        {
            // Reassigning the same node does nothing, so it does not re-centre or re-zoom.
            if (value != _selected)
            {
                if (_selected != null) _selected.selected = false;
                _selected = value;
                if (_selected != null)
                {
                    _selected.selected = true;
                    _selected.transform.SetAsLastSibling(); // its expanded panel over its neighbours
                    centerViewNode = _selected;
                    viewScaleTarget = 1f;
                }
            }
        }
    }

    public void SelectTech(int techId)
    {
        // Unknown ids, and nodes whose parent is neither group, are ignored.
        if (nodes.ContainsKey(techId))
        {
            UITechNode node = nodes[techId];
            if (node.transform.parent == graphGroup0)
            {
                // The page goes first because a page change clears the selection; selecting before
                // switching would be undone.
                page = 0;
                selected = node;
            }
            else if (node.transform.parent == graphGroup1)
            {
                page = 1;
                selected = node;
            }
        }
    }

    public int page
    {
        get
        {
            return _page;
        }
        set
        {
            // Assigning the current page is a no-op, so OnPageChanged runs only on a real change.
            // Values other than 0 and 1 leave both groups' active state untouched.
            if (_page != value)
            {
                _page = value;
                if (page == 0)
                {
                    graphGroup0.gameObject.SetActive(true);
                    graphGroup1.gameObject.SetActive(false);
                }
                else if (page == 1)
                {
                    graphGroup0.gameObject.SetActive(false);
                    graphGroup1.gameObject.SetActive(true);
                }
                // A node on the old page must not stay selected after its group is hidden.
                selected = null;
                OnPageChanged();
            }
        }
    }

    /// <summary>
    /// Maps a grid coordinate to panel units with 114 per column and 48 per row, then subtracts the
    /// squeeze of every row whose index is above y + 2. Example: coord (2, 3) with squeezes {7: 20,
    /// 4: 10} gives (228, 144); 5 &lt; 7 subtracts 20 and 5 &lt; 4 does not, so the result is (228,
    /// 124).
    /// </summary>
    public Vector2 GetSqueezedPos(Vector2 coord)
    {
        int y = (int)coord.y;
        Vector2 vector = new Vector2(coord.x * 114f, coord.y * 48f);
        foreach (KeyValuePair<int, int> sq in squeezes)
        {
            if (y + 2 < sq.Key)
            {
                vector.y -= sq.Value;
            }
        }
        return vector;
    }

    protected override void _OnCreate()
    {
        nodes = new Dictionary<int, UITechNode>();
        squeezes = new Dictionary<int, int>();
        // Child widgets are created together with this panel and destroyed with it in _OnDestroy.
        resQueueUI._Create();
        randTip1._Create();
        randTip2._Create();
        // Each builder is pre-filled and given capacity 16 once here, then rewritten by WriteKMG
        // on each data refresh.
        strbld_j = new StringBuilder("          J\r\n", 16);
        strbld_w = new StringBuilder("          W\r\n", 16);
        strbld_s = new StringBuilder("          s\r\n", 16);
    }

    protected override void _OnDestroy()
    {
        nodes.Clear();
        nodes = null;
        squeezes.Clear();
        squeezes = null;
        resQueueUI._Destroy();
        randTip1._Destroy();
        randTip2._Destroy();
    }

    protected override bool _OnInit()
    {
        // One node is created for every tech record. Any page other than 0 goes to graphGroup1.
        foreach (TechProto proto in LDB.techs.dataArray)
        {
            UITechNode node = Instantiate(
                nodePrefab,
                proto.page == 0 ? graphGroup0 : graphGroup1);
            node.transform.localRotation = Quaternion.identity;
            node.transform.localScale = Vector3.one;
            node._Create();
            node._Init(proto);
            // Nodes are keyed by tech ID; the update loops later choose a node's page from this
            // key (below 2000 means page 0), not from proto.page.
            nodes[proto.ID] = node;
            // Only page 0 nodes in row 1 are flagged as trunk.
            if (node.techProto.Position.y == 1f && proto.page == 0)
            {
                node.inTrunk = true;
            }
        }
        resQueueUI._Init(data);
        randTip1._Init(data);
        randTip2._Init(data);
        // Both pages start from the inspector-set scroll positions at half scale.
        lastScrollPos0 = initScrollPos0;
        lastScrollPos1 = initScrollPos1;
        lastViewScale0 = 0.5f;
        lastViewScale1 = 0.5f;
        viewScale = 0.5f;
        viewScaleTarget = 0.5f;
        return true;
    }

    protected override void _OnFree()
    {
        // Node destruction happens here rather than in _OnDestroy, which only clears the
        // dictionary.
        foreach (KeyValuePair<int, UITechNode> keyValuePair in nodes)
        {
            UITechNode value = keyValuePair.Value;
            value._Destroy();
        }
        nodes.Clear();
        resQueueUI._Free();
        randTip1._Free();
        randTip2._Free();
        // Resets to page 0 for the next init. When the page was 1 this runs OnPageChanged against
        // the now empty node set.
        page = 0;
    }

    protected override void _OnOpen()
    {
        viewScale = 0.5f;
        viewScaleTarget = 0.5f;
        // With research in progress, the panel opens on the page of the current tech (ID below
        // 2000 means page 0).
        if (GameMain.history.currentTech > 0)
        {
            page = GameMain.history.currentTech < 2000 ? 0 : 1;
        }
        // Called explicitly because the page setter skips unchanged values; if the page did
        // change, this runs a second time.
        OnPageChanged();
        // Paired with the unsubscribe in _OnClose so unlock events reach the panel only while it
        // is open.
        GameMain.history.onTechUnlocked += OnTechUnlocked;
        openedTime = 0f;
        resQueueUI._Open();
        // Clears input axes so wheel input left over from before opening is not read as a zoom
        // step.
        VFInput.ResetAllAxes();
        transform.SetAsLastSibling();
    }

    public void OnPageChanged()
    {
        squeezes.Clear();

        viewScale = viewScaleTarget;

        lastMouseWheelDir = 0;
        lastWorkedMouseWheelDir = 0;
        mouseWheelCd = 0f;

        // Each page restores its own last zoom target and applies it at once, with no tween.
        if (_page == 0)
        {
            viewScale = lastViewScale0;
            viewScaleTarget = lastViewScale0;
        }
        else if (_page == 1)
        {
            viewScale = lastViewScale1;
            viewScaleTarget = lastViewScale1;
        }

        centerViewNode = null;

        if (GameMain.history.currentTech > 0)
        {
            int page = GameMain.history.currentTech < 2000 ? 0 : 1;
            // The current tech is auto-selected only when it is on the visible page and that page
            // was last left fully zoomed in. Otherwise nothing is selected.
            if (page == this.page && viewScaleTarget == 1f)
            {
                if (nodes.ContainsKey(GameMain.history.currentTech))
                {
                    selected = nodes[GameMain.history.currentTech];
                }
                else
                {
                    selected = null;
                }
            }
            else
            {
                selected = null;
            }
        }
        else
        {
            selected = null;
        }

        // The active tab is made non-interactive so it cannot be clicked again.
        tabButton0.interactable = _page != 0;
        tabButton1.interactable = _page != 1;
        tabButtonText0.raycastTarget = _page != 0;
        tabButtonText1.raycastTarget = _page != 1;

        tabButtonText0.color = _page == 0 ? pageActiveColor : pageDeactiveColor;
        tabButtonText1.color = _page == 1 ? pageActiveColor : pageDeactiveColor;

        // CJK text gets larger font sizes: 40 for the active tab and 26 for the other, against 26
        // and 22 otherwise.
        int fs1 = Localization.isCJK ? 40 : 26;
        int fs2 = Localization.isCJK ? 26 : 22;
        
        tabButtonText0.fontSize = tabButtonText0.resizeTextMaxSize = _page == 0 ? fs1 : fs2;
        tabButtonText1.fontSize = tabButtonText1.resizeTextMaxSize = _page == 1 ? fs1 : fs2;

        tabButtonBar0.color = _page == 0 ? pageActiveColor1 : pageDeactiveColor1;
        tabButtonBar1.color = _page == 1 ? pageActiveColor1 : pageDeactiveColor1;

        // Both pages restore their saved scroll, then centring on the selection (if any) overrides
        // the visible page's value without a tween.
        scrollPos0 = lastScrollPos0;
        scrollPos1 = lastScrollPos1;
        centerViewNode = selected;
        UpdateCenterView(true);
        foreach (KeyValuePair<int, UITechNode> keyValuePair in nodes)
        {
            UITechNode value = keyValuePair.Value;
            value._Open();
        }
        // Squeezes are rebuilt after the nodes open and before their layouts update, because
        // GetSqueezedPos depends on them.
        SummingSqueeze();

        foreach (KeyValuePair<int, UITechNode> keyValuePair in nodes)
        {
            UITechNode value = keyValuePair.Value;
            value.isPointerEntered = false;
            value.UpdateInfoDynamic(true);
            value.UpdateLayoutDynamic(true, true);
        }
        // Connections are refreshed in a separate pass, after every node has its new layout.
        foreach (KeyValuePair<int, UITechNode> keyValuePair in nodes)
        {
            UITechNode value = keyValuePair.Value;
            value.UpdateConnDynamic();
        }
        if (page == 1)
        {
            RefreshDataValueText();
        }
        // The data value panel is only visible on page 1.
        dataValueGroup.gameObject.SetActive(page == 1);
        SetPanelTrans();
    }

    protected override void _OnClose()
    {
        foreach (KeyValuePair<int, UITechNode> keyValuePair in nodes)
        {
            UITechNode value = keyValuePair.Value;
            value._Close();
        }

        // Input state is cleared so a drag or hover from this session does not carry into the next
        // open.
        isDragging = false;
        mouseInTechTree = false;
        mouseOpInTechTree = false;

        GameMain.history.onTechUnlocked -= OnTechUnlocked;
        squeezes.Clear();
        resQueueUI._Close();
        randTip1._Close();
        randTip2._Close();
        randTip2Shown = false;
        openedTime = 0f;
    }

    private void OnApplicationFocus(bool focus)
    {
        // Losing focus ends any drag. On regaining it, the pointer is assumed to be over the tree
        // whenever the panel is active.
        if (!focus)
        {
            isDragging = false;
            mouseInTechTree = false;
        }
        else
        {
            if (active)
            {
                mouseInTechTree = true;
            }
            else
            {
                mouseInTechTree = false;
            }
        }
    }

    private void UpdateDrag()
    {
        // The permission to operate is latched only while no button is held. A press that starts
        // outside the tree therefore cannot become a drag when the pointer moves in.
        if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2))
        {
            mouseOpInTechTree = mouseInTechTree;
        }
        if (mouseOpInTechTree)
        {
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
            {
                // Any of the three buttons starts a drag. The panel position is recorded so
                // movement is applied from the start point rather than per frame.
                isDragging = true;
                beginDragMousePos = Input.mousePosition;
                if (page == 0)
                {
                    beginDragPanelPos = scrollPos0;
                }
                else if (page == 1)
                {
                    beginDragPanelPos = scrollPos1;
                }
            }
        }
        if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2))
        {
            isDragging = false;
            mouseOpInTechTree = mouseInTechTree;
        }
        if (isDragging)
        {
            Vector2 distance = Input.mousePosition - beginDragMousePos;
            // Movement of 2 pixels or less is ignored, so a plain click does not scroll or cancel
            // centring.
            if (distance.sqrMagnitude > 4f)
            {
                centerViewNode = null;
                // Screen movement is divided by the scale and boosted by 1.2. Example: 10 px at
                // viewScale 0.5 moves 10 / 0.5 × 1.2 = 24 units.
                Vector2 v = beginDragPanelPos + distance / viewScale * 1.2f;
                if (v.x > allNodeArea.xMax) v.x = allNodeArea.xMax;
                if (v.x < allNodeArea.xMin) v.x = allNodeArea.xMin;
                if (v.y > allNodeArea.yMax) v.y = allNodeArea.yMax;
                if (v.y < allNodeArea.yMin) v.y = allNodeArea.yMin;
                if (page == 0)
                {
                    scrollPos0 = new Vector2(Mathf.Round(v.x), Mathf.Round(v.y));
                }
                else if (page == 1)
                {
                    scrollPos1 = new Vector2(Mathf.Round(v.x), Mathf.Round(v.y));
                }
            }
            SetPanelTrans();
        }
    }

    private void UpdateScale()
    {
        int num = 0;
        // Wheel input within ±0.08 counts as no movement.
        if (VFInput.mouseWheel < -0.08f)
        {
            num = -1;
        }
        else if (VFInput.mouseWheel > 0.08f)
        {
            num = 1;
        }
        // A step can only fire once the cooldown has run out and the direction differs from the
        // previous frame's.
        if (mouseWheelCd <= 0f)
        {
            if (num != lastMouseWheelDir)
            {
                if (num < 0)
                {
                    lastMouseWheelDir = -1;
                    lastWorkedMouseWheelDir = -1;
                    // Zooming out from full scale first only deselects; zoom stays at 1 until the
                    // next step, which drops to 0.5. From 0.5 a step drops to 1/3, and from 1/3
                    // nothing happens.
                    if (viewScaleTarget > 0.9f)
                    {
                        if (selected != null)
                        {
                            selected = null;
                        }
                        else
                        {
                            viewScaleTarget = 0.5f;
                            centerViewNode = null;
                            selected = null;
                        }
                    }
                    else if (viewScaleTarget > 0.4f)
                    {
                        viewScaleTarget = 0.33333333f;
                        centerViewNode = null;
                        selected = null;
                    }
                }
                else if (num > 0)
                {
                    lastMouseWheelDir = 1;
                    lastWorkedMouseWheelDir = 1;
                    // Zooming in goes 1/3 to 0.5, clearing selection and centring, then 0.5 to 1,
                    // keeping them. At 1 nothing happens.
                    if (viewScaleTarget < 0.4f)
                    {
                        viewScaleTarget = 0.5f;
                        centerViewNode = null;
                        selected = null;
                    }
                    else if (viewScaleTarget < 0.9f)
                    {
                        viewScaleTarget = 1f;
                    }
                }
            }
            else
            {
                lastWorkedMouseWheelDir = 0;
            }
        }
        // Turning the wheel against the last step clears the cooldown, so the reversal can fire at
        // once.
        if (num * lastWorkedMouseWheelDir < 0)
        {
            mouseWheelCd = 0f;
        }
        lastMouseWheelDir = num;
        // Any wheel movement restarts the 0.16 s cooldown, so continuous scrolling yields one step
        // per gesture.
        if (num != 0)
        {
            mouseWheelCd = 0.16f;
        }
        mouseWheelCd -= Time.deltaTime;
        if (viewScaleTarget != viewScale)
        {
            Vector2 zero = Vector2.zero;
            // Gets the pointer in this panel's local space, so the zoom can keep the point under
            // the cursor fixed.
            UIRoot.ScreenPointIntoRect(Input.mousePosition, transform as RectTransform, out zero);
            zero = zero + new Vector2(0.5f, 0.5f);
            float num2 = viewScale;
            viewScale = Lerp.Tween(viewScale, viewScaleTarget, 30f);
            // Snaps once within 0.0001 so the tween finishes and this block stops running.
            if (Mathf.Abs(viewScale - viewScaleTarget) < 0.0001)
            {
                viewScale = viewScaleTarget;
            }
            // Moving the scroll by the change in pointer offset divided by scale keeps the content
            // under the cursor in place. Example: pointer at 100 going from scale 0.5 to 1 gives a
            // = 200, b = 100, so the scroll shifts by -100.
            Vector2 a = zero / num2;
            Vector2 b = zero / viewScale;
            if (page == 0)
            {
                scrollPos0 += b - a;
                if (scrollPos0.x > allNodeArea.xMax) scrollPos0.x = allNodeArea.xMax;
                if (scrollPos0.x < allNodeArea.xMin) scrollPos0.x = allNodeArea.xMin;
                if (scrollPos0.y > allNodeArea.yMax) scrollPos0.y = allNodeArea.yMax;
                if (scrollPos0.y < allNodeArea.yMin) scrollPos0.y = allNodeArea.yMin;
            }
            if (page == 1)
            {
                scrollPos1 += b - a;
                if (scrollPos1.x > allNodeArea.xMax) scrollPos1.x = allNodeArea.xMax;
                if (scrollPos1.x < allNodeArea.xMin) scrollPos1.x = allNodeArea.xMin;
                if (scrollPos1.y > allNodeArea.yMax) scrollPos1.y = allNodeArea.yMax;
                if (scrollPos1.y < allNodeArea.yMin) scrollPos1.y = allNodeArea.yMin;
            }
            SetPanelTrans();
    }
    }

    private void UpdateCenterView(bool reset = false)
    {
        if (centerViewNode != null)
        {
            // Screen width is converted from pixels to canvas units by dividing by the overlay
            // canvas scale factor.
            Rect rect = UIRoot.instance.overlayCanvas.pixelRect;
            float width = rect.width / UIRoot.instance.overlayCanvas.scaleFactor;
            // The target puts the node at half the visible width minus 250, and 140 units down.
            // Example: a canvas 1920 units wide at viewScale 1 gives an x offset of 960 - 250 =
            // 710 before negating the node position.
            Vector2 vector = -centerViewNode.panelRect.anchoredPosition + new Vector2(width * 0.5f / viewScale - 250f, 140f);
            if (vector.x > allNodeArea.xMax) vector.x = allNodeArea.xMax;
            if (vector.x < allNodeArea.xMin) vector.x = allNodeArea.xMin;
            if (vector.y > allNodeArea.yMax) vector.y = allNodeArea.yMax;
            if (vector.y < allNodeArea.yMin) vector.y = allNodeArea.yMin;
            // A reset jumps to the rounded target. Otherwise each call moves part of the way,
            // which gives a glide over frames.
            if (reset)
            {
                if (page == 0)
                {
                    scrollPos0 = new Vector2(Mathf.Round(vector.x), Mathf.Round(vector.y));
                }
                else if (page == 1)
                {
                    scrollPos1 = new Vector2(Mathf.Round(vector.x), Mathf.Round(vector.y));
                }
            }
            else
            {
                if (page == 0)
                {
                    scrollPos0 = Lerp.Tween(scrollPos0, vector, 10f);
                }
                else if (page == 1)
                {
                    scrollPos1 = Lerp.Tween(scrollPos1, vector, 10f);
                }
            }
            SetPanelTrans();
        }
    }

    /// <summary>
    /// Raw screen-pixel movement since the drag began; OnBlankUp uses it to tell a click from a
    /// drag.
    /// </summary>
    public Vector3 dragOffset
    {
        get
        {
            if (isDragging)
            {
                return Input.mousePosition - beginDragMousePos;
            }
            return Vector3.zero;
        }
    }

    protected override void _OnUpdate()
    {
        openedTime += Time.deltaTime;
        tipDelay += Time.deltaTime;

        // A right click anywhere clears the player's hand items.
        if (Input.GetMouseButtonDown(1))
        {
            GameMain.mainPlayer.SetHandItems(0, 0, 0);
        }

        // The bounds start as the single point (1000, 0) and grow to cover the panel positions of
        // the visible page's nodes.
        allNodeArea = new Rect(1000, 0, 0, 0);
        foreach (KeyValuePair<int, UITechNode> keyValuePair in nodes)
        {
            int page = keyValuePair.Key < 2000 ? 0 : 1;
            if (this.page == page)
            {
                Vector2 t = keyValuePair.Value.panelRect.anchoredPosition;
                if (t.x < allNodeArea.xMin) allNodeArea.xMin = t.x;
                if (t.x > allNodeArea.xMax) allNodeArea.xMax = t.x;
                if (t.y < allNodeArea.yMin) allNodeArea.yMin = t.y;
                if (t.y > allNodeArea.yMax) allNodeArea.yMax = t.y;
            }
        }
        Rect sa = UIRoot.instance.overlayCanvas.pixelRect;
        // Margins scale with screen size over viewScale, so the allowed range widens when zoomed
        // out.
        allNodeArea.xMin -= sa.width * 0.8f / viewScale;
        allNodeArea.xMax -= sa.width * 0.2f / viewScale - 200f;
        allNodeArea.yMin -= sa.height * 0.3f / viewScale + 120f;
        allNodeArea.yMax += sa.height * 0.3f / viewScale;
        // Negated and swapped because the scroll position moves the group opposite to its content.
        // To bring a node at x = 300 into view, the scroll must be near -300.
        allNodeArea = Rect.MinMaxRect(
            - allNodeArea.xMax,
            - allNodeArea.yMax,
            - allNodeArea.xMin,
            - allNodeArea.yMin);

        // Zoom runs before drag and centring, so both use this frame's scale and bounds.
        UpdateScale();
        UpdateDrag();
        UpdateCenterView();
        // Squeezes are rebuilt each frame from the nodes' current squeezeAmount after their
        // updates.
        squeezes.Clear();
        foreach (KeyValuePair<int, UITechNode> keyValuePair in nodes)
        {
            int page = keyValuePair.Key < 2000 ? 0 : 1;
            if (this.page == page)
            {
                UITechNode value = keyValuePair.Value;
                value._Update();
                Vector2 t = value.panelRect.anchoredPosition;
                if (t.x < allNodeArea.xMin) allNodeArea.xMin = t.x;
                if (t.x > allNodeArea.xMax) allNodeArea.xMax = t.x;
                if (t.y < allNodeArea.yMin) allNodeArea.yMin = t.y;
                if (t.y > allNodeArea.yMax) allNodeArea.yMax = t.y;
            }
        }
        SummingSqueeze();
        if (page == 0)
        {
            // The saved scroll comes from the applied, rounded group position, divided by scale
            // back into scroll units.
            lastScrollPos0 = graphGroup0.anchoredPosition / viewScale;
            lastViewScale0 = viewScaleTarget;
        }
        else if (page == 1)
        {
            lastScrollPos1 = graphGroup1.anchoredPosition / viewScale;
            lastViewScale1 = viewScaleTarget;
        }
        // Tip 2 opens at most once per opening of the panel, and only on page 0, given these tech
        // unlock states, 1.5 s after opening and 3 s after the last unlock.
        if (!randTip2Shown && page == 0 && GameMain.history.TechUnlocked(1001) && !GameMain.history.TechUnlocked(2101) && !GameMain.history.TechUnlocked(4101) && openedTime > 1.5f && tipDelay > 3f)
        {
            ShowRandomTip2();
        }
        if (page == 1)
        {
            // Viewing page 1 closes tip 2 and blocks it until _OnClose clears the flag.
            randTip2Shown = true;
            randTip2._Close();
        }
    }

    protected override void _OnLateUpdate()
    {
        foreach (KeyValuePair<int, UITechNode> keyValuePair in nodes)
        {
            int page = keyValuePair.Key < 2000 ? 0 : 1;
            if (this.page == page)
            {
                keyValuePair.Value._LateUpdate();
            }
        }
        // Connections are updated only after every visible node's late update has run.
        foreach (KeyValuePair<int, UITechNode> keyValuePair in nodes)
        {
            int page = keyValuePair.Key < 2000 ? 0 : 1;
            if (this.page == page)
            {
                keyValuePair.Value.UpdateConnDynamic();
            }
        }
        // The data text refreshes every 100th frame on either page, even while its group is
        // hidden.
        if (Time.frameCount % 100 == 0)
        {
            RefreshDataValueText();
        }
        resQueueUI._LateUpdate();
    }

    /// <summary>
    /// Keeps the largest squeeze per truncated row and never removes entries, so callers clear
    /// squeezes first. Example: two nodes in row 5 with amounts 12 and 30 leave 30.
    /// </summary>
    private void SummingSqueeze()
    {
        foreach (KeyValuePair<int, UITechNode> keyValuePair in nodes)
        {
            UITechNode value = keyValuePair.Value;
            int squeezeAmount = value.squeezeAmount;
            if (squeezeAmount > 0)
            {
                int y = (int)value.techProto.Position.y;
                if (!squeezes.ContainsKey(y))
                {
                    squeezes.Add(y, squeezeAmount);
                }
                else if (squeezes[y] < squeezeAmount)
                {
                    squeezes[y] = squeezeAmount;
                }
            }
        }
    }

    private void OnTechUnlocked(int techId, int level)
    {
        if (nodes.ContainsKey(techId))
        {
            UITechNode node = nodes[techId];
            node.UpdateLayoutDynamic(true, false);
            node.UpdateInfoComplete();
            // Every node's completion info is refreshed, not only the unlocked node's.
            foreach (KeyValuePair<int, UITechNode> keyValuePair in nodes)
            {
                UITechNode value = keyValuePair.Value;
                value.UpdateInfoComplete();
            }
        }
        // The tip delay and data text are updated on every unlock, even when the tech has no node.
        ResetTipDelay();
        RefreshDataValueText();
    }

    public void OnBlankEnter()
    {
        mouseInTechTree = true;
    }

    public void OnBlankExit()
    {
        mouseInTechTree = false;
    }

    public void OnBlankDown(BaseEventData eventData)
    {
        PointerEventData pointerEventData = eventData as PointerEventData;
        if (pointerEventData != null)
        {
            if (pointerEventData.button == PointerEventData.InputButton.Right)
            {
            }
        }
    }

    public void OnBlankUp(BaseEventData eventData)
    {
        PointerEventData pointerEventData = eventData as PointerEventData;
        if (pointerEventData != null)
        {
            // Only a release within 1.4 px of the press counts as a click; longer movement was a
            // drag and does nothing here.
            if (dragOffset.magnitude < 1.4f)
            {
                // A left click on blank space follows the same steps as a wheel-up zoom.
                if (pointerEventData.button == PointerEventData.InputButton.Left)
                {
                    this.lastMouseWheelDir = 1;
                    this.lastWorkedMouseWheelDir = 1;
                    if (this.viewScaleTarget < 0.4f)
                    {
                        this.viewScaleTarget = 0.5f;
                        this.centerViewNode = null;
                        this.selected = null;
                    }
                    else if (this.viewScaleTarget < 0.9f)
                    {
                        this.viewScaleTarget = 1f;
                    }
                }
                if (pointerEventData.button == PointerEventData.InputButton.Right)
                {
                    // Uses the UnityEngine.Object bool conversion. A right click first deselects,
                    // and otherwise follows the wheel-down zoom steps.
                    if (this.selected)
                    {
                        this.selected = null;
                    }
                    else
                    {
                        this.lastMouseWheelDir = -1;
                        this.lastWorkedMouseWheelDir = -1;
                        if (this.viewScaleTarget > 0.9f)
                        {
                            this.viewScaleTarget = 0.5f;
                            this.centerViewNode = null;
                            this.selected = null;
                        }
                        else if (this.viewScaleTarget > 0.4f)
                        {
                            this.viewScaleTarget = 0.33333333f;
                            this.centerViewNode = null;
                            this.selected = null;
                        }
                    }
                }
            }
        }
    }

    public void OnTab0ButtonClick()
    {
        page = 0;
    }

    public void OnTab1ButtonClick()
    {
        page = 1;
    }


    public void ShowRandomTip1()
    {
        if (!randTip1Shown)
        {
            randTip1._Open();
            randTip1Shown = true;
        }
    }

    public void ShowRandomTip2()
    {
        if (!randTip2Shown)
        {
            randTip2._Open();
            randTip2Shown = true;
        }
    }

    public void ResetTipDelay()
    {
        tipDelay = 0f;
    }

    public void RefreshDataValueText()
    {
        GameHistoryData history = GameMain.history;
        Mecha mecha = GameMain.mainPlayer.mecha;
        string obs = string.Empty;
        string val = string.Empty;
        // Observation level 0 or below, 1, 2 and 3 map to their own labels; any level above 3 uses
        // the last label.
        if (history.universeObserveLevel <= 0)
        {
            obs = "无".Translate() + "\r\n\r\n";
        }
        else if (history.universeObserveLevel == 1)
        {
            obs = "当前行星".Translate() + "\r\n\r\n";
        }
        else if (history.universeObserveLevel == 2)
        {
            obs = "当前行星系".Translate() + "\r\n\r\n";
        }
        else if (history.universeObserveLevel == 3)
        {
            obs = "10光年内行星系".Translate() + "\r\n\r\n";
        }
        else
        {
            obs = "全宇宙".Translate() + "\r\n\r\n";
        }
        // The values are written one per line in a fixed order; a double line break separates
        // groups.
        val += obs;
        val += mecha.coreLevel.ToString() + "\r\n";
        // Numbers written through WriteKMG go through the reused builders and are appended as the
        // builders' current text.
        StringBuilderUtility.WriteKMG(strbld_j, 9, (long)mecha.coreEnergyCap, true);
        val += strbld_j.ToString();
        val += mecha.walkSpeed.ToString("0.0") + " m/s\r\n";
        val += GameMain.mainPlayer.package.size.ToString() + "格子".Translate() + "\r\n";
        StringBuilderUtility.WriteKMG(strbld_w, 9, (long)mecha.reactorPowerGen, true);
        val += strbld_w.ToString();
        // Thruster level 0 or below, 1 and 2 have their own labels; 3 and above share the last.
        if (mecha.thrusterLevel <= 0)
        {
            obs = "无".Translate() + "\r\n";
        }
        else if (mecha.thrusterLevel == 1)
        {
            obs = "低级飞行引擎".Translate() + "\r\n";
        }
        else if (mecha.thrusterLevel == 2)
        {
            obs = "中级航行引擎".Translate() + "\r\n";
        }
        else
        {
            obs = "高级曲速引擎".Translate() + "\r\n";
        }
        val += obs;
        // Sail speed is shown from thruster level 2, and warp speed from level 3. Below that, the
        // not-unlocked label keeps the line count unchanged.
        if (mecha.thrusterLevel >= 2)
        {
            val += mecha.maxSailSpeed.ToString("0") + " m/s\r\n";
        }
        else
        {
            val += "尚未解锁".Translate() + "\r\n";
        }
        if (mecha.thrusterLevel >= 3)
        {
            val += (mecha.maxWarpSpeed / 2400000.0).ToString("0.00") + "每秒光年".Translate() + "\r\n";
        }
        else
        {
            val += "尚未解锁".Translate() + "\r\n";
        }
        val += mecha.droneCount.ToString() + "\r\n";
        val += mecha.droneMovement.ToString() + "\r\n";
        val += mecha.droneSpeed.ToString("0.0") + " m/s\r\n\r\n";
        StringBuilderUtility.WriteKMG(strbld_s, 9, (long)history.solarSailLife, true);
        val += strbld_s.ToString();
        val += history.solarEnergyLossRate.ToString("0.00%") + "\r\n";
        val += history.dysonNodeLatitude.ToString("0") + "°\r\n";
        val += history.useIonLayer ? "是".Translate() + "\r\n" : "否".Translate() + "\r\n";
        val += history.storageLevel.ToString() + "\r\n";
        val += history.labLevel.ToString() + "\r\n";
        val += history.inserterStackCount.ToString() + "\r\n";
        val += history.logisticDroneSpeedModified.ToString("0.0") + " m/s\r\n";
        val += history.logisticDroneCarries.ToString() + "\r\n";
        val += history.logisticShipSailSpeedModified.ToString("0") + " m/s\r\n";
        if (history.logisticShipWarpDrive)
        {
            val += (history.logisticShipWarpSpeedModified / 2400000.0).ToString("0.00") + "每秒光年".Translate() + "\r\n";
        }
        else
        {
            val += "尚未解锁".Translate() + "\r\n";
        }
        val += history.logisticShipCarries.ToString() + "\r\n";
        // "0.00%" multiplies by 100. Example: 0.15 shows as 15.00%, and 1.5 with "0%" shows as
        // 150%.
        val += history.miningCostRate.ToString("0.00%") + "\r\n";
        val += history.miningSpeedScale.ToString("0%") + "\r\n";
        val += history.techSpeed.ToString("0%") + "\r\n\r\n";
        val += (history.universeMatrixPointUploaded / 3600.0).ToString("#,##0");
        dataValueText.text = val;
    }
}
