// Stand-in for the Unity engine: RectTransform, canvases and canvas groups; a rect is computed from its anchors, size and parent.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }

		private Vector2 min = new Vector2(0.5f, 0.5f);

		private Vector2 max = new Vector2(0.5f, 0.5f);

		private Vector2 pivotPoint = new Vector2(0.5f, 0.5f);

		private Vector2 size = new Vector2(100f, 100f);

		private Vector2 ParentSize
		{
			get
			{
				RectTransform p = this.parent as RectTransform;
				return p == null ? Vector2.zero : p.rect.size;
			}
		}

		private Vector2 AnchorReference
		{
			get
			{
				RectTransform p = this.parent as RectTransform;
				if (p == null)
				{
					return Vector2.zero;
				}
				Rect r = p.rect;
				return r.position + r.size * (this.min + (this.max - this.min) * this.pivotPoint);
			}
		}

		public Vector2 anchoredPosition
		{
			get { return (Vector2)this.localPosition - this.AnchorReference; }
			set { Vector2 p = value + this.AnchorReference; this.localPosition = new Vector3(p.x, p.y, this.localPosition.z); }
		}

		public Vector3 anchoredPosition3D
		{
			get { Vector2 a = this.anchoredPosition; return new Vector3(a.x, a.y, this.localPosition.z); }
			set { this.anchoredPosition = value; this.localPosition = new Vector3(this.localPosition.x, this.localPosition.y, value.z); }
		}

		public Vector2 anchorMin { get { return this.min; } set { Vector2 a = this.anchoredPosition; this.min = value; this.anchoredPosition = a; } }

		public Vector2 anchorMax { get { return this.max; } set { Vector2 a = this.anchoredPosition; this.max = value; this.anchoredPosition = a; } }

		public Vector2 pivot { get { return this.pivotPoint; } set { Vector2 a = this.anchoredPosition; this.pivotPoint = value; this.anchoredPosition = a; } }

		public Vector2 sizeDelta { get { return this.size; } set { this.size = value; } }

		public Rect rect
		{
			get
			{
				Vector2 s = this.size + this.ParentSize * (this.max - this.min);
				return new Rect(-this.pivotPoint.x * s.x, -this.pivotPoint.y * s.y, s.x, s.y);
			}
		}

		public Vector2 offsetMin
		{
			get { return this.anchoredPosition - this.size * this.pivotPoint; }
			set
			{
				Vector2 d = value - this.offsetMin;
				this.size -= d;
				this.anchoredPosition += d * (Vector2.one - this.pivotPoint);
			}
		}

		public Vector2 offsetMax
		{
			get { return this.anchoredPosition + this.size * (Vector2.one - this.pivotPoint); }
			set
			{
				Vector2 d = value - this.offsetMax;
				this.size += d;
				this.anchoredPosition += d * this.pivotPoint;
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Vector2 s = this.size;
			s[(int)axis] = size - this.ParentSize[(int)axis] * (this.max[(int)axis] - this.min[(int)axis]);
			this.size = s;
		}
	}

	public static class RectTransformUtility
	{
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Vector3 world = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, Vector3.Dot(rect.position - cam.transform.position, cam.transform.forward)));
			localPoint = rect.InverseTransformPoint(world);
			// This always reports success, unlike Unity, which returns false when the camera ray
			// misses the rectangle's plane.
			return true;
		}

		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local);
			return rect.rect.Contains(local);
		}
	}

	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode;

		public Camera worldCamera;

		public float scaleFactor = 1f;

		public int sortingOrder;

		public Rect pixelRect
		{
			get { return this.renderMode == RenderMode.ScreenSpaceCamera && this.worldCamera != null ? this.worldCamera.pixelRect : new Rect(0f, 0f, Screen.width, Screen.height); }
		}

		public bool overrideSorting;
	}

	public sealed class CanvasGroup : Behaviour
	{
		private float alphaValue = 1f;

		public float alpha { get { return this.alphaValue; } set { this.alphaValue = Mathf.Clamp01(value); } }

		public bool interactable = true;

		public bool blocksRaycasts = true;

		public bool ignoreParentGroups;
	}
}
