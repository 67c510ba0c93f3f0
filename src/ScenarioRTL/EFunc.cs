/*
 * Lists operations that can be applied to a value, from SetTo at 0 to XOR at 7.
 */
namespace ScenarioRTL
{
	public enum EFunc
	{
		SetTo,
		Plus,
		Minus,
		Multiply,
		Divide,
		Mod,
		Power,
		XOR
	}
}
