/*
 * Chooses between a shared material and a separate material for each renderer.
 */
namespace GALRIDOR
{
	public enum MaterialType
	{
		Shared,
		UniqueForRenderer
	}
}
