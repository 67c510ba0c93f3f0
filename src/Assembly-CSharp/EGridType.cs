/// <summary>
/// Grid layout kinds; LatitudeLongitude is the only value, zero.
/// </summary>
public enum EGridType
{
	LatitudeLongitude
}
