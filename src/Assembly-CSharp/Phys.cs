/*
 * Ray casts on the CPU against a sphere and against an oriented box. Each fills an RCHCPU with
 * distance, point and normal on a hit, and leaves it default on a miss. Both normalize the
 * direction, so length is in world units, and a ray that starts inside reports a hit at distance
 * 0.
 */
using UnityEngine;

public static class Phys
{
	public static bool RayCastSphere(Vector3 origin, Vector3 dir, float length, Vector3 center, float radius, out RCHCPU hit)
	{
		hit = default(RCHCPU);
		// With a unit direction the ray equation reduces to t² + 2bt + c = 0.
		dir = dir.normalized;
		Vector3 oc = origin - center;
		float b = Vector3.Dot(oc, dir);
		float c = Vector3.Dot(oc, oc) - radius * radius;
		// An origin outside the sphere (c > 0) that points away (b > 0) cannot hit.
		if (c > 0f && b > 0f)
		{
			return false;
		}
		float disc = b * b - c;
		if (disc < 0f)
		{
			return false;
		}
		// The nearer root; it is negative only when the origin is inside, and then it is clamped
		// to 0.
		float t = -b - Mathf.Sqrt(disc);
		if (t < 0f)
		{
			t = 0f;
		}
		if (t > length)
		{
			return false;
		}
		hit.dist = t;
		hit.point = origin + dir * t;
		hit.normal = (hit.point - center).normalized;
		return true;
	}

	// a ray against a box of half sizes extents at center turned by rot (slabs in the box's frame)
	public static bool RayCastOBB(Vector3 origin, Vector3 dir, float length, Vector3 extents, Vector3 center, Quaternion rot, out RCHCPU hit)
	{
		hit = default(RCHCPU);
		Quaternion inv = Quaternion.Inverse(rot);
		Vector3 o = inv * (origin - center);
		Vector3 d = inv * dir.normalized;
		float tmin = 0f;
		float tmax = length;
		int axis = -1;
		for (int i = 0; i < 3; i++)
		{
			// The ray is parallel to this pair of planes: it misses unless the origin already lies
			// between them.
			if (Mathf.Abs(d[i]) < 1E-06f)
			{
				if (Mathf.Abs(o[i]) > extents[i])
				{
					return false;
				}
				continue;
			}
			// Entry and exit distances for this pair of planes, swapped so that t1 is the nearer.
			float t1 = (-extents[i] - o[i]) / d[i];
			float t2 = (extents[i] - o[i]) / d[i];
			if (t1 > t2)
			{
				float t = t1;
				t1 = t2;
				t2 = t;
			}
			if (t1 > tmin)
			{
				tmin = t1;
				axis = i;
			}
			tmax = Mathf.Min(tmax, t2);
			if (tmin > tmax)
			{
				return false;
			}
		}
		Vector3 n = Vector3.zero;
		if (axis >= 0)
		{
			// The normal of the last slab entered faces against the ray; it stays zero when the
			// ray starts inside the box.
			n[axis] = (d[axis] > 0f) ? -1f : 1f;
		}
		hit.dist = tmin;
		hit.point = origin + dir.normalized * tmin;
		hit.normal = rot * n;
		return true;
	}
}
