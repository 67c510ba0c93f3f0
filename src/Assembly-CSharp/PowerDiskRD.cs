/// <summary>
/// Records a power disk as a net id, a float center and a radius. Its dataLen of 20 is 4 + 4×4
/// bytes.
/// </summary>
public struct PowerDiskRD
{
	public uint netId;

	public float x;

	public float y;

	public float z;

	public float r;

	public const int dataLen = 20;
}
