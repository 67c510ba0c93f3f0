/*
 * Shows a panel with the first logged exception, fatal error or assertion failure. It listens to
 * XLogHandler while its events are registered. While the error text is non-empty, later errors are
 * ignored, and closing clears the text so the next error can show. The game state decides which of
 * three tip texts is visible and whether GameMain.errored is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFatalErrorTip : ManualBehaviour
{
	public static UIFatalErrorTip instance { get; private set; }

	protected override void _OnCreate()
	{
		// The static instance lets ClearError close the panel without a reference.
		UIFatalErrorTip.instance = this;
	}

	protected override void _OnDestroy()
	{
		UIFatalErrorTip.instance = null;
	}

	protected override bool _OnInit()
	{
		return true;
	}

	protected override void _OnFree()
	{
	}

	protected override void _OnRegEvent()
	{
		XLogHandler.onException += this.ShowError;
		XLogHandler.onFatalError += this.ShowError;
		XLogHandler.onAssertionFailed += this.ShowAssertionFailed;
	}

	protected override void _OnUnregEvent()
	{
		XLogHandler.onException -= this.ShowError;
		XLogHandler.onFatalError -= this.ShowError;
		XLogHandler.onAssertionFailed -= this.ShowAssertionFailed;
	}

	protected override void _OnOpen()
	{
		// Runs after ShowError has set the text. The panel height fits the text's preferred height
		// plus 20, and the text rect gets the same height plus 2.
		this.rectTrans.sizeDelta = new Vector2(rectTrans.sizeDelta.x, errorLogText.preferredHeight + 20f);
		this.errorLogText.rectTransform.sizeDelta = new Vector2(this.errorLogText.rectTransform.sizeDelta.x, errorLogText.preferredHeight + 2f);
	}

	protected override void _OnClose()
	{
		this.errorLogText.text = string.Empty;
	}

	public static void ClearError()
	{
		if (UIFatalErrorTip.instance == null)
		{
			return;
		}
		UIFatalErrorTip.instance._Close();
	}

	public void ShowError(string errorString, string stackTrace)
	{
		// Only the first error since the last close is displayed.
		if (string.IsNullOrEmpty(this.errorLogText.text))
		{
			if (GameMain.isRunning)
			{
				this.tipText0.gameObject.SetActive(false);
				this.tipText1.gameObject.SetActive(true);
				this.tipText2.gameObject.SetActive(false);
				GameMain.errored = true;
			}
			else if (GameMain.isLoading)
			{
				// Errors while the menu demo is loading are dropped without being shown or
				// flagged.
				if (GameMain.instance.isMenuDemo)
				{
					return;
				}
				this.tipText0.gameObject.SetActive(false);
				this.tipText1.gameObject.SetActive(false);
				this.tipText2.gameObject.SetActive(true);
				GameMain.errored = true;
			}
			else
			{
				// Neither running nor loading: tipText0 is shown and GameMain.errored is left
				// unchanged.
				this.tipText0.gameObject.SetActive(true);
				this.tipText1.gameObject.SetActive(false);
				this.tipText2.gameObject.SetActive(false);
			}
			this.errorLogText.text = errorString + "\r\n" + stackTrace;
			base._Open();
		}
	}

	/// <summary>
	/// Same flow as ShowError, but the text gets an "Assertion Failed: " prefix.
	/// </summary>
	public void ShowAssertionFailed(string errorString, string stackTrace)
	{
		if (string.IsNullOrEmpty(this.errorLogText.text))
		{
			if (GameMain.isRunning)
			{
				this.tipText0.gameObject.SetActive(false);
				this.tipText1.gameObject.SetActive(true);
				this.tipText2.gameObject.SetActive(false);
				GameMain.errored = true;
			}
			else if (GameMain.isLoading)
			{
				if (GameMain.instance.isMenuDemo)
				{
					return;
				}
				this.tipText0.gameObject.SetActive(false);
				this.tipText1.gameObject.SetActive(false);
				this.tipText2.gameObject.SetActive(true);
				GameMain.errored = true;
			}
			else
			{
				this.tipText0.gameObject.SetActive(true);
				this.tipText1.gameObject.SetActive(false);
				this.tipText2.gameObject.SetActive(false);
			}
			this.errorLogText.text = "Assertion Failed: " + errorString + "\r\n" + stackTrace;
			base._Open();
		}
	}

	[SerializeField]
	private RectTransform rectTrans;

	[SerializeField]
	private Text tipText0;

	[SerializeField]
	private Text tipText1;

	[SerializeField]
	private Text tipText2;

	[SerializeField]
	private Text errorLogText;
}
