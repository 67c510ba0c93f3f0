// Stand-in for the Unity engine: colliders, rigid bodies and physics queries. Queries test the active colliders of the scene by layer
// (rays hit spheres, boxes and meshes; overlaps test spheres, boxes and capsules); each fixed step moves the awake rigid bodies by their
// velocity and pushes them out of the solid colliders they enter, taking away the velocity into them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;

		public bool isTrigger;

		public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			return false;
		}

		// the point itself when it is inside, as Unity gives it
		public virtual Vector3 ClosestPoint(Vector3 position)
		{
			return position;
		}

		internal virtual bool CanOverlap
		{
			get { return true; }
		}

		// how far a sphere at p of radius r must move to leave this collider
		internal virtual Vector3 Push(Vector3 p, float r)
		{
			Vector3 d = p - this.ClosestPoint(p);
			float m = d.magnitude;
			return (m > 1E-06f && m < r) ? d * ((r - m) / m) : Vector3.zero;
		}

		internal static float MaxScale(Transform t)
		{
			Vector3 s = t.lossyScale;
			return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;

		public Vector3 size = Vector3.one;

		public override Vector3 ClosestPoint(Vector3 position)
		{
			Vector3 l = this.transform.InverseTransformPoint(position) - this.center;
			Vector3 h = this.size * 0.5f;
			return this.transform.TransformPoint(this.center + new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z)));
		}

		public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			Vector3 o = this.transform.InverseTransformPoint(ray.origin) - this.center;
			Vector3 d = this.transform.InverseTransformPoint(ray.origin + ray.direction) - this.center - o;
			// A ray that starts inside the box hits at distance 0 with a zero normal, unlike
			// Unity, where a ray does not detect a collider it starts inside.
			float near = 0f;
			float far = maxDistance;
			int axis = -1;
			for (int i = 0; i < 3; i++)
			{
				float h = this.size[i] * 0.5f;
				if (Mathf.Abs(d[i]) < 1E-09f)
				{
					if (o[i] < -h || o[i] > h)
					{
						return false;
					}
					continue;
				}
				float t1 = (-h - o[i]) / d[i];
				float t2 = (h - o[i]) / d[i];
				if (t1 > t2)
				{
					float t = t1;
					t1 = t2;
					t2 = t;
				}
				if (t1 > near)
				{
					near = t1;
					axis = i;
				}
				far = Mathf.Min(far, t2);
				if (near > far)
				{
					return false;
				}
			}
			Vector3 n = Vector3.zero;
			if (axis >= 0)
			{
				n[axis] = -Mathf.Sign(d[axis]);
			}
			hitInfo.point = ray.GetPoint(near);
			hitInfo.normal = (this.transform.TransformPoint(this.center + n) - this.transform.TransformPoint(this.center)).normalized;
			hitInfo.distance = near;
			hitInfo.collider = this;
			return true;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;

		public float radius = 0.5f;

		public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			if (!this.enabled || this.transform == null)
			{
				return false;
			}
			Vector3 c = this.transform.TransformPoint(this.center);
			Vector3 s = this.transform.lossyScale;
			float r = this.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			Vector3 oc = ray.origin - c;
			float b = Vector3.Dot(oc, ray.direction);
			float disc = b * b - (oc.sqrMagnitude - r * r);
			if (disc < 0f)
			{
				return false;
			}
			float t = -b - Mathf.Sqrt(disc);
			if (t < 0f || t > maxDistance)
			{
				return false;
			}
			hitInfo.point = ray.GetPoint(t);
			hitInfo.normal = (hitInfo.point - c).normalized;
			hitInfo.distance = t;
			hitInfo.collider = this;
			return true;
		}

		public override Vector3 ClosestPoint(Vector3 position)
		{
			Vector3 c = this.transform.TransformPoint(this.center);
			float r = this.radius * Collider.MaxScale(this.transform);
			return ((position - c).magnitude <= r) ? position : (c + (position - c).normalized * r);
		}

		internal override Vector3 Push(Vector3 p, float r)
		{
			Vector3 c = this.transform.TransformPoint(this.center);
			Vector3 d = p - c;
			float m = d.magnitude;
			float reach = this.radius * Collider.MaxScale(this.transform) + r;
			return (m > 1E-06f && m < reach) ? d * ((reach - m) / m) : Vector3.zero;
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;

		public float radius = 0.5f;

		public float height = 2f;

		public int direction = 1;

		// the ends of the segment that the capsule surrounds, and its radius, in the world
		internal void Segment(out Vector3 a, out Vector3 b, out float r)
		{
			Vector3 axis = Vector3.zero;
			axis[this.direction] = Mathf.Max(0f, this.height * 0.5f - this.radius);
			a = this.transform.TransformPoint(this.center - axis);
			b = this.transform.TransformPoint(this.center + axis);
			r = this.radius * Collider.MaxScale(this.transform);
		}

		public override Vector3 ClosestPoint(Vector3 position)
		{
			Vector3 a;
			Vector3 b;
			float r;
			this.Segment(out a, out b, out r);
			Vector3 c = Physics.OnSegment(a, b, position);
			return ((position - c).magnitude <= r) ? position : (c + (position - c).normalized * r);
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;

		/// <summary>
		/// Overlap queries and the simulation's push-out therefore skip mesh colliders, unlike
		/// Unity, where mesh colliders take part in both.
		/// </summary>
		internal override bool CanOverlap
		{
			get { return false; }
		}

		public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			if (!this.enabled || this.transform == null || this.sharedMesh == null)
			{
				return false;
			}
			Vector3[] v = this.sharedMesh.vertices;
			Vector2[] uv = this.sharedMesh.uv;
			Vector3 scale = this.transform.lossyScale;
			bool inverted = scale.x * scale.y * scale.z < 0f; // a mirrored mesh is hit with its triangles' last two corners swapped, as PhysX does
			for (int i = 0; i < v.Length; i++)
			{
				v[i] = this.transform.TransformPoint(v[i]);
			}
			Vector3 d = ray.direction;
			bool hit = false;
			int first = 0;
			for (int sub = 0; sub < this.sharedMesh.subMeshCount; sub++)
			{
				int[] tris = this.sharedMesh.GetTriangles(sub);
				for (int i = 0; i + 2 < tris.Length; i += 3)
				{
					Vector3 a = v[tris[i]];
					Vector3 e1 = v[tris[i + 1]] - a;
					Vector3 e2 = v[tris[i + 2]] - a;
					Vector3 p = Vector3.Cross(d, e2);
					float det = Vector3.Dot(e1, p);
					// Testing the determinant's absolute value lets rays hit triangles from either
					// side, unlike Unity, whose queries skip back faces by default.
					if (Mathf.Abs(det) < 1E-12f)
					{
						continue;
					}
					Vector3 o = ray.origin - a;
					float u = Vector3.Dot(o, p) / det;
					Vector3 q = Vector3.Cross(o, e1);
					float w = Vector3.Dot(d, q) / det;
					float t = Vector3.Dot(e2, q) / det;
					if (u < 0f || w < 0f || u + w > 1f || t < 0f || t > maxDistance || (hit && t >= hitInfo.distance))
					{
						continue;
					}
					hit = true;
					hitInfo.point = ray.GetPoint(t);
					hitInfo.normal = Vector3.Cross(e1, e2).normalized;
					hitInfo.distance = t;
					hitInfo.triangleIndex = (first + i) / 3;
					hitInfo.barycentricCoordinate = inverted ? new Vector3(1f - u - w, w, u) : new Vector3(1f - u - w, u, w);
					if (uv != null && uv.Length == v.Length)
					{
						Vector3 b = hitInfo.barycentricCoordinate;
						hitInfo.textureCoord = uv[tris[i]] * b.x + uv[tris[i + 1]] * b.y + uv[tris[i + 2]] * b.z;
					}
					// textureCoord2 stays zero, unlike Unity, which interpolates it from the
					// second UV set.
					hitInfo.collider = this;
				}
				first += tris.Length;
			}
			return hit;
		}
	}

	public class Rigidbody : Component
	{
		private bool sleeping;

		public Vector3 velocity;

		public Vector3 angularVelocity;

		public float mass = 1f;

		public bool isKinematic;

		/// <summary>
		/// Simulate never applies gravity or rotation, so useGravity and angularVelocity change
		/// nothing here, unlike Unity.
		/// </summary>
		public bool useGravity = true;

		public RigidbodyConstraints constraints;

		public Vector3 position
		{
			get { return this.transform == null ? Vector3.zero : this.transform.position; }
			set { if (this.transform != null) { this.transform.position = value; } }
		}

		public void AddForce(Vector3 force)
		{
			this.sleeping = false;
			this.velocity += force * (Time.fixedDeltaTime / this.mass);
		}

		public void Sleep()
		{
			this.sleeping = true;
			this.velocity = Vector3.zero;
		}

		public void WakeUp()
		{
			this.sleeping = false;
		}

		public bool IsSleeping()
		{
			return this.sleeping;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point;

		public Vector3 normal;

		public float distance;

		public Vector2 textureCoord;

		public Vector2 textureCoord2;

		public Vector3 barycentricCoordinate;

		public int triangleIndex;

		public Collider collider;

		public Transform transform { get { return this.collider == null ? null : this.collider.transform; } }
	}

	public static class Physics
	{
		public static bool queriesHitTriggers = true;

		// the colliders and rigid bodies ever added to an object, the destroyed ones left out as the queries meet them
		internal static List<Collider> colliders = new List<Collider>();

		internal static List<Rigidbody> bodies = new List<Rigidbody>();

		private static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction query)
		{
			bool triggers = (query == QueryTriggerInteraction.UseGlobal) ? Physics.queriesHitTriggers : (query == QueryTriggerInteraction.Collide);
			Physics.colliders.RemoveAll((Collider c) => c.destroyed);
			Collider[] all = Physics.colliders.ToArray();
			for (int i = 0; i < all.Length; i++)
			{
				if ((layerMask & (1 << all[i].go.layer)) != 0 && all[i].enabled && (triggers || !all[i].isTrigger) && all[i].go.activeInHierarchy)
				{
					yield return all[i];
				}
			}
		}

		internal static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a;
			float len = ab.sqrMagnitude;
			return (len < 1E-12f) ? a : (a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len));
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			hitInfo = default(RaycastHit);
			bool hit = false;
			foreach (Collider c in Physics.Colliders(layerMask, queryTriggerInteraction))
			{
				RaycastHit h;
				if (c.Raycast(ray, out h, maxDistance) && (!hit || h.distance < hitInfo.distance))
				{
					hitInfo = h;
					hit = true;
				}
			}
			return hit;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5)
		{
			return Physics.Raycast(ray, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -5)
		{
			RaycastHit hit;
			return Physics.Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
		}

		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = -5, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			int n = 0;
			foreach (Collider c in Physics.Colliders(layerMask, queryTriggerInteraction))
			{
				if (n < results.Length && c.Raycast(ray, out results[n], maxDistance))
				{
					n++;
				}
			}
			return n;
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask = -5, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Physics.OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			List<Collider> list = new List<Collider>();
			foreach (Collider c in Physics.Colliders(layerMask, queryTriggerInteraction))
			{
				if (c.CanOverlap && (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
				{
					list.Add(c);
				}
			}
			return list.ToArray();
		}

		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			Collider[] all = Physics.OverlapSphere(position, radius, layerMask, queryTriggerInteraction);
			int n = Mathf.Min(all.Length, results.Length);
			Array.Copy(all, results, n);
			return n;
		}

		// one fixed step: each awake, unfrozen rigid body moves by its velocity and leaves the solid colliders it enters
		public static void Simulate(float step)
		{
			Physics.bodies.RemoveAll((Rigidbody body) => body.destroyed);
			Rigidbody[] all = Physics.bodies.ToArray();
			for (int i = 0; i < all.Length; i++)
			{
				Rigidbody rb = all[i].go.activeInHierarchy ? all[i] : null;
				// Only freezing all three position axes stops a body; one or two frozen axes are
				// ignored, unlike Unity, which freezes each axis on its own.
				if (rb == null || rb.isKinematic || rb.IsSleeping() || (rb.constraints & RigidbodyConstraints.FreezePosition) == RigidbodyConstraints.FreezePosition)
				{
					continue;
				}
				rb.position += rb.velocity * step;
				Vector3 a = rb.position;
				Vector3 b = a;
				float r = 0f;
				// Without a CapsuleCollider the body is a point of radius 0, which only sphere
				// colliders can push out, unlike Unity, where any collider on the body collides.
				CapsuleCollider capsule = rb.GetComponent<CapsuleCollider>();
				if (capsule != null)
				{
					capsule.Segment(out a, out b, out r);
				}
				foreach (Collider c in Physics.Colliders(-1, QueryTriggerInteraction.Ignore))
				{
					if (!c.CanOverlap || c.transform.IsChildOf(rb.transform))
					{
						continue;
					}
					Vector3 push = Vector3.zero;
					for (int k = 0; k < 3; k++)
					{
						Vector3 p = c.Push(Vector3.Lerp(a, b, k * 0.5f), r);
						if (p.sqrMagnitude > push.sqrMagnitude)
						{
							push = p;
						}
					}
					if (push.sqrMagnitude > 0f)
					{
						Vector3 n = push.normalized;
						rb.position += push;
						a += push;
						b += push;
						rb.velocity -= n * Mathf.Min(0f, Vector3.Dot(rb.velocity, n));
					}
				}
			}
		}
	}
}
