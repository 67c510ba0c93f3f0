/*
 * Shows a translated tip text and opens itself if it is closed; each late update keeps the tip at
 * the mouse, in its parent's space, plus a fixed offset.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIScifiTip : ManualBehaviour
{
	public Text tipText;

	public RectTransform rectTrans;

	public Vector2 offset;

	public void SetText(string text)
	{
		if (this.tipText != null)
		{
			this.tipText.text = text.Translate();
		}
		if (!this.active)
		{
			this._Open();
		}
	}

	protected override void _OnLateUpdate()
	{
		if (this.rectTrans == null)
		{
			return;
		}
		RectTransform parent = this.rectTrans.parent as RectTransform;
		Vector2 pos;
		// The position changes only when the screen-point conversion succeeds.
		if (parent != null && UIRoot.ScreenPointIntoRect(Input.mousePosition, parent, out pos))
		{
			this.rectTrans.anchoredPosition = pos + this.offset;
		}
	}
}
