// Stand-in for the Unity engine: Graphics draw calls (drawing nothing), compute buffers keeping their data and compute shaders.
// A compute shader asset whose kernels' results the game reads is a subclass doing them on the CPU (OnDispatch, one call a dispatch).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public static class Graphics
	{
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0, MaterialPropertyBlock properties = null, bool castShadows = true, bool receiveShadows = true)
		{
		}

		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer)
		{
		}

		public static void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, Bounds bounds, ComputeBuffer bufferWithArgs, int argsOffset = 0, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true, int layer = 0, Camera camera = null)
		{
		}

		public static void DrawProcedural(MeshTopology topology, int vertexCount, int instanceCount = 1)
		{
		}

		/// <summary>
		/// Only a Texture2D to Texture2D copy does anything, pixel by pixel, and the element and
		/// mip arguments are ignored; Unity also copies render textures and honours those
		/// arguments.
		/// </summary>
		public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight, Texture dst, int dstElement, int dstMip, int dstX, int dstY)
		{
			Texture2D from = src as Texture2D;
			Texture2D to = dst as Texture2D;
			if (from == null || to == null)
			{
				return;
			}
			for (int y = 0; y < srcHeight; y++)
			{
				for (int x = 0; x < srcWidth; x++)
				{
					to.SetPixel(dstX + x, dstY + y, from.GetPixel(srcX + x, srcY + y));
				}
			}
		}

		public static void Blit(Texture source, RenderTexture dest)
		{
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
		}
	}

	public static class GL
	{
		public const int LINES = 1;

		public static void PushMatrix()
		{
		}

		public static void PopMatrix()
		{
		}

		public static void MultMatrix(Matrix4x4 m)
		{
		}

		public static void Begin(int mode)
		{
		}

		public static void End()
		{
		}

		public static void Color(Color c)
		{
		}

		public static void Vertex3(float x, float y, float z)
		{
		}
	}

	public sealed class MaterialPropertyBlock
	{
	}

	public sealed class ComputeBuffer : IDisposable
	{
		private Array data;

		private uint counter;

		public ComputeBuffer(int count, int stride, ComputeBufferType type)
		{
			this.count = count;
			this.stride = stride;
		}

		public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default)
		{
		}

		public int count { get; private set; }

		public int stride { get; private set; }

		public bool IsValid()
		{
			return this.count > 0;
		}

		private void Store(Type elementType)
		{
			// A call with a different element type swaps in a fresh zeroed array, so reading
			// floats after writing ints gives zeros, where Unity's raw buffer would reinterpret
			// the bytes.
			if (this.data == null || this.data.GetType().GetElementType() != elementType)
			{
				this.data = Array.CreateInstance(elementType, this.count);
			}
		}

		public void SetData(Array data)
		{
			this.SetData(data, 0, 0, Math.Min(data.Length, this.count));
		}

		public void SetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count)
		{
			this.Store(data.GetType().GetElementType());
			Array.Copy(data, managedBufferStartIndex, this.data, computeBufferStartIndex, count);
		}

		public void SetData<T>(List<T> data) where T : struct
		{
			this.SetData(data.ToArray());
		}

		public void SetData<T>(List<T> data, int managedBufferStartIndex, int computeBufferStartIndex, int count) where T : struct
		{
			this.SetData(data.ToArray(), managedBufferStartIndex, computeBufferStartIndex, count);
		}

		public void GetData(Array data)
		{
			this.GetData(data, 0, 0, Math.Min(data.Length, this.count));
		}

		public void GetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count)
		{
			this.Store(data.GetType().GetElementType());
			Array.Copy(this.data, computeBufferStartIndex, data, managedBufferStartIndex, count);
		}

		public void SetCounterValue(uint counterValue)
		{
			this.counter = counterValue;
		}

		public static void CopyCount(ComputeBuffer src, ComputeBuffer dst, int dstOffsetBytes)
		{
			if (dst.data != null && dst.data.GetType().GetElementType().IsPrimitive)
			{
				dst.data.SetValue(Convert.ChangeType(src.counter, dst.data.GetType().GetElementType()), dstOffsetBytes / dst.stride);
			}
		}

		public void Release()
		{
			this.data = null;
			this.count = 0;
		}

		public void Dispose()
		{
			this.Release();
		}
	}

	public class ComputeShader : Object
	{
		private readonly List<string> kernels = new List<string>();

		private readonly Dictionary<int, object> values = new Dictionary<int, object>();

		public int FindKernel(string name)
		{
			// An unknown name becomes a new kernel, where Unity throws.
			int i = this.kernels.IndexOf(name);
			if (i < 0)
			{
				this.kernels.Add(name);
				i = this.kernels.Count - 1;
			}
			return i;
		}

		public void GetKernelThreadGroupSizes(int kernelIndex, out uint x, out uint y, out uint z)
		{
			x = 64u;
			y = 1u;
			z = 1u;
		}

		public void SetFloat(string name, float val) { this.values[Shader.PropertyToID(name)] = val; }

		public void SetFloat(int nameID, float val) { this.values[nameID] = val; }

		public void SetInt(string name, int val) { this.values[Shader.PropertyToID(name)] = val; }

		public void SetInt(int nameID, int val) { this.values[nameID] = val; }

		public void SetVector(string name, Vector4 val) { this.values[Shader.PropertyToID(name)] = val; }

		public void SetVector(int nameID, Vector4 val) { this.values[nameID] = val; }

		public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) { this.values[Shader.PropertyToID(name)] = buffer; }

		public void SetBuffer(int kernelIndex, int nameID, ComputeBuffer buffer) { this.values[nameID] = buffer; }

		public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
		{
			// Only threadGroupsX counts, at 64 threads a group, so Dispatch(k, 10, 2, 1) runs 640
			// threads, where Unity runs the kernel's declared group size over 10x2x1 groups.
			this.OnDispatch(this.kernels[kernelIndex], threadGroupsX * 64);
		}

		// runs kernel for the threads 0 .. threadCount-1; the values and buffers set are read by their names
		protected virtual void OnDispatch(string kernel, int threadCount)
		{
		}

		protected T Value<T>(string name)
		{
			object value;
			return this.values.TryGetValue(Shader.PropertyToID(name), out value) ? (T)value : default(T);
		}
	}
}
