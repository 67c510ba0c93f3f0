/*
 * Shows modal message boxes with one to three buttons. Each Show overload packs its texts and
 * callbacks into parallel arrays. Create builds the box from the root's prefab under the overlay
 * canvas, or as a bare object when there is no root or prefab. It then runs the box through
 * create, init and open and records it in the static opened list. A button click tears the box
 * down and only then runs the matching callback. CloseAll closes every recorded box without
 * running any callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIMessageBox : ManualBehaviour
{
	public delegate void Response();

	public static UIMessageBox Show(string title, string message, string btn1Text, int type, UIMessageBox.Response resp1 = null)
	{
		return UIMessageBox.Create(title, message, new string[] { btn1Text }, type, new UIMessageBox.Response[] { resp1 });
	}

	public static UIMessageBox Show(string title, string message, string btn1Text, string btn2Text, int type, UIMessageBox.Response resp1, UIMessageBox.Response resp2)
	{
		return UIMessageBox.Create(title, message, new string[] { btn1Text, btn2Text }, type, new UIMessageBox.Response[] { resp1, resp2 });
	}

	public static UIMessageBox Show(string title, string message, string btn1Text, string btn2Text, string btn3Text, int type, UIMessageBox.Response resp1, UIMessageBox.Response resp2, UIMessageBox.Response resp3)
	{
		return UIMessageBox.Create(title, message, new string[] { btn1Text, btn2Text, btn3Text }, type, new UIMessageBox.Response[] { resp1, resp2, resp3 });
	}

	private static UIMessageBox Create(string title, string message, string[] buttonTexts, int type, UIMessageBox.Response[] responses)
	{
		UIMessageBox uimessageBox;
		UIRoot instance = UIRoot.instance;
		if (instance != null && instance.messageBoxPrefab != null)
		{
			uimessageBox = UnityEngine.Object.Instantiate<UIMessageBox>(instance.messageBoxPrefab, instance.overlayCanvas.transform);
		}
		else
		{
			uimessageBox = new GameObject("Message Box").AddComponent<UIMessageBox>();
		}
		uimessageBox.title = title;
		uimessageBox.message = message;
		uimessageBox.buttonStrings = buttonTexts;
		uimessageBox.type = type;
		uimessageBox.responses = responses;
		uimessageBox._Create();
		// Init gets null because a message box binds to no data.
		uimessageBox._Init(null);
		uimessageBox._Open();
		UIMessageBox.opened.Add(uimessageBox);
		return uimessageBox;
	}

	protected override void _OnRegEvent()
	{
		for (int i = 0; i < this.buttons.Length; i++)
		{
			// A fresh copy per pass, so each listener captures its own index rather than the
			// shared loop counter.
			int index = i;
			if (this.buttons[i] != null)
			{
				this.buttons[i].onClick.AddListener(delegate()
				{
					this.OnButtonClick(index);
				});
			}
		}
	}

	protected override void _OnUnregEvent()
	{
		for (int i = 0; i < this.buttons.Length; i++)
		{
			if (this.buttons[i] != null)
			{
				this.buttons[i].onClick.RemoveAllListeners();
			}
		}
	}

	protected override void _OnOpen()
	{
		if (this.titleText != null)
		{
			this.titleText.text = this.title;
		}
		if (this.messageText != null)
		{
			this.messageText.text = this.message;
		}
		for (int i = 0; i < this.buttons.Length; i++)
		{
			if (this.buttons[i] != null)
			{
				// Buttons beyond the supplied strings are hidden: with two strings and three
				// buttons, the third is deactivated.
				this.buttons[i].gameObject.SetActive(i < this.buttonStrings.Length);
			}
			if (i < this.buttonTexts.Length && this.buttonTexts[i] != null && i < this.buttonStrings.Length)
			{
				this.buttonTexts[i].text = this.buttonStrings[i];
			}
		}
	}

	public void OnButtonClick(int index)
	{
		if (!this.active)
		{
			return;
		}
		// The box leaves the opened list and is scheduled for destruction before the callback
		// runs, so a callback that shows another box finds only the new one listed.
		this._Close();
		this._Free();
		this._Destroy();
		UIMessageBox.opened.Remove(this);
		UnityEngine.Object.Destroy(base.gameObject);
		// A null callback, such as the one-button overload's default, just closes the box.
		if (index >= 0 && index < this.responses.Length && this.responses[index] != null)
		{
			this.responses[index]();
		}
	}

	public static void CloseAll()
	{
		// Works on a snapshot and empties the list first; no response is invoked for boxes closed
		// this way.
		UIMessageBox[] array = UIMessageBox.opened.ToArray();
		UIMessageBox.opened.Clear();
		for (int i = 0; i < array.Length; i++)
		{
			array[i]._Close();
			array[i]._Free();
			UnityEngine.Object.Destroy(array[i].gameObject);
		}
	}

	public static List<UIMessageBox> opened = new List<UIMessageBox>();

	public Text titleText;

	public Text messageText;

	public Button[] buttons = new Button[0];

	public Text[] buttonTexts = new Text[0];

	public string title;

	public string message;

	public string[] buttonStrings = new string[0];

	public int type;

	/// <summary>
	/// Parallel to buttonStrings: the response at index i belongs to button i.
	/// </summary>
	private UIMessageBox.Response[] responses = new UIMessageBox.Response[0];
}
