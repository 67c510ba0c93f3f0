/*
 * Places one on-screen guide marker for a star, planet, ship or rocket and keeps its icon, name
 * and distance label in step with the camera. On open it copies the galaxy, camera, canvas rect
 * and player from the parent guide. Set is called with the target's position and radius, and only
 * a change of type, object id or item id rebuilds the name and icon through OnObjectChange. Each
 * late update projects the target into viewport space, pins off-screen or behind-camera targets to
 * the edge of a box and shows an arrow, then refreshes the distance text on a frame counter. Mouse
 * enter and exit show or hide the pin button for stars, and the parent records pins.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UISpaceGuideEntry : ManualBehaviour
{
	[SerializeField]
	private UISpaceGuide parent;

	[SerializeField]
	private RectTransform rectTrans;

	[SerializeField]
	private Image markIcon;

	[SerializeField]
	private Image collImage;

	[SerializeField]
	private Text nameText;

	[SerializeField]
	private Text distText;

	[SerializeField]
	private UIButton pinButton;

	[SerializeField]
	private RectTransform pinRectTrans;

	[NonSerialized]
	public ESpaceGuideType guideType;

	[NonSerialized]
	public int objId;

	[NonSerialized]
	public int itemId;

	[NonSerialized]
	public Vector3 rpos;

	[NonSerialized]
	public float radius;

	[SerializeField]
	private Sprite sunSprite;

	[SerializeField]
	private Sprite starSprite;

	[SerializeField]
	private Sprite circleSprite;

	[SerializeField]
	private Sprite shipSprite;

	[SerializeField]
	private Sprite rocketSprite;

	[SerializeField]
	private Sprite arrowSprite;

	private int updateCounter;

	private bool leftAlignShown = true;

	private GalaxyData galaxy;

	private Camera gameCamera;

	private RectTransform parentRectTrans;

	private float parentWidth;

	private float parentHeight;

	private Transform playerTrans;

	private Player player;

	private bool mouseIn;

	/// <summary>
	/// Position and radius are taken on every call, but the label and icon are rebuilt only when
	/// the identity changes. Resetting updateCounter to 0 makes the next late update rewrite the
	/// distance at once, because 0 % 30 == 0.
	/// </summary>
	public void Set(ESpaceGuideType _guideType, int _objId, int _itemId, Vector3 _rpos, float _radius)
	{
		rpos = _rpos;
		radius = _radius;
		if (guideType != _guideType || objId != _objId || itemId != _itemId)
		{
			guideType = _guideType;
			objId = _objId;
			itemId = _itemId;
			OnObjectChange();
			updateCounter = 0;
		}
	}

	/// <summary>
	/// True anchors both labels at the entry's top-right corner with a left pivot, so text runs
	/// rightwards; false anchors them top-left with a right pivot, so text runs leftwards. The call
	/// returns early when nothing changes, unless it is forced.
	/// </summary>
	private void UpdateAlignment(bool leftAlign, bool forceUpdate = false)
	{
		if (leftAlignShown == leftAlign && !forceUpdate)
		{
			return;
		}
		leftAlignShown = leftAlign;
		if (leftAlign)
		{
			nameText.rectTransform.anchorMin = (nameText.rectTransform.anchorMax = new Vector2(1f, 1f));
			nameText.rectTransform.pivot = new Vector2(0f, 0.5f);
			nameText.alignment = TextAnchor.MiddleLeft;
			nameText.rectTransform.anchoredPosition = new Vector2(0f, -16f);
			distText.rectTransform.anchorMin = (distText.rectTransform.anchorMax = new Vector2(1f, 1f));
			distText.rectTransform.pivot = new Vector2(0f, 0.5f);
			distText.alignment = TextAnchor.MiddleLeft;
			distText.rectTransform.anchoredPosition = new Vector2(0f, -32f);
		}
		else
		{
			nameText.rectTransform.anchorMin = (nameText.rectTransform.anchorMax = new Vector2(0f, 1f));
			nameText.rectTransform.pivot = new Vector2(1f, 0.5f);
			nameText.alignment = TextAnchor.MiddleRight;
			nameText.rectTransform.anchoredPosition = new Vector2(0f, -16f);
			distText.rectTransform.anchorMin = (distText.rectTransform.anchorMax = new Vector2(0f, 1f));
			distText.rectTransform.pivot = new Vector2(1f, 0.5f);
			distText.alignment = TextAnchor.MiddleRight;
			distText.rectTransform.anchoredPosition = new Vector2(0f, -32f);
		}
	}

	protected override void _OnOpen()
	{
		galaxy = parent.galaxy;
		gameCamera = parent.gameCamera;
		parentRectTrans = parent.rectTrans;
		player = parent.player;
		playerTrans = parent.player.transform;
		// Each open adds one handler and each close removes it, so opening and closing the entry
		// again does not stack clicks.
		pinButton.onClick += OnPinButtonClick;
		UpdateAlignment(leftAlign: true, forceUpdate: true);
	}

	protected override void _OnClose()
	{
		// This clears the parent's hovered star and hides the pin button before the references are
		// dropped.
		OnMouseExitUI();
		galaxy = null;
		gameCamera = null;
		parentRectTrans = null;
		player = null;
		playerTrans = null;
		pinButton.onClick -= OnPinButtonClick;
	}

	protected override void _OnLateUpdate()
	{
		bool sailing = player.sailing;
		StarData localStar = GameMain.localStar;
		parentWidth = parentRectTrans.rect.width;
		parentHeight = parentRectTrans.rect.height;
		// num is the distance from the player to the target's surface (centre distance minus
		// radius); num2 below is that distance counted in radii.
		float num = (rpos - playerTrans.localPosition).magnitude - radius;
		Vector3 vector = gameCamera.WorldToViewportPoint(rpos);
		// After this shift the screen centre is (0,0) and the visible edges are ±0.5; z stays the
		// depth in front of the camera.
		vector.x -= 0.5f;
		vector.y -= 0.5f;
		float num2 = num / radius;
		// num3 and num4 are half-sizes of the box the marker is kept in. While sailing it is the
		// screen less a 10 px or 26 px margin (width 1000 gives 0.5 - 0.01 = 0.49); otherwise it
		// is 0.7, past the visible edge.
		float num3 = (sailing ? (0.5f - 10f / parentRectTrans.rect.width) : 0.7f);
		float num4 = (sailing ? (0.5f - 26f / parentRectTrans.rect.height) : 0.7f);
		if (guideType == ESpaceGuideType.Planet && vector.z > 0.001f)
		{
			float f = gameCamera.fieldOfView * 0.5f * ((float)Math.PI / 180f);
			// num5 is the horizontal viewport extent at unit distance (2·tan(half vertical
			// FOV)·aspect), so 1/(num2·num5) is roughly the planet's radius as a fraction of the
			// viewport width.
			float num5 = Mathf.Tan(f) * (parentWidth / parentHeight) * 2f;
			if (vector.x < num3)
			{
				// This pushes a planet's marker right by about its on-screen radius, so it sits
				// beside the disc, and the push shrinks as the planet recedes.
				float num6 = (1.05f + Mathf.Abs(vector.x)) / (num2 * num5);
				num6 -= 0.005f;
				// Large offsets are folded back down. Both formulas give 0.075 at the join, 0.15
				// becomes 0.025, and anything from 0.1875 up reaches 0 and is clamped.
				if (num6 > 0.075f)
				{
					num6 = 0.125f - num6 * (2f / 3f);
				}
				if (num6 < 0f)
				{
					num6 = 0f;
				}
				vector.x += num6;
				if (vector.x > num3)
				{
					vector.x = num3;
				}
			}
		}
		bool flag = false;
		if (vector.z > 0.001f)
		{
			// When the larger of |x|/num3 and |y|/num4 is above 1, the vector is scaled onto the
			// box edge. Example: num3 = 0.7, x = 1.4, y = 0.35 gives ratios 2 and 0.5, so x
			// becomes 0.7.
			float num7 = vector.x / num3;
			float num8 = vector.y / num4;
			if (num7 < 0f)
			{
				num7 = 0f - num7;
			}
			if (num8 < 0f)
			{
				num8 = 0f - num8;
			}
			float num9 = ((num7 > num8) ? num7 : num8);
			if (num9 > 1f)
			{
				vector /= num9;
				flag = true;
			}
		}
		else if (vector.z < -0.001f)
		{
			// Behind the camera the projection is mirrored, so it is negated and always pushed out
			// to the box edge, which keeps the arrow pointing toward the target.
			vector = -vector;
			float num10 = vector.x / num3;
			float num11 = vector.y / num4;
			if (num10 < 0f)
			{
				num10 = 0f - num10;
			}
			if (num11 < 0f)
			{
				num11 = 0f - num11;
			}
			float num12 = ((num10 > num11) ? num10 : num11);
			if (num12 > 0f)
			{
				vector /= num12;
				flag = true;
			}
		}
		else
		{
			// A target at almost zero depth has no usable direction, so it is parked at the outer
			// corner (1,1).
			vector = new Vector3(1f, 1f, 0f);
			flag = true;
		}
		// flag2 marks the star of the current local system.
		bool flag2 = guideType == ESpaceGuideType.Star && localStar != null && localStar.id == objId;
		if (flag)
		{
			bool flag3 = guideType == ESpaceGuideType.Star || guideType == ESpaceGuideType.Planet;
			if (flag3)
			{
				// Off-screen stars and planets show an arrow rotated toward the target, but the
				// local star keeps the unrotated sun icon. Ships and rockets keep their sprite
				// without rotation.
				markIcon.sprite = (flag2 ? sunSprite : arrowSprite);
			}
			markIcon.color = new Color(1f, 1f, 1f, 1f);
			if (flag3 && !flag2)
			{
				markIcon.rectTransform.localEulerAngles = new Vector3(0f, 0f, Mathf.Atan2(vector.y, vector.x) * 57.29578f);
			}
			else
			{
				markIcon.rectTransform.localRotation = Quaternion.identity;
			}
			distText.enabled = false;
			nameText.enabled = mouseIn;
			// Set to -1 so the increment at the end makes it 0, and the distance is rewritten on
			// the first frame the marker is back on screen.
			updateCounter = -1;
		}
		else if (guideType == ESpaceGuideType.Star)
		{
			// The local star's marker hides completely (alpha 0, no labels) within 450 radii
			// unless it is hovered.
			bool flag4 = flag2 && num2 <= 450f && !mouseIn;
			markIcon.sprite = (flag2 ? sunSprite : starSprite);
			markIcon.color = new Color(1f, 1f, 1f, flag4 ? 0f : 0.25f);
			markIcon.rectTransform.localRotation = Quaternion.identity;
			distText.enabled = !flag4;
			nameText.enabled = !flag4;
		}
		else if (guideType == ESpaceGuideType.Planet)
		{
			markIcon.sprite = circleSprite;
			// Alpha ramps from 0 at 350 radii to 0.5 at 400 radii; at 375 the clamp gives 0.5, so
			// alpha is 0.25.
			markIcon.color = new Color(1f, 1f, 1f, 0.5f * Mathf.Clamp01((num2 - 350f) * 0.02f));
			markIcon.rectTransform.localRotation = Quaternion.identity;
			distText.enabled = true;
			nameText.enabled = true;
		}
		else if (guideType == ESpaceGuideType.Ship)
		{
			markIcon.sprite = shipSprite;
			markIcon.color = new Color(1f, 1f, 1f, 0.8f);
			markIcon.rectTransform.localRotation = Quaternion.identity;
			distText.enabled = true;
			nameText.enabled = true;
		}
		else if (guideType == ESpaceGuideType.Rocket)
		{
			markIcon.sprite = rocketSprite;
			markIcon.color = new Color(1f, 1f, 1f, 0.8f);
			markIcon.rectTransform.localRotation = Quaternion.identity;
			distText.enabled = true;
			nameText.enabled = true;
		}
		bool leftAlign = true;
		if (flag && mouseIn)
		{
			// Only a hovered off-screen marker can flip. Within 0.1 of the box's right edge its
			// labels switch to right alignment so they stay visible.
			leftAlign = vector.x <= num3 - 0.1f;
		}
		UpdateAlignment(leftAlign);
		// Centred viewport coordinates times the parent's size give the pixel offset.
		rectTrans.anchoredPosition = new Vector2(vector.x * parentWidth, vector.y * parentHeight);
		// The text refreshes every 30th frame, or every 5th frame when the target is nearer than
		// 10000 and the label is shown.
		if (updateCounter % 30 == 0 || (num < 10000f && updateCounter % 5 == 0 && distText.enabled))
		{
			// Below 1599.5 the distance is shown in whole metres; below 2400000 it is divided by
			// 40000 and shown in AU (80000 shows "2.00 AU"); beyond that it is divided by 2400000
			// under a translated unit.
			if (num < 1599.5f)
			{
				distText.text = num.ToString("0") + " m";
			}
			else if (num < 2400000f)
			{
				num = (float)((double)num / 40000.0);
				distText.text = num.ToString("0.00") + " AU";
			}
			else
			{
				num = (float)((double)num / 2400000.0);
				distText.text = num.ToString("0.00") + " " + "光年".Translate();
			}
		}
		updateCounter++;
	}

	/// <summary>
	/// The parent references are refreshed first, so this also works when it is called before open.
	/// Unknown ids fall back to a fixed or translated label. Only star entries turn on raycasts for
	/// the collision image.
	/// </summary>
	public void OnObjectChange()
	{
		galaxy = parent.galaxy;
		gameCamera = parent.gameCamera;
		parentRectTrans = parent.rectTrans;
		playerTrans = parent.player.transform;
		if (guideType == ESpaceGuideType.Star)
		{
			StarData starData = galaxy.StarById(objId);
			nameText.text = ((starData != null) ? starData.displayName : "Star");
			float num = nameText.preferredWidth;
			nameText.rectTransform.sizeDelta = new Vector2(num, 80f);
			// The pin button sits right of the measured name, at 0.4 × name width + 32.
			pinRectTrans.anchoredPosition = new Vector2(num * 0.4f + 32f, 0f);
			markIcon.sprite = starSprite;
			markIcon.color = new Color(1f, 1f, 1f, 0.25f);
			collImage.raycastTarget = true;
		}
		else if (guideType == ESpaceGuideType.Planet)
		{
			PlanetData planetData = galaxy.PlanetById(objId);
			nameText.text = ((planetData != null) ? planetData.displayName : "Planet");
			markIcon.sprite = circleSprite;
			markIcon.color = new Color(1f, 1f, 1f, 0.5f);
			collImage.raycastTarget = false;
		}
		else if (guideType == ESpaceGuideType.Ship)
		{
			ItemProto itemProto = LDB.items.Select(itemId);
			nameText.text = ((itemProto != null) ? itemProto.name : "运输船".Translate());
			markIcon.sprite = shipSprite;
			markIcon.color = new Color(1f, 1f, 1f, 0.8f);
			collImage.raycastTarget = false;
		}
		else if (guideType == ESpaceGuideType.Rocket)
		{
			nameText.text = "火箭".Translate();
			markIcon.sprite = rocketSprite;
			markIcon.color = new Color(1f, 1f, 1f, 0.8f);
			collImage.raycastTarget = false;
		}
		UpdatePinButtonRotation();
	}

	/// <summary>
	/// Only stars can be pinned; the parent keeps the pin state, and the button turns -90° while
	/// pinned.
	/// </summary>
	private void OnPinButtonClick(int obj)
	{
		if (guideType == ESpaceGuideType.Star)
		{
			parent.ToggleStarPin(objId);
			UpdatePinButtonRotation();
		}
	}

	private void UpdatePinButtonRotation()
	{
		if (guideType == ESpaceGuideType.Star)
		{
			pinRectTrans.localEulerAngles = new Vector3(0f, 0f, (!parent.IsStarPinned(objId)) ? 0 : (-90));
		}
		else
		{
			pinRectTrans.localEulerAngles = new Vector3(0f, 0f, 0f);
		}
	}

	public void OnMouseEnterUI()
	{
		if (guideType == ESpaceGuideType.Star)
		{
			parent.mouseInStar = objId;
			// The pin button appears only when the parent game UI's dfSpaceGuideOn is set and the
			// star is not the local star.
			pinButton.gameObject.SetActive(parent.uiGame.dfSpaceGuideOn && (GameMain.localStar == null || GameMain.localStar.id != objId));
		}
		mouseIn = true;
	}

	public void OnMouseExitUI()
	{
		// This runs for every type, so a non-star entry also clears the parent's hovered star.
		parent.mouseInStar = 0;
		pinButton.gameObject.SetActive(value: false);
		mouseIn = false;
	}
}
