/*
 * Runs the options window, which edits a working GameOption held in tempOption and commits it to
 * DSPGame.globalOption only when Apply is pressed. On open it gathers the screen resolutions,
 * assigns the global option to tempOption and pushes every value into the controls with
 * TempOptionToUI. Every frame UIToTempOption reads the controls back into tempOption and refreshes
 * their labels, so tempOption always mirrors what is on screen. Closing resumes the game and
 * reassigns tempOption and the live language from the global option, which discards any unapplied
 * preview. Key binding rows are built once, on creation.
 */
using System;
using System.Collections.Generic;
using GALRIDOR;
using UnityEngine;
using UnityEngine.UI;

public class UIOptionWindow : ManualBehaviour
{
	[SerializeField]
	private UIButton[] tabButtons;
	[SerializeField]
	private Text[] tabTexts;
	[SerializeField]
	private Tweener[] tabTweeners;
	[SerializeField]
	private Image tabSlider;
	[SerializeField]
	private UIButton[] revertButtons;
	[SerializeField]
	private UIButton cancelButton;
	[SerializeField]
	private UIButton applyButton;
	
	/// <summary>
	/// Selected tab. SetTabIndex compares against it to tell a real tab change from the per-frame
	/// refresh.
	/// </summary>
	private int tabIndex;
	
	private GameOption tempOption;
	
	private List<Resolution> availableResolutions;
	
	/// <summary>
	/// Fixed, ascending layout heights offered by the UI layout slider.
	/// </summary>
	private int[] uiLayoutHeights;
	
	/// <summary>
	/// One slot longer than uiLayoutHeights. TempOptionToUI fills it with the fixed heights plus
	/// the resolution-derived height inserted in ascending order, when that height is not already
	/// in the fixed list.
	/// </summary>
	private int[] uiLayoutHeights1;
	
	[Header("画面")]
	[SerializeField]
	private UIComboBox resolutionComp;
	[SerializeField]
	private UIToggle fullscreenComp;
	[SerializeField]
	private UIToggle vsyncComp;
	[SerializeField]
	private UIComboBox maxFpsComp;
	[SerializeField]
	private UIToggle ssaoComp;
	[SerializeField]
	private UIComboBox msaaComp;
	[SerializeField]
	private UIToggle fxaaComp;
	[SerializeField]
	private UIToggle terrShadowComp;
	[SerializeField]
	private Slider dofComp;
	[SerializeField]
	private Text dofComp1;
	
	[Header("声音")]
	[SerializeField]
	private Slider audioVolumeComp;
	[SerializeField]
	private Text audioVolumeComp1;
	[SerializeField]
	private Slider soundVolumeComp;
	[SerializeField]
	private Text soundVolumeComp1;
	[SerializeField]
	private Slider ambientVolumeComp;
	[SerializeField]
	private Text ambientVolumeComp1;
	[SerializeField]
	private Slider musicVolumeComp;
	[SerializeField]
	private Text musicVolumeComp1;
	
	[Header("游戏")]
	[SerializeField]
	private Slider autoSaveComp;
	[SerializeField]
	private Text autoSaveComp1;
	[SerializeField]
	private Slider cameraRotateXComp;
	[SerializeField]
	private Text cameraRotateXComp1;
	[SerializeField]
	private UIToggle cameraRotateXToggle;
	[SerializeField]
	private Slider cameraRotateYComp;
	[SerializeField]
	private Text cameraRotateYComp1;
	[SerializeField]
	private UIToggle cameraRotateYToggle;
	[SerializeField]
	private Slider cameraScaleComp;
	[SerializeField]
	private Text cameraScaleComp1;
	[SerializeField]
	private UIToggle cameraScaleToggle;
	[SerializeField]
	private UIButton[] buildingWarnButtons;
	[SerializeField]
	private UIToggle techQueueComp;
	[SerializeField]
	private UIToggle intelligentMoveComp;
	[SerializeField]
	private GameObject intelligentMoveText;
	[SerializeField]
	private UIComboBox buildingViewComp;
	[SerializeField]
	private Slider uiLayoutHeightComp;
	[SerializeField]
	private Text uiLayoutHeightComp1;
	[SerializeField]
	private Text uiHeightText;
	
