// Stand-in for the Unity engine: colliders, rigid bodies and physics queries; scene queries hit nothing, sphere and mesh colliders can be raycast one by one.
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
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;

		public Vector3 size = Vector3.one;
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
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;

		public float radius = 0.5f;

		public float height = 2f;

		public int direction = 1;
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;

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
			this.velocity += force * (0.02f / this.mass);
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
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			hitInfo = default(RaycastHit);
			return false;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5)
		{
			hitInfo = default(RaycastHit);
			return false;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -5)
		{
			return false;
		}

		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = -5, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return 0;
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask = -5, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return false;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return new Collider[0];
		}

		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return 0;
		}
	}
}
