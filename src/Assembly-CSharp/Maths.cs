/*
 * Static helpers for positions on spherical planets and in space. They cover quaternion and
 * axis-angle rotation in double precision on VectorLF3, splitting a vector against a normal, and a
 * rotation aligned to the surface. They also interpolate in latitude, longitude and radius,
 * convert a position to degrees and minutes, and apply stepped smoothing curves. The Vector3
 * rotation overloads widen to VectorLF3 and share the same code.
 */
using System;
using UnityEngine;

public static class Maths
{
	public static double Clamp01(double v)
	{
		if (v < 0.0)
		{
			return 0.0;
		}
		if (v > 1.0)
		{
			return 1.0;
		}
		return v;
	}

	public static Vector3 QRotate(Quaternion q, Vector3 v)
	{
		return Maths.QRotateLF(q, new VectorLF3(v.x, v.y, v.z));
	}

	public static Vector3 QInvRotate(Quaternion q, Vector3 v)
	{
		return Maths.QInvRotateLF(q, new VectorLF3(v.x, v.y, v.z));
	}

	public static VectorLF3 QRotateLF(Quaternion q, VectorLF3 v)
	{
		double num = (double)q.x;
		double num2 = (double)q.y;
		double num3 = (double)q.z;
		double num4 = (double)q.w;
		// Computes v + 2w(u×v) + 2u×(u×v) with u = (x, y, z), which is a rotation only when the
		// quaternion has unit length.
		double num5 = num2 * v.z - num3 * v.y;
		double num6 = num3 * v.x - num * v.z;
		double num7 = num * v.y - num2 * v.x;
		double num8 = num2 * num7 - num3 * num6;
		double num9 = num3 * num5 - num * num7;
		double num10 = num * num6 - num2 * num5;
		return new VectorLF3(v.x + 2.0 * (num4 * num5 + num8), v.y + 2.0 * (num4 * num6 + num9), v.z + 2.0 * (num4 * num7 + num10));
	}

	public static VectorLF3 QInvRotateLF(Quaternion q, VectorLF3 v)
	{
		// Negating x, y and z gives the conjugate, which for a unit quaternion is the inverse
		// rotation.
		q.x = -q.x;
		q.y = -q.y;
		q.z = -q.z;
		return Maths.QRotateLF(q, v);
	}

	public static VectorLF3 RotateLF(double axisx, double axisy, double axisz, double angle, VectorLF3 v)
	{
		// Rodrigues' rotation by angle, in radians, about an axis used as given, so it should have
		// unit length.
		double num = Math.Cos(angle);
		double num2 = Math.Sin(angle);
		double num3 = axisx * v.x + axisy * v.y + axisz * v.z;
		double num4 = axisy * v.z - axisz * v.y;
		double num5 = axisz * v.x - axisx * v.z;
		double num6 = axisx * v.y - axisy * v.x;
		return new VectorLF3(v.x * num + num4 * num2 + axisx * num3 * (1.0 - num), v.y * num + num5 * num2 + axisy * num3 * (1.0 - num), v.z * num + num6 * num2 + axisz * num3 * (1.0 - num));
	}

	public static VectorLF3 HorzVector(VectorLF3 v, VectorLF3 normal)
	{
		VectorLF3 normalized = normal.normalized;
		return v - normalized * VectorLF3.Dot(v, normalized);
	}

	public static void HorzVertVector(VectorLF3 v, VectorLF3 normal, out VectorLF3 horz, out VectorLF3 vert)
	{
		VectorLF3 normalized = normal.normalized;
		// vert is the part of v along the normal and horz is the rest, so horz + vert equals v;
		// the normal need not have unit length.
		vert = normalized * VectorLF3.Dot(v, normalized);
		horz = v - vert;
	}

	public static Vector3 EulerUp(Vector3 euler)
	{
		return Quaternion.Euler(euler) * Vector3.up;
	}

	public static Quaternion SphericalRotation(Vector3 pos, float angle)
	{
		Vector3 normalized = pos.normalized;
		Vector3 vector = Vector3.Cross(normalized, Vector3.up);
		Vector3 forward;
		// Near the poles pos is almost parallel to world up and the cross product is tiny, so
		// world right is used to build the tangent instead.
		if (vector.sqrMagnitude < 1E-08f)
		{
			forward = Vector3.Cross(Vector3.right, normalized);
		}
		else
		{
			forward = Vector3.Cross(vector.normalized, normalized);
		}
		// The result's up is the surface normal at pos, and angle, in degrees, then turns it about
		// that normal.
		return Quaternion.LookRotation(forward, normalized) * Quaternion.AngleAxis(angle, Vector3.up);
	}

