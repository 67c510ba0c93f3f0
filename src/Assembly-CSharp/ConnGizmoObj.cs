/*
 * Plain record of a position, rotation, size and uint colour.
 */
using System;
using UnityEngine;

public struct ConnGizmoObj
{
	public Vector3 pos;

	public Quaternion rot;

	public float size;

	public uint color;
}
