/// <summary>
/// Named key codes, each fixed to an explicit integer value; NONE is 0.
/// </summary>
public enum VKey
{
	NONE = 0,
	LBUTTON = 1,
	RBUTTON = 2,
	MBUTTON = 4,
	BACK = 8,
	TAB = 9,
	RETURN = 13,
	SHIFT = 16,
	CONTROL = 17,
	MENU = 18,
	ESCAPE = 27,
	SPACE = 32
}
