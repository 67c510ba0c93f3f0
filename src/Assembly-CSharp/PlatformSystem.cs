/*
 * Holds a planet's foundation map, with one byte per cell of a latitude and longitude grid that is
 * 200 rows by 400 columns. Zero means bare terrain and any other value is a paved type.
 * GetReformIndexForPosition maps a surface point to a cell index, and GetReformType reads that
 * cell. Export and Import write and read the map after a leading version int. Free drops the data
 * and releases the two compute buffers.
 */
using System;
using System.IO;
using UnityEngine;

public class PlatformSystem
{
	public PlanetData planet;

	public byte[] reformData;

	public const int kSegment = 200;

	/// <summary>
	/// 200 rows of 400 cells each gives 80000 cells, the same size as reformData.
	/// </summary>
	public int maxReformCount = PlatformSystem.kSegment * PlatformSystem.kSegment * 2;

	/// <summary>
	/// Entry i is the start of row i in reformData, so row 3 starts at 1200.
	/// </summary>
	public int[] reformOffsets = PlatformSystem.RowOffsets();

	public ComputeBuffer reformOffsetsBuffer = new ComputeBuffer(PlatformSystem.kSegment, 4);

	public ComputeBuffer reformDataBuffer = new ComputeBuffer(PlatformSystem.kSegment * PlatformSystem.kSegment / 2, 4);

	private static int[] RowOffsets()
	{
		int[] offsets = new int[PlatformSystem.kSegment];
		for (int i = 0; i < offsets.Length; i++)
		{
			offsets[i] = i * PlatformSystem.kSegment * 2;
		}
		return offsets;
	}

	public PlatformSystem(PlanetData _planet)
	{
		this.planet = _planet;
		this.reformData = new byte[PlatformSystem.kSegment * PlatformSystem.kSegment * 2];
	}

	/// <summary>
	/// Leaves reformData null; Import is expected to fill it.
	/// </summary>
	public PlatformSystem(PlanetData _planet, bool import)
	{
		this.planet = _planet;
	}

	public void Free()
	{
		this.reformData = null;
		this.planet = null;
		this.reformOffsetsBuffer.Release();
		this.reformDataBuffer.Release();
	}

	public int GetReformIndexForPosition(Vector3 pos)
	{
		if (this.reformData == null || pos.sqrMagnitude < 0.0001f)
		{
			return -1;
		}
		Vector3 dir = pos.normalized;
		// Latitude maps from -90..90 degrees to rows 0..200. The equator gives (0/π + 0.5) * 200 =
		// 100, and the north pole gives 200, which is clamped to 199.
		int lat = (int)((Mathf.Asin(Mathf.Clamp(dir.y, -1f, 1f)) / 3.1415927f + 0.5f) * (float)PlatformSystem.kSegment);
		// Longitude maps from -180..180 degrees to columns 0..400. The direction (1,0,0) gives
		// atan2 0, so it lands in column 200 and cell 100*400 + 200 = 40200.
		int lon = (int)((Mathf.Atan2(dir.z, dir.x) / 6.2831855f + 0.5f) * (float)(PlatformSystem.kSegment * 2));
		lat = Mathf.Clamp(lat, 0, PlatformSystem.kSegment - 1);
		lon = Mathf.Clamp(lon, 0, PlatformSystem.kSegment * 2 - 1);
		int index = lat * PlatformSystem.kSegment * 2 + lon;
		return (index < this.reformData.Length) ? index : -1;
	}

	public int GetReformType(int index)
	{
		if (this.reformData == null || index < 0 || index >= this.reformData.Length)
		{
			return 0;
		}
		return (int)this.reformData[index];
	}

	public bool IsTerrainMapping(int type)
	{
		// Type 0 is the value of an unpaved cell, and also what GetReformType returns for an
		// out-of-range index.
		return type == 0;
	}

	public void Export(BinaryWriter w)
	{
		w.Write(0);
		if (this.reformData == null)
		{
			w.Write(0);
			return;
		}
		w.Write(this.reformData.Length);
		w.Write(this.reformData);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		int length = r.ReadInt32();
		// A stored length of 0 reads back as null, the same as Export writes for a null map.
		this.reformData = (length > 0) ? r.ReadBytes(length) : null;
	}
}
