using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIComboBox : MonoBehaviour
{
	public Text m_Text;

	public List<string> Items = new List<string>();

	public List<int> ItemsData = new List<int>();

	public UnityEvent onItemIndexChange = new UnityEvent();

	private int _itemIndex;

	public int itemIndex
	{
		get
		{
			return this._itemIndex;
		}
		set
		{
			int index = (value < 0 || value >= this.Items.Count) ? 0 : value;
			bool changed = this._itemIndex != index;
			this._itemIndex = index;
			if (this.m_Text != null)
			{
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
			return (this._itemIndex < this.Items.Count) ? this.Items[this._itemIndex] : string.Empty;
		}
	}
}
