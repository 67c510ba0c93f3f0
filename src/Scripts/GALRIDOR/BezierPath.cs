using System.Collections.Generic;
using UnityEngine;

namespace GALRIDOR
{
	/// <summary>
	/// Path made of cubic Bezier segments, one between each pair of consecutive nodes. Node points
	/// and tangents are stored in local space, and each tangent is an offset from its node's middle
	/// point.
	/// </summary>
	public class BezierPath : Path
	{
		public int nodeCount
		{
			get
			{
				return this.nodes.Count;
			}
		}

		/// <summary>
		/// Arc-length tables are built lazily. Every edit nulls them, so the first query after a
		/// change pays for resampling.
		/// </summary>
		public override float length
		{
			get
			{
				if (this.samples == null)
				{
					this.ValidateSamples();
				}
				return this._length;
			}
		}

		public void InsertNode(int index)
		{
			this.nodes.Insert(index, new BezierPath.Node());
			// Clearing the tables forces the length and location lookups to rebuild them against
			// the new node set.
			this.samples = null;
		}

		public void SetMiddleControlPoint(int index, Vector3 point, Space space)
		{
			// Points go through InverseTransformPoint but tangents through
			// InverseTransformDirection, because tangents are offsets and must not pick up the
			// transform's translation.
			this.nodes[index].middle = (space == Space.World) ? base.transform.InverseTransformPoint(point) : point;
			this.samples = null;
		}

		public void SetBackTangent(int index, Vector3 tangent, Space space)
		{
			this.nodes[index].back = (space == Space.World) ? base.transform.InverseTransformDirection(tangent) : tangent;
			this.samples = null;
		}

		public void SetForwardTangent(int index, Vector3 tangent, Space space)
		{
			this.nodes[index].forward = (space == Space.World) ? base.transform.InverseTransformDirection(tangent) : tangent;
			this.samples = null;
		}

		// the arc length table of each segment, sampled finer until its length changes less than localLengthError
		public void ValidateSamples()
		{
			// With fewer than two nodes there are no segments, the table array is empty and the
			// length stays 0.
			int segments = Mathf.Max(0, this.nodes.Count - 1);
			this.samples = new float[segments][];
			this._length = 0f;
			for (int i = 0; i < segments; i++)
			{
				float[] table = this.Sample(i, 8);
				// Sample count doubles from 16 up to 65536. If the change never falls below
				// localLengthError, the 65536-step table is kept.
				for (int n = 16; n <= 65536; n *= 2)
				{
					float[] finer = this.Sample(i, n);
					// Sample returns count + 1 entries, so finer[n] is the segment's total length
					// at this resolution.
					bool done = Mathf.Abs(finer[n] - table[table.Length - 1]) < this.localLengthError;
					table = finer;
					if (done)
					{
						break;
					}
				}
				// Shifts the segment's table by the length of all earlier segments, so lookups use
				// whole-path distances. A first segment of length 2 and a second sampled as 0..3
				// give a second table of 2..5 and a length of 5.
				for (int j = 0; j < table.Length; j++)
				{
					table[j] += this._length;
				}
				this._length = table[table.Length - 1];
				this.samples[i] = table;
			}
		}

		private float[] Sample(int segment, int count)
		{
			// table[0] stays 0 so each segment's table starts at zero before it is offset.
			float[] table = new float[count + 1];
			Vector3 last = this.Point(segment, 0f);
			for (int i = 1; i <= count; i++)
			{
				Vector3 point = this.Point(segment, (float)i / (float)count);
				table[i] = table[i - 1] + (point - last).magnitude;
				last = point;
			}
			return table;
		}

		// the location at a length along the path (clamped to its ends), searched in one segment or, with -1, in all
		public override Path.Location GetLocationByLength(float len, int segment, Space space)
		{
			if (this.samples == null)
			{
				this.ValidateSamples();
			}
			Path.Location location = default(Path.Location);
			int first = (segment < 0) ? 0 : segment;
			int last = (segment < 0) ? (this.samples.Length - 1) : segment;
			for (int i = first; i <= last && i < this.samples.Length; i++)
			{
				float[] table = this.samples[i];
				location.index = i;
				// A length at or before this segment's start returns t 0 here. With -1 that clamps
				// lengths below zero to the path start.
				if (len <= table[0])
				{
					location.t = 0f;
					return location;
				}
				if (len <= table[table.Length - 1])
				{
					// When the value is missing, BinarySearch returns the complement of the next
					// larger entry. Here that index is always at least 1, because len is above
					// table[0].
					int j = System.Array.BinarySearch(table, len);
					if (j < 0)
					{
						j = ~j;
					}
					float span = table[j] - table[j - 1];
					// Interpolates between the two samples around len. Samples are evenly spaced
					// in t, so the result is a t fraction. With 9 entries, a len halfway between
					// entries 2 and 3 gives t = 2.5 / 8 = 0.3125.
					location.t = ((float)(j - 1) + ((span > 0f) ? ((len - table[j - 1]) / span) : 0f)) / (float)(table.Length - 1);
					return location;
				}
				// Past this segment's end, t becomes 1 and the search moves to the next segment. A
				// length beyond the path therefore ends at t 1 of the last segment searched.
				location.t = 1f;
			}
			return location;
		}

		public override Vector3 GetPoint(Path.Location location, Space space)
		{
			Vector3 point = this.Point(location.index, location.t);
			return (space == Space.World) ? base.transform.TransformPoint(point) : point;
		}

		public override Vector3 GetDerivative(Path.Location location, Space space)
		{
			BezierPath.Node a = this.nodes[location.index];
			BezierPath.Node b = this.nodes[location.index + 1];
			Vector3 p0 = a.middle;
			Vector3 p1 = a.middle + a.forward;
			Vector3 p2 = b.middle + b.back;
			Vector3 p3 = b.middle;
			float t = location.t;
			float u = 1f - t;
			// Derivative of the cubic Bezier with the same control points as Point.
			Vector3 derivative = 3f * u * u * (p1 - p0) + 6f * u * t * (p2 - p1) + 3f * t * t * (p3 - p2);
			return (space == Space.World) ? base.transform.TransformDirection(derivative) : derivative;
		}

		private Vector3 Point(int segment, float t)
		{
			BezierPath.Node a = this.nodes[segment];
			BezierPath.Node b = this.nodes[segment + 1];
			float u = 1f - t;
			// Control points are a.middle, a.middle + a.forward, b.middle + b.back and b.middle.
			return u * u * u * a.middle + 3f * u * u * t * (a.middle + a.forward) + 3f * u * t * t * (b.middle + b.back) + t * t * t * b.middle;
		}

		public float localLengthError = 0.01f;

		private List<BezierPath.Node> nodes = new List<BezierPath.Node>();

		private float[][] samples;

		private float _length;

		private class Node
		{
			public Vector3 middle;

			public Vector3 back;

			public Vector3 forward;
		}
	}
}
