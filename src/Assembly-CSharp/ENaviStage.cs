/// <summary>
/// Navigation stages, with None as zero and the default value.
/// </summary>
public enum ENaviStage
{
	None,
	Space,
	Departure,
	Approaching,
	OriginOrbit,
	AccOrbit,
	DestOrbit
}
