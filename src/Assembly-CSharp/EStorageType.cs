public enum EStorageType
{
	Default,
	Fuel,
	Filtered = 9,
}
