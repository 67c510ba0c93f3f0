/*
 * Snaps positions on a sphere, in a frame turned by rotation, to a latitude and longitude grid.
 * ToCells turns a position into fractional cell coordinates, and FromCells turns them back into a
 * direction. Latitude is counted in cells of a full circle of segment times 5. Longitude is
 * counted in cells of a band whose count shrinks toward the poles. The snapping methods round or
 * step in these coordinates and map the results back.
 */
using System;
using UnityEngine;

public class PlanetGrid
{
	public PlanetGrid(EGridType _type, int _segment, Quaternion _rotation)
	{
		this.type = _type;
		this.segment = _segment;
		this.rotation = _rotation;
	}

	/// <summary>
	/// Works in bands of 5 latitude cells, and the result is always a multiple of 4 and at least 4.
	/// With segment 200, band 0 gives a cosine near 1, which rounds to 5 after multiplying by 5;
	/// 5*200/20 = 50, and times 4 gives 200. Band 49 rounds to 0 and falls back to 1, which gives
	/// 4.
	/// </summary>
	public static int DetermineLongitudeSegmentCount(int latitudeIndex, int segment)
	{
		float f = ((float)latitudeIndex + 0.5f) / (float)(segment / 4) * 1.5707964f;
		return Mathf.Max(1, Mathf.RoundToInt(Mathf.Cos(f) * 5f) * segment / 20) * 4;
	}

	private void ToCells(Vector3 pos, out float lat, out float lng, out int lngCells)
	{
		pos = Quaternion.Inverse(this.rotation) * pos;
		pos.Normalize();
		// A quarter turn from the equator to the pole spans segment*5/4 latitude cells, which is
		// 250 for segment 200.
		lat = Mathf.Asin(Mathf.Clamp(pos.y, -1f, 1f)) / 6.2831855f * (float)this.segment * 5f;
		lngCells = PlanetGrid.DetermineLongitudeSegmentCount(Mathf.FloorToInt(Mathf.Abs(Mathf.Round(lat) / 5f)), this.segment) * 5;
		lng = Mathf.Atan2(pos.x, -pos.z) / 6.2831855f * (float)lngCells;
	}

	private Vector3 FromCells(float lat, float lng, int lngCells)
	{
		float num = lat / 5f / (float)this.segment * 6.2831855f;
		float num2 = lng / (float)lngCells * 6.2831855f;
		return this.rotation * new Vector3(Mathf.Cos(num) * Mathf.Sin(num2), Mathf.Sin(num), -Mathf.Cos(num) * Mathf.Cos(num2));
	}

	public Vector3 SnapTo(Vector3 pos)
	{
		float lat;
		float lng;
		int lngCells;
		this.ToCells(pos, out lat, out lng, out lngCells);
		return this.FromCells(Mathf.Round(lat), Mathf.Round(lng), lngCells);
	}

	public int ReformSnapTo(Vector3 pos, int reformSize, int reformType, int reformColor, Vector3[] reformPoints, int[] reformIndices, PlatformSystem platform, out Vector3 reformCenter)
	{
		float lat;
		float lng;
		int lngCells;
		this.ToCells(pos, out lat, out lng, out lngCells);
		// For odd sizes the center sits on a half cell. In both cases every point lands on a half
		// cell: size 3 gives offsets -1, 0, 1 around a center at x.5, and size 2 gives -0.5 and
		// 0.5 around a whole cell.
		float num = (reformSize % 2 == 1) ? 0.5f : 0f;
		float num2 = Mathf.Round(lat - num) + num;
		float num3 = Mathf.Round(lng - num) + num;
		reformCenter = this.FromCells(num2, num3, lngCells);
		float num4 = (float)(reformSize - 1) * 0.5f;
		int num5 = 0;
		for (int i = 0; i < reformSize; i++)
		{
			for (int j = 0; j < reformSize; j++)
			{
				// Stops early once either buffer is full and returns how many points were written.
				if (num5 >= reformPoints.Length || num5 >= reformIndices.Length)
				{
					return num5;
				}
				reformPoints[num5] = this.FromCells(num2 + (float)i - num4, num3 + (float)j - num4, lngCells);
				reformIndices[num5] = ((platform != null) ? platform.GetReformIndexForPosition(reformPoints[num5]) : -1);
				num5++;
			}
		}
		return num5;
	}

	public int SnapLineNonAlloc(Vector3 begin, Vector3 end, ref int path, Vector3[] snaps)
	{
		float num;
		float num2;
		int num3;
		this.ToCells(begin, out num, out num2, out num3);
		float num4;
		float num5;
		int num6;
		this.ToCells(end, out num4, out num5, out num6);
		num = Mathf.Round(num);
		num2 = Mathf.Round(num2);
		num4 = Mathf.Round(num4);
		num5 = Mathf.Round(num5);
		float num7 = num4 - num;
		// The end longitude is rescaled to the begin band's cell count, then the difference is
		// wrapped to the shorter way round: with 1000 cells, 990 to 10 gives 20, not -980.
		float num8 = Mathf.Round(num5 / (float)num6 * (float)num3);
		float num9 = num8 - num2 - Mathf.Round((num8 - num2) / (float)num3) * (float)num3;
		if (path == 0)
		{
			// path is ref, so the first choice (1 walks latitude first, 2 walks longitude first)
			// holds on later calls until the caller resets it to 0.
			path = ((Mathf.Abs(num7) > Mathf.Abs(num9)) ? 1 : 2);
		}
		int num10 = 0;
		if (path == 1)
		{
			for (int i = 0; i <= (int)Mathf.Abs(num7) && num10 < snaps.Length; i++)
			{
				snaps[num10++] = this.FromCells(num + Mathf.Sign(num7) * (float)i, num2, num3);
			}
			// The begin longitude is moved into the end band's cell count before walking longitude
			// along the end latitude; the loop starts at 1 so the corner is not written twice.
			float num11 = Mathf.Round(num2 / (float)num3 * (float)num6);
			float num12 = num5 - num11 - Mathf.Round((num5 - num11) / (float)num6) * (float)num6;
			for (int j = 1; j <= (int)Mathf.Abs(num12) && num10 < snaps.Length; j++)
			{
				snaps[num10++] = this.FromCells(num4, num11 + Mathf.Sign(num12) * (float)j, num6);
			}
		}
		else
		{
			for (int k = 0; k <= (int)Mathf.Abs(num9) && num10 < snaps.Length; k++)
			{
				snaps[num10++] = this.FromCells(num, num2 + Mathf.Sign(num9) * (float)k, num3);
			}
			for (int l = 1; l <= (int)Mathf.Abs(num7) && num10 < snaps.Length; l++)
			{
				snaps[num10++] = this.FromCells(num + Mathf.Sign(num7) * (float)l, num5, num6);
			}
		}
		return num10;
	}

	public EGridType type;

	public int segment;

	public Quaternion rotation;
}