	[Header("按键")]
	[SerializeField]
	private UIKeyEntry entryPrefab;
	[SerializeField]
	private RectTransform scrollContentRect;
	[SerializeField]
	private RectTransform scrollVbarRect;
	[SerializeField]
	private RectTransform scrollViewportRect;
	
	[Header("杂项")]
	[SerializeField]
	private UIComboBox languageComp;
	[SerializeField]
	private UIComboBox tipLevelComp;
	[SerializeField]
	private Text languageTip;
	
	private UIKeyEntry[] keyEntries;
	
	public const float CAMERA_MAX_SENSITIVE = 2.7f;
	
	protected override void _OnCreate()
	{
		this.availableResolutions = new List<Resolution>();
		this.uiLayoutHeights = new int[]
		{
			800,
			900,
			1080,
			1440,
			2160
		};
		this.uiLayoutHeights1 = new int[this.uiLayoutHeights.Length + 1];
		// One row per built-in key, created once and reused on every open.
		this.keyEntries = new UIKeyEntry[Configs.key.builtinKeys.Length];
		for (int i = 0; i < Configs.key.builtinKeys.Length; i++)
		{
			UIKeyEntry uikeyEntry = this.CreateKeyEntry(i, Configs.key.builtinKeys[i]);
			this.keyEntries[i] = uikeyEntry;
		}
		// Each row takes 42 units, so the content height grows with the key count, e.g. 30 keys
		// give 1260.
		this.scrollContentRect.sizeDelta = new Vector2(this.scrollContentRect.sizeDelta.x, (float)(42 * this.keyEntries.Length));
		// Snaps the content position to whole units.
		this.scrollContentRect.anchoredPosition = new Vector2(Mathf.Round(this.scrollContentRect.anchoredPosition.x), Mathf.Round(this.scrollContentRect.anchoredPosition.y));
		// Shrinks the viewport by 10 units when the vertical bar is shown, so rows do not sit
		// under it.
		this.scrollViewportRect.sizeDelta = (this.scrollVbarRect.gameObject.activeSelf ? new Vector2(-10f, 0f) : Vector2.zero);
	}
	
	protected override void _OnDestroy()
	{
		this.availableResolutions.Clear();
		this.availableResolutions = null;
		for (int i = 0; i < this.uiLayoutHeights.Length; i++)
		{
			this.uiLayoutHeights[i] = 0;
		}
		this.uiLayoutHeights = null;
		this.uiLayoutHeights1 = null;
		Array.Clear(this.keyEntries, 0, this.keyEntries.Length);
		this.keyEntries = null;
	}
	
	protected override void _OnRegEvent()
	{
		this.cancelButton.onClick += this.OnCancelClick;
		this.applyButton.onClick += this.OnApplyClick;
		for (int i = 0; i < this.tabButtons.Length; i++)
		{
			// The tab index is stored as button data so the shared handlers receive it as their
			// argument. revertButtons is indexed by the same i, so it needs at least as many
			// entries as tabButtons.
			this.tabButtons[i].data = i;
			this.tabButtons[i].onClick += this.OnTabButtonClick;
			this.revertButtons[i].data = i;
			this.revertButtons[i].onClick += this.OnRevertButtonClick;
		}
		for (int i = 0; i < this.buildingWarnButtons.Length; i++)
		{
			// These buttons keep their own data. OnBuildingWarnButtonClick treats that data as
			// bits of buildingWarnMask.
			this.buildingWarnButtons[i].onClick += this.OnBuildingWarnButtonClick;
		}
	}
	
	protected override void _OnUnregEvent()
	{
		this.cancelButton.onClick -= this.OnCancelClick;
		this.applyButton.onClick -= this.OnApplyClick;
		for (int i = 0; i < this.tabButtons.Length; i++)
		{
			this.tabButtons[i].onClick -= this.OnTabButtonClick;
			this.revertButtons[i].onClick -= this.OnRevertButtonClick;
		}
		for (int i = 0; i < this.buildingWarnButtons.Length; i++)
		{
			this.buildingWarnButtons[i].onClick -= this.OnBuildingWarnButtonClick;
		}
	}
	
	protected override void _OnOpen()
	{
		// Must run before TempOptionToUI, which looks up the stored resolution in
		// availableResolutions.
		this.CollectResolutions();
		this.tempOption.SetDefault();
		this.tempOption = DSPGame.globalOption;
		this.TempOptionToUI();
		// immediate = true restyles every tab and snaps the slider, whatever tab was open last
		// time.
		this.SetTabIndex(0, true);
		for (int i = 0; i < this.keyEntries.Length; i++)
		{
			this.keyEntries[i].RefreshTranslate();
		}
	}
	
