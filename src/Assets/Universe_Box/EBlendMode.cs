namespace UniverseBox
{
	public enum EBlendMode : short
	{
		/// <summary>
		/// Only member. Its value is 101, so default(EBlendMode) names no member.
		/// </summary>
		Additive = 101
	}
}
