/*
 * Flat sign record: a type, four icon ids with four counts, and a position with size packed in x,
 * y, z and w.
 */
using System;
using UnityEngine;

public struct SignData
{
	public uint signType;

	public uint iconType;

	public uint iconId0;

	public uint iconId1;

	public uint iconId2;

	public uint iconId3;

	public float count0;

	public float count1;

	public float count2;

	public float count3;

	public float x;

	public float y;

	public float z;

	public float w;

	public void Reset(Vector3 pos, float height, float size)
	{
		this.SetEmpty();
		// The sign sits height above pos, along the direction away from the origin. pos (0,10,0)
		// with height 2 gives (0,12,0).
		Vector3 top = pos + pos.normalized * height;
		this.x = top.x;
		this.y = top.y;
		this.z = top.z;
		this.w = size;
	}

	public void SetEmpty()
	{
		this = default(SignData);
	}
}
