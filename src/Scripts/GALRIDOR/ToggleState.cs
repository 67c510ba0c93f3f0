/*
 * Tracks a toggle as Off 0 or On 1, with Uninitialized at -1 so that state can be told apart.
 */
namespace GALRIDOR
{
	public enum ToggleState
	{
		Uninitialized = -1,
		Off,
		On
	}
}