	protected override void _OnClose()
	{
		GameMain.Resume();
		// Undoes the live language preview that UIToTempOption applies every frame while the
		// window is open.
		this.tempOption = DSPGame.globalOption;
		Localization.language = DSPGame.globalOption.language;
	}
	
	protected override void _OnUpdate()
	{
		// Reading the controls every frame keeps tempOption current, so Apply needs no separate
		// gather step.
		this.UIToTempOption();
		// Same index each frame, so this only eases the tab slider toward its target.
		this.SetTabIndex(this.tabIndex, false);
		if (VFInput.escape)
		{
			VFInput.UseEscape();
			this.OnCancelClick(0);
			return;
		}
	}
	
	private void OnTabButtonClick(int idx)
	{
		this.SetTabIndex(idx, false);
	}
	
	private void OnRevertButtonClick(int idx)
	{
		// Indices 0 to 4 reset graphics, audio, gameplay, keys and misc. Any other index only
		// refreshes the controls.
		if (idx == 0)
		{
			this.tempOption.SetDefaultGraphic();
		}
		else if (idx == 1)
		{
			this.tempOption.SetDefaultAudio();
		}
		else if (idx == 2)
		{
			this.tempOption.SetDefaultGameplay();
		}
		else if (idx == 3)
		{
			this.tempOption.SetDefaultKeys();
		}
		else if (idx == 4)
		{
			this.tempOption.SetDefaultMisc();
		}
		this.TempOptionToUI();
	}
	
	private void OnBuildingWarnButtonClick(int idx)
	{
		// Toggles the clicked bits. For example, mask 5 with idx 4 becomes 1, and mask 5 with idx
		// 2 becomes 7.
		if ((this.tempOption.buildingWarnMask & idx) > 0)
		{
			this.tempOption.buildingWarnMask &= ~idx;
		}
		else
		{
			this.tempOption.buildingWarnMask |= idx;
		}
		int buildingWarnMask = this.tempOption.buildingWarnMask;
		for (int i = 0; i < this.buildingWarnButtons.Length; i++)
		{
			// Rehighlights every button whose bits overlap the new mask, not only the clicked one.
			this.buildingWarnButtons[i].highlighted = ((buildingWarnMask & this.buildingWarnButtons[i].data) > 0);
		}
	}
	
	private void SetTabIndex(int index, bool immediate)
	{
		// Restyling happens only on a real change or a forced refresh. The chosen tab gets full
		// white and its tweener plays, while the others get 55% alpha and have their tweeners
		// reset and hidden.
		if (this.tabIndex != index || immediate)
		{
			for (int i = 0; i < this.tabButtons.Length; i++)
			{
				if (i == index)
				{
					this.tabTexts[i].color = Color.white;
					this.tabTweeners[i].gameObject.SetActive(true);
					this.tabTweeners[i].Play0To1();
				}
				else
				{
					this.tabTexts[i].color = new Color(1f, 1f, 1f, 0.55f);
					this.tabTweeners[i].normalizedTime = 0f;
					this.tabTweeners[i].gameObject.SetActive(false);
				}
			}
		}
		// The slider's target x is 160 per tab. It snaps when immediate. Otherwise it moves only
		// on calls with the current index (the per-frame ones), covering 20% of the remaining gap
		// each time. For example, going from tab 0 to tab 2 aims at 320 and reaches 64, then
		// 115.2.
		if (immediate)
		{
			this.tabSlider.rectTransform.anchoredPosition = new Vector2((float)(160 * index), this.tabSlider.rectTransform.anchoredPosition.y);
		}
		else if (this.tabIndex == index)
		{
			this.tabSlider.rectTransform.anchoredPosition = Vector2.Lerp(this.tabSlider.rectTransform.anchoredPosition, new Vector2((float)(160 * index), this.tabSlider.rectTransform.anchoredPosition.y), 0.2f);
		}
		this.tabIndex = index;
	}
	
	public void OnCancelClick(int obj)
	{
		this._Close();
	}
	
