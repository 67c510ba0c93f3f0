/*
 * Shows one planet in the star map: a cloned prefab holds the planet mesh and a 60-point orbit
 * circle, and a UI text shows the planet's name. _OnCreate builds the clone and the orbit points,
 * _OnInit binds a PlanetData and makes per-planet materials, and _OnFree undoes that binding. Each
 * _OnLateUpdate moves the orbit and mesh relative to the star map's view target at a 0.00025
 * scale. It then decides whether the name label is shown, from screen projection, hover or history
 * feature keys, camera distance and a raycast occlusion test.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIStarmapPlanet : ManualBehaviour
{
	protected override void _OnCreate()
	{
		this.relatedObject = UnityEngine.Object.Instantiate<GameObject>(this.objPrefab, this.objPrefab.transform.parent);
		this.planetRenderer = this.relatedObject.GetComponentInChildren<MeshRenderer>(true);
		this.orbitRenderer = this.relatedObject.GetComponentInChildren<LineRenderer>(true);
		// The orbit material is instanced so that the per-planet _Radius and _Stencil values set
		// later do not leak into other planets sharing the prefab material; _OnDestroy destroys
		// this copy.
		this.orbitMat = UnityEngine.Object.Instantiate<Material>(this.orbitRenderer.sharedMaterial);
		this.orbitRenderer.sharedMaterial = this.orbitMat;
		if (this.orbitRenderer.positionCount != 60)
		{
			this.orbitRenderer.positionCount = 60;
		}
		for (int i = 0; i < 60; i++)
		{
			// Points are spaced 6 degrees apart on a unit circle in the XZ plane; for example, i =
			// 15 gives 90 degrees, the point (0, 0, 1). The last point is at 354 degrees.
			float f = (float)i * 0.017453292f * 6f;
			Vector3 position = new Vector3(Mathf.Cos(f), 0f, Mathf.Sin(f));
			this.orbitRenderer.SetPosition(i, position);
		}
	}

	protected override void _OnDestroy()
	{
		UnityEngine.Object.Destroy(this.relatedObject);
		UnityEngine.Object.Destroy(this.orbitMat);
	}

	protected override bool _OnInit()
	{
		this.planet = (this.data as PlanetData);
		if (this.planet == null)
		{
			return false;
		}
		// Keeps the prefab's material so that _OnFree can put it back before destroying the
		// instanced planetMat.
		this._defMat = this.planetRenderer.sharedMaterial;
		ThemeProto themeProto = LDB.themes.Select(this.planet.theme);
		if (themeProto != null && themeProto.thumbMat != null)
		{
			this.planetMat = UnityEngine.Object.Instantiate<Material>(themeProto.thumbMat);
		}
		else
		{
			this.planetMat = UnityEngine.Object.Instantiate<Material>(this.planetRenderer.sharedMaterial);
		}
		this.planetRenderer.sharedMaterial = this.planetMat;
		// A moon (orbitAroundPlanet set) gets a fixed 0.1 line width; a planet orbiting its star
		// gets 0.7 times the star's orbitScaler.
		this.orbitRenderer.widthMultiplier = ((this.planet.orbitAroundPlanet == null) ? (0.7f * this.planet.star.orbitScaler) : 0.1f);
		// Diameter at view scale; for example, a realRadius of 200 gives 200 * 2 * 0.00025 = 0.1.
		this.planetRenderer.transform.localScale = Vector3.one * (float)(this.planet.realRadius * 2f * 0.00025);
		// The orbit points lie on a unit circle, so this scale makes the drawn radius orbitRadius
		// * 10, the same value passed to the shader as _Radius.
		this.orbitRenderer.transform.localScale = Vector3.one * (float)(this.planet.orbitRadius * 10.0);
		this.orbitMat.SetFloat("_Radius", this.planet.orbitRadius * 10f);
		// Each planet gets its own stencil value, offset by 101 from its index.
		this.orbitMat.SetInt("_Stencil", this.planet.index + 101);
		this.nameText.text = this.planet.displayName;
		return true;
	}

	protected override void _OnFree()
	{
		this.planet = null;
		this.gameHistory = null;
		this.nameText.text = string.Empty;
		this.planetRenderer.sharedMaterial = this._defMat;
		UnityEngine.Object.Destroy(this.planetMat);
	}

	protected override void _OnOpen()
	{
		this.relatedObject.SetActive(true);
		// The history is captured on open and read in _OnLateUpdate, so the view must be opened
		// before late updates run.
		this.gameHistory = GameMain.history;
	}

	protected override void _OnClose()
	{
		this.relatedObject.SetActive(false);
	}

	protected override void _OnUpdate()
	{
	}

	protected override void _OnLateUpdate()
	{
		Vector3 vector = Vector3.zero;
		if (this.planet.orbitAroundPlanet != null)
		{
			// A moon's orbit is centred on its parent planet; a planet's orbit on its star. Both
			// are taken relative to the view target and scaled by 0.00025.
			vector = (Vector3)((this.planet.orbitAroundPlanet.uPosition - this.starmap.viewTargetUPos) * 0.00025);
		}
		else
		{
			vector = (Vector3)((this.planet.star.uPosition - this.starmap.viewTargetUPos) * 0.00025);
		}
		// The orbit's tilt is combined with a Y rotation by the negative current orbit phase, so
		// the circle turns with the planet.
		Quaternion quaternion = this.planet.runtimeOrbitRotation * Quaternion.Euler(0f, -this.planet.runtimeOrbitPhase, 0f);
		this.orbitRenderer.transform.localPosition = vector;
		this.orbitRenderer.transform.localRotation = quaternion;
		this.orbitMat.SetVector("_Position", new Vector4(vector.x, vector.y, vector.z, 1f));
		this.orbitMat.SetVector("_Rotation", new Vector4(quaternion.x, quaternion.y, quaternion.z, quaternion.w));
		this.planetMat.SetVector("_SunDir", (Vector3)((this.planet.star.uPosition - this.planet.uPosition) * 0.00025).normalized);
		this.planetMat.SetVector("_Rotation", new Vector4(this.planet.runtimeRotation.x, this.planet.runtimeRotation.y, this.planet.runtimeRotation.z, this.planet.runtimeRotation.w));
		this.planetMat.SetTexture("_HeightMap", this.planet.heightmap);
		this.planetRenderer.transform.localPosition = (Vector3)((this.planet.uPosition - this.starmap.viewTargetUPos) * 0.00025);
		this.planetRenderer.transform.localRotation = this.planet.runtimeRotation;
		Vector2 projectionWorldPoint = Vector2.zero;
		bool flag = this.starmap.WorldPointIntoScreen(this.planetRenderer.transform.position, out projectionWorldPoint);
		// The label can show only if the planet projects onto the screen, and also the mouse
		// hovers it or the history holds one of the two feature keys checked here.
		flag = (flag && (this.starmap.mouseHoverPlanet == this || this.gameHistory.HasFeatureKey(1001001) || this.gameHistory.HasFeatureKey(1020000 + this.planet.id)));
		if (flag)
		{
			float magnitude = (this.starmap.screenCamera.transform.position - this.planetRenderer.transform.position).magnitude;
			// This is the ratio of camera distance to the planet's diameter, at least 1. It
			// shrinks the label's x offset as the planet gets larger on screen: a distance of 10
			// with scale 0.1 gives 100, so the offset is 5 + 4.2 = 9.2.
			float value = Mathf.Max(1f, magnitude / this.planetRenderer.transform.localScale.x);
			if (magnitude > 200f)
			{
				flag = false;
			}
			if (flag)
			{
				Ray ray = this.starmap.screenCamera.ScreenPointToRay(this.starmap.screenCamera.WorldToScreenPoint(this.planetRenderer.transform.position));
				RaycastHit raycastHit;
				// A ray from the camera through the planet's screen point; if the first collider
				// hit within 100 units is not this planet's mesh, the planet counts as hidden
				// behind it.
				if (Physics.Raycast(ray, out raycastHit, 100f, 1048576, QueryTriggerInteraction.Ignore) && raycastHit.collider.gameObject != this.planetRenderer.gameObject)
				{
					flag = false;
				}
			}
			// projectedCoord keeps the unshifted screen point. It is updated even when the
			// distance or occlusion test has just cleared flag.
			this.projectedCoord = projectionWorldPoint;
			projectionWorldPoint.x += 5f + 420f / value;
			projectionWorldPoint.y += 6f;
			this.nameText.rectTransform.anchoredPosition = projectionWorldPoint;
		}
		// projected is public so other star-map code can read whether this planet's label is
		// showing this frame.
		this.projected = flag;
		this.nameText.gameObject.SetActive(flag);
	}

	public UIStarmap starmap;

	[SerializeField]
	private GameObject objPrefab;

	[SerializeField]
	private Text nameText;

	[NonSerialized]
	public GameObject relatedObject;

	public PlanetData planet;

	private GameHistoryData gameHistory;

	public Renderer planetRenderer;

	private LineRenderer orbitRenderer;

	private Material planetMat;

	private Material orbitMat;

	private Material _defMat;

	public Vector2 projectedCoord;

	public bool projected;
}
