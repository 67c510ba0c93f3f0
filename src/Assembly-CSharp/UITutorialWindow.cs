/*
 * Lists unlocked tutorials. Each open destroys the previous rows and clones the hidden prefab once
 * per unlocked tutorial under the prefab's parent, stacking rows 40 units apart downward. Pointer
 * enter and exit events keep a hover flag, which closing clears.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UITutorialWindow : ManualBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	protected override void _OnOpen()
	{
		for (int i = 0; i < this.entries.Count; i++)
		{
			UnityEngine.Object.Destroy(this.entries[i].gameObject);
		}
		this.entries.Clear();
		TutorialProto[] dataArray = LDB.tutorial.dataArray;
		for (int j = 0; j < dataArray.Length; j++)
		{
			if (GameMain.history.TutorialUnlocked(dataArray[j].ID))
			{
				UITutorialListEntry entry = UnityEngine.Object.Instantiate(this.entryPrefab, this.entryPrefab.transform.parent);
				entry.SetText(dataArray[j].Name);
				((RectTransform)entry.transform).anchoredPosition = new Vector2(0f, (float)(-40 * this.entries.Count));
				entry.gameObject.SetActive(true);
				this.entries.Add(entry);
			}
		}
	}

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

	public UITutorialListEntry entryPrefab;

	private List<UITutorialListEntry> entries = new List<UITutorialListEntry>();
}
