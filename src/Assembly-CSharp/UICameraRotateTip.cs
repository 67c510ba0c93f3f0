/*
 * Fades in a one-time hint after the player drags with the right mouse button. The drag counts
 * while building is possible (shown1) or while galaxy selection is open (shown2). The hint fades
 * out after 20 seconds or after a middle-button drag. Each frame adds the mouse travel since the
 * previous frame, ignoring up to one pixel of jitter, and the total resets whenever the watched
 * button is not held.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICameraRotateTip : MonoBehaviour
{
	/// <summary>
	/// On any focus change, travel is cleared and the next Update resamples the mouse position, so
	/// the jump across the focus change is not counted.
	/// </summary>
	private void OnApplicationFocus(bool focus)
	{
		this.mouseMovement = 0f;
		this.focusLock = true;
	}

	private void Update()
	{
		if (this.focusLock)
		{
			this.lastMousePos = Input.mousePosition;
			this.focusLock = false;
		}
		bool flag = GameMain.isRunning && !GameMain.isPaused && !VFInput.inFullscreenGUI;
		bool flag2 = UIRoot.instance.galaxySelect.active;
		bool flag3 = flag && VFInput.readyToBuild && !UIRoot.instance.uiGame.gridSplit.active && GameMain.mainPlayer.inhandItemId == 0 && !VFInput.onGUI;
		bool flag4 = flag2;
		// Outside the running game and galaxy selection, the hint hides at once with no fade.
		if (!flag && !flag2)
		{
			this.open = false;
			this.canvas.alpha = 0f;
			return;
		}
		if (this.open)
		{
			// Alpha changes at 3 per second, so a full fade takes about a third of a second.
			this.canvas.alpha += Time.deltaTime * 3f;
			this.openedTime += Time.deltaTime;
			if (this.openedTime > 20f)
			{
				this.open = false;
				this.mouseMovement = 0f;
				this.openedTime = 0f;
			}
		}
		else
		{
			this.canvas.alpha -= Time.deltaTime * 3f;
			this.openedTime = 0f;
		}
		if (this.open)
		{
			if (Input.GetMouseButton(2) && (flag3 || flag4))
			{
				// More than 40 pixels of counted middle-button travel dismisses an open hint.
				this.mouseMovement += Mathf.Max(0f, Vector3.Distance(this.lastMousePos, Input.mousePosition) - 1f);
				if (this.mouseMovement > 40f)
				{
					this.open = false;
					this.mouseMovement = 0f;
				}
			}
			else
			{
				this.mouseMovement = 0f;
			}
			if (Input.GetMouseButtonUp(2))
			{
				this.mouseMovement = 0f;
			}
		}
		else if (!this.shown1 || !this.shown2)
		{
			if (Input.GetMouseButton(1) && (flag3 || flag4))
			{
				this.mouseMovement += Mathf.Max(0f, Vector3.Distance(this.lastMousePos, Input.mousePosition) - 1f);
				// 150 pixels of right-button travel opens the hint. The build context wins when
				// both contexts apply. Each flag is set once, and this class never clears it.
				if (this.mouseMovement > 150f)
				{
					if (!this.shown1 && flag3)
					{
						this.open = true;
						this.mouseMovement = 0f;
						this.shown1 = true;
					}
					else if (!this.shown2 && flag4)
					{
						this.open = true;
						this.mouseMovement = 0f;
						this.shown2 = true;
					}
				}
			}
			else
			{
				this.mouseMovement = 0f;
			}
			if (Input.GetMouseButtonUp(1))
			{
				this.mouseMovement = 0f;
			}
		}
		this.lastMousePos = Input.mousePosition;
	}

	[SerializeField]
	private CanvasGroup canvas;

	public bool shown1;

	public bool shown2;

	private bool rightPressed;

	private Vector3 lastMousePos;

	public float mouseMovement;

	private bool open;

	public float openedTime;

	public bool focusLock;
}
