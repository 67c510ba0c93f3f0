using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class UITutorialWindow : ManualBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	protected override void _OnClose()
	{
		this.isPointEnter = false;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		this.isPointEnter = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.isPointEnter = false;
	}

	public bool isPointEnter;
}
