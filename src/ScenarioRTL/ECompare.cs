/*
 * Lists comparison operators starting at 1, so the default value 0 matches no operator.
 */
namespace ScenarioRTL
{
	public enum ECompare
	{
		Greater = 1,
		GreaterEqual,
		Equal,
		NotEqual,
		LessEqual,
		Less
	}
}
