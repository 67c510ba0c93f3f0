/*
 * Three-component vector of doubles with arithmetic operators, dot and cross products, an angle in
 * degrees, and implicit conversion to and from Vector3. Mixed operators accept a Vector3 on either
 * side and widen its floats before the arithmetic, so the result stays in double precision.
 * Equality compares components exactly.
 */
using System;
using UnityEngine;

[Serializable]
public struct VectorLF3
{
	public VectorLF3(double x_, double y_, double z_)
	{
		this.x = x_;
		this.y = y_;
		this.z = z_;
	}

	public VectorLF3(float x_, float y_, float z_)
	{
		this.x = (double)x_;
		this.y = (double)y_;
		this.z = (double)z_;
	}

	public static VectorLF3 zero
	{
		get
		{
			return new VectorLF3(0.0, 0.0, 0.0);
		}
	}

	public double sqrMagnitude
	{
		get
		{
			return this.x * this.x + this.y * this.y + this.z * this.z;
		}
	}

	public double magnitude
	{
		get
		{
			return Math.Sqrt(this.x * this.x + this.y * this.y + this.z * this.z);
		}
	}

	public VectorLF3 normalized
	{
		get
		{
			double num = Math.Sqrt(this.x * this.x + this.y * this.y + this.z * this.z);
			// Lengths below 1e-34 return the zero vector rather than dividing by a near-zero
			// length.
			if (num < 1E-34)
			{
				return new VectorLF3(0.0, 0.0, 0.0);
			}
			return new VectorLF3(this.x / num, this.y / num, this.z / num);
		}
	}

	public static double Dot(VectorLF3 a, VectorLF3 b)
	{
		return a.x * b.x + a.y * b.y + a.z * b.z;
	}

	public static VectorLF3 Cross(VectorLF3 a, VectorLF3 b)
	{
		// Gives a cross b: (1,0,0) with (0,1,0) yields (0,0,1).
		return new VectorLF3(a.y * b.z - b.y * a.z, a.z * b.x - b.z * a.x, a.x * b.y - b.x * a.y);
	}

	public static double AngleDEG(VectorLF3 a, VectorLF3 b)
	{
		// Returns 0 when either vector has zero length.
		double num = Math.Sqrt(a.sqrMagnitude * b.sqrMagnitude);
		if (num < 1E-34)
		{
			return 0.0;
		}
		double num2 = VectorLF3.Dot(a, b) / num;
		// Rounding can push the cosine just past 1 or -1, where Acos gives NaN, so it is clamped;
		// (1,0,0) and (0,1,0) give cosine 0 and hence 90 degrees.
		if (num2 > 1.0)
		{
			num2 = 1.0;
		}
		else if (num2 < -1.0)
		{
			num2 = -1.0;
		}
		// The factor is degrees per radian.
		return Math.Acos(num2) * 57.295779513082323;
	}

	public static VectorLF3 operator +(VectorLF3 lhs, VectorLF3 rhs)
	{
		return new VectorLF3(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z);
	}

	public static VectorLF3 operator +(VectorLF3 lhs, Vector3 rhs)
	{
		// The Vector3 is widened first, so the sum keeps double precision instead of narrowing
		// through the implicit conversion.
		return new VectorLF3(lhs.x + (double)rhs.x, lhs.y + (double)rhs.y, lhs.z + (double)rhs.z);
	}

	public static VectorLF3 operator +(Vector3 lhs, VectorLF3 rhs)
	{
		return new VectorLF3((double)lhs.x + rhs.x, (double)lhs.y + rhs.y, (double)lhs.z + rhs.z);
	}

	public static VectorLF3 operator -(VectorLF3 lhs, VectorLF3 rhs)
	{
		return new VectorLF3(lhs.x - rhs.x, lhs.y - rhs.y, lhs.z - rhs.z);
	}

	public static VectorLF3 operator -(VectorLF3 lhs, Vector3 rhs)
	{
		return new VectorLF3(lhs.x - (double)rhs.x, lhs.y - (double)rhs.y, lhs.z - (double)rhs.z);
	}

	public static VectorLF3 operator -(Vector3 lhs, VectorLF3 rhs)
	{
		return new VectorLF3((double)lhs.x - rhs.x, (double)lhs.y - rhs.y, (double)lhs.z - rhs.z);
	}

	public static VectorLF3 operator -(VectorLF3 v)
	{
		return new VectorLF3(-v.x, -v.y, -v.z);
	}

	public static VectorLF3 operator *(VectorLF3 lhs, double rhs)
	{
		return new VectorLF3(lhs.x * rhs, lhs.y * rhs, lhs.z * rhs);
	}

	public static VectorLF3 operator *(VectorLF3 lhs, float rhs)
	{
		return new VectorLF3(lhs.x * (double)rhs, lhs.y * (double)rhs, lhs.z * (double)rhs);
	}

	public static VectorLF3 operator *(double lhs, VectorLF3 rhs)
	{
		return new VectorLF3(lhs * rhs.x, lhs * rhs.y, lhs * rhs.z);
	}

	public static VectorLF3 operator *(float lhs, VectorLF3 rhs)
	{
		return new VectorLF3((double)lhs * rhs.x, (double)lhs * rhs.y, (double)lhs * rhs.z);
	}

	public static VectorLF3 operator /(VectorLF3 lhs, double rhs)
	{
		return new VectorLF3(lhs.x / rhs, lhs.y / rhs, lhs.z / rhs);
	}

	public static VectorLF3 operator /(VectorLF3 lhs, float rhs)
	{
		return new VectorLF3(lhs.x / (double)rhs, lhs.y / (double)rhs, lhs.z / (double)rhs);
	}

	public static bool operator ==(VectorLF3 lhs, VectorLF3 rhs)
	{
		// Exact comparison: values that differ only by rounding are unequal, and a vector with a
		// NaN component is never equal to itself.
		return lhs.x == rhs.x && lhs.y == rhs.y && lhs.z == rhs.z;
	}

	public static bool operator !=(VectorLF3 lhs, VectorLF3 rhs)
	{
		return lhs.x != rhs.x || lhs.y != rhs.y || lhs.z != rhs.z;
	}

	public override bool Equals(object obj)
	{
		return obj is VectorLF3 && this == (VectorLF3)obj;
	}

	public override int GetHashCode()
	{
		// Shifting the y and z hashes makes swapped components usually hash differently.
		return this.x.GetHashCode() ^ this.y.GetHashCode() << 2 ^ this.z.GetHashCode() >> 2;
	}

	public static implicit operator Vector3(VectorLF3 v)
	{
		// Narrowing to float keeps about seven significant digits; near 24000000, floats are 2
		// apart, so 24000000.3 becomes 24000000.
		return new Vector3((float)v.x, (float)v.y, (float)v.z);
	}

	public static implicit operator VectorLF3(Vector3 v)
	{
		// Widening from float is exact.
		return new VectorLF3((double)v.x, (double)v.y, (double)v.z);
	}

	public double x;

	public double y;

	public double z;

	public static VectorLF3 unit_y
	{
		get
		{
			return new VectorLF3(0.0, 1.0, 0.0);
		}
	}

	public static VectorLF3 unit_z
	{
		get
		{
			return new VectorLF3(0.0, 0.0, 1.0);
		}
	}
}
