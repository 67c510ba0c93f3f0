/*
 * Chooses between scaled (Normal) time and unscaled time.
 */
namespace GALRIDOR
{
	public enum TimeMode
	{
		Normal,
		Unscaled
	}
}
