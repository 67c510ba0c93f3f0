/*
 * Holds a planet's snapping grids and projects positions onto the active one. A main
 * latitude-longitude grid is always entry 0 of customGrids, and activeGridIndex picks the grid
 * that Snap, RawSnap and SnapLineNonAlloc use. ReformSnap always uses the main grid. The grid
 * results are scaled by a radius-based distance to place points on or above the surface.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlanetAuxData
{
	public PlanetData planet;

	public PlanetGrid mainGrid;

	public List<PlanetGrid> customGrids;

	public int activeGridIndex;

	public PlanetAuxData(PlanetData _planet)
	{
		this.planet = _planet;
		// Segment count is the radius rounded to a multiple of 4, with 0.1 absorbing float error.
		// For radius 200, (int)(50.1)*4 gives 200.
		this.mainGrid = new PlanetGrid(EGridType.LatitudeLongitude, (int)(this.planet.radius / 4f + 0.1f) * 4, Quaternion.identity);
		this.customGrids = new List<PlanetGrid>(8);
		this.customGrids.Add(this.mainGrid);
		this.activeGridIndex = 0;
	}

	public PlanetGrid activeGrid
	{
		get
		{
			if (this.activeGridIndex >= 0 && this.activeGridIndex < this.customGrids.Count)
			{
				return this.customGrids[this.activeGridIndex];
			}
			return null;
		}
	}

	/// <summary>
	/// Returns pos unchanged when the index is out of range.
	/// </summary>
	public Vector3 Snap(Vector3 pos, bool onTerrain, bool useTerrainHeight)
	{
		if (this.activeGridIndex >= 0 && this.activeGridIndex < this.customGrids.Count)
		{
			Vector3 a = this.customGrids[this.activeGridIndex].SnapTo(pos);
			float d = this.planet.realRadius + 0.2f;
			if (!onTerrain || useTerrainHeight)
			{
				// Height is floored to steps of 1.3333333 above radius, never below radius, plus
				// 0.2. For radius 200 and |pos| 203: 3/1.333 floors to 2, giving 202.667+0.2.
				d = Mathf.Max(this.planet.radius, Mathf.Floor((pos.magnitude - this.planet.radius) / 1.3333333f) * 1.3333333f + this.planet.radius) + 0.2f;
			}
			pos = a * d;
		}
		return pos;
	}

	/// <summary>
	/// Ignores the active grid. Only the first num returned points and the center are scaled, by
	/// radius+0.2.
	/// </summary>
	public int ReformSnap(Vector3 pos, int reformSize, int reformType, int reformColor, Vector3[] reformPoints, int[] reformIndices, PlatformSystem platform, out Vector3 reformCenter)
	{
		int num = this.mainGrid.ReformSnapTo(pos, reformSize, reformType, reformColor, reformPoints, reformIndices, platform, out reformCenter);
		float num2 = this.planet.radius + 0.2f;
		for (int i = 0; i < num; i++)
		{
			reformPoints[i].x *= num2;
			reformPoints[i].y *= num2;
			reformPoints[i].z *= num2;
		}
		reformCenter *= num2;
		return num;
	}

	public Vector3 RawSnap(Vector3 pos)
	{
		if (this.activeGridIndex >= 0 && this.activeGridIndex < this.customGrids.Count)
		{
			return this.customGrids[this.activeGridIndex].SnapTo(pos);
		}
		return pos;
	}

	/// <summary>
	/// Fills snaps with points from begin to end and returns how many were written. The last 10
	/// array slots are kept as headroom.
	/// </summary>
	public int SnapLineNonAlloc(Vector3 begin, Vector3 end, ref int path, Vector3[] snaps)
	{
		int num = 0;
		int num2 = snaps.Length - 10;
		if (num2 == 0)
		{
			return 0;
		}
		Array.Clear(snaps, 0, snaps.Length);
		if (this.activeGrid != null)
		{
			num = this.activeGrid.SnapLineNonAlloc(begin, end, ref path, snaps);
		}
		else
		{
			float num3 = (end - begin).magnitude;
			Vector3 b = (end - begin).normalized;
			// Fallback without a grid: for a length of 5, this rounds 3.98 to 4 steps of 1.25
			// each, inside the clamp, and writes 5 points.
			int num4 = Mathf.RoundToInt(num3 / 1.2566371f);
			if (num4 == 0)
			{
				int num5 = num;
				num = num5 + 1;
				snaps[num5] = begin;
			}
			else
			{
				float num6 = num3 / (float)num4;
				num6 = Mathf.Clamp(num6, 1.1309733f, 1.3823009f);
				for (int i = 0; i <= num4; i++)
				{
					if (num >= num2)
					{
						break;
					}
					float d = (float)i * num6;
					int num5 = num;
					num = num5 + 1;
					snaps[num5] = d * b + begin;
				}
			}
		}
		float magnitude = begin.magnitude;
		float magnitude2 = end.magnitude;
		// A single point with a height change becomes two points, at begin's height and at the
		// quantized end height.
		if (num == 1 && Mathf.Abs(magnitude - magnitude2) > 0.001f)
		{
			magnitude2 = Mathf.Max(0f, Mathf.Floor((magnitude2 - this.planet.radius) / 1.3333333f)) * 1.3333333f + this.planet.radius + 0.2f;
			num = 2;
			snaps[1] = snaps[0] * magnitude2;
			snaps[0] = snaps[0] * magnitude;
			return num;
		}
		// The ramp length grows with the height difference. For Δh 2.667 and 8 points:
		// round(1.9)*2+1 is 5, capped by 8, minus 1 gives 4.
		int num7 = Mathf.RoundToInt(Mathf.Abs(magnitude2 - magnitude) / 1.3333333f - 0.1f) * 2 + 1;
		num7 = ((num7 < num) ? num7 : num);
		num7--;
		if (num7 <= 0)
		{
			num7 = 1;
		}
		magnitude2 = Mathf.Max(0f, Mathf.Floor((magnitude2 - this.planet.radius) / 1.3333333f)) * 1.3333333f + this.planet.radius + 0.2f;
		// When more points exist than the ramp needs, index 0 stays at begin height and the ramp
		// starts at index 1. In the example, t runs 0, 0, 0.25 … 1 and then stays at 1.
		int num8 = (num > num7 + 1) ? 1 : 0;
		for (int j = 0; j < num; j++)
		{
			float num9 = (num7 > 0) ? ((float)(j - num8) / (float)num7) : 0f;
			if (num9 < 0f)
			{
				num9 = 0f;
			}
			if (num9 > 1f)
			{
				num9 = 1f;
			}
			float d2 = magnitude * (1f - num9) + magnitude2 * num9;
			snaps[j] *= d2;
		}
		return num;
	}
}
