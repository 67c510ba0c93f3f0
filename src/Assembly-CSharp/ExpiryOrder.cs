/// <summary>
/// Pairs a long time value with an int index, so an ordering by time can point back to an entry.
/// </summary>
public struct ExpiryOrder
{
	public long time;

	public int index;
}
