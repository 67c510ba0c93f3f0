/// <summary>
/// Plain record of a long time with an index, layer and node number.
/// </summary>
public struct AbsorbOrder
{
	public long time;

	public int index;

	public int layer;

	public int node;
}
