/*
 * Fills one row from a save file's info and places it in the list, then turns a click into a
 * selection by assigning the row to whichever load or save window reference is set. The selected
 * property keeps the flag and the highlight image in step.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

// A save file's line in the save and load windows: its number, name and date; a click selects it in its window.
public class UIGameSaveEntry : MonoBehaviour
{
	public bool selected
	{
		get
		{
			return this._selected;
		}
		set
		{
			this._selected = value;
			this.selectedImage.SetActive(value);
		}
	}

	private void Start()
	{
		this.button.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnClick));
	}

	/// <summary>
	/// Rows count from 1, 40 units apart: index 1 sits at y 0 and index 3 at y -80.
	/// </summary>
	public void SetEntry(int index, FileInfo fileInfo)
	{
		this.saveName = Path.GetFileNameWithoutExtension(fileInfo.Name);
		this.indexText.text = index.ToString();
		this.nameText.text = this.saveName;
		this.timeText.text = string.Format("{0:yyyy-MM-dd HH:mm}", fileInfo.LastWriteTime);
		((RectTransform)base.transform).anchoredPosition = new Vector2(0f, (float)(-40 * (index - 1)));
	}

	private void OnClick()
	{
		if (this.loadWindow != null)
		{
			this.loadWindow.selected = this;
		}
		if (this.saveWindow != null)
		{
			this.saveWindow.selected = this;
		}
	}

	public string saveName;

	[SerializeField]
	private UILoadGameWindow loadWindow;

	[SerializeField]
	private UISaveGameWindow saveWindow;

	[SerializeField]
	private Button button;

	[SerializeField]
	private Text indexText;

	[SerializeField]
	private Text nameText;

	[SerializeField]
	private Text timeText;

	[SerializeField]
	private GameObject selectedImage;

	private bool _selected;
}
