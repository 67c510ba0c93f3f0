/*
 * Current and next position and rotation, plus a radius, as plain fields.
 */
using System;
using UnityEngine;

public struct AstroPose
{
	public VectorLF3 uPos;

	public VectorLF3 uPosNext;

	public Quaternion uRot;

	public Quaternion uRotNext;

	public float uRadius;
}
