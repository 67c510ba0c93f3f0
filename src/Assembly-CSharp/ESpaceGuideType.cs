/// <summary>
/// Lists the kinds of target a space guide can show, with Default at 0.
/// </summary>
public enum ESpaceGuideType
{
	Default,
	Star,
	Planet,
	Ship,
	Rocket,
}
