/*
 * An orbit camera around the origin. Dragging with the right mouse button moves the wanted yaw and
 * pitch, and the scroll wheel scales the wanted distance. Each LateUpdate eases the actual values
 * 20% toward the wanted ones and places the camera on that sphere, facing the origin.
 */
using System;
using UnityEngine;

public class DysonMapCamera : MonoBehaviour
{
	public float yaw;

	public float yawWanted;

	public float pitch;

	public float pitchWanted;

	public float dist;

	public float distWanted;

	public float minDist;

	public float maxDist;

	private void LateUpdate()
	{
		if (Input.GetMouseButton(1))
		{
			this.yawWanted += Input.GetAxis("Mouse X") * 5f;
			this.pitchWanted -= Input.GetAxis("Mouse Y") * 5f;
		}
		// Each scroll step up multiplies the distance by 0.85, and each step down divides by it.
		this.distWanted *= Mathf.Pow(0.85f, Input.mouseScrollDelta.y);
		this.pitchWanted = Mathf.Clamp(this.pitchWanted, -89f, 89f);
		this.distWanted = Mathf.Clamp(this.distWanted, this.minDist, this.maxDist);
		this.yaw = Mathf.Lerp(this.yaw, this.yawWanted, 0.2f);
		this.pitch = Mathf.Lerp(this.pitch, this.pitchWanted, 0.2f);
		this.dist = Mathf.Lerp(this.dist, this.distWanted, 0.2f);
		Quaternion rotation = Quaternion.Euler(this.pitch, this.yaw, 0f);
		base.transform.rotation = rotation;
		base.transform.position = rotation * new Vector3(0f, 0f, -this.dist);
	}

	private void OnPostRender()
	{
		UIRoot.instance.uiGame.dysonmap.DrawDysonSphereMapPost();
	}
}