	public static Vector3 Elerp(Vector3 a, Vector3 b, float t)
	{
		float magnitude = a.magnitude;
		float magnitude2 = b.magnitude;
		// Latitude comes from asin(y / length), clamped and guarded against a zero vector, and
		// longitude comes from atan2(x, z).
		float num = Mathf.Asin(Mathf.Clamp(a.y / Mathf.Max(magnitude, 1E-06f), -1f, 1f));
		float num2 = Mathf.Asin(Mathf.Clamp(b.y / Mathf.Max(magnitude2, 1E-06f), -1f, 1f));
		float num3 = Mathf.Atan2(a.x, a.z);
		float num4 = Mathf.Atan2(b.x, b.z);
		float num5 = num4 - num3;
		// Wraps the longitude gap into -π..π so the path takes the shorter way round. Example:
		// 170° to -170° is a gap of -340°, wrapped to +20°.
		if (num5 > 3.14159274f)
		{
			num5 -= 6.28318548f;
		}
		else if (num5 < -3.14159274f)
		{
			num5 += 6.28318548f;
		}
		float num6 = num + (num2 - num) * t;
		float f = num3 + num5 * t;
		float num7 = magnitude + (magnitude2 - magnitude) * t;
		float num8 = Mathf.Cos(num6) * num7;
		return new Vector3(Mathf.Sin(f) * num8, Mathf.Sin(num6) * num7, Mathf.Cos(f) * num8);
	}

	public static void GetLatitudeLongitude(Vector3 pos, out int latd, out int latf, out int logd, out int logf, out bool north, out bool south, out bool west, out bool east)
	{
		double lat;
		double lng;
		double dist;
		Maths.GetLatLng(pos, out lat, out lng, out dist);
		// Rounds to the nearest arc-minute before splitting into degrees and minutes. Example:
		// 30.51° is 1830.6 minutes, which rounds to 1831 and gives 30° 31'.
		int latMinutes = (int)(Math.Abs(lat) * 60.0 + 0.5);
		int lngMinutes = (int)(Math.Abs(lng) * 60.0 + 0.5);
		latd = latMinutes / 60;
		latf = latMinutes % 60;
		logd = lngMinutes / 60;
		logf = lngMinutes % 60;
		// A hemisphere flag stays false when the rounded value is 0, and east and west are also
		// false at exactly 180° (10800 minutes).
		north = (lat > 0.0 && latMinutes > 0);
		south = (lat < 0.0 && latMinutes > 0);
		west = (lng < 0.0 && lngMinutes > 0 && lngMinutes < 10800);
		east = (lng > 0.0 && lngMinutes > 0 && lngMinutes < 10800);
	}

	public static void GetLatitudeLongitudeSpace(VectorLF3 pos, out int latd, out int latf, out int logd, out int logf, out double dist, out bool positive, out bool negative)
	{
		double lat;
		double lng;
		Maths.GetLatLng(pos, out lat, out lng, out dist);
		// Space longitude runs from 0 to 360, and the modulo folds a value that rounds to 21600
		// minutes back to 0.
		if (lng < 0.0)
		{
			lng += 360.0;
		}
		int latMinutes = (int)(Math.Abs(lat) * 60.0 + 0.5);
		int lngMinutes = (int)(lng * 60.0 + 0.5) % 21600;
		latd = latMinutes / 60;
		latf = latMinutes % 60;
		logd = lngMinutes / 60;
		logf = lngMinutes % 60;
		positive = (lat > 0.0 && latMinutes > 0);
		negative = (lat < 0.0 && latMinutes > 0);
	}

	private static void GetLatLng(VectorLF3 pos, out double lat, out double lng, out double dist)
	{
		dist = pos.magnitude;
		// A point at the origin gives latitude and longitude 0 instead of dividing by zero.
		if (dist < 1E-09)
		{
			lat = 0.0;
			lng = 0.0;
			return;
		}
		lat = Math.Asin(Math.Max(-1.0, Math.Min(1.0, pos.y / dist))) * 57.29577951308232;
		// Results are in degrees: longitude 0 lies along -z and positive x has positive longitude.
		lng = Math.Atan2(pos.x, -pos.z) * 57.29577951308232;
	}

	public static double Levelize(double f, double level = 1.0, double offset = 0.0)
	{
		f = f / level - offset;
		double num = Math.Floor(f);
		double num2 = f - num;
		// Smoothstep on the fractional part makes the value linger near each multiple of level,
		// and offset shifts where the steps fall. Example: f 2.25 with level 1 gives 2 + 0.15625 =
		// 2.15625.
		num2 = (3.0 - num2 - num2) * num2 * num2;
		return (num + num2 + offset) * level;
	}

	public static double Levelize2(double f, double level = 1.0, double offset = 0.0)
	{
		f = f / level - offset;
		double num = Math.Floor(f);
		double num2 = f - num;
		// Smoothstep is applied twice for flatter plateaus and steeper steps, and Levelize3
		// applies it three times.
		num2 = (3.0 - num2 - num2) * num2 * num2;
		num2 = (3.0 - num2 - num2) * num2 * num2;
		return (num + num2 + offset) * level;
	}

	public static double Levelize3(double f, double level = 1.0, double offset = 0.0)
	{
		f = f / level - offset;
		double num = Math.Floor(f);
		double num2 = f - num;
		num2 = (3.0 - num2 - num2) * num2 * num2;
		num2 = (3.0 - num2 - num2) * num2 * num2;
		num2 = (3.0 - num2 - num2) * num2 * num2;
		return (num + num2 + offset) * level;
	}

	public static void ForwardUp(Quaternion q, out Vector3 forward, out Vector3 up)
	{
		forward = q * Vector3.forward;
		up = q * Vector3.up;
	}
}