	public void OnApplyClick(int obj)
	{
		// Apply does nothing while the button is not interactable.
		if (this.applyButton.button.interactable)
		{
			this.ApplyOptions();
			this._Close();
		}
	}
	
	private void ApplyOptions()
	{
		// When the resolution height changed but the user left the layout height alone, a layout
		// height is derived from the new resolution instead.
		if (DSPGame.globalOption.resolution.height != this.tempOption.resolution.height && this.tempOption.uiLayoutHeight == DSPGame.globalOption.uiLayoutHeight)
		{
			int num2 = this.tempOption.resolution.height;
			// Halves at most twice while above the largest fixed height (2160). For example, 4320
			// becomes 2160 and then stops.
			for (int j = 0; j < 2; j++)
			{
				if (num2 > this.uiLayoutHeights[this.uiLayoutHeights.Length - 1])
				{
					num2 /= 2;
				}
				else
				{
					break;
				}
			}
			// The derived value is clamped to 900..1080, not to the full fixed range. For example,
			// 2160 gives 1080, 720 gives 900 and 1000 stays 1000.
			if (num2 < 900)
			{
				num2 = 900;
			}
			else if (num2 > 1080)
			{
				num2 = 1080;
			}
			this.tempOption.uiLayoutHeight = num2;
		}
		DSPGame.globalOption = this.tempOption;
		DSPGame.globalOption.Apply();
	}
	
	private void CollectResolutions()
	{
		this.availableResolutions.Clear();
		Resolution[] resolutions = Screen.resolutions;
		foreach (Resolution item in resolutions)
		{
			this.availableResolutions.Add(item);
		}
		// If the platform reports no resolutions, this asserts and falls back to the current
		// resolution, so the list is never empty.
		if (this.availableResolutions.Count == 0)
		{
			Assert.CannotBeReached();
			this.availableResolutions.Add(Screen.currentResolution);
		}
		// Sorted with the highest resolution first. The combo items are added in this same order,
		// so a combo index is also a list index.
		this.availableResolutions.Sort(new Comparison<Resolution>(UIOptionWindow.ResolutionCompare));
		this.resolutionComp.Items.Clear();
		foreach (Resolution resolution in this.availableResolutions)
		{
			this.resolutionComp.Items.Add(resolution.width.ToString() + " x " + resolution.height.ToString() + "   " + resolution.refreshRate.ToString() + "Hz");
		}
	}
	
