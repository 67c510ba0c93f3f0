/// <summary>
/// Collider purpose kinds, numbered 0 to 2 in declared order.
/// </summary>
public enum EColliderUsage
{
	Build,
	Through,
	Physics
}
