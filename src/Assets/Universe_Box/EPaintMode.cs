namespace UniverseBox
{
	public enum EPaintMode : byte
	{
		/// <summary>
		/// Byte values 0 to 9 follow declaration order, so reordering renumbers the members.
		/// </summary>
		Normal,
		Lighten,
		Darken,
		Multiply,
		Screen,
		Burn,
		Dodge,
		Overlay,
		LinearBurn,
		LinearDodge
	}
}
