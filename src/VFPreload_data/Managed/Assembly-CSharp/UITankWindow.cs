/*
 * Shows one fluid tank of the local planet as an animated gauge, with two buttons that toggle its
 * input and output. `_OnOpen` caches the factory and subscribes to the buttons, and `_OnClose`
 * reverses this. Every frame `_OnUpdate` checks the tank, colours the gauge by the fluid it holds,
 * fills `circle1` to the current ratio and moves the two wave images `circle2` and `circle3`
 * sideways and vertically. The button labels and colours are refreshed every frame from the tank's
 * switch flags.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITankWindow : ManualBehaviour
{
	public int tankId
	{
		get
		{
			return this._tankId;
		}
		set
		{
			// A change of id refreshes only the title. The gauge follows in the next `_OnUpdate`.
			if (this._tankId != value)
			{
				this._tankId = value;
				this.OnTankIdChange();
			}
		}
	}

	protected override void _OnCreate()
	{
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		return true;
	}

	protected override void _OnFree()
	{
	}

	protected override void _OnOpen()
	{
		if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
		{
			this.factory = GameMain.localPlanet.factory;
			this.storage = this.factory.factoryStorage;
			this.player = GameMain.mainPlayer;
			// These subscriptions are removed in `_OnClose`. Without that, each reopening would
			// add another handler and a single click would toggle the switch more than once.
			this.outputButton.onClick += this.OnOutputSwitchClick;
			this.inputButton.onClick += this.OnInputSwitchClick;
			this.OnTankIdChange();
			// The two waves start at different horizontal offsets, w/4 and −w/8, so they do not
			// overlap at first.
			this.circle2RT.anchoredPosition = new Vector2(this.circle2RT.rect.width / 4f, 0f);
			this.circle3RT.anchoredPosition = new Vector2(-this.circle3RT.rect.width / 8f, 0f);
		}
		else
		{
			this._Close();
			return;
		}
		base.transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
		if (this.tankId != 0)
		{
			PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
			// Clears the player's inspection when it points at the entity that owns this tank.
			if (actionInspect.inspectId > 0 && actionInspect.inspectType == 0 && this.factory.entityPool[actionInspect.inspectId].tankId == this.tankId)
			{
				actionInspect.InspectNothing();
			}
		}
		this.tankId = 0;
		this.factory = null;
		this.storage = null;
		this.player = null;
		this.outputButton.onClick -= this.OnOutputSwitchClick;
		this.inputButton.onClick -= this.OnInputSwitchClick;
	}

	protected override void _OnUpdate()
	{
		if (this.tankId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		TankComponent tankComponent = this.storage.tankPool[this.tankId];
		// The slot must still hold the same tank, otherwise the window closes.
		if (tankComponent.id != this.tankId)
		{
			this._Close();
			return;
		}
		if (tankComponent.fluidId > 0)
		{
			ItemProto itemProto = LDB.items.Select(tankComponent.fluidId);
			// Each recognised fluid id has its own hex colour field. Any other fluid falls through
			// to a red colour at half transparency.
			if (itemProto.ID == 1000)
			{
				this.exchangeAndColoring(this.waterColor);
			}
			else if (itemProto.ID == 1114)
			{
				this.exchangeAndColoring(this.refinedOilColor);
			}
			else if (itemProto.ID == 1007)
			{
				this.exchangeAndColoring(this.oilColor);
			}
			else if (itemProto.ID == 1116)
			{
				this.exchangeAndColoring(this.sulfuricAcidColor);
			}
			else if (itemProto.ID == 1120)
			{
				this.exchangeAndColoring(this.hydrogenColor);
			}
			else if (itemProto.ID == 1121)
			{
				this.exchangeAndColoring(this.heavyHydrogenColor);
			}
			else
			{
				Color unknownColor = Color.red;
				// `Color.red` has alpha 1, so the result is 0.5.
				unknownColor.a *= 0.5f;
				this.countLabel.color = unknownColor;
				this.countText.color = unknownColor;
				this.circle1.color = unknownColor;
				this.circle2.color = unknownColor;
				this.circle3.color = unknownColor;
			}
			this.productIcon.enabled = true;
			this.productIcon.sprite = itemProto.iconSprite;
		}
		else
		{
			this.countLabel.color = this.oriColor;
			this.countText.color = this.oriColor;
			this.circle1.color = this.oriColor;
			this.circle2.color = this.oriColor;
			this.circle3.color = this.oriColor;
			this.productIcon.enabled = false;
		}
		this.countText.text = tankComponent.currentCount.ToString();
		// The fill ratio is computed in double precision. For example, 300 of 1000 gives 0.3,
		// which is also the fill amount of `circle1`.
		float fillRatio = (float)((double)tankComponent.currentCount / (double)tankComponent.fluidStorageCount);
		this.circle1.fillAmount = fillRatio;
		Vector2 circle2Pos = this.circle2RT.anchoredPosition;
		Vector2 circle3Pos = this.circle3RT.anchoredPosition;
		float waveHeight = this.circle2RT.rect.height;
		// The wave sits one full height below its anchor when the tank is empty and rises with the
		// ratio: with a height of 100 and a ratio of 0.3, y = 30 − 100 = −70.
		float waveY = fillRatio * waveHeight - waveHeight;
		// The waves drift in opposite directions each frame, by 0.65 to the left and 0.45 to the
		// right.
		float circle2X = circle2Pos.x - 0.65f;
		float circle3X = circle3Pos.x + 0.45f;
		if (tankComponent.currentCount <= tankComponent.fluidStorageCount * 0.5f)
		{
			// At half full or less, the waves are squashed vertically. With a ratio of 0.3 the
			// scale is 0.8, and the raise (1 − 0.8)·100·0.5 = 10 moves y from −70 to −60.
			float scaleY = fillRatio + 0.5f;
			this.circle2RT.localScale = new Vector3(1f, scaleY, 1f);
			this.circle3RT.localScale = new Vector3(1f, scaleY, 1f);
			if (tankComponent.currentCount > 0)
			{
				waveY += (1f - scaleY) * this.circle2RT.rect.height * 0.5f;
			}
		}
		else
		{
			this.circle2RT.localScale = Vector3.one;
			this.circle3RT.localScale = Vector3.one;
		}
		// At the two extremes the drift stops: a full tank scales the waves to 2 so they cover the
		// gauge, and an empty tank keeps scale 1 with y = −height.
		if (tankComponent.currentCount >= tankComponent.fluidStorageCount || tankComponent.currentCount <= 0)
		{
			circle2X = 0f;
			circle3X = 0f;
			if (tankComponent.currentCount > 0)
			{
				this.circle2RT.localScale = new Vector3(2f, 2f, 2f);
				this.circle3RT.localScale = new Vector3(2f, 2f, 2f);
			}
			else
			{
				this.circle2RT.localScale = Vector3.one;
				this.circle3RT.localScale = Vector3.one;
			}
		}
		else
		{
			// Wraps each wave back to the opposite edge once it has travelled a quarter of its
			// width, which makes the motion look continuous.
			if (circle2X <= -this.circle2RT.rect.width / 4f)
			{
				circle2X = this.circle2RT.rect.width / 4f;
			}
			if (circle3X >= this.circle3RT.rect.width / 4f)
			{
				circle3X = -this.circle3RT.rect.width / 4f;
			}
		}
		this.circle2RT.anchoredPosition = new Vector2(circle2X, waveY);
		this.circle3RT.anchoredPosition = new Vector2(circle3X, waveY);
		// The label and all three button transition colours switch together between the open and
		// closed sets, for the input and the output buttons alike.
		if (tankComponent.inputSwitch)
		{
			this.inputSwitchText.text = StringTranslate.Translate("储液罐开");
			this.inputButton.transitions[0].mouseoverColor = this.openMouseOverColor;
			this.inputButton.transitions[0].pressedColor = this.openPressColor;
			this.inputButton.transitions[0].normalColor = this.openNormalColor;
		}
		else
		{
			this.inputSwitchText.text = StringTranslate.Translate("储液罐关");
			this.inputButton.transitions[0].mouseoverColor = this.closeMouseOverColor;
			this.inputButton.transitions[0].pressedColor = this.closePressColor;
			this.inputButton.transitions[0].normalColor = this.closeNormalColor;
		}
		if (tankComponent.outputSwitch)
		{
			this.outputSwitchText.text = StringTranslate.Translate("储液罐开");
			this.outputButton.transitions[0].mouseoverColor = this.openMouseOverColor;
			this.outputButton.transitions[0].pressedColor = this.openPressColor;
			this.outputButton.transitions[0].normalColor = this.openNormalColor;
		}
		else
		{
			this.outputSwitchText.text = StringTranslate.Translate("储液罐关");
			this.outputButton.transitions[0].mouseoverColor = this.closeMouseOverColor;
			this.outputButton.transitions[0].pressedColor = this.closePressColor;
			this.outputButton.transitions[0].normalColor = this.closeNormalColor;
		}
	}

	/// <summary>
	/// Builds five colour strings from one six-digit hex body, each with its own two-digit prefix,
	/// so that the text and each circle get a different variant. An element whose string fails to
	/// parse keeps its previous colour.
	/// </summary>
	public void exchangeAndColoring(string colorStr)
	{
		string labelColorStr = "#A8" + colorStr;
		string countColorStr = "#A8" + colorStr;
		string circle1ColorStr = "#DA" + colorStr;
		string circle2ColorStr = "#20" + colorStr;
		string circle3ColorStr = "#09" + colorStr;
		Color labelColor;
		if (StringConversion.ToColor(labelColorStr, out labelColor))
		{
			this.countLabel.color = labelColor;
		}
		Color countColor;
		if (StringConversion.ToColor(countColorStr, out countColor))
		{
			this.countText.color = countColor;
		}
		Color circle1Color;
		if (StringConversion.ToColor(circle1ColorStr, out circle1Color))
		{
			this.circle1.color = circle1Color;
		}
		Color circle2Color;
		if (StringConversion.ToColor(circle2ColorStr, out circle2Color))
		{
			this.circle2.color = circle2Color;
		}
		Color circle3Color;
		if (StringConversion.ToColor(circle3ColorStr, out circle3Color))
		{
			this.circle3.color = circle3Color;
		}
	}

	public void OnOutputSwitchClick(int data)
	{
		// Each click flips the current flag through the tank's open and close methods rather than
		// writing the flag directly.
		if (this.storage.tankPool[this.tankId].outputSwitch)
		{
			this.storage.tankPool[this.tankId].SetOutputSwitchClose();
		}
		else
		{
			this.storage.tankPool[this.tankId].SetOutputSwitchOpen();
		}
	}

	public void OnInputSwitchClick(int data)
	{
		if (this.storage.tankPool[this.tankId].inputSwitch)
		{
			this.storage.tankPool[this.tankId].SetInputSwitchClose();
		}
		else
		{
			this.storage.tankPool[this.tankId].SetInputSwitchOpen();
		}
	}

	public void OnTankIdChange()
	{
		// Does nothing while the window is inactive. `_OnOpen` calls it again once the factory is
		// cached.
		if (!this.active)
		{
			return;
		}
		if (this.tankId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		TankComponent tankComponent = this.storage.tankPool[this.tankId];
		if (tankComponent.id != this.tankId)
		{
			this._Close();
			return;
		}
		// The title is the item prototype name of the entity that holds the tank.
		ItemProto itemProto = LDB.items.Select(this.factory.entityPool[tankComponent.entityId].protoId);
		this.titleText.text = itemProto.name;
	}

	[SerializeField]
	private Text titleText;

	[SerializeField]
	private Text countLabel;

	[SerializeField]
	private Text countText;

	[SerializeField]
	private Image circle1;

	[SerializeField]
	private Image circle2;

	[SerializeField]
	private Image circle3;

	[SerializeField]
	private Image productIcon;

	[SerializeField]
	private RectTransform circle2RT;

	[SerializeField]
	private RectTransform circle3RT;

	[SerializeField]
	private UIButton outputButton;

	[SerializeField]
	private UIButton inputButton;

	[SerializeField]
	private Text outputSwitchText;

	[SerializeField]
	private Text inputSwitchText;

	[SerializeField]
	private Color oriColor;

	[SerializeField]
	private Color openMouseOverColor;

	[SerializeField]
	private Color openPressColor;

	[SerializeField]
	private Color openNormalColor;

	[SerializeField]
	private Color closeMouseOverColor;

	[SerializeField]
	private Color closePressColor;

	[SerializeField]
	private Color closeNormalColor;

	public PlanetFactory factory;

	public FactoryStorage storage;

	public Player player;

	private int _tankId;

	/// <summary>
	/// Hex colour bodies without a prefix. `exchangeAndColoring` adds the prefix.
	/// </summary>
	private string waterColor = "A1CBD6";

	private string refinedOilColor = "D6A984";

	private string oilColor = "59446F";

	private string sulfuricAcidColor = "D9CD77";

	private string hydrogenColor = "BDD1D1";

	private string heavyHydrogenColor = "D9D9D9";
}
