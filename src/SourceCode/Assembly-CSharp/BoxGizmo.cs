/*
 * A pooled box gizmo that fades in and out by animating its scale and per-instance material values
 * each frame. Create reuses an inactive pooled instance or instantiates the prefab, positions it
 * and returns it without activating it; callers then use Open to show it and Close to begin the
 * fade-out. Update drives Animate, which deactivates the object once the fade-out ends, and
 * OnDisable then calls Reset so the instance is back at defaults for the next Create.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;

public class BoxGizmo : GizmoBase
{
	/// <summary>
	/// The transform sits at position plus the rotated center, so the center offset follows the
	/// rotation. The static pool is shared across all callers and is created with capacity 20 on
	/// first use.
	/// </summary>
	public static BoxGizmo Create(Vector3 position, Quaternion rotation, Vector3 center, Vector3 size)
	{
		if (BoxGizmo.pool == null)
		{
			BoxGizmo.pool = new List<BoxGizmo>(20);
		}
		for (int i = 0; i < BoxGizmo.pool.Count; i++)
		{
			// A destroyed pooled object compares equal to null in Unity, so it is skipped here and
			// its slot is refilled below.
			if (BoxGizmo.pool[i] != null && !BoxGizmo.pool[i].gameObject.activeSelf)
			{
				BoxGizmo.pool[i].Reset();
				BoxGizmo.pool[i].transform.position = position + rotation * center;
				BoxGizmo.pool[i].transform.rotation = rotation;
				BoxGizmo.pool[i].transform.localScale = size;
				BoxGizmo.pool[i].center = center;
				BoxGizmo.pool[i].size = size;
				return BoxGizmo.pool[i];
			}
		}
		BoxGizmo boxGizmo = UnityEngine.Object.Instantiate<BoxGizmo>(Configs.builtin.boxGizmoPrefab, GameGizmo.gizmoGroup);
		boxGizmo.Reset();
		boxGizmo.transform.position = position + rotation * center;
		boxGizmo.transform.rotation = rotation;
		boxGizmo.transform.localScale = size;
		boxGizmo.center = center;
		boxGizmo.size = size;
		// Fills the first slot left null by a destroyed gizmo before growing the list.
		for (int j = 0; j < BoxGizmo.pool.Count; j++)
		{
			if (BoxGizmo.pool[j] == null)
			{
				BoxGizmo.pool[j] = boxGizmo;
				return boxGizmo;
			}
		}
		BoxGizmo.pool.Add(boxGizmo);
		return boxGizmo;
	}

	public override void Open()
	{
		base.gameObject.SetActive(true);
		this.closed = false;
	}

	public override void Close()
	{
		// With no fade-out the object is hidden at once; otherwise Animate hides it later.
		if (this.fadeOutTime == 0f)
		{
			base.gameObject.SetActive(false);
		}
		this.closed = true;
		// Starts the fade-out at a point that matches how far the fade-in got. Example: fadeInTime
		// 0.1, time 0.05 gives progress 0.5, so destroyTime = 0.5 * 0.1 = 0.05 and only 0.05 s of
		// fade-out remain.
		this.destroyTime = (1f - Mathf.Clamp01((this.fadeInTime > 0f) ? (this.time / this.fadeInTime) : 0f)) * this.fadeOutTime;
	}

	/// <summary>
	/// Restores the same values as the field initializers; Create and OnDisable both call it, so
	/// any settings are lost whenever the gizmo is deactivated.
	/// </summary>
	public override void Reset()
	{
		base.Reset();
		this.autoRefresh = false;
		this.color = Color.white;
		this.multiplier = 1f;
		this.alphaMultiplier = 1f;
		this.center = Vector3.zero;
		this.size = Vector3.one;
		this.fadeInScale = 1f;
		this.fadeInTime = 0.1f;
		this.fadeInFalloff = 0.5f;
		this.fadeOutTime = 0.1f;
		this.fadeOutScale = 1.5f;
		this.fadeOutFalloff = 0.5f;
	}

	private void Start()
	{
		// Each instance owns a copy of the material, so color and fade values don't spread to
		// other gizmos; OnDestroy releases it.
		this.boxMaterial = UnityEngine.Object.Instantiate<Material>(Configs.builtin.boxGizmoMat);
		if (this.boxRenderer == null)
		{
			this.boxRenderer = base.GetComponent<MeshRenderer>();
		}
		this.boxRenderer.sharedMaterial = this.boxMaterial;
		this.boxRenderer.shadowCastingMode = ShadowCastingMode.Off;
		this.boxRenderer.receiveShadows = false;
		this.boxRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
		this.time = 0f;
		this.destroyTime = 0f;
		this.RefreshMaterial();
	}

	private void OnEnable()
	{
		this.time = 0f;
		this.destroyTime = 0f;
		// On the first activation OnEnable runs before Start, so the material may not exist yet.
		if (this.boxMaterial != null)
		{
			this.RefreshMaterial();
		}
	}

	private void OnDisable()
	{
		this.Reset();
	}

	private void OnDestroy()
	{
		if (this.boxMaterial != null)
		{
			UnityEngine.Object.Destroy(this.boxMaterial);
			this.boxMaterial = null;
		}
	}

	private void Update()
	{
		if (this.autoRefresh)
		{
			this.RefreshMaterial();
		}
		// Animate runs before time advances, so the first frame sees time 0.
		this.Animate();
		this.time += Time.deltaTime;
	}

	/// <summary>
	/// Scale is written every frame from size, so set size rather than transform.localScale.
	/// Example fade-in: fadeInScale 0.5, time 0.025 of 0.1 gives 0.25^0.5 = 0.5, so scale =
	/// lerp(0.5, 1, 0.5) = 0.75 * size.
	/// </summary>
	public void Animate()
	{
		if (this.fadeInScale != 1f)
		{
			if (this.time < this.fadeInTime)
			{
				float num = Mathf.Lerp(this.fadeInScale, 1f, Mathf.Pow(this.time / this.fadeInTime, this.fadeInFalloff));
				base.transform.localScale = num * this.size;
			}
			else
			{
				base.transform.localScale = this.size;
			}
		}
		else
		{
			base.transform.localScale = this.size;
		}
		// Alpha factor is the product of fade-in progress and remaining fade-out, squared.
		float num2 = Mathf.Pow(Mathf.Clamp01((this.fadeOutTime - this.destroyTime) / this.fadeOutTime) * Mathf.Clamp01(this.time / this.fadeInTime), 2f);
		if (this.closed)
		{
			if (this.fadeOutScale != 1f)
			{
				float num3 = Mathf.Lerp(1f, this.fadeOutScale, Mathf.Pow(this.destroyTime / this.fadeOutTime, this.fadeOutFalloff));
				base.transform.localScale = num3 * this.size;
			}
			this.destroyTime += Time.deltaTime;
			if (this.destroyTime > this.fadeOutTime)
			{
				base.gameObject.SetActive(false);
			}
		}
		// This write replaces the _AlphaMultiplier set by RefreshMaterial. _YFade reaches 1.5 at
		// time = 6 * fadeInTime, e.g. 0.6 s for 0.1.
		if (this.fadeInTime > 0.0001f && this.fadeOutTime > 0.0001f)
		{
			this.boxMaterial.SetFloat("_AlphaMultiplier", this.alphaMultiplier * num2);
			this.boxMaterial.SetFloat("_YFade", Mathf.Lerp(0.2f, 1.5f, Mathf.Clamp01((this.time - this.fadeInTime) / this.fadeInTime * 0.2f)));
			return;
		}
		this.boxMaterial.SetFloat("_YFade", 0.6f);
	}

	public void RefreshMaterial()
	{
		this.boxMaterial.SetColor("_TintColor", this.color);
		this.boxMaterial.SetFloat("_Multiplier", this.multiplier);
		this.boxMaterial.SetFloat("_AlphaMultiplier", this.alphaMultiplier);
		this.boxMaterial.SetVector("_BoxSize", new Vector4(this.size.x, this.size.y, this.size.z, 1.5f));
	}

	/// <summary>
	/// Shared across all instances; entries can be null after their objects are destroyed.
	/// </summary>
	private static List<BoxGizmo> pool;

	public Color color = Color.white;

	public float multiplier = 1f;

	public float alphaMultiplier = 1f;

	public Vector3 center = Vector3.zero;

	public Vector3 size = Vector3.one;

	public float fadeInScale = 1f;

	public float fadeInTime = 0.1f;

	public float fadeInFalloff = 0.5f;

	public float fadeOutTime = 0.1f;

	public float fadeOutScale = 1.5f;

	public float fadeOutFalloff = 0.5f;

	public Renderer boxRenderer;

	private Material boxMaterial;

	public bool autoRefresh;

	/// <summary>
	/// Seconds since the object was last enabled.
	/// </summary>
	private float time;

	/// <summary>
	/// Seconds into the fade-out; counted only while closed.
	/// </summary>
	private float destroyTime;

	private bool closed;
}
