public enum EBuildCondition
{
	Ok,
	OutOfReach
}
