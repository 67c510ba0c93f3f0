/*
 * Drives the in-game menu bar: six buttons forward to uiGame panel switches, six detail-function
 * buttons toggle display flags, and a research indicator shows the current tech's icon, progress
 * and tooltip. Lifecycle overrides forward create, init, free and destroy to three UIRandomTip
 * popups and register or clear every click listener. Each update reads GameMain.history, rebuilds
 * the tech tooltip only when the researched tech changes, and copies each toggle's flag into its
 * button highlight. On every 200th frame it may open a tip, but only while the other two are not
 * active; the click callbacks close those tips.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIGameMenu : ManualBehaviour
{
	public UIGame uiGame;
	public Button button0;
	public Button button1;
	public Button button2;
	public Button button3;
	public Button button4;
	public Button button5;
	public Sprite defaultTechIcon;
	public Image techImage;
	public Image techProgress;
	public UIButton techTip;
	/// <summary>
	/// Tooltip text as authored on techTip, captured in _OnCreate and restored whenever there is no
	/// current tech.
	/// </summary>
	private string techTipText = string.Empty;
	public RectTransform detailFuncGroup;
	public UIButton dfVeinButton;
	public UIButton dfPowerButton;
	public UIButton dfGuideButton;
	public UIButton dfSignButton;
	public UIButton dfIconButton;
	public UIButton dfLightButton;
	/// <summary>
	/// Tech id the tooltip was last built for; it starts at -1, so the first update rebuilds the
	/// tooltip unless currentTech is also -1.
	/// </summary>
	private int showingTech = -1;
	public UIRandomTip randTipButton0;
	public UIRandomTip randTipButton1;
	public UIRandomTip randTipButton2;

	protected override void _OnCreate()
	{
		techTipText = this.techTip.tips.tipText;
		this.detailFuncGroup.gameObject.SetActive(false);
		// These three feature ids are the same keys _OnUpdate checks with HasFeatureKey, so each
		// tip is tied to one key.
		this.randTipButton0.featureId = 1000100;
		this.randTipButton1.featureId = 1000101;
		this.randTipButton2.featureId = 1000102;
		this.randTipButton0._Create();
		this.randTipButton1._Create();
		this.randTipButton2._Create();
	}

	protected override void _OnDestroy()
	{
		this.randTipButton0._Destroy();
		this.randTipButton1._Destroy();
		this.randTipButton2._Destroy();
	}

	protected override bool _OnInit()
	{
		this.randTipButton0._Init(this.data);
		this.randTipButton1._Init(this.data);
		this.randTipButton2._Init(this.data);
		return true;
	}

	protected override void _OnFree()
	{
		this.randTipButton0._Free();
		this.randTipButton1._Free();
		this.randTipButton2._Free();
		this.detailFuncGroup.gameObject.SetActive(false);
	}

	protected override void _OnRegEvent()
	{
		this.button0.onClick.AddListener(new UnityAction(this.OnButton0Click));
		this.button1.onClick.AddListener(new UnityAction(this.OnButton1Click));
		this.button2.onClick.AddListener(new UnityAction(this.OnButton2Click));
		this.button3.onClick.AddListener(new UnityAction(this.OnButton3Click));
		this.button4.onClick.AddListener(new UnityAction(this.OnButton4Click));
		this.button5.onClick.AddListener(new UnityAction(this.OnButton5Click));
		this.dfVeinButton.button.onClick.AddListener(new UnityAction(this.OnDfVeinButtonClick));
		this.dfPowerButton.button.onClick.AddListener(new UnityAction(this.OnDfPowerButtonClick));
		this.dfGuideButton.button.onClick.AddListener(new UnityAction(this.OnDfGuideButtonClick));
		this.dfSignButton.button.onClick.AddListener(new UnityAction(this.OnDfSignButtonClick));
		this.dfIconButton.button.onClick.AddListener(new UnityAction(this.OnDfIconButtonClick));
		this.dfLightButton.button.onClick.AddListener(new UnityAction(this.OnDfLightButtonClick));
	}

	protected override void _OnUnregEvent()
	{
		this.button0.onClick.RemoveAllListeners();
		this.button1.onClick.RemoveAllListeners();
		this.button2.onClick.RemoveAllListeners();
		this.button3.onClick.RemoveAllListeners();
		this.button4.onClick.RemoveAllListeners();
		this.button5.onClick.RemoveAllListeners();
		this.dfVeinButton.button.onClick.RemoveAllListeners();
		this.dfPowerButton.button.onClick.RemoveAllListeners();
		this.dfGuideButton.button.onClick.RemoveAllListeners();
		this.dfSignButton.button.onClick.RemoveAllListeners();
		this.dfIconButton.button.onClick.RemoveAllListeners();
		this.dfLightButton.button.onClick.RemoveAllListeners();
	}

	protected override void _OnUpdate()
	{
		GameHistoryData history = GameMain.history;
		TechProto techProto = LDB.techs.Select(history.currentTech);
		// The vein detail button is usable only once universeObserveLevel is above zero, the same
		// condition that gates the second tip below.
		this.dfVeinButton.button.interactable = (history.universeObserveLevel > 0);
		// Tooltip text is rebuilt only when the tech changes; the icon and progress below are
		// refreshed every frame.
		if (this.showingTech != history.currentTech)
		{
			this.showingTech = history.currentTech;
			if (techProto != null)
			{
				TechState techState = history.TechState(techProto.ID);
				// A tech with both levels at zero gets no level suffix; otherwise the current
				// level is appended after the name, inside the color tag.
				if (techState.curLevel == 0 && techState.maxLevel == 0)
				{
					this.techTip.tips.tipText = "\r\n" + "正在研究".Translate() + " <color=\"#FD965EC0\">" + techProto.name + "</color>";
				}
				else
				{
					this.techTip.tips.tipText = string.Concat(new string[]
					{
						"\r\n",
						"正在研究".Translate(),
						" <color=\"#FD965EC0\">",
						techProto.name,
						"杠等级".Translate(),
						techState.curLevel.ToString(),
						"</color>"
					});
				}
			}
			else
			{
				this.techTip.tips.tipText = this.techTipText;
			}
		}
		if (techProto != null)
		{
			this.techImage.sprite = techProto.iconSprite;
			TechState techState = history.TechState(techProto.ID);
			// The fraction done is computed in double, e.g. 300 of 1200 hashes uploaded gives a
			// fill of 0.25.
			double num = (double)techState.hashUploaded / (double)techState.hashNeeded;
			this.techProgress.fillAmount = (float)num;
		}
		else
		{
			this.techProgress.fillAmount = 0f;
			this.techImage.sprite = null;
		}
		// This also covers a tech whose iconSprite is null, not only the case with no current
		// tech.
		if (this.techImage.sprite == null)
		{
			this.techImage.sprite = this.defaultTechIcon;
		}
		// Highlights are read back from the flags every frame, so a flag changed outside this
		// class still shows on its button.
		this.dfVeinButton.highlighted = this.uiGame.dfVeinOn;
		this.dfPowerButton.highlighted = PowerSystemRenderer.powerGraphOn;
		this.dfGuideButton.highlighted = this.uiGame.dfSpaceGuideOn;
		this.dfSignButton.highlighted = EntitySignRenderer.showSign;
		this.dfIconButton.highlighted = EntitySignRenderer.showIcon;
		this.dfLightButton.highlighted = PostEffectController.headlight;
		float deltaTime = Time.deltaTime;
		// Delays keep accumulating every frame, before the frame gate below, so time between
		// checks and time spent in fullscreen GUI still counts.
		this.randTipButton0.delay += deltaTime;
		this.randTipButton1.delay += deltaTime;
		this.randTipButton2.delay += deltaTime;
		// Tip eligibility is checked only on every 200th frame and never while a fullscreen GUI is
		// shown.
		if (Time.frameCount % 200 != 0 || VFInput.inFullscreenGUI)
		{
			return;
		}
		// A tip opens only if it has not popped over, its feature key is unregistered, its delay
		// is over and neither of the other two tips is active.
		if (!this.randTipButton0.popOver && !history.HasFeatureKey(1000100) && this.randTipButton0.delayOver && !this.randTipButton2.active && !this.randTipButton1.active)
		{
			this.randTipButton0._Open();
		}
		if (history.universeObserveLevel > 0 && !this.randTipButton1.popOver && !history.HasFeatureKey(1000101) && this.randTipButton1.delayOver && !this.randTipButton2.active && !this.randTipButton0.active)
		{
			this.randTipButton1._Open();
			this.dfVeinButton.tips.tipText = "矿脉提示".Translate();
		}
		// The third tip also needs core energy under 20% of capacity, e.g. below 200 with a cap of
		// 1000.
		if (!this.randTipButton2.popOver && !history.HasFeatureKey(1000102) && this.randTipButton2.delayOver && !this.randTipButton1.active && !this.randTipButton0.active && GameMain.mainPlayer.mecha.coreEnergy < GameMain.mainPlayer.mecha.coreEnergyCap * 0.2f)
		{
			this.randTipButton2._Open();
		}
	}

	public void OnButton0Click()
	{
		this.uiGame.On_T_Switch();
	}

	/// <summary>
	/// The callbacks for tips 0 and 1 only close the tip; they register no feature key.
	/// </summary>
	public void OnButton0ClickCallback()
	{
		this.randTipButton0._Close();
	}

	public void OnButton1Click()
	{
		this.uiGame.On_H_Switch();
	}

	public void OnButton1ClickCallback()
	{
		this.randTipButton1._Close();
	}

	public void OnButton2Click()
	{
		this.uiGame.On_C_Switch();
	}

	/// <summary>
	/// Closes tip 2 only while it is active and registers key 1000102, so the HasFeatureKey check
	/// in _OnUpdate keeps it from opening again.
	/// </summary>
	public void OnButton2ClickCallback()
	{
		if (this.randTipButton2.active)
		{
			this.randTipButton2._Close();
			GameMain.history.RegFeatureKey(1000102);
		}
	}

	public void OnButton3Click()
	{
		this.uiGame.On_F_Switch();
	}

	public void OnButton4Click()
	{
		this.uiGame.On_E_Switch();
	}

	public void OnButton5Click()
	{
		this.uiGame.On_P_Switch();
	}

	public void OnDfVeinButtonClick()
	{
		this.uiGame.ToggleVeinDistributionDetail();
	}

	public void OnDfPowerButtonClick()
	{
		// The power, sign, icon and light toggles flip static renderer flags directly; the vein
		// and guide toggles go through uiGame.
		PowerSystemRenderer.powerGraphOn = !PowerSystemRenderer.powerGraphOn;
	}

	public void OnDfGuideButtonClick()
	{
		this.uiGame.ToggleStarGuideDetail();
	}

	public void OnDfSignButtonClick()
	{
		EntitySignRenderer.showSign = !EntitySignRenderer.showSign;
	}

	public void OnDfIconButtonClick()
	{
		EntitySignRenderer.showIcon = !EntitySignRenderer.showIcon;
	}

	public void OnDfLightButtonClick()
	{
		PostEffectController.headlight = !PostEffectController.headlight;
	}
}
