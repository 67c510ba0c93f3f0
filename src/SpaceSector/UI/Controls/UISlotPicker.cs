/*
 * Shows a small popup over a station's output slot and lets the player pick which of the station's
 * storage entries, or none, that slot outputs. Determine raycasts under the cursor to find a
 * connected output slot facing the camera, then opens the picker and calls SetOutputEntity.
 * SetOutputEntity rebuilds filterItems (index 0 for none, then one id per storage entry) and lays
 * out pooled icon widgets. _OnUpdate pins the popup to the slot's projected screen position and
 * closes it when the target leaves the screen or build input ends. Clicking an icon stores
 * selectedIndex, and SetFilterToEntity writes it into the slot's storageIdx.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISlotPicker : ManualBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private RectTransform rectTrans;
    [SerializeField]
    private RectTransform bgTrans;
    [SerializeField]
    private GameObject itemGroup;
    [SerializeField]
    private RectTransform selectTrans;
    [SerializeField]
    private Image selectImage;
    [SerializeField]
    private Text noneText;
    [SerializeField]
    private UIButton iconButtonProto;
    [SerializeField]
    private Image iconImageProto;
    [SerializeField]
    private Text iconNumberProto;
    [SerializeField]
    private UIButton expandButton;
    [SerializeField]
    private Color noneFilterColor;
    [SerializeField]
    private Color selectedFilterColor;
    private Camera cam;
    private GameData gameData;
    private GameHistoryData history;
    /// <summary>
    /// -1 means no slot is targeted; _OnClose and the failure paths of SetOutputEntity put it back
    /// to -1.
    /// </summary>
    public int outputSlotId = -1;
    /// <summary>
    /// Index into filterItems, where 0 is the none entry; it is copied to and from the station
    /// slot's storageIdx unchanged.
    /// </summary>
    public int selectedIndex;
    /// <summary>
    /// World position the popup follows, set by Determine 3 units above the slot. A zero vector
    /// means there is no target, and _OnUpdate closes on it.
    /// </summary>
    public Vector3 position;
    public int outputEntityId;
    public PrefabDesc desc;
    public bool expand;
    /// <summary>
    /// Created lazily on the first SetOutputEntity call; element 0 is always the none entry (id 0).
    /// </summary>
    private List<int> filterItems;
    /// <summary>
    /// Icon widget pools, grown by instantiating the prototypes and never shrunk; surplus entries
    /// are only deactivated.
    /// </summary>
    private List<UIButton> iconButtons;
    private List<Image> iconImages;
    private List<Text> iconNumbers;
    [HideInInspector]
    public bool isPointEnter;



    protected override void _OnCreate()
    {
    }
    protected override void _OnDestroy()
    {
        
    }

    protected override bool _OnInit()
    {
        this.gameData = this.data as GameData;
        this.cam = GameCamera.main;
        this.history = this.gameData.history;
        return true;
    }

    protected override void _OnFree()
    {
        this.cam = (Camera) null;
        this.history = (GameHistoryData) null;
        this.gameData = (GameData) null;
    }

    protected override void _OnRegEvent()
    {
        this.expandButton.onClick += new System.Action<int>(this.OnExpandClick);
    }

    protected override void _OnUnregEvent()
    {
        this.expandButton.onClick -= new System.Action<int>(this.OnExpandClick);
    }

    protected override void _OnOpen()
    {
    }

    protected override void _OnClose()
    {
        this.expand = false;
        this.itemGroup.SetActive(false);
        this.outputEntityId = 0;
        this.outputSlotId = -1;
        this.desc = (PrefabDesc) null;
        if (this.filterItems != null)
        {
            this.filterItems.Clear();
            this.filterItems.Add(0);
        }
        this.selectedIndex = 0;
        this.position = Vector3.zero;
        // filterItems is left holding just the none entry, so the background collapses to the size
        // for one item.
        this.bgTrans.sizeDelta = this.GetBGSize(this.filterItems.Count);
        this.isPointEnter = false;
    }

    protected override void _OnUpdate()
    {
        // A squared length of 1 or less is treated as the zero "no target" position from _OnClose.
        if ((double)this.position.sqrMagnitude > 1.0)
        {
            Vector3 screenPos = this.cam.WorldToScreenPoint(this.position);
            bool onScreen = true;
            // A depth below 0.1 means the point is behind or almost at the camera plane.
            if ((double)screenPos.z < 0.100000001490116)
                onScreen = false;
            // The point may lie up to 10 pixels outside the screen edges and still count as
            // visible.
            if ((double)screenPos.x < -10.0 || (double)screenPos.y < -10.0 || ((double)screenPos.x > (double)Screen.width + 10.0 || (double)screenPos.y > (double)Screen.height + 10.0))
                onScreen = false;
            if (onScreen)
            {
                Rect rect = (this.transform.parent as RectTransform).rect;
                // Converts screen pixels to the parent canvas rect's units. Example: on a
                // 1920-pixel-wide screen with a 1280-wide parent rect, x = 960 becomes 640.
                screenPos.x *= rect.width / (float)Screen.width;
                screenPos.y *= rect.height / (float)Screen.height;
                this.rectTrans.anchoredPosition = new Vector2(Mathf.Round(screenPos.x), Mathf.Round(screenPos.y));
                // Eases the background toward its target size each frame, so expanding and
                // collapsing animate instead of jumping.
                this.bgTrans.sizeDelta = Lerp.Tween(this.bgTrans.sizeDelta, this.GetBGSize(this.filterItems.Count), 20f);
                // Icons appear only once the growing background is wider than 150 (expanded width
                // is 158), so they never show inside the 50-wide collapsed box.
                this.itemGroup.SetActive((double)this.bgTrans.sizeDelta.x > 150.0 && this.expand);
            }
            else
            {
                this._Close();
                return;
            }
        }
        else
        {
            this._Close();
            return;
        }
        // Both branches place the selection frame the same way; only its tint differs between the
        // none entry and a real item.
        if (this.selectedIndex == 0)
        {
            this.selectTrans.anchoredPosition = this.GetItemPos(this.selectedIndex, this.filterItems.Count);
            this.selectImage.color = this.noneFilterColor;
        }
        else
        {
            this.selectTrans.anchoredPosition = this.GetItemPos(this.selectedIndex, this.filterItems.Count);
            this.selectImage.color = this.selectedFilterColor;
        }
        // The picker stays open only while the build-ready input state holds.
        if (VFInput.readyToBuild)
            return;
        this._Close();
    }

    /// <summary>
    /// Collapses the icon grid on a left click outside the picker, on any right click, or on the E
    /// key.
    /// </summary>
    protected override void _OnLateUpdate()
    {
        // Update expand state based on mouse clicks and input
        if (!isPointEnter && UnityEngine.Input.GetMouseButtonUp(0))
        {
            expand = false;
        }
        if (Input.GetMouseButtonUp(1))
        {
            expand = false;
        }
        if (Input.GetKeyDown(KeyCode.E))
        {
            expand = false;
        }
    }



    /// <summary>
    /// Expanded size is 158 wide and 158 tall when there are more than 4 entries (none plus at
    /// least 4), otherwise 108 tall. Collapsed size is always 50 by 50.
    /// </summary>
    private Vector2 GetBGSize(int itemCount)
    {
        if (this.expand)
            return new Vector2(158f, itemCount > 4 ? 158f : 108f);
        return new Vector2(50f, 50f);
    }

    /// <summary>
    /// Index 0 (none) sits at x = 55, one row lower once there are more than 3 entries. Other
    /// indices shift down by one and fill a 3-column grid with 50-unit spacing when there are more
    /// than 4 entries, or a single row otherwise. Example with 6 entries and idx 5: shifted to 4,
    /// giving column 1, row 1, so the result is (5, 45).
    /// </summary>
    private Vector2 GetItemPos(int idx, int itemCount)
    {
        if (idx == 0)
        {
            if (itemCount > 3)
                return new Vector2(55f, -5f);
            return new Vector2(55f, 45f);
        }
        --idx;
        if (itemCount > 4)
            return new Vector2((float) (idx % 3 * 50 - 45), (float) (idx / 3 * -50 + 95));
        return new Vector2((float) (idx * 50 - 45), 45f);
    }

    /// <summary>
    /// Retargets the picker to one slot of one entity and rebuilds its icon list. An entity id of 0
    /// or less, or a negative slot, clears the target and closes.
    /// </summary>
    public void SetOutputEntity(int entityId, int slot)
    {
        if (this.filterItems == null)
        {
            this.filterItems = new List<int>();
            this.iconButtons = new List<UIButton>();
            this.iconImages = new List<Image>();
            this.iconNumbers = new List<Text>();
        }
        // Without a loaded local factory, the target and list are reset and the picker closes.
        if (this.gameData.localPlanet == null || this.gameData.localPlanet.factory == null)
        {
            entityId = 0;
            slot = -1;
            this.outputEntityId = entityId;
            this.outputSlotId = slot;
            this.filterItems.Clear();
            this.filterItems.Add(0);
            this._Close();
        }
        else
        {
            // Determine calls this again for the same slot while the cursor stays on it; returning
            // here keeps the icons and the current selection from being rebuilt.
            if (this.outputEntityId == entityId && slot == this.outputSlotId)
                return;
            PlanetFactory factory = this.gameData.localPlanet.factory;
            this.outputEntityId = entityId;
            this.outputSlotId = slot;
            this.filterItems.Clear();
            this.filterItems.Add(0);
            if (entityId <= 0)
            {
                this.outputSlotId = -1;
                this._Close();
            }
            else if (this.outputSlotId < 0)
            {
                this.outputSlotId = -1;
                this._Close();
            }
            else
            {
                if (factory != null)
                {
                    EntityData entityData = factory.entityPool[entityId];
                    if (entityData.stationId > 0)
                    {
                        StationComponent stationComponent = factory.transport.stationPool[entityData.stationId];
                        Assert.NotNull((object) stationComponent);
                        if (stationComponent != null)
                        {
                            // Storage entry k lands at filterItems[k + 1], after the none entry.
                            foreach (StationStore station in stationComponent.storage)
                                this.filterItems.Add(station.itemId);
                            // One extra fixed item id is offered only on stellar stations once the
                            // matching history flag is set.
                            if (stationComponent.isStellar && this.history.logisticShipWarpDrive)
                                this.filterItems.Add(1210);
                            this.selectedIndex = 0;
                            // The slot's storageIdx is used directly as the selected list index,
                            // so 0 keeps meaning none.
                            if (slot >= 0 && slot < stationComponent.slots.Length)
                                this.selectedIndex = stationComponent.slots[slot].storageIdx;
                            else
                                Assert.CannotBeReached();
                        }
                    }
                }
                // Clamps a stored index that lies outside the freshly built list, for example when
                // storageIdx refers to more entries than the station now has.
                if (this.selectedIndex < 0)
                    this.selectedIndex = 0;
                else if (this.selectedIndex >= this.filterItems.Count)
                    this.selectedIndex = this.filterItems.Count - 1;
                // Reuses pooled widgets and creates new ones from the prototypes, next to them,
                // only when the pool is short. Each button's data holds its index, which UIButton
                // passes back to OnIconButtonClick.
                for (int index = 0; index < this.filterItems.Count; ++index)
                {
                    ItemProto itemProto = LDB.items.Select(this.filterItems[index]);
                    Sprite sprite = itemProto == null ? (Sprite) null : itemProto.iconSprite;
                    UIButton uiButton;
                    Image image;
                    Text text;
                    if (index < this.iconImages.Count)
                    {
                        uiButton = this.iconButtons[index];
                        image = this.iconImages[index];
                        text = this.iconNumbers[index];
                    }
                    else
                    {
                        uiButton = Object.Instantiate<UIButton>(this.iconButtonProto, this.iconButtonProto.transform.parent);
                        uiButton.onClick += new System.Action<int>(this.OnIconButtonClick);
                        this.iconButtons.Add(uiButton);
                        image = Object.Instantiate<Image>(this.iconImageProto, this.iconImageProto.transform.parent);
                        this.iconImages.Add(image);
                        text = Object.Instantiate<Text>(this.iconNumberProto, this.iconNumberProto.transform.parent);
                        this.iconNumbers.Add(text);
                    }
                    Vector2 itemPos = this.GetItemPos(index, this.filterItems.Count);
                    uiButton.gameObject.SetActive(true);
                    uiButton.data = index;
                    (uiButton.transform as RectTransform).anchoredPosition = itemPos;
                    image.gameObject.SetActive(true);
                    // Item id 0 (the none entry) has no proto, so its image is hidden and noneText
                    // is placed on its spot instead.
                    image.enabled = itemProto != null;
                    image.sprite = sprite;
                    image.rectTransform.anchoredPosition = itemPos;
                    text.gameObject.SetActive(true);
                    // Every entry except none shows "#index": small and at the bottom for items
                    // with an icon, large and centred for ids with no proto.
                    text.enabled = index > 0;
                    text.alignment = itemProto != null ? TextAnchor.LowerCenter : TextAnchor.MiddleCenter;
                    text.fontSize = itemProto != null ? 12 : 25;
                    text.text = "#" + (object) index;
                    text.rectTransform.anchoredPosition = itemPos;
                    if (index == 0)
                        this.noneText.rectTransform.anchoredPosition = itemPos;
                }
                // Hides pooled widgets beyond the current count left over from a station with more
                // entries.
                for (int index = this.filterItems.Count; index < this.iconButtons.Count; ++index)
                    this.iconButtons[index].gameObject.SetActive(false);
                for (int index = this.filterItems.Count; index < this.iconImages.Count; ++index)
                    this.iconImages[index].gameObject.SetActive(false);
                for (int index = this.filterItems.Count; index < this.iconNumbers.Count; ++index)
                    this.iconNumbers[index].gameObject.SetActive(false);
                // A new target always starts collapsed.
                this.expand = false;
                this.itemGroup.SetActive(false);
                this.bgTrans.sizeDelta = this.GetBGSize(this.filterItems.Count);
            }
        }
    }

    /// <summary>
    /// Writes selectedIndex into the targeted station slot. It returns silently unless the target
    /// is a valid station entity on the local factory and the slot index is within the station's
    /// slot array.
    /// </summary>
    public void SetFilterToEntity()
    {
        if (this.outputEntityId <= 0)
            return;
        if (this.outputSlotId < 0)
            return;
        if (this.gameData.localPlanet == null)
            return;
        PlanetFactory factory = this.gameData.localPlanet.factory;
        if (factory == null)
            return;
        EntityData entityData = factory.entityPool[this.outputEntityId];
        if (entityData.stationId <= 0)
            return;
        StationComponent stationComponent = factory.transport.stationPool[entityData.stationId];
        Assert.NotNull((object) stationComponent);
        if (stationComponent == null || this.outputSlotId >= stationComponent.slots.Length)
            return;
        stationComponent.slots[this.outputSlotId].storageIdx = this.selectedIndex;
    }

    /// <summary>
    /// On collapse the icons are hidden at once; on expand they appear later, once _OnUpdate has
    /// grown the background past 150 wide.
    /// </summary>
    public void OnExpandClick(int obj)
    {
        this.expand = !this.expand;
        if (this.expand)
            return;
        this.itemGroup.SetActive(false);
    }

    /// <summary>
    /// Clamps the index from the clicked button, stores it on the station and closes the picker.
    /// </summary>
    public void OnIconButtonClick(int idx)
    {
        if (idx < 0)
            idx = 0;
        else if (idx >= this.filterItems.Count)
            idx = this.filterItems.Count - 1;
        this.selectedIndex = idx;
        this.SetFilterToEntity();
        this._Close();
    }

    /// <summary>
    /// Chooses, positions or dismisses the picker for the current frame from input state and what
    /// the cursor points at.
    /// </summary>
    public void Determine()
    {
        PlanetData localPlanet = this.gameData.localPlanet;
        if (!VFInput.readyToBuild || localPlanet == null)
        {
            this.SetOutputEntity(0, -1);
            this._Close();
        }
        else
        {
            Player mainPlayer = this.gameData.mainPlayer;
            PlayerController controller = mainPlayer.controller;
            // Holding an item, a build command in a nonzero mode, or shift all suppress the
            // picker.
            if (mainPlayer.inhandItemId != 0 || controller.cmd.type == ECommand.Build && controller.cmd.mode != 0 || VFInput.shift)
            {
                this._Close();
            }
            else
            {
                PlanetFactory factory = localPlanet.factory;
                // The target is dropped once the camera is more than 70 units from the entity.
                if (this.active && this.outputEntityId != 0 && (this.cam.transform.position - factory.entityPool[this.outputEntityId].pos).magnitude > 70.0)
                {
                    this.SetOutputEntity(0, -1);
                    this._Close();
                }
                else
                {
                    // While the grid is expanded the target is locked; retargeting happens only
                    // when collapsed.
                    if (!this.expand)
                    {
                        bool found = false;
                        if (localPlanet != null && localPlanet.factoryLoaded && VFInput.readyToBuild)
                        {
                            // Over the GUI, retargeting is allowed only when the pointer is over
                            // this picker itself.
                            if (!VFInput.onGUI || this.isPointEnter)
                            {
                                if (mainPlayer.inhandItemId == 0)
                                {
                                    if (controller.cmd.type != ECommand.Build || controller.cmd.mode == 0)
                                    {
                                        if (!VFInput.shift)
                                        {
                                            RaycastLogic raycastLogic = localPlanet.physics.raycastLogic;
                                            if (raycastLogic.castAllCount > 0)
                                            {
                                                RaycastData raycastData = raycastLogic.castAll[0];
                                                // Only the first raycast hit counts, and only if it
                                                // has object type 0 and lies within 60 units.
                                                if ((int) raycastData.objType == 0 && (double) raycastData.rch.dist < 60.0)
                                                {
                                                    int stationId = factory.entityPool[raycastData.objId].stationId;
                                                    if (stationId > 0)
                                                    {
                                                        ModelProto modelProto = LDB.models.Select(factory.entityPool[raycastData.objId].modelIndex);
                                                        if (modelProto != null)
                                                        {
                                                            PrefabDesc prefabDesc = modelProto.prefabDesc;
                                                            if (prefabDesc.slotPoses != null && prefabDesc.slotPoses.Length > 0)
                                                            {
                                                                Vector3 pos = factory.entityPool[raycastData.objId].pos;
                                                                Quaternion rot = factory.entityPool[raycastData.objId].rot;
                                                                Pose[] slotPoses = prefabDesc.slotPoses;
                                                                // bestDist starts at 80 and shrinks to each hit
                                                                // distance, so the nearest qualifying slot along the
                                                                // mouse ray wins.
                                                                int bestSlot = -1;
                                                                float bestDist = 80f;
                                                                for (int index = 0; index < slotPoses.Length; ++index)
                                                                {
                                                                    bool isOutput;
                                                                    int otherId;
                                                                    int otherSlot;
                                                                    factory.ReadObjectConn(raycastData.objId, index, out isOutput, out otherId, out otherSlot);
                                                                    // Only slots this entity outputs from, with
                                                                    // something connected, are candidates.
                                                                    if (isOutput && otherId > 0)
                                                                    {
                                                                        // The test box is centred 2.4 units above the slot
                                                                        // pose in entity space.
                                                                        Vector3 slotPos = pos + rot * (prefabDesc.slotPoses[index].position + new Vector3(0.0f, 2.4f, 0.0f));
                                                                        Vector3 slotForward = rot * slotPoses[index].forward;
                                                                        // The slot must face roughly the same way as the hit
                                                                        // surface (dot above 0.5) and lie within 40 degrees
                                                                        // of the horizontal direction from the entity to the
                                                                        // camera.
                                                                        if ((double) Vector3.Dot(slotForward, raycastData.rch.normal) > 0.5 && (double) Vector3.Angle(slotForward, Maths.HorzVector(this.cam.transform.position - pos, pos.normalized)) < 40.0)
                                                                        {
                                                                            Ray ray = this.cam.ScreenPointToRay(Input.mousePosition);
                                                                            RCHCPU hit;
                                                                            // Box half-extents are 0.625 by 2.5 by 0.2, oriented
                                                                            // by the slot's rotation combined with the entity
                                                                            // rotation.
                                                                            if (Phys.RayCastOBB(ray.origin, ray.direction, bestDist, new Vector3(0.625f, 2.5f, 0.2f), slotPos, rot * slotPoses[index].rotation, out hit))
                                                                            {
                                                                                bestSlot = index;
                                                                                bestDist = hit.dist;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                if (bestSlot >= 0 && stationId > 0)
                                                                {
                                                                    found = true;
                                                                    this._Open();
                                                                    this.SetOutputEntity(raycastData.objId, bestSlot);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Nothing qualifying under the cursor clears the target and closes.
                        if (!found)
                        {
                            this.SetOutputEntity(0, -1);
                            this._Close();
                        }
                    }
                    // Position is updated only while the picker is open; _OnUpdate projects it to
                    // the screen.
                    if (!this.active)
                        return;
                    Vector3 outputPos = factory.entityPool[this.outputEntityId].pos;
                    Quaternion outputRot = factory.entityPool[this.outputEntityId].rot;
                    ModelProto outputModel = LDB.models.Select(factory.entityPool[this.outputEntityId].modelIndex);
                    if (outputModel == null)
                    {
                        this._Close();
                    }
                    else
                    {
                        PrefabDesc prefabDesc = outputModel.prefabDesc;
                        if (prefabDesc.slotPoses == null || this.outputSlotId >= prefabDesc.slotPoses.Length)
                            this._Close();
                        else
                            this.position = outputPos + outputRot * (prefabDesc.slotPoses[this.outputSlotId].position + new Vector3(0.0f, 3f, 0.0f));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Read by _OnLateUpdate, so clicks inside do not collapse the grid, and by Determine, so the
    /// picker can retarget while the pointer is over it.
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
    /// Losing focus clears the flag, so after focus returns a left click collapses the grid unless
    /// the pointer enters again.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (focus)
            return;
        this.isPointEnter = false;
    }

}
