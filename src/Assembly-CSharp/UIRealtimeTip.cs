/*
 * Keeps a static queue of short text tips shared by every instance. Add appends a tip that lives
 * for two seconds plus its delay, counted at 60 per second, and keeps at most eight by dropping
 * the oldest. Each component's Update counts the lifetimes down and shows the survivors one per
 * line.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIRealtimeTip : MonoBehaviour
{
	public static void Popup(string _tip, bool _sound = true, int _delay = 0)
	{
		UIRealtimeTip.Add(_tip, _sound, _delay);
	}

	public static void PopupAhead(string _tip, bool _sound = true, int _delay = 0)
	{
		UIRealtimeTip.Add(_tip, _sound, _delay);
	}

	public static void PopupItemGet(int itemId, int count, Vector3 worldPos, int index)
	{
		// Item tips are staggered by index: index 2 adds a delay of 20, so the tip lives 2 + 20/60
		// seconds.
		UIRealtimeTip.Add(LDB.ItemName(itemId) + " +" + count.ToString(), false, index * 10);
	}

	private static void Add(string _tip, bool _sound, int _delay)
	{
		UIRealtimeTip.tips.Add(_tip);
		// A delay of 30 gives 2.5 seconds.
		UIRealtimeTip.tipTimes.Add(2f + (float)_delay / 60f);
		if (UIRealtimeTip.tips.Count > 8)
		{
			UIRealtimeTip.tips.RemoveAt(0);
			UIRealtimeTip.tipTimes.RemoveAt(0);
		}
		if (_sound)
		{
			VFAudio.Create("ui-error");
		}
	}

	private void Update()
	{
		// Runs backward so that removing entry i does not shift entries still to be visited.
		for (int i = UIRealtimeTip.tips.Count - 1; i >= 0; i--)
		{
			UIRealtimeTip.tipTimes[i] -= Time.deltaTime;
			if (UIRealtimeTip.tipTimes[i] <= 0f)
			{
				UIRealtimeTip.tips.RemoveAt(i);
				UIRealtimeTip.tipTimes.RemoveAt(i);
			}
		}
		if (this.tipText != null)
		{
			this.tipText.text = string.Join("\r\n", UIRealtimeTip.tips);
		}
	}

	public static List<string> tips = new List<string>();

	public static List<float> tipTimes = new List<float>();

	public Text tipText;
}
