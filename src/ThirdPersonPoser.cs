/*
 * Orbits a camera around the target poser's pose. Yaw and pitch come from the mouse while the
 * rotate button is held, and from the joystick at all times, both scaled by weight. The wanted
 * angles are wrapped or clamped, then eased in by damp. Distance is derived from pitch through
 * pitchDistCurve.
 */
using System;
using UnityEngine;

public class ThirdPersonPoser : CameraPoser
{
	public void ResetVars()
	{
		// With useGlobal set, the current angles are kept.
		if (!this.useGlobal)
		{
			this.yaw = (this.yawWanted = this.yawBegin);
			this.pitch = (this.pitchWanted = this.pitchBegin);
			this.EvaluateDist();
		}
	}

	public override void Init()
	{
		this.ResetVars();
	}

	private void EvaluateDist()
	{
		// Pitch is mapped to 0–1 across the pitch range, then passed through the curve. With the
		// default constant curve at 0.5 and defaults 5 to 15, the distance is 10·distRatio.
		float time = Mathf.InverseLerp(this.pitchMin, this.pitchMax, this.pitch);
		float num = this.pitchDistCurve.Evaluate(time);
		this.dist = Mathf.Lerp(this.distMin, this.distMax, num) * this.distRatio;
	}

	public override void Calculate()
	{
		float num = 0f;
		float num2 = 0f;
		if (VFInput.cameraRTSRotateButton.pressing)
		{
			num += VFInput.mouseMoveAxis.x * 5f * this.mouseRotateXSens * GameCamera.camRotSensX * this.weight;
			num2 += VFInput.mouseMoveAxis.y * 5f * this.mouseRotateYSens * GameCamera.camRotSensY * this.weight;
		}
		num += VFInput.camJoystickAxis.x * 2f * this.joystickRotateXSens * this.weight;
		num2 += VFInput.camJoystickAxis.y * 0.5f * this.joystickRotateYSens * this.weight;
		this.yawWanted += num;
		this.pitchWanted += num2;
		// Yaw wraps into [0,360). LerpAngle takes the short way, so wrapping does not spin the
		// camera.
		this.yawWanted = Mathf.Repeat(this.yawWanted, 360f);
		this.pitchWanted = Mathf.Clamp(this.pitchWanted, this.pitchMin, this.pitchMax);
		this.yaw = Mathf.LerpAngle(this.yaw, this.yawWanted, this.damp);
		this.pitch = Mathf.LerpAngle(this.pitch, this.pitchWanted, this.damp);
		this.EvaluateDist();
		Vector3 b = Vector3.zero;
		Quaternion quaternion = Quaternion.identity;
		// Without a target the camera orbits the world origin.
		if (this.target != null)
		{
			b = this.target.cameraPose.position;
			quaternion = this.target.cameraPose.rotation;
		}
		Quaternion quaternion2 = quaternion * Quaternion.Euler(-this.pitch, this.yaw, 0f);
		Vector3 vector = quaternion2 * Vector3.forward;
		// Placing the camera dist back along its own forward keeps the target point centred.
		Vector3 vector2 = b - vector * this.dist;
		this.cameraPose = new CameraPose(vector2, quaternion2, this.fov, this.near, this.far);
	}

	public CameraPoser target;

	[Range(-180f, 180f)]
	public float yawBegin;

	[Range(-89.9f, 89.9f)]
	public float pitchBegin;

	[NonSerialized]
	public float yaw;

	[NonSerialized]
	public float pitch;

	[NonSerialized]
	public float dist;

	[NonSerialized]
	public float yawWanted;

	[NonSerialized]
	public float pitchWanted;

	public bool useGlobal;

	public bool lockCursor;

	[Range(-4f, 4f)]
	public float mouseRotateXSens = 1f;

	[Range(-4f, 4f)]
	public float mouseRotateYSens = 1f;

	[Range(-4f, 4f)]
	public float joystickRotateXSens = 1f;

	[Range(-4f, 4f)]
	public float joystickRotateYSens = 1f;

	[Range(0.005f, 1f)]
	public float damp = 0.15f;

	public float pitchMin = -50f;

	public float pitchMax = 50f;

	public float distMin = 5f;

	public float distMax = 15f;

	public AnimationCurve pitchDistCurve = AnimationCurve.Constant(0f, 1f, 0.5f);

	[NonSerialized]
	public float weight = 1f;

	public float distRatio = 1f;
}
