// Stand-in for the Unity engine: Input, fed by the host through SetKey, SetMousePosition, SetMouseButton, TypeText, SetAxis and SetScroll.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Clear = 12,
		Return = 13,
		Pause = 19,
		Escape = 27,
		Space = 32,
		Exclaim = 33,
		DoubleQuote = 34,
		Hash = 35,
		Dollar = 36,
		Percent = 37,
		Ampersand = 38,
		Quote = 39,
		LeftParen = 40,
		RightParen = 41,
		Asterisk = 42,
		Plus = 43,
		Comma = 44,
		Minus = 45,
		Period = 46,
		Slash = 47,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Alpha8 = 56,
		Alpha9 = 57,
		Colon = 58,
		Semicolon = 59,
		Less = 60,
		Equals = 61,
		Greater = 62,
		Question = 63,
		At = 64,
		LeftBracket = 91,
		Backslash = 92,
		RightBracket = 93,
		Caret = 94,
		Underscore = 95,
		BackQuote = 96,
		A = 97,
		B = 98,
		C = 99,
		D = 100,
		E = 101,
		F = 102,
		G = 103,
		H = 104,
		I = 105,
		J = 106,
		K = 107,
		L = 108,
		M = 109,
		N = 110,
		O = 111,
		P = 112,
		Q = 113,
		R = 114,
		S = 115,
		T = 116,
		U = 117,
		V = 118,
		W = 119,
		X = 120,
		Y = 121,
		Z = 122,
		LeftCurlyBracket = 123,
		Pipe = 124,
		RightCurlyBracket = 125,
		Tilde = 126,
		Delete = 127,
		Keypad0 = 256,
		Keypad1 = 257,
		Keypad2 = 258,
		Keypad3 = 259,
		Keypad4 = 260,
		Keypad5 = 261,
		Keypad6 = 262,
		Keypad7 = 263,
		Keypad8 = 264,
		Keypad9 = 265,
		KeypadPeriod = 266,
		KeypadDivide = 267,
		KeypadMultiply = 268,
		KeypadMinus = 269,
		KeypadPlus = 270,
		KeypadEnter = 271,
		KeypadEquals = 272,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Insert = 277,
		Home = 278,
		End = 279,
		PageUp = 280,
		PageDown = 281,
		F1 = 282,
		F2 = 283,
		F3 = 284,
		F4 = 285,
		F5 = 286,
		F6 = 287,
		F7 = 288,
		F8 = 289,
		F9 = 290,
		F10 = 291,
		F11 = 292,
		F12 = 293,
		F13 = 294,
		F14 = 295,
		F15 = 296,
		Numlock = 300,
		CapsLock = 301,
		ScrollLock = 302,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
		RightCommand = 309,
		LeftCommand = 310,
		LeftWindows = 311,
		RightWindows = 312,
		AltGr = 313,
		Help = 315,
		Print = 316,
		SysReq = 317,
		Break = 318,
		Menu = 319,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325,
		Mouse3 = 326,
		Mouse4 = 327,
		Mouse5 = 328,
		Mouse6 = 329
	}

	public static class Input
	{
		private static HashSet<KeyCode> held = new HashSet<KeyCode>();

		private static HashSet<KeyCode> pressed = new HashSet<KeyCode>();

		private static HashSet<KeyCode> released = new HashSet<KeyCode>();

		private static Dictionary<string, float> axes = new Dictionary<string, float>();

		private static Vector3 mouse = Vector3.zero;

		private static Vector3 mouseDelta = Vector3.zero;

		private static float scroll;

		private static string typed = string.Empty;

		public static void SetKey(KeyCode key, bool down)
		{
			if (down && Input.held.Add(key))
			{
				Input.pressed.Add(key);
			}
			else if (!down && Input.held.Remove(key))
			{
				Input.released.Add(key);
			}
		}

		public static void SetMouseButton(int button, bool down)
		{
			Input.SetKey(KeyCode.Mouse0 + button, down);
		}

		public static void SetMousePosition(Vector3 position)
		{
			Input.mouseDelta += position - Input.mouse;
			Input.mouse = position;
		}

		public static void SetScroll(float delta)
		{
			Input.scroll += delta;
		}

		public static void TypeText(string text)
		{
			Input.typed += text;
		}

		public static void SetAxis(string axisName, float value)
		{
			Input.axes[axisName] = value;
		}

		// what the frame's GUI events see: the keys, buttons and text of the frame as it began, whatever the frame resets
		internal static HashSet<KeyCode> eventsDown = new HashSet<KeyCode>();

		internal static HashSet<KeyCode> eventsUp = new HashSet<KeyCode>();

		internal static string eventsTyped = string.Empty;

		internal static void BeginFrame()
		{
			Input.eventsDown = new HashSet<KeyCode>(Input.pressed);
			Input.eventsUp = new HashSet<KeyCode>(Input.released);
			Input.eventsTyped = Input.typed;
		}

		internal static void EndFrame()
		{
			Input.pressed.Clear();
			Input.released.Clear();
			Input.mouseDelta = Vector3.zero;
			Input.scroll = 0f;
			Input.typed = string.Empty;
		}

		public static bool GetKey(KeyCode key)
		{
			return Input.held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return Input.pressed.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return Input.released.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return Input.held.Contains(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return Input.pressed.Contains(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return Input.released.Contains(KeyCode.Mouse0 + button);
		}

		public static float GetAxis(string axisName)
		{
			// Returns the raw value with no smoothing, where Unity's GetAxis eases keyboard axes
			// toward their target over several frames.
			return Input.GetAxisRaw(axisName);
		}

		public static float GetAxisRaw(string axisName)
		{
			float value;
			if (Input.axes.TryGetValue(axisName, out value) && value != 0f)
			{
				return value;
			}
			switch (axisName)
			{
			case "Mouse X":
				return Input.mouseDelta.x * 0.1f;
			case "Mouse Y":
				return Input.mouseDelta.y * 0.1f;
			case "Mouse ScrollWheel":
			case "Mouse Wheel":
				return Input.scroll * 0.1f;
			case "Horizontal":
				return Input.Pair(KeyCode.D, KeyCode.RightArrow) - Input.Pair(KeyCode.A, KeyCode.LeftArrow);
			case "Vertical":
				return Input.Pair(KeyCode.W, KeyCode.UpArrow) - Input.Pair(KeyCode.S, KeyCode.DownArrow);
			}
			return 0f;
		}

		private static float Pair(KeyCode a, KeyCode b)
		{
			return (Input.held.Contains(a) || Input.held.Contains(b)) ? 1f : 0f;
		}

		public static void ResetInputAxes()
		{
			// Clears only this frame's presses, releases, mouse delta, scroll and typed text; keys
			// still held and values from SetAxis keep reporting, where Unity returns all axes and
			// buttons to zero for a frame.
			Input.EndFrame();
		}

		public static Vector3 mousePosition
		{
			get
			{
				return Input.mouse;
			}
		}

		public static Vector2 mouseScrollDelta
		{
			get
			{
				return new Vector2(0f, Input.scroll);
			}
		}

		public static string inputString
		{
			get
			{
				return Input.pressed.Contains(KeyCode.Backspace) ? Input.typed + "\b" : Input.typed; // a Backspace as "\b", as Unity gives it
			}
		}

		public static bool anyKey
		{
			get
			{
				return Input.held.Count > 0;
			}
		}

		public static bool anyKeyDown
		{
			get
			{
				return Input.pressed.Count > 0;
			}
		}
	}
}
