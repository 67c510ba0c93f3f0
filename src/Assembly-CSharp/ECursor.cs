/// <summary>
/// Cursor appearances to choose from, with Default as the zero value.
/// </summary>
public enum ECursor
{
	Default,
	TargetIn,
	TargetOut,
	Ban,
	Delete,
	Reform,
	DysonNodeCreate
}
