/*
 * Serializable integer triple; minusone builds a new (-1, -1, -1) on each read.
 */
using System;

[Serializable]
public struct IntVector3
{
	public IntVector3(int x_, int y_, int z_)
	{
		this.x = x_;
		this.y = y_;
		this.z = z_;
	}

	public static IntVector3 minusone
	{
		get
		{
			return new IntVector3(-1, -1, -1);
		}
	}

	public int x;

	public int y;

	public int z;
}
