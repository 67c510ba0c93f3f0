/*
 * Picks the cursor once per frame. BeginCursorDetermine resets the request to the default unlocked
 * cursor, and later SetCursor and LockCursor calls overwrite it, so the last call wins.
 * EndCursorDetermine then applies the request. Textures load lazily on the first
 * EndCursorDetermine or ResetCursor call, and the hardware cursor changes only when the index
 * actually changes.
 */
using UnityEngine;

public static class UICursor
{
	private static void LoadCursors()
	{
		if (!UICursor.loaded)
		{
			// SetCursor stores (int)cursor as an index into this array and the hotspot array,
			// which match by position, so indices must be 0 to 6.
			UICursor.cursorTexs = new Texture2D[]
			{
				Resources.Load<Texture2D>("UI/Cursor/cursor"),
				Resources.Load<Texture2D>("UI/Cursor/cursor-target-in"),
				Resources.Load<Texture2D>("UI/Cursor/cursor-target-out"),
				Resources.Load<Texture2D>("UI/Cursor/cursor-ban"),
				Resources.Load<Texture2D>("UI/Cursor/cursor-delete"),
				Resources.Load<Texture2D>("UI/Cursor/cursor-reform"),
				Resources.Load<Texture2D>("UI/Cursor/cursor-dyson-node-create")
			};
			UICursor.cursorHots = new Vector2[]
			{
				new Vector2(5f, 6f),
				new Vector2(16f, 16f),
				new Vector2(16f, 16f),
				new Vector2(16f, 16f),
				new Vector2(16f, 16f),
				new Vector2(4f, 4f),
				new Vector2(4f, 4f)
			};
			UICursor.loaded = true;
			// The applied index is set together with the texture, so the cursorIndexApply setter
			// compares against the real state.
			UICursor._cursorIndexApplied = 0;
			Cursor.SetCursor(UICursor.cursorTexs[0], UICursor.cursorHots[0], CursorMode.Auto);
		}
	}

	public static bool locked
	{
		get
		{
			return Cursor.lockState == CursorLockMode.Locked;
		}
	}

	public static void BeginCursorDetermine()
	{
		UICursor.cursorIndex = 0;
		UICursor.cursorLocked = false;
	}

	public static void SetCursor(ECursor cursor)
	{
		UICursor.cursorIndex = (int)cursor;
	}

	public static void LockCursor()
	{
		UICursor.cursorLocked = true;
	}

	public static int cursorIndexApply
	{
		get
		{
			return UICursor._cursorIndexApplied;
		}
		set
		{
			if (UICursor._cursorIndexApplied != value)
			{
				UICursor._cursorIndexApplied = value;
				Cursor.SetCursor(UICursor.cursorTexs[value], UICursor.cursorHots[value], CursorMode.Auto);
			}
		}
	}

	public static void EndCursorDetermine()
	{
		UICursor.LoadCursors();
		UICursor.cursorIndexApply = UICursor.cursorIndex;
		UICursor.SetLockCursorDirect(UICursor.cursorLocked);
	}

	public static void ResetCursor()
	{
		UICursor.LoadCursors();
		UICursor.cursorIndexApply = 0;
		UICursor.SetLockCursorDirect(false);
	}

	public static void SetLockCursorDirect(bool lockCursor)
	{
		// The cursor is hidden while locked and shown otherwise; each property is written only
		// when it changes.
		if (Cursor.visible == lockCursor)
		{
			Cursor.visible = !lockCursor;
		}
		if (lockCursor)
		{
			if (Cursor.lockState != CursorLockMode.Locked)
			{
				Cursor.lockState = CursorLockMode.Locked;
			}
		}
		else
		{
			// When unlocked, a fullscreen player confines the cursor to the window, while the
			// editor or a windowed player leaves it free.
			CursorLockMode lockState = (Application.isEditor || !Screen.fullScreen) ? CursorLockMode.None : CursorLockMode.Confined;
			if (Cursor.lockState != lockState)
			{
				Cursor.lockState = lockState;
			}
		}
	}

	private static Texture2D[] cursorTexs = null;

	private static Vector2[] cursorHots;

	private static bool loaded;

	private static int cursorIndex;

	private static bool cursorLocked;

	private static int _cursorIndexApplied;
}
