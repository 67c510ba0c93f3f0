/// <summary>
/// Describes one slot: its direction, the attached belt id, a storage index and a counter.
/// </summary>
public struct SlotData
{
	public IODir dir;

	public int beltId;

	public int storageIdx;

	public int counter;
}
