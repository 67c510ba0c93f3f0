// Stand-in for the Unity engine: renderers and the mesh filter; they hold their settings and draw nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;

		public Material sharedMaterial;

		/// <summary>
		/// This is separate from sharedMaterial and material, unlike Unity, where sharedMaterial is
		/// this array's first entry.
		/// </summary>
		public Material[] sharedMaterials = new Material[0];

		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;

		public bool receiveShadows = true;

		public MotionVectorGenerationMode motionVectorGenerationMode;

		/// <summary>
		/// This holds only what is assigned, unlike Unity, which computes it from the mesh and
		/// transform.
		/// </summary>
		public Bounds bounds;

		public int sortingOrder;

		public string sortingLayerName = "Default";

		public UnityEngine.Rendering.LightProbeUsage lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.BlendProbes;

		public UnityEngine.Rendering.ReflectionProbeUsage reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.BlendProbes;

		public Material material
		{
			get
			{
				if (this.sharedMaterial != null && !this.ownMaterial)
				{
					this.sharedMaterial = new Material(this.sharedMaterial);
					this.ownMaterial = true;
				}
				return this.sharedMaterial;
			}
			set
			{
				this.sharedMaterial = value;
				this.ownMaterial = true;
			}
		}

		private bool ownMaterial;
	}

	public class MeshRenderer : Renderer
	{
	}

	// bones are not animated here: a baked mesh is the shared mesh in its bind pose
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;

		public void BakeMesh(Mesh mesh)
		{
			mesh.Clear();
			if (this.sharedMesh == null)
			{
				return;
			}
			mesh.vertices = this.sharedMesh.vertices;
			mesh.normals = this.sharedMesh.normals;
			mesh.tangents = this.sharedMesh.tangents;
			mesh.colors = this.sharedMesh.colors;
			mesh.uv = this.sharedMesh.uv;
			mesh.uv2 = this.sharedMesh.uv2;
			mesh.uv3 = this.sharedMesh.uv3;
			mesh.uv4 = this.sharedMesh.uv4;
			mesh.subMeshCount = this.sharedMesh.subMeshCount;
			for (int i = 0; i < mesh.subMeshCount; i++)
			{
				mesh.SetTriangles(this.sharedMesh.GetTriangles(i), i);
			}
			mesh.RecalculateBounds();
		}
	}

	public class ParticleSystemRenderer : Renderer
	{
		public float lengthScale = 2f;
	}

	public class TrailRenderer : Renderer
	{
		public float time = 5f;
	}

	public class LineRenderer : Renderer
	{
		private Vector3[] positions = new Vector3[2];

		public bool useWorldSpace = true;

		public float startWidth = 1f;

		public float endWidth = 1f;

		public float widthMultiplier = 1f;

		public LineTextureMode textureMode;

		public int positionCount
		{
			get
			{
				return this.positions.Length;
			}
			set
			{
				System.Array.Resize(ref this.positions, value);
			}
		}

		public void SetPosition(int index, Vector3 position)
		{
			this.positions[index] = position;
		}

		public Vector3 GetPosition(int index)
		{
			return this.positions[index];
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		public Mesh mesh
		{
			get
			{
				// This returns the shared mesh itself; Unity gives the filter its own copy on
				// first access.
				return this.sharedMesh;
			}
			set
			{
				this.sharedMesh = value;
			}
		}
	}
}
