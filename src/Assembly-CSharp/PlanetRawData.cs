/*
 * Stores a planet's surface as a stride×stride grid of latitude and longitude samples, where
 * stride is twice precision plus one. Each sample has a unit vertex, a height in hundredths, a
 * biome byte and two 2-bit modification fields, packed two samples to a byte, and the data also
 * holds pools of vegetables and veins. QueryIndex maps a direction to its sample, and the height
 * queries read through it; the modified query blends toward a flattened plane by mod level.
 */
using System;
using UnityEngine;

public class PlanetRawData
{
	public PlanetRawData(int _precision, float _radius)
	{
		this.precision = _precision;
		this.radius = _radius;
		// Precision 200 gives a stride of 402 and 161604 samples.
		this.stride = (this.precision + 1) * 2;
		this.dataLength = this.stride * this.stride;
		this.vertices = new Vector3[this.dataLength];
		this.heightData = new ushort[this.dataLength];
		this.biomoData = new byte[this.dataLength];
		// Half a byte per sample, rounded up.
		this.modData = new byte[(this.dataLength + 1) / 2];
		this.vegeIds = new ushort[this.dataLength];
		this.vegePool = new VegeData[64];
		this.veinPool = new VeinData[64];
		// Index 0 stays unused, so id 0 means none.
		this.vegeCursor = 1;
		this.veinCursor = 1;
	}

	public void CalcVerts()
	{
		for (int i = 0; i < this.dataLength; i++)
		{
			// Row i / stride is the latitude from the south pole to the north at cell centres, and
			// column i % stride is the longitude over a full turn; for example, row 0 of 402 sits
			// at -90° + 180°·0.5/402.
			double num = ((double)(i / this.stride) + 0.5) / (double)this.stride * 3.1415926535897931 - 1.5707963267948966;
			double num2 = ((double)(i % this.stride) + 0.5) / (double)this.stride * 6.2831853071795862;
			this.vertices[i] = new Vector3((float)(Math.Cos(num) * Math.Sin(num2)), (float)Math.Sin(num), (float)(Math.Cos(num) * Math.Cos(num2)));
		}
	}

	public int QueryIndex(Vector3 vpos)
	{
		float magnitude = vpos.magnitude;
		if (magnitude < 1E-06f)
		{
			// A near-zero vector maps to sample 0.
			return 0;
		}
		double num = Math.Asin((double)Mathf.Clamp(vpos.y / magnitude, -1f, 1f));
		// Longitude is measured from +z toward +x, matching CalcVerts, and moved into [0, 2π).
		double num2 = Math.Atan2((double)vpos.x, (double)vpos.z);
		if (num2 < 0.0)
		{
			num2 += 6.2831853071795862;
		}
		int num3 = (int)((num + 1.5707963267948966) / 3.1415926535897931 * (double)this.stride);
		int num4 = (int)(num2 / 6.2831853071795862 * (double)this.stride);
		// Clamped so that the poles and a full turn still land inside the grid.
		num3 = ((num3 < 0) ? 0 : ((num3 >= this.stride) ? (this.stride - 1) : num3));
		num4 = ((num4 < 0) ? 0 : ((num4 >= this.stride) ? (this.stride - 1) : num4));
		return num3 * this.stride + num4;
	}

	public float QueryHeight(Vector3 vpos)
	{
		// Raw height in world units, e.g. 20020 reads as 200.2.
		return (float)this.heightData[this.QueryIndex(vpos)] * 0.01f;
	}

	public int AddVegeData(VegeData vege)
	{
		if (this.vegeCursor >= this.vegePool.Length)
		{
			// Ids come from the cursor, and the pool doubles when it is full.
			Array.Resize<VegeData>(ref this.vegePool, this.vegePool.Length * 2);
		}
		vege.id = this.vegeCursor;
		this.vegePool[this.vegeCursor++] = vege;
		return vege.id;
	}

	public int AddVeinData(VeinData vein)
	{
		if (this.veinCursor >= this.veinPool.Length)
		{
			Array.Resize<VeinData>(ref this.veinPool, this.veinPool.Length * 2);
		}
		vein.id = this.veinCursor;
		this.veinPool[this.veinCursor++] = vein;
		return vein.id;
	}

	public void EraseVegetableAtPoint(Vector3 vpos)
	{
		Vector3 normalized = vpos.normalized;
		for (int i = 1; i < this.vegeCursor; i++)
		{
			// Removes vegetables within 2 units of the point: the distance between unit
			// directions, scaled by the radius and squared, is compared against 4.
			if (this.vegePool[i].id != 0 && (this.vegePool[i].pos.normalized - normalized).sqrMagnitude * this.radius * this.radius < 4f)
			{
				this.vegePool[i].SetNull();
			}
		}
	}

	public int GetModLevel(int index)
	{
		// The low two bits of the sample's nibble: an even index uses bits 0–1, an odd index bits
		// 4–5.
		return this.modData[index >> 1] >> ((index & 1) << 2) & 3;
	}

	public int GetModPlane(int index)
	{
		// Bits 2–3 of the sample's nibble.
		return this.modData[index >> 1] >> ((index & 1) << 2) + 2 & 3;
	}

	public bool AddModLevel(int index, int level)
	{
		// Levels only rise; an equal or lower level returns false and writes nothing.
		if (level <= this.GetModLevel(index))
		{
			return false;
		}
		int num = (index & 1) << 2;
		// Clears the two level bits and writes the new level; only the values 0–3 fit.
		this.modData[index >> 1] = (byte)(((int)this.modData[index >> 1] & ~(3 << num)) | (level & 3) << num);
		return true;
	}

	public void SetModPlane(int index, int plane)
	{
		int num = ((index & 1) << 2) + 2;
		this.modData[index >> 1] = (byte)(((int)this.modData[index >> 1] & ~(3 << num)) | (plane & 3) << num);
	}

	public float QueryModifiedHeight(Vector3 vpos)
	{
		int num = this.QueryIndex(vpos);
		float num2 = (float)this.heightData[num] * 0.01f;
		int modLevel = this.GetModLevel(num);
		if (modLevel == 0)
		{
			return num2;
		}
		// The plane height is radius + 0.2 plus plane times 4/3. Levels 1–3 move a third, two
		// thirds or all of the way from the ground to it; for example, radius 200, plane 0 and
		// level 3 give 200.2.
		float num3 = this.radius + 0.2f + (float)this.GetModPlane(num) * 1.3333333f;
		return Mathf.Lerp(num2, num3, (float)modLevel / 3f);
	}

	public int precision;

	public float radius;

	public int stride;

	public int dataLength;

	public Vector3[] vertices;

	public ushort[] heightData;

	public byte[] biomoData;

	public byte[] modData;

	public ushort[] vegeIds;

	public VegeData[] vegePool;

	public int vegeCursor;

	public VeinData[] veinPool;

	public int veinCursor;
}
