/*
 * A serializable float hex coordinate in cube form, where a well-formed value has x + y + z equal
 * to zero. It converts to and from the integer hex type, IntVector3 and Unity's Vector3, and
 * offers arithmetic, six unit direction constants, hex-step distance, world-plane conversion and
 * rotation in sixty-degree steps. The two-axis setters and the cartesian setter rebuild the third
 * axis so the zero-sum rule holds, while constructors, operators and conversions copy components
 * unchecked, which leaves `valid` to test the rule.
 */
using System;
using UnityEngine;

[global::System.Serializable]
public struct HexVectorF
{
	public HexVectorF(HexVectorF vec)
	{
		this.x = vec.x;
		this.y = vec.y;
		this.z = vec.z;
	}

	public HexVectorF(HexVectorI vec)
	{
		this.x = (float)vec.x;
		this.y = (float)vec.y;
		this.z = (float)vec.z;
	}

	public HexVectorF(IntVector3 vec)
	{
		this.x = (float)vec.x;
		this.y = (float)vec.y;
		this.z = (float)vec.z;
	}

	public HexVectorF(Vector3 vec)
	{
		this.x = vec.x;
		this.y = vec.y;
		this.z = vec.z;
	}

	public HexVectorF(float x_, float y_, float z_)
	{
		this.x = x_;
		this.y = y_;
		this.z = z_;
	}

	public HexVectorF(int x_, int y_, int z_)
	{
		this.x = (float)x_;
		this.y = (float)y_;
		this.z = (float)z_;
	}

	/// <summary>
	/// Each direction below is a unit step whose components sum to zero, and Rotate(1) carries each
	/// one to the next in turn, for example right to rightdn.
	/// </summary>
	public static HexVectorF zero
	{
		get
		{
			return new HexVectorF(0f, 0f, 0f);
		}
	}

	public static HexVectorF leftup
	{
		get
		{
			return new HexVectorF(-1f, 0f, 1f);
		}
	}

	public static HexVectorF rightup
	{
		get
		{
			return new HexVectorF(0f, -1f, 1f);
		}
	}

	public static HexVectorF left
	{
		get
		{
			return new HexVectorF(-1f, 1f, 0f);
		}
	}

	public static HexVectorF right
	{
		get
		{
			return new HexVectorF(1f, -1f, 0f);
		}
	}

	public static HexVectorF leftdn
	{
		get
		{
			return new HexVectorF(0f, 1f, -1f);
		}
	}

	public static HexVectorF rightdn
	{
		get
		{
			return new HexVectorF(1f, 0f, -1f);
		}
	}

	/// <summary>
	/// The sum is compared against a tolerance rather than zero, since float rounding after
	/// arithmetic or the cartesian setter can leave a tiny residue; both bounds are strict, so a
	/// sum of exactly 1E-05 is invalid.
	/// </summary>
	public bool valid
	{
		get
		{
			float num = this.x + this.y + this.z;
			return global::HexVectorF.epsilon > num && num > -global::HexVectorF.epsilon;
		}
	}

	public Vector2 xy
	{
		get
		{
			return new Vector2(this.x, this.y);
		}
		// Only two axes are taken from the input; the remaining one is derived so x + y + z stays
		// zero, and the same pattern holds for every swizzle setter below.
		set
		{
			this.x = value.x;
			this.y = value.y;
			this.z = -this.x - this.y;
		}
	}

	public Vector2 yx
	{
		get
		{
			return new Vector2(this.y, this.x);
		}
		set
		{
			this.y = value.x;
			this.x = value.y;
			this.z = -this.x - this.y;
		}
	}

	public Vector2 zx
	{
		get
		{
			return new Vector2(this.z, this.x);
		}
		set
		{
			this.z = value.x;
			this.x = value.y;
			this.y = -this.x - this.z;
		}
	}

	public Vector2 xz
	{
		get
		{
			return new Vector2(this.x, this.z);
		}
		set
		{
			this.x = value.x;
			this.z = value.y;
			this.y = -this.x - this.z;
		}
	}

	public Vector2 yz
	{
		get
		{
			return new Vector2(this.y, this.z);
		}
		set
		{
			this.y = value.x;
			this.z = value.y;
			this.x = -this.z - this.y;
		}
	}

