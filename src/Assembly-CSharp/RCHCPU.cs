/*
 * Holds a hit distance together with its hit point and surface normal vectors.
 */
using UnityEngine;

public struct RCHCPU
{
	public float dist;

	public Vector3 point;

	public Vector3 normal;
}
