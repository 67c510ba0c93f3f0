/*
 * Sets which ends of playback stop motion; PlayForever, at 0, stops at neither.
 */
namespace GALRIDOR
{
	public enum PlayMode
	{
		PlayForever,
		StopWhenForwardToEnding,
		StopWhenBackToBeginning,
		BothStop
	}
}
