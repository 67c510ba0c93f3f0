/*
 * Chooses whether rotation is expressed relative to the path or to the world.
 */
namespace GALRIDOR
{
	public enum RotationSpace
	{
		Path,
		World
	}
}
