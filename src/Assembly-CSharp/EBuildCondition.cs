/// <summary>
/// Outcome codes for a build check, starting at Ok with value 0.
/// </summary>
public enum EBuildCondition
{
	Ok,
	OutOfReach,
	Collide,
	NotEnoughItem,
	NeedResource,
	NeedWater,
	TooFar
}
