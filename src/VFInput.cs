/*
 * Central polling layer for keyboard and mouse input, shared through static state. Init sizes one
 * InputAxis from simple_buttons. OnUpdate samples raw key states every rendered frame and clears
 * stale edges, and OnFixedUpdate turns those samples into value, down and up edges once per
 * physics step. Named properties read a slot by its index in simple_buttons, optionally masked by
 * UI state that UpdateGameStates derives: pointer over GUI, fullscreen panels or text entry. Use
 * and the Use* helpers consume a button so it reads as released for the next two fixed steps.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class VFInput
{
	/// <summary>
	/// Parallel per-button arrays indexed the same way as simple_buttons. press is the raw sample,
	/// lastPress is the previous fixed step's sample, and eventFrame is the frame an edge was
	/// raised.
	/// </summary>
	public class InputAxis
	{
		public int length { get; private set; }

		public readonly float[] value;

		public readonly bool[] down;

		public readonly bool[] up;

		public readonly bool[] press;

		public readonly bool[] lastPress;

		public readonly int[] useCounter;

		public readonly int[] eventFrame;

		public InputAxis(int Length)
		{
			length = Length;
			value = new float[Length];
			down = new bool[Length];
			up = new bool[Length];
			press = new bool[Length];
			lastPress = new bool[Length];
			useCounter = new int[Length];
			eventFrame = new int[Length];
		}

		/// <summary>
		/// Consumes a button: clears its current reading and sets useCounter to 2, which
		/// OnFixedUpdate counts down. After Use, the next two fixed steps report no value and no
		/// edges, and the third reads normally. Because lastPress keeps tracking, a key still held
		/// comes back pressed without a fresh down edge.
		/// </summary>
		public void Use(int index)
		{
			useCounter[index] = 2;
			value[index] = 0f;
			down[index] = false;
			up[index] = false;
			eventFrame[index] = 0;
		}
	}

	/// <summary>
	/// Snapshot of one button; converting it to bool gives pressing, and converting it to float
	/// gives value.
	/// </summary>
	public struct InputValue
	{
		public float value;

		public bool pressing;

		public bool onDown;

		public bool onUp;

		public static implicit operator float(InputValue iv)
		{
			return iv.value;
		}

		public static implicit operator bool(InputValue iv)
		{
			return iv.pressing;
		}

		/// <summary>
		/// Merges alternative bindings. value is the sum clamped to 1, so two held keys still give
		/// 1, and each flag is true if either side has it.
		/// </summary>
		public static InputValue operator |(InputValue lhs, InputValue rhs)
		{
			InputValue result = default(InputValue);
			result.value = Mathf.Clamp01(lhs.value + rhs.value);
			result.pressing = (lhs.pressing || rhs.pressing);
			result.onDown = (lhs.onDown || rhs.onDown);
			result.onUp = (lhs.onUp || rhs.onUp);
			result.pressing = (lhs.pressing || rhs.pressing);
			result.onDown = (lhs.onDown || rhs.onDown);
			result.onUp = (lhs.onUp || rhs.onUp);
			return result;
		}

		public override string ToString()
		{
			return string.Format("[value = {0:0.##}, pressing = {1:0}, onDown = {2:0}, onUp = {3:0}]", value, pressing ? 1 : 0, onDown ? 1 : 0, onUp ? 1 : 0);
		}
	}

	/// <summary>
	/// Order matters: every property below addresses a key by its index here, so inserting or
	/// removing an entry shifts every later binding. R and S each appear twice, which gives their
	/// bindings separate slots that are consumed independently.
	/// </summary>
	public static KeyCode[] simple_buttons = new KeyCode[]
	{
		KeyCode.Mouse0,
		KeyCode.Mouse1,
		KeyCode.Mouse2,
		KeyCode.LeftShift,
		KeyCode.LeftControl,
		KeyCode.Escape,
		KeyCode.BackQuote,
		KeyCode.S,
		KeyCode.UpArrow,
		KeyCode.DownArrow,
		KeyCode.R,
		KeyCode.Keypad0,
		KeyCode.B,
		KeyCode.Delete,
		KeyCode.Tab,
		KeyCode.LeftAlt,
		KeyCode.Keypad8,
		KeyCode.Keypad5,
		KeyCode.Keypad4,
		KeyCode.Keypad6,
		KeyCode.Q,
		KeyCode.R,
		KeyCode.W,
		KeyCode.S,
		KeyCode.A,
		KeyCode.D,
		KeyCode.LeftArrow,
		KeyCode.RightArrow,
		KeyCode.Space,
		KeyCode.CapsLock,
		KeyCode.Return,
		KeyCode.KeypadEnter,
		KeyCode.Comma,
		KeyCode.Period,
		KeyCode.Equals,
		KeyCode.Minus,
		KeyCode.KeypadPlus,
		KeyCode.KeypadMinus,
		KeyCode.RightBracket,
		KeyCode.LeftBracket
	};

	private static VFInput.InputAxis axis_button;

	public static Vector2 moveAxis { get; private set; }

	public static Vector2 mouseMoveAxis { get; private set; }

	public static Vector2 camJoystickAxis { get; private set; }

	public static float mouseWheel { get; private set; }

	public static float inScrollMouseWheel { get; private set; }

	public static InputValue jump
	{
		get
		{
			// Index 28 is Space.
			return _InputValueNoFullscreen(axis_button, 28);
		}
	}

	public static InputValue camera3rdRotateButton
	{
		get
		{
			return _InputValue(axis_button, 1);
		}
	}

	public static InputValue cameraRTSRotateButton
	{
		get
		{
			return _InputValue(axis_button, 2);
		}
	}

	public static InputValue cameraRTSPanButton
	{
		get
		{
			return _InputValue(axis_button, 1);
		}
	}

	public static InputValue multiOrdering
	{
		get
		{
			return _InputValue(axis_button, 3);    //shift组合
		}
	}

	public static InputValue rtsStop
	{
		get
		{
			// Index 7 is S.
			return _InputValue(axis_button, 7);
		}
	}

	public static InputValue rtsConfirm
	{
		get
		{
			// Left mouse, Return or keypad Enter, each suppressed while the pointer is over GUI or
			// off screen.
			return _InputValueNoGUI(axis_button, 0) | _InputValueNoGUI(axis_button, 30) | _InputValueNoGUI(axis_button, 31);
		}
	}

	public static InputValue rtsCancel
	{
		get
		{
			return _InputValue(axis_button, 1);
		}
	}

	/// <summary>
	/// Right mouse, the same slot as rtsMine, rtsCancel and the camera rotate and pan buttons;
	/// reading it does not consume it.
	/// </summary>
	public static InputValue rtsMove
	{
		get
		{
			return _InputValueNoGUI(axis_button, 1);
		}
	}
    public static InputValue rtsMine
    {
        get
        {
            return _InputValueNoGUI(axis_button, 1);
        }
    }
    public static InputValue escKey
	{
		get
		{
			return _InputValue(axis_button, 5);
		}
	}

	public static InputValue upArrow
	{
		get
		{
			return _InputValueNoGUI(axis_button, 8);
		}
	}

	public static InputValue dnArrow
	{
		get
		{
			return _InputValueNoGUI(axis_button, 9);
		}
	}

	public static InputValue rotate
	{
		get
		{
			// R at index 10 or RightArrow.
			return _InputValueNoGUI(axis_button, 10) | _InputValueNoGUI(axis_button, 27);
		}
	}

	public static InputValue counterRotate
	{
		get
		{
			return _InputValueNoGUI(axis_button, 26);
		}
	}

	public static InputValue zeroKey
	{
		get
		{
			return _InputValueNoGUI(axis_button, 11);
		}
	}

	public static InputValue buildKey
	{
		get
		{
			return _InputValueNoFullscreen(axis_button, 12);
		}
	}

	public static InputValue putbackItem
	{
		get
		{
			return _InputValue(axis_button, 1);
		}
	}

	public static InputValue discardItem
	{
		get
		{
			return _InputValue(axis_button, 13);
		}
	}

	public static InputValue tabKey
	{
		get
		{
			return _InputValueNoGUI(axis_button, 14);
		}
	}

	public static InputValue pullUp
	{
		get
		{
			// Space, Keypad5 or UpArrow; pushDown below uses LeftAlt, Keypad8 or DownArrow.
			return _InputValueNoFullscreen(axis_button, 28) | _InputValueNoFullscreen(axis_button, 17) | _InputValueNoFullscreen(axis_button, 8);
		}
	}

	public static InputValue pushDown
	{
		get
		{
			return _InputValueNoFullscreen(axis_button, 15) | _InputValueNoFullscreen(axis_button, 16) | _InputValueNoFullscreen(axis_button, 9);
		}
	}

	public static InputValue rollLeft
	{
		get
		{
			// Keypad4, LeftArrow or Q. Q is also the slot that miningMachineKey reads, so both
			// report together.
			return _InputValueNoFullscreen(axis_button, 18) | _InputValueNoFullscreen(axis_button, 26) | _InputValueNoFullscreen(axis_button, 20);
		}
	}

	public static InputValue rollRight
	{
		get
		{
			// Keypad6, RightArrow or the second R slot, which is consumed independently of
			// rotate's R at index 10.
			return _InputValueNoFullscreen(axis_button, 19) | _InputValueNoFullscreen(axis_button, 27) | _InputValueNoFullscreen(axis_button, 21);
		}
	}

	public static InputValue moveForward
	{
		get
		{
			return _InputValueNoFullscreen(axis_button, 22);
		}
	}

	public static InputValue moveBackward
	{
		get
		{
			return _InputValueNoFullscreen(axis_button, 23);
		}
	}

	public static InputValue moveLeft
	{
		get
		{
			return _InputValueNoFullscreen(axis_button, 24);
		}
	}

	public static InputValue moveRight
	{
		get
		{
			return _InputValueNoFullscreen(axis_button, 25);
		}
	}

	public static InputValue warpKey
	{
		get
		{
			return _InputValueNoFullscreen(axis_button, 29);
		}
	}

	public static InputValue copyKey
	{
		get
		{
			return _InputValueNoFullscreen(axis_button, 32);
		}
	}

	public static InputValue pasteKey
	{
		get
		{
			return _InputValueNoFullscreen(axis_button, 33);
		}
	}

	public static InputValue miningMachineKey
	{
		get
		{
			return _InputValueNoFullscreen(axis_button, 20);
		}
	}

	public static InputValue reformPlusKey
	{
		get
		{
			// Equals, KeypadPlus or RightBracket; the minus binding pairs Minus, KeypadMinus and
			// LeftBracket.
			return _InputValueNoFullscreen(axis_button, 34) | _InputValueNoFullscreen(axis_button, 36) | _InputValueNoFullscreen(axis_button, 38);
		}
	}

	public static InputValue reformMinusKey
	{
		get
		{
			return _InputValueNoFullscreen(axis_button, 35) | _InputValueNoFullscreen(axis_button, 37) | _InputValueNoFullscreen(axis_button, 39);
		}
	}

	/// <summary>
	/// Set in OnUpdate from Escape's key-down for this rendered frame; delayedEscape holds the
	/// previous frame's value.
	/// </summary>
	public static bool escape;

	public static bool delayedEscape;

	public static bool shift;

	public static bool control;

	public static bool alt;

	/// <summary>
	/// True when a fullscreen panel is open or the pointer is over an EventSystem object.
	/// </summary>
	public static bool onGUI;

	/// <summary>
	/// Latched: it follows onGUI only while no mouse button is held or on the frame one is pressed.
	/// A drag that starts over the GUI therefore stays marked as GUI until release.
	/// </summary>
	public static bool onGUIOperate;

	public static bool inputing;

	public static bool readyToBuild;

	public static bool inScreen;

	public static bool inFullscreenGUI;

	public static bool inScrollView;

	/// <summary>
	/// Must run before OnUpdate, OnFixedUpdate or any button getter, because they read axis_button
	/// without guarding against null.
	/// </summary>
	public static void Init()
	{
		VFInput.axis_button = new VFInput.InputAxis(VFInput.simple_buttons.Length);
	}

	public static void UpdateGameStates()
	{
		// Without a UI root only onGUI is reset; inFullscreenGUI, onGUIOperate, inputing and
		// inScrollView keep their last values.
		if (UIRoot.instance == null)
		{
			VFInput.onGUI = false;
		}
		else
		{
			UIGame uiGame = UIRoot.instance.uiGame;
			VFInput.inFullscreenGUI = (uiGame.active && (uiGame.techTree.active || uiGame.dysonmap.active || uiGame.starmap.active));
			// Pausing counts as a fullscreen GUI, which masks every NoFullscreen binding and
			// clears readyToBuild.
			if (GameMain.isPaused)
			{
				VFInput.inFullscreenGUI = true;
			}

            VFInput.onGUI = (VFInput.inFullscreenGUI || (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()));
            if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2))
			{
				VFInput.onGUIOperate = VFInput.onGUI;
			}
			if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
			{
				VFInput.onGUIOperate = VFInput.onGUI;
			}
			GameObject currentSelectedGameObject = (EventSystem.current != null) ? EventSystem.current.currentSelectedGameObject : null;
			// A focused InputField marks text entry, which blocks every button sample in OnUpdate.
			VFInput.inputing = (currentSelectedGameObject != null && currentSelectedGameObject.GetComponent<InputField>() != null);
            VFInput.inScrollView = (uiGame.production.isPointEnter || uiGame.tutorialWindow.isPointEnter);
		}
		VFInput.inScreen = (Input.mousePosition.x >= 0f && Input.mousePosition.x < (float)Screen.width && Input.mousePosition.y >= 0f && Input.mousePosition.y < (float)Screen.height);
		// Requires a loaded factory on the main player's current planet, no sailing, no globe view
		// and no fullscreen GUI.
		VFInput.readyToBuild = (UIGame.viewMode != EViewMode.Globe && !VFInput.inFullscreenGUI && GameMain.mainPlayer != null && GameMain.mainPlayer.planetData != null && GameMain.mainPlayer.factory != null && GameMain.mainPlayer.planetData.factoryLoaded && !GameMain.mainPlayer.sailing);
	}

	public static void OnUpdate()
	{
		VFInput.moveAxis = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
		VFInput.mouseMoveAxis = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
		VFInput.mouseWheel = Input.GetAxis("Mouse Wheel");
        VFInput.inScrollMouseWheel = VFInput.mouseWheel;
        // inScrollMouseWheel keeps the raw wheel, while mouseWheel reads 0 when the pointer is
        // over the production or tutorial window.
        VFInput.mouseWheel = ((!VFInput.inScrollView) ? VFInput.mouseWheel : 0f);
		VFInput.delayedEscape = VFInput.escape;
		VFInput.escape = Input.GetKeyDown(KeyCode.Escape);
		VFInput.shift = (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift));    //左右Shift
		VFInput.control = (Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl));    //左右Control
		VFInput.alt = (Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.LeftAlt));    //左右Alt
		// Refreshing here lets the freshly computed inputing flag gate the press samples below.
		VFInput.UpdateGameStates();
		int frameCount = Time.frameCount;
		for (int i = 0; i < VFInput.simple_buttons.Length; i++)
		{
			VFInput.axis_button.press[i] = (Input.GetKey(VFInput.simple_buttons[i]) && !VFInput.inputing);
			// An edge raised in a fixed step is stamped with that frame. It stays visible for the
			// rest of that frame and is cleared here on the first later frame, unless a later
			// fixed step raised it again.
			if (VFInput.axis_button.up[i] && VFInput.axis_button.eventFrame[i] != frameCount)
			{
				VFInput.axis_button.up[i] = false;
				VFInput.axis_button.eventFrame[i] = 0;
			}
			if (VFInput.axis_button.down[i] && VFInput.axis_button.eventFrame[i] != frameCount)
			{
				VFInput.axis_button.down[i] = false;
				VFInput.axis_button.eventFrame[i] = 0;
			}
		}
	}

	public static void OnFixedUpdate()
	{
		VFInput.UpdateGameStates();
		for (int i = 0; i < VFInput.simple_buttons.Length; i++)
		{
			// Value and edges are held at zero while useCounter is nonzero; lastPress still tracks
			// the raw press.
			VFInput.axis_button.value[i] = ((VFInput.axis_button.press[i] && VFInput.axis_button.useCounter[i] == 0) ? 1f : 0f);
			// Example: press going false to true gives down for one step, true to true gives
			// neither, and true to false gives up.
			VFInput.axis_button.up[i] = (!VFInput.axis_button.press[i] && VFInput.axis_button.lastPress[i] && VFInput.axis_button.useCounter[i] == 0);
			VFInput.axis_button.down[i] = (VFInput.axis_button.press[i] && !VFInput.axis_button.lastPress[i] && VFInput.axis_button.useCounter[i] == 0);
			VFInput.axis_button.lastPress[i] = VFInput.axis_button.press[i];
			int[] array = VFInput.axis_button.useCounter;
			int num = i;
			array[num]--;
			if (VFInput.axis_button.useCounter[i] < 0)
			{
				VFInput.axis_button.useCounter[i] = 0;
			}
			if (VFInput.axis_button.up[i])
			{
				// Stamping the frame lets OnUpdate keep the edge until that frame ends.
				VFInput.axis_button.eventFrame[i] = Time.frameCount;
			}
			if (VFInput.axis_button.down[i])
			{
				VFInput.axis_button.eventFrame[i] = Time.frameCount;
			}
		}
	}

	public static void ResetAllAxes()
	{
		// Resets Unity's axes, then forces every press to false and runs one fixed-step edge pass.
		// Keys held at that moment raise an up edge unless consumed, and useCounter also counts
		// down.
		Input.ResetInputAxes();
		// Returns early when Init has not run.
		if (VFInput.axis_button == null)
		{
			return;
		}
		for (int i = 0; i < VFInput.simple_buttons.Length; i++)
		{
			VFInput.axis_button.press[i] = false;
		}
		for (int j = 0; j < VFInput.simple_buttons.Length; j++)
		{
			VFInput.axis_button.value[j] = 0f;
			VFInput.axis_button.up[j] = (!VFInput.axis_button.press[j] && VFInput.axis_button.lastPress[j] && VFInput.axis_button.useCounter[j] == 0);
			VFInput.axis_button.down[j] = (VFInput.axis_button.press[j] && !VFInput.axis_button.lastPress[j] && VFInput.axis_button.useCounter[j] == 0);
			VFInput.axis_button.lastPress[j] = VFInput.axis_button.press[j];
			int[] array = VFInput.axis_button.useCounter;
			int num = j;
			array[num]--;
			if (VFInput.axis_button.useCounter[j] < 0)
			{
				VFInput.axis_button.useCounter[j] = 0;
			}
			if (VFInput.axis_button.up[j])
			{
				VFInput.axis_button.eventFrame[j] = Time.frameCount;
			}
			if (VFInput.axis_button.down[j])
			{
				VFInput.axis_button.eventFrame[j] = Time.frameCount;
			}
		}
	}

	public static void UseRtsConfirm()
	{
		VFInput.axis_button.Use(0);
	}

	public static void UseBuildKey()
	{
		VFInput.axis_button.Use(12);
	}

	/// <summary>
	/// Clears the per-frame escape flags too, so both the fixed-step slot and the OnUpdate flags
	/// read as handled.
	/// </summary>
	public static void UseEscape()
	{
		VFInput.axis_button.Use(5);
		VFInput.escape = false;
		VFInput.delayedEscape = false;
	}

	public static void ResetGUIStates()
	{
		VFInput.mouseInStorage = null;
	}

	public static UIStorageGrid mouseInStorage = null;

	/// <summary>
	/// Public index-based read with no UI masking; an out-of-range index returns an all-false, zero
	/// value.
	/// </summary>
	public static VFInput.InputValue _InputValue(int btnIdx)
	{
		VFInput.InputValue result = default(VFInput.InputValue);
		if (btnIdx >= 0 && btnIdx < VFInput.axis_button.value.Length)
		{
			// value is only ever 0 or 1, so 0.5 separates the two.
			result.pressing = (VFInput.axis_button.value[btnIdx] > 0.5f);
			result.onDown = VFInput.axis_button.down[btnIdx];
			result.onUp = VFInput.axis_button.up[btnIdx];
			result.value = VFInput.axis_button.value[btnIdx];
		}
		return result;
	}

	private static VFInput.InputValue _InputValue(VFInput.InputAxis axis, int axisIdx)
	{
		VFInput.InputValue result = default(VFInput.InputValue);
		if (axis == null)
		{
			axis = VFInput.axis_button;
		}
		if (axisIdx >= 0 && axisIdx < axis.value.Length)
		{
			result.pressing = (axis.value[axisIdx] > 0.5f);
			result.onDown = axis.down[axisIdx];
			result.onUp = axis.up[axisIdx];
			result.value = axis.value[axisIdx];
		}
		return result;
	}

	/// <summary>
	/// Masks the button while the pointer is over GUI or outside the window, so clicks on panels do
	/// not count as world input.
	/// </summary>
	private static VFInput.InputValue _InputValueNoGUI(VFInput.InputAxis axis, int axisIdx)
	{
		VFInput.InputValue result = default(VFInput.InputValue);
		if (axis == null)
		{
			axis = VFInput.axis_button;
		}
		if (axisIdx >= 0 && axisIdx < axis.value.Length)
		{
			result.pressing = (axis.value[axisIdx] > 0.5f && !VFInput.onGUI && VFInput.inScreen);
			result.onDown = (axis.down[axisIdx] && !VFInput.onGUI && VFInput.inScreen);
			result.onUp = (axis.up[axisIdx] && !VFInput.onGUI && VFInput.inScreen);
			result.value = axis.value[axisIdx] * (float)((VFInput.onGUI || !VFInput.inScreen) ? 0 : 1);
		}
		return result;
	}

	/// <summary>
	/// Masks the button only during text entry or while the pointer is off screen.
	/// </summary>
	private static VFInput.InputValue _InputValueNoInputing(VFInput.InputAxis axis, int axisIdx)
	{
		VFInput.InputValue result = default(VFInput.InputValue);
		if (axis == null)
		{
			axis = VFInput.axis_button;
		}
		if (axisIdx >= 0 && axisIdx < axis.value.Length)
		{
			result.pressing = (axis.value[axisIdx] > 0.5f && !VFInput.inputing && VFInput.inScreen);
			result.onDown = (axis.down[axisIdx] && !VFInput.inputing && VFInput.inScreen);
			result.onUp = (axis.up[axisIdx] && !VFInput.inputing && VFInput.inScreen);
			result.value = axis.value[axisIdx] * (float)((VFInput.inputing || !VFInput.inScreen) ? 0 : 1);
		}
		return result;
	}

	/// <summary>
	/// Masks the button during fullscreen panels, pause or text entry. It still reports while the
	/// pointer is over ordinary GUI, so these bindings keep working over windows.
	/// </summary>
	private static VFInput.InputValue _InputValueNoFullscreen(VFInput.InputAxis axis, int axisIdx)
	{
		VFInput.InputValue result = default(VFInput.InputValue);
		if (axis == null)
		{
			axis = VFInput.axis_button;
		}
		if (axisIdx >= 0 && axisIdx < axis.value.Length)
		{
			result.pressing = (axis.value[axisIdx] > 0.5f && !VFInput.inFullscreenGUI && !VFInput.inputing);
			result.onDown = (axis.down[axisIdx] && !VFInput.inFullscreenGUI && !VFInput.inputing);
			result.onUp = (axis.up[axisIdx] && !VFInput.inFullscreenGUI && !VFInput.inputing);
			result.value = axis.value[axisIdx] * (float)((VFInput.inFullscreenGUI || VFInput.inputing) ? 0 : 1);
		}
		return result;
	}
}
