/// <summary>
/// Ties a raycast hit to the object that was struck, given as its object type and id.
/// </summary>
public struct RaycastData
{
	public EObjectType objType;

	public int objId;

	public RCHCPU rch;
}
