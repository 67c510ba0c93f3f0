/*
 * Pairs an item id with a position and rotation, and declares a dataLen constant of 32.
 */
using UnityEngine;

public struct Cargo
{
	public Cargo(int _item, Vector3 _pos, Quaternion _rot)
	{
		this.item = _item;
		this.position = _pos;
		this.rotation = _rot;
	}

	public int item;

	public Vector3 position;

	public Quaternion rotation;

	public const int dataLen = 32;
}
