/*
 * Orbits the camera around the local planet. Input moves a wanted rotation and distance, and each
 * Calculate eases the actual ones a fifth of the way toward them, then looks at the planet's
 * centre from along the rotation's up. ToWanted snaps straight to the wanted values.
 */
using System;
using UnityEngine;

[Serializable]
public class PlanetPoser : CameraPoser
{
	public void ToWanted()
	{
		this.rotation = this.rotationWanted;
		this.dist = this.distWanted;
	}

	public override void Calculate()
	{
		PlanetData localPlanet = GameMain.localPlanet;
		if (localPlanet == null)
		{
			return;
		}
		if (!VFInput.inFullscreenGUI)
		{
			if (VFInput.cameraRTSRotateButton.pressing)
			{
				this.rotationWanted *= Quaternion.Euler(VFInput.mouseMoveAxis.y * 5f * GameCamera.camRotSensY, 0f, -VFInput.mouseMoveAxis.x * 5f * GameCamera.camRotSensX);
			}
			// Each wheel unit scales the distance by 7 to the power of minus wheel times
			// sensitivity; for example, wheel 1 at sensitivity 1 divides it by 7.
			this.distWanted *= Mathf.Pow(7f, -VFInput.mouseWheel * GameCamera.camZoomSens);
		}
		// Checked before clamping, so it is true whenever the input reached or passed the limit.
		this.maxDistanceReached = this.distWanted >= this.distMax;
		// The distance is kept between 1.2 and 4 planet radii.
		this.distWanted = Mathf.Clamp(this.distWanted, localPlanet.realRadius * 1.2f, this.distMax);
		// A fixed factor of 0.2 per call, so the easing speed depends on the call rate.
		this.rotation = Quaternion.Slerp(this.rotation, this.rotationWanted, 0.2f);
		this.dist = Mathf.Lerp(this.dist, this.distWanted, 0.2f);
		// The camera sits along the rotated up axis, facing the centre, with the rotated forward
		// as screen up.
		Vector3 vector = this.rotation * Vector3.up;
		this.cameraPose = new CameraPose(vector * this.dist, Quaternion.LookRotation(-vector, this.rotation * Vector3.forward), this.fov, this.near, this.far);
	}

	[NonSerialized]
	public Quaternion rotation = Quaternion.identity;

	[NonSerialized]
	public Quaternion rotationWanted = Quaternion.identity;

	[NonSerialized]
	public float dist;

	[NonSerialized]
	public float distWanted;

	public float distMax
	{
		get
		{
			// Without a local planet the limit is 0.
			return (GameMain.localPlanet != null) ? (GameMain.localPlanet.realRadius * 4f) : 0f;
		}
	}

	[NonSerialized]
	public bool maxDistanceReached;
}
