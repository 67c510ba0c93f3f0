/*
 * Holds a hit's id, its distance, and its point and normal vectors.
 */
using UnityEngine;

public struct RCHFULL
{
	public int id;

	public float dist;

	public Vector3 point;

	public Vector3 normal;
}
