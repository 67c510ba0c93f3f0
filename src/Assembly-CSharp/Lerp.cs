/*
 * Moves a value toward a target by 1 - exp(-speed × deltaTime) of the gap, clamped to 0..1, so a
 * given speed converges at the same rate whatever the frame time.
 */
using System;
using UnityEngine;

public static class Lerp
{
	private static float Factor(float speed)
	{
		// Example: speed 10 and deltaTime 0.1 give 1 - e^-1, so about 0.63 of the gap closes this
		// frame.
		return Mathf.Clamp01(1f - Mathf.Exp(-speed * Time.deltaTime));
	}

	public static float Tween(float a, float b, float speed)
	{
		float num = a + (b - a) * Lerp.Factor(speed);
		return (Mathf.Abs(b - num) < 0.0001f) ? b : num; // arrives
	}

	public static double Tween(double a, double b, float speed)
	{
		// Unlike the float overload, this one and the others below never snap to b.
		return a + (b - a) * (double)Lerp.Factor(speed);
	}

	public static Vector2 Tween(Vector2 a, Vector2 b, float speed)
	{
		return a + (b - a) * Lerp.Factor(speed);
	}

	public static Vector3 Tween(Vector3 a, Vector3 b, float speed)
	{
		return a + (b - a) * Lerp.Factor(speed);
	}

	public static VectorLF3 Tween(VectorLF3 a, VectorLF3 b, float speed)
	{
		return a + (b - a) * (double)Lerp.Factor(speed);
	}

	public static Quaternion Tween(Quaternion a, Quaternion b, float speed)
	{
		return Quaternion.Slerp(a, b, Lerp.Factor(speed));
	}

	public static float TweenAngle(float a, float b, float speed)
	{
		return Mathf.LerpAngle(a, b, Lerp.Factor(speed));
	}
}
