/// <summary>
/// Lists warning kinds, with Null at 0 meaning no warning set.
/// </summary>
public enum EWarning
{
	Null,
	Fuel,
}
