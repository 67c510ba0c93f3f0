/*
 * Serializable four-integer tuple set through its constructor.
 */
using System;

[Serializable]
public struct IntVector4
{
	public IntVector4(int x_, int y_, int z_, int w_)
	{
		this.x = x_;
		this.y = y_;
		this.z = z_;
		this.w = w_;
	}

	public int x;

	public int y;

	public int z;

	public int w;
}
