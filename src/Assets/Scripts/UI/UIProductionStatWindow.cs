/*
 * Drives a statistics window with milestone, production, power, research and Dyson tabs. Each tab
 * reads the shared ProductionStatistics for a chosen scope: the whole galaxy, the local planet,
 * one star system or one planet. Every frame _OnUpdate copies the combo-box choices into statTab,
 * statRank, statTimeLevel and targetIndex, then runs only the active tab's update. That update
 * either merges per-factory ring buffers into scratch stat objects or points entries straight at
 * one factory's stats. ComputeDisplayEntries builds the filtered, ranked item list that the
 * production tab draws through a pooled row set that only opens rows near the scroll position.
 * Handlers are attached in _OnOpen and removed in _OnClose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// The pointer interfaces only maintain isPointEnter; everything else runs through the
/// ManualBehaviour overrides and the per-tab Init, Free and Update methods below.
/// </summary>
public class UIProductionStatWindow : ManualBehaviour, IPointerEnterHandler, IPointerExitHandler
{

    /// <summary>
    /// Taken from gameData in _OnInit. Every tab reads factory stats, favourite ids and the shared
    /// scratch buffers uiProductStats and uiProductIndices through it.
    /// </summary>
    public ProductionStatistics production;

    public GameData gameData
    {
        // Uses an as cast, so this yields null rather than throwing when data holds some other
        // type.
        get { return data as GameData; }
    }

    [SerializeField] private Text titleText;

    [SerializeField] private GameObject milestonePanel;

    [SerializeField] private GameObject productPanel;

    [SerializeField] private GameObject powerPanel;

    [SerializeField] private GameObject researchPanel;

    [SerializeField] private GameObject dysonPanel;

    /// <summary>
    /// Template row. CreateProductEntry clones it for every pooled row, its rect height sets the
    /// row pitch, and InitDyson copies its graph material. _OnDestroy never destroys it.
    /// </summary>
    [SerializeField] private UIProductEntry productEntry;

    [SerializeField] private UIProductEntry powerGenEntry;

    [SerializeField] private UIProductEntry powerChaEntry;

    [SerializeField] private UIProductEntry researchEntry;

    [SerializeField] private UIProductEntry dysonEntry1;

    [SerializeField] private UIProductEntry dysonEntry2;

    [SerializeField] private UIProductEntry dysonEntry3;

    [SerializeField] private GameObject verticalTab;

    [SerializeField] private UIButton verMilUIBtn;

    [SerializeField] private UIButton verProUIBtn;

    [SerializeField] private UIButton verPowUIBtn;

    [SerializeField] private UIButton verResUIBtn;

    [SerializeField] private UIButton verDysUIBtn;

    [SerializeField] private GameObject horizontalTab;

    [SerializeField] private UIButton horMilUIBtn;

    [SerializeField] private UIButton horProUIBtn;

    [SerializeField] private UIButton horPowUIBtn;

    [SerializeField] private UIButton horResUIBtn;

    [SerializeField] private UIButton horDysUIBtn;

    [SerializeField] private UIButton favoriteFilter1;

    [SerializeField] private UIButton favoriteFilter2;

    [SerializeField] private UIButton favoriteFilter3;

    [SerializeField] private UIComboBox productRankBox;

    [SerializeField] private UIComboBox productTimeBox;

    [SerializeField] private UIComboBox productTargetBox;

    [SerializeField] private UIComboBox powerTimeBox;

    [SerializeField] private UIComboBox powerTargetBox;

    [SerializeField] private UIComboBox researchTimeBox;

    [SerializeField] private UIComboBox researchTargetBox;

    [SerializeField] private UIComboBox dysonTimeBox;

    [SerializeField] private UIComboBox dysonTargetBox;

    [SerializeField] private RectTransform scrollContentRect;

    [SerializeField] private RectTransform scrollVbarRect;

    [SerializeField] private RectTransform scrollViewportRect;

    /// <summary>
    /// Bit set built from FAVORITE_1, FAVORITE_2 and FAVORITE_3. Zero means no filter; otherwise an
    /// item is shown only when its favourite bits share at least one bit with this mask.
    /// </summary>
    [HideInInspector] public int favoriteMask;

    /// <summary>
    /// Active tab id, one of MILESTONE through DYSON. Only that tab's branch runs in _OnUpdate.
    /// </summary>
    [HideInInspector] public int statTab;

    /// <summary>
    /// Sort mode for production rows, one of the RANK_ constants. It is read inside the comparator
    /// in RankEntries.
    /// </summary>
    [HideInInspector] public int statRank;

    /// <summary>
    /// Time level shared by all tabs, ONE_MIN through LEVEL_TOTAL. Most product stat arrays are
    /// indexed at statTimeLevel + 1, not at the level itself.
    /// </summary>
    [HideInInspector] public int statTimeLevel;

    /// <summary>
    /// Scope combo box of the current tab. RefreshTarget, TargetToBox and BoxToTarget all act on
    /// it, so RefreshTarget must have set it before the first BoxToTarget call.
    /// </summary>
    private UIComboBox targetBox;
    /// <summary>
    /// Seconds since the window opened, reset in both _OnOpen and _OnClose.
    /// </summary>
    private float openTime;
    /// <summary>
    /// Frame counter that throttles re-sorting when a non-default rank is active.
    /// </summary>
    private int rankTick;
    /// <summary>
    /// Scope code. -1 is the whole galaxy and 0 is the local planet. starId * 100 is a whole star
    /// system, and any other value is a planet id whose last two digits are its index in the star.
    /// For example, 300 is star 3 and 302 is planet 2 of star 3.
    /// </summary>
    private int targetIndex;
    private const int ALL_GALAXY = -1;
    private const int LOCAL_PLANET = 0;

    /// <summary>
    /// Production rows, each {itemId, total at statTimeLevel + 1 summed over the scope, item table
    /// index}. After RankEntries sorts the list, entryPool[i] shows displayEntries[i].
    /// </summary>
    private List<int[]> displayEntries = new List<int[]>();
    /// <summary>
    /// Row widgets reused from frame to frame. The list grows when more rows are needed and never
    /// shrinks; surplus rows are freed but stay in the list.
    /// </summary>
    private List<UIProductEntry> entryPool = new List<UIProductEntry>();

    /// <summary>
    /// Scratch sums for the multi-factory scopes. Slots 0 to 3 receive the four power pools in
    /// UpdatePower, and slot 4 receives the research pool in UpdateResearch.
    /// </summary>
    private PowerStat[] uiPowerStats;

    [HideInInspector]
    public bool isPointEnter = false;  //指针是否停留于窗口
    /// <summary>
    /// Written only in OnApplicationFocus.
    /// </summary>
    private bool focusPointEnter;  //焦点离开窗口前，保存指针是否停留于窗口

    /// <summary>
    /// The three favourite values are distinct powers of two. This lets them combine in
    /// favoriteMask and toggle by adding or subtracting.
    /// </summary>
    public const int FAVORITE_1 = 1;

    public const int FAVORITE_2 = 2;

    public const int FAVORITE_3 = 4;

    /// <summary>
    /// Tab ids. OnTabButtonClick stores the click data directly in statTab, so each tab button must
    /// carry one of these values.
    /// </summary>
    public const int MILESTONE = 1;

    public const int PRODUCTION = 2;

    public const int POWER = 3;

    public const int RESEARCH = 4;

    public const int DYSON = 5;

    /// <summary>
    /// Rank values match the order of items in productRankBox, since BoxToStat copies its itemIndex
    /// straight into statRank.
    /// </summary>
    public const int RANK_DEFAULT = 0;      //默认

    public const int RANK_HIGH_TO_LOW = 1;  //从高到低

    public const int RANK_LOW_TO_HIGH = 2;  //从低到高

    /// <summary>
    /// Time levels in combo-box order. When switching to the power or research tab, StatToBox
    /// replaces LEVEL_TOTAL with TEN_MIN.
    /// </summary>
    public const int ONE_MIN = 0;

    public const int TEN_MIN = 1;

    public const int ONE_H = 2;

    public const int TEN_H = 3;

    public const int HUNDRED_H = 4;

    public const int LEVEL_TOTAL = 5;

    /// <summary>
    /// One-shot flags. _OnUpdate uses them to rebuild the scope list once per change between being
    /// on a planet and being in space, rather than every frame.
    /// </summary>
    private bool firstLeavePlanet = true;
    private bool firstEnterPlanet = true;
    /// <summary>
    /// Count of power stat slots: four power pools, plus the research pool at index 4.
    /// </summary>
    private int powerMaxSize = 5;
    /// <summary>
    /// Number of Dyson rows, and of item ids 11901 to 11903 walked in UpdateDyson.
    /// </summary>
    private int dysonEntryCount = 3;

    protected override void _OnCreate()
    {

    }

    /// <summary>
    /// Destroys every pooled row and each fixed power, research and Dyson entry. The productEntry
    /// template is not destroyed here.
    /// </summary>
    protected override void _OnDestroy()
    {
        for (int i = entryPool.Count, j = 0; j < i; j++)
        {
            entryPool[j].Destroy();
        }
        powerGenEntry.Destroy();
        powerChaEntry.Destroy();
        researchEntry.Destroy();
        dysonEntry1.Destroy();
        dysonEntry2.Destroy();
        dysonEntry3.Destroy();
    }

    /// <summary>
    /// Resets to the production tab with the TEN_MIN level, default rank, no favourites and a
    /// LOCAL_PLANET target. InitTarget later moves that target to a star or the galaxy when there
    /// is no local planet. The power, research and Dyson entries get their material copies here,
    /// before any _OnOpen.
    /// </summary>
    protected override bool _OnInit()
    {
        production = this.gameData.statistics.production;
        milestonePanel.SetActive(false);
        productPanel.SetActive(true);
        powerPanel.SetActive(false);
        researchPanel.SetActive(false);
        dysonPanel.SetActive(false);
        statTab = 2;
        favoriteMask = 0;
        statRank = 0;
        statTimeLevel = 1;
        targetIndex = 0;
        // The pool is empty on the first init. After an earlier _OnFree it still holds the freed
        // rows, which are prepared again here.
        for (int i = 0; i < entryPool.Count; i++)
        {
            entryPool[i].OnProductCreated();
        }
        InitPower();
        InitResearch();
        InitDyson();
        return true;
    }

    /// <summary>
    /// Mirrors the state reset of _OnInit. Pooled rows are freed and their buffers released, but
    /// they stay in entryPool for reuse.
    /// </summary>
    protected override void _OnFree()
    {
        statTab = 2;
        favoriteMask = 0;
        statRank = 0;
        statTimeLevel = 1;
        targetIndex = 0;
        for (int i = 0; i < entryPool.Count; i++)
        {
            entryPool[i].ReleaseBuffer();
            entryPool[i].Free();
        }
        FreePower();
        FreeResearch();
        FreeDyson();
    }

    /// <summary>
    /// CJK languages get the vertical tab strip and the rest get the horizontal one. Both strips
    /// are subscribed regardless, so either layout responds to clicks.
    /// </summary>
    protected override void _OnOpen()
    {
        if (Localization.isCJK)
        {
            verticalTab.SetActive(true);
            horizontalTab.SetActive(false);
        }
        else
        {
            verticalTab.SetActive(false);
            horizontalTab.SetActive(true);
        }
        verMilUIBtn.onClick += OnTabButtonClick;
        verProUIBtn.onClick += OnTabButtonClick;
        verPowUIBtn.onClick += OnTabButtonClick;
        verResUIBtn.onClick += OnTabButtonClick;
        verDysUIBtn.onClick += OnTabButtonClick;
        horMilUIBtn.onClick += OnTabButtonClick;
        horProUIBtn.onClick += OnTabButtonClick;
        horPowUIBtn.onClick += OnTabButtonClick;
        horResUIBtn.onClick += OnTabButtonClick;
        horDysUIBtn.onClick += OnTabButtonClick;
        favoriteFilter1.onClick += OnFavoriteButtonClick;
        favoriteFilter2.onClick += OnFavoriteButtonClick;
        favoriteFilter3.onClick += OnFavoriteButtonClick;
        // Rebuilds rows whenever the statistics report an item change. This is paired with the
        // matching removal in _OnClose.
        production.onItemChange += ComputeDisplayEntries;
        // StatToBox runs before InitTarget. InitTarget ends in ComputeDisplayEntries, which reads
        // statTimeLevel.
        StatToBox();
        // Fills the scope box and sets targetBox. BoxToTarget reads targetBox on every update, so
        // this must run before the first frame.
        InitTarget();
        powerGenEntry.OnPowerCreated();
        powerChaEntry.OnPowerCreated();
        researchEntry.OnPowerCreated();
        dysonEntry1.OnProductCreated();
        dysonEntry2.OnProductCreated();
        dysonEntry3.OnProductCreated();
        openTime = 0;
        // Moves the window to the top of its siblings so it draws above the other UI.
        this.transform.SetAsLastSibling();  //打开时放至最上层，顶掉来自fullscreennebula
    }

    /// <summary>
    /// Undoes each subscription from _OnOpen one for one and empties the scope lists. Rows are
    /// closed but not freed, so reopening reuses the pool.
    /// </summary>
    protected override void _OnClose()
    {
        verMilUIBtn.onClick -= OnTabButtonClick;
        verProUIBtn.onClick -= OnTabButtonClick;
        verPowUIBtn.onClick -= OnTabButtonClick;
        verResUIBtn.onClick -= OnTabButtonClick;
        verDysUIBtn.onClick -= OnTabButtonClick;
        horMilUIBtn.onClick -= OnTabButtonClick;
        horProUIBtn.onClick -= OnTabButtonClick;
        horPowUIBtn.onClick -= OnTabButtonClick;
        horResUIBtn.onClick -= OnTabButtonClick;
        horDysUIBtn.onClick -= OnTabButtonClick;
        favoriteFilter1.onClick -= OnFavoriteButtonClick;
        favoriteFilter2.onClick -= OnFavoriteButtonClick;
        favoriteFilter3.onClick -= OnFavoriteButtonClick;
        production.onItemChange -= ComputeDisplayEntries;
        FreeTarget();
        // Cleared so a closed window never reads as hovered when it opens again.
        isPointEnter = false;
        for (int i = 0; i < entryPool.Count; i++)
        {
            entryPool[i].Close();
        }
        powerGenEntry.ReleaseBuffer();
        powerChaEntry.ReleaseBuffer();
        researchEntry.ReleaseBuffer();
        dysonEntry1.ReleaseBuffer();
        dysonEntry2.ReleaseBuffer();
        dysonEntry3.ReleaseBuffer();
        openTime = 0;
    }

    /// <summary>
    /// Per-frame driver. It first tracks planet transitions, then pulls choices from the combo
    /// boxes, then updates only the visible tab.
    /// </summary>
    protected override void _OnUpdate()
    {
        if (gameData.localPlanet == null)
        {
            // On leaving a planet, a LOCAL_PLANET target becomes the current star's system, for
            // example star 3 gives 300. This is needed because RefreshTarget drops the
            // local-planet entry while in space.
            if (firstLeavePlanet)
            {
                targetIndex = targetIndex == LOCAL_PLANET ? gameData.localStar.id * 100 : targetIndex;
                RefreshTarget();
                firstLeavePlanet = false;
                firstEnterPlanet = true;
            }
        }
        else
        {
            // On arriving at a planet, the scope list is rebuilt to include the local-planet
            // entry. targetIndex itself is kept.
            if (firstEnterPlanet)
            {
                RefreshTarget();
                firstLeavePlanet = true;
                firstEnterPlanet = false;
            }
        }
        UpdateTabButtonHighlight();
        UpdateFavoriteButtonHighlight();
        // The combo boxes hold the user's choice between frames. BoxToStat and BoxToTarget copy it
        // into the fields and recompute rows only when it changed.
        BoxToStat();
        BoxToTarget();
        // The counter advances in every tab, but only the production rows use the resulting order.
        // With a non-default rank the list is re-sorted on every tenth frame.
        rankTick++;
        if (statRank != RANK_DEFAULT && rankTick >= 10)  //非默认排序时，每帧刷新顺序可能导致跳转行过快
        {
            ComputeDisplayEntries();
            rankTick = 0;
        }
        if (statTab == PRODUCTION)
        {
            // a is the number of rows wanted and b the number already pooled. Existing rows are
            // pointed at their new item, missing rows are created, and rows past a are freed.
            int a = displayEntries.Count;
            int b = entryPool.Count;
            for (int i = 0; i < a; i++)
            {
                int itemId = displayEntries[i][0];
                if (i < b)
                {
                    entryPool[i].InitProduct(itemId);
                }
                else
                {
                    UIProductEntry newEntry = CreateProductEntry(itemId);
                    entryPool.Add(newEntry);
                }
            }
            for (int i = a; i < b; i++)
            {
                entryPool[i].Free();
            }
            // Content height is row count times template height. For example, 30 rows of 40 units
            // give 1200.
            int numDepth = displayEntries.Count;
            float yOffset = this.productEntry.rectTransform.rect.height;
            scrollContentRect.sizeDelta = new Vector2(scrollContentRect.sizeDelta.x, yOffset * numDepth);
            // Snaps the scroll offset to whole units before it is turned into a row index.
            scrollContentRect.anchoredPosition = new Vector2(Mathf.Round(scrollContentRect.anchoredPosition.x), Mathf.Round(scrollContentRect.anchoredPosition.y));
            // The viewport gives up 10 units of width while the vertical scrollbar is visible.
            scrollViewportRect.sizeDelta = scrollVbarRect.gameObject.activeSelf ? new Vector2(-10f, 0f) : Vector2.zero;
            // Index of the first visible row. For example, an offset of 400 with 40-unit rows
            // gives 10, so rows 9 through 16 stay open and all other rows are closed.
            int idxScrB = (int)scrollContentRect.anchoredPosition.y / (int)yOffset;
            for (int i = 0; i < numDepth; i++)
            {
                bool ctrl = entryPool[i].isOpen;
                if (i < idxScrB - 1 || i > idxScrB + 6)     //动态生成和清理ui行
                {
                    if (ctrl)
                    {
                        entryPool[i].Close();
                    }
                }
                else
                {
                    if (!ctrl)
                    {
                        entryPool[i].Open();
                    }
                }
                RectTransform rectTransform = entryPool[i].rectTransform;
                // Every row, open or closed, is placed at its own index times its height. This
                // keeps the scroll-to-row arithmetic above valid.
                rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, -i * rectTransform.rect.height);
            }
            // UpdateProduct binds stats only to open rows, so off-screen rows do no summing until
            // they are scrolled into view.
            UpdateProduct(a, b);
            for (int i = 0; i < numDepth; i++)
            {
                UIProductEntry entry = entryPool[i];
                if (entry.isOpen)
                {
                    entry.UpdateProduct();
                }
            }
        }
        else if (statTab == POWER)
        {
            UpdatePower();
            powerGenEntry.UpdatePower();
            powerChaEntry.UpdatePower();
        }
        else if (statTab == RESEARCH)
        {
            UpdateResearch();
            researchEntry.UpdateResearch();
        }
        else if (statTab == DYSON)
        {
            // The three Dyson rows are forced active each frame. UpdateDyson may leave some of
            // them with a null stat.
            dysonEntry1.gameObject.SetActive(true);
            dysonEntry2.gameObject.SetActive(true);
            dysonEntry3.gameObject.SetActive(true);
            UpdateDyson();
            dysonEntry1.UpdateDyson();
            dysonEntry2.UpdateDyson();
            dysonEntry3.UpdateDyson();
        }
        openTime += Time.deltaTime;
        if (statTab == PRODUCTION && openTime > 5.0f && Time.frameCount % 60 == 0) //避免快捷键开启时误触发
        {
            // The feature is registered only when at least three production rows are listed. The
            // check happens on one frame in sixty, once the window has been open more than five
            // seconds.
            if (displayEntries.Count > 2)
            {
                gameData.history.RegFeatureKey(1000107);  //产物统计UI使用
            }
        }
    }

    /// <summary>
    /// Shows only the clicked tab's panel and picks its scope box. Milestone has no box of its own,
    /// so RefreshTarget's fallback branch assigns researchTargetBox for it. StatToBox runs first,
    /// so a LEVEL_TOTAL level is adjusted before RefreshTarget rebuilds the rows.
    /// </summary>
    public void OnTabButtonClick(int data)
    {
        this.statTab = data;
        bool isMilstone = statTab == MILESTONE;
        bool isProduct = statTab == PRODUCTION;
        bool isPower = statTab == POWER;
        bool isResearch = statTab == RESEARCH;
        bool isDyson = statTab == DYSON;
        milestonePanel.SetActive(isMilstone);
        productPanel.SetActive(isProduct);
        powerPanel.SetActive(isPower);
        researchPanel.SetActive(isResearch);
        dysonPanel.SetActive(isDyson);
        if (isProduct)
        {
            targetBox = productTargetBox;
        }
        else if (isPower)
        {
            targetBox = powerTargetBox;
        }
        else if (isResearch)
        {
            targetBox = researchTargetBox;
        }
        else if (isDyson)
        {
            targetBox = dysonTargetBox;
        }
        StatToBox();
        RefreshTarget();
    }

    public void OnFavoriteButtonClick(int data)
    {
        // A set bit turns data negative, so the addition below clears it; an unset bit adds it.
        // For example, mask 5 with button 4 gives -4 and a mask of 1, then button 2 gives 3. Data
        // values other than 1, 2 and 4 are added unchanged.
        if (data == FAVORITE_1)
        {
            data = ((favoriteMask & 1) == 0) ? data : -data;    //不存在or存在
        }
        else if (data == FAVORITE_2)
        {
            data = ((favoriteMask & 2) == 0) ? data : -data;
        }
        else if (data == FAVORITE_3)
        {
            data = ((favoriteMask & 4) == 0) ? data : -data;
        }
        favoriteMask += data;
        ComputeDisplayEntries();
    }

    /// <summary>
    /// Both tab strips are kept in step, so the highlighted tab is right whichever strip is
    /// visible.
    /// </summary>
    public void UpdateTabButtonHighlight()
    {
        verMilUIBtn.highlighted = horMilUIBtn.highlighted = statTab == 1;
        verProUIBtn.highlighted = horProUIBtn.highlighted = statTab == 2;
        verPowUIBtn.highlighted = horPowUIBtn.highlighted = statTab == 3;
        verResUIBtn.highlighted = horResUIBtn.highlighted = statTab == 4;
        verDysUIBtn.highlighted = horDysUIBtn.highlighted = statTab == 5;
    }

    /// <summary>
    /// Each favourite button is lit while its bit is set in favoriteMask.
    /// </summary>
    public void UpdateFavoriteButtonHighlight()
    {
        favoriteFilter1.highlighted = (favoriteMask & 1) == 0 ? false : true;
        favoriteFilter2.highlighted = (favoriteMask & 2) == 0 ? false : true;
        favoriteFilter3.highlighted = (favoriteMask & 4) == 0 ? false : true;
    }

    /// <summary>
    /// Only the production tab rebuilds rows when the rank or level changes; the other tabs reread
    /// statTimeLevel in their own update every frame. The level is shared, so a choice made on one
    /// tab carries over to the next.
    /// </summary>
    public void BoxToStat()
    {
        if (statTab == PRODUCTION)
        {
            int rank = productRankBox.itemIndex;
            int time = productTimeBox.itemIndex;
            bool recompute = false;
            if (statRank != rank || statTimeLevel != time)
            {
                recompute = true;
            }
            statRank = rank;
            statTimeLevel = time;
            if (recompute)
            {
                ComputeDisplayEntries();
            }
        }
        else if (statTab == POWER)
        {
            statTimeLevel = powerTimeBox.itemIndex;
        }
        else if (statTab == RESEARCH)
        {
            statTimeLevel = researchTimeBox.itemIndex;
        }
        else if (statTab == DYSON)
        {
            statTimeLevel = dysonTimeBox.itemIndex;
        }
    }

    /// <summary>
    /// Pushes the shared state into the boxes of the tab just chosen. Power and research never
    /// receive LEVEL_TOTAL. For example, switching from production set to total shows TEN_MIN on
    /// power, and statTimeLevel itself is changed to TEN_MIN.
    /// </summary>
    public void StatToBox()
    {
        if (statTab == PRODUCTION)
        {
            productRankBox.itemIndex = statRank;
            productTimeBox.itemIndex = statTimeLevel;
        }
        else if (statTab == POWER)
        {
            if (statTimeLevel == LEVEL_TOTAL)
            {
                statTimeLevel = TEN_MIN;
            }
            powerTimeBox.itemIndex = statTimeLevel;
        }
        else if (statTab == RESEARCH)
        {
            if (statTimeLevel == LEVEL_TOTAL)
            {
                statTimeLevel = TEN_MIN;
            }
            researchTimeBox.itemIndex = statTimeLevel;
        }
        else if (statTab == DYSON)
        {
            dysonTimeBox.itemIndex = statTimeLevel;
        }
    }

    /// <summary>
    /// Only a LOCAL_PLANET target while in space is remapped. It becomes ALL_GALAXY when there is
    /// no local star, and otherwise the local star's system id, for example 300. The list is then
    /// rebuilt in every case.
    /// </summary>
    public void InitTarget()
    {
        if (targetIndex == 0 && gameData.localPlanet == null)   //从行星到星系时，此时targetIndex == LOCAL_PLANET
        {
            if (gameData.localStar == null)
            {
                targetIndex = ALL_GALAXY;   //星系异常时全星系
            }
            else
            {
                targetIndex = targetIndex == ALL_GALAXY ? ALL_GALAXY : gameData.localStar.id * 100;
            }
        }
        RefreshTarget();
    }

    /// <summary>
    /// Empties the labels of all four scope boxes; their ItemsData lists are cleared on the next
    /// RefreshTarget.
    /// </summary>
    public void FreeTarget()
    {
        productTargetBox.Items.Clear();
        powerTargetBox.Items.Clear();
        researchTargetBox.Items.Clear();
        dysonTargetBox.Items.Clear();
    }

    /// <summary>
    /// Rebuilds the active tab's scope list: ALL_GALAXY first, then LOCAL_PLANET when on a planet
    /// (never for Dyson), then each factory star's header followed by its planets. Items holds the
    /// labels and ItemsData the matching ids at the same positions, so every insert touches both.
    /// Dyson lists hold only star headers.
    /// </summary>
    public void RefreshTarget()
    {
        List<int> itemsData = null;
        if (statTab == DYSON)
        {
            targetBox = dysonTargetBox;
            itemsData = targetBox.ItemsData;
            targetBox.Items.Clear();
            targetBox.Items.Add("统计全星系".Translate());
            itemsData.Clear();
            itemsData.Add(ALL_GALAXY);
        }
        else
        {
            if (statTab == PRODUCTION)
            {
                targetBox = productTargetBox;
            }
            else if (statTab == POWER)
            {
                targetBox = powerTargetBox;
            }
            else
            {
                targetBox = researchTargetBox;
            }
            itemsData = targetBox.ItemsData;
            targetBox.Items.Clear();
            itemsData.Clear();
            targetBox.Items.Add("统计全星系".Translate());
            itemsData.Add(ALL_GALAXY);
            if (gameData.localPlanet != null)
            {
                targetBox.Items.Add("统计当前星球".Translate());
                itemsData.Add(LOCAL_PLANET);
            }
        }
        // For each factory, finds its star's header in the list, then the slot where the planet
        // fits by index. For example, with [-1, 0, 300, 301, 303] planet 302 skips 301 and stops
        // at 303, giving insertion point 4.
        for (int i = gameData.factoryCount, j = 0; j < i; j++)
        {
            int planetId = gameData.factories[j].planetId;
            int starId = planetId / 100;
            int planetIndex = planetId % 100;
            bool getStarId = false;
            bool containsPlanet = false;
            int space = 0;
            for (; space < itemsData.Count; space++)
            {
                if (getStarId)
                {
                    // Once the header is found, later entries are compared by planet index. A
                    // remainder of 0 is the next star's header, which ends this star's group and
                    // becomes the insertion point.
                    int symbol = itemsData[space] % 100;
                    if (symbol < planetIndex && symbol != LOCAL_PLANET)
                    {
                        continue;
                    }
                    if (symbol == planetIndex)
                    {
                        containsPlanet = true;
                        break;
                    }
                    break;
                }
                // Integer division maps both headers and planet ids to their star. The assignment
                // is skipped by the continue above, so a match, once found, stays set.
                getStarId = starId == itemsData[space] / 100;
            }
            if(containsPlanet)
            {
                continue;
            }
            // The star already has a header, so only the planet is inserted, in index order. Dyson
            // lists never take planets.
            if (getStarId)
            {
                if (statTab == DYSON)
                {
                    continue;
                }
                itemsData.Insert(space, planetId);
                targetBox.Items.Insert(space, gameData.factories[j].planet.name);
            }
            else
            {
                // First factory seen for this star: its header and planet are appended at the end.
                // Groups therefore appear in the order their first factory occurs.
                string planetName = null;
                string starName = null;
                PlanetData planet = gameData.factories[j].planet;
                // A planet with an override name is labelled with its star's display name followed
                // by that override name.
                if (string.IsNullOrEmpty(planet.overrideName))
                {
                    planetName = planet.displayName;
                }
                else
                {
                    planetName = planet.star.displayName + " " + planet.overrideName;
                }
                starName = planet.star.displayName + "空格行星系".Translate();
                itemsData.Add(starId * 100);
                targetBox.Items.Add(starName);
                if (statTab != DYSON)
                {
                    itemsData.Add(planetId);
                    targetBox.Items.Add(planetName);
                }
            }
        }
        // Dyson scopes are star-level only. LOCAL_PLANET becomes the local planet's star, for
        // example 302 gives 300, or ALL_GALAXY when in space. Any other planet id is cut down to
        // its star.
        if (statTab == DYSON)
        {
            if (targetIndex == LOCAL_PLANET)
            {
                if (gameData.localPlanet == null)
                {
                    targetIndex = ALL_GALAXY;
                }
                else
                {
                    int localPlanetId = gameData.localPlanet.id;
                    targetIndex = (localPlanetId / 100) * 100;
                }
            }
            else if (targetIndex != ALL_GALAXY)
            {
                targetIndex = (targetIndex / 100) * 100;
            }
        }
        // The box is set first, then rows are recomputed, so the production list always matches
        // the possibly adjusted target.
        TargetToBox();
        ComputeDisplayEntries();
    }

    /// <summary>
    /// Linear search for targetIndex in ItemsData. When it is absent, index 0, the ALL_GALAXY
    /// entry, is selected, and the next BoxToTarget copies that back into targetIndex.
    /// </summary>
    public void TargetToBox()
    {
        int index = 0;
        int count = targetBox.Items.Count;
        for (; index < count; index++)
        {
            if (targetIndex == targetBox.ItemsData[index])
            {
                break;
            }
        }
        if (index == count)
        {
            index = 0;
        }
        targetBox.itemIndex = index;
    }

    /// <summary>
    /// Reads the selected scope every frame. Only the production tab rebuilds rows on a change,
    /// because the other tabs recompute their sums from targetIndex each frame anyway.
    /// </summary>
    public void BoxToTarget()
    {
        int newTargetIndex = targetBox.ItemsData[targetBox.itemIndex];
        bool recompute = false;
        if (statTab == PRODUCTION && targetIndex != newTargetIndex)
        {
            recompute = true;
        }
        targetIndex = targetBox.ItemsData[targetBox.itemIndex];
        if (recompute)
        {
            ComputeDisplayEntries();
        }
    }

    /// <summary>
    /// Rebuilds displayEntries for the current scope, favourites and time level, then sorts them.
    /// The galaxy scope visits every factory, and the star scope visits only its planets that have
    /// a factory. The LOCAL_PLANET branch needs gameData.localPlanet to be set.
    /// </summary>
    public void ComputeDisplayEntries()  //用于排序和收藏，且targetIndex任意
    {
        FactoryProductionStat factoryStat = null;
        displayEntries.Clear();
        if (targetIndex == ALL_GALAXY)
        {
            for (int i = gameData.factoryCount, j = 0; j < i; j++)
            {
                factoryStat = production.factoryStatPool[j];
                AddToDisplayEntries(factoryStat);
            }
        }
        else if (targetIndex == LOCAL_PLANET)
        {
            factoryStat = production.factoryStatPool[gameData.localPlanet.factoryIndex];
            AddToDisplayEntries(factoryStat);
        }
        else if (targetIndex % 100 > LOCAL_PLANET)
        {
            PlanetData planet = gameData.galaxy.PlanetById(targetIndex);
            factoryStat = production.factoryStatPool[planet.factoryIndex];
            AddToDisplayEntries(factoryStat);
        }
        else if (targetIndex % 100 == LOCAL_PLANET)
        {
            int starIndex = targetIndex / 100;
            StarData starData = gameData.galaxy.StarById(starIndex);
            for (int i = 0; i < starData.planetCount; i++)
            {
                if (starData.planets[i].factory != null)
                {
                    factoryStat = production.factoryStatPool[starData.planets[i].factoryIndex];
                    AddToDisplayEntries(factoryStat);
                }
            }
        }
        RankEntries();
    }

    /// <summary>
    /// Walks every item id and skips the three Dyson items, items excluded by the favourite filter,
    /// and items this factory does not track (productIndices 0). An item already listed from
    /// another factory has this factory's total added in. For example, planets with totals 120 and
    /// 30 give a single row of 150.
    /// </summary>
    public void AddToDisplayEntries(FactoryProductionStat factoryStat)
    {
        int[] factoryIds = ItemProto.itemIds;
        int length = factoryIds.Length;
        int[] factoryProdIndices = factoryStat.productIndices;
        for (int i = 0; i < length; i++)
        {
            int itemId = factoryIds[i];
            if (itemId == 11901 || itemId == 11902 || itemId == 11903)  // Dyson nodes are handled in another tab
            {
                continue;
            }
            int favoritId = production.favoriteIds[itemId];
            if ((favoriteMask != 0) && ((favoriteMask & favoritId) == 0))
            {
                continue;
            }
            if (factoryProdIndices[itemId] > 0)
            {
                int count = displayEntries.Count;
                bool found = false;
                for (int j = 0; j < count; j++)  // find the same itemId for display
                {
                    if (displayEntries[j][0] == itemId)
                    {
                        ProductStat oldProductStat = factoryStat.productPool[factoryProdIndices[itemId]];
                        // The inner loop does not stop at the first match, so found covers the
                        // whole list; item ids are unique in it because new rows are added only
                        // when none matched.
                        displayEntries[j][1] += oldProductStat.total[statTimeLevel + 1];
                        found = true;
                    }
                }
                if (!found)
                {
                    ProductStat productStat = factoryStat.productPool[factoryProdIndices[itemId]]; 
                    int[] displayEntry = new int[3];
                    displayEntry[0] = itemId;
                    displayEntry[1] = productStat.total[statTimeLevel + 1];
                    // The item table index gives the default order and breaks ties in every rank
                    // mode.
                    displayEntry[2] = LDB.items.Select(itemId).index;
                    displayEntries.Add(displayEntry);
                }
            }
        }
    }

    /// <summary>
    /// A smaller key sorts first. High-to-low swaps the totals, so for x = 50 and y = 80 the keys
    /// are 80 and 50 and x lands after y. Equal keys fall back to the table index, so rows with the
    /// same total keep item-table order.
    /// </summary>
    public void RankEntries()
    {
        displayEntries.Sort((int[] x, int[] y) => {
            int xVal = 0;  //整数越小在排序中越靠前，相同排序保持其在物品表ID顺序
            int yVal = 0;
            if (statRank == RANK_DEFAULT)
            {
                xVal = x[2];
                yVal = y[2];
            }
            else if (statRank == RANK_HIGH_TO_LOW)
            {
                xVal = y[1];
                yVal = x[1];
            }
            else if (statRank == RANK_LOW_TO_HIGH)
            {
                xVal = x[1];
                yVal = y[1];
            }
            if (xVal > yVal) { return 1; }
            if (xVal < yVal) { return -1; }
            xVal = x[2];
            yVal = y[2];
            if (xVal > yVal) { return 1; }
            if (xVal < yVal) { return -1; }
            return 0;
        });
    }

    /// <summary>
    /// Clone of the template row, given its own copy of the graph material and run through the same
    /// OnEntryCreated, OnProductCreated and InitProduct steps as a pooled row.
    /// </summary>
    public UIProductEntry CreateProductEntry(int itemId)
    {
        UIProductEntry entry = Instantiate(productEntry, productEntry.transform.parent);
        Material material = Instantiate(productEntry.statGraph.material);
        entry.OnEntryCreated(material);
        entry.OnProductCreated();
        entry.InitProduct(itemId);
        return entry;
    }

    /// <summary>
    /// Binds a ProductStat to each open row among the first deCnt rows. Single-factory scopes point
    /// a row straight at that factory's stat. Galaxy and star scopes merge every factory into
    /// production.uiProductStats[i], so scratch slot i always belongs to row i.
    /// </summary>
    public void UpdateProduct(int deCnt, int epCnt)  //更新productEntry数据，用displayEntries遍历而不是entryPoll
    {
        if (targetIndex == ALL_GALAXY)
        {
            int level = statTimeLevel;
            // LEVEL_TOTAL picks a ring segment by elapsed game ticks. For example, tick 50000 is
            // above 36000 and at most 216000, so ONE_H is used.
            if (level == LEVEL_TOTAL)
            {
                long gameTick = GameMain.gameTick;
                if (gameTick <= 3600)
                {
                    level = ONE_MIN;
                }
                else if (gameTick > 3600 && gameTick <= 36000)
                {
                    level = TEN_MIN;
                }
                else if (gameTick > 36000 && gameTick <= 216000)
                {
                    level = ONE_H;
                }
                else if (gameTick > 216000 && gameTick <= (long)2160000)
                {
                    level = TEN_H;
                }
                else
                {
                    level = HUNDRED_H;
                }
            }
            // factoryMaxTime is the segment merged from count. uiProdMaxTime is that segment
            // offset by 6, and facProdMaxTime offsets statTimeLevel + 1 by 7 for the total array;
            // both are merged alongside the first.
            int factoryMaxTime = level + 1;
            int uiProdMaxTime = factoryMaxTime + 6;
            int facProdMaxTime = statTimeLevel + 1 + 7;
            int factoryCount = gameData.factoryCount;
            int[] uiProductIndices = production.uiProductIndices;
            // uiProductIndices marks item ids already seeded during this call, storing row + 1 so
            // that 0 means not yet seeded. The first 12000 slots are cleared on each call.
            Array.Clear(uiProductIndices, 0, 12000);
            for (int i = 0; i < deCnt; i++)    //给前deCnt条目作汇总，后epCnt条目作隐藏
            {
                if (!entryPool[i].isOpen)
                {
                    continue;
                }
                int itemId = displayEntries[i][0];
                ProductStat uiProduct = production.uiProductStats[i];
                for (int j = 0; j < factoryCount; j++)
                {
                    FactoryProductionStat factoryStat = production.factoryStatPool[j];
                    int prodPoolInd = factoryStat.productIndices[itemId];
                    if (prodPoolInd > 0)
                    {
                        ProductStat factoryProduct = factoryStat.productPool[prodPoolInd];
                        int[] productCount = factoryProduct.count;
                        int[] factoryTotal = factoryProduct.total;
                        // The first factory holding the item overwrites the scratch slot and later
                        // ones add to it. Values from the previous frame are therefore never
                        // carried over.
                        if (uiProductIndices[itemId] > 0)
                        {
                            int[] count = uiProduct.count;
                            int[] total = uiProduct.total;
                            ComputeCount(true, factoryMaxTime, count, productCount, factoryProduct);
                            ComputeCount(true, uiProdMaxTime, count, productCount, factoryProduct);
                            total[statTimeLevel + 1] += factoryTotal[statTimeLevel + 1];
                            total[facProdMaxTime] += factoryTotal[facProdMaxTime];
                        }
                        else
                        {
                            uiProduct.itemId = itemId;
                            int[] count = uiProduct.count;
                            int[] total = uiProduct.total;
                            ComputeCount(false, factoryMaxTime, count, productCount, factoryProduct);
                            ComputeCount(false, uiProdMaxTime, count, productCount, factoryProduct);
                            total[statTimeLevel + 1] = factoryTotal[statTimeLevel + 1];
                            total[facProdMaxTime] = factoryTotal[facProdMaxTime];
                            uiProductIndices[itemId] = i + 1;
                        }
                        entryPool[i].productStat = uiProduct;
                    }
                }
            }
        }
        else if (targetIndex == LOCAL_PLANET)
        {
            // Single factory: rows point at the factory's own stats, so nothing is copied.
            FactoryProductionStat localFactory = production.factoryStatPool[gameData.localPlanet.factoryIndex];
            for (int i = 0; i < deCnt; i++)
            {
                if (!entryPool[i].isOpen)
                {
                    continue;
                }
                int itemId = displayEntries[i][0];
                ProductStat product = localFactory.productPool[localFactory.productIndices[itemId]];
                entryPool[i].productStat = product;
            }
        }
        else if (targetIndex % 100 > LOCAL_PLANET)
        {
            PlanetData planetData = gameData.galaxy.PlanetById(targetIndex);
            FactoryProductionStat factory = production.factoryStatPool[planetData.factoryIndex];
            for (int i = 0; i < deCnt; i++)
            {
                if (!entryPool[i].isOpen)
                {
                    continue;
                }
                int itemId = displayEntries[i][0];
                ProductStat product = factory.productPool[factory.productIndices[itemId]];
                entryPool[i].productStat = product;
            }
            for (int i = deCnt; i < epCnt; i++)
            {
                entryPool[i].Free();
            }
        }
        else if (targetIndex % 100 == LOCAL_PLANET)
        {
            // Same merge as the galaxy branch, limited to the star's planets that have a factory.
            int starIndex = targetIndex / 100;
            StarData starData = gameData.galaxy.StarById(starIndex);
            int level = statTimeLevel;
            if (level == LEVEL_TOTAL)
            {
                long gameTick = GameMain.gameTick;
                if (gameTick <= 3600)
                {
                    level = ONE_MIN;
                }
                else if (gameTick > 3600 && gameTick <= 36000)
                {
                    level = TEN_MIN;
                }
                else if (gameTick > 36000 && gameTick <= 216000)
                {
                    level = ONE_H;
                }
                else if (gameTick > 216000 && gameTick <= (long)2160000)
                {
                    level = TEN_H;
                }
                else
                {
                    level = HUNDRED_H;
                }
            }
            int factoryMaxTime = level + 1;
            int uiProdMaxTime = factoryMaxTime + 6;
            int facProdMaxTime = statTimeLevel + 1 + 7;
            int[] uiProductIndices = production.uiProductIndices;
            Array.Clear(uiProductIndices, 0, 12000);
            for (int i = 0; i < deCnt; i++)
            {
                if (!entryPool[i].isOpen)
                {
                    continue;
                }
                int itemId = displayEntries[i][0];
                ProductStat uiProduct = production.uiProductStats[i];
                for (int j = 0; j < starData.planetCount; j++)
                {
                    PlanetData planetData = starData.planets[j];
                    if (planetData.factory == null)
                    {
                        continue;
                    }
                    FactoryProductionStat factoryStat = production.factoryStatPool[planetData.factoryIndex];
                    int prodPoolInd = factoryStat.productIndices[itemId];
                    if (prodPoolInd > 0)
                    {
                        ProductStat factoryProduct = factoryStat.productPool[prodPoolInd];
                        int[] factoryCount = factoryProduct.count;
                        int[] factoryTotal = factoryProduct.total;
                        if (uiProductIndices[itemId] > 0)
                        {
                            int[] count = uiProduct.count;
                            int[] total = uiProduct.total;
                            ComputeCount(true, factoryMaxTime, count, factoryCount, factoryProduct);
                            ComputeCount(true, uiProdMaxTime, count, factoryCount, factoryProduct);
                            total[statTimeLevel + 1] += factoryTotal[statTimeLevel + 1];
                            total[facProdMaxTime] += factoryTotal[facProdMaxTime];
                        }
                        else
                        {
                            uiProduct.itemId = itemId;
                            int[] count = uiProduct.count;
                            int[] total = uiProduct.total;
                            ComputeCount(false, factoryMaxTime, count, factoryCount, factoryProduct);
                            ComputeCount(false, uiProdMaxTime, count, factoryCount, factoryProduct);
                            total[statTimeLevel + 1] = factoryTotal[statTimeLevel + 1];
                            total[facProdMaxTime] = factoryTotal[facProdMaxTime];
                            uiProductIndices[itemId] = i + 1;
                        }
                        entryPool[i].productStat = uiProduct;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unrolls one 600-slot ring segment of pCount into uCount in time order, starting at the
    /// cursor. Segment cs covers cs*600 to cs*600+599; for example, cs 2 with cursor 1500 copies
    /// 1500..1799 then 1200..1499 into uCount 1200..1799. A cursor not above the segment start is
    /// treated as 1799, so copying starts there and wraps to 1200.
    /// </summary>
    public void ComputeCount(bool isRepeat, int cs, int[] uCount, int[] pCount, ProductStat productStat)  //用productStat.cursor替换pCount
    {
        int csCursor = productStat.cursor[cs];
        int csIndStart = cs * 600;
        int csIndEnd = csIndStart + 600 - 1;
        csCursor = csCursor > csIndStart ? csCursor : csIndEnd;
        for (int i = 0; i < 600; i++)
        {
            int csInd = csCursor + i;
            if (csInd > csIndEnd)
            {
                csInd -= 600;
            }
            // When isRepeat is true the values are added, which merges factories; otherwise they
            // are overwritten to seed the first factory.
            if (isRepeat)
            {
                uCount[i + csIndStart] += pCount[csInd];
            }
            else
            {
                uCount[i + csIndStart] = pCount[csInd];
            }
        }
    }

    /// <summary>
    /// Allocates five scratch PowerStats and prepares both power rows. Both material copies are
    /// taken from powerGenEntry's graph material.
    /// </summary>
    public void InitPower()
    {
        uiPowerStats = new PowerStat[powerMaxSize];
        for (int i = 0; i < powerMaxSize; i++)
        {
            uiPowerStats[i] = new PowerStat();
            uiPowerStats[i].Init();
        }
        Material material = Instantiate(powerGenEntry.statGraph.material);
        powerGenEntry.OnEntryCreated(material);
        powerGenEntry.InitChargeStringBuilder();
        material = Instantiate(powerGenEntry.statGraph.material);
        powerChaEntry.OnEntryCreated(material);
        powerChaEntry.InitChargeStringBuilder();
    }

    /// <summary>
    /// Frees and drops the scratch stats, so UpdatePower and UpdateResearch need InitPower to have
    /// run again before use.
    /// </summary>
    public void FreePower()
    {
        for (int i = 0; i < powerMaxSize; i++)
        {
            uiPowerStats[i].Free();
            uiPowerStats[i] = null;
        }
        uiPowerStats = null;
        powerGenEntry.Free();
        powerChaEntry.Free();
    }

    /// <summary>
    /// Pools 0 and 1 feed powerGenEntry, and pools 2 and 3 feed powerChaEntry.
    /// powerGenEntry.chargeCapacity receives the summed energyConsumption, and
    /// powerChaEntry.chargeCapacity receives the energyStored summed over each power network from
    /// index 1 to netCursor - 1.
    /// </summary>
    public void UpdatePower()
    {
        if (targetIndex == ALL_GALAXY)
        {
            int maxT = statTimeLevel + 1;
            int factoryCount = gameData.factoryCount;
            // Accumulators are long, like the energy fields they sum across factories.
            long nmChargeStored = 0;
            long nmChargeCapacity = 0;
            bool firstFactory = true;
            for (int j = 0; j < factoryCount; j++)
            {
                PowerSystem powerSystem = gameData.factories[j].powerSystem;
                int netCursor = powerSystem.netCursor;
                PowerNetwork[] netPool = powerSystem.netPool;
                for (int netIndex = 1; netIndex < netCursor; netIndex++) //从1开始
                {
                    nmChargeStored += netPool[netIndex].energyStored;
                }
                FactoryProductionStat factoryStat = production.factoryStatPool[j];
                nmChargeCapacity += factoryStat.energyConsumption;
                for (int i = 0; i < powerMaxSize - 1; i++)
                {
                    PowerStat powerStat = factoryStat.powerPool[i];
                    PowerStat uiPowerStat = uiPowerStats[i];
                    long[] energy = powerStat.energy;
                    long[] total = powerStat.total;
                    // firstFactory flips only after slot 3 is seeded (i == powerMaxSize - 2). All
                    // four slots are therefore overwritten by the first factory and added to by
                    // the rest.
                    if (!firstFactory)
                    {
                        long[] energyU = uiPowerStat.energy;
                        long[] totalU = uiPowerStat.total;
                        // With LEVEL_TOTAL the ring buffers are not merged; only totals at ONE_MIN
                        // and maxT are, and maxT is then 6.
                        if (statTimeLevel != LEVEL_TOTAL)
                        {
                            ComputeEnergy(true, ONE_MIN, energyU, energy, powerStat);
                            ComputeEnergy(true, maxT, energyU, energy, powerStat);
                        }
                        totalU[ONE_MIN] += total[ONE_MIN];
                        totalU[maxT] += total[maxT];
                    }
                    else
                    {
                        long[] energyU = uiPowerStat.energy;
                        long[] totalU = uiPowerStat.total;
                        if (statTimeLevel != LEVEL_TOTAL)
                        {
                            ComputeEnergy(false, ONE_MIN, energyU, energy, powerStat);
                            ComputeEnergy(false, maxT, energyU, energy, powerStat);
                        }
                        totalU[ONE_MIN] = total[ONE_MIN];
                        totalU[maxT] = total[maxT];
                        if (i == powerMaxSize - 2)
                        {
                            firstFactory = false;
                        }
                    }
                }
            }
            powerGenEntry.InitPower(uiPowerStats[0], uiPowerStats[1]);
            powerGenEntry.chargeCapacity = nmChargeCapacity;
            powerChaEntry.InitPower(uiPowerStats[2], uiPowerStats[3]);
            powerChaEntry.chargeCapacity = nmChargeStored;
        }
        else if (targetIndex == LOCAL_PLANET)
        {
            // Local planet: entries read this factory's pools directly, and stored energy comes
            // from its own networks.
            PlanetData localPlanet = gameData.localPlanet;
            FactoryProductionStat localFactory = production.factoryStatPool[localPlanet.factoryIndex];
            PowerStat localGen1 = localFactory.powerPool[0];
            PowerStat localGen2 = localFactory.powerPool[1];
            PowerStat localCha = localFactory.powerPool[2];
            PowerStat localCharge = localFactory.powerPool[3];
            PowerSystem powerSystem = localPlanet.factory.powerSystem;
            int netCursor = powerSystem.netCursor;
            long factoryChargeStored = 0;
            long factoryChargeCapacity = localFactory.energyConsumption;
            PowerNetwork[] netPool = powerSystem.netPool;
            for (int netIndex = 1; netIndex < netCursor; netIndex++)
            {
                factoryChargeStored += netPool[netIndex].energyStored;
            }
            powerGenEntry.InitPower(localGen1, localGen2);
            powerGenEntry.chargeCapacity = factoryChargeCapacity;
            powerChaEntry.InitPower(localCha, localCharge);
            powerChaEntry.chargeCapacity = factoryChargeStored;
        }
        else if (targetIndex % 100 > LOCAL_PLANET)
        {
            // A single planet chosen in the list is handled like the local planet, looked up by id
            // instead.
            PlanetData planet = gameData.galaxy.PlanetById(targetIndex);
            FactoryProductionStat factory = production.factoryStatPool[planet.factoryIndex];
            PowerStat planetGen1 = factory.powerPool[0];
            PowerStat planetGen2 = factory.powerPool[1];
            PowerStat planetCha = factory.powerPool[2];
            PowerStat planetCharge = factory.powerPool[3];
            PowerSystem powerSystem = planet.factory.powerSystem;
            int netCursor = powerSystem.netCursor;
            long factoryChargeStored = 0;
            long factoryChargeCapacity = factory.energyConsumption;
            PowerNetwork[] netPool = powerSystem.netPool;
            for (int netIndex = 1; netIndex < netCursor; netIndex++)
            {
                factoryChargeStored += netPool[netIndex].energyStored;
            }
            powerGenEntry.InitPower(planetGen1, planetGen2);
            powerGenEntry.chargeCapacity = factoryChargeCapacity;
            powerChaEntry.InitPower(planetCha, planetCharge);
            powerChaEntry.chargeCapacity = factoryChargeStored;
        }
        else if (targetIndex % 100 == LOCAL_PLANET)
        {
            // Same merge as the galaxy branch, limited to the star's planets that have a factory.
            int starIndex = targetIndex / 100;
            StarData starData = gameData.galaxy.StarById(starIndex);
            int maxT = statTimeLevel + 1;
            long starChargeStored = 0;
            long starChargeCapacity = 0;
            bool firstFactory = true;
            for (int j = 0; j < starData.planetCount; j++)
            {
                PlanetData planetData = starData.planets[j];
                if (planetData.factory == null)
                {
                    continue;
                }
                PowerSystem powerSystem = planetData.factory.powerSystem;
                int netCursor = powerSystem.netCursor;
                PowerNetwork[] netPool = powerSystem.netPool;
                for (int netIndex = 1; netIndex < netCursor; netIndex++)
                {
                    starChargeStored += netPool[netIndex].energyStored;
                }
                FactoryProductionStat factoryStat = production.factoryStatPool[planetData.factoryIndex];
                starChargeCapacity += factoryStat.energyConsumption;
                for (int i = 0; i < powerMaxSize - 1; i++)
                {
                    PowerStat powerStat = factoryStat.powerPool[i];
                    PowerStat uiPowerStat = uiPowerStats[i];
                    long[] energy = powerStat.energy;
                    long[] total = powerStat.total;
                    if (!firstFactory)
                    {
                        long[] energyU = uiPowerStat.energy;
                        long[] totalU = uiPowerStat.total;
                        if (statTimeLevel != LEVEL_TOTAL)
                        {
                            ComputeEnergy(true, ONE_MIN, energyU, energy, powerStat);
                            ComputeEnergy(true, maxT, energyU, energy, powerStat);
                        }
                        totalU[ONE_MIN] += total[ONE_MIN];
                        totalU[maxT] += total[maxT];
                    }
                    else
                    {
                        long[] energyU = uiPowerStat.energy;
                        long[] totalU = uiPowerStat.total;
                        if (statTimeLevel != LEVEL_TOTAL)
                        {
                            ComputeEnergy(false, ONE_MIN, energyU, energy, powerStat);
                            ComputeEnergy(false, maxT, energyU, energy, powerStat);
                        }
                        totalU[ONE_MIN] = total[ONE_MIN];
                        totalU[maxT] = total[maxT];
                        if (i == powerMaxSize - 2)
                        {
                            firstFactory = false;
                        }
                    }
                }
            }
            powerGenEntry.InitPower(uiPowerStats[0], uiPowerStats[1]);
            powerGenEntry.chargeCapacity = starChargeCapacity;
            powerChaEntry.InitPower(uiPowerStats[2], uiPowerStats[3]);
            powerChaEntry.chargeCapacity = starChargeStored;
        }
    }

    /// <summary>
    /// Same ring unrolling and add-or-overwrite rule as ComputeCount, applied to long energy
    /// arrays.
    /// </summary>
    public void ComputeEnergy(bool isRepeat, int cs, long[] uEnergy, long[] pEnergy, PowerStat powerStat)  //用powerStat.cursor替换pCount
    {
        int csCursor = powerStat.cursor[cs];
        int csIndStart = cs * 600;
        int csIndEnd = csIndStart + 600 - 1;
        csCursor = csCursor > csIndStart ? csCursor : csIndEnd;
        for (int i = 0; i < 600; i++)
        {
            int csInd = csCursor + i;
            if (csInd > csIndEnd)
            {
                csInd -= 600;
            }
            if (isRepeat)
            {
                uEnergy[i + csIndStart] += pEnergy[csInd];
            }
            else
            {
                uEnergy[i + csIndStart] = pEnergy[csInd];
            }
        }
    }

    /// <summary>
    /// Gives the research row its own copy of its graph material.
    /// </summary>
    public void InitResearch()
    {
        Material material = Instantiate(researchEntry.statGraph.material);
        researchEntry.OnEntryCreated(material);
    }

    public void FreeResearch()
    {
        researchEntry.Free();
    }

    /// <summary>
    /// Research uses power pool 4, merged into uiPowerStats[4] for the galaxy and star scopes. With
    /// only one slot, firstFactory clears straight after the first factory.
    /// </summary>
    public void UpdateResearch()
    {
        if (targetIndex == ALL_GALAXY)
        {
            int maxT = statTimeLevel + 1;
            int factoryCount = gameData.factoryCount;
            bool firstFactory = true;
            for (int j = 0; j < factoryCount; j++)
            {
                FactoryProductionStat factoryStat = production.factoryStatPool[j];
                PowerStat powerStat = factoryStat.powerPool[4];
                PowerStat uiPowerStat = uiPowerStats[4];
                long[] energy = powerStat.energy;
                long[] total = powerStat.total;
                if (!firstFactory)
                {
                    long[] energyU = uiPowerStat.energy;
                    long[] totalU = uiPowerStat.total;
                    if (statTimeLevel != LEVEL_TOTAL)
                    {
                        ComputeEnergy(true, ONE_MIN, energyU, energy, powerStat);
                        ComputeEnergy(true, maxT, energyU, energy, powerStat);
                    }
                    totalU[ONE_MIN] += total[ONE_MIN];
                    totalU[maxT] += total[maxT];
                }
                else
                {
                    long[] energyU = uiPowerStat.energy;
                    long[] totalU = uiPowerStat.total;
                    if (statTimeLevel != LEVEL_TOTAL)
                    {
                        ComputeEnergy(false, ONE_MIN, energyU, energy, powerStat);
                        ComputeEnergy(false, maxT, energyU, energy, powerStat);
                    }
                    totalU[ONE_MIN] = total[ONE_MIN];
                    totalU[maxT] = total[maxT];
                    firstFactory = false;
                }
            }
            researchEntry.InitResearch(uiPowerStats[4]);
        }
        else if (targetIndex == LOCAL_PLANET)
        {
            PlanetData localPlanet = gameData.localPlanet;
            FactoryProductionStat localFactory = production.factoryStatPool[localPlanet.factoryIndex];
            PowerStat localResearch = localFactory.powerPool[4];
            researchEntry.InitResearch(localResearch);
        }
        else if (targetIndex % 100 > LOCAL_PLANET)
        {
            PlanetData planet = gameData.galaxy.PlanetById(targetIndex);
            FactoryProductionStat factory = production.factoryStatPool[planet.factoryIndex];
            PowerStat planetResearch = factory.powerPool[4];
            researchEntry.InitResearch(planetResearch);
        }
        else if (targetIndex % 100 == LOCAL_PLANET)
        {
            int starIndex = targetIndex / 100;
            StarData starData = gameData.galaxy.StarById(starIndex);
            int maxT = statTimeLevel + 1;
            bool firstFactory = true;
            for (int j = 0; j < starData.planetCount; j++)
            {
                PlanetData planetData = starData.planets[j];
                if (planetData.factory == null)
                {
                    continue;
                }
                FactoryProductionStat factoryStat = production.factoryStatPool[planetData.factoryIndex];
                PowerStat powerStat = factoryStat.powerPool[4];
                PowerStat uiPowerStat = uiPowerStats[4];
                long[] energy = powerStat.energy;
                long[] total = powerStat.total;
                if (!firstFactory)
                {
                    long[] energyU = uiPowerStat.energy;
                    long[] totalU = uiPowerStat.total;
                    if (statTimeLevel != LEVEL_TOTAL)
                    {
                        ComputeEnergy(true, ONE_MIN, energyU, energy, powerStat);
                        ComputeEnergy(true, maxT, energyU, energy, powerStat);
                    }
                    totalU[ONE_MIN] += total[ONE_MIN];
                    totalU[maxT] += total[maxT];
                }
                else
                {
                    long[] energyU = uiPowerStat.energy;
                    long[] totalU = uiPowerStat.total;
                    if (statTimeLevel != LEVEL_TOTAL)
                    {
                        ComputeEnergy(false, ONE_MIN, energyU, energy, powerStat);
                        ComputeEnergy(false, maxT, energyU, energy, powerStat);
                    }
                    totalU[ONE_MIN] = total[ONE_MIN];
                    totalU[maxT] = total[maxT];
                    firstFactory = false;
                }
            }
            researchEntry.InitResearch(uiPowerStats[4]);
        }
    }

    /// <summary>
    /// Each Dyson row gets its own copy of the product template's graph material.
    /// </summary>
    public void InitDyson()
    {
        Material material = Instantiate(productEntry.statGraph.material);
        dysonEntry1.OnEntryCreated(material);
        material = Instantiate(productEntry.statGraph.material);
        dysonEntry2.OnEntryCreated(material);
        material = Instantiate(productEntry.statGraph.material);
        dysonEntry3.OnEntryCreated(material);
    }

    public void FreeDyson()
    {
        dysonEntry1.Free();
        dysonEntry2.Free();
        dysonEntry3.Free();
    }

    /// <summary>
    /// All three bindings are cleared first, so a row without data this frame shows nothing. The
    /// galaxy scope merges items 11901 to 11903 into uiProductStats[0..2], the same scratch slots
    /// the production tab uses. Only one tab's update runs per frame, so they do not collide.
    /// </summary>
    public void UpdateDyson()
    {
        dysonEntry1.productStat = dysonEntry2.productStat = dysonEntry3.productStat = null;
        if (targetIndex == ALL_GALAXY)
        {
            int level = statTimeLevel;
            if (level == LEVEL_TOTAL)
            {
                long gameTick = GameMain.gameTick;
                if (gameTick <= 3600)
                {
                    level = ONE_MIN;
                }
                else if (gameTick > 3600 && gameTick <= 36000)
                {
                    level = TEN_MIN;
                }
                else if (gameTick > 36000 && gameTick <= 216000)
                {
                    level = ONE_H;
                }
                else if (gameTick > 216000 && gameTick <= (long)2160000)
                {
                    level = TEN_H;
                }
                else
                {
                    level = HUNDRED_H;
                }
            }
            int factoryMaxTime = level + 1;
            int uiProdMaxTime = factoryMaxTime + 6;
            int facProdMaxTime = statTimeLevel + 1 + 7;
            int factoryCount = gameData.factoryCount;
            for (int dId = 0; dId < dysonEntryCount; dId++)
            {
                int itemId = 0;
                if (dId == 0)
                {
                    itemId = 11901;
                }
                else if (dId == 1)
                {
                    itemId = 11902;
                }
                else if (dId == 2)
                {
                    itemId = 11903;
                }
                ProductStat uiProduct = production.uiProductStats[dId];
                bool firstFactory = true;
                for (int j = 0; j < factoryCount; j++)
                {
                    FactoryProductionStat factoryStat = production.factoryStatPool[j];
                    int prodPoolInd = factoryStat.productIndices[itemId];
                    if (prodPoolInd > 0)
                    {
                        ProductStat factoryProduct = factoryStat.productPool[prodPoolInd];
                        int[] productCount = factoryProduct.count;
                        int[] factoryTotal = factoryProduct.total;
                        if (!firstFactory)
                        {
                            int[] count = uiProduct.count;
                            int[] total = uiProduct.total;
                            ComputeCount(true, factoryMaxTime, count, productCount, factoryProduct);
                            ComputeCount(true, uiProdMaxTime, count, productCount, factoryProduct);
                            total[statTimeLevel + 1] += factoryTotal[statTimeLevel + 1];
                            total[facProdMaxTime] += factoryTotal[facProdMaxTime];
                        }
                        else
                        {
                            uiProduct.itemId = itemId;
                            int[] count = uiProduct.count;
                            int[] total = uiProduct.total;
                            ComputeCount(false, factoryMaxTime, count, productCount, factoryProduct);
                            ComputeCount(false, uiProdMaxTime, count, productCount, factoryProduct);
                            total[statTimeLevel + 1] = factoryTotal[statTimeLevel + 1];
                            total[facProdMaxTime] = factoryTotal[facProdMaxTime];
                            firstFactory = false;
                        }
                        // Rebinding happens for every contributing factory. It always passes the
                        // same scratch object for that item.
                        if (dId == 0)
                        {
                            dysonEntry1.InitDyson(uiProduct);
                        }
                        else if (dId == 1)
                        {
                            dysonEntry2.InitDyson(uiProduct);
                        }
                        else if (dId == 2)
                        {
                            dysonEntry3.InitDyson(uiProduct);
                        }
                    }
                }
            }
        }
        else if (targetIndex % 100 == LOCAL_PLANET)
        {
            int starId = targetIndex / 100;
            int[] firstCreateIds = production.firstCreateIds;
            int length = firstCreateIds.Length;
            for (int i = 0; i < length; i++)
            {
                // Planet ids map to stars by integer division, for example 302 belongs to star 3.
                if (starId != firstCreateIds[i] / 100)
                {
                    continue;
                }
                int targetPlanetIndex = firstCreateIds[i];
                PlanetData planetData = gameData.galaxy.PlanetById(targetPlanetIndex);
                FactoryProductionStat factoryStat = production.factoryStatPool[planetData.factoryIndex];
                ProductStat[] productPool = factoryStat.productPool;
                int[] factoryIndices = factoryStat.productIndices;
                // Null stats are skipped, leaving the row with its earlier binding from this loop
                // or with the null set at the top.
                ProductStat entry1 = productPool[factoryIndices[11901]];
                if (entry1 != null)
                {
                    dysonEntry1.InitDyson(entry1);
                }
                entry1 = productPool[factoryIndices[11902]];
                if (entry1 != null)
                {
                    dysonEntry2.InitDyson(entry1);
                }
                entry1 = productPool[factoryIndices[11903]];
                if (entry1 != null)
                {
                    dysonEntry3.InitDyson(entry1);
                }
            }
        }
    }

    /// <summary>
    /// Set while the pointer is over the window, and cleared on exit, on close, and while the
    /// application is unfocused.
    /// </summary>
    public void OnPointerEnter(PointerEventData _eventData)
    {
        this.isPointEnter = true;
    }

    public void OnPointerExit(PointerEventData _eventData)
    {
        this.isPointEnter = false;
    }

    /// <summary>
    /// Unity calls this when the application gains or loses focus. The saved value restores the
    /// hover flag on return.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (!focus)  //焦点离开窗口前，保存指针是否停留于窗口
        {
            focusPointEnter = isPointEnter;
            isPointEnter = false;
        }
        if (focus)  //重获焦点时，恢复指针是否停留于窗口
        {
            isPointEnter = focusPointEnter;
        }
    }
}
