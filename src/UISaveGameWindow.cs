/*
 * Runs the save-game dialog: it lists save files from the save folder, shows the selected save's
 * screenshot and header details, and checks the typed name before saving. Selection and the name
 * field drive each other. Picking an entry writes its name into the field, and typing a name
 * selects the matching entry. The inputEventLock flag stops programmatic text changes from
 * re-entering the input handlers. Saving goes through SaveGameAs, may ask for overwrite
 * confirmation, then DoSaveGame writes the file and closes the window once the success message is
 * acknowledged.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
public class UISaveGameWindow : ManualBehaviour
		{
		[SerializeField]
		private UIGameSaveEntry entryPrefab;

		[SerializeField]
		private InputField nameInput;

		[SerializeField]
		private UIButton cancelButton;

		[SerializeField]
		private UIButton saveButton;

		[SerializeField]
		private Text saveButtonText;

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
		/// Set while this code writes nameInput.text itself, so OnInputChange and OnInputEndEdit
		/// ignore those writes.
		/// </summary>
		private bool inputEventLock;

		/// <summary>
		/// Replaces any previous screenshot texture, destroying it first so textures are not
		/// leaked. Buffers of 4 bytes or fewer show no image.
		/// </summary>
		private void ReadScreenShotTexture(byte[] buffer)
				{
				if (this.screenShotTex != null)
						{
						UnityEngine.Object.Destroy(this.screenShotTex);
						this.screenShotTex = null;
						}
				if (buffer != null && buffer.Length > 4)
						{
						this.screenShotTex = new Texture2D(4, 4, TextureFormat.RGBA32, false, true);
						this.screenShotTex.LoadImage(buffer);
						}
				this.screenShotImage.texture = this.screenShotTex;
				this.screenShotImage.enabled = (this.screenShotTex != null);
				if (this.screenShotTex != null)
						{
						// Fits the image into 480 wide for landscape or 270 high otherwise. For
						// example, 1920x1080 (aspect about 1.78) becomes 480x270, and a square
						// image becomes 270x270.
						float num = (float)this.screenShotTex.width / (float)this.screenShotTex.height;
						if (num > 1f)
								{
								this.screenShotImage.rectTransform.sizeDelta = new Vector2(480f, 480f / num);
								}
						else
								{
								this.screenShotImage.rectTransform.sizeDelta = new Vector2(270f * num, 270f);
								}
						}
				}

		public UIGameSaveEntry selected
				{
				get
						{
						return this._selected;
						}
				// Moves the highlight between entries and refreshes details only when the
				// selection actually changes. This also stops OnSelectedChange from recursing
				// through OnInputChange.
				set
						{
						if (value != this._selected)
								{
								if (this._selected != null)
										{
										this._selected.selected = false;
										}
								this._selected = value;
								if (this._selected != null)
										{
										this._selected.selected = true;
										}
								this.OnSelectedChange();
								}
						}
				}

		protected override void _OnCreate()
				{
				this.entries = new List<UIGameSaveEntry>();
				}

		protected override void _OnDestroy()
				{
				this.entries.Clear();
				this.entries = null;
				}

		protected override void _OnRegEvent()
				{
				this.cancelButton.onClick += this.OnCancelClick;
				this.saveButton.onClick += this.OnSaveClick;
				this.blankPlace.onClick.AddListener(new UnityAction(this.OnBlankClick));
				this.nameInput.onValueChanged.AddListener(new UnityAction<string>(this.OnInputChange));
				this.nameInput.onEndEdit.AddListener(new UnityAction<string>(this.OnInputEndEdit));
				}

		protected override void _OnUnregEvent()
				{
				this.cancelButton.onClick -= this.OnCancelClick;
				this.saveButton.onClick -= this.OnSaveClick;
				this.blankPlace.onClick.RemoveAllListeners();
				}

		protected override void _OnOpen()
				{
				this.RefreshList();
				this.cancelButton.button.interactable = true;
				// The current game name is written under the lock, then end-edit is run by hand so
				// the name is sanitized and a matching entry selected once.
				this.inputEventLock = true;
				this.nameInput.text = GameMain.gameName;
				this.inputEventLock = false;
				this.OnInputEndEdit(GameMain.gameName);
				}

		protected override void _OnClose()
				{
				this.ClearList();
				if (this.screenShotTex != null)
						{
						UnityEngine.Object.Destroy(this.screenShotTex);
						this.screenShotTex = null;
						}
				this.inputEventLock = true;
				this.nameInput.text = string.Empty;
				this.inputEventLock = false;
				// Closing the window resumes the game.
				GameMain.Resume();
				}

		protected override void _OnUpdate()
				{
				// Escape and layout updates are handled only while cancel is allowed; the escape
				// press is consumed so other handlers don't also act on it.
				if (this.cancelButton.button.interactable)
						{
						if (VFInput.escape)
								{
								VFInput.UseEscape();
								this.OnCancelClick(0);
								}
						// Narrows the viewport by 10 when the vertical scrollbar is shown.
						this.scrollViewportRect.sizeDelta = (this.scrollVbarRect.gameObject.activeSelf ? new Vector2(-10f, 0f) : Vector2.zero);
						}
				}

		public void RefreshList()
				{
				this.ClearList();
				string[] files = Directory.GetFiles(GameConfig.gameSaveFolder, "*" + GameSave.saveExt);
				int num = 0;
				for (int i = 0; i < files.Length; i++)
						{
						FileInfo fileInfo = new FileInfo(files[i]);
						// The extension is checked again, lowercased, because the search pattern
						// can also match longer extensions.
						if (fileInfo.Extension.ToLower().Equals(GameSave.saveExt))
								{
								// Entries are numbered from 1 in the order the files were found;
								// each row takes 40 units of scroll height.
								num++;
								UIGameSaveEntry item = this.CreateEntry(num, files[i]);
								this.entries.Add(item);
								}
						}
				this.scrollContentRect.sizeDelta = new Vector2(this.scrollContentRect.sizeDelta.x, (float)(40 * this.entries.Count));
				this.emptyTipText.SetActive(this.entries.Count == 0);
				// The selection is reset directly, bypassing the setter, because the old entries
				// are already destroyed.
				this._selected = null;
				this.OnSelectedChange();
				}

		public UIGameSaveEntry CreateEntry(int index, string filename)
				{
				FileInfo fileInfo = new FileInfo(filename);
				// Clones the prefab under the prefab's own parent, so the template stays in the
				// list container.
				UIGameSaveEntry uigameSaveEntry = UnityEngine.Object.Instantiate<UIGameSaveEntry>(this.entryPrefab, this.entryPrefab.transform.parent);
				uigameSaveEntry.SetEntry(index, fileInfo);
				uigameSaveEntry.selected = false;
				uigameSaveEntry.gameObject.SetActive(true);
				return uigameSaveEntry;
				}

		public void ClearList()
				{
				foreach (UIGameSaveEntry entry in this.entries)
						{
						UnityEngine.Object.Destroy(entry.gameObject);
						}
				this.entries.Clear();
				// The field is cleared without the setter, so no destroyed entry is told it was
				// deselected.
				this._selected = null;
				this.OnSelectedChange();
				}

		public void SaveGameAs()
				{
				if (this.saveButton.button.interactable)
						{
						this.inputEventLock = true;
						// The name is sanitized and trimmed again under the lock, because the
						// field may still hold unedited text.
						this.nameInput.text = CommonUtils.ValidFileName(this.nameInput.text);
						this.nameInput.text = this.nameInput.text.Trim();
						this.inputEventLock = false;
						// Empty names, the temporary autosave name and invalid file names return
						// without any message.
						if (string.IsNullOrEmpty(this.nameInput.text))
								{
								return;
								}
						if (this.nameInput.text.Equals(GameSave.AutoSaveTmp))
								{
								return;
								}
						if (!CommonUtils.IsValidFileName(this.nameInput.text, false))
								{
								return;
								}
						if (this.nameInput.text.IndexOf("autosave") >= 0 || this.nameInput.text.IndexOf("lastexit") >= 0)
								{
								this.saveButton.button.interactable = false;
								this.saveButtonText.text = StringTranslate.Translate("无效名称");
								}
						// Saving under an existing save's name that differs from the current game
						// asks for confirmation; DoSaveGame is the confirm callback.
						if (this.selected != null && !GameMain.gameName.Equals(this.nameInput.text))
								{
								UIMessageBox.Show(StringTranslate.Translate("覆盖存档"), string.Format(StringTranslate.Translate("是否覆盖存档"), this.nameInput.text), StringTranslate.Translate("取消"), StringTranslate.Translate("覆盖"), 2, null, new UIMessageBox.Response(this.DoSaveGame));
								}
						else
								{
								this.DoSaveGame();
								}
						}
				}

		private void DoSaveGame()
				{
				// The running game's name changes only when the save name contains neither
				// reserved substring.
				if (this.nameInput.text.IndexOf("autosave") < 0 && this.nameInput.text.IndexOf("lastexit") < 0)
						{
						GameMain.gameName = this.nameInput.text;
						}
				if (GameSave.SaveCurrentGame(this.nameInput.text))
						{
						// On success the autosave timer is reset; the window closes when the
						// message box is acknowledged through SaveSucceed.
						UIAutoSave.lastSaveTick = GameMain.gameTick;
						UIMessageBox.Show(StringTranslate.Translate("保存游戏"), StringTranslate.Translate("游戏保存成功"), StringTranslate.Translate("确定"), 0, new UIMessageBox.Response(this.SaveSucceed));
						}
				else
						{
						UIMessageBox.Show(StringTranslate.Translate("保存游戏失败"), StringTranslate.Translate("路径和权限"), StringTranslate.Translate("确定"), 3);
						}
				}

		private void SaveSucceed()
				{
				this._Close();
				}

		public void OnCancelClick(int obj)
				{
				if (this.cancelButton.button.interactable)
						{
						this._Close();
						}
				}

		public void OnSaveClick(int obj)
				{
				if (this.saveButton.button.interactable)
						{
						this.SaveGameAs();
						}
				}

		public void OnBlankClick()
				{
				this.selected = null;
				}

		public void OnInputChange(string text)
				{
				if (this.inputEventLock)
						{
						return;
						}
				// The assignment goes through the setter, so typing an existing save's name
				// selects it. OnSelectedChange then calls back here with that name, but FindEntry
				// returns the same entry, so the setter does not fire again.
				if ((this.selected = this.FindEntry(text)) != null && !GameMain.gameName.Equals(text))
						{
						this.saveButtonText.text = StringTranslate.Translate("覆盖存档");
						}
				else
						{
						this.saveButtonText.text = StringTranslate.Translate("保存");
						}
				this.CheckAndSetSaveButtonEnable();
				}

		public void OnInputEndEdit(string text)
				{
				if (this.inputEventLock)
						{
						return;
						}
				this.inputEventLock = true;
				this.nameInput.text = CommonUtils.ValidFileName(text);
				this.nameInput.text = this.nameInput.text.Trim();
				this.inputEventLock = false;
				if ((this.selected = this.FindEntry(this.nameInput.text)) != null && !GameMain.gameName.Equals(this.nameInput.text))
						{
						this.saveButtonText.text = StringTranslate.Translate("覆盖存档");
						}
				else
						{
						this.saveButtonText.text = StringTranslate.Translate("保存");
						}
				this.CheckAndSetSaveButtonEnable();
				}

		private UIGameSaveEntry FindEntry(string saveName)
				{
				foreach (UIGameSaveEntry uigameSaveEntry in this.entries)
						{
						if (uigameSaveEntry.saveName.Equals(saveName))
								{
								return uigameSaveEntry;
								}
						}
				return null;
				}

		public void OnSelectedChange()
				{
				if (this.selected == null || this.selected.saveName == null)
						{
						this.ReadScreenShotTexture(null);
						this.detailContent.gameObject.SetActive(false);
						this.prop1Text.text = "-";
						this.prop2Text.text = "-";
						this.prop3Text.text = "-";
						this.prop4Text.text = "-";
						return;
						}
				this.inputEventLock = true;
				// Copies the entry's name into the field under the lock, then updates the button
				// label and state as if it had been typed.
				this.nameInput.text = this.selected.saveName;
				this.inputEventLock = false;
				this.OnInputChange(this.selected.saveName);
				this.detailContent.gameObject.SetActive(true);
				// The header is read to show the save's details; a null header marks the save as
				// corrupt and blocks saving over it.
				GameSaveHeader gameSaveHeader = GameSave.ReadHeader(this.selected.saveName, true);
				if (gameSaveHeader != null)
						{
						this.ReadScreenShotTexture(gameSaveHeader.themeImage);
						this.corruptText.gameObject.SetActive(false);
						this.prop1Text.text = string.Format("{0:yyyy-MM-dd  HH:mm:ss}", gameSaveHeader.saveTime);
						// Converts game ticks to seconds at 60 per tick-second, then splits them
						// into h:m:s. Example: 223560 ticks = 3726 s → 1 h, 2 min, 6 s →
						// "01:02:06".
						int num = (int)(gameSaveHeader.gameTick / 60L);
						int num2 = num / 60;
						int num3 = num2 / 60;
						num %= 60;
						num2 %= 60;
						this.prop2Text.text = string.Format("{0:00}:{1:00}:{2:00}", num3, num2, num);
						this.prop3Text.text = gameSaveHeader.fileSize.ToString("#,##0");
						// Shows the save's client version next to the running game version.
						this.prop4Text.text = gameSaveHeader.gameClientVersion + " / " + GameConfig.gameVersion;
						this.CheckAndSetSaveButtonEnable();
						}
				else
						{
						this.ReadScreenShotTexture(null);
						this.corruptText.gameObject.SetActive(true);
						this.prop1Text.text = "-";
						this.prop2Text.text = "-";
						this.prop3Text.text = "-";
						this.prop4Text.text = "-";
						this.saveButton.button.interactable = false;
						}
				}

		/// <summary>
		/// Checks run in order and the first failure disables the button with its own label. On
		/// success only the button is enabled, and the label set by the caller stays.
		/// </summary>
		private void CheckAndSetSaveButtonEnable()
				{
				if (string.IsNullOrEmpty(this.nameInput.text))
						{
						this.saveButton.button.interactable = false;
						this.saveButtonText.text = StringTranslate.Translate("名称为空");
						return;
						}
				if (this.nameInput.text.Equals(GameSave.AutoSaveTmp))
						{
						this.saveButton.button.interactable = false;
						this.saveButtonText.text = StringTranslate.Translate("无效名称");
						return;
						}
				if (!CommonUtils.IsValidFileName(this.nameInput.text, false))
						{
						this.saveButton.button.interactable = false;
						this.saveButtonText.text = StringTranslate.Translate("无效名称");
						return;
						}
				if (this.nameInput.text.IndexOf("autosave") >= 0 || this.nameInput.text.IndexOf("lastexit") >= 0)
						{
						this.saveButton.button.interactable = false;
						this.saveButtonText.text = StringTranslate.Translate("无效名称");
						return;
						}
				this.saveButton.button.interactable = true;
				}
		}
