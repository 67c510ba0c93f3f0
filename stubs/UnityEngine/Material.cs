// Stand-in for the Unity engine: Material and Shader, holding the values set on them by property id.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

		private static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

		public static Shader Find(string name)
		{
			// Always returns a new shader with the given name, so an unknown name never gives null
			// as it does in Unity.
			return new Shader { name = name };
		}

		public static int PropertyToID(string name)
		{
			lock (ids)
			{
				if (!ids.TryGetValue(name, out int id))
				{
					id = ids.Count + 1;
					ids[name] = id;
				}
				return id;
			}
		}

		internal static T Get<T>(Dictionary<int, object> values, int id)
		{
			return values.TryGetValue(id, out object v) && v is T t ? t : default(T);
		}

		public static void SetGlobalFloat(string name, float value) { globals[PropertyToID(name)] = value; }

		public static void SetGlobalFloat(int id, float value) { globals[id] = value; }

		public static void SetGlobalInt(string name, int value) { globals[PropertyToID(name)] = (float)value; }

		public static void SetGlobalInt(int id, int value) { globals[id] = (float)value; }

		public static void SetGlobalVector(string name, Vector4 value) { globals[PropertyToID(name)] = value; }

		public static void SetGlobalVector(int id, Vector4 value) { globals[id] = value; }

		public static void SetGlobalColor(string name, Color value) { globals[PropertyToID(name)] = value; }

		public static void SetGlobalColor(int id, Color value) { globals[id] = value; }

		public static void SetGlobalTexture(string name, Texture value) { globals[PropertyToID(name)] = value; }

		public static void SetGlobalMatrix(string name, Matrix4x4 value) { globals[PropertyToID(name)] = value; }

		public static void SetGlobalBuffer(string name, ComputeBuffer value) { globals[PropertyToID(name)] = value; }

		public static void SetGlobalBuffer(int id, ComputeBuffer value) { globals[id] = value; }

		public static float GetGlobalFloat(string name) { return Get<float>(globals, PropertyToID(name)); }

		public static int GetGlobalInt(string name) { return (int)Get<float>(globals, PropertyToID(name)); }

		public static Vector4 GetGlobalVector(string name) { return Get<Vector4>(globals, PropertyToID(name)); }

		public static Color GetGlobalColor(string name) { return Get<Color>(globals, PropertyToID(name)); }
	}

	public class Material : Object
	{
		private readonly Dictionary<int, object> values;

		public Shader shader;

		public int renderQueue = 2000;

		public Material(Shader shader)
		{
			this.shader = shader;
			this.values = new Dictionary<int, object>();
		}

		public Material(Material source)
		{
			this.shader = source.shader;
			this.name = source.name;
			this.renderQueue = source.renderQueue;
			this.values = new Dictionary<int, object>(source.values);
		}

		public Color color { get { return this.GetColor("_Color"); } set { this.SetColor("_Color", value); } }

		public Texture mainTexture { get { return this.GetTexture("_MainTex"); } set { this.SetTexture("_MainTex", value); } }

		public Vector2 mainTextureScale
		{
			get { return this.HasProperty("_MainTex_ST") ? (Vector2)this.GetVector("_MainTex_ST") : new Vector2(1f, 1f); }
			set { Vector4 st = this.GetVector("_MainTex_ST"); this.SetVector("_MainTex_ST", new Vector4(value.x, value.y, st.z, st.w)); }
		}

		public Vector2 mainTextureOffset
		{
			get { Vector4 st = this.GetVector("_MainTex_ST"); return new Vector2(st.z, st.w); }
			set { Vector2 scale = this.mainTextureScale; this.SetVector("_MainTex_ST", new Vector4(scale.x, scale.y, value.x, value.y)); }
		}

		/// <summary>
		/// True only once a value has been set on this material, where Unity answers from the
		/// properties the shader declares.
		/// </summary>
		public bool HasProperty(string name) { return this.values.ContainsKey(Shader.PropertyToID(name)); }

		public void SetFloat(string name, float value) { this.values[Shader.PropertyToID(name)] = value; }

		public void SetFloat(int id, float value) { this.values[id] = value; }

		public void SetInt(string name, int value) { this.values[Shader.PropertyToID(name)] = (float)value; }

		public void SetInt(int id, int value) { this.values[id] = (float)value; }

		public void SetColor(string name, Color value) { this.values[Shader.PropertyToID(name)] = value; }

		public void SetColor(int id, Color value) { this.values[id] = value; }

		public void SetVector(string name, Vector4 value) { this.values[Shader.PropertyToID(name)] = value; }

		public void SetVector(int id, Vector4 value) { this.values[id] = value; }

		public void SetTexture(string name, Texture value) { this.values[Shader.PropertyToID(name)] = value; }

		public void SetTexture(int id, Texture value) { this.values[id] = value; }

		public void SetMatrix(string name, Matrix4x4 value) { this.values[Shader.PropertyToID(name)] = value; }

		public void SetBuffer(string name, ComputeBuffer value) { this.values[Shader.PropertyToID(name)] = value; }

		public void SetBuffer(int id, ComputeBuffer value) { this.values[id] = value; }

		public void SetFloatArray(string name, float[] values) { this.values[Shader.PropertyToID(name)] = (float[])values.Clone(); }

		public void SetVectorArray(string name, Vector4[] values) { this.values[Shader.PropertyToID(name)] = (Vector4[])values.Clone(); }

		public float GetFloat(string name) { return Shader.Get<float>(this.values, Shader.PropertyToID(name)); }

		public float GetFloat(int id) { return Shader.Get<float>(this.values, id); }

		public int GetInt(string name) { return (int)this.GetFloat(name); }

		public Color GetColor(string name) { return Shader.Get<Color>(this.values, Shader.PropertyToID(name)); }

		public Color GetColor(int id) { return Shader.Get<Color>(this.values, id); }

		public Vector4 GetVector(string name) { return Shader.Get<Vector4>(this.values, Shader.PropertyToID(name)); }

		public Texture GetTexture(string name) { return Shader.Get<Texture>(this.values, Shader.PropertyToID(name)); }

		public Matrix4x4 GetMatrix(string name) { return Shader.Get<Matrix4x4>(this.values, Shader.PropertyToID(name)); }

		/// <summary>
		/// Reports every pass as usable and activates nothing, where Unity can return false for a
		/// pass it cannot use.
		/// </summary>
		public bool SetPass(int pass) { return true; }
	}
}
