/*
 * A drop-down selector built from a text label, a toggle button and a list panel. OnButtonClick
 * clones m_ListItemRes once per entry in Items. Picking a clone sets itemIndex, which refreshes
 * the label and may raise onItemIndexChange. CloseList destroys the clones, so each opening
 * rebuilds the list from the current Items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIComboBox : MonoBehaviour
{
	public Text m_Text;

	public Button m_Button;

	public RectTransform m_DropDownList;

	public Button m_ListItemRes;

	public List<string> Items = new List<string>();

	public List<int> ItemsData = new List<int>();

	public UnityEvent onItemIndexChange = new UnityEvent();

	/// <summary>
	/// Starts at 0 without touching m_Text, so the label shows an item only after itemIndex is
	/// first set.
	/// </summary>
	private int _itemIndex;

	private void Awake()
	{
		// Awake needs m_Button and m_DropDownList to be assigned.
		this.m_Button.onClick.AddListener(new UnityAction(this.OnButtonClick));
		this.m_DropDownList.gameObject.SetActive(false);
	}

	private void OnDisable()
	{
		// Disabling while open destroys the clones and hides the list.
		this.CloseList();
	}

	// the button opens the list of the items below it, one button each (named by its text); a click on one picks it and closes the list
	public void OnButtonClick()
	{
		if (this.m_DropDownList.gameObject.activeSelf)
		{
			this.CloseList();
			return;
		}
		this.m_DropDownList.gameObject.SetActive(true);
		base.transform.SetAsLastSibling(); // the open list shows over the controls after it
		for (int i = 0; i < this.Items.Count; i++)
		{
			Button button = UnityEngine.Object.Instantiate<Button>(this.m_ListItemRes, this.m_ListItemRes.transform.parent);
			button.name = this.Items[i];
			button.GetComponentInChildren<Text>(true).text = this.Items[i];
			// Entries stack 30 units apart, going downward.
			button.transform.localPosition = new Vector3(0f, (float)(-30 * i), 0f);
			// The loop variable is copied so each listener keeps its own index, not the final
			// value of i.
			int index = i;
			button.onClick.AddListener(delegate
			{
				this.itemIndex = index;
				this.CloseList();
			});
			button.gameObject.SetActive(true);
		}
	}

	private void CloseList()
	{
		// GetComponentsInChildren without includeInactive finds only active Buttons, so inactive
		// Buttons under the list stay in place.
		foreach (Button button in this.m_DropDownList.GetComponentsInChildren<Button>())
		{
			UnityEngine.Object.Destroy(button.gameObject);
		}
		this.m_DropDownList.gameObject.SetActive(false);
	}

	public int itemIndex
	{
		get
		{
			return this._itemIndex;
		}
		set
		{
			// Out-of-range values fall back to 0; with 3 items, setting 5 selects item 0.
			int index = (value < 0 || value >= this.Items.Count) ? 0 : value;
			// The label refreshes on every set, but onItemIndexChange fires only when the stored
			// index changes, so reselecting the current item raises no event.
			bool changed = this._itemIndex != index;
			this._itemIndex = index;
			if (this.m_Text != null)
			{
				// With an empty list, index 0 is out of range, so the label is cleared.
				this.m_Text.text = (index < this.Items.Count) ? this.Items[index] : string.Empty;
			}
			if (changed)
			{
				this.onItemIndexChange.Invoke();
			}
		}
	}

	public string text
	{
		get
		{
			// Returns empty if Items has shrunk below the stored index.
			return (this._itemIndex < this.Items.Count) ? this.Items[this._itemIndex] : string.Empty;
		}
	}
}
