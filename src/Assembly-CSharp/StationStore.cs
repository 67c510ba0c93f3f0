using System;

public struct StationStore
{
	public int itemId;

	public int count;

	public int max;
}
