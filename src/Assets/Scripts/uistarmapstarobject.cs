/*
 * Draws one star as a spot sprite and a mass sphere whose materials are per-star instances from
 * StarMaterialBlender, released in _OnFree. Each late update puts the star at its view position
 * (universe position relative to the view target, times 0.00025). It sets a scale that grows with
 * distance so far stars stay visible, and fades between the spot and the mass object as the star's
 * on-screen size falls. vpos, vdist and vscale are published for UIStarmapStar's label placement.
 */
using System;
using UnityEngine;

public class UIStarmapStarObject : ManualBehaviour
{
	protected override void _OnCreate()
	{
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		this.star = (this.data as StarData);
		// vradius is the star's radius at view scale and serves as the base size for vscale.
		this.vradius = (float)(this.star.viewRadius * 0.00025);
		this.camTrans = this.starmap.screenCamera.transform;
		if (this.spotObj != null)
		{
			this.spotMat = this.spotBlender.GetInstMaterial(this.star);
			this.spotObj.sharedMaterial = this.spotMat;
		}
		if (this.massObj != null)
		{
			this.massMat = this.massBlender.GetInstMaterial(this.star);
			this.massObj.sharedMaterial = this.massMat;
			if (this.star.type == EStarType.GiantStar)
			{
				// Giant stars get a noise tiling three times larger and a chaos tiling three times
				// smaller than the blended material's values.
				this.massMat.SetFloat("_NoiseTile", this.massMat.GetFloat("_NoiseTile") * 3f);
				this.massMat.SetFloat("_ChaosTile", this.massMat.GetFloat("_ChaosTile") / 3f);
			}
		}
		return true;
	}

	protected override void _OnFree()
	{
		if (this.spotMat != null)
		{
			UnityEngine.Object.Destroy(this.spotMat);
			this.spotMat = null;
		}
		if (this.massMat != null)
		{
			UnityEngine.Object.Destroy(this.massMat);
			this.massMat = null;
		}
		this.star = null;
		this.camTrans = null;
	}

	protected override void _OnOpen()
	{
	}

	protected override void _OnClose()
	{
	}

	protected override void _OnLateUpdate()
	{
		Vector3 position = this.camTrans.position;
		Vector3 vector = this.vpos = (Vector3)((this.star.uPosition - this.starmap.viewTargetUPos) * 0.00025);
		Vector3 vector2 = vector - position;
		this.vdist = vector2.magnitude;
		// b is the camera distance measured in star radii; the 0.0001 floor keeps a zero radius
		// from dividing by zero.
		float b = this.vdist / Mathf.Max(0.0001f, this.vradius);
		float num = (float)Math.Pow((double)Mathf.Max(1f, this.star.radius), 0.15000000596046448);
		float num2 = b / (160f / num);
		// The scale factor stays 1 up close and then grows slowly with distance. For a star radius
		// of 1 (num = 1) and b = 320, num2 = 2 and num3 = 2^0.7 ≈ 1.62. Larger stars reach growth
		// sooner, because num rises with radius^0.15.
		float num3 = Mathf.Max(1f, (float)Math.Pow((double)num2, 0.7));
		this.vscale = new Vector3(num3 * this.vradius * 2f, num3 * this.vradius * 2f, num3 * this.vradius * 2f);
		base.transform.localPosition = vector;
		this.spotObj.transform.forward = this.camTrans.forward;
		// localScale is only written when it differs from the new value.
		if (base.transform.localScale - this.vscale != Vector3.zero)
		{
			base.transform.localScale = this.vscale;
		}
		if (this.starmap.viewStar == this.star || this.starmap.viewStarSystem == this.star)
		{
			// The star being viewed, or whose system is viewed, draws its spot one render-queue
			// step later than other stars' spots.
			this.spotMat.renderQueue = 2981;
		}
		else
		{
			this.spotMat.renderQueue = 2979;
		}
		float value = 0f;
		float num4 = 0f;
		// The spot brightens and the mass fades as b grows past 15 radii. At b = 25, value is 0.5
		// and num4 is √0.5 ≈ 0.71; at b ≥ 35, num4 is 0 and the mass is hidden. Above 1, value is
		// compressed by two log steps and then capped at 2.
		value = Mathf.Max(0f, (b - 15f) * 0.05f);
		num4 = Mathf.Sqrt(Mathf.Clamp01(1f - value));
		if (value > 1f)
		{
			value = Mathf.Log(value) + 1f;
			value = Mathf.Log(value) + 1f;
		}
		if (value > 2f)
		{
			value = 2f;
		}
		this.spotMat.SetFloat("_Multiplier", 0.3f * value);
		if (num4 > 0f)
		{
			this.massObj.gameObject.SetActive(true);
			this.blackObj.gameObject.SetActive(true);
			this.massMat.SetFloat("_Multiplier", 4f * num4);
			return;
		}
		this.massObj.gameObject.SetActive(false);
		this.blackObj.gameObject.SetActive(false);
	}

	public StarData star;

	public UIStarmap starmap;

	public Renderer spotObj;

	public Renderer massObj;

	public Renderer blackObj;

	public StarMaterialBlender spotBlender;

	public StarMaterialBlender massBlender;

	private Material spotMat;

	private Material massMat;

	private Transform camTrans;

	[NonSerialized]
	public Vector3 vscale;

	[NonSerialized]
	public Vector3 vpos;

	[NonSerialized]
	public float vdist;

	[NonSerialized]
	public float vradius;
}
