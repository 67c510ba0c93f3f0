/*
 * Serializable plain triple of integers x, y, z with no behavior.
 */
using System;

[Serializable]
public struct HexVectorI
{
	public int x;

	public int y;

	public int z;
}
