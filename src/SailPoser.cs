/*
 * Positions a sailing camera that orbits the player's universe position. Mouse input only adjusts
 * "wanted" rotation and zoom. Calculate tweens the actual values toward those targets, then caps
 * distance by planet altitude and guide-mission time. It also bends distance, field of view and
 * near plane by warp state, and finally expresses the pose in the frame given by relPos and
 * relRot. Sync seeds state from the current camera. Calculate returns early while player is null.
 */
using System;
using UnityEngine;

public class SailPoser : CameraPoser
{
	public void ResetVars()
	{
		this.distCoef = (this.distCoefWanted = this.distCoefBegin);
		this.targetURot = (this.targetURotWanted = Quaternion.identity);
	}

	public void Sync()
	{
		this.ResetVars();
		this.targetUPos = this.player.uPosition;
		// Because Calculate later applies Inverse(relRot), this makes the first pose keep the
		// current camera's local rotation.
		this.targetURot = (this.targetURotWanted = this.relRot * GameCamera.main.transform.localRotation);
		this.fov = GameCamera.main.fieldOfView;
		this.Calculate();
	}

	public override void Init()
	{
		this.ResetVars();
	}

	public void ToWanted()
	{
		this.distCoef = this.distCoefWanted;
		this.targetURot = this.targetURotWanted;
		this.Calculate();
	}

