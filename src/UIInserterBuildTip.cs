/*
 * Drives the floating tip shown while placing an inserter. Each update projects the world
 * positions to the screen, puts the panel beside the arrow, colours and labels the arrow from the
 * input/output flags, and prints a round-trip rate from desc and gridLen. Update reads the public
 * position, flag, desc and gridLen fields and writes back only the selection and, for a
 * zero-length arrow, the flags. SetOutputEntity builds filterItems, whose first entry is always 0
 * for no filter, from the target's assembler, station, storage or belt contents, and lays the
 * items out in a 3-column icon grid. Arrow keys and Tab then move selectedIndex through that grid,
 * and the chosen id goes into selectedFilter. Closing clears the positions, input/output flags,
 * target entity, filter list and selection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIInserterBuildTip : ManualBehaviour
{
    [SerializeField]
    private GameObject topGroup;
    [SerializeField]
    private RectTransform rectTrans;
    [SerializeField]
    private Image arrowImage;
    [SerializeField]
    private RectTransform arrowTrans;
    [SerializeField]
    private Text arrowTipText;
    [SerializeField]
    private Text arrowTipText2;

    [SerializeField]
    private GameObject filterGroup;
    [SerializeField]
    private RectTransform filterTrans;
    [SerializeField]
    private RectTransform selectTrans;

    [SerializeField]
    private Image selectImage;
    [SerializeField]
    private Text noneText;

    [SerializeField]
    private Image iconImageProto;

    [SerializeField]
    private Color noneColor;
    [SerializeField]
    private Color inputColor;
    [SerializeField]
    private Color outputColor;
    [SerializeField]
    private Color noneFilterColor;
    [SerializeField]
    private Color selectedFilterColor;

    /// <summary>
    /// Cached in _OnInit and dropped in _OnFree; update and SetOutputEntity dereference them, so
    /// both may only run between init and free.
    /// </summary>
    private Camera cam;
    private PlayerAction_Build actionBuild;
    private GameHistoryData history;

    /// <summary>
    /// Item id to preselect when SetOutputEntity rebuilds the list; if the list doesn't contain it,
    /// selection stays on index 0.
    /// </summary>
    public int tryFindFilter;
    /// <summary>
    /// Index into filterItems, read row-major in a 3-wide grid, so index 4 is row 1, column 1.
    /// </summary>
    public int selectedIndex;
    /// <summary>
    /// Item id at selectedIndex, or 0 for the leading no-filter entry or when there is no list.
    /// </summary>
    public int selectedFilter;
    public Vector3 direction;
    /// <summary>
    /// Point the panel follows; a value within 1 unit of the world origin, as left by closing,
    /// hides the panel. position1 and position2 are the arrow's ends, projected for its screen
    /// angle and the panel anchor.
    /// </summary>
    public Vector3 position;
    public Vector3 position1;
    public Vector3 position2;
    public int gridLen;

    /// <summary>
    /// input/output mark building connections and inputBelt/outputBelt belt connections; together
    /// they choose the arrow colour and label.
    /// </summary>
    public bool input;
    public bool output;
    public bool inputBelt;
    public bool outputBelt;
    public int outputEntityId;
    /// <summary>
    /// Source of inserterSTT for the round-trip rate; it is read whenever the panel is shown, so it
    /// must be set by then.
    /// </summary>
    public PrefabDesc desc;

    /// <summary>
    /// Candidate filter ids with 0 always first as the no-filter choice; Count &gt; 1 means at
    /// least one real item and is what makes the filter group show.
    /// </summary>
    List<int> filterItems;
    /// <summary>
    /// Filled on the first SetOutputEntity call that finds a factory, then kept: every recipe with
    /// more than one result.
    /// </summary>
    List<RecipeProto> multiProductRecipes;

    /// <summary>
    /// Pool of icon clones where index i shows filterItems[i]; surplus clones are hidden, not
    /// destroyed.
    /// </summary>
    List<Image> iconImages;

    protected override void _OnCreate()
    {
        selectedFilter = 0;
    }

    protected override void _OnDestroy()
    {
        selectedFilter = 0;
    }

    protected override bool _OnInit()
    {
        tryFindFilter = 0;
        selectedFilter = 0;
        direction = Vector3.zero;
        cam = GameCamera.main;
        actionBuild = GameMain.mainPlayer.controller.actionBuild;
        history = GameMain.history;
        return true;
    }

    protected override void _OnFree()
    {
        cam = null;
        actionBuild = null;
        history = null;
        selectedFilter = 0;
        direction = Vector3.zero;
    }

    protected override void _OnOpen()
    {
    }

    /// <summary>
    /// outputEntityId is reset so the next SetOutputEntity call rebuilds even for the same entity,
    /// and filterItems drops back to the single 0 entry.
    /// </summary>
    protected override void _OnClose()
    {
        input = false;
        output = false;
        outputEntityId = 0;
        desc = null;
        position = Vector3.zero;
        position1 = Vector3.zero;
        position2 = Vector3.zero;
        direction = Vector3.zero;
        if (filterItems != null)
        {
            filterItems.Clear();
            filterItems.Add(0);
        }
        filterGroup.SetActive(false);
        selectedIndex = 0;
        selectedFilter = 0;
        tryFindFilter = 0;
    }

    protected override void _OnUpdate()
    {
        float rotateAngle = 0f;
        // Positions within 1 unit of the origin count as unset, so the top group stays hidden
        // until a real point is given.
        if (position.sqrMagnitude > 1f)
        {
            Vector3 screenPos = cam.WorldToScreenPoint(position);
            Vector3 screenPos1 = cam.WorldToScreenPoint(position1);
            Vector3 screenPos2 = cam.WorldToScreenPoint(position2);
            // The angle comes from the two ends' screen positions, not from direction; a vector
            // shorter than 0.1 pixels leaves the angle at 0.
            Vector2 arrowDir = screenPos2 - screenPos1;
            if (arrowDir.sqrMagnitude > 0.01f)
            {
                // Atan2 in degrees minus 90: an arrow running straight up the screen gives 0, one
                // running right gives -90.
                rotateAngle = Mathf.Atan2(arrowDir.y, arrowDir.x) * 180f / Mathf.PI - 90f;
            }
            bool drawInScreen = true;
            // A depth under 0.1 means the point is at or behind the camera, where the projection
            // is unusable.
            if (screenPos.z < 0.1f)
            {
                drawInScreen = false;
            }
            // A 10-pixel margin past each screen edge is allowed before hiding.
            if (screenPos.x < -10 || screenPos.y < -10 || screenPos.x > Screen.width + 10 || screenPos.y > Screen.height + 10)
            {
                drawInScreen = false;
            }
            bool inRight = false;
            if (drawInScreen)
            {
                // Pixels are scaled into the parent rect's units. The scaled x of position picks
                // the side: within 375 units of the right edge the panel goes left of the arrow,
                // otherwise right.
                Rect rect = (transform.parent as RectTransform).rect;
                screenPos.x *= rect.width / Screen.width;
                screenPos.y *= rect.height / Screen.height;
                if (screenPos.x > rect.width - 375)
                {
                    inRight = false;
                    // The anchor moves to the arrow midpoint, with x taken from the end on the
                    // panel's side. It is scaled again because screenPos1 and screenPos2 are still
                    // raw pixels.
                    screenPos = (screenPos1 + screenPos2) / 2;
                    screenPos.x = Mathf.Min(screenPos1.x, screenPos2.x);
                }
                else
                {
                    inRight = true;
                    screenPos = (screenPos1 + screenPos2) / 2;
                    screenPos.x = Mathf.Max(screenPos1.x, screenPos2.x);
                }
                screenPos.x *= rect.width / Screen.width;
                screenPos.y *= rect.height / Screen.height;
                // The panel sits 150 units to the side, and its y is pulled toward 60% of the rect
                // height by 300 times the gap. At the top (ratio 1) it drops 120 units; at the
                // bottom it rises 180.
                rectTrans.anchoredPosition = new Vector2(Mathf.Round(screenPos.x + (inRight ? 150 : -150)), Mathf.Round(screenPos.y - ((screenPos.y / rect.height) - 0.6f) * 300));
                if (filterItems != null && filterItems.Count > 1)
                {
                    // The box is sized from a 3-wide grid: 5 entries give 3 columns and 2 rows, so
                    // 166 by 164. It is shifted 53 + 25*3 + 8 = 136 units toward the panel's side.
                    int cellWidth = filterItems.Count > 3 ? 3 : filterItems.Count;
                    int cellHeight = (filterItems.Count - 1) / 3 + 1;
                    filterTrans.sizeDelta = new Vector2(50 * cellWidth + 16, 50 * cellHeight + 64);
                    filterTrans.anchoredPosition = new Vector2((53 + 25 * cellWidth + 8) * (inRight ? 1f : -1f), 0f);
                }
            }
            topGroup.SetActive(drawInScreen);
            float dist = (position1 - position2).magnitude;
            // Coinciding ends mean there is no arrow, so every connection flag is cleared and the
            // label falls through to the last case.
            if (dist < 0.001f)
            {
                input = false;
                output = false;
                inputBelt = false;
                outputBelt = false;
            }
            // Building links at both ends get the same neutral colour and label as belts at both
            // ends.
            if (input && output)
            {
                arrowImage.color = noneColor;
                arrowTipText2.color = arrowTipText.color = noneColor;
                arrowTipText.text = "桥接".Translate();
            }
            else if (input)
            {
                arrowImage.color = inputColor;
                // The text takes the arrow colour with alpha raised by half, so it reads stronger
                // than the arrow.
                arrowTipText2.color = arrowTipText.color = new Color(inputColor.r, inputColor.g, inputColor.b, inputColor.a * 1.5f);
                arrowTipText.text = "大写输入".Translate();
            }
            else if (output)
            {
                arrowImage.color = outputColor;
                arrowTipText2.color = arrowTipText.color = new Color(outputColor.r, outputColor.g, outputColor.b, outputColor.a * 1.5f);
                arrowTipText.text = "大写输出".Translate();
            }
            else
            {
                arrowImage.color = noneColor;
                arrowTipText2.color = arrowTipText.color = noneColor;
                if (inputBelt && outputBelt)
                {
                    arrowTipText.text = "桥接".Translate();
                }
                else
                {
                    arrowTipText.text = "无连接".Translate();
                }
            }
            // Swing ticks are desc.inserterSTT times gridLen, rounded to nearest by adding 0.499
            // before truncating, with a floor of 10000. For example, 20000 ticks gives
            // 300000/20000 = 15.00, and the floor caps the figure at 30.00. A gridLen of 0 or less
            // sets 0.
            int swingTick = (int)(desc.inserterSTT * gridLen + 0.499f);
            if (swingTick < 10000)
            {
                swingTick = 10000;
            }
            if (gridLen < 0.001f)
            {
                swingTick = 0;
            }
            arrowTipText2.text = (300000f / swingTick).ToString("0.00") + "往返每秒".Translate();
        }
        else
        {
            topGroup.SetActive(false);
        }
        // direction only switches the arrow on or off; when on, the angle found above is applied.
        if (direction.sqrMagnitude < 0.1)
        {
            arrowImage.enabled = false;
        }
        else
        {
            arrowImage.enabled = true;
            arrowTrans.eulerAngles = new Vector3(0f, 0f, rotateAngle);
        }

        // Keyboard navigation runs only while the filter group is visible with real choices;
        // otherwise the selection is pinned to index 0.
        if (filterGroup.activeSelf && filterItems != null && filterItems.Count > 1)
        {
            // rowWidth counts the cells of the full rows so vertical moves wrap over the whole
            // grid; with 5 items it is 6.
            int rowWidth = ((filterItems.Count - 1) / 3 + 1) * 3;
            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.Tab))
            {
                // Right and Tab wrap from the last entry to 0; Left wraps from 0 to the last.
                selectedIndex++;
                if (selectedIndex >= filterItems.Count)
                {
                    selectedIndex -= filterItems.Count;
                }
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                selectedIndex--;
                if (selectedIndex < 0)
                {
                    selectedIndex += filterItems.Count;
                }
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                // With 5 items: Down from 1 reaches 4; from 2 it hits the empty cell 5 and clamps
                // to 4; from 3 it reaches 6 and wraps to 0.
                selectedIndex += 3;
                if (selectedIndex >= rowWidth)
                {
                    selectedIndex -= rowWidth;
                }
                else if (selectedIndex >= filterItems.Count)
                {
                    selectedIndex = filterItems.Count - 1;
                }
                if (selectedIndex < 0)
                {
                    selectedIndex = 0;
                }
                else if (selectedIndex >= filterItems.Count)
                {
                    selectedIndex = filterItems.Count - 1;
                }
            }
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                // With 5 items: Up from 0 wraps to 3, and from 2 it wraps to 5, which clamps to 4.
                selectedIndex -= 3;
                if (selectedIndex < 0)
                {
                    selectedIndex += rowWidth;
                }
                if (selectedIndex < 0)
                {
                    selectedIndex = 0;
                }
                else if (selectedIndex >= filterItems.Count)
                {
                    selectedIndex = filterItems.Count - 1;
                }
            }
        }
        else
        {
            selectedIndex = 0;
        }

        // This is re-read every frame, so selectedFilter follows selectedIndex however the index
        // was changed.
        if (filterItems != null && selectedIndex >= 0 && selectedIndex < filterItems.Count)
        {
            selectedFilter = filterItems[selectedIndex];
            // copyFilterId is overwritten only when it already holds a positive id; a zero there
            // stays zero.
            if (actionBuild.copyFilterId > 0)
            {
                actionBuild.copyFilterId = selectedFilter;
            }
        }
        else
        {
            selectedFilter = 0;
        }

        // The highlight uses the same cell formula as the icons in SetOutputEntity; index 4 sits
        // at (63, -87).
        selectTrans.anchoredPosition = new Vector2(selectedIndex % 3 * 50 + 13, selectedIndex / 3 * -50 - 37);
        selectImage.color = selectedFilter > 0 ? selectedFilterColor : noneFilterColor;

        // The tip closes itself as soon as VFInput.readyToBuild is false.
        if (!VFInput.readyToBuild)
        {
            _Close();
        }
    }

    /// <summary>
    /// Rebuilds only when the id changes, so passing the same id again keeps the list and
    /// selection. An id of 0 or less leaves only the no-filter entry and hides the group. Otherwise
    /// the first component the entity has chooses the source: assembler, then station, storage,
    /// belt.
    /// </summary>
    public void SetOutputEntity(int entityId)
    {
        if (outputEntityId != entityId)
        {
            outputEntityId = entityId;
            // Both lists are created together on first use; the icon pool depends on this.
            if (filterItems == null)
            {
                filterItems = new List<int>();
                iconImages = new List<Image>();
            }
            filterItems.Clear();
            filterItems.Add(0);
            if (entityId <= 0)
            {
                filterGroup.SetActive(false);
                return;
            }
            PlanetFactory factory = actionBuild.player.factory;
            if (factory != null)
            {
                if (multiProductRecipes == null)
                {
                    multiProductRecipes = new List<RecipeProto>();
                    RecipeProto[] dataArray = LDB.recipes.dataArray;
                    for (int i = 0; i < dataArray.Length; i++)
                    {
                        if (dataArray[i].Results.Length > 1)
                        {
                            multiProductRecipes.Add(dataArray[i]);
                        }
                    }
                }
                EntityData entityData = factory.entityPool[entityId];
                // With a recipe set, its products are offered only when there are more than one.
                // Without a recipe, every unlocked result of the multi-product recipes of this
                // building's recipe type is offered.
                if (entityData.assemblerId > 0)
                {
                    ref AssemblerComponent assemblerComponent = ref factory.factorySystem.assemblerPool[entityData.assemblerId];
                    Assert.True(assemblerComponent.id == entityData.assemblerId);
                    // If the pool slot's id doesn't match, nothing is added and the short-list
                    // reset below is skipped.
                    if (assemblerComponent.id == entityData.assemblerId)
                    {
                        if (assemblerComponent.recipeId > 0)
                        {
                            if (assemblerComponent.products.Length > 1)
                            {
                                for (int i = 0; i < assemblerComponent.products.Length; i++)
                                {
                                    if (!filterItems.Contains(assemblerComponent.products[i]))
                                    {
                                        filterItems.Add(assemblerComponent.products[i]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            ItemProto itemProto = LDB.items.Select(entityData.protoId);
                            if (itemProto != null)
                            {
                                int count = multiProductRecipes.Count;
                                ERecipeType assemblerType = itemProto.prefabDesc.assemblerRecipeType;
                                for (int i = 0; i < count; i++)
                                {
                                    if (multiProductRecipes[i].Type == assemblerType)
                                    {
                                        foreach (int itemId in multiProductRecipes[i].Results)
                                        {
                                            if (history.ItemUnlocked(itemId) && !filterItems.Contains(itemId))
                                            {
                                                filterItems.Add(itemId);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Fewer than two real items leave nothing to choose, so the list drops
                        // back to the lone 0 and the group stays hidden.
                        if (filterItems.Count < 3)
                        {
                            filterItems.Clear();
                            filterItems.Add(0);
                        }
                    }
                }
                else if (entityData.stationId > 0)
                {
                    StationComponent stationComponent = factory.transport.stationPool[entityData.stationId];
                    Assert.NotNull(stationComponent);
                    if (stationComponent != null)
                    {
                        // Each stocked station slot is added, with no cap and no short-list reset,
                        // so a single item still shows the group.
                        StationStore[] storage = stationComponent.storage;
                        for (int i = 0; i < storage.Length; i++)
                        {
                            int itemId = storage[i].itemId;
                            if (itemId > 0 && !filterItems.Contains(itemId))
                            {
                                filterItems.Add(itemId);
                            }
                        }
                    }
                }
                else if (entityData.storageId > 0)
                {
                    StorageComponent storageComponent = factory.factoryStorage.storagePool[entityData.storageId];
                    Assert.NotNull(storageComponent);
                    if (storageComponent != null)
                    {
                        for (int i = 0; i < storageComponent.grids.Length; i++)
                        {
                            int itemId = storageComponent.grids[i].itemId;
                            if (itemId > 0 && !filterItems.Contains(itemId))
                            {
                                filterItems.Add(itemId);
                            }
                            // The scan stops at 9 entries, the no-filter slot plus eight items,
                            // which fills a 3 by 3 grid.
                            if (filterItems.Count == 9)
                            {
                                break;
                            }
                        }
                    }
                }
                else if (entityData.beltId > 0)
                {
                    // Walks the belt's cargo path buffer and collects each cargo's item, capped at
                    // 9 entries like storage.
                    CargoPath cargoPath = factory.cargoTraffic.GetCargoPath(factory.cargoTraffic.beltPool[entityData.beltId].segPathId);
                    Assert.NotNull(cargoPath);
                    if (cargoPath != null)
                    {
                        Cargo[] cargoPool = factory.cargoContainer.cargoPool;
                        int num = 5;
                        int num2 = 10;
                        byte[] buffer = cargoPath.buffer;
                        int pathLength = cargoPath.pathLength;
                        int num3 = 0;
                        while (num3 < pathLength)
                        {
                            // A zero byte skips ahead 5. A 250 byte starts a 10-byte step whose
                            // next four bytes hold the cargo id as base-100 digits, each stored
                            // plus one: bytes 2,1,1,1 give id 1 and 1,2,1,1 give 100.
                            if (buffer[num3] == 0)
                            {
                                num3 += num;
                                continue;
                            }
                            if (buffer[num3] == 250)
                            {
                                int cargoId = buffer[num3 + 1] - 1 + (buffer[num3 + 2] - 1) * 100 + (buffer[num3 + 3] - 1) * 10000 + (buffer[num3 + 4] - 1) * 1000000;
                                int itemId = cargoPool[cargoId].item;
                                if (itemId > 0)
                                {
                                    if (!filterItems.Contains(itemId))
                                    {
                                        filterItems.Add(itemId);
                                    }
                                    if (filterItems.Count == 9)
                                    {
                                        // This break leaves only the while loop; the short-list
                                        // check below still runs.
                                        break;
                                    }
                                }
                                num3 += num2;
                                continue;
                            }
                            // A byte from 246 to 249 moves forward by 250 minus its value (247
                            // moves 3), and the id is then read from the four bytes after that
                            // point, as in the 250 case.
                            if (246 <= buffer[num3] && buffer[num3] < 250)
                            {
                                num3 += 250 - buffer[num3];
                                int cargoId2 = buffer[num3 + 1] - 1 + (buffer[num3 + 2] - 1) * 100 + (buffer[num3 + 3] - 1) * 10000 + (buffer[num3 + 4] - 1) * 1000000;
                                int itemId = cargoPool[cargoId2].item;
                                if (itemId > 0)
                                {
                                    if (!filterItems.Contains(itemId))
                                    {
                                        filterItems.Add(itemId);
                                    }
                                    if (filterItems.Count == 9)
                                    {
                                        break;
                                    }
                                }
                                num3 += num2;
                                continue;
                            }
                            // Any other byte value ends the scan after the assertion.
                            Assert.CannotBeReached("断言失败：buffer数据有误");
                            break;
                        }
                        if (filterItems.Count < 3)
                        {
                            filterItems.Clear();
                            filterItems.Add(0);
                        }
                    }
                }
            }
            // Selection restarts at 0, then moves to tryFindFilter's entry if the list contains
            // it.
            selectedIndex = 0;
            selectedFilter = 0;
            for (int i = 0; i < filterItems.Count; i++)
            {
                ItemProto itemProto2 = LDB.items.Select(filterItems[i]);
                Sprite sprite = (itemProto2 == null) ? null : itemProto2.iconSprite;
                Image image = null;
                if (i < iconImages.Count)
                {
                    image = iconImages[i];
                }
                else
                {
                    // New cells are cloned from iconImageProto under the same parent and kept in
                    // iconImages for reuse.
                    image = UnityEngine.Object.Instantiate<Image>(iconImageProto, iconImageProto.transform.parent);
                    iconImages.Add(image);
                }
                image.gameObject.SetActive(true);
                // When no item proto is found for an id, the image is disabled, leaving a blank
                // cell.
                image.enabled = (itemProto2 != null);
                image.sprite = sprite;
                image.rectTransform.anchoredPosition = new Vector2(i % 3 * 50 + 13, i / 3 * -50 - 37);
                if (filterItems[i] == tryFindFilter)
                {
                    selectedIndex = i;
                    selectedFilter = tryFindFilter;
                }
            }
            for (int i = filterItems.Count; i < iconImages.Count; i++)
            {
                iconImages[i].gameObject.SetActive(false);
            }
            // The group shows only with at least one real item; its size uses the same formula as
            // in update, and only update places it to the side.
            filterGroup.SetActive(filterItems.Count > 1);
            int cellWidth = filterItems.Count > 3 ? 3 : filterItems.Count;
            int cellHeight = (filterItems.Count - 1) / 3 + 1;
            filterTrans.sizeDelta = new Vector2(50 * cellWidth + 16, 50 * cellHeight + 64);
        }
    }

}
