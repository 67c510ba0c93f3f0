/// <summary>
/// Lists storage kinds. Storage is 0 like Default, Fuel is 1, and Filtered jumps to 9.
/// </summary>
public enum EStorageType
{
	Default,
	Fuel,
	Filtered = 9,
	Storage = 0,
}
