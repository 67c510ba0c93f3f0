/*
 * Draws one research node of the tech tree and keeps it in step with the game's research history.
 * SetTechProto binds a TechProto when the node is initialized or freed, builds one connector arrow
 * per follow-up tech, and fills static content through UpdateInfoComplete. Each frame, _OnUpdate
 * runs UpdateLayoutDynamic, which eases focusState toward a goal set by hover and selection, then
 * resizes the panel and fades its groups from that value. _OnLateUpdate runs UpdateInfoDynamic for
 * position, borders, progress and the start button. UpdateConnDynamic aims lines at successor
 * nodes using positions held by the owning tree, and clicks either select the node or enqueue its
 * tech.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Text;

public class UITechNode : ManualBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
	/// <summary>
	/// When true, unpublished techs act like published ones: they can be hovered and selected, and
	/// they show their real icon and title. Nothing in this class sets it.
	/// </summary>
	private static bool ignorePublish = false;
	
	/// <summary>
	/// Owning tree. It supplies the zoom levels, the node dictionary, squeezed positions, the
	/// selection and the drag offset.
	/// </summary>
	[SerializeField]
	private UITechTree tree;

	/// <summary>
	/// Other nodes read this anchoredPosition in UpdateConnDynamic to aim their arrows, and its
	/// sizeDelta grows with focusState.
	/// </summary>
	public RectTransform panelRect;
	[SerializeField]
	private CanvasGroup panelCanvas;
	/// <summary>
	/// Fade groups whose alpha UpdateLayoutDynamic sets from focusState.
	/// </summary>
	[SerializeField]
	private CanvasGroup unlockCanvas;
	[SerializeField]
	private CanvasGroup costCanvas;
	[SerializeField]
	private CanvasGroup startCanvas;
	[SerializeField]
	private CanvasGroup progressCanvas;

	[SerializeField]
	private Image bgImage;
	/// <summary>
	/// bd1Image marks the selected node and bd2Image marks the unlocked, researching or queued
	/// state; each uses its own bdColor set.
	/// </summary>
	[SerializeField]
	private Image brImage;
	[SerializeField]
	private Image bd1Image;
	[SerializeField]
	private Image bd2Image;
	[SerializeField]
	private Text titleText;
	[SerializeField]
	private Text titleText2;
	[SerializeField]
	private Text developTipText;
	[SerializeField]
	private Text researchingText;
	[SerializeField]
	private Text levelText;
	[SerializeField]
	private Text percentText;
	[SerializeField]
	private Image techIcon;
	[SerializeField]
	private Text techDescText;

	[SerializeField]
	private RectTransform unlockGroup;
	[SerializeField]
	private RectTransform unlockIconBox;
	/// <summary>
	/// Parallel to techProto.unlockRecipeArray by index; only the first unlockButtons.Length
	/// recipes are shown.
	/// </summary>
	[SerializeField]
	private Image[] unlockIcons;
	[SerializeField]
	private UIButton[] unlockButtons;
	[SerializeField]
	private Text unlockText;
	[SerializeField]
	private RectTransform unlockTextTrans;

	[SerializeField]
	private RectTransform costGroup;
	/// <summary>
	/// Indexed by position in techProto.itemArray and paired with ItemPoints at the same index.
	/// </summary>
	[SerializeField]
	private Image[] costIcons;
	[SerializeField]
	private UIButton[] costButtons;
	[SerializeField]
	private Text[] costCountTexts;

	[SerializeField]
	private RectTransform startGroup;
	[SerializeField]
	private Text hashValueText;
	[SerializeField]
	private UIButton startButton;
	[SerializeField]
	private UIButton enqueueButton;
	[SerializeField]
	private UIButton hashTip;
	[SerializeField]
	private Text startButtonText;
	[SerializeField]
	private Text implicitReqTipText;

	[SerializeField]
	private RectTransform progressGroup;
	[SerializeField]
	private Image progressBar;
	[SerializeField]
	private Image progressDot;
	[SerializeField]
	private Text progressText;
	[SerializeField]
	private Text progressErrorText;
	[SerializeField]
	private Text progressSpeedText;

	[SerializeField]
	private RectTransform connGroup;
	[SerializeField]
	private RectTransform outputLine;
	[SerializeField]
	private Image outputArrow;
	[SerializeField]
	private RectTransform expandLine;
	/// <summary>
	/// Template cloned once per post tech in SetTechProto; the clones share its parent.
	/// </summary>
	[SerializeField]
	private RectTransform arrowPrefab;
	/// <summary>
	/// One entry per element of techProto.postTechArray, in the same order, so UpdateConnDynamic
	/// can index both with the same loop variable.
	/// </summary>
	[NonSerialized]
	private RectTransform[] arrows;
	/// <summary>
	/// Every Image under connGroup, including inactive ones; all are recolored when the unlock
	/// state changes.
	/// </summary>
	[NonSerialized]
	private Image[] connImages;
	[SerializeField]
	private Text mainLineTip;

	[Header("Settings")]
	[SerializeField]
	private Color bgColor0;
	[SerializeField]
	private Color bgColor1;
	[SerializeField]
	private Color bgColor2;
	/// <summary>
	/// bdColor1 and bdColor2 are the selection border for unlocked and locked techs. bdColor3 marks
	/// unlocked borders and connectors. bdColor4 and bdColor5 pulse while researching, and bdColor6
	/// marks queued techs.
	/// </summary>
	[SerializeField]
	private Color bdColor1;
	[SerializeField]
	private Color bdColor2;
	[SerializeField]
	private Color bdColor3;
	[SerializeField]
	private Color bdColor4;
	[SerializeField]
	private Color bdColor5;
	[SerializeField]
	private Color bdColor6;
	[SerializeField]
	private Color titleColor0;
	[SerializeField]
	private Color titleColor1;
	[SerializeField]
	private Color speedColor0;
	[SerializeField]
	private Color speedColor1;
	[SerializeField]
	private Color stateColor0;
	[SerializeField]
	private Color stateColor1;
	[SerializeField]
	private Color lineTextColor0;
	[SerializeField]
	private Color lineTextColor1;

	/// <summary>
	/// Panel size limits in pixels. As focusState rises from 0 to 2, the width goes from minWidth
	/// to a width that fits the unlock content and then to maxWidth, and the height goes from
	/// minHeight to midHeight, or to maxHeight while researching.
	/// </summary>
	[SerializeField]
	private int minWidth;
	[SerializeField]
	private int baseWidth;
	[SerializeField]
	private int maxWidth;
	[SerializeField]
	private int minHeight;
	[SerializeField]
	private int midHeight;
	[SerializeField]
	private int maxHeight;
	[SerializeField]
	private int maxUnlockHeight;
	[SerializeField]
	private Sprite defaultIcon;
	[SerializeField]
	private Sprite unpublishedIcon;
	[SerializeField]
	private Sprite outputArrowTrunk;
	[SerializeField]
	private Sprite outputArrowDefault;

	/// <summary>
	/// Width of one unlock icon slot.
	/// </summary>
	private const int kGridSize = 46;

	/// <summary>
	/// Preferred height of the description text, measured in UpdateInfoComplete. It stays unchanged
	/// when the tech has no description. When positive, it is added, plus 16, to the expanded
	/// heights.
	/// </summary>
	public int descHeight = 0;


	[NonSerialized]
	public bool selected;
	[NonSerialized]
	public TechProto techProto;
	/// <summary>
	/// Extra vertical room the node asks for; it is nonzero only while the node is selected.
	/// </summary>
	[NonSerialized]
	public int squeezeAmount;
	/// <summary>
	/// Scratch builders for KMG-formatted numbers. tmpsb is rewritten several times within one
	/// call, so each result is read right after it is written.
	/// </summary>
	private StringBuilder tmpsb;
	private StringBuilder tmpsb2;
	private StringBuilder tmpsb3;

	/// <summary>
	/// Written by a predecessor in UpdateConnDynamic when this node is in the trunk. It holds the
	/// index, within this node's preTechArray, of the predecessor on the same row; other
	/// predecessors offset their arrows relative to it.
	/// </summary>
	private int straitIndex;
	/// <summary>
	/// Continuous expansion level: -0.8 when idle, 1 when hovered, 2.4 when selected.
	/// UpdateLayoutDynamic fades groups in as it passes 0.75, 1.8 and 2.
	/// </summary>
	[NonSerialized]
	public float focusState;

	/// <summary>
	/// When set, connectors are drawn as thick trunk lines and the main-line tip is shown.
	/// </summary>
	public bool inTrunk;
	public bool isPointerEntered;
	public bool isPointerEnteredIgnoreZoom;

	protected override void _OnCreate()
	{
		// Created once and reused by every update below.
		tmpsb = new StringBuilder("         ", 12);
		tmpsb2 = new StringBuilder("         ", 12);
		tmpsb3 = new StringBuilder("         ", 12);
		// Initialized at creation, before _OnRegEvent attaches click handlers.
		startButton.Init();
		enqueueButton.Init();
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		// If data is not a TechProto, the cast yields null and the node stays unbound.
		SetTechProto(this.data as TechProto);
		return true;
	}

	protected override void _OnFree()
	{
		// With a null proto, UpdateInfoComplete does nothing and no arrows are built.
		SetTechProto(null);
	}

	protected override void _OnRegEvent()
	{
		// All unlock icons, cost icons and the hash tip share OnOtherIconClick, and the start and
		// enqueue buttons both enqueue. _OnUnregEvent must remove exactly these handlers.
		for (int i = 0; i < unlockButtons.Length; i++)
			unlockButtons[i].onClick += OnOtherIconClick;
		for (int i = 0; i < costButtons.Length; i++)
			costButtons[i].onClick += OnOtherIconClick;
		hashTip.onClick += OnOtherIconClick;
		startButton.onClick += OnStartButtonClick;
		enqueueButton.onClick += OnStartButtonClick;
	}

	protected override void _OnUnregEvent()
	{
		for (int i = 0; i < unlockButtons.Length; i++)
			unlockButtons[i].onClick -= OnOtherIconClick;
		for (int i = 0; i < costButtons.Length; i++)
			costButtons[i].onClick -= OnOtherIconClick;
		hashTip.onClick -= OnOtherIconClick;
		startButton.onClick -= OnStartButtonClick;
		enqueueButton.onClick -= OnStartButtonClick;
	}

	private void SetTechProto(TechProto proto)
	{
		techProto = proto;
		// UpdateInfoComplete does not use arrows, so it can run before the arrays below are built.
		UpdateInfoComplete();
		if (techProto != null)
		{
			TechProto[] postTechArray = techProto.postTechArray;
			arrows = new RectTransform[postTechArray.Length];
			if (postTechArray.Length > 0)
			{
				for (int i = 0; i < postTechArray.Length; i++)
				{
					arrows[i] = MonoBehaviour.Instantiate(arrowPrefab, arrowPrefab.parent).transform as RectTransform;
					// Moving each clone to first sibling makes it draw behind siblings added
					// before it.
					arrows[i].transform.SetAsFirstSibling();
					arrows[i].gameObject.SetActive(true);
				}
				connGroup.gameObject.SetActive(true);
				// Collected after the clones exist so they are included in the recolor loop.
				connImages = connGroup.GetComponentsInChildren<Image>(true);
			}
			else
			{
				// An empty array makes the recolor loop in UpdateConnDynamic a no-op.
				connImages = new Image[] {};
			}
		}
	}

	/// <summary>
	/// Lays out the outgoing lines: the output stub from the panel's right edge, one arrow per post
	/// tech, and the vertical expand line joining them. It needs the arrows from SetTechProto and
	/// reads other nodes' positions from tree.nodes.
	/// </summary>
	public void UpdateConnDynamic()
	{
		Vector2 v = panelRect.anchoredPosition;
		Vector2 panelConnector = new Vector2(panelRect.sizeDelta.x, connGroup.anchoredPosition.y) + panelRect.anchoredPosition;
		// The stub ends at a fixed column minWidth+140 from the panel's left edge, so wider panels
		// get shorter stubs. For example, minWidth 200 with a panel width of 260 gives 80.
		float outputLength = (float)minWidth - panelRect.sizeDelta.x + 140;
		// Thickness is 22 in the trunk; otherwise it is 3 when zoomed2 is above 0.01, or 2.
		outputLine.sizeDelta = new Vector2(outputLength - (inTrunk ? -16 : 12), (float)(inTrunk ? 22 : tree.zoomed2 > 0.01f ? 3 : 2));
		outputLine.anchoredPosition = new Vector2(inTrunk ? 0 : 14, outputLine.anchoredPosition.y);
		outputArrow.rectTransform.anchoredPosition = new Vector2(inTrunk ? 1 : 2, 0);
		outputArrow.sprite = inTrunk ? outputArrowTrunk : outputArrowDefault;
		outputArrow.enabled = !inTrunk;
		mainLineTip.enabled = inTrunk;
		panelConnector.x += outputLength;
		TechProto[] postTechArray = techProto.postTechArray;
		float correctFixY = 0;
		int straitParse = -1;
		// First pass: find successors on the same row (y within 10) and this tech's index j in
		// that successor's prerequisites. The stub drops 16 per index, so j=1 gives -16. If that
		// successor is itself in the trunk, it stores j as its straitIndex and the stub stays at
		// 0. A later matching successor overwrites an earlier one.
		for (int i = 0; i < postTechArray.Length; i++)
		{
			int straitTechID = postTechArray[i].ID;
			if (tree.nodes.ContainsKey(straitTechID))
			{
				Vector2 uitechNode = tree.nodes[straitTechID].panelRect.anchoredPosition;
				bool isStraitTrunk = Mathf.Abs(uitechNode.y - v.y) < 10f;
				if (isStraitTrunk)
				{
					// calculate strait offset
					TechProto[] straitTechs = postTechArray[i].preTechArray;
					for(int j = 0; j < straitTechs.Length; j++)
					{
						if(straitTechs[j] == techProto)
						{
							correctFixY = -16 * j;
							straitParse = i;
							if(tree.nodes[straitTechID].inTrunk)
							{
								tree.nodes[straitTechID].straitIndex = j;
								correctFixY = 0;
							}
							break;
						}
					}
				}
			}
		}
		outputLine.anchoredPosition = new Vector2(outputLine.anchoredPosition.x, correctFixY);
		panelConnector.y += correctFixY;

		// The range starts at the stub's own thickness below and 0 above, so the vertical line
		// always covers the stub.
		int expandDown = inTrunk ? -22 : tree.zoomed2 > 0.01f ? -3 : -2;
		int expandUp = inTrunk ? 0 : 0;
		for (int trunkID = 0; trunkID < postTechArray.Length; trunkID++)
		{
			Vector2 connectorLocation = panelConnector;
			int postTechID = postTechArray[trunkID].ID;

			if (tree.nodes.ContainsKey(postTechID))
			{
				// The target is 40 below the successor's anchor, shifted 16 for each slot this
				// tech sits from the successor's straitIndex. For example, pos 3 with straitIndex
				// 1 lowers it by 32. If the successor has no node, the target stays at
				// panelConnector, which gives offset 0.
				connectorLocation = tree.nodes[postTechID].panelRect.anchoredPosition;
				connectorLocation.y -= 40;
				TechProto[] straitPreFix = postTechArray[trunkID].preTechArray;
				for (int pos = 0; pos < straitPreFix.Length; pos++)
				{
					if (straitPreFix[pos] == techProto)
					{
						connectorLocation.y -= 16 * (pos - tree.nodes[postTechID].straitIndex);
						break;
					}
				}
			}

			// The arrow stops 16 short of the target, or 32 short for non-straight arrows leaving
			// a trunk node.
			int arrowLength = Mathf.RoundToInt(connectorLocation.x - panelConnector.x) - ((inTrunk && trunkID != straitParse) ? 32 : 16);
			int offset = Mathf.RoundToInt(connectorLocation.y - panelConnector.y);
			arrows[trunkID].anchoredPosition = new Vector2(2, offset);
			// A straight arrow from a trunk node is drawn 22 thick and its first child is hidden.
			arrows[trunkID].sizeDelta = new Vector2(arrowLength, (float)(trunkID == straitParse && inTrunk ? 22 : tree.zoomed2 > 0.01f ? 3 : 2));
			arrows[trunkID].transform.GetChild(0).gameObject.SetActive(!(trunkID == straitParse && inTrunk));
			// Offsets are padded before widening the range: 10 up or 12 down in the trunk, 2 down
			// otherwise. For example, -50 in the trunk becomes -62, so the vertical line reaches
			// past the arrow's edge.
			if(offset > 0)
				offset -= inTrunk ? 10 : 0;
			if(offset < 0)
				offset -= inTrunk ? 12 : 2;
			if (offset < expandDown)
				expandDown = offset;
			if (offset > expandUp)
				expandUp = offset;
		}
		// The vertical line spans from the highest arrow down to the lowest.
		expandLine.anchoredPosition = new Vector2(0, expandUp);
		expandLine.sizeDelta = new Vector2((tree.zoomed2 > 0.01f) ? 3 : 2, (float)(expandUp - expandDown));

		GameHistoryData history = GameMain.history;
		bool unlocked = history.TechUnlocked(techProto.ID);
		foreach (Image im in connImages)
		{
			im.color = unlocked ? bdColor3 : bgColor0;
		}
		mainLineTip.color = unlocked ? lineTextColor1 : lineTextColor0;
	}

	/// <summary>
	/// Zoom-dependent placement of the icon and texts runs every call. The rest eases focusState
	/// and resizes, but returns early once focus has reached its goal, unless the node is selected
	/// or forced. Selected nodes therefore re-layout every frame.
	/// </summary>
	public void UpdateLayoutDynamic(bool forceUpdate = false, bool forceReset = false)
	{
		GameHistoryData history = GameMain.history;
		TechState techState = history.TechState(techProto.ID);
		float zoomed = tree.zoomed;
		float zoomed2 = tree.zoomed2;

		// Zooming out past 0.01 drops hover, so the node collapses toward its idle size.
		if (zoomed > 0.01f)
			isPointerEntered = false;

		bool researching = (history.currentTech == techProto.ID);
		float estateGoal = selected ? 2.4f : (isPointerEntered ? 1f : -0.8f);

		float focusState_delta = Mathf.Abs(estateGoal - focusState);
		float centerPos = focusState;

		// While a percentage is shown, the icon uses its centerPos=1 positions whatever the focus.
		if (!string.IsNullOrEmpty(percentText.text))
		{
			centerPos = 1f;
		}
		// At zoomed 0 the icon's x goes from 70 at centerPos 0 to 18 at 1. Mathf.Lerp clamps t, so
		// a focus of -0.8 behaves like 0 and 2.4 like 1.
		techIcon.rectTransform.anchoredPosition = Vector2.Lerp(new Vector2(Mathf.Lerp(70, 18, centerPos), -40f), new Vector2(Mathf.Lerp(54, 12, centerPos), Mathf.Lerp(-14f, -15f, zoomed2)), zoomed);
		techIcon.rectTransform.sizeDelta = Vector2.Lerp(new Vector2(60, 60), new Vector2(90, 90), zoomed);
		titleText.enabled = zoomed < 0.8f;
		titleText2.enabled = zoomed > 0.8f && (zoomed2 < 0.1f || isPointerEnteredIgnoreZoom);
		researchingText.enabled = zoomed < 0.8f;
		levelText.enabled = zoomed < 0.8f;
		developTipText.enabled = zoomed < 0.8f;
		titleText2.rectTransform.anchoredPosition = Vector2.Lerp(new Vector2(0, 0f), new Vector2(0f, -6f), zoomed2);
		titleText2.rectTransform.localScale = Vector3.Lerp(new Vector3(0.9f, 0.9f, 0.9f), new Vector3(1.2f, 1.2f, 1.2f), zoomed2);
		percentText.rectTransform.anchoredPosition = Vector2.Lerp(Vector2.Lerp(new Vector2(108f, -40f), new Vector2(114f, -24f), zoomed), new Vector2(102f, -15f), zoomed2);
		percentText.rectTransform.localScale = Vector3.Lerp(Vector3.Lerp(new Vector3(1f, 1f, 1f), new Vector3(1.2f, 1.2f, 1.2f), zoomed), new Vector3(1.5f, 1.5f, 1.5f), zoomed2);

		if (focusState_delta == 0f && !selected && !forceUpdate && !forceReset)
		{
			return;
		}
		// Snaps to the goal within 0.00001 or on forceReset; otherwise it tweens at rate 7.
		if (focusState_delta < 0.00001f || forceReset)
		{
			focusState = estateGoal;
		}
		else
		{
			focusState = Lerp.Tween(focusState, estateGoal, 7f);
		}
		
		float p0w0 = (float)minWidth;
		// Hovered width is wide enough for the unlock text, or for one 46 slot per recipe, plus
		// baseWidth, and never below minWidth. For example, three recipes give at least 138 +
		// baseWidth.
		float p0w1 = Mathf.Max(unlockText.preferredWidth - 40 + unlockTextTrans.anchoredPosition.x, kGridSize * techProto.unlockRecipeArray.Length) + (float)baseWidth;
		float p1w0 = (float)maxWidth;
		if (p0w1 < p0w0)
		{
			p0w1 = p0w0;
		}
		// How far the unlock text overruns maxUnlockHeight, clamped at 0. It adds to the heights
		// here, and UpdateInfoComplete uses the same formula to push groups down.
		float textOffsetPer = (string.IsNullOrEmpty(unlockText.text) ? 0 : unlockText.preferredHeight + -unlockTextTrans.anchoredPosition.y - maxUnlockHeight);
		if(textOffsetPer < 0)
		{
			textOffsetPer = 0;
		}
		float p1w1 = (float)maxHeight;
		float p0w2 = (float)midHeight;
		if (descHeight > 0)
		{
			p0w2 += descHeight + 16;
			p1w1 += descHeight + 16;
		}
		float p2w0_0 = (float)minHeight;
		float p2w1_1 = minHeight + textOffsetPer;
		// Expanded height is maxHeight while researching, to leave room for progress, and
		// midHeight otherwise; both include the overrun.
		float p2w1_2 = (researching ? p1w1 : p0w2) + textOffsetPer;
		
		// There are two segments: 0..1 goes from idle to hover and 1..2 from hover to expanded.
		// Clamped lerps keep values above 2 at full size and negative values at the minimum size.
		if (focusState < 1f)
		{
			panelRect.sizeDelta = new Vector2(Mathf.Lerp(p0w0, p0w1, focusState), Mathf.Lerp(p2w0_0, p2w1_1, focusState));
		}
		else
		{
			panelRect.sizeDelta = new Vector2(Mathf.Lerp(p0w1, p1w0, focusState - 1f), Mathf.Lerp(p2w1_1, p2w1_2, focusState - 1f));
		}
		// The title leaves 65 pixels instead of 25 when a level is shown.
		titleText.rectTransform.sizeDelta = new Vector2(panelRect.sizeDelta.x - ((techState.curLevel <= 0) ? 25 : 65), 24f);

		squeezeAmount = (selected ? (midHeight - minHeight + (int)textOffsetPer + descHeight - 32 + 16) : 0);
		// The unlock group fades in over 0.75 to 0.95. At focusState 2.2, cost alpha is
		// clamp(1.2)=1 and start alpha is 0.6, so start is interactable. percentText fades out as
		// unlocks fade in.
		unlockCanvas.alpha = Mathf.Clamp01((focusState - 0.75f) * 5f);
		costCanvas.alpha = Mathf.Clamp01((focusState - 1.8f) * 3f);
		startCanvas.alpha = Mathf.Clamp01((focusState - 2f) * 3f);
		progressCanvas.alpha = Mathf.Clamp01((focusState - 2f) * 3f);
		percentText.color = new Color(1f, 1f, 1f, Mathf.Clamp01((0.75f - focusState) * 5f));
		unlockGroup.gameObject.SetActive(unlockCanvas.alpha > 0.01f);
		techDescText.gameObject.SetActive(focusState >= 2);
		costGroup.gameObject.SetActive(costCanvas.alpha > 0.01f);
		startCanvas.interactable = startCanvas.alpha > 0.5f;
		progressCanvas.interactable = progressCanvas.alpha > 0.1f;
		brImage.color = new Color(1f, 1f, 1f, 0.4f * Mathf.Clamp01(focusState));
		// Below 2 these groups are hidden; UpdateInfoDynamic also hides them for nodes that are
		// not selected.
		if (focusState < 2f)
		{
			progressGroup.gameObject.SetActive(false);
			startGroup.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Moves the panel toward its squeezed position, snapping on forceReset. It then updates
	/// borders, the research state and the percentage. The start and progress section runs only for
	/// the selected node.
	/// </summary>
	public void UpdateInfoDynamic(bool forceReset)
	{
		if (!(techProto != null))
		{
			return;
		}
		if (forceReset)
		{
			panelRect.anchoredPosition = tree.GetSqueezedPos(techProto.Position);
		}
		else
		{
			panelRect.anchoredPosition = Lerp.Tween(panelRect.anchoredPosition, tree.GetSqueezedPos(techProto.Position), 10f);
		}

		GameHistoryData history = GameMain.history;
		GameStatData statistics = GameMain.statistics;
		TechState techState = history.TechState(techProto.ID);
		bool unlocked = history.TechUnlocked(techProto.ID);
		bool researching = (history.currentTech == techProto.ID);
		bool inQueue = history.TechInQueue(techProto.ID);

		bd1Image.enabled = (selected && !researching);
		bd2Image.enabled = (unlocked || researching || inQueue);

		researchingText.gameObject.SetActive(researching);
		if (researching)
		{
			// If nothing was hashed over the last 10 frames, the message depends on whether core
			// energy exceeds 8000.
			if (statistics.techHashedFor10Frames == 0)
			{
				if (GameMain.mainPlayer.mecha.coreEnergy > 8000.0)
				{
					researchingText.text = ("缺少研究材料".Translate());
				}
				else
				{
					researchingText.text = ("机体能量耗尽".Translate());
				}
				researchingText.color = stateColor1;
			}
			else
			{
				researchingText.text = ("正在研究时".Translate());
				researchingText.color = stateColor0;
			}
		}
		if (bd1Image.enabled)
		{
			if (unlocked)
			{
				bd1Image.color = bdColor1;
			}
			else
			{
				bd1Image.color = bdColor2;
			}
		}
		if (bd2Image.enabled)
		{
			// These modify the serialized colors themselves. The sine at 2.5 rad/s keeps bdColor4
			// alpha in 0.1..0.5 and bdColor5 alpha in 0.25..0.45.
			bdColor4.a = Mathf.Sin(Time.time * 2.5f) * 0.2f + 0.3f;
			bdColor5.a = Mathf.Sin(Time.time * 2.5f) * 0.1f + 0.35f;
			if (unlocked)
			{
				bd2Image.color = bdColor3;
			}
			else if (researching)
			{
				bd2Image.color = bdColor4;
				// bdColor5 is used in frames where nothing was hashed.
				if (statistics.techHashedThisFrame == 0)
				{
					bd2Image.color = bdColor5;
				}
			}
			else if (inQueue)
			{
				bd2Image.color = bdColor6;
			}
		}
		// Shown only for partly researched locked techs; for example, 300 of 1200 gives "25%".
		if (techState.hashUploaded > 0L && !techState.unlocked)
		{
			float percent = Mathf.Clamp01((float)((double)techState.hashUploaded / (double)techState.hashNeeded));
			percentText.text = percent.ToString("0%");
		}
		else
		{
			percentText.text = string.Empty;
		}

		if (!selected)
		{
			progressGroup.gameObject.SetActive(false);
			startGroup.gameObject.SetActive(false);
			return;
		}

		int implicitReq = history.ImplicitPreTechRequired(techProto.ID);
		// A positive value means the tech is already in the queue.
		int queueIndex = history.TechQueuedCount(techProto.ID);
		bool canEnqueueTechIgnoreFull = history.CanEnqueueTechIgnoreFull(techProto.ID);
		bool canEnqueueTech = history.CanEnqueueTech(techProto.ID);
		
		int techQueueLength = history.techQueueLength;
		// The queue is full when its count equals the queue array's length.
		bool techQueueFilled = techQueueLength == history.techQueue.Length;
		
		
		if(researching)
		{
			progressGroup.gameObject.SetActive(true);
			enqueueButton.gameObject.SetActive(canEnqueueTechIgnoreFull);
			startGroup.gameObject.SetActive(false);
			startButton.gameObject.SetActive(false);

			float tHashProgress = Mathf.Clamp01((float)((double)techState.hashUploaded / (double)techState.hashNeeded));
			progressBar.fillAmount = tHashProgress;
			progressDot.rectTransform.anchoredPosition = new Vector2(tHashProgress * progressBar.rectTransform.rect.width, 0.0f);
			
			StringBuilderUtility.WriteKMG(tmpsb, 8, techState.hashUploaded, false);
			StringBuilderUtility.WriteKMG(tmpsb2, 8, techState.hashNeeded, false);

			// Once 60 samples are recorded, the speed is the sum of the first 60 history entries;
			// before that, it is this frame's count times 60.
			int hashThisFrameUpdate = statistics.techHashedThisFrame * 60;
			int hashUpdateToWriteOut = 0;
			int numSamples = statistics.techHashedRecorded >= 60 ? 60 : 0;
			if(numSamples > 0)
			{
				for(int i = 0; i < numSamples; i++)
				{
					hashUpdateToWriteOut += statistics.techHashedHistory[i];
				}
			}
			else
			{
				hashUpdateToWriteOut = hashThisFrameUpdate;
			}

			bool nextClick = (!unlocked && canEnqueueTech);
			// Set only when the value changes. When the enqueue button is visible, its LateUpdate
			// runs right away.
			if (enqueueButton.button.interactable != nextClick)
			{
				enqueueButton.button.interactable = nextClick;
				if (canEnqueueTechIgnoreFull)
				{
					enqueueButton.LateUpdate();
				}
			}

			progressText.text = (tmpsb.ToString() + " / " + tmpsb2.ToString().TrimStart(new char[0])) + ("空格哈希".Translate());
			if (hashThisFrameUpdate > 0)
			{
				StringBuilderUtility.WriteKMG1000(tmpsb, 8, hashUpdateToWriteOut, false);
				if (hashUpdateToWriteOut > 0)
				{
					// Seconds left = remaining hashes / rate, split into minutes and seconds. For
					// example, 9000 left at 60 gives 150 s, or 2 min 30 s. Under a minute, only
					// seconds are shown.
					int ss = (int)((techState.hashNeeded - techState.hashUploaded) / hashUpdateToWriteOut);
					int ms = ss % 60;
					int mm = ss / 60;
					if (mm < 1)
					{
						progressSpeedText.text = ("算力".Translate() + tmpsb.ToString().TrimStart(new char[0])) + "剩余哈希数".Translate() + ss + "空格秒".Translate();
					}
					else
					{
						progressSpeedText.text = ("算力".Translate() + tmpsb.ToString().TrimStart(new char[0])) + "剩余哈希数".Translate() + mm + "双空格分".Translate() + ms + "空格秒".Translate();
					}
				}
				else
				{
					progressSpeedText.text = string.Empty;
				}
				progressSpeedText.color = speedColor0;
				Color dotColor = progressDot.color;
				dotColor.a = Mathf.Sin(Time.time * 2.5f) * 0.2f + 0.7f;
				progressDot.color = dotColor;
				progressErrorText.text = string.Empty;
			}
			else
			{
				// No hashing this frame: the speed text is cleared and the progress dot becomes
				// transparent.
				progressSpeedText.text = string.Empty;
				progressSpeedText.color = speedColor1;
				Color dotColor = progressDot.color;
				dotColor.a = 0;
				progressDot.color = dotColor;
			}
		}
		else
		{
			// The button shows if the tech could be queued when the queue is not full, is already
			// queued, or is unlocked. It is clickable only when the tech is locked and can be
			// enqueued now.
			bool canStart = canEnqueueTechIgnoreFull || queueIndex > 0 || unlocked;
			bool changeToFalse = !unlocked && canEnqueueTech;
			startButton.gameObject.SetActive(canStart);
			progressGroup.gameObject.SetActive(false);
			startGroup.gameObject.SetActive(true);
			if (startButton.button.interactable != changeToFalse)
			{
				startButton.button.interactable = changeToFalse;
				if(canStart)
				{
					startButton.LateUpdate();
				}
			}

			// Label priority: unlocked, enqueuable (queue label if the queue is non-empty, start
			// label otherwise), full queue while otherwise eligible, queued, full, empty.
			if(unlocked)
			{
				startButtonText.text = ("研究完成".Translate());
			}
			else if(canEnqueueTech)
			{
				startButtonText.text = (techQueueLength > 0 ? ("加入队列".Translate()) : ("启动".Translate()));
			}
			else if(canEnqueueTechIgnoreFull && techQueueFilled)
			{
				startButtonText.text = ("研究队列已满".Translate());
			}
			else if(queueIndex > 0)
			{
				startButtonText.text = ("排队中".Translate());
			}
			else if(techQueueFilled)
			{
				startButtonText.text = ("研究队列已满".Translate());
			}
			else
			{
				startButtonText.text = string.Empty;
			}

			// If the lookup returns null, the tip keeps its previous text and visibility.
			if(implicitReq > 0)
			{
				TechProto implicitTech = LDB.techs.Select(implicitReq);
				if(implicitTech != null)
				{
					implicitReqTipText.text = string.Format("需要隐式科技".Translate(), implicitTech.nameAndLevel);
					implicitReqTipText.gameObject.SetActive(true);
				}
			}
			else
			{
				implicitReqTipText.text = string.Empty;
				implicitReqTipText.gameObject.SetActive(false);
			}
			// The percentage is hidden whenever the start group is shown.
			percentText.text = string.Empty;
		}
	}

	/// <summary>
	/// Full refresh of static content, run on bind and on open. The panel is placed at its squeezed
	/// position immediately. Here canEnqueueTech means the prerequisites are unlocked.
	/// </summary>
	public void UpdateInfoComplete()
	{
		if (techProto != null)
		{
			GameHistoryData history = GameMain.history;
			TechState techState = history.TechState(techProto.ID);
			bool techUnlocked = history.TechUnlocked(techProto.ID);
			bool canEnqueueTech = history.PreTechUnlocked(techProto.ID);
			panelRect.anchoredPosition = tree.GetSqueezedPos(techProto.Position);
			panelCanvas.alpha = canEnqueueTech ? 1f : 1f;
			if (canEnqueueTech)
			{
				bgImage.color = techUnlocked ? bgColor2 : bgColor1;
			}
			else
			{
				bgImage.color = bgColor0;
			}
			titleText.color = canEnqueueTech ? titleColor1 : titleColor0;
			bd2Image.enabled = (techUnlocked || history.currentTech == techProto.ID);
			bd1Image.enabled = (selected || history.currentTech == techProto.ID);
			if(techUnlocked)
			{
				bd1Image.color = bdColor1;
			}
			else
			{
				bd1Image.color = bdColor2;
			}
			if(techUnlocked)
			{
				bd2Image.color = bdColor3;
			}
			else
			{
				bd2Image.color =bdColor4;
			}

			titleText.text = techProto.name;
			developTipText.gameObject.SetActive(!techProto.Published && !ignorePublish);
			if (techState.curLevel > 0)
			{
				levelText.text = "等级".Translate() + techState.curLevel;
				titleText2.text = techProto.name + " ( " + techState.curLevel + " )";
			}
			else
			{
				levelText.text = string.Empty;
				titleText2.text = techProto.name;
			}
			techIcon.sprite = techProto.iconSprite;
			if (techIcon.sprite == null)
			{
				techIcon.sprite = defaultIcon;
			}
			if (!string.IsNullOrEmpty(techProto.description))
			{
				techDescText.text = techProto.description;
				// Measured only for a non-empty description; otherwise the previous descHeight is
				// kept.
				descHeight = (int)techDescText.preferredHeight;
			}
			
			// Unpublished techs get the placeholder icon, an appended suffix, and a nearly
			// transparent title and icon.
			if (!techProto.Published && !ignorePublish)
			{
				techIcon.sprite = unpublishedIcon;
				titleText2.text += "努力制作".Translate();
				titleText2.color = new Color(1f, 1f, 1f, 0.04f);
				techIcon.color = new Color(1f, 1f, 1f, 0.02f);
			}

			// Sized for at most three 46-pixel slots plus 2; for example, five recipes give 140.
			unlockIconBox.sizeDelta = new Vector2(2 + kGridSize * Mathf.Min(3, techProto.unlockRecipeArray.Length), unlockIconBox.sizeDelta.y);
			if (techProto.unlockRecipeArray.Length > 0)
			{
				for (int i = 0; i < techProto.unlockRecipeArray.Length && i < unlockButtons.Length; i++)
				{
					RecipeProto recipe = techProto.unlockRecipeArray[i];
					unlockIcons[i].sprite = recipe.iconSprite;
					// For explicit recipes the tip uses the negated recipe id; otherwise it uses
					// the first result item id.
					unlockButtons[i].tips.itemId = (recipe.Explicit ? -recipe.ID : recipe.Results[0]);
					unlockIcons[i].gameObject.SetActive(true);
				}
				// The unlock text sits to the right of the icons, or moves up to the top-left when
				// there are no recipes and the box is hidden.
				unlockTextTrans.anchoredPosition = new Vector2(40, -54);
			}
			else
			{
				unlockIconBox.gameObject.SetActive(false);
				unlockTextTrans.anchoredPosition = new Vector2(0, -24);
			}
			
			unlockText.text = techProto.UnlockFunctionText(tmpsb3);
			float textOffsetPer = (string.IsNullOrEmpty(unlockText.text) ? 0 : unlockText.preferredHeight + -unlockTextTrans.anchoredPosition.y - maxUnlockHeight);
			if(textOffsetPer < 0)
			{
				textOffsetPer = 0;
			}
			// Cost, start and progress groups shift down by the text overrun so they stay below
			// the unlock text.
			costGroup.anchoredPosition = new Vector2(14, -138 - textOffsetPer);
			startGroup.anchoredPosition = new Vector2(14, -202 - textOffsetPer);
			progressGroup.anchoredPosition = new Vector2(14, -202 - textOffsetPer);

			for (int i = 0; i < techProto.itemArray.Length; i++)
			{
				ItemProto itemProto = techProto.itemArray[i];
				costIcons[i].sprite = (itemProto != null) ? itemProto.iconSprite : null;
				costButtons[i].tips.itemId = (itemProto != null) ? itemProto.ID : 0;
				costButtons[i].data = (itemProto != null) ? itemProto.ID : 0;
				// Hashes needed at the current level times the item's points, divided by 3600. For
				// example, 72000 hashes with 60 points gives 1200.
				int num = (int)(techProto.GetHashNeeded(techState.curLevel) * techProto.ItemPoints[i] / 3600L);
				StringBuilderUtility.WriteKMG(tmpsb, 8, num, false);
				costCountTexts[i].text = tmpsb.ToString();
				costIcons[i].gameObject.SetActive(true);
				costCountTexts[i].gameObject.SetActive(true);
			}

			// Baseline state only; UpdateInfoDynamic refines the button and progress for the
			// selected node every late update.
			if(history.currentTech == techProto.ID)
			{
				progressGroup.gameObject.SetActive(true);
				startGroup.gameObject.SetActive(false);
				float progressPercent = Mathf.Clamp01((float)((double)techState.hashUploaded / (double)techState.hashNeeded));
				progressBar.fillAmount = progressPercent;
				progressDot.rectTransform.anchoredPosition = new Vector2(progressPercent * progressBar.rectTransform.rect.width, 0.0f);
				StringBuilderUtility.WriteKMG(tmpsb, 8, techState.hashUploaded, false);
				StringBuilderUtility.WriteKMG(tmpsb2, 8, techState.hashNeeded, false);
				progressText.text = (tmpsb.ToString() + " / " + tmpsb2.ToString().TrimStart(new char[0])) + ("空格哈希".Translate());
			}
			else
			{
				progressGroup.gameObject.SetActive(false);
				startGroup.gameObject.SetActive(true);
				startButton.button.interactable = !techUnlocked;
				startButton.gameObject.SetActive(canEnqueueTech);
				startButtonText.text = (techUnlocked ? ("研究完成".Translate()) : ("启动".Translate()));
			}
			long num2 = techProto.GetHashNeeded(techState.curLevel);
			StringBuilderUtility.WriteKMG(tmpsb, 8, num2, false);
			hashValueText.text = tmpsb.ToString().TrimStart(new char[0]) + ("大号哈希块".Translate());
			// The tip shows hashes divided by 60; for example, 3600 hashes gives 60.
			hashTip.tips.tipText = "相当于一个研究站".Translate() + num2 / 60L + "秒工作量".Translate();
		}
	}

	protected override void _OnOpen()
	{
		UpdateInfoComplete();
		// Snapping focus to its goal opens the panel at its final size, and forceUpdate bypasses
		// the early return.
		focusState = selected ? 2.4f : (isPointerEntered ? 1f : -0.8f);
		UpdateLayoutDynamic(true);
	}
	
	protected override void _OnClose()
	{
		OnPointerExit();
		// Clears hover and resets focus, so the next open starts from collapsed values.
		focusState = 0f;
	}

	protected override void _OnUpdate()
	{
		UpdateLayoutDynamic();
	}

	protected override void _OnLateUpdate()
	{
		UpdateInfoDynamic(false);
	}

	private void OnStartButtonClick(int _data)
	{
		DoStartTech();
	}

	private void DoStartTech()
	{
		// Tech 1 is excluded from enqueueing, hover, selection and icon clicks.
		if(techProto.ID == 1)
			return;
		// When the first prerequisite is tech 1, the tree shows a tip before the tech is enqueued.
		if(techProto.PreTechs.Length > 0 && techProto.PreTechs[0] == 1)
		{
			tree.ShowRandomTip1();
		}
		if (techProto != null)
		{
			GameMain.history.EnqueueTech(techProto.ID);
		}
	}

	void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
	{
		tree.mouseInTechTree = true;
		OnPointerEnter();
	}

	void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
	{
		tree.mouseInTechTree = false;
		OnPointerExit();
	}

	void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Left)
		{
			// A left click selects only if the pointer moved less than 4 while pressed; a right
			// click is passed to the tree's blank-area handler.
			if (tree.dragOffset.magnitude < 4f) //drag threshold
			{
				OnPointerDown();
			}
		}
		if (eventData.button == PointerEventData.InputButton.Right)
		{
			this.tree.OnBlankUp(eventData);
		}
	}

	private void OnPointerEnter()
	{
		isPointerEnteredIgnoreZoom = true;
		if(techProto.ID == 1)
			return;
		// Hover expansion happens only when not zoomed out and the tech is published, or
		// ignorePublish is set.
		if (tree.zoomed < 0.01f)
		{
			if (techProto.Published || ignorePublish)
			{
				isPointerEntered = true;
			}
		}
	}

	private void OnPointerExit()
	{
		isPointerEnteredIgnoreZoom = false;
		if(techProto.ID == 1)
			return;
		isPointerEntered = false;
	}

	private void OnPointerDown()
	{
		if(techProto.ID == 1)
			return;
		if (techProto.Published || ignorePublish)
		{
			// Clicking the selected node deselects it, and unpublished techs clear the selection.
			// Hand items are always cleared afterwards.
			if (tree.selected != this)
			{
				tree.selected = this;
			}
			else
			{
				tree.selected = null;
			}
		}
		else
		{
			tree.selected = null;
		}
		GameMain.mainPlayer.SetHandItems(0, 0, 0);
	}

	/// <summary>
	/// The last clicked icon id and the game time of that click.
	/// </summary>
	private double dblClickTime;
	private int dblClickObj;
	private void OnOtherIconClick(int obj)
	{
		if(techProto.ID == 1)
			return;
		// Only positive ids count toward a double click. A second click on the same id within 0.33
		// s opens it with FocusOnReplicate if the item is unlocked, or pops a tip with its name
		// otherwise. The record is then set to this click, so a third quick click counts again.
		if (obj > 0)
		{
			if (obj == dblClickObj && GameMain.gameTime - dblClickTime < 0.33f)
			{
				dblClickObj = 0;
				dblClickTime = 0;
				if (GameMain.history.ItemUnlocked(obj))
				{
					UIRoot.instance.uiGame.FocusOnReplicate(obj);
				}
				else
				{
					ItemProto item = LDB.items.Select(obj);
					if (item != null)
						UIRealtimeTip.Popup(item.name + "尚未解锁".Translate(), true, 0);
				}
			}
			dblClickObj = obj;
			dblClickTime = GameMain.gameTime;
		}
		// Every icon click also toggles selection, like a click on the panel.
		OnPointerDown();
	}
}
