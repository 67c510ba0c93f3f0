/// <summary>
/// Player command modes, with None as the default zero value.
/// </summary>
public enum ECommand
{
	None,
	Hand,
	Build,
	Move,
	Follow,
	Mine
}
