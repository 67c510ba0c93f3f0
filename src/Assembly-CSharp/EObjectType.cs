/// <summary>
/// Names the kinds of object an id can refer to. None is explicitly 0, the same value as Entity, so
/// the two compare equal.
/// </summary>
public enum EObjectType
{
	Entity,
	Vegetable,
	Vein,
	Prebuild,
	None = 0,
}
