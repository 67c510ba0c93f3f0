/*
 * Draws an animated ring at a point, and keeps a shared list of instances that are reused once
 * their object is inactive. Create sets texture, position and radius on a free or new instance;
 * Open activates it, and each Update scales it, fades its alpha and optionally spins it. Close
 * starts a timed fade-out that deactivates the object when it ends, and OnDisable then calls
 * Reset, so a pooled circle returns to default settings before Create hands it out again. Each
 * instance owns a cloned material, made in Start and destroyed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class CircleGizmo : GizmoBase
{
	private static List<CircleGizmo> pool;

	public Renderer circleRenderer;

	private Material circleMaterial;

	public Color color = Color.white;

	public float multiplier = 1f;

	public float alphaMultiplier = 1f;

	public bool autoRefresh;

	public int textureIndex;

	public float radius = 0.5f;

	public float fadeInScale = 1f;

	public float fadeInTime = 0.1f;

	public float fadeInFalloff = 0.5f;

	public bool spherical = true;

	public float rotateSpeed;

	public float fadeOutTime = 0.1f;

	public float fadeOutScale = 1.5f;

	public float fadeOutFalloff = 0.5f;

	public float percent = 1f;

	public Vector3 position;

	/// <summary>
	/// Seconds since the circle was last enabled; drives the fade-in and the spin.
	/// </summary>
	private float time;

	/// <summary>
	/// Seconds into the fade-out; it only counts up after Close.
	/// </summary>
	private float destroyTime;

	private bool closed;

	/// <summary>
	/// Reused circles need no Reset here, because OnDisable restored the defaults when they were
	/// deactivated. The circle is not activated; callers set any extra fields and then call Open.
	/// </summary>
	public static CircleGizmo Create(int texId, Vector3 position, float radius)
	{
		if (pool == null)
		{
			pool = new List<CircleGizmo>(20);
		}
		for (int i = 0; i < pool.Count; i++)
		{
			if (pool[i] != null && !pool[i].gameObject.activeSelf)
			{
				pool[i].transform.position = Vector3.zero;
				pool[i].textureIndex = texId;
				pool[i].position = position;
				pool[i].radius = radius;
				return pool[i];
			}
		}
		CircleGizmo circleGizmo = Object.Instantiate(Configs.builtin.circleGizmoPrefab, GameGizmo.gizmoGroup);
		circleGizmo.Reset();
		circleGizmo.transform.position = Vector3.zero;
		circleGizmo.textureIndex = texId;
		circleGizmo.position = position;
		circleGizmo.radius = radius;
		for (int j = 0; j < pool.Count; j++)
		{
			if (pool[j] == null)
			{
				pool[j] = circleGizmo;
				return circleGizmo;
			}
		}
		pool.Add(circleGizmo);
		return circleGizmo;
	}

	public override void Open()
	{
		base.gameObject.SetActive(value: true);
		closed = false;
	}

	/// <summary>
	/// destroyTime starts at the unfinished share of the fade-in times fadeOutTime, so closing
	/// early skips part of the fade-out. With fadeInTime 0.2, time 0.05 and fadeOutTime 0.2,
	/// progress is 0.25, destroyTime starts at 0.15 and 0.05 s of fade-out remain. With fadeOutTime
	/// 0 the object is deactivated at once.
	/// </summary>
	public override void Close()
	{
		if (fadeOutTime == 0f)
		{
			base.gameObject.SetActive(value: false);
		}
		closed = true;
		destroyTime = (1f - Mathf.Clamp01((fadeInTime > 0f) ? (time / fadeInTime) : 0f)) * fadeOutTime;
	}

	public override void Reset()
	{
		base.Reset();
		autoRefresh = false;
		textureIndex = 0;
		color = Color.white;
		multiplier = 1f;
		alphaMultiplier = 1f;
		radius = 0.5f;
		fadeInScale = 1f;
		fadeInTime = 0.1f;
		fadeInFalloff = 0.5f;
		spherical = true;
		rotateSpeed = 0f;
		fadeOutTime = 0.1f;
		fadeOutScale = 1.5f;
		fadeOutFalloff = 0.5f;
		percent = 1f;
		position = Vector3.zero;
	}

	private void Start()
	{
		// Cloned per instance so tint and alpha changes stay local; OnDestroy destroys the clone.
		circleMaterial = Object.Instantiate(Configs.builtin.circleGizmoMat);
		if (circleRenderer == null)
		{
			circleRenderer = GetComponent<MeshRenderer>();
		}
		circleRenderer.sharedMaterial = circleMaterial;
		circleRenderer.shadowCastingMode = ShadowCastingMode.Off;
		circleRenderer.receiveShadows = false;
		circleRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
		time = 0f;
		destroyTime = 0f;
		RefreshGeometry();
		RefreshMaterial();
		RefreshRotation();
	}

	private void OnEnable()
	{
		time = 0f;
		destroyTime = 0f;
		// On first activation OnEnable runs before Start, when no material exists yet; Start does
		// the refresh in that case.
		if (!(circleMaterial == null))
		{
			RefreshGeometry();
			RefreshMaterial();
			RefreshRotation();
		}
	}

	private void OnDisable()
	{
		Reset();
	}

	private void OnDestroy()
	{
		if ((bool)circleMaterial)
		{
			Object.Destroy(circleMaterial);
			circleMaterial = null;
		}
	}

	private void Update()
	{
		if (autoRefresh)
		{
			RefreshGeometry();
			RefreshMaterial();
		}
		// time grows after Animate and the rotation refresh, so the first frame uses time 0.
		Animate();
		if (rotateSpeed != 0f)
		{
			RefreshRotation();
		}
		time += Time.deltaTime;
	}

	public void RefreshRotation()
	{
		if (spherical)
		{
			// The 90 degree turn about x is applied after the spin. In the flat case the spin is
			// time * rotateSpeed degrees about y, so a rotateSpeed of 60 makes one turn in 6
			// seconds.
			base.transform.localRotation = Maths.SphericalRotation(position, time * rotateSpeed) * Quaternion.Euler(90f, 0f, 0f);
		}
		else
		{
			base.transform.localRotation = Quaternion.Euler(0f, time * rotateSpeed, 0f) * Quaternion.Euler(90f, 0f, 0f);
		}
	}

	public void RefreshGeometry()
	{
		if (spherical)
		{
			// A spherical circle faces outward along its position, measured from the world origin.
			base.transform.forward = position.normalized;
			base.transform.position = position;
		}
		else
		{
			base.transform.forward = Vector3.up;
			base.transform.position = position;
		}
	}

	/// <summary>
	/// Scale is the diameter, radius * 2. During fade-in the radius eases from fadeInScale * radius
	/// to radius, and fadeInFalloff shapes the curve.
	/// </summary>
	public void Animate()
	{
		if (fadeInScale != 1f)
		{
			if (time < fadeInTime)
			{
				float num = Mathf.Lerp(fadeInScale * radius, radius, Mathf.Pow(time / fadeInTime, fadeInFalloff));
				base.transform.localScale = new Vector3(num * 2f, num * 2f, num * 2f);
			}
			else
			{
				base.transform.localScale = new Vector3(radius * 2f, radius * 2f, radius * 2f);
			}
		}
		else
		{
			base.transform.localScale = new Vector3(radius * 2f, radius * 2f, radius * 2f);
		}
		// The alpha factor is the square of fade-out remaining times fade-in progress: halfway
		// through the fade-in and not closed, it is 0.5 squared, or 0.25.
		float num2 = Mathf.Pow(((fadeOutTime > 0f) ? Mathf.Clamp01((fadeOutTime - destroyTime) / fadeOutTime) : 1f) * ((fadeInTime > 0f) ? Mathf.Clamp01(time / fadeInTime) : 1f), 2f);
		// While closed, the scale grows from radius toward fadeOutScale * radius and overrides the
		// fade-in scale; the object deactivates once destroyTime passes fadeOutTime.
		if (closed)
		{
			if (fadeOutScale != 1f)
			{
				float num3 = Mathf.Lerp(radius, fadeOutScale * radius, Mathf.Pow(destroyTime / fadeOutTime, fadeOutFalloff));
				base.transform.localScale = new Vector3(num3 * 2f, num3 * 2f, num3 * 2f);
			}
			destroyTime += Time.deltaTime;
			if (destroyTime > fadeOutTime)
			{
				base.gameObject.SetActive(value: false);
			}
		}
		circleMaterial.SetFloat("_AlphaMultiplier", alphaMultiplier * num2);
		circleMaterial.SetFloat("_Percent", percent);
	}

	public void RefreshMaterial()
	{
		// textureIndex must be a valid index into Configs.builtin.circleTextures.
		circleMaterial.mainTexture = Configs.builtin.circleTextures[textureIndex];
		circleMaterial.SetColor("_TintColor", color);
		circleMaterial.SetFloat("_Multiplier", multiplier);
		circleMaterial.SetFloat("_AlphaMultiplier", alphaMultiplier);
	}
}
