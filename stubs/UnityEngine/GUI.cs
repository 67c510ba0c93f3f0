// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUILayout, GUISkin, GUIStyle, GUIContent, GUIUtility, TextEditor)
// and the cursor state. The frame loop runs OnGUI once a frame, after LateUpdate; in that pass the controls take the frame's input
// as it stood when the frame began (as Unity's GUI events do, whatever the frame's code resets): a mouse button pressed and
// released on a button clicks it, a press in a text control focuses it (elsewhere unfocuses it), typed text, Return and Backspace
// edit the focused text control at its cursor, a press in a window's drag rect moves the window with the mouse. GUILayout places
// controls one after another in its groups. Nothing is drawn: the text of each control shown in the last pass is kept in
// GUI.shown. Text is measured at 0.6 font sizes a character and 1.25 font sizes a line.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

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

	public class GUIContent
	{
		public string text;

		public GUIContent()
		{
			this.text = string.Empty;
		}

		public GUIContent(string text)
		{
			this.text = text;
		}
	}

	public class GUIStyle
	{
		public string name;

		public int fontSize;

		public bool wordWrap;

		public bool richText = true;

		public TextAnchor alignment;

		public GUIStyle()
		{
			this.name = string.Empty;
		}

		internal GUIStyle(string name, bool wordWrap)
		{
			this.name = name;
			this.wordWrap = wordWrap;
		}

		public static GUIStyle none
		{
			get
			{
				return new GUIStyle();
			}
		}

		public float lineHeight
		{
			get
			{
				return ((this.fontSize > 0) ? this.fontSize : 12) * 1.25f;
			}
		}

		private float charWidth
		{
			get
			{
				return ((this.fontSize > 0) ? this.fontSize : 12) * 0.6f;
			}
		}

		private string[] Lines(GUIContent content)
		{
			string text = (content == null || content.text == null) ? string.Empty : content.text;
			if (this.richText)
			{
				text = Regex.Replace(text, "<[^>]*>", string.Empty);
			}
			return text.Replace("\r\n", "\n").Split('\n');
		}

		public Vector2 CalcSize(GUIContent content)
		{
			string[] lines = this.Lines(content);
			int longest = 0;
			for (int i = 0; i < lines.Length; i++)
			{
				longest = Math.Max(longest, lines[i].Length);
			}
			return new Vector2(longest * this.charWidth + 8f, lines.Length * this.lineHeight + 6f);
		}

		public float CalcHeight(GUIContent content, float width)
		{
			if (!this.wordWrap)
			{
				return this.CalcSize(content).y;
			}
			string[] lines = this.Lines(content);
			int perLine = Math.Max(1, (int)((width - 8f) / this.charWidth));
			int count = 0;
			for (int i = 0; i < lines.Length; i++)
			{
				count += Math.Max(1, (lines[i].Length + perLine - 1) / perLine);
			}
			return count * this.lineHeight + 6f;
		}
	}

	public class GUISkin : ScriptableObject
	{
		public GUIStyle box = new GUIStyle("box", false);

		public GUIStyle label = new GUIStyle("label", true);

		public GUIStyle button = new GUIStyle("button", false);

		public GUIStyle textField = new GUIStyle("textfield", false);

		public GUIStyle textArea = new GUIStyle("textarea", true);

		public GUIStyle window = new GUIStyle("window", false);

		public GUIStyle GetStyle(string styleName)
		{
			// Only these six styles are searched here; Unity's skin also holds toggle, slider,
			// scrollbar and other styles, and its custom styles.
			GUIStyle[] styles = new GUIStyle[] { this.box, this.label, this.button, this.textField, this.textArea, this.window };
			for (int i = 0; i < styles.Length; i++)
			{
				if (string.Equals(styles[i].name, styleName, StringComparison.OrdinalIgnoreCase))
				{
					return styles[i];
				}
			}
			Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + this.name + "'");
			return GUIStyle.none;
		}
	}

	public class TextEditor
	{
		public string text = string.Empty;

		public int cursorIndex;

		public int selectIndex;

		public void MoveTextEnd()
		{
			this.cursorIndex = this.selectIndex = this.text.Length;
		}
	}

	public static class GUIUtility
	{
		public static int keyboardControl;

		public static int hotControl;

		private static Dictionary<KeyValuePair<Type, int>, object> states = new Dictionary<KeyValuePair<Type, int>, object>();

		public static object GetStateObject(Type t, int controlID)
		{
			KeyValuePair<Type, int> key = new KeyValuePair<Type, int>(t, controlID);
			object state;
			if (!GUIUtility.states.TryGetValue(key, out state))
			{
				state = Activator.CreateInstance(t);
				GUIUtility.states[key] = state;
			}
			return state;
		}
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);

		public static Color color = Color.white;

		public static bool changed;

		// the text of each control shown in the last OnGUI pass, as "<window>/<control>: <text>"
		public static List<string> shown = new List<string>();

		private static GUISkin s_Skin;

		private static int nextId;

		private static string nextName;

		private static string focusWanted;

		private static Dictionary<int, string> names = new Dictionary<int, string>();

		internal static Vector2 origin;

		private static string windowTitle = string.Empty;

		private static int windowId = -1;

		private static Rect windowRect;

		private static int dragWindow = -1;

		private static Vector2 dragFrom;

		public static GUISkin skin
		{
			get
			{
				if (GUI.s_Skin == null)
				{
					GUI.s_Skin = ScriptableObject.CreateInstance<GUISkin>();
				}
				return GUI.s_Skin;
			}
			set
			{
				GUI.s_Skin = value;
			}
		}

		internal static void BeginPass()
		{
			GUI.shown.Clear();
			GUI.names.Clear();
			GUI.nextId = 0;
			GUI.nextName = null;
			GUI.changed = false;
			GUI.origin = Vector2.zero;
			GUILayout.Reset();
		}

		internal static void EndPass()
		{
			if (Input.eventsUp.Contains(KeyCode.Mouse0))
			{
				GUIUtility.hotControl = 0;
			}
		}

		private static Vector2 ScreenMouse()
		{
			return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		}

		private static Vector2 Mouse()
		{
			return GUI.ScreenMouse() - GUI.origin;
		}

		private static int ControlId()
		{
			int id = ++GUI.nextId;
			if (GUI.nextName != null)
			{
				GUI.names[id] = GUI.nextName;
				if (GUI.focusWanted == GUI.nextName)
				{
					GUIUtility.keyboardControl = id;
					GUI.focusWanted = null;
				}
				GUI.nextName = null;
			}
			return id;
		}

		private static void Show(string kind, string text)
		{
			GUI.shown.Add(GUI.windowTitle + kind + ": " + text);
		}

		public static void Box(Rect position, string text)
		{
			GUI.Show("Box", text);
		}

		public static void Label(Rect position, string text)
		{
			GUI.Show("Label", text);
		}

		public static void DrawTexture(Rect position, Texture image)
		{
		}

		public static bool Button(Rect position, string text)
		{
			int id = GUI.ControlId();
			GUI.Show("Button", text);
			bool inside = position.Contains(GUI.Mouse());
			if (Input.eventsDown.Contains(KeyCode.Mouse0) && inside)
			{
				GUIUtility.hotControl = id;
			}
			if (Input.eventsUp.Contains(KeyCode.Mouse0) && GUIUtility.hotControl == id)
			{
				GUIUtility.hotControl = 0;
				return inside;
			}
			return false;
		}

		public static string TextArea(Rect position, string text)
		{
			int id = GUI.ControlId();
			TextEditor editor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), id);
			if (editor.text != text)
			{
				editor.text = text ?? string.Empty;
				editor.cursorIndex = Mathf.Clamp(editor.cursorIndex, 0, editor.text.Length);
			}
			if (Input.eventsDown.Contains(KeyCode.Mouse0))
			{
				// A press inside focuses the control with the cursor at the end of the text; Unity
				// places the cursor at the clicked character.
				if (position.Contains(GUI.Mouse()))
				{
					GUIUtility.keyboardControl = id;
					editor.MoveTextEnd();
				}
				else if (GUIUtility.keyboardControl == id)
				{
					GUIUtility.keyboardControl = 0;
				}
			}
			if (GUIUtility.keyboardControl == id)
			{
				// Only typed characters, Return and Backspace edit the text here; arrow keys,
				// Delete, selection and clipboard keys, which Unity's text editor handles, are
				// ignored.
				string input = Input.eventsTyped;
				if (Input.eventsDown.Contains(KeyCode.Return) || Input.eventsDown.Contains(KeyCode.KeypadEnter))
				{
					input += "\n";
				}
				if (Input.eventsDown.Contains(KeyCode.Backspace))
				{
					input += "\b";
				}
				for (int i = 0; i < input.Length; i++)
				{
					int at = Mathf.Clamp(editor.cursorIndex, 0, editor.text.Length);
					if (input[i] == '\b')
					{
						if (at > 0)
						{
							editor.text = editor.text.Remove(at - 1, 1);
							at--;
						}
					}
					else
					{
						editor.text = editor.text.Insert(at, (input[i] == '\r') ? "\n" : input[i].ToString());
						at++;
					}
					editor.cursorIndex = editor.selectIndex = at;
				}
				if (editor.text != text)
				{
					GUI.changed = true;
					text = editor.text;
				}
			}
			GUI.Show("TextArea", text);
			return text;
		}

		public static void BeginGroup(Rect position)
		{
			GUI.origin += position.position;
		}

		/// <summary>
		/// EndGroup does nothing here, so the origin moved by BeginGroup stays moved; Unity pops
		/// the group and restores the outer coordinates and clipping.
		/// </summary>
		public static void EndGroup()
		{
		}

		public static Rect Window(int id, Rect clientRect, GUI.WindowFunction func, string text)
		{
			Vector2 saved = GUI.origin;
			string savedTitle = GUI.windowTitle;
			GUI.windowId = id;
			GUI.windowRect = clientRect;
			GUI.windowTitle = string.Empty;
			GUI.Show("Window", text);
			GUI.windowTitle = text + "/";
			GUI.origin = clientRect.position;
			GUILayout.Push(new Rect(0f, 0f, clientRect.width, clientRect.height), false, null);
			func(id);
			GUILayout.EndGroup();
			Rect result = GUI.windowRect;
			GUI.origin = saved;
			GUI.windowTitle = savedTitle;
			GUI.windowId = -1;
			return result;
		}

		public static void DragWindow(Rect position)
		{
			if (Input.eventsDown.Contains(KeyCode.Mouse0) && position.Contains(GUI.Mouse()))
			{
				GUI.dragWindow = GUI.windowId;
				GUI.dragFrom = GUI.ScreenMouse();
			}
			else if (GUI.dragWindow == GUI.windowId && GUI.windowId >= 0)
			{
				if (Input.GetMouseButton(0))
				{
					GUI.windowRect.position += GUI.ScreenMouse() - GUI.dragFrom;
					GUI.dragFrom = GUI.ScreenMouse();
				}
				else
				{
					GUI.dragWindow = -1;
				}
			}
		}

		public static void SetNextControlName(string name)
		{
			GUI.nextName = name;
		}

		public static string GetNameOfFocusedControl()
		{
			string name;
			return GUI.names.TryGetValue(GUIUtility.keyboardControl, out name) ? name : string.Empty;
		}

		public static void FocusControl(string name)
		{
			foreach (KeyValuePair<int, string> pair in GUI.names)
			{
				if (pair.Value == name)
				{
					GUIUtility.keyboardControl = pair.Key;
					return;
				}
			}
			GUI.focusWanted = name;
		}
	}

	public static class GUILayout
	{
		internal class Group
		{
			public Rect rect;

			public bool horizontal;

			public float used;

			public float cross;

			public GUILayoutOption[] options;

			public Vector2 origin;

			public int scrollId;

			public Vector2 viewSize;
		}

		private static List<Group> groups = new List<Group>();

		internal static Rect lastRect;

		private static Dictionary<int, float> contentHeights = new Dictionary<int, float>();

		private static int scrollIds;

		internal static void Reset()
		{
			GUILayout.groups.Clear();
			GUILayout.Push(new Rect(0f, 0f, Screen.width, Screen.height), false, null);
			GUILayout.scrollIds = 0;
		}

		public static GUILayoutOption Width(float width) { return new GUILayoutOption(0, width); }

		public static GUILayoutOption Height(float height) { return new GUILayoutOption(1, height); }

		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(2, minWidth); }

		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(3, maxWidth); }

		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(4, minHeight); }

		/// <summary>
		/// Only these option kinds exist here; Unity's GUILayout also offers MaxHeight, ExpandWidth
		/// and others.
		/// </summary>
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(7, expand ? 1f : 0f); }

		private static Group Current
		{
			get
			{
				return GUILayout.groups[GUILayout.groups.Count - 1];
			}
		}

		private static Vector2 Apply(Vector2 size, GUILayoutOption[] options, Group inGroup)
		{
			for (int i = 0; options != null && i < options.Length; i++)
			{
				float v = options[i].value;
				switch (options[i].kind)
				{
				case 0: size.x = v; break;
				case 1: size.y = v; break;
				case 2: size.x = Mathf.Max(size.x, v); break;
				case 3: size.x = Mathf.Min(size.x, v); break;
				case 4: size.y = Mathf.Max(size.y, v); break;
				case 7:
					if (v > 0f && !inGroup.horizontal)
					{
						size.y = Mathf.Max(size.y, inGroup.rect.height - inGroup.used);
					}
					break;
				}
			}
			return size;
		}

		// the next rect of the current group for a control of this size
		private static Rect Next(Vector2 size)
		{
			// Controls are placed in one pass as each is called; Unity first gathers every control
			// in a Layout event and then divides the room among them, so sizes and stretching can
			// differ.
			Group g = GUILayout.Current;
			Rect r = g.horizontal ? new Rect(g.rect.x + g.used, g.rect.y, size.x, size.y) : new Rect(g.rect.x, g.rect.y + g.used, size.x, size.y);
			g.used += g.horizontal ? size.x : size.y;
			g.cross = Mathf.Max(g.cross, g.horizontal ? size.y : size.x);
			GUILayout.lastRect = r;
			return r;
		}

		private static Rect Control(GUIStyle style, string text, GUILayoutOption[] options)
		{
			Vector2 size = GUILayout.Apply(style.CalcSize(new GUIContent(text)), options, GUILayout.Current);
			if (style.wordWrap)
			{
				size.y = Mathf.Max(size.y, GUILayout.Apply(new Vector2(size.x, style.CalcHeight(new GUIContent(text), size.x)), options, GUILayout.Current).y);
			}
			return GUILayout.Next(size);
		}

		public static void Label(string text, params GUILayoutOption[] options)
		{
			GUI.Label(GUILayout.Control(GUI.skin.label, text, options), text);
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			return GUI.Button(GUILayout.Control(GUI.skin.button, text, options), text);
		}

		public static string TextArea(string text, params GUILayoutOption[] options)
		{
			GUILayoutOption[] wide = new GUILayoutOption[(options != null) ? options.Length + 1 : 1];
			wide[0] = GUILayout.Width(GUILayout.Current.rect.width);
			if (options != null)
			{
				options.CopyTo(wide, 1);
			}
			return GUI.TextArea(GUILayout.Control(GUI.skin.textArea, text, wide), text);
		}

		public static void Space(float pixels)
		{
			GUILayout.Current.used += pixels;
		}

		internal static void Push(Rect rect, bool horizontal, GUILayoutOption[] options)
		{
			Group g = new Group();
			g.rect = rect;
			g.horizontal = horizontal;
			g.options = options;
			g.origin = GUI.origin;
			g.scrollId = -1;
			GUILayout.groups.Add(g);
		}

		private static void BeginGroup(bool horizontal, GUILayoutOption[] options)
		{
			Group parent = GUILayout.Current;
			Rect rect = parent.horizontal ? new Rect(parent.rect.x + parent.used, parent.rect.y, parent.rect.width - parent.used, parent.rect.height) : new Rect(parent.rect.x, parent.rect.y + parent.used, parent.rect.width, parent.rect.height - parent.used);
			GUILayout.Push(rect, horizontal, options);
		}

		internal static Group EndGroup()
		{
			Group g = GUILayout.Current;
			if (GUILayout.groups.Count > 1)
			{
				GUILayout.groups.RemoveAt(GUILayout.groups.Count - 1);
			}
			GUI.origin = g.origin;
			return g;
		}

		private static void EndLayoutGroup()
		{
			Group g = GUILayout.EndGroup();
			Vector2 size = g.horizontal ? new Vector2(g.used, g.cross) : new Vector2(g.cross, g.used);
			GUILayout.Next(GUILayout.Apply(size, g.options, GUILayout.Current));
		}

		public static void BeginHorizontal(params GUILayoutOption[] options) { GUILayout.BeginGroup(true, options); }

		public static void EndHorizontal() { GUILayout.EndLayoutGroup(); }

		public static void BeginVertical(params GUILayoutOption[] options) { GUILayout.BeginGroup(false, options); }

		public static void EndVertical() { GUILayout.EndLayoutGroup(); }

		public static void BeginArea(Rect screenRect)
		{
			GUILayout.Push(new Rect(0f, 0f, screenRect.width, screenRect.height), false, null);
			GUI.origin += screenRect.position;
		}

		public static void EndArea()
		{
			GUILayout.EndGroup();
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			return GUILayout.BeginScrollView(scrollPosition, false, false, options);
		}

		// the view takes the room left in its group; the position is kept within the content measured in the last pass
		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
		{
			Group parent = GUILayout.Current;
			Rect view = parent.horizontal ? new Rect(parent.rect.x + parent.used, parent.rect.y, parent.rect.width - parent.used, parent.rect.height) : new Rect(parent.rect.x, parent.rect.y + parent.used, parent.rect.width, parent.rect.height - parent.used);
			view.size = GUILayout.Apply(view.size, options, parent);
			int id = GUILayout.scrollIds++;
			float content;
			GUILayout.contentHeights.TryGetValue(id, out content);
			// The horizontal position is always reset to zero and the two scrollbar flags are
			// ignored; Unity's scroll view can also scroll sideways when the content is wider than
			// the view.
			scrollPosition.x = 0f;
			scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, Mathf.Max(0f, content - view.height));
			GUILayout.Push(new Rect(0f, 0f, view.width, view.height), false, options);
			GUILayout.Current.scrollId = id;
			GUILayout.Current.viewSize = view.size;
			GUI.origin += view.position - scrollPosition;
			return scrollPosition;
		}

		public static void EndScrollView()
		{
			Group g = GUILayout.EndGroup();
			if (g.scrollId >= 0)
			{
				GUILayout.contentHeights[g.scrollId] = g.used;
			}
			GUILayout.Next(g.viewSize);
		}
	}

	public static class GUILayoutUtility
	{
		public static Rect GetLastRect()
		{
			return GUILayout.lastRect;
		}
	}

	public static class Cursor
	{
		public static bool visible = true;

		public static CursorLockMode lockState;

		public static Texture2D texture { get; private set; }

		/// <summary>
		/// The hotspot and mode are dropped, and visible and lockState are only stored; in Unity
		/// these change, hide or lock the system cursor.
		/// </summary>
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
			Cursor.texture = texture;
		}
	}
}