	private void TempOptionToUI()
	{
		// A stored resolution missing from the list selects item 0, which is the highest one.
		int num = this.availableResolutions.IndexOf(this.tempOption.resolution);
		if (num < 0)
		{
			num = 0;
		}
		this.resolutionComp.itemIndex = num;
		this.fullscreenComp.isOn = this.tempOption.fullscreen;
		this.vsyncComp.isOn = this.tempOption.vSync;
		// maxFps 60 to 100 in steps of 10 map to items 1 to 5. Anything else shows item 0, which
		// UIToTempOption turns into 200 on the next frame.
		if (this.tempOption.maxFps == 60)
		{
			this.maxFpsComp.itemIndex = 1;
		}
		else if (this.tempOption.maxFps == 70)
		{
			this.maxFpsComp.itemIndex = 2;
		}
		else if (this.tempOption.maxFps == 80)
		{
			this.maxFpsComp.itemIndex = 3;
		}
		else if (this.tempOption.maxFps == 90)
		{
			this.maxFpsComp.itemIndex = 4;
		}
		else if (this.tempOption.maxFps == 100)
		{
			this.maxFpsComp.itemIndex = 5;
		}
		else
		{
			this.maxFpsComp.itemIndex = 0;
		}
		this.ssaoComp.isOn = this.tempOption.ssao;
		// 2, 4 and 8 samples map to items 1 to 3. Any other value shows item 0, which reads back
		// as 0.
		if (this.tempOption.msaa == 2)
		{
			this.msaaComp.itemIndex = 1;
		}
		else if (this.tempOption.msaa == 4)
		{
			this.msaaComp.itemIndex = 2;
		}
		else if (this.tempOption.msaa == 8)
		{
			this.msaaComp.itemIndex = 3;
		}
		else
		{
			this.msaaComp.itemIndex = 0;
		}
		this.fxaaComp.isOn = this.tempOption.fxaa;
		this.terrShadowComp.isOn = this.tempOption.terrainShadow;
		// The depth of field slider counts 5% steps, so 0.35 becomes 7.
		this.dofComp.value = Mathf.Round(this.tempOption.dof * 20f);
		if (this.tempOption.dof < 0.001f)
		{
			this.dofComp1.text = StringTranslate.Translate("关");
		}
		else
		{
			this.dofComp1.text = this.tempOption.dof.ToString("0%");
		}
		this.audioVolumeComp.value = Mathf.Round(this.tempOption.audioVolume * 100f);
		if (this.tempOption.audioVolume < 0.001f)
		{
			this.audioVolumeComp1.text = StringTranslate.Translate("关");
		}
		else
		{
			this.audioVolumeComp1.text = this.tempOption.audioVolume.ToString("0%");
		}
		this.soundVolumeComp.value = Mathf.Round(this.tempOption.soundVolume * 100f);
		if (this.tempOption.soundVolume < 0.001f)
		{
			this.soundVolumeComp1.text = StringTranslate.Translate("关");
		}
		else
		{
			this.soundVolumeComp1.text = this.tempOption.soundVolume.ToString("0%");
		}
		this.ambientVolumeComp.value = Mathf.Round(this.tempOption.ambientVolume * 100f);
		if (this.tempOption.ambientVolume < 0.001f)
		{
			this.ambientVolumeComp1.text = StringTranslate.Translate("关");
		}
		else
		{
			this.ambientVolumeComp1.text = this.tempOption.ambientVolume.ToString("0%");
		}
		this.musicVolumeComp.value = Mathf.Round(this.tempOption.musicVolume * 100f);
		if (this.tempOption.musicVolume < 0.001f)
		{
			this.musicVolumeComp1.text = StringTranslate.Translate("关");
		}
		else
		{
			this.musicVolumeComp1.text = this.tempOption.musicVolume.ToString("0%");
		}
		// Stored in seconds, shown in minutes. One minute or less (including 0) shows as off at
		// slider value 1. For example, 600 gives 10, and 90 gives 1, which shows as off.
		int num2 = this.tempOption.autoSaveTime / 60;
		if (num2 > 1)
		{
			this.autoSaveComp.value = (float)num2;
			this.autoSaveComp1.text = num2.ToString() + StringTranslate.Translate("空格分钟");
		}
		else
		{
			this.autoSaveComp.value = 1f;
			this.autoSaveComp1.text = StringTranslate.Translate("关");
		}
		// The sign goes to the invert toggle and the magnitude times 10 to the slider. For
		// example, -1.5 turns the toggle on, sets the slider to 15 and the label to 1.5.
		bool flag = this.tempOption.camRotSensX < 0f;
		this.cameraRotateXToggle.isOn = flag;
		int num3 = Mathf.RoundToInt((flag ? (-this.tempOption.camRotSensX) : this.tempOption.camRotSensX) * 10f);
		this.cameraRotateXComp.value = (float)num3;
		this.cameraRotateXComp1.text = ((float)num3 * 0.1f).ToString("0.0");
		flag = (this.tempOption.camRotSensY < 0f);
		this.cameraRotateYToggle.isOn = flag;
		int num4 = Mathf.RoundToInt((flag ? (-this.tempOption.camRotSensY) : this.tempOption.camRotSensY) * 10f);
		this.cameraRotateYComp.value = (float)num4;
		this.cameraRotateYComp1.text = ((float)num4 * 0.1f).ToString("0.0");
		flag = (this.tempOption.camZoomSens < 0f);
		this.cameraScaleToggle.isOn = flag;
		int num5 = Mathf.RoundToInt((flag ? (-this.tempOption.camZoomSens) : this.tempOption.camZoomSens) * 10f);
		this.cameraScaleComp.value = (float)num5;
		this.cameraScaleComp1.text = ((float)num5 * 0.1f).ToString("0.0");
		int buildingWarnMask = this.tempOption.buildingWarnMask;
		for (int i = 0; i < this.buildingWarnButtons.Length; i++)
		{
			this.buildingWarnButtons[i].highlighted = ((buildingWarnMask & this.buildingWarnButtons[i].data) > 0);
		}
		this.techQueueComp.isOn = this.tempOption.showTechQueue;
		this.intelligentMoveComp.isOn = this.tempOption.buildTargetAutoMove;
		// Mode 0 shows the auto-move toggle and mode 1 replaces it with a text. Other values leave
		// the combo and both objects untouched.
		if (this.tempOption.buildingViewMode == 0)
		{
			this.buildingViewComp.itemIndex = 0;
			this.intelligentMoveComp.gameObject.SetActive(true);
			this.intelligentMoveText.SetActive(false);
		}
		else if (this.tempOption.buildingViewMode == 1)
		{
			this.buildingViewComp.itemIndex = 1;
			this.intelligentMoveComp.gameObject.SetActive(false);
			this.intelligentMoveText.SetActive(true);
		}
		bool flag2 = false;
		int num6 = this.tempOption.resolution.height;
		int num7 = this.uiLayoutHeights.Length;
		int num8 = this.uiLayoutHeights1.Length;
		int num9 = num8 - 1;
		int num10 = this.tempOption.uiLayoutHeight;
		// Derives the native layout height the same way as ApplyOptions, but clamps it to the full
		// fixed range, 800..2160.
		for (int j = 0; j < 2; j++)
		{
			if (num6 > this.uiLayoutHeights[num7 - 1])
			{
				num6 /= 2;
			}
			else
			{
				break;
			}
		}
		if (num6 > this.uiLayoutHeights[num7 - 1])
		{
			num6 = this.uiLayoutHeights[num7 - 1];
		}
		if (num6 < this.uiLayoutHeights[0])
		{
			num6 = this.uiLayoutHeights[0];
		}
		// Finds where the native height fits in the fixed list. After the clamp it always stops
		// within the fixed entries.
		for (int k = 0; k < num8; k++)
		{
			if (num6 < this.uiLayoutHeights[k])
			{
				// These three steps give fixed[0..k-1], native, fixed[k..]. For 1200, k is 3 and
				// the result is 800, 900, 1080, 1200, 1440, 2160.
				Array.Copy(this.uiLayoutHeights, 0, this.uiLayoutHeights1, 0, k + 1);
				Array.Copy(this.uiLayoutHeights, k, this.uiLayoutHeights1, k + 1, num7 - k);
				this.uiLayoutHeights1[k] = num6;
				break;
			}
			// The native height is already offered, so the fixed list is used and the slider gets
			// one step fewer.
			if (num6 == this.uiLayoutHeights[k])
			{
				flag2 = true;
				num9--;
				break;
			}
		}
		// maxValue is the last index of the array in use: 4 for the fixed list, 5 for the extended
		// one. UIToTempOption relies on this value to pick the array again.
		this.uiLayoutHeightComp.maxValue = (float)num9;
		int[] array = this.uiLayoutHeights;
		int num11 = num7;
		if (!flag2)
		{
			array = this.uiLayoutHeights1;
			num11 = num8;
		}
		int num12 = 0;
		// Finds the first entry not below the stored height. When the stored height falls between
		// entries, it rounds down if the native height is above it and up otherwise. For example,
		// with native 1200, a stored 1000 selects 900 and a stored 1300 selects 1440.
		for (num12 = 0; num12 < num11; num12++)
		{
			if (num10 < array[num12])
			{
				if (num6 > num10)
				{
					num12--;
				}
				break;
			}
			if (num10 == array[num12])
			{
				break;
			}
		}
		if (num12 < 0)
		{
			num12 = 0;
		}
		this.uiLayoutHeightComp.value = (float)num12;
		this.uiLayoutHeightComp1.text = array[num12].ToString();
		this.uiHeightText.text = string.Format(StringTranslate.Translate("分辨率高度"), num6.ToString());
		// The reverse cast in UIToTempOption treats the item index as the Language value, so this
		// mapping has to agree with the enum's numbering.
		if (this.tempOption.language == Language.enUS)
		{
			this.languageComp.itemIndex = 1;
		}
		else if (this.tempOption.language == Language.zhCN)
		{
			this.languageComp.itemIndex = 0;
		}
		else if (this.tempOption.language == Language.frFR)
		{
			this.languageComp.itemIndex = 2;
		}
		else
		{
			this.languageComp.itemIndex = 0;
		}
		if (this.tempOption.tipLevel >= 0 && this.tempOption.tipLevel <= 2)
		{
			this.tipLevelComp.itemIndex = this.tempOption.tipLevel;
		}
		else
		{
			this.tipLevelComp.itemIndex = 0;
		}
		// Applies the language at once so the translated labels preview it.
		Localization.language = this.tempOption.language;
	}
	