	public override void Calculate()
	{
		if (this.player == null)
		{
			return;
		}
		float num = 0f;
		float num2 = 0f;
		float num3 = 0f;
		float num4 = 0f;
		// Input is read only outside fullscreen GUI and while weight is above 0.2.
		if (!VFInput.inFullscreenGUI && this.weight > 0.2f)
		{
			if (VFInput.cameraRTSRotateButton.pressing || (UICursor.locked && !VFInput.cameraRTSPanButton.pressing))
			{
				Vector2 mouseMoveAxis = VFInput.mouseMoveAxis;
				float magnitude = mouseMoveAxis.magnitude;
				// Small motions are damped quadratically: a magnitude of 0.1 is scaled by 0.25,
				// and the scale reaches 1 at 0.2, so the curve is continuous.
				if (magnitude < 0.2f)
				{
					mouseMoveAxis *= magnitude * magnitude / 0.04f;
				}
				num += mouseMoveAxis.x * 5f * this.mouseRotateXSens * GameCamera.camRotSensX * this.weight;
				num2 += mouseMoveAxis.y * 5f * this.mouseRotateYSens * GameCamera.camRotSensY * this.weight;
			}
			if (VFInput.cameraRTSPanButton.pressing)
			{
				Vector2 mouseMoveAxis2 = VFInput.mouseMoveAxis;
				float magnitude2 = mouseMoveAxis2.magnitude;
				if (magnitude2 < 0.2f)
				{
					mouseMoveAxis2 *= magnitude2 * magnitude2 / 0.04f;
				}
				num3 += mouseMoveAxis2.x * -5f * this.mouseRotateXSens * GameCamera.camRotSensX * this.weight;
			}
			// Scrolling the wheel forward lowers distCoef, which zooms in.
			num4 = -VFInput.mouseWheel * 0.35f * GameCamera.camZoomSens * this.weight;
		}
		Vector3 vector = this.targetURot * Vector3.right;
		Vector3 vector2 = this.targetURot * Vector3.up;
		Vector3 vector3 = this.targetURot * Vector3.forward;
		float num5 = Mathf.Sqrt(num * num + num2 * num2);
		float num6 = num3;
		if (this.disableRot)
		{
			num5 = 0f;
			num6 = 0f;
		}
		if (this.disableDist)
		{
			num4 = 0f;
		}
		if (num5 > 0f)
		{
			// The axis is perpendicular to the mouse motion in the view plane, and the angle is
			// the motion's length in degrees.
			Quaternion quaternion = Quaternion.AngleAxis(num5, (vector2 * num - vector * num2).normalized);
			this.targetURotWanted = quaternion * this.targetURotWanted;
		}
		if (num6 != 0f)
		{
			// Panning rolls the view around its forward axis.
			Quaternion quaternion2 = Quaternion.AngleAxis(num6, vector3);
			this.targetURotWanted = quaternion2 * this.targetURotWanted;
		}
		this.targetURot = Lerp.Tween(this.targetURot, this.targetURotWanted, this.damp);
		this.distCoefWanted += num4;
		this.distCoefWanted = Mathf.Clamp01(this.distCoefWanted);
		if (this.localPlanet != null)
		{
			float num7 = (float)(this.targetUPos - this.localPlanet.uPosition).magnitude - this.localPlanet.realRadius;
			float num8 = 1f;
			// The cap is 0.33 within 50 of the surface and rises by 1 per 800 beyond that. For
			// example, a height of 450 gives 0.83.
			num8 = 0.33f + Mathf.Max(0f, (num7 - 50f) / 800f);
			this.distCoefWanted = Mathf.Min(this.distCoefWanted, num8);
		}
		if (GameMain.data != null && GameMain.data.guideRunning)
		{
			float num9 = GameMain.data.guideMission.elapseTime;
			// During the guide mission the cap stays 1 until 10 s, then shrinks to 0.3 by 30 s.
			num9 = Mathf.Clamp01((num9 - 10f) / 20f);
			this.distCoefWanted = Mathf.Min(this.distCoefWanted, Mathf.Lerp(1f, 0.3f, num9));
		}
		this.distCoef = Lerp.Tween(this.distCoef, this.distCoefWanted, this.damp);
		float num10 = this.distCurve.Evaluate(this.distCoef);
		num10 = Mathf.Lerp(num10, 11f, this.warpDistCurve.Evaluate(this.player.warpState));
		// Above 0.4 warp, zoom is reset to 0.1, so the camera comes out of warp close to the ship.
		if (this.player.warpState > 0.4f)
		{
			this.distCoefWanted = 0.1f;
		}
		// warpedInOut trails warpState and blends the warp-in and warp-out FOV curves during a
		// transition.
		this.warpedInOut = Lerp.Tween(this.warpedInOut, this.player.warpState, 0.7f);
		if (!this.disableFov)
		{
			if (this.player.warpState < 1f && this.player.warpState > 0f)
			{
				float num11 = Mathf.Lerp(this.warpInFovCurve.Evaluate(this.player.warpState), this.warpOutFovCurve.Evaluate(this.player.warpState), this.warpedInOut);
				this.fov = num11;
			}
			else if (this.player.warpState == 1f)
			{
				float num12 = this.warpInFovCurve.Evaluate(1f);
				this.fov = Lerp.Tween(this.fov, num12, this.damp);
				this.warpedInOut = 1f;
			}
			else
			{
				float num13 = 55f;
				this.fov = Lerp.Tween(this.fov, num13, this.damp);
				this.warpedInOut = 0f;
			}
		}
		// The near plane shrinks from 0.2 to 0.001 at full warp.
		this.near = Mathf.Lerp(0.2f, 0.001f, this.player.warpState);
		Vector3 vector4 = Maths.QInvRotate(this.relRot, this.targetUPos - this.relPos);
		Quaternion quaternion3 = Quaternion.Inverse(this.relRot) * this.targetURot;
		Quaternion quaternion4 = quaternion3;
		Vector3 vector5 = quaternion4 * Vector3.up;
		Vector3 vector6 = quaternion4 * Vector3.forward;
		// The camera sits num10 behind the target along forward, raised by 0.15·num10 along up.
		Vector3 vector7 = vector4 - vector6 * num10 + vector5 * num10 * 0.15f;
		this.cameraPose = new CameraPose(vector7, quaternion4, this.fov, this.near, this.far);
	}

	/// <summary>
	/// This value ranges 0 to 1 and is mapped to a distance through distCurve.
	/// </summary>
	public float distCoef;

	public float distCoefWanted;

	public AnimationCurve distCurve;

	public AnimationCurve warpDistCurve;

	public AnimationCurve warpInFovCurve;

	public AnimationCurve warpOutFovCurve;

	[NonSerialized]
	public Player player;

	[NonSerialized]
	public PlanetData localPlanet;

	[NonSerialized]
	public VectorLF3 relPos;

	[NonSerialized]
	public Quaternion relRot;

	[NonSerialized]
	public VectorLF3 targetUPos;

	[NonSerialized]
	public Quaternion targetURot;

	[NonSerialized]
	public Quaternion targetURotWanted;

	public bool disableRot;

	public bool disableDist;

	public bool disableFov;

	public float warpedInOut;

	[Range(-4f, 4f)]
	public float mouseRotateXSens = 1f;

	[Range(-4f, 4f)]
	public float mouseRotateYSens = 1f;

	[Range(0.1f, 100f)]
	public float damp = 10f;

	public float distCoefBegin = 0.2f;

	/// <summary>
	/// Weight scales all input, and a value of 0.2 or less blocks input entirely.
	/// </summary>
	[NonSerialized]
	public float weight = 1f;
}
