/// <summary>
/// Combined input gestures, with None as the default zero value.
/// </summary>
public enum ECombineKeyAction
{
	None,
	DoubleClick,
	LongPress,
	Drag
}