	private void UIToTempOption()
	{
		// An out-of-range selection falls back to the current screen resolution rather than
		// failing.
		if (this.resolutionComp.itemIndex >= 0 && this.resolutionComp.itemIndex < this.availableResolutions.Count)
		{
			this.tempOption.resolution = this.availableResolutions[this.resolutionComp.itemIndex];
		}
		else
		{
			this.tempOption.resolution = Screen.currentResolution;
		}
		this.tempOption.fullscreen = this.fullscreenComp.isOn;
		this.tempOption.vSync = this.vsyncComp.isOn;
		if (this.maxFpsComp.itemIndex == 1)
		{
			this.tempOption.maxFps = 60;
		}
		else if (this.maxFpsComp.itemIndex == 2)
		{
			this.tempOption.maxFps = 70;
		}
		else if (this.maxFpsComp.itemIndex == 3)
		{
			this.tempOption.maxFps = 80;
		}
		else if (this.maxFpsComp.itemIndex == 4)
		{
			this.tempOption.maxFps = 90;
		}
		else if (this.maxFpsComp.itemIndex == 5)
		{
			this.tempOption.maxFps = 100;
		}
		else
		{
			// Item 0, and any unexpected index, means 200.
			this.tempOption.maxFps = 200;
		}
		this.tempOption.ssao = this.ssaoComp.isOn;
		if (this.msaaComp.itemIndex == 1)
		{
			this.tempOption.msaa = 2;
		}
		else if (this.msaaComp.itemIndex == 2)
		{
			this.tempOption.msaa = 4;
		}
		else if (this.msaaComp.itemIndex == 3)
		{
			this.tempOption.msaa = 8;
		}
		else
		{
			this.tempOption.msaa = 0;
		}
		this.tempOption.fxaa = this.fxaaComp.isOn;
		this.tempOption.terrainShadow = this.terrShadowComp.isOn;
		this.tempOption.dof = this.dofComp.value / 20f;
		if (this.tempOption.dof < 0.001f)
		{
			this.dofComp1.text = StringTranslate.Translate("关");
		}
		else
		{
			this.dofComp1.text = this.tempOption.dof.ToString("0%");
		}
		this.tempOption.audioVolume = this.audioVolumeComp.value / 100f;
		if (this.tempOption.audioVolume < 0.001f)
		{
			this.audioVolumeComp1.text = StringTranslate.Translate("关");
		}
		else
		{
			this.audioVolumeComp1.text = this.tempOption.audioVolume.ToString("0%");
		}
		this.tempOption.soundVolume = this.soundVolumeComp.value / 100f;
		if (this.tempOption.soundVolume < 0.001f)
		{
			this.soundVolumeComp1.text = StringTranslate.Translate("关");
		}
		else
		{
			this.soundVolumeComp1.text = this.tempOption.soundVolume.ToString("0%");
		}
		this.tempOption.ambientVolume = this.ambientVolumeComp.value / 100f;
		if (this.tempOption.ambientVolume < 0.001f)
		{
			this.ambientVolumeComp1.text = StringTranslate.Translate("关");
		}
		else
		{
			this.ambientVolumeComp1.text = this.tempOption.ambientVolume.ToString("0%");
		}
		this.tempOption.musicVolume = this.musicVolumeComp.value / 100f;
		if (this.tempOption.musicVolume < 0.001f)
		{
			this.musicVolumeComp1.text = StringTranslate.Translate("关");
		}
		else
		{
			this.musicVolumeComp1.text = this.tempOption.musicVolume.ToString("0%");
		}
		// The slider's lowest step means off. A value above 1.9 is stored as minutes times 60, so
		// 10 gives 600.
		if (this.autoSaveComp.value > 1.9f)
		{
			this.tempOption.autoSaveTime = Mathf.RoundToInt(this.autoSaveComp.value * 60f);
			this.autoSaveComp1.text = (this.tempOption.autoSaveTime / 60).ToString() + StringTranslate.Translate("空格分钟");
		}
		else
		{
			this.tempOption.autoSaveTime = 0;
			this.autoSaveComp1.text = StringTranslate.Translate("关");
		}
		// Rounding the slider to a whole step before scaling keeps the label and the stored value
		// in 0.1 steps.
		float num = Mathf.Round(this.cameraRotateXComp.value) * 0.1f;
		this.cameraRotateXComp1.text = num.ToString("0.0");
		this.tempOption.camRotSensX = (this.cameraRotateXToggle.isOn ? (-num) : num);
		num = Mathf.Round(this.cameraRotateYComp.value) * 0.1f;
		this.cameraRotateYComp1.text = num.ToString("0.0");
		this.tempOption.camRotSensY = (this.cameraRotateYToggle.isOn ? (-num) : num);
		num = Mathf.Round(this.cameraScaleComp.value) * 0.1f;
		this.cameraScaleComp1.text = num.ToString("0.0");
		this.tempOption.camZoomSens = (this.cameraScaleToggle.isOn ? (-num) : num);
		this.tempOption.showTechQueue = this.techQueueComp.isOn;
		this.tempOption.buildTargetAutoMove = this.intelligentMoveComp.isOn;
		this.tempOption.buildingViewMode = this.buildingViewComp.itemIndex;
		// A combo with no selection (negative index) falls back to mode 0.
		if (this.tempOption.buildingViewMode < 0)
		{
			this.tempOption.buildingViewMode = 0;
		}
		this.intelligentMoveComp.gameObject.SetActive(this.tempOption.buildingViewMode == 0);
		this.intelligentMoveText.SetActive(this.tempOption.buildingViewMode == 1);
		int num2 = this.uiLayoutHeights.Length;
		int num3 = Mathf.RoundToInt(this.uiLayoutHeightComp.maxValue);
		// A maxValue other than the fixed count means TempOptionToUI chose the fixed list
		// (maxValue 4). A maxValue equal to it means the six-entry list (maxValue 5).
		bool flag = num3 != num2;
		int num4 = Mathf.RoundToInt(this.uiLayoutHeightComp.value);
		if (flag)
		{
			this.tempOption.uiLayoutHeight = this.uiLayoutHeights[num4];
		}
		else
		{
			this.tempOption.uiLayoutHeight = this.uiLayoutHeights1[num4];
		}
		this.uiLayoutHeightComp1.text = this.tempOption.uiLayoutHeight.ToString();
		this.uiHeightText.text = string.Format(StringTranslate.Translate("分辨率高度"), this.tempOption.resolution.height.ToString());
		this.tempOption.language = (Language)this.languageComp.itemIndex;
		// Indices outside 0..2 fall back to English.
		if ((int)this.tempOption.language < 0 || (int)this.tempOption.language >= 3)
		{
			this.tempOption.language = Language.enUS;
		}
		Localization.language = this.tempOption.language;
		this.tempOption.tipLevel = this.tipLevelComp.itemIndex;
		// tipLevel is clamped to 0..2.
		if (this.tempOption.tipLevel < 0)
		{
			this.tempOption.tipLevel = 0;
			return;
		}
		if (this.tempOption.tipLevel > 2)
		{
			this.tempOption.tipLevel = 2;
		}
	}
	
