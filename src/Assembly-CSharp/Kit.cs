/*
 * Helpers that project a point onto line ab as a parameter (0 at a, 1 at b) and swap two values.
 */
using UnityEngine;

public static class Kit
{
	public static float ClosestPoint2Straight(Vector3 a, Vector3 b, Vector3 p)
	{
		Vector3 vector = b - a;
		// For a=(0,0,0), b=(2,0,0) and p=(1,5,0) this gives 2/4 = 0.5.
		return Vector3.Dot(p - a, vector) / vector.sqrMagnitude;
	}

	public static void Swap<T>(ref T a, ref T b)
	{
		T t = a;
		a = b;
		b = t;
	}
}
