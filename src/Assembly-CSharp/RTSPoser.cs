/*
 * Runs an orbit camera around another poser's camera pose. Input changes a wanted yaw and two
 * coefficients between 0 and 1, and each Calculate eases the current values toward them by damp,
 * then rebuilds cameraPose from the target's position and rotation. Init resets the goals to the
 * begin coefficients and snaps to them, so it must run before the first Calculate. pitch and dist
 * map the coefficients into their min–max ranges.
 */
using System;
using UnityEngine;

[Serializable]
public class RTSPoser : CameraPoser
{
	/// <summary>
	/// Snaps the eased values to their goals, so the next Calculate starts with no damping lag.
	/// </summary>
	public void ToWanted()
	{
		this.yaw = this.yawWanted;
		this.pitchCoef = this.pitchCoefWanted;
		this.distCoef = this.distCoefWanted;
	}

	public override void Init()
	{
		this.yawWanted = 0f;
		this.pitchCoefWanted = this.pitchCoefBegin;
		this.distCoefWanted = this.distCoefBegin;
		this.ToWanted();
	}

	// looks down at the target from behind: a drag of the rotate button turns the yaw and the pitch, the wheel moves the distance unless disableDist
	public override void Calculate()
	{
		if (!VFInput.inFullscreenGUI)
		{
			if (VFInput.cameraRTSRotateButton.pressing)
			{
				this.yawWanted += VFInput.mouseMoveAxis.x * 5f * GameCamera.camRotSensX;
				this.pitchCoefWanted -= VFInput.mouseMoveAxis.y * 0.05f * GameCamera.camRotSensY;
			}
			if (!this.disableDist)
			{
				this.distCoefWanted -= VFInput.mouseWheel * GameCamera.camZoomSens;
			}
		}
		// Wrapping and clamping run every call, even with no input. LerpAngle takes the short way
		// round, so a yaw of 350 heading for 10 moves up through 360.
		this.yawWanted = Mathf.Repeat(this.yawWanted, 360f);
		this.pitchCoefWanted = Mathf.Clamp01(this.pitchCoefWanted);
		this.distCoefWanted = Mathf.Clamp01(this.distCoefWanted);
		// Each call closes damp of the remaining gap. With 0.15, a yaw goal jump from 0 to 100
		// reads 15, then 27.75.
		this.yaw = Mathf.LerpAngle(this.yaw, this.yawWanted, this.damp);
		this.pitchCoef = Mathf.Lerp(this.pitchCoef, this.pitchCoefWanted, this.damp);
		this.distCoef = Mathf.Lerp(this.distCoef, this.distCoefWanted, this.damp);
		// The offset rotation is applied in the target's frame, and the camera sits dist behind
		// along the rotated forward. With distCoef 0.7 that is 2 + 0.7 × 12 = 10.4 units.
		Quaternion rotation = this.target.cameraPose.rotation * Quaternion.Euler(this.pitch, this.yaw, 0f);
		this.cameraPose = new CameraPose(this.target.cameraPose.position - rotation * Vector3.forward * this.dist, rotation, this.fov, this.near, this.far);
	}

	public float pitch
	{
		get
		{
			// With pitchCoefBegin 0.25 this gives 20 + 0.25 × 60 = 35 degrees.
			return Mathf.Lerp(this.pitchMin, this.pitchMax, this.pitchCoef);
		}
	}

	public float dist
	{
		get
		{
			return Mathf.Lerp(this.distMin, this.distMax, this.distCoef);
		}
	}

	public CameraPoser target;

	public float pitchMin = 20f;

	public float pitchMax = 80f;

	public float distMin = 2f;

	public float distMax = 14f;

	public float pitchCoefBegin = 0.25f;

	public float distCoefBegin = 0.7f;

	public float damp = 0.15f;

	[NonSerialized]
	public float yaw;

	[NonSerialized]
	public float yawWanted;

	[NonSerialized]
	public float pitchCoef;

	[NonSerialized]
	public float pitchCoefWanted;

	[NonSerialized]
	public float distCoef;

	[NonSerialized]
	public float distCoefWanted;

	[NonSerialized]
	public bool disableDist;
}