	public UIKeyEntry CreateKeyEntry(int index, BuiltinKey builtinKey)
	{
		// Each clone is placed under the prefab's own parent and then activated.
		UIKeyEntry uikeyEntry = UnityEngine.Object.Instantiate<UIKeyEntry>(this.entryPrefab, this.entryPrefab.transform.parent);
		uikeyEntry.SetEntry(index, builtinKey);
		uikeyEntry.gameObject.SetActive(true);
		return uikeyEntry;
	}
	
	/// <summary>
	/// Sorts in descending order. A positive weighted difference returns 1 and puts rhs first.
	/// Height outweighs width, and width outweighs refresh rate, as long as width and refresh
	/// differences stay below 10000.
	/// </summary>
	private static int ResolutionCompare(Resolution lhs, Resolution rhs)
	{
		// Working in long keeps the 100000000 weighting from overflowing. For example, lhs
		// 1920x1080 at 60 and rhs 2560x1440 at 144 give 360*1e8 + 640*1e4 + 84, which is positive,
		// so the 2560x1440 mode sorts first.
		long num = ((long)rhs.height - (long)lhs.height) * 100000000L + ((long)rhs.width - (long)lhs.width) * 10000L + ((long)rhs.refreshRate - (long)lhs.refreshRate);
		if (num > 0L)
		{
			return 1;
		}
		if (num < 0L)
		{
			return -1;
		}
		return 0;
	}
}
