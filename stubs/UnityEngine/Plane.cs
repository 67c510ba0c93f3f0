// Stand-in for the Unity engine: Plane, a unit normal and the distance of the origin along it.
namespace UnityEngine
{
	public struct Plane
	{
		private Vector3 m_Normal;

		private float m_Distance;

		public Plane(Vector3 a, Vector3 b, Vector3 c)
		{
			this.m_Normal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
			this.m_Distance = -Vector3.Dot(this.m_Normal, a);
		}

		public float GetDistanceToPoint(Vector3 point)
		{
			return Vector3.Dot(this.m_Normal, point) + this.m_Distance;
		}
	}
}
