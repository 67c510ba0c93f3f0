/// <summary>
/// Holds only a hit's id and distance, with no point or normal.
/// </summary>
public struct RCHGPU
{
	public int id;

	public float dist;
}
