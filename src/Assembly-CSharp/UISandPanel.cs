/*
 * Each update shows the main player's sand count with grouped digits, such as 12,345.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UISandPanel : ManualBehaviour
{
	protected override void _OnUpdate()
	{
		Player mainPlayer = GameMain.mainPlayer;
		if (this.sandText != null && mainPlayer != null)
		{
			this.sandText.text = mainPlayer.sandCount.ToString("#,##0");
		}
	}

	public Text sandText;
}
