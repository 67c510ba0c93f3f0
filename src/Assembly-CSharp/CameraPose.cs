/*
 * A value snapshot of a camera's world pose and projection: position, rotation, field of view and
 * both clip planes. ApplyTo writes all five onto a Camera.
 */
using System;
using UnityEngine;

public struct CameraPose
{
	public CameraPose(Vector3 _position, Quaternion _rotation, float _fov, float _near, float _far)
	{
		this.position = _position;
		this.rotation = _rotation;
		this.fov = _fov;
		this.near = _near;
		this.far = _far;
	}

	public void ApplyTo(Camera cam)
	{
		// Sets world position and rotation, not local ones.
		cam.transform.position = this.position;
		cam.transform.rotation = this.rotation;
		cam.fieldOfView = this.fov;
		cam.nearClipPlane = this.near;
		cam.farClipPlane = this.far;
	}

	public Vector3 position;

	public Quaternion rotation;

	public float fov;

	public float near;

	public float far;
}