	public Vector2 zy
	{
		get
		{
			return new Vector2(this.z, this.y);
		}
		set
		{
			this.z = value.x;
			this.y = value.y;
			this.x = -this.z - this.y;
		}
	}

	/// <summary>
	/// Exact float comparison with no tolerance, so values that differ only by rounding compare
	/// unequal even when both are valid.
	/// </summary>
	public static bool operator ==(global::HexVectorF lhs, global::HexVectorF rhs)
	{
		return lhs.x == rhs.x && lhs.y == rhs.y && lhs.z == rhs.z;
	}

	public static bool operator !=(global::HexVectorF lhs, global::HexVectorF rhs)
	{
		return lhs.x != rhs.x || lhs.y != rhs.y || lhs.z != rhs.z;
	}

	public static bool operator ==(global::HexVectorF lhs, HexVectorI rhs)
	{
		return lhs.x == (float)rhs.x && lhs.y == (float)rhs.y && lhs.z == (float)rhs.z;
	}

	public static bool operator !=(global::HexVectorF lhs, HexVectorI rhs)
	{
		return lhs.x != (float)rhs.x || lhs.y != (float)rhs.y || lhs.z != (float)rhs.z;
	}

	public static global::HexVectorF operator *(global::HexVectorF lhs, float rhs)
	{
		return new global::HexVectorF(lhs.x * rhs, lhs.y * rhs, lhs.z * rhs);
	}

	public static global::HexVectorF operator /(global::HexVectorF lhs, float rhs)
	{
		return new global::HexVectorF(lhs.x / rhs, lhs.y / rhs, lhs.z / rhs);
	}

	public static global::HexVectorF operator -(global::HexVectorF vec)
	{
		return new global::HexVectorF(-vec.x, -vec.y, -vec.z);
	}

	public static global::HexVectorF operator -(global::HexVectorF lhs, global::HexVectorF rhs)
	{
		return new global::HexVectorF(lhs.x - rhs.x, lhs.y - rhs.y, lhs.z - rhs.z);
	}

	public static global::HexVectorF operator +(global::HexVectorF lhs, global::HexVectorF rhs)
	{
		return new global::HexVectorF(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z);
	}

	public static global::HexVectorF operator -(global::HexVectorF lhs, HexVectorI rhs)
	{
		return new global::HexVectorF(lhs.x - (float)rhs.x, lhs.y - (float)rhs.y, lhs.z - (float)rhs.z);
	}

	public static global::HexVectorF operator +(global::HexVectorF lhs, HexVectorI rhs)
	{
		return new global::HexVectorF(lhs.x + (float)rhs.x, lhs.y + (float)rhs.y, lhs.z + (float)rhs.z);
	}

	public static global::HexVectorF operator -(HexVectorI lhs, global::HexVectorF rhs)
	{
		return new global::HexVectorF((float)lhs.x - rhs.x, (float)lhs.y - rhs.y, (float)lhs.z - rhs.z);
	}

	public static global::HexVectorF operator +(HexVectorI lhs, global::HexVectorF rhs)
	{
		return new global::HexVectorF((float)lhs.x + rhs.x, (float)lhs.y + rhs.y, (float)lhs.z + rhs.z);
	}

	public static implicit operator global::HexVectorF(HexVectorI vec3)
	{
		return new global::HexVectorF((float)vec3.x, (float)vec3.y, (float)vec3.z);
	}

	public static implicit operator global::HexVectorF(Vector3 vec3)
	{
		return new global::HexVectorF(vec3.x, vec3.y, vec3.z);
	}

	public static implicit operator Vector3(global::HexVectorF vec3)
	{
		return new Vector3(vec3.x, vec3.y, vec3.z);
	}

	/// <summary>
	/// Sums only the positive components, which for a valid vector equals the number of hex steps
	/// from the origin: (2,-1,-1) gives 2 and leftup (-1,0,1) gives 1.
	/// </summary>
	public float magnitude
	{
		get
		{
			return ((this.x > 0f) ? this.x : 0f) + ((this.y > 0f) ? this.y : 0f) + ((this.z > 0f) ? this.z : 0f);
		}
	}

