/// <summary>
/// Gives work states, with positive values for activity and negative ones for Lack (-1) and Full
/// (-2).
/// </summary>
public enum EWorkState
{
	Idle,
	Running,
	Outputing,
	Lack = -1,
	Full = -2,
}
