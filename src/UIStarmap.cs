/*
 * Drives the starmap screen. On init it builds one star widget per galaxy star, and it keeps a
 * pooled set of planet widgets for whichever star system is being viewed. The scene is rendered
 * into a screen-sized render texture that a raw image displays. Each update eases the view target
 * toward its wanted position and rotation, finds the hovered star or planet, swaps planet widgets
 * when the viewed system changes, fades the canvas and drives the orientation gizmo; late update
 * places the player marker, base grid and gizmo viewport. Clicks go through the hover results to
 * the camera controller's SetViewTarget.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class UIStarmap : ManualBehaviour
{
	[SerializeField]
	private UIStarmapPlanet planetUIPrefab;

	[SerializeField]
	private UIStarmapStar starUIPrefab;

	[SerializeField]
	private GameObject starmapObjectGroup;

	[SerializeField]
	public Camera screenCamera;

	[SerializeField]
	public StarmapCamera screenCameraController;

	[SerializeField]
	public Camera gizmoCamera;

	[SerializeField]
	public Material[] gizmoMats;

	[SerializeField]
	public Transform gizmoTransform;

	[SerializeField]
	public Renderer starmapBaseGrid;

	[SerializeField]
	private CanvasGroup screenCanvas;

	[SerializeField]
	private RawImage screenImage;

	[SerializeField]
	private UIButton northButton;

	[SerializeField]
	private UIButton lockNorthButton;

	[SerializeField]
	private UIButton lockRotationButton;

	[SerializeField]
	private UIButton lockPositionButton;

	[SerializeField]
	private Transform playerTrack;

	[SerializeField]
	private Text playerNameText;

	[SerializeField]
	private RectTransform cursorViewTrans;

	[SerializeField]
	private Text cursorViewText;

	/// <summary>
	/// Widget whose text currently fills the cursor tooltip. UpdateCursorView rebuilds the text
	/// only when the hovered widget differs from this, and update clears it every 15 frames so
	/// distances and times refresh while hovering.
	/// </summary>
	private object cursorViewDisplayObject;

	/// <summary>
	/// Freed planet widgets kept for reuse. SetViewStar takes from the end of the list before
	/// instantiating new ones, and DestroyAllStarUIs destroys whatever is left.
	/// </summary>
	private List<UIStarmapPlanet> planetUIPool;

	[NonSerialized]
	public UIStarmapStar[] starUIs;

	[NonSerialized]
	public UIStarmapPlanet[] planetUIs;

	private GalaxyData galaxy;

	private bool mouseOnGizmo;

	[NonSerialized]
	public UIStarmapStar mouseHoverStar;

	[NonSerialized]
	public UIStarmapPlanet mouseHoverPlanet;

	/// <summary>
	/// Current view target in the frame of the viewed planet (rotated with it), star or player, or
	/// in universe space when none is set. Update eases it toward viewTargetLPosWanted.
	/// </summary>
	[NonSerialized]
	public VectorLF3 viewTargetLPos;

	[NonSerialized]
	public VectorLF3 viewTargetLPosWanted;

	[NonSerialized]
	public Quaternion viewTargetLRot;

	[NonSerialized]
	public Quaternion viewTargetLRotWanted;

	[NonSerialized]
	public PlanetData viewPlanet;

	[NonSerialized]
	public StarData viewStar;

	[NonSerialized]
	public Player viewPlayer;

	[NonSerialized]
	public bool lockRotation;

	[NonSerialized]
	public bool lockNorth;

	/// <summary>
	/// Universe-to-starmap scale. Late update multiplies by the same 0.00025 as a literal, so both
	/// must change together; for example, a universe offset of 40000 becomes 10 starmap units.
	/// </summary>
	public const double kScaleFactor = 0.00025;

	/// <summary>
	/// Alpha the canvas fades toward. It is 1 after open and 0 after FadeOut, and reaching alpha 0
	/// with this at 0 closes the window.
	/// </summary>
	private float targetAlpha;

	public float viewDamp = 15f;

	/// <summary>
	/// Seconds spent fully opened, accumulated in late update and reset on open and close.
	/// </summary>
	public float modeEnterTime;

	/// <summary>
	/// Copy of viewTargetUPos written at the end of every update, for readers without a reference
	/// to this instance.
	/// </summary>
	public static VectorLF3 viewTargetStatic;

	public StarData viewStarSystem { get; private set; }

	public VectorLF3 viewTargetUPos
	{
		get
		{
			// The anchor priority is planet, then star, then player. A planet-relative offset is
			// rotated by the planet's runtime rotation, so a target fixed on the surface turns
			// with the planet.
			if (viewPlanet != null)
			{
				return viewPlanet.uPosition + Maths.QRotateLF(viewPlanet.runtimeRotation, viewTargetLPos);
			}
			if (viewStar != null)
			{
				return viewStar.uPosition + viewTargetLPos;
			}
			if (viewPlayer != null)
			{
				return viewPlayer.uPosition + viewTargetLPos;
			}
			return viewTargetLPos;
		}
		set
		{
			if (viewPlanet != null)
			{
				// The setter inverts the getter with the same priority, so a read right after a
				// write returns the written value as long as the anchor has not moved.
				viewTargetLPos = Maths.QInvRotateLF(viewPlanet.runtimeRotation, value - viewPlanet.uPosition);
			}
			else if (viewStar != null)
			{
				viewTargetLPos = value - viewStar.uPosition;
			}
			else if (viewPlayer != null)
			{
				viewTargetLPos = value - viewPlayer.uPosition;
			}
			else
			{
				viewTargetLPos = value;
			}
		}
	}

	public Quaternion viewTargetURot
	{
		get
		{
			// Rotation is planet-relative only when lockRotation is on and a planet is viewed;
			// otherwise the stored value is universe space. The stored value is read in whichever
			// frame the current flags select.
			if (lockRotation && viewPlanet != null)
			{
				return viewPlanet.runtimeRotation * viewTargetLRot;
			}
			return viewTargetLRot;
		}
		set
		{
			if (lockRotation && viewPlanet != null)
			{
				viewTargetLRot = Quaternion.Inverse(viewPlanet.runtimeRotation) * value;
			}
			else
			{
				viewTargetLRot = value;
			}
		}
	}

	/// <summary>
	/// Uses the same anchor conversions as viewTargetUPos, applied to the target that the current
	/// position eases toward.
	/// </summary>
	public VectorLF3 viewTargetUPosWanted
	{
		get
		{
			if (viewPlanet != null)
			{
				return viewPlanet.uPosition + Maths.QRotateLF(viewPlanet.runtimeRotation, viewTargetLPosWanted);
			}
			if (viewStar != null)
			{
				return viewStar.uPosition + viewTargetLPosWanted;
			}
			if (viewPlayer != null)
			{
				return viewPlayer.uPosition + viewTargetLPosWanted;
			}
			return viewTargetLPosWanted;
		}
		set
		{
			if (viewPlanet != null)
			{
				viewTargetLPosWanted = Maths.QInvRotateLF(viewPlanet.runtimeRotation, value - viewPlanet.uPosition);
			}
			else if (viewStar != null)
			{
				viewTargetLPosWanted = value - viewStar.uPosition;
			}
			else if (viewPlayer != null)
			{
				viewTargetLPosWanted = value - viewPlayer.uPosition;
			}
			else
			{
				viewTargetLPosWanted = value;
			}
		}
	}

	public Quaternion viewTargetURotWanted
	{
		get
		{
			if (lockRotation && viewPlanet != null)
			{
				return viewPlanet.runtimeRotation * viewTargetLRotWanted;
			}
			return viewTargetLRotWanted;
		}
		set
		{
			if (lockRotation && viewPlanet != null)
			{
				viewTargetLRotWanted = Quaternion.Inverse(viewPlanet.runtimeRotation) * value;
			}
			else
			{
				viewTargetLRotWanted = value;
			}
		}
	}

	public bool lockPosition
	{
		// Derived rather than stored: it is true whenever any of the planet, star or player
		// anchors is set. It gates the lock buttons and rotation locking.
		get
		{
			if (viewPlanet == null && viewStar == null)
			{
				return viewPlayer != null;
			}
			return true;
		}
	}

	public RenderTexture starmapRT { get; private set; }

	public bool isFullOpened
	{
		// Requires the window to be active, fading in and at full canvas alpha. isNearlyFullOpened
		// accepts alpha 0.5 instead.
		get
		{
			if (active)
			{
				if (targetAlpha >= 1f)
				{
					return screenCanvas.alpha >= 1f;
				}
				return false;
			}
			return false;
		}
	}

	public bool isNearlyFullOpened
	{
		get
		{
			if (active)
			{
				if (targetAlpha >= 1f)
				{
					return screenCanvas.alpha >= 0.5f;
				}
				return false;
			}
			return false;
		}
	}

	protected override void _OnCreate()
	{
		galaxy = null;
		// Creating the texture at creation time gives the screen camera a target before any data
		// is bound.
		CheckOrCreateRTex();
	}

	protected override void _OnDestroy()
	{
		galaxy = null;
		ReleaseRTex();
	}

	protected override bool _OnInit()
	{
		galaxy = null;
		// Init fails and returns false when the bound data is not GameData.
		if (!(data is GameData gameData))
		{
			return false;
		}
		planetUIPool = new List<UIStarmapPlanet>(8);
		galaxy = gameData.galaxy;
		// Star widgets are indexed like galaxy.stars, so the array size must equal starCount.
		starUIs = new UIStarmapStar[galaxy.starCount];
		viewStarSystem = null;
		planetUIs = null;
		// North lock is switched back on at every init.
		lockNorth = true;
		CreateAllStarUIs();
		GC.Collect();
		return true;
	}

	protected override void _OnFree()
	{
		galaxy = null;
		DestroyAllStarUIs();
		GC.Collect();
	}

	protected override void _OnOpen()
	{
		// Opens every star widget, shows the 3D group and starts the canvas at alpha 0 so it fades
		// in.
		UIStarmapStar[] array = starUIs;
		for (int i = 0; i < array.Length; i++)
		{
			array[i]._Open();
		}
		starmapObjectGroup.SetActive(true);
		screenCanvas.alpha = 0f;
		targetAlpha = 1f;
		modeEnterTime = 0f;
	}

	protected override void _OnClose()
	{
		// Passing null recycles the current planet widgets into the pool.
		SetViewStar(null);
		UIStarmapStar[] array = starUIs;
		for (int i = 0; i < array.Length; i++)
		{
			array[i]._Close();
		}
		starmapObjectGroup.SetActive(false);
		screenCanvas.alpha = 0f;
		targetAlpha = 0f;
		modeEnterTime = 0f;
		// Clearing this forces the tooltip text to rebuild on the next open.
		cursorViewDisplayObject = null;
	}

	protected override void _OnUpdate()
	{
		// Easing runs before the hover check and before viewTargetUPos is used later this frame.
		viewTargetLPos = Lerp.Tween(viewTargetLPos, viewTargetLPosWanted, viewDamp);
		viewTargetLRot = Lerp.Tween(viewTargetLRot, viewTargetLRotWanted, viewDamp);
		MouseHoverCheck();
		// The viewed system is the viewed planet's star, else the viewed star, else the local
		// star. SetViewStar rebuilds planet widgets only when this changes.
		SetViewStar((viewPlanet != null) ? viewPlanet.star : ((viewStar != null) ? viewStar : GameMain.localStar));
		UIStarmapStar[] array = starUIs;
		for (int i = 0; i < array.Length; i++)
		{
			array[i]._Update();
		}
		if (planetUIs != null)
		{
			UIStarmapPlanet[] array2 = planetUIs;
			for (int i = 0; i < array2.Length; i++)
			{
				array2[i]._Update();
			}
		}
		// Every 160 frames the render texture is checked against the screen size, so resolution
		// changes are picked up.
		if (Time.frameCount % 160 == 0)
		{
			CheckOrCreateRTex();
		}
		if (Time.frameCount % 15 == 0)
		{
			cursorViewDisplayObject = null;
		}
		// Fades at 5 alpha per second; at 60 fps that is about 0.083 per frame, so a full fade
		// takes 0.2 s. The clamp absorbs overshoot.
		if (screenCanvas.alpha < targetAlpha)
		{
			screenCanvas.alpha += Time.deltaTime * 5f;
		}
		else if (screenCanvas.alpha > targetAlpha)
		{
			screenCanvas.alpha -= Time.deltaTime * 5f;
		}
		screenCanvas.alpha = Mathf.Clamp01(screenCanvas.alpha);
		// The canvas takes input only above alpha 0.3.
		screenCanvas.interactable = (screenCanvas.blocksRaycasts = screenCanvas.alpha > 0.3f);
		lockNorthButton.highlighted = lockNorth;
		lockRotationButton.highlighted = lockRotation;
		lockPositionButton.highlighted = lockPosition;
		// Rotation and position lock buttons are clickable only while an anchor is set.
		lockRotationButton.button.interactable = lockPosition;
		lockPositionButton.button.interactable = lockPosition;
		// The gizmo camera renders only when the canvas is essentially opaque.
		gizmoCamera.enabled = screenCanvas.alpha > 0.99f;
		Ray ray = gizmoCamera.ViewportPointToRay(gizmoCamera.ScreenToViewportPoint(Input.mousePosition));
		// Tests the mouse ray, up to length 5, against a sphere of radius 0.6 centred 0.65 above
		// the gizmo. A hit highlights the gizmo materials and lets the north button show its tip.
		if (Phys.RayCastSphere(ray.origin, ray.direction, 5f, gizmoTransform.position + new Vector3(0f, 0.65f, 0f), 0.6f, out RCHCPU _))
		{
			Material[] array3 = gizmoMats;
			for (int i = 0; i < array3.Length; i++)
			{
				array3[i].SetFloat("_Highlight", 1f);
			}
			mouseOnGizmo = true;
			northButton.tips.level = UIButton.TipLevel.Normal;
		}
		else
		{
			Material[] array3 = gizmoMats;
			for (int i = 0; i < array3.Length; i++)
			{
				array3[i].SetFloat("_Highlight", 0f);
			}
			mouseOnGizmo = false;
			northButton.tips.level = UIButton.TipLevel.Juicy;
			northButton.CloseTip();
		}
		// The N key resets north unless text input is in progress.
		if (Input.GetKeyDown(KeyCode.N) && !VFInput.inputing)
		{
			screenCameraController.SetNorth();
		}
		// Closes only when fully faded with a zero target, so FadeOut leads here after the fade
		// ends.
		if (screenCanvas.alpha == 0f && targetAlpha <= 0f)
		{
			_Close();
		}
		viewTargetStatic = viewTargetUPos;
	}

	protected override void _OnLateUpdate()
	{
		UIStarmapStar[] array = starUIs;
		for (int i = 0; i < array.Length; i++)
		{
			array[i]._LateUpdate();
		}
		if (planetUIs != null)
		{
			UIStarmapPlanet[] array2 = planetUIs;
			for (int i = 0; i < array2.Length; i++)
			{
				array2[i]._LateUpdate();
			}
		}
		if (isFullOpened)
		{
			modeEnterTime += Time.deltaTime;
			if (modeEnterTime > 6f && Time.frameCount % 60 == 0)
			{
				GameMain.history.RegFeatureKey(1000106);
			}
		}
		// Places the player marker at the player's offset from the view target, scaled to starmap
		// units. Scaling it by camera distance keeps its on-screen size steady.
		playerTrack.position = (Vector3)((GameMain.mainPlayer.uPosition - viewTargetUPos) * 0.00025);
		playerTrack.rotation = GameMain.mainPlayer.uRotation;
		playerTrack.localScale = Vector3.one * (screenCamera.transform.position - playerTrack.position).magnitude;
		Vector2 anchoredPosition = Vector2.zero;
		bool flag = WorldPointIntoScreen(playerTrack.position, out anchoredPosition);
		// Moves the name label 35 px right, or left when x > 600, and 19 px down, or up when y <
		// -350. It is then rounded to whole pixels.
		anchoredPosition.x += ((anchoredPosition.x > 600f) ? (-35) : 35);
		anchoredPosition.y += ((anchoredPosition.y < -350f) ? 19 : (-19));
		anchoredPosition.x = Mathf.Round(anchoredPosition.x);
		anchoredPosition.y = Mathf.Round(anchoredPosition.y);
		playerNameText.rectTransform.anchoredPosition = anchoredPosition;
		// The label is hidden when the player is behind the camera or the conversion fails.
		playerNameText.gameObject.SetActive(flag);
		// Puts the grid at the starmap position of the universe origin.
		starmapBaseGrid.transform.position = (Vector3)(-viewTargetUPos * 0.00025);
		// The grid is hidden closer than 15000, and its alpha ramps to 0.3 over the next 10000.
		// For example, dist 20000 gives 0.5 × 0.3 = 0.15.
		if (screenCameraController.dist < 15000.0)
		{
			starmapBaseGrid.gameObject.SetActive(value: false);
		}
		else
		{
			starmapBaseGrid.gameObject.SetActive(value: true);
			float value = Mathf.Clamp01((float)(screenCameraController.dist - 15000.0) / 10000f) * 0.3f;
			starmapBaseGrid.material.SetFloat("_AlphaMultiplier", value);
		}
		gizmoCamera.transform.localRotation = screenCamera.transform.localRotation;
		// The gizmo camera copies the main camera's rotation and sits 3 units back and 0.35 up, so
		// the gizmo mirrors the view orientation.
		gizmoCamera.transform.localPosition = gizmoCamera.transform.forward * -3f + new Vector3(0f, 0.35f, 0f);
		// UI scale: height below 900 scales down proportionally, exactly 2160 uses 2, above 1280
		// uses height/1280, and anything else uses 1. For example, at height 1440 the scale is
		// 1.125, giving a 144 px viewport 198 px from the right edge.
		float num = 1f;
		if (Screen.height < 900)
		{
			num = (float)Screen.height / 900f;
		}
		else if (Screen.height == 2160)
		{
			num = 2f;
		}
		else if (Screen.height > 1280)
		{
			num = (float)Screen.height / 1280f;
		}
		gizmoCamera.pixelRect = new Rect(Mathf.Round((float)Screen.width - 176f * num), Mathf.Round((float)Screen.height - 140f * num), Mathf.Round(128f * num), Mathf.Round(128f * num));
		// Draws the viewed system's Dyson sphere only when that sphere exists and its render place
		// is the starmap.
		if (viewStarSystem != null)
		{
			DysonSphere dysonSphere = GameMain.data.dysonSpheres[viewStarSystem.index];
			if (dysonSphere != null && DysonSphere.renderPlace == ERenderPlace.Starmap)
			{
				dysonSphere.DrawModel();
			}
		}
	}

	/// <summary>
	/// Resets both hover results each call, so a frame without a match clears the hover.
	/// </summary>
	private void MouseHoverCheck()
	{
		mouseHoverPlanet = null;
		mouseHoverStar = null;
		Ray ray = screenCamera.ScreenPointToRay(Input.mousePosition);
		// Physics ray up to 300 units against mask 1048576, which is layer 20 only. An exact hit
		// is matched against the star objects and planet renderers.
		Physics.Raycast(ray, out var hitInfo, 300f, 1048576);
		GameObject gameObject = ((hitInfo.collider != null) ? hitInfo.collider.gameObject : null);
		if (gameObject != null)
		{
			for (int i = 0; i < starUIs.Length; i++)
			{
				if (starUIs[i].starObject.gameObject == gameObject)
				{
					mouseHoverStar = starUIs[i];
					break;
				}
			}
			for (int j = 0; planetUIs != null && j < planetUIs.Length; j++)
			{
				if (planetUIs[j].planetRenderer.gameObject == gameObject)
				{
					mouseHoverPlanet = planetUIs[j];
					break;
				}
			}
		}
		else
		{
			// Without a collider hit, it falls back to the nearest projected point within a
			// squared pixel distance of 600, about 24.5 px. Points with depth below 0.1 are
			// skipped.
			Vector3 mousePosition = Input.mousePosition;
			mousePosition.z = 0f;
			float num = 600f;
			for (int k = 0; k < starUIs.Length; k++)
			{
				Vector3 position = starUIs[k].starObject.transform.localPosition;
				Vector3 vector = screenCamera.WorldToScreenPoint(position);
				if (!(vector.z < 0.1))
				{
					vector.z = 0f;
					float sqrMagnitude = (vector - mousePosition).sqrMagnitude;
					if (sqrMagnitude < num)
					{
						num = sqrMagnitude;
						mouseHoverStar = starUIs[k];
					}
				}
			}
			// Planets get twice the best star distance, capped at 600, and a planet win clears the
			// star. For example, a star at 10 px (100 squared) gives planets a threshold of 200,
			// about 14 px.
			num *= 2f;
			if (num > 600f)
			{
				num = 600f;
			}
			for (int l = 0; planetUIs != null && l < planetUIs.Length; l++)
			{
				Vector3 position2 = planetUIs[l].planetRenderer.transform.localPosition;
				Vector3 vector2 = screenCamera.WorldToScreenPoint(position2);
				if (!(vector2.z < 0.1))
				{
					vector2.z = 0f;
					float sqrMagnitude2 = (vector2 - mousePosition).sqrMagnitude;
					if (sqrMagnitude2 < num)
					{
						num = sqrMagnitude2;
						mouseHoverPlanet = planetUIs[l];
						mouseHoverStar = null;
					}
				}
			}
		}
		UpdateCursorView();
	}

	/// <summary>
	/// A hovered planet takes priority over a star, and the box appears only when the widget
	/// reports a projected screen position.
	/// </summary>
	private void UpdateCursorView()
	{
		bool active = false;
		if (mouseHoverPlanet != null && mouseHoverPlanet.projected)
		{
			active = true;
			cursorViewTrans.anchoredPosition = mouseHoverPlanet.projectedCoord;
			if (cursorViewDisplayObject != mouseHoverPlanet)
			{
				PlanetData planet = mouseHoverPlanet.planet;
				string text = string.Empty;
				// Adds a coloured singularity note when the planet has a singularity or orbits
				// another body.
				if (planet.singularity > EPlanetSingularity.None || planet.orbitAround > 0)
				{
					text = "<color=\"#FD965EC0\">" + planet.singularityString + "</color>";
				}
				string text2 = string.Format(StringTranslate.Translate("行星类型") + "\r\n", planet.typeString, text);
				string text3 = string.Empty;
				Player mainPlayer = GameMain.mainPlayer;
				// Distance is to the surface minus another 50. Under 50 it uses a fixed phrase
				// chosen by whether the planet is a gas type.
				double num = (planet.uPosition - mainPlayer.uPosition).magnitude - planet.realRadius - 50.0;
				if (num < 50.0)
				{
					text3 = string.Format((planet.type != EPlanetType.Gas) ? StringTranslate.Translate("已登陆") : StringTranslate.Translate("已靠近"));
				}
				else if (num < 5000.0)
				{
					text3 = string.Format(StringTranslate.Translate("距离米"), num);
				}
				else if (num < 2400000.0)
				{
					text3 = string.Format(StringTranslate.Translate("距离日距"), num / 40000.0);
				}
				else
				{
					text3 = string.Format(StringTranslate.Translate("距离光年"), num / 2400000.0);
				}
				string text4 = string.Empty;
				// Below thruster level 2 the divisor 0.0001 makes the time enormous, which lands
				// in the engine branches. For example, 10000 / 0.0001 = 1e8 s, so the engine
				// message is shown with argument 2.
				double num2 = 0.0001;
				if (mainPlayer.mecha.thrusterLevel >= 2)
				{
					num2 = mainPlayer.mecha.maxSailSpeed;
				}
				if (mainPlayer.mecha.thrusterLevel >= 3)
				{
					num2 = (double)mainPlayer.mecha.maxWarpSpeed;
				}
				float num3 = (float)(num / num2);
				// On a planet, up to 20 s is added based on altitude: 0 adds 20, 400 adds 10, and
				// 800 or more adds 0.
				if (mainPlayer.planetId != 0)
				{
					float num4 = mainPlayer.position.magnitude - mainPlayer.planetData.realRadius;
					num3 += Mathf.Clamp01((800f - num4) / 800f) * 20f;
				}
				// Splits seconds into hours, minutes within the hour and seconds; 3725 s gives 1,
				// 2 and 5.
				int num5 = (int)num3 / 3600;
				int num6 = (int)num3 / 60 % 60;
				int num7 = (int)num3 % 60;
				// Travel time is shown only beyond 900 for planets (5000 for stars). The branches
				// cover under 60 s, 600 s, 3600 s and 720000 s; longer times fall back to the
				// engine message with 2 within 2400000 distance, else 4.
				if (num > 900.0)
				{
					if (num3 < 60f)
					{
						text4 = text4 + string.Format(StringTranslate.Translate("最快秒"), num7);
					}
					else if (num3 < 600f)
					{
						text4 = text4 + string.Format(StringTranslate.Translate("最快分秒"), num6, num7);
					}
					else if (num3 < 3600f)
					{
						text4 = text4 + string.Format(StringTranslate.Translate("最快分钟"), num6);
					}
					else if (num3 < 720000f)
					{
						text4 = text4 + string.Format(StringTranslate.Translate("最快小时"), num5, num6);
					}
					else if (num < 2400000.0)
					{
						text4 = text4 + string.Format(StringTranslate.Translate("需要驱动引擎"), 2);
					}
					else
					{
						text4 = text4 + string.Format(StringTranslate.Translate("需要驱动引擎"), 4);
					}
				}
				cursorViewText.text = text2 + text3 + text4;
				// The box is sized to half the text's preferred size plus 44 × 14 padding.
				cursorViewTrans.sizeDelta = new Vector2(cursorViewText.preferredWidth * 0.5f + 44f, cursorViewText.preferredHeight * 0.5f + 14f);
				cursorViewDisplayObject = mouseHoverPlanet;
			}
		}
		else if (mouseHoverStar != null && mouseHoverStar.projected)
		{
			active = true;
			cursorViewTrans.anchoredPosition = mouseHoverStar.projectedCoord;
			if (cursorViewDisplayObject != mouseHoverStar)
			{
				string text5 = string.Empty;
				string text7 = string.Empty;
				string text6 = string.Empty;
				StarData star = mouseHoverStar.star;
				text5 = star.typeString + "\r\n";
				Player mainPlayer2 = GameMain.mainPlayer;
				// Star distance subtracts the physics radius and another 100.
				double num8 = (star.uPosition - mainPlayer2.uPosition).magnitude - star.physicsRadius - 100.0;
				if (num8 < 50.0)
				{
					text7 = string.Format(StringTranslate.Translate("已靠近"));
				}
				else if (num8 < 5000.0)
				{
					text7 = string.Format(StringTranslate.Translate("距离米"), num8);
				}
				else if (num8 < 2400000.0)
				{
					text7 = string.Format(StringTranslate.Translate("距离日距"), num8 / 40000.0);
				}
				else
				{
					text7 = string.Format(StringTranslate.Translate("距离光年"), num8 / 2400000.0);
				}
				double num9 = 0.0001;
				if (mainPlayer2.mecha.thrusterLevel >= 2)
				{
					num9 = mainPlayer2.mecha.maxSailSpeed;
				}
				if (mainPlayer2.mecha.thrusterLevel >= 3)
				{
					num9 = mainPlayer2.mecha.maxWarpSpeed;
				}
				float num10 = (float)(num8 / num9);
				if (mainPlayer2.planetId != 0)
				{
					float num11 = mainPlayer2.position.magnitude - mainPlayer2.planetData.realRadius;
					num10 += Mathf.Clamp01((800f - num11) / 800f) * 20f;
				}
				int num12 = (int)num10 / 3600;
				int num13 = (int)num10 / 60 % 60;
				int num14 = (int)num10 % 60;
				if (num8 > 5000.0)
				{
					if (num10 < 60f)
					{
						text6 = text6 + string.Format(StringTranslate.Translate("最快秒"), num14);
					}
					else if (num10 < 600f)
					{
						text6 = text6 + string.Format(StringTranslate.Translate("最快分秒"), num13, num14);
					}
					else if (num10 < 3600f)
					{
						text6 = text6 + string.Format(StringTranslate.Translate("最快分钟"), num13);
					}
					else if (num10 < 720000f)
					{
						// For stars the hours-and-minutes case uses a separate translation key.
						text6 = text6 + string.Format(StringTranslate.Translate("需要驱动引擎4"), num12, num13);
					}
					else if (num8 < 2400000.0)
					{
						text6 = text6 + string.Format(StringTranslate.Translate("需要驱动引擎"), 2);
					}
					else
					{
						text6 = text6 + string.Format(StringTranslate.Translate("需要驱动引擎"), 4);
					}
				}
				cursorViewText.text = text5 + text7 + text6;
				cursorViewTrans.sizeDelta = new Vector2(cursorViewText.preferredWidth * 0.5f + 44f, cursorViewText.preferredHeight * 0.5f + 14f);
				cursorViewDisplayObject = mouseHoverStar;
			}
		}
		// Hides the box when neither hover result is projected.
		cursorViewTrans.gameObject.SetActive(active);
	}

	public void FadeIn()
	{
		// FadeIn reopens the window, while FadeOut only lowers the target so update fades and then
		// closes.
		_Open();
	}

	public void FadeOut()
	{
		targetAlpha = 0f;
	}

	public void CheckOrCreateRTex()
	{
		// Rebuilds the texture when it is missing or differs from the screen size. The old one is
		// released and destroyed first, and the new one has a 24-bit depth buffer, half-float ARGB
		// and 4× MSAA.
		if (starmapRT == null || starmapRT.width != Screen.width || starmapRT.height != Screen.height)
		{
			if (starmapRT != null)
			{
				starmapRT.Release();
				UnityEngine.Object.Destroy(starmapRT);
			}
			starmapRT = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGBHalf);
			starmapRT.antiAliasing = 4;
			starmapRT.Create();
			screenCamera.targetTexture = starmapRT;
			if (screenImage != null)
			{
				screenImage.texture = starmapRT;
			}
			// The screen camera renders only when the texture was actually created.
			screenCamera.enabled = starmapRT != null && starmapRT.IsCreated();
		}
	}

	public void ReleaseRTex()
	{
		if (starmapRT != null)
		{
			starmapRT.Release();
			UnityEngine.Object.Destroy(starmapRT);
			starmapRT = null;
		}
	}

	private void CreateAllStarUIs()
	{
		for (int i = 0; i < galaxy.starCount; i++)
		{
			StarData star = galaxy.stars[i];
			// Each star widget is cloned next to the prefab under its parent, then created and
			// bound to its star.
			starUIs[i] = UnityEngine.Object.Instantiate(starUIPrefab, starUIPrefab.transform.parent);
			starUIs[i]._Create();
			starUIs[i]._Init(star);
		}
	}

	public void SetViewStar(StarData star, bool forceRefresh = false)
	{
		// While inactive the target is forced to null, so planet widgets are always recycled when
		// hidden.
		if (!active)
		{
			star = null;
		}
		// forceRefresh rebuilds the widgets even when the system is unchanged.
		if (viewStarSystem != star || forceRefresh)
		{
			RecycleCurrentPlanetUIs();
			if (star != null)
			{
				planetUIs = new UIStarmapPlanet[star.planetCount];
				for (int i = 0; i < star.planetCount; i++)
				{
					PlanetData planet = star.planets[i];
					// Reuses pooled widgets from the end of the list, otherwise instantiates and
					// creates new ones. Both paths are then initialised and opened.
					if (planetUIPool.Count > 0)
					{
						planetUIs[i] = planetUIPool[planetUIPool.Count - 1];
						planetUIPool.RemoveAt(planetUIPool.Count - 1);
					}
					else
					{
						planetUIs[i] = UnityEngine.Object.Instantiate(planetUIPrefab, planetUIPrefab.transform.parent);
						planetUIs[i]._Create();
					}
					planetUIs[i]._Init(planet);
					planetUIs[i]._Open();
				}
			}
			viewStarSystem = star;
		}
	}

	private void RecycleCurrentPlanetUIs()
	{
		// Clearing the viewed system guarantees the next SetViewStar call rebuilds. Widgets are
		// freed before pooling, and null entries are skipped.
		viewStarSystem = null;
		if (planetUIs != null)
		{
			UIStarmapPlanet[] array = planetUIs;
			foreach (UIStarmapPlanet uIStarmapPlanet in array)
			{
				if (uIStarmapPlanet != null)
				{
					uIStarmapPlanet._Free();
					planetUIPool.Add(uIStarmapPlanet);
				}
			}
		}
		planetUIs = null;
	}

	private void DestroyAllStarUIs()
	{
		// Recycling first moves live planet widgets into the pool so they are destroyed with it.
		// The pool ends up null, so init must recreate it before SetViewStar runs.
		RecycleCurrentPlanetUIs();
		foreach (UIStarmapPlanet item in planetUIPool)
		{
			if (item != null)
			{
				item._Destroy();
			}
		}
		planetUIPool.Clear();
		planetUIPool = null;
		UIStarmapStar[] array = starUIs;
		foreach (UIStarmapStar uIStarmapStar in array)
		{
			if (uIStarmapStar != null)
			{
				uIStarmapStar._Destroy();
			}
		}
		starUIs = null;
	}

	public void OnScreenClick(BaseEventData evtData)
	{
		if (!(evtData is PointerEventData pointerEventData))
		{
			return;
		}
		// Left and right clicks both select, and a hovered planet wins over a star.
		if (pointerEventData.button == PointerEventData.InputButton.Left || pointerEventData.button == PointerEventData.InputButton.Right)
		{
			if (mouseHoverPlanet != null)
			{
				OnPlanetClick(mouseHoverPlanet);
			}
			else if (mouseHoverStar != null)
			{
				OnStarClick(mouseHoverStar);
			}
		}
	}

	public void OnPlanetClick(UIStarmapPlanet planet)
	{
		if (viewPlanet != planet.planet)
		{
			// Retargets only when a different planet is chosen, with fixed arguments 0.5 and 2.0.
			screenCameraController.SetViewTarget(planet.planet, null, null, VectorLF3.zero, 0.5, 2.0, true, false);
		}
	}

	public void OnStarClick(UIStarmapStar star)
	{
		if (viewStar != star.star)
		{
			// Both distance arguments scale with the star's physics radius and kScaleFactor. The
			// second uses (0.4 × radius)^-0.4 × 3; for radius 1 that is about 1.443 × 3 ≈ 4.33
			// physics radii.
			screenCameraController.SetViewTarget(null, star.star, null, VectorLF3.zero, star.star.physicsRadius * 0.9f * kScaleFactor, star.star.physicsRadius * Mathf.Pow(star.star.radius * 0.4f, -0.4f) * 3f * kScaleFactor, true, false);
		}
	}

	public void OnNorthButtonClick()
	{
		// Acts only when the update's sphere test found the pointer over the gizmo.
		if (mouseOnGizmo)
		{
			screenCameraController.SetNorth();
		}
	}

	public void OnLockNorthButtonClick()
	{
		lockNorth = !lockNorth;
	}

	public void OnLockRotationButtonClick()
	{
		// Rotation lock can be turned on only while anchored; otherwise it is forced off.
		if (lockPosition)
		{
			screenCameraController.SetRotationLock(!lockRotation);
		}
		else
		{
			screenCameraController.SetRotationLock(false);
		}
	}

	public void OnLockPositionButtonClick()
	{
		screenCameraController.DisablePositionLock();
	}

	public void OnQuitButtonClick()
	{
		FadeOut();
	}

	public bool WorldPointIntoScreen(Vector3 worldPoint, out Vector2 anchoredPosition)
	{
		// Points behind the camera give false and zero. Otherwise the point is converted into this
		// transform's rect.
		Vector3 screenPoint = screenCamera.WorldToScreenPoint(worldPoint);
		if (screenPoint.z < 0f)
		{
			anchoredPosition = Vector2.zero;
			return false;
		}
		return UIRoot.ScreenPointIntoRect(screenPoint, base.transform as RectTransform, out anchoredPosition);
	}
}
