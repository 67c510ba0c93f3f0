/*
 * Plain per-ship record of a position, a four-component anim value and an item id.
 */
using System;
using UnityEngine;

public struct ShipRenderingData
{
	public Vector3 pos;

	public Vector4 anim;

	public int itemId;
}
