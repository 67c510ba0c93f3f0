/*
 * Runs the Dyson sphere editor screen: it picks a star, obtains that star's DysonSphere from
 * GameData, and keeps a 3D view (star renderer, map camera, orbit gizmos, drawing grids) and a set
 * of 2D controls in step with it. Each update refreshes the energy and count readouts, checks the
 * selected orbit and layer ids against the sphere's swarm and layers, and runs the active brush.
 * Each late update checks the add-orbit or add-layer panel and draws the sphere. Button handlers
 * and brushes share five selection ids, where 0 means nothing is selected.
 * UpdateSelectionVisibleChange rebuilds button states, gizmos, render masks and the brush mode
 * whenever any of them changes.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIDysonPanel : ManualBehaviour
{
    /// <summary>
    /// Each value is also an index into brushes, so the brush array must list one entry, possibly
    /// null, per value in this order; None is index 0.
    /// </summary>
    public enum EBrushMode
    {
        None,
        Select,
        Node,
        FrameGeo,
        FrameEuler,
        Shell,
        Remove
    }

    /// <summary>
    /// Cleared at the start of each _OnUpdate before the brushes run. A brush reports a problem
    /// through ShowBrushCursorError, and any text left here after UpdateBrushes is shown in the
    /// cursor tip for that frame.
    /// </summary>
    public string brushError = string.Empty;

    /// <summary>
    /// Rebuilt each late update from the radius check of the open add panel. If it is non-empty
    /// while the panel is visible, the error tip is drawn beside the radius slider handle.
    /// </summary>
    public string addPanelError = string.Empty;

    /// <summary>
    /// When true, every valid orbit gizmo is opened and DysonSphere.renderMaskS is -1; when false,
    /// only orbitSelected is shown. The all-orbits button (click data -1) flips it, and it is set
    /// back to true on init and on every star change.
    /// </summary>
    [NonSerialized]
    public bool showAllOrbits = true;

    /// <summary>
    /// Layer counterpart of showAllOrbits; it drives DysonSphere.renderMaskL and is flipped by the
    /// all-layers button.
    /// </summary>
    [NonSerialized]
    public bool showAllLayers = true;

    [HeaderAttribute("UI objects")]
    [SerializeField]
    private Text nameText;

    [SerializeField]
    private Text starLuminText;

    [SerializeField]
    private GameObject dysonUIGroup;

    [SerializeField]
    private Text genEnergyText;

    [SerializeField]
    private Text swarmValue0Text;

    [SerializeField]
    private Text swarmValue1Text;

    [SerializeField]
    private Text shellValue0Text;

    [SerializeField]
    private Text shellValue1Text;

    [SerializeField]
    private UIButton orbitAllButton;

    [SerializeField]
    private UIButton orbitAddButton;

    [SerializeField]
    private UIButton orbitRmvButton;

    [SerializeField]
    private Text orbitRmvText;

    /// <summary>
    /// _OnRegEvent stores each button's array position as its click data, and the handler reads
    /// that value as the orbit id, so slot i must be the button for orbit i.
    /// </summary>
    [SerializeField]
    private UIButton[] orbitButtons;

    [SerializeField]
    private UIButton layerAllButton;

    [SerializeField]
    private UIButton layerAddButton;

    [SerializeField]
    private UIButton layerRmvButton;

    [SerializeField]
    private Text layerRmvText;

    /// <summary>
    /// As with orbitButtons, a button's array position is the layer id it selects. Its interactable
    /// state is recomputed from layersIdBased on every validation pass.
    /// </summary>
    [SerializeField]
    private UIButton[] layerButtons;

    [SerializeField]
    private GameObject orbitInfoGroup;

    [SerializeField]
    private Image orbitInfoBg;

    [SerializeField]
    private Text orbitIdText;

    [SerializeField]
    private Text orbitStateText;

    [SerializeField]
    private Text orbitValue0Text;

    [SerializeField]
    private Text orbitValue1Text;

    [SerializeField]
    private GameObject addPanel;

    [SerializeField]
    private Text addTitleText;

    /// <summary>
    /// Turned to redColor3 while the radius check for the pending orbit or layer fails, and back to
    /// normalColor3 when it passes.
    /// </summary>
    [SerializeField]
    private Image addSlider0Fg;

    /// <summary>
    /// Radius input shared by both add modes. OnViewStarChange sets its range from the sphere's min
    /// and max orbit radius and makes it whole-number only.
    /// </summary>
    [SerializeField]
    private Slider addSlider0;

    [SerializeField]
    private InputField addInput0;

    /// <summary>
    /// Tilt input with a range of 0 to 180. It becomes the negated z Euler angle of the new orbit
    /// or layer rotation.
    /// </summary>
    [SerializeField]
    private Slider addSlider1;

    [SerializeField]
    private InputField addInput1;

    /// <summary>
    /// Second angle input with a range of 0 to 360. It becomes the negated y Euler angle, and its
    /// change handler snaps it to multiples of 1.5.
    /// </summary>
    [SerializeField]
    private Slider addSlider2;

    [SerializeField]
    private InputField addInput2;

    [SerializeField]
    private UIButton addOkButton;

    [SerializeField]
    private UIButton addCancelButton;

    [SerializeField]
    private GameObject toolbox;

    [SerializeField]
    private UIButton selectToolButton;

    [SerializeField]
    private UIButton nodeToolButton;

    [SerializeField]
    private UIButton frameGeoToolButton;

    [SerializeField]
    private UIButton frameEulerToolButton;

    [SerializeField]
    private UIButton shellToolButton;

    [SerializeField]
    private UIButton removeToolButton;

    /// <summary>
    /// Given click data 1 in _OnRegEvent, and gridToolButton2 gets 2. These values are compared
    /// directly with a layer's gridMode, which also selects the entry of drawingGrids to show.
    /// </summary>
    [SerializeField]
    private UIButton gridToolButton1;

    [SerializeField]
    private UIButton gridToolButton2;

    [SerializeField]
    private UIButton pauseButton;

    [SerializeField]
    private Image pauseButtonCheck;

    [SerializeField]
    private Text modeToolText;

    [SerializeField]
    private Text gridToolText;

    [SerializeField]
    private UIScifiTip brushCursorErrorTip;

    [SerializeField]
    private UIScifiTip addPanelErrorTip;

    [SerializeField]
    private UIDysonNodeDesc nodeDescPanel;

    [HeaderAttribute("3D objects")]
    [SerializeField]
    private GameObject screenGroup;

    /// <summary>
    /// Its projection matrix is rebuilt on every late update, and its far clip plane is set per
    /// star in OnViewStarChange.
    /// </summary>
    [SerializeField]
    public UnityEngine.Camera screenCamera;

    [SerializeField]
    private DysonMapCamera screenCameraController;

    [SerializeField]
    private GameObject topGroup;

    [SerializeField]
    private UnityEngine.Renderer starRenderer;

    [SerializeField]
    private StarMaterialBlender starMats;

    [SerializeField]
    private UIDysonOrbitGizmo orbitGizmoPrefab;

    [SerializeField]
    private GameObject drawingGridGroup;

    /// <summary>
    /// Indexed by grid mode: entry 0 is shown when a layer has grid mode 0, and Shell mode always
    /// shows entry 0. _OnCreate initialises line segments only from entry 1 on.
    /// </summary>
    public UIDysonDrawingGrid[] drawingGrids;

    [SerializeField]
    private UIDysonOrbitGizmo orbitPreview;

    [SerializeField]
    private UIDysonOrbitGizmo layerPreview;

    [SerializeField]
    private Transform compass;

    [HeaderAttribute("Settings")]
    [SerializeField]
    private Color normalColor1;

    [SerializeField]
    private Color normalColor2;

    [SerializeField]
    private Color normalColor3;

    [SerializeField]
    private Color redColor1;

    [SerializeField]
    private Color redColor2;

    [SerializeField]
    private Color redColor3;

    [SerializeField]
    private Sprite checkedSprite;

    [SerializeField]
    private Sprite uncheckedSprite;

    /// <summary>
    /// Per-star material instance returned by starMats. It is destroyed before a new one is taken,
    /// so at most one instance is alive.
    /// </summary>
    private Material starMaterial;

    private GameData gameData;

    private StarData viewStar;

    /// <summary>
    /// Null when no star is viewed; SetViewStar also nulls it when the panel is not active. Most
    /// per-frame work is skipped while it is null.
    /// </summary>
    public DysonSphere viewDysonSphere;

    /// <summary>
    /// Set while the save-on-close message box is open so CloseQuery does not open a second one.
    /// Each box response clears it, and so do opening and closing the panel.
    /// </summary>
    private bool queried;

    /// <summary>
    /// addOrbitMode and addLayerMode are never both set: every handler that turns one on turns the
    /// other off. UpdateSelectionVisibleChange shows the add panel and preview for whichever one is
    /// set.
    /// </summary>
    private bool addOrbitMode;

    private bool addLayerMode;

    /// <summary>
    /// Indexed by (int)EBrushMode. Loops skip null entries, but the brushMode setter and
    /// currentBrush index it directly, so it needs an entry for every enum value.
    /// </summary>
    public UIDysonBrush[] brushes;

    private EBrushMode _brushMode;

    /// <summary>
    /// Size of swarmOrbitGizmos. Orbit ids at or above it get no gizmo.
    /// </summary>
    private const int kArrOrbitMax = 128;

    /// <summary>
    /// Slot l holds the gizmo for swarm orbit id l. Slots are filled on demand and destroyed when
    /// that orbit id stops checking as valid; slot 0 is never filled.
    /// </summary>
    private UIDysonOrbitGizmo[] swarmOrbitGizmos;

    /// <summary>
    /// 0 means no orbit. Ids of 1 and below cannot be removed through this panel. Each update
    /// checks it against the swarm and resets it to 0 when invalid.
    /// </summary>
    [NonSerialized]
    public int orbitSelected;

    /// <summary>
    /// 0 means no layer. Whenever it is reset, nodeSelected, frameSelected and shellSelected are
    /// cleared with it, because those ids only make sense inside a layer.
    /// </summary>
    [NonSerialized]
    public int layerSelected;

    /// <summary>
    /// nodeSelected, frameSelected and shellSelected are ids within layerSelected. The SetSelected
    /// methods keep at most one of them non-zero.
    /// </summary>
    [NonSerialized]
    public int nodeSelected;

    [NonSerialized]
    public int frameSelected;

    [NonSerialized]
    public int shellSelected;

    /// <summary>
    /// Converts game-space radii to view-space units. For example, a star viewRadius of 1000 gives
    /// a renderer scale of 1000 × 2 × 0.00025 = 0.5.
    /// </summary>
    public const double kScaleFactor = 0.00025;

    /// <summary>
    /// Reusable buffer that starts as ten spaces followed by W. Each readout writes into it with
    /// WriteKMG and copies the result out with ToString before the next write reuses it.
    /// </summary>
    private StringBuilder sbw;

    /// <summary>
    /// Guards against re-entry. Setting slider.value inside an onValueChanged handler raises the
    /// event again, and with the lock set the nested call does nothing. The input handlers set it
    /// so the slider value they assign is not re-snapped and their text is not overwritten.
    /// </summary>
    private bool sliderEventLock;

    /// <summary>
    /// Set here only when a layer is added or removed. It is cleared on star change and on close,
    /// and CloseQuery and CloseIfNoEdit read it to decide whether to ask before closing.
    /// </summary>
    public bool modified { get; set; }

    public EBrushMode brushMode
    {
        get { return _brushMode; }
        // Assigning the current value does nothing, so the per-frame assignments elsewhere do not
        // reopen a brush. A real change closes every brush and then opens only the new one; for
        // example, None to Select closes all brushes and opens brushes[1].
        set {
            if (_brushMode != value)
            {
                for (int i = 0; i < brushes.Length; i++)
                {
                    if (brushes[i] != null)
                    {
                        brushes[i]._Close();
                    }
                }
                _brushMode = value;
                if (brushes[(int)_brushMode] != null)
                {
                    brushes[(int)_brushMode]._Open();
                }
            }
        }
    }

    public UIDysonBrush currentBrush
    {
        // Null while the mode is None or when the slot for the mode is empty.
        get { return brushes[(int)_brushMode]; }
    }

    protected override void _OnCreate()
    {
        // Initial content is ten spaces and W, with capacity 16.
        this.sbw = new StringBuilder("          W", 16);
        // Starts at 1, so drawingGrids[0] gets no InitLineSegs call here.
        for (int i = 1; i < this.drawingGrids.Length; i++)
        {
            this.drawingGrids[i].InitLineSegs();
        }
        for (int j = 0; j < this.brushes.Length; j++)
        {
            if (this.brushes[j] != null)
            {
                this.brushes[j]._Create();
            }
        }
        this.brushCursorErrorTip._Create();
        this.addPanelErrorTip._Create();
        this.orbitPreview._Create();
        this.layerPreview._Create();
    }

    protected override void _OnDestroy()
    {
        for (int i = 0; i < this.brushes.Length; i++)
        {
            if (this.brushes[i] != null)
            {
                this.brushes[i]._Destroy();
            }
        }
        this.brushCursorErrorTip._Destroy();
        this.addPanelErrorTip._Destroy();
        this.orbitPreview._Destroy();
        this.layerPreview._Destroy();
    }

    protected override bool _OnInit()
    {
        // Init fails and returns false unless the panel's data is a GameData.
        this.gameData = this.data as GameData;
        if (this.gameData == null)
        {
            return false;
        }
        this.viewStar = null;
        this.viewDysonSphere = null;
        // A fresh array is allocated on every init, and gizmos from an earlier session are
        // destroyed in _OnClose.
        this.swarmOrbitGizmos = new UIDysonOrbitGizmo[UIDysonPanel.kArrOrbitMax];
        this.showAllOrbits = true;
        this.showAllLayers = true;
        for (int i = 0; i < this.brushes.Length; i++)
        {
            if (this.brushes[i] != null)
            {
                this.brushes[i]._Init(this.data);
            }
        }
        this.brushCursorErrorTip._Init(this.data);
        this.addPanelErrorTip._Init(this.data);
        this.orbitPreview._Init(this.data);
        this.layerPreview._Init(this.data);
        this.orbitPreview.index = 26;
        this.layerPreview.index = 27;
        GC.Collect();
        return true;
    }

    protected override void _OnFree()
    {
        for (int i = 0; i < this.brushes.Length; i++)
        {
            if (this.brushes[i] != null)
            {
                this.brushes[i]._Free();
            }
        }
        this.brushCursorErrorTip._Free();
        this.addPanelErrorTip._Free();
        this.orbitPreview._Free();
        this.layerPreview._Free();
        this.gameData = null;
        this.viewStar = null;
        this.viewDysonSphere = null;
        GC.Collect();
    }

    protected override void _OnRegEvent()
    {
        // Click data -1 marks the all-orbits button, so OnSwarmOrbitButtonClick can tell the
        // show-all toggle from a specific orbit. The data must be assigned before a click reaches
        // the handler.
        this.orbitAllButton.data = -1;
        this.orbitAllButton.onClick += this.OnSwarmOrbitButtonClick;
        for (int i = 0; i < this.orbitButtons.Length; i++)
        {
            if (this.orbitButtons[i] != null)
            {
                this.orbitButtons[i].data = i;
                this.orbitButtons[i].onClick += this.OnSwarmOrbitButtonClick;
            }
        }
        this.orbitAddButton.onClick += this.OnSwarmOrbitAddClick;
        this.orbitRmvButton.onClick += this.OnSwarmOrbitRemoveClick;
        this.addOkButton.onClick += this.OnAddOkClick;
        this.addCancelButton.onClick += this.OnAddCancelClick;
        this.layerAllButton.data = -1;
        this.layerAllButton.onClick += this.OnShellLayerButtonClick;
        for (int j = 0; j < this.layerButtons.Length; j++)
        {
            if (this.layerButtons[j] != null)
            {
                this.layerButtons[j].data = j;
                this.layerButtons[j].onClick += this.OnShellLayerButtonClick;
            }
        }
        this.layerAddButton.onClick += this.OnShellLayerAddClick;
        this.layerRmvButton.onClick += this.OnShellLayerRemoveClick;
        // The sliders and inputs use UnityEvent listeners rather than UIButton onClick. onEndEdit
        // fires when editing of the field finishes, not on every keystroke.
        this.addSlider0.onValueChanged.AddListener(this.OnAddSlider0Change);
        this.addSlider1.onValueChanged.AddListener(this.OnAddSlider1Change);
        this.addSlider2.onValueChanged.AddListener(this.OnAddSlider2Change);
        this.addInput0.onEndEdit.AddListener(this.OnAddInput0ValueEnd);
        this.addInput1.onEndEdit.AddListener(this.OnAddInput1ValueEnd);
        this.addInput2.onEndEdit.AddListener(this.OnAddInput2ValueEnd);
        this.selectToolButton.onClick += this.OnSelectToolButtonClick;
        this.nodeToolButton.onClick += this.OnNodeToolButtonClick;
        this.frameGeoToolButton.onClick += this.OnFrameGeoToolButtonClick;
        this.frameEulerToolButton.onClick += this.OnFrameEulerToolButtonClick;
        this.shellToolButton.onClick += this.OnShellToolButtonClick;
        this.removeToolButton.onClick += this.OnRemoveToolButtonClick;
        this.gridToolButton1.data = 1;
        this.gridToolButton1.onClick += this.OnGridToolButtonClick;
        this.gridToolButton2.data = 2;
        this.gridToolButton2.onClick += this.OnGridToolButtonClick;
        this.pauseButton.onClick += this.OnPauseButtonClick;
    }

    protected override void _OnUnregEvent()
    {
        this.orbitAllButton.data = -1;
        this.orbitAllButton.onClick -= this.OnSwarmOrbitButtonClick;
        for (int i = 0; i < this.orbitButtons.Length; i++)
        {
            if (this.orbitButtons[i] != null)
            {
                this.orbitButtons[i].data = i;
                this.orbitButtons[i].onClick -= this.OnSwarmOrbitButtonClick;
            }
        }
        this.orbitAddButton.onClick -= this.OnSwarmOrbitAddClick;
        this.orbitRmvButton.onClick -= this.OnSwarmOrbitRemoveClick;
        this.addOkButton.onClick -= this.OnAddOkClick;
        this.addCancelButton.onClick -= this.OnAddCancelClick;
        this.layerAllButton.data = -1;
        this.layerAllButton.onClick -= this.OnShellLayerButtonClick;
        for (int j = 0; j < this.layerButtons.Length; j++)
        {
            if (this.layerButtons[j] != null)
            {
                this.layerButtons[j].data = j;
                this.layerButtons[j].onClick -= this.OnShellLayerButtonClick;
            }
        }
        this.layerAddButton.onClick -= this.OnShellLayerAddClick;
        this.layerRmvButton.onClick -= this.OnShellLayerRemoveClick;
        // RemoveAllListeners clears every listener on these events, including any added outside
        // this class.
        this.addSlider0.onValueChanged.RemoveAllListeners();
        this.addSlider1.onValueChanged.RemoveAllListeners();
        this.addSlider2.onValueChanged.RemoveAllListeners();
        this.addInput0.onEndEdit.RemoveAllListeners();
        this.addInput1.onEndEdit.RemoveAllListeners();
        this.addInput2.onEndEdit.RemoveAllListeners();
        this.selectToolButton.onClick -= this.OnSelectToolButtonClick;
        this.nodeToolButton.onClick -= this.OnNodeToolButtonClick;
        this.frameGeoToolButton.onClick -= this.OnFrameGeoToolButtonClick;
        this.frameEulerToolButton.onClick -= this.OnFrameEulerToolButtonClick;
        this.shellToolButton.onClick -= this.OnShellToolButtonClick;
        this.removeToolButton.onClick -= this.OnRemoveToolButtonClick;
        this.gridToolButton1.onClick -= this.OnGridToolButtonClick;
        this.gridToolButton2.onClick -= this.OnGridToolButtonClick;
        this.pauseButton.onClick -= this.OnPauseButtonClick;
    }

    protected override void _OnOpen()
    {
        // Star choice: the local star if there is one, otherwise the galaxy's first star,
        // otherwise none. forceRefresh makes SetViewStar reload the sphere even when the same star
        // was viewed last time.
        if (this.gameData.localStar != null)
        {
            this.SetViewStar(this.gameData.localStar, true);
        }
        else if (this.gameData.galaxy.starCount > 0)
        {
            this.SetViewStar(this.gameData.galaxy.stars[0], true);
        }
        else
        {
            this.SetViewStar(null, false);
        }
        this.screenGroup.SetActive(true);
        this.topGroup.SetActive(true);
        UIRoot.instance.alwaysOnTopGroup.SetActive(true);
        // DrawDysonSphereMap draws only while this is Dysonmap. _OnClose sets it back to Universe.
        DysonSphere.renderPlace = ERenderPlace.Dysonmap;
        this.queried = false;
        this.orbitSelected = 0;
        this.layerSelected = 0;
        this.nodeSelected = 0;
        this.frameSelected = 0;
        this.shellSelected = 0;
        this.addOrbitMode = false;
        this.addLayerMode = false;
        // Runs after all selection ids and add modes are reset, so buttons, gizmos, render masks
        // and the brush mode all match the empty selection.
        this.UpdateSelectionVisibleChange();
        // Sets both the current and wanted yaw to 0, and the current and wanted pitch to 20.
        this.screenCameraController.yawWanted = (this.screenCameraController.yaw = 0f);
        this.screenCameraController.pitchWanted = (this.screenCameraController.pitch = 20f);
    }

    /// <summary>
    /// Undoes _OnOpen and clears state tied to the viewed sphere. Orbit gizmos are destroyed rather
    /// than closed, so the next session builds them again. Setting brushMode to None near the end
    /// closes every brush, and the full-screen pause is lifted.
    /// </summary>
    protected override void _OnClose()
    {
        this.screenGroup.SetActive(false);
        this.topGroup.SetActive(false);
        UIRoot.instance.alwaysOnTopGroup.SetActive(false);
        DysonSphere.renderPlace = ERenderPlace.Universe;
        this.queried = false;
        this.orbitSelected = 0;
        this.layerSelected = 0;
        this.nodeSelected = 0;
        this.frameSelected = 0;
        this.shellSelected = 0;
        this.addOrbitMode = false;
        this.addLayerMode = false;
        this.orbitInfoGroup.SetActive(false);
        this.addPanel.SetActive(false);
        this.orbitPreview._Close();
        this.layerPreview._Close();
        this.viewStar = null;
        this.viewDysonSphere = null;
        this.modified = false;
        this.drawingGridGroup.SetActive(false);
        this.nodeDescPanel.gameObject.SetActive(false);
        this.nodeDescPanel.SetDysonNode(null, null, false);
        foreach (UIDysonDrawingGrid grid in this.drawingGrids)
        {
            grid.gameObject.SetActive(false);
        }
        this.brushCursorErrorTip._Close();
        this.addPanelErrorTip._Close();
        // Loops over every slot from 0 to kArrOrbitMax - 1 and destroys any gizmo still held.
        for (int j = 0; j < UIDysonPanel.kArrOrbitMax; j++)
        {
            if (this.swarmOrbitGizmos[j] != null)
            {
                this.swarmOrbitGizmos[j]._Destroy();
                this.swarmOrbitGizmos[j] = null;
            }
        }
        this.brushMode = EBrushMode.None;
        GameMain.isFullscreenPaused = false;
    }

    protected override void _OnUpdate()
    {
        // Each energy readout is the sphere's per-tick value multiplied by 60 and written with
        // WriteKMG. The later calls run in order: first the selection ids are checked, then the
        // orbit and layer info is built from the corrected ids, then the toolbox.
        if (this.viewDysonSphere != null)
        {
            StringBuilderUtility.WriteKMG(this.sbw, 9, this.viewDysonSphere.energyGenCurrentTick * 60L, true);
            this.genEnergyText.text = this.sbw.ToString();
            this.swarmValue0Text.text = this.viewDysonSphere.swarm.sailCount.ToString();
            StringBuilderUtility.WriteKMG(this.sbw, 9, this.viewDysonSphere.energyGenCurrentTick_Swarm * 60L, true);
            this.swarmValue1Text.text = this.sbw.ToString();
            this.shellValue0Text.text = this.viewDysonSphere.totalNodeCount.ToString();
            StringBuilderUtility.WriteKMG(this.sbw, 9, this.viewDysonSphere.energyGenCurrentTick_Layers * 60L, true);
            this.shellValue1Text.text = this.sbw.ToString();
            this.UpdateIndexButtonsEnabled();
            this.UpdateSelectedOrbitUI();
            this.UpdateSelectedLayerUI();
            this.UpdateToolbox();
        }
        // Cleared before the brushes run so that only errors reported during this frame's
        // UpdateBrushes keep the tip open.
        this.brushError = string.Empty;
        this.UpdateBrushes();
        this.UpdateOthers();
        if (!string.IsNullOrEmpty(this.brushError))
        {
            this.brushCursorErrorTip.SetText(this.brushError);
        }
        else
        {
            this.brushCursorErrorTip._Close();
        }
    }

    protected override void _OnLateUpdate()
    {
        // Rebuilt every late update; the error stays empty when no add mode is active or no sphere
        // is viewed.
        this.addPanelError = string.Empty;
        if (this.viewDysonSphere != null)
        {
            if (this.addOrbitMode)
            {
                float orbitRadiusValue = this.addSlider0.value;
                // A result of 0 means the radius is accepted. -2 and -1 each have their own
                // message, and any other non-zero value gets a third, general message. The OK
                // button is enabled only on 0, and a preview state of 1 marks a rejected radius.
                int orbitCheck = this.viewDysonSphere.CheckSwarmRadius(orbitRadiusValue);
                if (orbitCheck == -2)
                {
                    this.addPanelError = "靠近行星轨道";
                }
                else if (orbitCheck == -1)
                {
                    this.addPanelError = "靠近戴森壳层";
                }
                else if (orbitCheck != 0)
                {
                    this.addPanelError = "半径超出范围";
                }
                this.addSlider0Fg.color = ((orbitCheck != 0) ? this.redColor3 : this.normalColor3);
                this.addOkButton.button.interactable = (orbitCheck == 0);
                float realRadius = this.addSlider0.value;
                // Same mapping used when the orbit is created: slider1 becomes the negated z angle
                // and slider2 the negated y angle, with x fixed at 0.
                Quaternion rotation = Quaternion.Euler(0f, -this.addSlider2.value, -this.addSlider1.value);
                this.orbitPreview.state = ((orbitCheck != 0) ? 1 : 0);
                this.orbitPreview.realRadius = realRadius;
                this.orbitPreview.rotation = rotation;
            }
            else if (this.addLayerMode)
            {
                float layerRadiusValue = this.addSlider0.value;
                // Same code scheme and UI updates as the orbit branch, but checked with
                // CheckLayerRadius and shown on layerPreview.
                int layerCheck = this.viewDysonSphere.CheckLayerRadius(layerRadiusValue);
                if (layerCheck == -2)
                {
                    this.addPanelError = "靠近行星轨道";
                }
                else if (layerCheck == -1)
                {
                    this.addPanelError = "靠近戴森壳层";
                }
                else if (layerCheck != 0)
                {
                    this.addPanelError = "半径超出范围";
                }
                this.addSlider0Fg.color = ((layerCheck != 0) ? this.redColor3 : this.normalColor3);
                this.addOkButton.button.interactable = (layerCheck == 0);
                float realRadius2 = this.addSlider0.value;
                Quaternion rotation2 = Quaternion.Euler(0f, -this.addSlider2.value, -this.addSlider1.value);
                this.layerPreview.state = ((layerCheck != 0) ? 1 : 0);
                this.layerPreview.realRadius = realRadius2;
                this.layerPreview.rotation = rotation2;
            }
        }
        if (!this.addPanel.activeInHierarchy)
        {
            this.addPanelErrorTip._Close();
        }
        else if (!string.IsNullOrEmpty(this.addPanelError))
        {
            // Keeps the tip next to the slider handle: offset.x = 139 + normalizedValue × 230. A
            // value at the minimum gives 139, halfway gives 254, and the maximum gives 369.
            float normalizedValue = this.addSlider0.normalizedValue;
            this.addPanelErrorTip.offset.x = 139f + normalizedValue * 230f;
            this.addPanelErrorTip.SetText(this.addPanelError);
        }
        else
        {
            this.addPanelErrorTip._Close();
        }
        // Rebuilt from the camera's current field of view, aspect and clip planes on every late
        // update. Setting m02 adds an x term proportional to depth, which moves the projected view
        // off centre horizontally.
        Matrix4x4 projectionMatrix = Matrix4x4.Perspective(this.screenCamera.fieldOfView, this.screenCamera.aspect, this.screenCamera.nearClipPlane, this.screenCamera.farClipPlane);
        projectionMatrix.m02 = -0.12f;
        this.screenCamera.projectionMatrix = projectionMatrix;
        this.DrawDysonSphereMap();
        this.brushCursorErrorTip._LateUpdate();
        this.addPanelErrorTip._LateUpdate();
    }

    private void UpdateBrushes()
    {
        // Every non-null brush gets the current sphere and selected layer each frame, so they
        // follow star and layer changes without their own bookkeeping.
        DysonSphereLayer dysonSphereLayer = (this.viewDysonSphere != null) ? this.viewDysonSphere.GetLayer(this.layerSelected) : null;
        for (int i = 0; i < this.brushes.Length; i++)
        {
            if (this.brushes[i] != null)
            {
                this.brushes[i].SetDysonSphere(this.viewDysonSphere);
                this.brushes[i].layer = dysonSphereLayer;
            }
        }
        // With no layer, the mode first passes through None, which closes every brush and clears
        // the element ids. It then becomes Select, so the select brush runs even with a null
        // layer.
        if (dysonSphereLayer == null)
        {
            this.brushMode = EBrushMode.None;
            this.nodeSelected = 0;
            this.frameSelected = 0;
            this.shellSelected = 0;
        }
        if (this.brushMode == EBrushMode.None)
        {
            this.brushMode = EBrushMode.Select;
        }
        // Only the brush for the current mode is updated. Every other brush is told to close each
        // frame.
        for (int j = 0; j < this.brushes.Length; j++)
        {
            if (this.brushes[j] != null)
            {
                if (j == (int)this.brushMode)
                {
                    this.brushes[j]._Update();
                }
                else
                {
                    this.brushes[j]._Close();
                }
            }
        }
    }

    private void UpdateOthers()
    {
        // Highlighted while the game is not paused. The check sprite shows checkedSprite in that
        // state and uncheckedSprite while paused.
        this.pauseButton.highlighted = !GameMain.isFullscreenPaused;
        this.pauseButtonCheck.sprite = (GameMain.isFullscreenPaused ? this.uncheckedSprite : this.checkedSprite);
        if (this.viewDysonSphere != null)
        {
            // The description panel is changed only when the lookup gives a different node than
            // the one it holds. SetSelectedNode then brings the selection ids in line, which
            // clears frameSelected and shellSelected.
            DysonNode node = this.viewDysonSphere.FindNode(this.layerSelected, this.nodeSelected);
            if (this.nodeDescPanel.dysonNode != node)
            {
                if (node != null)
                {
                    this.nodeDescPanel.SetDysonNode(this.viewDysonSphere, node, true);
                }
                else
                {
                    this.nodeDescPanel.SetDysonNode(null, null, true);
                }
                this.SetSelectedNode(node);
            }
        }
        else if (this.nodeDescPanel.dysonNode != null)
        {
            this.nodeDescPanel.SetDysonNode(null, null, true);
        }
    }

    /// <summary>
    /// Per-frame check of the selected ids. Orbit i counts as valid when i is below orbitCursor and
    /// orbits[i].id equals i. Layer j counts as valid when layersIdBased[j] exists and its id
    /// equals j. A selected id that fails drops to 0, and a failed layer also clears the element
    /// ids. For example, if orbits[3].id no longer equals 3 while orbit 3 is selected,
    /// orbitSelected becomes 0 and the full refresh below runs.
    /// </summary>
    private void UpdateIndexButtonsEnabled()
    {
        if (this.viewDysonSphere != null)
        {
            DysonSwarm swarm = this.viewDysonSphere.swarm;
            int orbitCursor = swarm.orbitCursor;
            SailOrbit[] orbits = swarm.orbits;
            DysonSphereLayer[] layersIdBased = this.viewDysonSphere.layersIdBased;
            int prevOrbitSelected = this.orbitSelected;
            int prevLayerSelected = this.layerSelected;
            for (int i = 0; i < this.orbitButtons.Length; i++)
            {
                if (this.orbitButtons[i] != null)
                {
                    bool orbitValid = i < orbitCursor && orbits != null && orbits[i].id == i;
                    if (this.orbitSelected == i && !orbitValid)
                    {
                        this.orbitSelected = 0;
                    }
                    this.orbitButtons[i].button.interactable = orbitValid;
                    this.orbitButtons[i].highlighted = (this.orbitSelected == i);
                }
            }
            for (int j = 0; j < this.layerButtons.Length; j++)
            {
                if (this.layerButtons[j] != null)
                {
                    bool layerValid = layersIdBased != null && layersIdBased[j] != null && layersIdBased[j].id == j;
                    if (this.layerSelected == j && !layerValid)
                    {
                        this.layerSelected = 0;
                        this.nodeSelected = 0;
                        this.frameSelected = 0;
                        this.shellSelected = 0;
                    }
                    this.layerButtons[j].button.interactable = layerValid;
                    this.layerButtons[j].highlighted = (this.layerSelected == j);
                }
            }
            // The full rebuild runs only when an id actually changed, so the per-frame cost stays
            // small.
            if (this.orbitSelected != prevOrbitSelected || this.layerSelected != prevLayerSelected)
            {
                this.UpdateSelectionVisibleChange();
            }
        }
    }

    /// <summary>
    /// Selecting a node that belongs to another layer switches to that layer, cancels both add
    /// modes and runs the full refresh. That refresh also resets the brush to Select. Frame and
    /// shell ids are cleared so that only one kind of element is selected at a time.
    /// </summary>
    public void SetSelectedNode(DysonNode node)
    {
        int prevNodeSelected = this.nodeSelected;
        if (node != null)
        {
            this.nodeSelected = node.id;
            if (this.layerSelected != node.layerId)
            {
                this.layerSelected = node.layerId;
                this.addOrbitMode = false;
                this.addLayerMode = false;
                this.UpdateSelectionVisibleChange();
            }
            this.frameSelected = 0;
            this.shellSelected = 0;
        }
        else
        {
            this.nodeSelected = 0;
            this.frameSelected = 0;
            this.shellSelected = 0;
        }
        // The description panel is updated only when the node id changes, so selecting the same
        // node again does not reset it.
        if (prevNodeSelected != this.nodeSelected)
        {
            this.nodeDescPanel.SetDysonNode(this.viewDysonSphere, node, true);
        }
    }

    /// <summary>
    /// Same layer-switching rule as SetSelectedNode, keeping only the frame id. The description
    /// panel is not changed here; UpdateOthers matches it to the cleared nodeSelected on the next
    /// update.
    /// </summary>
    public void SetSelectedFrame(DysonFrame frame)
    {
        if (frame != null)
        {
            this.frameSelected = frame.id;
            if (this.layerSelected != frame.layerId)
            {
                this.layerSelected = frame.layerId;
                this.addOrbitMode = false;
                this.addLayerMode = false;
                this.UpdateSelectionVisibleChange();
            }
            this.nodeSelected = 0;
            this.shellSelected = 0;
        }
        else
        {
            this.nodeSelected = 0;
            this.frameSelected = 0;
            this.shellSelected = 0;
        }
    }

    /// <summary>
    /// Shell counterpart of SetSelectedFrame: it keeps only the shell id and switches to the
    /// shell's layer if needed.
    /// </summary>
    public void SetSelectedShell(DysonShell shell)
    {
        if (shell != null)
        {
            this.shellSelected = shell.id;
            if (this.layerSelected != shell.layerId)
            {
                this.layerSelected = shell.layerId;
                this.addOrbitMode = false;
                this.addLayerMode = false;
                this.UpdateSelectionVisibleChange();
            }
            this.nodeSelected = 0;
            this.frameSelected = 0;
        }
        else
        {
            this.nodeSelected = 0;
            this.frameSelected = 0;
            this.shellSelected = 0;
        }
    }

    /// <summary>
    /// The toolbox is visible only when the selected layer exists. The highlights follow the brush
    /// mode, and the two grid buttons follow the layer's gridMode (1 or 2). The label texts are
    /// chosen from the mode and the grid.
    /// </summary>
    private void UpdateToolbox()
    {
        DysonSphereLayer dysonSphereLayer = (this.viewDysonSphere != null) ? this.viewDysonSphere.GetLayer(this.layerSelected) : null;
        if (dysonSphereLayer != null)
        {
            this.selectToolButton.highlighted = (this.brushMode == EBrushMode.Select);
            this.nodeToolButton.highlighted = (this.brushMode == EBrushMode.Node);
            this.frameGeoToolButton.highlighted = (this.brushMode == EBrushMode.FrameGeo);
            this.frameEulerToolButton.highlighted = (this.brushMode == EBrushMode.FrameEuler);
            this.shellToolButton.highlighted = (this.brushMode == EBrushMode.Shell);
            this.removeToolButton.highlighted = (this.brushMode == EBrushMode.Remove);
            this.gridToolButton1.highlighted = (dysonSphereLayer.gridMode == 1);
            this.gridToolButton2.highlighted = (dysonSphereLayer.gridMode == 2);
            switch (this.brushMode)
            {
                case EBrushMode.Node:
                    this.modeToolText.text = "绘制蓝图点".Translate();
                    break;
                case EBrushMode.FrameGeo:
                    this.modeToolText.text = "绘制蓝图测地线".Translate();
                    break;
                case EBrushMode.FrameEuler:
                    this.modeToolText.text = "绘制蓝图经纬线".Translate();
                    break;
                case EBrushMode.Shell:
                    this.modeToolText.text = "绘制蓝图壳".Translate();
                    break;
                default:
                    this.modeToolText.text = "绘制蓝图".Translate();
                    break;
            }
            switch (dysonSphereLayer.gridMode)
            {
                case 1:
                    this.gridToolText.text = "经纬网格".Translate();
                    break;
                case 2:
                    this.gridToolText.text = "几何网格".Translate();
                    break;
                default:
                    this.gridToolText.text = "无网格".Translate();
                    break;
            }
            this.toolbox.SetActive(true);
            // The grid group follows the layer's current rotation so that the grid lines line up
            // with the layer being drawn on.
            this.drawingGridGroup.transform.localRotation = dysonSphereLayer.currentRotation;
            // Node, frame and the other modes show the grid whose index equals the layer's
            // gridMode; for example, gridMode 2 shows only drawingGrids[2]. Shell mode shows
            // drawingGrids[0] whatever the grid mode is.
            if (this.brushMode == EBrushMode.Node)
            {
                this.drawingGridGroup.SetActive(true);
                for (int i = 0; i < this.drawingGrids.Length; i++)
                {
                    this.drawingGrids[i].gameObject.SetActive(dysonSphereLayer.gridMode == i);
                }
            }
            else if (this.brushMode == EBrushMode.FrameGeo || this.brushMode == EBrushMode.FrameEuler)
            {
                this.drawingGridGroup.SetActive(true);
                for (int j = 0; j < this.drawingGrids.Length; j++)
                {
                    this.drawingGrids[j].gameObject.SetActive(dysonSphereLayer.gridMode == j);
                }
            }
            else if (this.brushMode == EBrushMode.Shell)
            {
                this.drawingGridGroup.SetActive(true);
                for (int k = 0; k < this.drawingGrids.Length; k++)
                {
                    this.drawingGrids[k].gameObject.SetActive(0 == k);
                }
            }
            else
            {
                this.drawingGridGroup.SetActive(true);
                for (int l = 0; l < this.drawingGrids.Length; l++)
                {
                    this.drawingGrids[l].gameObject.SetActive(dysonSphereLayer.gridMode == l);
                }
            }
        }
        else
        {
            this.toolbox.SetActive(false);
        }
    }

    /// <summary>
    /// Main refresh after any selection, mode or data change. It checks the ids, sets button
    /// states, grid radii and render masks, syncs the orbit gizmos, sets the add panel and
    /// previews, and resets the brush mode. It ends by refreshing the info panels and the toolbox.
    /// </summary>
    private void UpdateSelectionVisibleChange()
    {
        // Each source falls back to null or 0 when no sphere is viewed, so the button loops below
        // then mark every button as not interactable.
        DysonSwarm swarm = (this.viewDysonSphere != null) ? this.viewDysonSphere.swarm : null;
        int orbitCursor = (swarm != null) ? swarm.orbitCursor : 0;
        SailOrbit[] orbits = (swarm != null) ? swarm.orbits : null;
        DysonSphereLayer[] layers = (this.viewDysonSphere != null) ? this.viewDysonSphere.layersIdBased : null;
        // Without a sphere, every selection id is forced to 0. This means the layer branch further
        // down runs only while a sphere exists.
        if (this.viewDysonSphere == null)
        {
            this.orbitSelected = 0;
            this.layerSelected = 0;
            this.nodeSelected = 0;
            this.frameSelected = 0;
            this.shellSelected = 0;
        }
        this.orbitAllButton.highlighted = this.showAllOrbits;
        this.layerAllButton.highlighted = this.showAllLayers;
        // Same validity rule as UpdateIndexButtonsEnabled. It is repeated here because this method
        // is also called directly by handlers, between per-frame checks.
        for (int i = 0; i < this.orbitButtons.Length; i++)
        {
            if (this.orbitButtons[i] != null)
            {
                bool orbitValid = i < orbitCursor && orbits != null && orbits[i].id == i;
                if (this.orbitSelected == i && !orbitValid)
                {
                    this.orbitSelected = 0;
                }
                this.orbitButtons[i].button.interactable = orbitValid;
                this.orbitButtons[i].highlighted = (this.orbitSelected == i);
            }
        }
        for (int j = 0; j < this.layerButtons.Length; j++)
        {
            if (this.layerButtons[j] != null)
            {
                bool layerValid = layers != null && layers[j] != null && layers[j].id == j;
                if (this.layerSelected == j && !layerValid)
                {
                    this.layerSelected = 0;
                    this.nodeSelected = 0;
                    this.frameSelected = 0;
                    this.shellSelected = 0;
                }
                this.layerButtons[j].button.interactable = layerValid;
                this.layerButtons[j].highlighted = (this.layerSelected == j);
            }
        }
        // Each grid is given the selected layer's orbit radius so it is drawn at that layer's
        // size. With no layer, the element ids are cleared and every grid is hidden.
        if (this.layerSelected > 0)
        {
            DysonSphereLayer layer = this.viewDysonSphere.GetLayer(this.layerSelected);
            if (layer != null)
            {
                for (int k = 0; k < this.drawingGrids.Length; k++)
                {
                    this.drawingGrids[k].realRadius = layer.orbitRadius;
                }
            }
        }
        else
        {
            this.nodeSelected = 0;
            this.frameSelected = 0;
            this.shellSelected = 0;
            this.drawingGridGroup.SetActive(false);
            foreach (UIDysonDrawingGrid grid in this.drawingGrids)
            {
                grid.gameObject.SetActive(false);
            }
        }
        // Static fields, so they apply to whichever DysonSphere is drawn. A value of -1 means show
        // all; otherwise only the selected id is shown.
        DysonSphere.renderMaskS = ((this.showAllOrbits ? -1 : this.orbitSelected));
        DysonSphere.renderMaskL = ((this.showAllLayers ? -1 : this.layerSelected));
        // Remove is possible only for ids above 1. UpdateSelectedLayerUI then narrows the layer
        // button further, down to layers that are empty.
        this.orbitRmvButton.button.interactable = (this.orbitSelected > 1);
        this.layerRmvButton.button.interactable = (this.layerSelected > 1);
        if (this.viewDysonSphere != null)
        {
            // Slot l counts as live when l is below both orbitCursor and orbitCapacity and
            // orbits[l].id equals l. A live slot gets a gizmo cloned from the prefab under the
            // same parent if it has none. The gizmo is then closed, updated with the orbit's
            // index, radius and rotation, and reopened only if it should be visible. Slots that
            // are not live lose their gizmo.
            for (int l = 1; l < UIDysonPanel.kArrOrbitMax; l++)
            {
                if (l < swarm.orbitCursor && l < swarm.orbitCapacity && swarm.orbits[l].id == l)
                {
                    if (this.swarmOrbitGizmos[l] == null)
                    {
                        this.swarmOrbitGizmos[l] = UnityEngine.Object.Instantiate<UIDysonOrbitGizmo>(this.orbitGizmoPrefab, this.orbitGizmoPrefab.transform.parent);
                        this.swarmOrbitGizmos[l]._Create();
                        this.swarmOrbitGizmos[l]._Init(swarm);
                    }
                    this.swarmOrbitGizmos[l]._Close();
                    this.swarmOrbitGizmos[l].index = l;
                    this.swarmOrbitGizmos[l].realRadius = swarm.orbits[l].radius;
                    this.swarmOrbitGizmos[l].rotation = swarm.orbits[l].rotation;
                    if (this.showAllOrbits || this.orbitSelected == l)
                    {
                        this.swarmOrbitGizmos[l]._Open();
                    }
                }
                else if (this.swarmOrbitGizmos[l] != null)
                {
                    this.swarmOrbitGizmos[l]._Destroy();
                    this.swarmOrbitGizmos[l] = null;
                }
            }
            // The add buttons stay enabled unless every id from 1 up to the button count minus 1
            // is in use. For example, with 8 orbit buttons, ids 1 to 7 are checked, and the first
            // unused one leaves the add button enabled.
            bool orbitsFull = true;
            bool layersFull = true;
            for (int m = 1; m < this.orbitButtons.Length; m++)
            {
                if (m >= swarm.orbitCursor || m >= swarm.orbitCapacity || swarm.orbits[m].id == 0)
                {
                    orbitsFull = false;
                    break;
                }
            }
            for (int n = 1; n < this.layerButtons.Length; n++)
            {
                if (layers[n] == null || layers[n].id == 0)
                {
                    layersFull = false;
                    break;
                }
            }
            this.orbitAddButton.button.interactable = (!orbitsFull);
            this.layerAddButton.button.interactable = (!layersFull);
            this.orbitInfoGroup.SetActive(this.orbitSelected > 0);
            this.orbitAddButton.highlighted = this.addOrbitMode;
            this.layerAddButton.highlighted = this.addLayerMode;
        }
        else
        {
            for (int g = 0; g < UIDysonPanel.kArrOrbitMax; g++)
            {
                if (this.swarmOrbitGizmos[g] != null)
                {
                    this.swarmOrbitGizmos[g]._Destroy();
                    this.swarmOrbitGizmos[g] = null;
                }
            }
            this.orbitAddButton.button.interactable = false;
            this.layerAddButton.button.interactable = false;
            this.orbitAddButton.highlighted = false;
            this.layerAddButton.highlighted = false;
        }
        // The add panel and the matching preview are shown only while an add mode is set;
        // otherwise the panel is hidden and both previews are closed.
        if (this.addOrbitMode)
        {
            this.addTitleText.text = "新建轨道".Translate();
            this.addPanel.SetActive(true);
            this.orbitPreview._Open();
            this.layerPreview._Close();
        }
        else if (this.addLayerMode)
        {
            this.addTitleText.text = "新建层级".Translate();
            this.addPanel.SetActive(true);
            this.orbitPreview._Close();
            this.layerPreview._Open();
        }
        else
        {
            this.addTitleText.text = string.Empty;
            this.addPanel.SetActive(false);
            this.orbitPreview._Close();
            this.layerPreview._Close();
        }
        // Any selection change resets the drawing tool: Select if a layer is selected, otherwise
        // None, which closes every brush.
        this.brushMode = ((this.layerSelected > 0) ? EBrushMode.Select : EBrushMode.None);
        this.UpdateSelectedOrbitUI();
        this.UpdateSelectedLayerUI();
        this.UpdateToolbox();
    }

    public void UpdateSelectedOrbitUI()
    {
        // The info fields are filled only for an existing orbit. The remove button's label has one
        // text for an enabled orbit and another for a disabled one, matching the toggle in
        // OnSwarmOrbitRemoveClick. A disabled orbit is also tinted with the red colours.
        bool orbitExists = this.viewDysonSphere != null && this.viewDysonSphere.swarm.OrbitExist(this.orbitSelected);
        if (orbitExists)
        {
            bool orbitEnabled = this.viewDysonSphere.swarm.OrbitEnabled(this.orbitSelected);
            // The selected orbit id is formatted into the translated template.
            this.orbitIdText.text = string.Format("轨道号".Translate(), this.orbitSelected);
            this.orbitStateText.text = (orbitEnabled ? "已启用" : "已停用").Translate();
            this.orbitValue0Text.text = this.viewDysonSphere.swarm.SailCountOnOrbit(this.orbitSelected).ToString();
            StringBuilderUtility.WriteKMG(this.sbw, 9, this.viewDysonSphere.swarm.EnergyGenOnOrbit(this.orbitSelected) * 60L, true);
            this.orbitValue1Text.text = this.sbw.ToString();
            this.orbitRmvText.text = (orbitEnabled ? "删除轨道" : "恢复").Translate();
            this.orbitInfoBg.color = (orbitEnabled ? this.normalColor1 : this.redColor1);
            this.orbitStateText.color = (orbitEnabled ? this.normalColor2 : this.redColor2);
        }
        else
        {
            this.orbitRmvText.text = "删除轨道".Translate();
        }
    }

    public void UpdateSelectedLayerUI()
    {
        DysonSphereLayer layer = (this.viewDysonSphere != null) ? this.viewDysonSphere.GetLayer(this.layerSelected) : null;
        if (layer != null)
        {
            // The same conditions OnShellLayerRemoveClick checks: the id is above 1 and the layer
            // has no nodes, frames or shells. This runs every frame and replaces the looser
            // id-only state set in UpdateSelectionVisibleChange.
            bool interactable = layer.id > 1 && layer.nodeCount == 0 && layer.frameCount == 0 && layer.shellCount == 0;
            this.layerRmvButton.button.interactable = interactable;
        }
    }

    public void DrawDysonSphereMap()
    {
        // Called from _OnLateUpdate. It draws nothing while renderPlace is not Dysonmap, for
        // example after _OnClose.
        if (this.viewDysonSphere != null && DysonSphere.renderPlace == ERenderPlace.Dysonmap)
        {
            this.viewDysonSphere.DrawModel();
        }
    }

    /// <summary>
    /// Post pass: the sphere's DrawPost is called only in Dysonmap mode. Active drawing grids are
    /// rendered for the screen camera with the selected layer's rotation whenever that layer
    /// exists.
    /// </summary>
    public void DrawDysonSphereMapPost()
    {
        if (this.viewDysonSphere != null)
        {
            if (DysonSphere.renderPlace == ERenderPlace.Dysonmap)
            {
                this.viewDysonSphere.DrawPost();
            }
            DysonSphereLayer layer = this.viewDysonSphere.GetLayer(this.layerSelected);
            if (layer != null)
            {
                for (int i = 0; i < this.drawingGrids.Length; i++)
                {
                    if (this.drawingGrids[i].isActiveAndEnabled)
                    {
                        this.drawingGrids[i].OnCameraPostRender(this.screenCamera, layer.currentRotation);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only the last message reported in a frame is kept. _OnUpdate shows it after UpdateBrushes
    /// and clears it at the start of the next update.
    /// </summary>
    public void ShowBrushCursorError(string text)
    {
        this.brushError = text;
    }

    /// <summary>
    /// Data -1 toggles show-all. Any other value toggles the selection: with orbit 3 selected,
    /// clicking 3 sets it to 0 and clicking 5 sets it to 5. Both add modes are cancelled, and the
    /// refresh resets the brush.
    /// </summary>
    public void OnSwarmOrbitButtonClick(int obj)
    {
        this.brushMode = EBrushMode.None;
        if (obj == -1)
        {
            this.showAllOrbits = !this.showAllOrbits;
            this.UpdateSelectionVisibleChange();
        }
        else
        {
            if (obj == this.orbitSelected)
            {
                this.orbitSelected = 0;
            }
            else
            {
                this.orbitSelected = obj;
            }
            this.addOrbitMode = false;
            this.addLayerMode = false;
            this.UpdateSelectionVisibleChange();
        }
    }

    /// <summary>
    /// Clears every selection and toggles add-orbit mode. The refresh opens the panel before the
    /// starting values are set. Those values are chosen at random: the radius is rounded to a
    /// multiple of 100 and then passed to QuerySwarmRadius, which may change it. For example, a
    /// random 12345 becomes 12300. This needs a viewed sphere; without one, the add buttons are not
    /// interactable.
    /// </summary>
    public void OnSwarmOrbitAddClick(int obj)
    {
        this.brushMode = EBrushMode.None;
        this.orbitSelected = 0;
        this.layerSelected = 0;
        this.nodeSelected = 0;
        this.frameSelected = 0;
        this.shellSelected = 0;
        this.addOrbitMode = !this.addOrbitMode;
        this.addLayerMode = false;
        this.UpdateSelectionVisibleChange();
        if (this.addOrbitMode)
        {
            float radius = Mathf.Round(UnityEngine.Random.Range(this.addSlider0.minValue, this.addSlider0.maxValue) / 100f) * 100f;
            this.viewDysonSphere.QuerySwarmRadius(ref radius);
            // Each assignment raises the slider's change handler, which snaps the value. Slider2
            // snaps to steps of 1.5, so a random 100 becomes 100.5. The input texts are then
            // rewritten from the snapped values.
            this.addSlider0.value = radius;
            this.addSlider1.value = Mathf.Round(UnityEngine.Random.Range(this.addSlider1.minValue, 90f));
            this.addSlider2.value = Mathf.Round(UnityEngine.Random.Range(this.addSlider2.minValue, this.addSlider2.maxValue));
            this.addInput0.text = this.addSlider0.value.ToString("0");
            this.addInput1.text = this.addSlider1.value.ToString("0.0##");
            this.addInput2.text = this.addSlider2.value.ToString("0.0##");
        }
    }

    /// <summary>
    /// Only orbits above 1 are touched. An orbit that still has sails is switched between enabled
    /// and disabled; an empty orbit is removed. The selection is not changed here; the per-frame
    /// check resets it once the slot stops checking as valid.
    /// </summary>
    public void OnSwarmOrbitRemoveClick(int obj)
    {
        this.brushMode = EBrushMode.None;
        GameMain.UnlockFullscreenPauseOneFrame();
        if (this.orbitSelected > 1)
        {
            bool orbitExists = this.viewDysonSphere.swarm.OrbitExist(this.orbitSelected);
            if (orbitExists)
            {
                int sailCount = this.viewDysonSphere.swarm.SailCountOnOrbit(this.orbitSelected);
                if (sailCount > 0)
                {
                    bool orbitEnabled = this.viewDysonSphere.swarm.OrbitEnabled(this.orbitSelected);
                    this.viewDysonSphere.swarm.SetOrbitEnable(this.orbitSelected, !orbitEnabled);
                }
                else
                {
                    this.viewDysonSphere.swarm.RemoveOrbit(this.orbitSelected);
                }
            }
        }
    }

    /// <summary>
    /// Data -1 toggles show-all layers. Otherwise clicking the selected layer deselects it and
    /// clicking another layer selects it. Either way the element ids are cleared and both add modes
    /// are cancelled.
    /// </summary>
    public void OnShellLayerButtonClick(int obj)
    {
        this.brushMode = EBrushMode.None;
        if (obj == -1)
        {
            this.showAllLayers = !this.showAllLayers;
            this.UpdateSelectionVisibleChange();
        }
        else
        {
            if (obj == this.layerSelected)
            {
                this.layerSelected = 0;
                this.nodeSelected = 0;
                this.frameSelected = 0;
                this.shellSelected = 0;
            }
            else
            {
                this.layerSelected = obj;
                this.nodeSelected = 0;
                this.frameSelected = 0;
                this.shellSelected = 0;
            }
            this.addOrbitMode = false;
            this.addLayerMode = false;
            this.UpdateSelectionVisibleChange();
        }
    }

    /// <summary>
    /// Layer version of OnSwarmOrbitAddClick. If QueryLayerRadius rejects the random radius, the
    /// radius goes back to its rounded random value, so the slider still gets a starting point and
    /// the late-update check flags it.
    /// </summary>
    public void OnShellLayerAddClick(int obj)
    {
        this.brushMode = EBrushMode.None;
        this.orbitSelected = 0;
        this.layerSelected = 0;
        this.nodeSelected = 0;
        this.frameSelected = 0;
        this.shellSelected = 0;
        this.addOrbitMode = false;
        this.addLayerMode = !this.addLayerMode;
        this.UpdateSelectionVisibleChange();
        if (this.addLayerMode)
        {
            float radius = Mathf.Round(UnityEngine.Random.Range(this.addSlider0.minValue, this.addSlider0.maxValue) / 100f) * 100f;
            float refOrbitRadius = radius;
            float layerParam = 0f;
            if (!this.viewDysonSphere.QueryLayerRadius(ref radius, out layerParam))
            {
                radius = refOrbitRadius;
            }
            this.addSlider0.value = radius;
            this.addSlider1.value = Mathf.Round(UnityEngine.Random.Range(this.addSlider1.minValue, 90f));
            this.addSlider2.value = Mathf.Round(UnityEngine.Random.Range(this.addSlider2.minValue, this.addSlider2.maxValue));
            this.addInput0.text = this.addSlider0.value.ToString("0");
            this.addInput1.text = this.addSlider1.value.ToString("0.0##");
            this.addInput2.text = this.addSlider2.value.ToString("0.0##");
        }
    }

    /// <summary>
    /// Only layers above 1 are handled. A layer that still has nodes, frames or shells stops the
    /// method early and leaves the selection untouched. Once an empty layer is removed, or if the
    /// id has no layer at all, the selection is cleared and the panel refreshed.
    /// </summary>
    public void OnShellLayerRemoveClick(int obj)
    {
        GameMain.UnlockFullscreenPauseOneFrame();
        this.brushMode = EBrushMode.None;
        if (this.layerSelected > 1)
        {
            DysonSphereLayer layer = this.viewDysonSphere.GetLayer(this.layerSelected);
            if (layer != null)
            {
                if (layer.nodeCount > 0)
                {
                    return;
                }
                if (layer.frameCount > 0)
                {
                    return;
                }
                if (layer.shellCount > 0)
                {
                    return;
                }
                this.viewDysonSphere.RemoveLayer(layer);
                this.modified = true;
            }
            this.layerSelected = 0;
            this.nodeSelected = 0;
            this.frameSelected = 0;
            this.shellSelected = 0;
            this.UpdateSelectionVisibleChange();
            this.brushMode = EBrushMode.None;
        }
    }

    /// <summary>
    /// The radius is queried again before anything is created, so the stored value is the one the
    /// sphere adjusts it to, not the raw slider value. A layer is added and modified is set only if
    /// QueryLayerRadius accepts the radius. Both modes are then cleared, and the refresh hides the
    /// panel.
    /// </summary>
    public void OnAddOkClick(int obj)
    {
        GameMain.UnlockFullscreenPauseOneFrame();
        if (this.addOrbitMode)
        {
            this.addOrbitMode = false;
            float orbitRadius = this.addSlider0.value;
            Quaternion orbitRotation = Quaternion.Euler(0f, -this.addSlider2.value, -this.addSlider1.value);
            this.viewDysonSphere.QuerySwarmRadius(ref orbitRadius);
            this.viewDysonSphere.swarm.NewOrbit(orbitRadius, orbitRotation);
        }
        else if (this.addLayerMode)
        {
            this.addLayerMode = false;
            float layerRadius = this.addSlider0.value;
            Quaternion layerRotation = Quaternion.Euler(0f, -this.addSlider2.value, -this.addSlider1.value);
            float layerParam = 0f;
            if (this.viewDysonSphere.QueryLayerRadius(ref layerRadius, out layerParam))
            {
                this.viewDysonSphere.AddLayer(layerRadius, layerRotation, layerParam);
                this.modified = true;
            }
        }
        this.addOrbitMode = false;
        this.addLayerMode = false;
        this.UpdateSelectionVisibleChange();
    }

    public void OnAddCancelClick(int obj)
    {
        this.addOrbitMode = false;
        this.addLayerMode = false;
        this.UpdateSelectionVisibleChange();
    }

    /// <summary>
    /// Rounds the value to a whole number and mirrors it into the input. The lock turns the change
    /// event raised by the write-back into a no-op.
    /// </summary>
    public void OnAddSlider0Change(float val)
    {
        if (!this.sliderEventLock)
        {
            this.sliderEventLock = true;
            val = Mathf.Round(val);
            this.addSlider0.value = val;
            this.addInput0.text = val.ToString("0");
            this.sliderEventLock = false;
        }
    }

    public void OnAddSlider1Change(float val)
    {
        if (!this.sliderEventLock)
        {
            this.sliderEventLock = true;
            // Snaps to steps of 1, which is the same as rounding.
            val = Mathf.Round(val / 1f) * 1f;
            this.addSlider1.value = val;
            this.addInput1.text = val.ToString("0.0##");
            this.sliderEventLock = false;
        }
    }

    public void OnAddSlider2Change(float val)
    {
        if (!this.sliderEventLock)
        {
            this.sliderEventLock = true;
            // Snaps to multiples of 1.5; for example, 47 / 1.5 = 31.33, which rounds to 31, giving
            // 46.5.
            val = Mathf.Round(val / 1.5f) * 1.5f;
            this.addSlider2.value = val;
            this.addInput2.text = val.ToString("0.0##");
            this.sliderEventLock = false;
        }
    }

    /// <summary>
    /// The lock is held so that the slider change this causes does not re-snap the value or
    /// overwrite the text. Text that does not parse leaves the slider as it was. Parsed values are
    /// clamped to the slider range, so 99999 with a maximum of 5000 gives 5000. The text is then
    /// rewritten from the slider's value.
    /// </summary>
    public void OnAddInput0ValueEnd(string val)
    {
        this.sliderEventLock = true;
        float parsed = 0f;
        if (float.TryParse(val, out parsed))
        {
            this.addSlider0.value = Mathf.Clamp(parsed, this.addSlider0.minValue, this.addSlider0.maxValue);
        }
        this.addInput0.text = this.addSlider0.value.ToString();
        this.sliderEventLock = false;
    }

    /// <summary>
    /// Same clamp-and-echo behaviour as OnAddInput0ValueEnd, for the tilt slider; with the lock
    /// held, the value is not snapped to whole degrees.
    /// </summary>
    public void OnAddInput1ValueEnd(string val)
    {
        this.sliderEventLock = true;
        float parsed = 0f;
        if (float.TryParse(val, out parsed))
        {
            this.addSlider1.value = Mathf.Clamp(parsed, this.addSlider1.minValue, this.addSlider1.maxValue);
        }
        this.addInput1.text = this.addSlider1.value.ToString();
        this.sliderEventLock = false;
    }

    /// <summary>
    /// Same as OnAddInput1ValueEnd. Because the lock skips the 1.5 snap, a typed value such as 10
    /// stays 10 until the slider is moved.
    /// </summary>
    public void OnAddInput2ValueEnd(string val)
    {
        this.sliderEventLock = true;
        float parsed = 0f;
        if (float.TryParse(val, out parsed))
        {
            this.addSlider2.value = Mathf.Clamp(parsed, this.addSlider2.minValue, this.addSlider2.maxValue);
        }
        this.addInput2.text = this.addSlider2.value.ToString();
        this.sliderEventLock = false;
    }

    public void OnSelectToolButtonClick(int obj)
    {
        // Always selects Select. The other tool buttons toggle: clicking the tool that is already
        // active returns to Select.
        this.brushMode = EBrushMode.Select;
    }

    /// <summary>
    /// For example, clicking Node while in Select mode opens the node brush, and clicking it again
    /// goes back to Select.
    /// </summary>
    public void OnNodeToolButtonClick(int obj)
    {
        if (this.brushMode == EBrushMode.Node)
        {
            this.brushMode = EBrushMode.Select;
        }
        else
        {
            this.brushMode = EBrushMode.Node;
        }
    }

    public void OnFrameGeoToolButtonClick(int obj)
    {
        if (this.brushMode == EBrushMode.FrameGeo)
        {
            this.brushMode = EBrushMode.Select;
        }
        else
        {
            this.brushMode = EBrushMode.FrameGeo;
        }
    }

    public void OnFrameEulerToolButtonClick(int obj)
    {
        if (this.brushMode == EBrushMode.FrameEuler)
        {
            this.brushMode = EBrushMode.Select;
        }
        else
        {
            this.brushMode = EBrushMode.FrameEuler;
        }
    }

    public void OnShellToolButtonClick(int obj)
    {
        if (this.brushMode == EBrushMode.Shell)
        {
            this.brushMode = EBrushMode.Select;
        }
        else
        {
            this.brushMode = EBrushMode.Shell;
        }
    }

    public void OnRemoveToolButtonClick(int obj)
    {
        if (this.brushMode == EBrushMode.Remove)
        {
            this.brushMode = EBrushMode.Select;
        }
        else
        {
            this.brushMode = EBrushMode.Remove;
        }
    }

    public void OnGridToolButtonClick(int obj)
    {
        // Toggles the selected layer's grid between the clicked mode and 0. With gridMode 1,
        // clicking button 1 gives 0 and clicking button 2 gives 2. With no layer selected, nothing
        // happens.
        DysonSphereLayer layer = (this.viewDysonSphere != null) ? this.viewDysonSphere.GetLayer(this.layerSelected) : null;
        if (layer != null)
        {
            if (layer.gridMode == obj)
            {
                layer.gridMode = 0;
            }
            else
            {
                layer.gridMode = obj;
            }
        }
    }

    private void OnPauseButtonClick(int obj)
    {
        GameMain.isFullscreenPaused = !GameMain.isFullscreenPaused;
    }

    public void CloseIfNoEdit()
    {
        // Closes straight away only when no edits are pending; otherwise it does nothing.
        if (!this.modified)
        {
            this._Close();
        }
    }

    public void CloseQuery()
    {
        // With edits pending, it opens a three-button box once and sets queried until a response
        // arrives; without edits it closes straight away. The responses map to CancelClose,
        // DoClose and DoCloseSave.
        if (!this.queried)
        {
            if (this.modified)
            {
                UIMessageBox.Show("关闭戴森球面板".Translate(), "你即将关闭戴森球面板，是否保存对戴森球的编辑？".Translate(), "取消关闭".Translate(), "不保存".Translate(), "保存".Translate(), 2, new UIMessageBox.Response(this.CancelClose), new UIMessageBox.Response(this.DoClose), new UIMessageBox.Response(this.DoCloseSave));
                this.queried = true;
            }
            else
            {
                this._Close();
            }
        }
    }

    private void DoClose()
    {
        // Clears queried before closing, so a later CloseQuery can ask again.
        this.queried = false;
        this._Close();
    }

    private void DoCloseSave()
    {
        // Clears queried and closes the panel, the same steps as DoClose.
        this.queried = false;
        this._Close();
    }

    private void CancelClose()
    {
        // Keeps the panel open and allows the question to be asked again.
        this.queried = false;
    }

    public void SetViewStar(StarData star, bool forceRefresh = false)
    {
        // An inactive panel always views no star, so no sphere is created while it is closed.
        if (!this.active)
        {
            star = null;
        }
        // Reloads only when the star changes or a refresh is forced. A reload discards pending
        // edits, because modified is cleared.
        if (this.viewStar != star || forceRefresh)
        {
            this.viewStar = star;
            if (star != null)
            {
                this.viewDysonSphere = this.gameData.CreateDysonSphere(star.index);
            }
            else
            {
                this.viewDysonSphere = null;
            }
            this.modified = false;
            this.OnViewStarChange();
        }
    }

    /// <summary>
    /// Brushes are detached first so none of them works on the old sphere during the rebuild; they
    /// are attached to the new sphere at the end. The old star material is destroyed before a new
    /// instance is taken.
    /// </summary>
    private void OnViewStarChange()
    {
        foreach (UIDysonBrush brush in this.brushes)
        {
            if (brush != null)
            {
                brush.SetDysonSphere(null);
            }
        }
        if (this.starMaterial != null)
        {
            UnityEngine.Object.Destroy(this.starMaterial);
            this.starMaterial = null;
        }
        if (this.viewStar != null)
        {
            this.nameText.text = "的戴森球".Translate() + this.viewStar.displayName;
            this.starMaterial = this.starMats.GetInstMaterial(this.viewStar);
            // For giant stars, the material's noise tiling is tripled and its chaos tiling divided
            // by three.
            if (this.viewStar.type == EStarType.GiantStar)
            {
                this.starMaterial.SetFloat("_NoiseTile", this.starMaterial.GetFloat("_NoiseTile") * 3f);
                this.starMaterial.SetFloat("_ChaosTile", this.starMaterial.GetFloat("_ChaosTile") / 3f);
            }
            // The renderer is scaled to the star's diameter in view units: 2 × viewRadius ×
            // kScaleFactor.
            this.starRenderer.transform.localScale = (float)((double)this.viewStar.viewRadius * 2.0 * UIDysonPanel.kScaleFactor) * Vector3.one;
            this.starRenderer.sharedMaterial = this.starMaterial;
            this.starRenderer.enabled = true;
            this.screenCameraController.yawWanted = (this.screenCameraController.yaw = 0f);
            this.screenCameraController.pitchWanted = (this.screenCameraController.pitch = 20f);
            // Camera limits are derived from the star's dysonRadius. For example, a dysonRadius of
            // 10 gives a starting distance of 600 and a maximum of 1600. The far clip plane
            // becomes 1920, 20% past the maximum, and the minimum distance is twice the star's
            // physics radius in view units.
            this.screenCameraController.distWanted = (this.screenCameraController.dist = this.viewStar.dysonRadius * 10f * 6f);
            this.screenCameraController.maxDist = this.viewStar.dysonRadius * 10f * 16f;
            this.screenCameraController.minDist = (float)((double)this.viewStar.physicsRadius * UIDysonPanel.kScaleFactor * 2.0);
            this.screenCamera.farClipPlane = this.screenCameraController.maxDist * 1.2f;
            float lumino = this.viewStar.dysonLumino;
            this.starLuminText.text = "x " + lumino.ToString("0.000");
        }
        else
        {
            this.nameText.text = "Select a planetary system";
            this.starRenderer.sharedMaterial = null;
            this.starRenderer.enabled = false;
            this.starLuminText.text = string.Empty;
        }
        this.dysonUIGroup.SetActive(this.viewDysonSphere != null);
        if (this.viewDysonSphere != null)
        {
            // The add panel's radius range follows this sphere. The compass scale is 2.4 ×
            // maxOrbitRadius × kScaleFactor, so a maximum radius of 80000 gives 48. The tilt range
            // is reset to 0–180 and the other angle to 0–360, both starting at 0.
            this.addSlider0.minValue = (float)this.viewDysonSphere.minOrbitRadius;
            this.addSlider0.maxValue = (float)this.viewDysonSphere.maxOrbitRadius;
            this.addSlider0.wholeNumbers = true;
            this.addSlider0.value = (float)this.viewDysonSphere.defOrbitRadius;
            this.compass.gameObject.SetActive(true);
            this.compass.transform.localScale = Vector3.one * (float)(2.4 * this.viewDysonSphere.maxOrbitRadius * UIDysonPanel.kScaleFactor);
            this.addSlider1.minValue = 0f;
            this.addSlider1.maxValue = 180f;
            this.addSlider1.value = 0f;
            this.addSlider2.minValue = 0f;
            this.addSlider2.maxValue = 360f;
            this.addSlider2.value = 0f;
        }
        else
        {
            this.compass.gameObject.SetActive(false);
        }
        // A new star starts with everything shown and nothing selected. The refresh then builds
        // gizmos and buttons for the new sphere before the brushes are attached again.
        this.showAllOrbits = true;
        this.showAllLayers = true;
        this.orbitSelected = 0;
        this.layerSelected = 0;
        this.nodeSelected = 0;
        this.frameSelected = 0;
        this.shellSelected = 0;
        this.UpdateSelectionVisibleChange();
        foreach (UIDysonBrush brush in this.brushes)
        {
            if (brush != null)
            {
                brush.SetDysonSphere(this.viewDysonSphere);
            }
        }
    }
}
