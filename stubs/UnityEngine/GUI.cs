// Stand-in for the Unity engine: immediate-mode GUI, holding values and drawing nothing, and the cursor state.
namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
		internal readonly int kind;

		internal readonly float value;

		internal GUILayoutOption(int kind, float value)
		{
			this.kind = kind;
			this.value = value;
		}
	}

	public static class GUI
	{
		public static Color color = Color.white;

		public static void Box(Rect position, string text)
		{
		}

		public static void Label(Rect position, string text)
		{
		}

		public static void DrawTexture(Rect position, Texture image)
		{
		}

		public static void BeginGroup(Rect position)
		{
		}

		public static void EndGroup()
		{
		}
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(0, width); }

		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(2, minWidth); }

		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(3, maxWidth); }

		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(4, minHeight); }

		public static void Label(string text, params GUILayoutOption[] options) { }

		public static bool Button(string text, params GUILayoutOption[] options) { return false; }

		public static void Space(float pixels) { }

		public static void BeginHorizontal(params GUILayoutOption[] options) { }

		public static void EndHorizontal() { }

		public static void BeginVertical(params GUILayoutOption[] options) { }

		public static void EndVertical() { }

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }

		public static void EndScrollView() { }
	}

	public static class GUILayoutUtility
	{
		public static Rect GetLastRect()
		{
			return new Rect(0f, 0f, 1f, 1f);
		}
	}

	public static class Cursor
	{
		public static bool visible = true;

		public static CursorLockMode lockState;

		public static Texture2D texture { get; private set; }

		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
			Cursor.texture = texture;
		}
	}
}
