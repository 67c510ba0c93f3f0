/// <summary>
/// Categorizes update-log entries from Features at 0 to Bugfix at 3.
/// </summary>
public enum UpdateLogType
{
	Features,
	Changes,
	Balance,
	Bugfix,
}
