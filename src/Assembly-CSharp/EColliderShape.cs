/// <summary>
/// Collider geometry kinds: box, capsule or sphere, numbered 0 to 2.
/// </summary>
public enum EColliderShape
{
	Box,
	Capsule,
	Sphere
}
