/// <summary>
/// Gives vertex layouts explicit, non-consecutive values: 3, 6, 9 and 10.
/// </summary>
public enum VertType
{
	V = 3,
	VN = 6,
	VNT = 9,
	VNTC = 10,
}
