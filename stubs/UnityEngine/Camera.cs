// Stand-in for the Unity engine: Camera, projecting points from its transform and field of view onto the screen.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		private static readonly List<Camera> cameras = new List<Camera>();

		public float fieldOfView = 60f;

		public float nearClipPlane = 0.3f;

		public float farClipPlane = 1000f;

		public int cullingMask = -1;

		public float depth;

		public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;

		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;

		public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);

		public bool allowHDR = true;

		private float? aspectValue;

		private RenderTexture target;

		private Rect? pixels;

		private Matrix4x4? projection;

		public Camera()
		{
			lock (cameras)
			{
				cameras.Add(this);
			}
		}

		public static Camera main
		{
			get
			{
				lock (cameras)
				{
					cameras.RemoveAll(c => c == null);
					// Falls back to any enabled camera when none is tagged MainCamera, whereas
					// Unity's main then gives null.
					return cameras.Find(c => c.enabled && c.gameObject != null && c.gameObject.tag == "MainCamera") ?? cameras.Find(c => c.enabled);
				}
			}
		}

		/// <summary>
		/// Always main here, while Unity's current is the camera now rendering and is null outside
		/// rendering.
		/// </summary>
		public static Camera current { get { return main; } }

		public RenderTexture targetTexture
		{
			get
			{
				return this.target;
			}
			set
			{
				this.target = value;
				if (value != null)
				{
					value.Create();
				}
			}
		}

		public Rect pixelRect
		{
			get
			{
				if (this.pixels.HasValue)
				{
					return this.pixels.Value;
				}
				return this.target != null ? new Rect(0f, 0f, this.target.width, this.target.height) : new Rect(0f, 0f, Screen.width, Screen.height);
			}
			set
			{
				this.pixels = value;
			}
		}

		public int pixelWidth { get { return (int)this.pixelRect.width; } }

		public int pixelHeight { get { return (int)this.pixelRect.height; } }

		public float aspect
		{
			get { Rect r = this.pixelRect; return this.aspectValue ?? (r.height > 0f ? r.width / r.height : 1f); }
			set { this.aspectValue = value; }
		}

		public Matrix4x4 projectionMatrix
		{
			get { return this.projection ?? Matrix4x4.Perspective(this.fieldOfView, this.aspect, this.nearClipPlane, this.farClipPlane); }
			set { this.projection = value; }
		}

		private float TanHalfFov { get { return Mathf.Tan(this.fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		/// <summary>
		/// Empty, so nothing is drawn, unlike Unity's Render.
		/// </summary>
		public void Render()
		{
		}

		public bool RenderToCubemap(Cubemap cubemap, int faceMask)
		{
			// Renders nothing and reports success for any non-null cubemap, while Unity renders
			// the chosen faces.
			return cubemap != null;
		}

		public bool RenderToCubemap(RenderTexture cubemap, int faceMask)
		{
			return cubemap != null;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(this.transform.rotation) * (position - this.transform.position);
			float h = this.TanHalfFov * local.z;
			float w = h * this.aspect;
			if (local.z == 0f)
			{
				return new Vector3(0.5f, 0.5f, 0f);
			}
			return new Vector3(0.5f + local.x / (2f * w), 0.5f + local.y / (2f * h), local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return this.ViewportToScreenPoint(this.WorldToViewportPoint(position));
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = this.pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = this.pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		private Vector3 ViewportDirection(Vector3 position)
		{
			float h = this.TanHalfFov;
			return new Vector3((position.x - 0.5f) * 2f * h * this.aspect, (position.y - 0.5f) * 2f * h, 1f);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			return this.transform.position + this.transform.rotation * (this.ViewportDirection(position) * position.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return this.ViewportToWorldPoint(this.ScreenToViewportPoint(position));
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 dir = this.transform.rotation * this.ViewportDirection(position);
			return new Ray(this.transform.position + dir * this.nearClipPlane, dir);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return this.ViewportPointToRay(this.ScreenToViewportPoint(position));
		}
	}
}
