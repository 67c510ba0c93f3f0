/*
 * Serializable pair of integer coordinates set through its constructor.
 */
using System;

[Serializable]
public struct IntVector2
{
	public IntVector2(int x_, int y_)
	{
		this.x = x_;
		this.y = y_;
	}

	public int x;

	public int y;
}
