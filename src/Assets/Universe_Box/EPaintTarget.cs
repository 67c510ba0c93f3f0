namespace UniverseBox
{
	public enum EPaintTarget : byte
	{
		/// <summary>
		/// Byte values 0 to 2 follow declaration order.
		/// </summary>
		Main,
		Level,
		Distort
	}
}
