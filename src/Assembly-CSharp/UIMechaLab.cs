/*
 * Shows a side panel listing the items stored in the main player's mecha lab, with one row per
 * item, and slides the panel in or out. DetermineVisible eases posx toward 1 or 0 and opens or
 * closes the panel when posx crosses 0.005. SetPosX turns posx into a horizontal offset. Each
 * update creates any missing rows and drops entries whose rows have destroyed themselves. It then
 * stacks the remaining rows 50 units apart in item-id order and resizes the background to fit. The
 * supply button flips the global auto-manage flag, which both this panel and its rows read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIMechaLab : ManualBehaviour
{
	protected override void _OnCreate()
	{
		// Keyed by item id; because the dictionary is sorted, the layout loop stacks rows in
		// ascending id order.
		this.labItems = new SortedDictionary<int, UIMechaLabItem>();
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		// Reads the main player's mecha lab, so GameMain.mainPlayer must already exist when init
		// runs.
		this.lab = GameMain.mainPlayer.mecha.lab;
		this.labItems.Clear();
		this.uiGame = UIRoot.instance.uiGame;
		return true;
	}

	protected override void _OnFree()
	{
		// Rows can destroy their own GameObject, so Unity's null check skips rows that are already
		// gone.
		foreach (KeyValuePair<int, UIMechaLabItem> keyValuePair in this.labItems)
		{
			if (keyValuePair.Value != null)
			{
				UnityEngine.Object.Destroy(keyValuePair.Value.gameObject);
			}
		}
		this.labItems.Clear();
		this.lab = null;
		this.uiGame = null;
	}

	protected override void _OnRegEvent()
	{
		this.supplyButton.button.onClick.AddListener(new UnityAction(this.OnSupplyButtonClick));
	}

	protected override void _OnUnregEvent()
	{
		this.supplyButton.button.onClick.RemoveListener(new UnityAction(this.OnSupplyButtonClick));
	}

	protected override void _OnOpen()
	{
		this.SetPosX();
	}

	protected override void _OnClose()
	{
		// Closing resets posx to 0 so the panel sits fully off to the left instead of mid-slide.
		this.posx = 0f;
		this.SetPosX();
	}

	private void SetPosX()
	{
		Vector2 anchoredPosition = this.miniLabGroup.anchoredPosition;
		// posx 1 gives x = 0 (fully shown), 0.5 gives -110, and 0 gives -220; the panel sits lower
		// when the tech tree is open.
		anchoredPosition.x = -220f * (1f - this.posx);
		anchoredPosition.y = (float)(this.uiGame.techTree.active ? -225 : -150);
		this.miniLabGroup.anchoredPosition = anchoredPosition;
	}

	public bool DetermineVisible()
	{
		GameHistoryData history = GameMain.history;
		// The panel is wanted when the lab holds any item points or a tech is being researched,
		// but only while auto-manage is on or the tech tree is open.
		bool flag = this.lab.itemPoints.items.Count > 0 || history.currentTech > 0;
		if (!history.autoManageLabItems && !this.uiGame.techTree.active)
		{
			flag = false;
		}
		if (flag)
		{
			this.posx = Lerp.Tween(this.posx, 1f, 15f);
		}
		else
		{
			this.posx = Lerp.Tween(this.posx, 0f, 15f);
		}
		// Below 0.005 the panel counts as hidden; the caller gets this visibility as the return
		// value.
		bool flag2 = this.posx >= 0.005f;
		if (this.active && !flag2)
		{
			this._Close();
		}
		else if (!this.active && flag2)
		{
			this._Open();
		}
		return flag2;
	}

	protected override void _OnUpdate()
	{
		this.SetPosX();
		GameHistoryData history = GameMain.history;
		TechProto techProto = LDB.techs.Select(history.currentTech);
		// With auto-manage on, every item the current tech consumes gets a row, even before the
		// lab holds any of it.
		if (history.autoManageLabItems && techProto != null)
		{
			for (int i = 0; i < techProto.Items.Length; i++)
			{
				int num = techProto.Items[i];
				if (!this.labItems.ContainsKey(num))
				{
					UIMechaLabItem uimechaLabItem = UnityEngine.Object.Instantiate<UIMechaLabItem>(this.labItemPrefab, this.labItemPrefab.transform.parent);
					uimechaLabItem.transform.localScale = Vector3.one;
					uimechaLabItem.SetItem(num);
					this.labItems.Add(num, uimechaLabItem);
				}
			}
		}
		foreach (KeyValuePair<int, int> keyValuePair in this.lab.itemPoints.items)
		{
			if (!this.labItems.ContainsKey(keyValuePair.Key))
			{
				UIMechaLabItem uimechaLabItem2 = UnityEngine.Object.Instantiate<UIMechaLabItem>(this.labItemPrefab, this.labItemPrefab.transform.parent);
				uimechaLabItem2.transform.localScale = Vector3.one;
				uimechaLabItem2.SetItem(keyValuePair.Key);
				this.labItems.Add(keyValuePair.Key, uimechaLabItem2);
			}
		}
		// Keys of destroyed rows are gathered first and removed afterwards, because removing
		// entries inside the foreach would break the enumeration.
		this._tmp_ints.Clear();
		foreach (KeyValuePair<int, UIMechaLabItem> keyValuePair2 in this.labItems)
		{
			if (keyValuePair2.Value == null)
			{
				this._tmp_ints.Add(keyValuePair2.Key);
			}
		}
		foreach (int key in this._tmp_ints)
		{
			this.labItems.Remove(key);
		}
		// Example: three rows get yTarget 0, -50 and -100, and num2 ends at -150, so the target
		// background height is 150 + 100 = 250; with no rows it stays at the 100 minimum.
		int num2 = 0;
		foreach (KeyValuePair<int, UIMechaLabItem> keyValuePair3 in this.labItems)
		{
			keyValuePair3.Value.yTarget = (float)num2;
			num2 -= 50;
		}
		Vector2 vector = new Vector2(this.miniLabBg.sizeDelta.x, (float)(-(float)num2 + 100));
		if (vector.y < 100f)
		{
			vector.y = 100f;
		}
		// Eases the background toward the target size instead of jumping to it.
		this.miniLabBg.sizeDelta = Lerp.Tween(this.miniLabBg.sizeDelta, vector, 15f);
		this.supplyButton.highlighted = history.autoManageLabItems;
		this.supplyToggleIcon.sprite = (history.autoManageLabItems ? this.toggleOnSprite : this.toggleOffSprite);
	}

	public void OnSupplyButtonClick()
	{
		// Rows and row creation read this flag on their next update, so the change takes effect
		// from the next frame.
		GameMain.history.autoManageLabItems = !GameMain.history.autoManageLabItems;
	}

	[SerializeField]
	private RectTransform miniLabGroup;

	[SerializeField]
	private RectTransform miniLabBg;

	[SerializeField]
	private UIButton supplyButton;

	[SerializeField]
	private Image supplyToggleIcon;

	[SerializeField]
	private Sprite toggleOnSprite;

	[SerializeField]
	private Sprite toggleOffSprite;

	[SerializeField]
	private UIMechaLabItem labItemPrefab;

	private MechaLab lab;

	private SortedDictionary<int, UIMechaLabItem> labItems;

	private UIGame uiGame;

	[NonSerialized]
	public UITechNode centerViewNode;

	/// <summary>
	/// Slide fraction: 0 is hidden and 1 is fully shown.
	/// </summary>
	private float posx;

	/// <summary>
	/// Scratch list, reused on every update, for the keys of destroyed rows.
	/// </summary>
	private List<int> _tmp_ints = new List<int>();
}
