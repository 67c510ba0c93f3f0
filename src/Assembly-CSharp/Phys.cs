using UnityEngine;

public static class Phys
{
	public static bool RayCastSphere(Vector3 origin, Vector3 dir, float length, Vector3 center, float radius, out RCHCPU hit)
	{
		hit = default(RCHCPU);
		dir = dir.normalized;
		Vector3 oc = origin - center;
		float b = Vector3.Dot(oc, dir);
		float c = Vector3.Dot(oc, oc) - radius * radius;
		if (c > 0f && b > 0f)
		{
			return false;
		}
		float disc = b * b - c;
		if (disc < 0f)
		{
			return false;
		}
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
}
