/*
 * A parameter t with a position and rotation; SetEmpty resets them to zero and identity.
 */
using System;
using UnityEngine;

public struct BeltAnchor
{
	public void SetEmpty()
	{
		this.t = 0f;
		this.pos = Vector3.zero;
		this.rot = Quaternion.identity;
	}

	public float t;

	public Vector3 pos;

	public Quaternion rot;
}
