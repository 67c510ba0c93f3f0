/*
 * Shows the save files found in the game's save folder as a scrollable list and lets the player
 * pick one and load it. Opening the window rebuilds the entries, and closing it destroys them
 * along with the preview texture, then calls GameMain.Resume. Every selection change goes through
 * OnSelectedChange, which reads the save's header to fill the screenshot and detail texts and to
 * enable or disable the load button. Loading passes through an optional confirmation box into
 * DoLoadSelectedGame. That method starts the game, disables both buttons so no further clicks or
 * Escape presses are handled, and closes the window.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UILoadGameWindow : ManualBehaviour
{
	[SerializeField]
	private UIGameSaveEntry entryPrefab;

	[SerializeField]
	private UIButton cancelButton;

	[SerializeField]
	private UIButton loadButton;

	[SerializeField]
	private Button blankPlace;

	[SerializeField]
	private RectTransform scrollContentRect;

	[SerializeField]
	private RectTransform scrollVbarRect;

	[SerializeField]
	private RectTransform scrollViewportRect;

	[SerializeField]
	private GameObject emptyTipText;

	[SerializeField]
	private RectTransform detailContent;

	[SerializeField]
	private RawImage screenShotImage;

	[SerializeField]
	private Text corruptText;

	[SerializeField]
	private Text prop1Text;

	[SerializeField]
	private Text prop2Text;

	[SerializeField]
	private Text prop3Text;

	[SerializeField]
	private Text prop4Text;

	private List<UIGameSaveEntry> entries;

	private Texture2D screenShotTex;

	private UIGameSaveEntry _selected;

	/// <summary>
	/// The setter does nothing when the same entry is assigned again. Otherwise it clears the old
	/// entry's highlight, highlights the new one and refreshes the detail panel.
	/// </summary>
	public UIGameSaveEntry selected {
		get {
			return _selected;
		}
		set {
			if(value != _selected)
			{
				// Casting to UnityEngine.Object uses Unity's equality, so an entry whose object
				// has been destroyed also counts as null here.
				if((UnityEngine.Object)_selected != (UnityEngine.Object)null)
				{
					_selected.selected = false;
				}
				_selected = value;
				if((UnityEngine.Object)_selected != (UnityEngine.Object)null)
				{
					_selected.selected = true;
				}
				OnSelectedChange();
			}
		}
	}

	protected override void _OnCreate()
	{
		entries = new List<UIGameSaveEntry>();
	}

	protected override void _OnDestroy()
	{
		entries.Clear();
		entries = null;
	}

	protected override void _OnRegEvent()
	{
		cancelButton.onClick += OnCancelClick;
		loadButton.onClick += OnLoadClick;
		blankPlace.onClick.AddListener(OnBlankClick);
	}

	protected override void _OnUnregEvent()
	{
		cancelButton.onClick -= OnCancelClick;
		loadButton.onClick -= OnLoadClick;
		blankPlace.onClick.RemoveAllListeners();
	}

	protected override void _OnOpen()
	{
		RefreshList();
		cancelButton.button.interactable = true;
	}

	protected override void _OnClose()
	{
		ClearList();
		// The window owns the preview texture, so it is destroyed here rather than left for a
		// later selection to replace.
		if((UnityEngine.Object)screenShotTex != (UnityEngine.Object)null)
		{
            UnityEngine.Object.Destroy(screenShotTex);
			screenShotTex = null;
		}
		GameMain.Resume();
	}

	protected override void _OnUpdate()
	{
		// Escape handling and viewport resizing stop once a load has disabled the cancel button.
		if(cancelButton.button.interactable)
		{
            if(VFInput.escape)
            {
                VFInput.UseEscape();
                OnCancelClick(0);
            }
            // While the vertical scrollbar is visible, the viewport is narrowed by 10 units so the
            // bar does not cover the entries.
            scrollViewportRect.sizeDelta = scrollVbarRect.gameObject.activeSelf ? new Vector2(-10f, 0f) : Vector2.zero;
        }
	}

	public void RefreshList()
	{
		ClearList();
		string[] array = Directory.GetFiles(GameConfig.gameSaveFolder, "*" + GameSave.saveExt, SearchOption.TopDirectoryOnly);
		int num = 0;
		for(int i = 0; i < array.Length; i++)
		{
			FileInfo fileInfo = new FileInfo(array[i]);
			// The extension is compared again in lower case, so a file counts only when its
			// extension exactly matches saveExt, ignoring case on the file side. Numbering
			// advances only for accepted files, so indices run 1..n with no gaps.
			if(fileInfo.Extension.ToLower().Equals(GameSave.saveExt))
			{
				num++;
				UIGameSaveEntry item = CreateEntry(num, array[i]);
				entries.Add(item);
			}
		}
		// Each row is 40 units tall, so 5 saves give a content height of 200.
		scrollContentRect.sizeDelta = new Vector2(scrollContentRect.sizeDelta.x, 40 * entries.Count);
		emptyTipText.SetActive(entries.Count == 0);
		// The field is set directly because ClearList has already dropped every entry, and
		// OnSelectedChange then resets the detail panel to its empty state.
		_selected = null;
		OnSelectedChange();
	}

	public UIGameSaveEntry CreateEntry(int index, string filename)
	{
		FileInfo fileInfo = new FileInfo(filename);
		// Copies are placed under the template prefab's own parent, so they appear in the same
		// list container as the template.
		UIGameSaveEntry uIGameSaveEntry = UnityEngine.Object.Instantiate(entryPrefab, entryPrefab.transform.parent);
		uIGameSaveEntry.SetEntry(index, fileInfo);
		uIGameSaveEntry.selected = false;
		uIGameSaveEntry.gameObject.SetActive(true);
		return uIGameSaveEntry;
	}

	public void ClearList()
	{
		foreach(UIGameSaveEntry entry in entries)
		{
            // Unity's Destroy is deferred until the end of the frame, so the list is emptied right
            // away while the objects linger briefly.
            UnityEngine.Object.Destroy(entry.gameObject);
		}
		entries.Clear();
		_selected = null;
		OnSelectedChange();
	}

    private void ReadScreenShotTexture(byte[] buffer)
    {
        if(screenShotTex != null)
        {
            UnityEngine.Object.Destroy(screenShotTex);
            screenShotTex = null;
        }
        // An empty or very short buffer produces no texture, and the image is then hidden.
        if(buffer != null && buffer.Length > 4)
        {
            // The 4x4 size is only a starting point, because LoadImage resizes the texture to the
            // decoded image.
            screenShotTex = new Texture2D(4, 4, TextureFormat.ARGB32, false, true);
            screenShotTex.LoadImage(buffer);
        }
        screenShotImage.texture = screenShotTex;
        screenShotImage.enabled = screenShotTex != null;
        if(screenShotTex != null)
        {
            // The image is fitted into a 480x270 box. A 1920x1080 shot (aspect 1.78) becomes
            // 480x270, while a square shot becomes 270x270.
            float aspect = (float)screenShotTex.width / (float)screenShotTex.height;
            if(aspect > 1.0f)
            {
                screenShotImage.rectTransform.sizeDelta = new Vector2(480, 480/aspect);
            }
            else
            {
                screenShotImage.rectTransform.sizeDelta = new Vector2(270*aspect, 270);
            }
        }
    }   

	private void LoadSelectedGame()
	{
		if(loadButton.button.interactable)
		{
			// While a real game, not the menu demo, is running, loading waits for the message box
			// to call DoLoadSelectedGame. Otherwise it loads at once.
			if((UnityEngine.Object)DSPGame.Game != (UnityEngine.Object)null && !DSPGame.Game.isMenuDemo)
			{
				UIMessageBox.Show(StringTranslate.Translate("加载存档"), StringTranslate.Translate("加载新存档"), StringTranslate.Translate("取消"), StringTranslate.Translate("加载存档按键"), 2, null, DoLoadSelectedGame);
			}
			else
			{
				DoLoadSelectedGame();
			}
		}
	}

	private void DoLoadSelectedGame()
	{
		// The file is checked again because it may have been removed after the list was built.
		if((UnityEngine.Object)selected != (UnityEngine.Object)null && GameSave.SaveExist(selected.saveName))
		{
			DSPGame.StartGame(selected.saveName);
			// Both buttons are disabled before closing, so _OnUpdate and the click handlers ignore
			// any further input.
			cancelButton.button.interactable = false;
			loadButton.button.interactable = false;
			_Close();
		}
	}

	public void OnCancelClick(int obj)
	{
		if(cancelButton.button.interactable)
		{
			_Close();
		}
	}

	public void OnLoadClick(int obj)
	{
		if(loadButton.button.interactable)
		{
			LoadSelectedGame();
		}
	}

	public void OnBlankClick()
	{
		selected = null;
	}

	public void OnSelectedChange()
	{
		if((UnityEngine.Object)selected == (UnityEngine.Object)null || selected.saveName == null)
		{
            ReadScreenShotTexture(null);
            detailContent.gameObject.SetActive(false);
            prop1Text.text = "-";
            prop2Text.text = "-";
            prop3Text.text = "-";
            prop4Text.text = "-";
            loadButton.button.interactable = false;
        }
        else
        {
            detailContent.gameObject.SetActive(true);
            // A null header means the save could not be read, so the corrupt notice is shown and
            // loading stays disabled.
            GameSaveHeader header = GameSave.ReadHeader(selected.saveName, true);
            if(header != null)
            {
                ReadScreenShotTexture(header.themeImage);
                corruptText.gameObject.SetActive(false);
                prop1Text.text = string.Format("{0:yyyy-MM-dd  HH:mm:ss}", header.saveTime);
                // The tick count is divided by 60 to get seconds. For example, 54000 ticks gives
                // 900 s, shown as 00:15:00. Hours are not wrapped, so they can exceed two digits.
                int seconds = (int)(header.gameTick / 60L);
                int minutes = seconds / 60;
                int hours = minutes / 60;
                seconds %= 60;
                minutes %= 60;
                prop2Text.text = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
                prop3Text.text = header.fileSize.ToString("#,##0");
                prop4Text.text = header.gameClientVersion.ToString() + " / " + GameConfig.gameVersion.ToString();
                loadButton.button.interactable = true;
            }
            else
            {
                ReadScreenShotTexture(null);
                corruptText.gameObject.SetActive(true);
                prop1Text.text = "-";
                prop2Text.text = "-";
                prop3Text.text = "-";
                prop4Text.text = "-";
                loadButton.button.interactable = false;
            }
        }
	}
}
