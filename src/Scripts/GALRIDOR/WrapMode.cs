/*
 * Sets the behaviour past the end: clamp, loop or ping-pong, with Clamp at 0.
 */
namespace GALRIDOR
{
	public enum WrapMode
	{
		Clamp,
		Loop,
		PingPong
	}
}