	/// <summary>
	/// Same rule as magnitude applied to rhs minus lhs; from (0,0,0) to (1,1,-2) the positive parts
	/// give 2, and swapping the arguments also gives 2 for valid inputs.
	/// </summary>
	public static float Distance(global::HexVectorF lhs, global::HexVectorF rhs)
	{
		float num = rhs.x - lhs.x;
		float num2 = rhs.y - lhs.y;
		float num3 = rhs.z - lhs.z;
		return ((num > 0f) ? num : 0f) + ((num2 > 0f) ? num2 : 0f) + ((num3 > 0f) ? num3 : 0f);
	}

	public float Distance(global::HexVectorF vec)
	{
		float num = vec.x - this.x;
		float num2 = vec.y - this.y;
		float num3 = vec.z - this.z;
		return ((num > 0f) ? num : 0f) + ((num2 > 0f) ? num2 : 0f) + ((num3 > 0f) ? num3 : 0f);
	}

	/// <summary>
	/// The y output is always 0, placing the hex on the horizontal plane; for a valid vector the z
	/// output reduces to 1.5 times z.
	/// </summary>
	public Vector3 cartesian
	{
		get
		{
			return new Vector3((this.x - this.y) * 0.8660254f, 0f, (2f * this.z - this.y - this.x) * 0.5f);
		}
		set
		{
			// The setter inverts the getter for valid vectors: right (1,-1,0) maps to roughly
			// (1.732,0,0), and setting that back yields x = 1, z = 0, then y = -1.
			this.x = -value.z / 3f + value.x * 0.57735026f;
			this.z = value.z / 1.5f;
			this.y = -this.x - this.z;
		}
	}

	public global::HexVectorF Rotate(int step)
	{
		// C# remainder keeps the sign of the dividend, so -1 stays -1 here and the correction
		// turns it into 5; any integer ends up in 0 to 5.
		step %= 6;
		if (step < 0)
		{
			step += 6;
		}
		switch (step)
		{
		case 0:
		default:
			return new global::HexVectorF(this.x, this.y, this.z);
		// Odd steps cycle the axes and negate them, even steps only cycle them, and step 3 is a
		// plain negation.
		case 1:
			return new global::HexVectorF(-this.y, -this.z, -this.x);
		case 2:
			return new global::HexVectorF(this.z, this.x, this.y);
		case 3:
			return new global::HexVectorF(-this.x, -this.y, -this.z);
		case 4:
			return new global::HexVectorF(this.y, this.z, this.x);
		case 5:
			return new global::HexVectorF(-this.z, -this.x, -this.y);
		}
	}

	/// <summary>
	/// Also reports equality with the integer hex type, IntVector3 and Vector3 when every component
	/// matches exactly after widening to float.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return false;
		}
		if (obj is global::HexVectorF)
		{
			global::HexVectorF hexVectorF = (global::HexVectorF)obj;
			return this.x == hexVectorF.x && this.y == hexVectorF.y && this.z == hexVectorF.z;
		}
		if (obj is HexVectorI)
		{
			HexVectorI hexVectorI = (HexVectorI)obj;
			return this.x == (float)hexVectorI.x && this.y == (float)hexVectorI.y && this.z == (float)hexVectorI.z;
		}
		if (obj is IntVector3)
		{
			IntVector3 intVector = (IntVector3)obj;
			return this.x == (float)intVector.x && this.y == (float)intVector.y && this.z == (float)intVector.z;
		}
		if (obj is Vector3)
		{
			Vector3 vector = (Vector3)obj;
			return this.x == vector.x && this.y == vector.y && this.z == vector.z;
		}
		return false;
	}

	public override int GetHashCode()
	{
		// Ignores z and truncates toward zero, so (1,-1,0) hashes to 39999, and fractional vectors
		// that truncate alike share a hash; equal vectors always give equal hashes.
		return (int)(this.x * 40000f + this.y);
	}

	public override string ToString()
	{
		// Output looks like HEX[1F,-1F,0F] for right; each number uses the current culture's
		// formatting.
		string text = "HEX[";
		float num = this.x;
		string text2 = text + num.ToString() + "F,";
		num = this.y;
		string text3 = text2 + num.ToString() + "F,";
		num = this.z;
		return text3 + num.ToString() + "F]";
	}

	public float x;

	public float y;

	public float z;

	/// <summary>
	/// Tolerance used only by `valid` on the component sum.
	/// </summary>
	private static float epsilon = 1E-05f;
}
