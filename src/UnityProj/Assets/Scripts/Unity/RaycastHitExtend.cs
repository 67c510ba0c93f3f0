/*
 * Recovers interpolated vertex data at a raycast hit by weighting the hit triangle's three vertex
 * values with the hit's barycentric coordinates. The two texcoord methods return Unity's own
 * textureCoord or textureCoord2, unless the hit collider is a MeshCollider whose local scale has
 * an odd number of negative axes; in that case they weight the mesh's matching UV channel
 * themselves. GetBaryNormal does the same weighting for normals taken from arrays the caller
 * passes in.
 */
using UnityEngine;
using UnityEngine.U2D;

public static class RaycastHitExtend
{
	public static Vector2 GetInversableTexcoord(this RaycastHit rch)
	{
		Transform t = rch.collider.transform;
		float sx = Mathf.Sign(t.localScale.x);
		float sy = Mathf.Sign(t.localScale.y);
		float sz = Mathf.Sign(t.localScale.z);
		// The product of the axis signs is negative only for a mirrored scale: (-1, 2, 1) gives
		// -1, while (-1, -1, 1) gives +1. Mathf.Sign counts 0 as positive.
		float s = sx * sy * sz;

		// Not inverted
		if (s > 0)
			return rch.textureCoord;

		// Only meshcollider can be inverted
		MeshCollider c = rch.collider as MeshCollider;
		if (c == null)
			return rch.textureCoord;

		// Inverted
		Mesh m = c.sharedMesh;

		Vector2 the_uv0 = m.uv[m.triangles[rch.triangleIndex * 3 + 0]];
		Vector2 the_uv1 = m.uv[m.triangles[rch.triangleIndex * 3 + 1]];
		Vector2 the_uv2 = m.uv[m.triangles[rch.triangleIndex * 3 + 2]];
		// Weight y goes to the third vertex and weight z to the second, which swaps the pairing
		// used in GetBaryNormal.
		return (the_uv0 * rch.barycentricCoordinate.x +
				the_uv2 * rch.barycentricCoordinate.y +
			    the_uv1 * rch.barycentricCoordinate.z);
	}

    /// <summary>
    /// The weighted sum is returned without normalizing. tris and norms must belong to the hit
    /// mesh, with three consecutive tris entries per triangle.
    /// </summary>
    public static Vector3 GetBaryNormal(this RaycastHit rch, int[] tris, Vector3[] norms)
    {
        Vector3 normal0 = norms[tris[rch.triangleIndex * 3 + 0]];
        Vector3 normal1 = norms[tris[rch.triangleIndex * 3 + 1]];
        Vector3 normal2 = norms[tris[rch.triangleIndex * 3 + 2]];
        return (normal0 * rch.barycentricCoordinate.x +
                    normal1 * rch.barycentricCoordinate.y +
                    normal2 * rch.barycentricCoordinate.z);
    }

    public static Vector2 GetInversableTexcoord2(this RaycastHit rch)
    {
        Transform t = rch.collider.transform;
        float sx = Mathf.Sign(t.localScale.x);
        float sy = Mathf.Sign(t.localScale.y);
        float sz = Mathf.Sign(t.localScale.z);
        float s = sx * sy * sz;

        // Not inverted
        if (s > 0)
            return rch.textureCoord2;

        // Only meshcollider can be inverted
        MeshCollider c = rch.collider as MeshCollider;
        if (c == null)
            return rch.textureCoord2;

        // Inverted
        Mesh m = c.sharedMesh;

        Vector2 the_uv0 = m.uv2[m.triangles[rch.triangleIndex * 3 + 0]];
        Vector2 the_uv1 = m.uv2[m.triangles[rch.triangleIndex * 3 + 1]];
        Vector2 the_uv2 = m.uv2[m.triangles[rch.triangleIndex * 3 + 2]];
        return (the_uv0 * rch.barycentricCoordinate.x +
                the_uv2 * rch.barycentricCoordinate.y + 
                the_uv1 * rch.barycentricCoordinate.z);
    }
}
