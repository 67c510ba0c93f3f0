/*
 * Holds up to 256 colored points, each with a target position and a displayed position that
 * UpdatePoints eases toward the target.
 */
using UnityEngine;

public class ConnGizmoGraph
{
	private const int arrLength = 256;

	public Vector3[] pointsCurrent;

	public Vector3[] points;

	public uint[] colors;

	public int pointCount;

	public ConnGizmoGraph()
	{
		pointsCurrent = new Vector3[arrLength];
		points = new Vector3[arrLength];
		colors = new uint[arrLength];
		pointCount = 0;
	}

	/// <summary>
	/// Each call slerps a point 30% toward its target and skips points already within 0.001 units
	/// of it (squared distance 1e-6).
	/// </summary>
	public void UpdatePoints()
	{
		for (int i = 0; i < pointCount; i++)
		{
			float sqrMagnitude = (pointsCurrent[i] - points[i]).sqrMagnitude;
			if (sqrMagnitude > 1E-06)
			{
				pointsCurrent[i] = Vector3.Slerp(pointsCurrent[i], points[i], 0.3f);
			}
		}
	}

	/// <summary>
	/// Current and target positions both start at the point, so a new point appears without motion;
	/// adding a 257th point throws IndexOutOfRangeException.
	/// </summary>
	public void AddPoint(Vector3 point, uint color)
	{
		pointsCurrent[pointCount] = point;
		points[pointCount] = point;
		colors[pointCount] = color;
		pointCount++;
	}

	/// <summary>
	/// Zeroes both position arrays from count up, and count must be between 0 and 256; colors are
	/// left unchanged.
	/// </summary>
	public void SetPointCount(int count)
	{
		pointCount = count;
		System.Array.Clear(pointsCurrent, count, arrLength - count);
		System.Array.Clear(points, count, arrLength - count);
	}
}
