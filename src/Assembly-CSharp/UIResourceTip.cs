using System.Collections.Generic;
using UnityEngine;

public class UIResourceTip
{
	public Vector3 position;

	public int itemId;

	public int amount;

	public float time;

	public static List<UIResourceTip> tips = new List<UIResourceTip>();

	public static void Show(Vector3 position, int itemId, int amount, float time)
	{
		UIResourceTip tip = null;
		if (UIResourceTip.tips.Count > 0)
		{
			UIResourceTip last = UIResourceTip.tips[UIResourceTip.tips.Count - 1];
			if (last.itemId == itemId && last.position == position)
			{
				tip = last;
			}
		}
		if (tip == null)
		{
			if (UIResourceTip.tips.Count >= 8)
			{
				UIResourceTip.tips.RemoveAt(0);
			}
			tip = new UIResourceTip();
			UIResourceTip.tips.Add(tip);
		}
		tip.position = position;
		tip.itemId = itemId;
		tip.amount = amount;
		tip.time = time;
	}
}
