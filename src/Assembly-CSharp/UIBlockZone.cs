/*
 * Counts the zones the pointer is currently inside, in one static count shared by all zones. Each
 * zone adds at most one, and blocked is true while any zone is entered.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIBlockZone : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public static bool blocked
	{
		get
		{
			return UIBlockZone.enterCount > 0;
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (!this.entered)
		{
			this.entered = true;
			UIBlockZone.enterCount++;
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.OnDisable();
	}

	/// <summary>
	/// Exit and disable share this path, so a zone hidden while hovered still lowers the count, and
	/// the entered flag stops a second decrement.
	/// </summary>
	private void OnDisable()
	{
		if (this.entered)
		{
			this.entered = false;
			UIBlockZone.enterCount--;
		}
	}

	private static int enterCount;

	private bool entered;
}
