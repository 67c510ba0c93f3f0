public enum EBuildCondition
{
	Ok,
	OutOfReach,
	Collide,
	NotEnoughItem
}
