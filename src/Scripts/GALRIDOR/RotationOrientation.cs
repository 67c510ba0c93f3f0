/*
 * Chooses whether rotation is free or follows the forward or backward tangent.
 */
namespace GALRIDOR
{
	public enum RotationOrientation
	{
		Free,
		ForwardTangent,
		BackTangent
	}
}
