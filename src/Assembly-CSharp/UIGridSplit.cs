/*
 * Picks a split count by dragging the mouse sideways from beginPosition. It starts at the middle
 * of 1..maxCount and moves one step per 8 pixels. For example, with maxCount 10, a drag of 24
 * pixels right gives 5 + 3 = 8.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIGridSplit : ManualBehaviour
{
	protected override void _OnOpen()
	{
		this.value = (this.maxCount + 1) / 2;
		this.RefreshText();
	}

	protected override void _OnUpdate()
	{
		int num = Mathf.RoundToInt((Input.mousePosition.x - this.beginPosition.x) / 8f);
		this.value = Mathf.Clamp((this.maxCount + 1) / 2 + num, 1, Mathf.Max(1, this.maxCount));
		this.RefreshText();
	}

	private void RefreshText()
	{
		if (this.valueText != null)
		{
			this.valueText.text = this.value.ToString();
		}
	}

	public Text valueText;

	public int maxCount;

	public int value;

	public Vector3 beginPosition;
}
