// Stand-in for the Unity engine: textures, render targets and sprites; pixels are kept in memory.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }

		public virtual int height { get; set; }

		public FilterMode filterMode = FilterMode.Bilinear;

		public TextureWrapMode wrapMode;

		public Vector2 texelSize { get { return new Vector2(1f / this.width, 1f / this.height); } }
	}

	public class Texture2D : Texture
	{
		private Color[] pixels;

		public Texture2D(int width, int height)
		{
			this.Reinitialize(width, height);
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height)
		{
		}

		private static Texture2D white;

		public static Texture2D whiteTexture
		{
			get
			{
				if (white == null)
				{
					white = new Texture2D(4, 4);
					white.SetPixels(Array.ConvertAll(white.pixels, c => Color.white));
				}
				return white;
			}
		}

		public bool Reinitialize(int width, int height)
		{
			base.width = width;
			base.height = height;
			this.pixels = new Color[width * height];
			return true;
		}

		public Color GetPixel(int x, int y)
		{
			// Out-of-range coordinates are always clamped here, whatever wrapMode says; Unity
			// clamps or repeats them according to the texture's wrap mode.
			return this.pixels[Mathf.Clamp(y, 0, this.height - 1) * this.width + Mathf.Clamp(x, 0, this.width - 1)];
		}

		// bilinear sample at uv (0..1), texel centres at half steps, clamped at the edges
		public Color GetPixelBilinear(float u, float v)
		{
			float x = u * this.width - 0.5f;
			float y = v * this.height - 0.5f;
			int x0 = Mathf.FloorToInt(x);
			int y0 = Mathf.FloorToInt(y);
			float fx = x - x0;
			float fy = y - y0;
			Color bottom = Color.Lerp(this.GetPixel(x0, y0), this.GetPixel(x0 + 1, y0), fx);
			Color top = Color.Lerp(this.GetPixel(x0, y0 + 1), this.GetPixel(x0 + 1, y0 + 1), fx);
			return Color.Lerp(bottom, top, fy);
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < this.width && y < this.height)
			{
				this.pixels[y * this.width + x] = color;
			}
		}

		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					// Every written pixel becomes black; Unity copies the pixels from the active
					// render target or screen instead.
					this.SetPixel(destX + x, destY + y, Color.black);
				}
			}
		}

		public Color[] GetPixels()
		{
			return (Color[])this.pixels.Clone();
		}

		public void SetPixels(Color[] colors)
		{
			Array.Copy(colors, this.pixels, Math.Min(colors.Length, this.pixels.Length));
		}

		/// <summary>
		/// Empty, because pixels are read straight from the array; in Unity Apply is what uploads
		/// SetPixel changes to the GPU.
		/// </summary>
		public void Apply()
		{
		}

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
		{
		}

		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			for (int y = this.height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < this.width; x++)
				{
					Color c = this.pixels[y * this.width + x];
					raw.WriteByte(ToByte(c.r));
					raw.WriteByte(ToByte(c.g));
					raw.WriteByte(ToByte(c.b));
					raw.WriteByte(ToByte(c.a));
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			PutInt(header, 0, (uint)this.width);
			PutInt(header, 4, (uint)this.height);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true))
			{
				raw.Position = 0;
				raw.CopyTo(zs);
			}
			WriteChunk(png, "IDAT", z.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24 || data[1] != 80 || data[2] != 78 || data[3] != 71)
			{
				return false;
			}
			int w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			int h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			// Only the width and height are taken from the header, and every pixel is left at the
			// default Color; Unity decodes the image's pixels and accepts JPG data as well.
			this.Reinitialize(w, h);
			return true;
		}

		private static byte ToByte(float v)
		{
			return (byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);
		}

		private static void PutInt(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		private static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] head = new byte[8];
			PutInt(head, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++)
			{
				head[4 + i] = (byte)type[i];
			}
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFFu;
			for (int i = 4; i < 8 + data.Length; i++)
			{
				crc ^= i < 8 ? head[i] : data[i - 8];
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1u) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
				}
			}
			byte[] tail = new byte[4];
			PutInt(tail, 0, ~crc);
			s.Write(tail, 0, 4);
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;

		private bool created;

		public int depth;

		public RenderTextureFormat format;

		public int antiAliasing = 1;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
		}

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
		{
		}

		public bool Create()
		{
			this.created = true;
			return true;
		}

		public bool IsCreated()
		{
			return this.created;
		}

		public void Release()
		{
			this.created = false;
		}
	}

	public class Cubemap : Texture
	{
		public Cubemap(int width, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = width;
		}
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture;

		public Rect rect;
	}
}

namespace UnityEngine.U2D
{
	// the namespace that scripts name in their usings
	public class SpriteAtlas : Object
	{
	}
}
