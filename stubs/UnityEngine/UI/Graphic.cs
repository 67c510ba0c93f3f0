// Stand-in for the Unity engine: UI graphics (Text, Image, RawImage) holding what they would show.
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;

		public bool raycastTarget = true;

		private Material mat;

		// as in Unity, a graphic without a material of its own uses the default UI material
		public virtual Material material { get { return this.mat ?? (this.mat = new Material(Shader.Find("UI/Default"))); } set { this.mat = value; } }

		public RectTransform rectTransform { get { return this.transform as RectTransform; } }

		public virtual Material GetModifiedMaterial(Material baseMaterial)
		{
			return baseMaterial;
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
		public bool maskable = true;
	}

	public class Text : MaskableGraphic
	{
		public string text = "";

		public int fontSize = 14;

		public int resizeTextMaxSize = 40;

		public float lineSpacing = 1f;

		public bool supportRichText = true;

		public TextAnchor alignment;

		public HorizontalWrapMode horizontalOverflow;

		private string Plain { get { return this.supportRichText ? Regex.Replace(this.text ?? "", "<[^>]*>", "") : (this.text ?? ""); } }

		public float preferredWidth
		{
			get
			{
				// Width is estimated as half the font size per character of the longest line;
				// Unity measures the glyphs of the actual font.
				int longest = 0;
				foreach (string line in this.Plain.Split('\n'))
				{
					longest = Mathf.Max(longest, line.Length);
				}
				return longest * this.fontSize * 0.5f;
			}
		}

		public float preferredHeight
		{
			get
			{
				float width = this.rectTransform == null ? 0f : this.rectTransform.rect.width;
				// Lines wrap by the same per-character estimate against the rect's width, not by
				// real glyph widths.
				int lines = 0;
				foreach (string line in this.Plain.Split('\n'))
				{
					float w = line.Length * this.fontSize * 0.5f;
					lines += this.horizontalOverflow == HorizontalWrapMode.Wrap && width > 0f ? Mathf.Max(1, Mathf.CeilToInt(w / width)) : 1;
				}
				return lines * this.fontSize * this.lineSpacing * 1.15f;
			}
		}
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }

		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

		private float fill = 1f;

		public Sprite sprite;

		public Type type;

		public FillMethod fillMethod = FillMethod.Radial360;

		public bool preserveAspect;

		public float fillAmount { get { return this.fill; } set { this.fill = Mathf.Clamp01(value); } }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;

		public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
	}
}

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public enum HorizontalWrapMode { Wrap, Overflow }
}
