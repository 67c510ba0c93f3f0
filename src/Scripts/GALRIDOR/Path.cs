/*
 * Base component for a path: subclasses map a length to a Location (a segment index and t) and
 * give the point and derivative there.
 */
using UnityEngine;

namespace GALRIDOR
{
	public abstract class Path : MonoBehaviour
	{
		public abstract float length { get; }

		public abstract Path.Location GetLocationByLength(float len, int segment, Space space);

		public abstract Vector3 GetPoint(Path.Location location, Space space);

		public abstract Vector3 GetDerivative(Path.Location location, Space space);

		public struct Location
		{
			public int index;

			public float t;
		}
	}
}
