// Stand-in for the Unity engine: Mesh, holding its vertex data and sub-mesh indices.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		private Vector3[] verts = new Vector3[0];

		private List<int[]> subMeshes = new List<int[]> { new int[0] };

		/// <summary>
		/// These attributes are plain fields, so reads give the stored array itself, and null when
		/// unset, unlike Unity, which returns a copy or an empty array.
		/// </summary>
		public Vector3[] normals;

		public Vector4[] tangents;

		public Vector2[] uv;

		public Vector2[] uv2;

		public Vector2[] uv3;

		public Vector2[] uv4;

		public Color[] colors;

		public Color32[] colors32;

		public Bounds bounds;

		public IndexFormat indexFormat;

		public Vector3[] vertices
		{
			get { return (Vector3[])this.verts.Clone(); }
			set { this.verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public int vertexCount { get { return this.verts.Length; } }

		public int[] triangles
		{
			get { return this.GetTriangles(0); }
			set { this.subMeshCount = 1; this.SetTriangles(value, 0); this.RecalculateBounds(); }
		}

		public int subMeshCount
		{
			get
			{
				return this.subMeshes.Count;
			}
			set
			{
				while (this.subMeshes.Count < value)
				{
					this.subMeshes.Add(new int[0]);
				}
				if (value < this.subMeshes.Count)
				{
					this.subMeshes.RemoveRange(value, this.subMeshes.Count - value);
				}
			}
		}

		/// <summary>
		/// This neither recalculates bounds nor checks indices, unlike Unity's SetTriangles.
		/// </summary>
		public void SetTriangles(int[] triangles, int submesh)
		{
			this.subMeshes[submesh] = (int[])triangles.Clone();
		}

		public int[] GetTriangles(int submesh)
		{
			return (int[])this.subMeshes[submesh].Clone();
		}

		public uint GetIndexCount(int submesh)
		{
			return (uint)this.subMeshes[submesh].Length;
		}

		public uint GetIndexStart(int submesh)
		{
			uint start = 0u;
			for (int i = 0; i < submesh; i++)
			{
				start += (uint)this.subMeshes[i].Length;
			}
			return start;
		}

		public uint GetBaseVertex(int submesh)
		{
			return 0u;
		}

		public void Clear()
		{
			this.verts = new Vector3[0];
			this.subMeshes = new List<int[]> { new int[0] };
			this.normals = null;
			this.tangents = null;
			this.uv = this.uv2 = this.uv3 = this.uv4 = null;
			this.colors = null;
			this.colors32 = null;
			this.bounds = default(Bounds);
		}

		public void RecalculateBounds()
		{
			if (this.verts.Length == 0)
			{
				this.bounds = default(Bounds);
				return;
			}
			Bounds b = new Bounds(this.verts[0], Vector3.zero);
			foreach (Vector3 v in this.verts)
			{
				b.Encapsulate(v);
			}
			this.bounds = b;
		}

		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[this.verts.Length];
			foreach (int[] tris in this.subMeshes)
			{
				for (int i = 0; i + 2 < tris.Length; i += 3)
				{
					Vector3 face = Vector3.Cross(this.verts[tris[i + 1]] - this.verts[tris[i]], this.verts[tris[i + 2]] - this.verts[tris[i]]);
					n[tris[i]] += face;
					n[tris[i + 1]] += face;
					n[tris[i + 2]] += face;
				}
			}
			for (int i = 0; i < n.Length; i++)
			{
				n[i] = n[i].normalized;
			}
			this.normals = n;
		}
	}
}
