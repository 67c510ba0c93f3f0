/*
 * Picks the update phase, starting at 1, so the default value 0 names no phase.
 */
namespace GALRIDOR
{
	public enum UpdateMode
	{
		Update = 1,
		LateUpdate,
		FixedUpdate
	}
}
