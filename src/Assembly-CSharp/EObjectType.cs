public enum EObjectType
{
	Entity,
	Vegetable,
	Vein,
	Prebuild,
}
