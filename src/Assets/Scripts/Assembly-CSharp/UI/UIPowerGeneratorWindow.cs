/*
 * Shows and edits the generator the player is inspecting, in a window driven by the
 * ManualBehaviour lifecycle (create, init, open, per-frame update, close, free). _OnOpen binds the
 * window to the local planet's factory, power system and player, and _OnClose releases them. Each
 * _OnUpdate looks the generator up again by generatorId, closes the window if it no longer
 * matches, and then fills one of three layouts: wind/solar, gamma receiver, or fuel burner. The
 * click handlers move fuel, catalyst and product between the generator's slots in genPool and the
 * player's hand or package.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIPowerGeneratorWindow : ManualBehaviour
{
	/// <summary>
	/// Network summary panel, created, initialised, opened, updated, closed and freed along with
	/// this window; the gamma layout hides it, and the other layouts reopen it.
	/// </summary>
	[SerializeField]
	private UIPowerNetworkDesc powerNetworkDesc;

	[SerializeField]
	private Text titleText;

	/// <summary>
	/// Layout groups switched per generator kind in _OnUpdate: group0 holds the wind/solar/gamma
	/// strength readout, group2 the fuel slot, group4 the gamma info, group5 the product slot and
	/// group6 the load readout.
	/// </summary>
	[SerializeField]
	private RectTransform group0;
	[SerializeField]
	private RectTransform group1;
	[SerializeField]
	private RectTransform group2;

	[SerializeField]
	private RectTransform group4_gammainfo;
	[SerializeField]
	private RectTransform group5_product;
	[SerializeField]
	private RectTransform group6_elec;

	[SerializeField]
	private RectTransform speedGroup;
	[SerializeField]
	private RectTransform elecGroup;

	/// <summary>
	/// Blue and red rings split the network load: blue for the share that is covered, red for the
	/// overload.
	/// </summary>
	[SerializeField]
	private Image elecCircleBlue;
	[SerializeField]
	private Image elecCircleRed;
	[SerializeField]
	private Text elecText;

	[SerializeField]
	private Image fuelCircle0;
	[SerializeField]
	private Image fuelCircle1a;
	[SerializeField]
	private Image fuelCircle1b;
	[SerializeField]
	private Image fuelCircle2;
	[SerializeField]
	private Text fuelText0;
	[SerializeField]
	private Text fuelText1a;
	[SerializeField]
	private Text fuelText1b;
	[SerializeField]
	private Text fuelText2;
	[SerializeField]
	private Image fuelIcon0;
	[SerializeField]
	private Image fuelIcon1a;
	[SerializeField]
	private Image fuelIcon1b;
	[SerializeField]
	private Image fuelIcon2;
	[SerializeField]
	private Text fuelCount1a;
	[SerializeField]
	private Text fuelCount1b;
	[SerializeField]
	private Text fuelCount2;
	[SerializeField]
	private Button fuelButton1;
	[SerializeField]
	private Button fuelButton2;
	[SerializeField]
	private Button fluidButton;
	[SerializeField]
	private UIButton fuelUIButton1;
	[SerializeField]
	private UIButton fuelUIButton2;
	[SerializeField]
	private UIButton fluidUIButton;
	/// <summary>
	/// Marquee arrows; one at a time lights up, chosen from marqueeTime.
	/// </summary>
	[SerializeField]
	private Image[] speedArrows;
	[SerializeField]
	private Text speedText;

	[SerializeField]
	private UIButton gammaMode1Button;
	[SerializeField]
	private UIButton gammaMode2Button;
	[SerializeField]
	private Image gammaWarmupFg;
	[SerializeField]
	private Text gammaWarmupText;
	[SerializeField]
	private Text gammaOutputText;
	[SerializeField]
	private Text gammaEtaText;
	[SerializeField]
	private Text gammaReqText;
	[SerializeField]
	private Text gammaDysonText;

	[SerializeField]
	private CanvasGroup cataGroup;
	[SerializeField]
	private Image cataIcon;
	[SerializeField]
	private Text cataCountText;
	[SerializeField]
	private Text cataSpeedText;
	[SerializeField]
	private Image cataCircleFg;
	[SerializeField]
	private Button cataButton;
	[SerializeField]
	private UIButton cataUIButton;

	[SerializeField]
	private Image productIcon;
	[SerializeField]
	private Text productCountText;
	[SerializeField]
	private Text productSpeedText;
	[SerializeField]
	private Image productCircleFg;
	[SerializeField]
	private Button productButton;
	[SerializeField]
	private UIButton productUIButton;

	[SerializeField]
	private Sprite windSprite;
	[SerializeField]
	private Sprite solarSprite;
	[SerializeField]
	private Sprite gammaSprite;

	/// <summary>
	/// State colours: powerColor0 marks normal, powerColor2 partial or overloaded, and powerColor3
	/// none or unable to meet demand.
	/// </summary>
	[SerializeField]
	private Color powerColor0;
	[SerializeField]
	private Color powerColor1;
	[SerializeField]
	private Color powerColor2;
	[SerializeField]
	private Color powerColor3;

	[SerializeField]
	private Color marqueeOnColor;
	[SerializeField]
	private Color marqueeOffColor;

	/// <summary>
	/// Rich-text tags wrapped around gamma figures when the Dyson sphere's response coefficient is
	/// low (lowPowerColorPrefix) or below 0.1 (noPowerColorPrefix).
	/// </summary>
	[SerializeField]
	private String lowPowerColorPrefix = "<color=\"#\">";
	[SerializeField]
	private String noPowerColorPrefix = "<color=\"#\">";
	[SerializeField]
	private String colorPostfix = "</color>";

	public PlanetFactory factory;
	public PowerSystem powerSystem;
	public Player player;
	/// <summary>
	/// Reset to false at the start of every update and set true only for the gamma and fuel
	/// layouts.
	/// </summary>
	[NonSerialized]
	public bool needInventory;

	private int _generatorId;
	/// <summary>
	/// Shared formatting buffer; each WriteKMG call overwrites it, so its text must be read with
	/// ToString before the next write.
	/// </summary>
	private StringBuilder powerGenSB;
	/// <summary>
	/// Accumulated marquee phase; it only advances while the load is at or under 100% or has hit
	/// the cap.
	/// </summary>
	private float marqueeTime;
	/// <summary>
	/// Counts update frames since opening; gamma text fields refresh only when it is a multiple of
	/// 6.
	/// </summary>
	private int counter;

	public int generatorId
	{
		get
		{
			return this._generatorId;
		}
		// Refreshes the window only when the id really changes, so assigning the current id again
		// does nothing.
		set
		{
			if (this._generatorId != value)
			{
				this._generatorId = value;
				this.OnGeneratorIdChange();
			}
		}
	}

	protected override void _OnCreate()
	{
		this.powerNetworkDesc._Create();
	}

	protected override void _OnDestroy()
	{
		this.powerNetworkDesc._Destroy();
	}

	protected override bool _OnInit()
	{
		// Buffer starts as a blank field with a trailing unit and capacity 12, for fixed-width
		// values written by WriteKMG.
		this.powerGenSB = new StringBuilder("         W", 12);
		this.powerNetworkDesc._Init(this.data);
		// Both fuel buttons share one handler, which works on the generator's single fuel slot.
		this.fuelButton1.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnFuelButtonClick));
		this.fuelButton2.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnFuelButtonClick));
		this.cataButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnCataButtonClick));
		this.productButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnProductButtonClick));
		this.gammaMode1Button.onClick += this.OnGammaMode1Click;
		this.gammaMode2Button.onClick += this.OnGammaMode2Click;
		return true;
	}

	protected override void _OnFree()
	{
		// RemoveListener gets fresh delegates, which still match the ones added in _OnInit because
		// delegates compare by target and method.
		this.fuelButton1.onClick.RemoveListener(new UnityEngine.Events.UnityAction(this.OnFuelButtonClick));
		this.fuelButton2.onClick.RemoveListener(new UnityEngine.Events.UnityAction(this.OnFuelButtonClick));
		this.cataButton.onClick.RemoveListener(new UnityEngine.Events.UnityAction(this.OnCataButtonClick));
		this.productButton.onClick.RemoveListener(new UnityEngine.Events.UnityAction(this.OnProductButtonClick));
		this.gammaMode1Button.onClick -= this.OnGammaMode1Click;
		this.gammaMode2Button.onClick -= this.OnGammaMode2Click;
		this.powerNetworkDesc._Free();
	}

	protected override void _OnOpen()
	{
		// Without a local planet factory there is no generator to show, so the window closes right
		// away.
		if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
		{
			this.factory = GameMain.localPlanet.factory;
			this.powerSystem = this.factory.powerSystem;
			this.player = GameMain.mainPlayer;
			// If generatorId was set while the window was inactive, OnGeneratorIdChange returned
			// early and skipped the title, so it runs again here now that factory is set.
			this.OnGeneratorIdChange();
			this.powerNetworkDesc._Open();
			// Lets item-transfer requests from the player go to the fuel and catalyst slots;
			// _OnClose removes this subscription.
			this.player.onIntendToTransferItems += this.OnPlayerIntendToTransferItems;
		}
		else
		{
			this._Close();
		}
		this.counter = 0;
		// Moves the window to the end of its parent's children so Unity draws it above its
		// siblings.
		base.transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
		if (this.player != null)
		{
			this.player.onIntendToTransferItems -= this.OnPlayerIntendToTransferItems;
		}
		this.powerNetworkDesc._Close();
		// Stops the player inspecting the entity only when it is still this generator, so the
		// inspection of another entity is left alone.
		if (this.generatorId != 0)
		{
			PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
			if (actionInspect.inspectId > 0 && actionInspect.inspectType == 0 && this.factory.entityPool[actionInspect.inspectId].powerGenId == this.generatorId)
			{
				actionInspect.InspectNothing();
			}
		}
		// Clears item tips so no stale tooltip stays bound to a closed generator.
		this.fuelUIButton1.tips.itemId = 0;
		this.fuelUIButton2.tips.itemId = 0;
		this.fluidUIButton.tips.itemId = 0;
		this.cataUIButton.tips.itemId = 0;
		this.productUIButton.tips.itemId = 0;
		// Set through the property while the window is closing; OnGeneratorIdChange then closes
		// again or returns, depending on base.active.
		this.generatorId = 0;
		this.factory = null;
		this.powerSystem = null;
		this.player = null;
		this.counter = 0;
	}

	protected override void _OnUpdate()
	{
		// Assumes no inventory until a fuel or gamma generator sets it below; every path that
		// closes the window leaves it false.
		this.needInventory = false;
		if (this.generatorId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		PowerGeneratorComponent powerGeneratorComponent = this.powerSystem.genPool[this.generatorId];
		// A slot whose id differs from generatorId means the generator was removed or the slot
		// reused, so the window closes rather than show another machine.
		if (powerGeneratorComponent.id != this.generatorId)
		{
			this._Close();
			return;
		}
		ItemProto itemProto = LDB.items.Select(this.factory.entityPool[powerGeneratorComponent.entityId].protoId);
		if (itemProto == null)
		{
			this._Close();
			return;
		}
		PowerNetwork powerNetwork = this.powerSystem.netPool[powerGeneratorComponent.networkId];
		this.powerNetworkDesc.powerNetwork = powerNetwork;
		Assert.NotNull(powerNetwork);
		if (powerNetwork == null)
		{
			this._Close();
			return;
		}
		// Load ratio shown on the rings: the generator ratio when consumers are fully served,
		// otherwise the inverse of the consumer ratio, capped at 10. For example, a consumer ratio
		// of 0.5 gives 2.0, shown as 200% with rings at 50% blue and 50% red; a ratio of 0.1 or
		// less gives 10 and the cannot-meet-demand text.
		double num = 0.0;
		if (powerNetwork.consumerRatio == 1.0)
		{
			num = powerNetwork.generaterRatio;
		}
		else if (powerNetwork.consumerRatio > 0.1)
		{
			num = 1.0 / powerNetwork.consumerRatio;
		}
		else
		{
			num = 10.0;
		}
		// At or under 100%, the blue ring shows the load directly and the marquee speed follows
		// the generator ratio.
		if (num <= 1.0)
		{
			this.elecCircleBlue.fillAmount = (float)num;
			this.elecCircleRed.fillAmount = 0f;
			this.elecText.text = StringTranslate.Translate("电网负荷") + (num * 100.0).ToString("0") + "%";
			this.elecText.color = this.powerColor0;
			this.marqueeTime += (float)(0.025 * powerNetwork.generaterRatio);
		}
		else if (num >= 10.0)
		{
			this.elecCircleBlue.fillAmount = 0f;
			this.elecCircleRed.fillAmount = 1f;
			this.elecText.text = StringTranslate.Translate("无法负荷");
			this.elecText.color = this.powerColor3;
			this.marqueeTime += (float)(0.025 * powerNetwork.consumerRatio);
		}
		else
		{
			this.elecCircleBlue.fillAmount = (float)(1.0 / num);
			this.elecCircleRed.fillAmount = 1f - this.elecCircleBlue.fillAmount;
			this.elecText.text = StringTranslate.Translate("电网负荷") + (num * 100.0).ToString("0") + "%";
			this.elecText.color = this.powerColor2;
		}
		// Output per tick times 60 gives the per-second wattage for the speed readout.
		StringBuilderUtility.WriteKMG(this.powerGenSB, 8, powerGeneratorComponent.capacityCurrentTick * 60L, true);
		this.speedText.text = this.powerGenSB.ToString();
		// The integer part of marqueeTime times the arrow count picks the lit arrow; with 5 arrows
		// and marqueeTime 1.3, (int)6.5 = 6 and 6 % 5 = 1.
		int activeIndex = (int)(this.marqueeTime * this.speedArrows.Length) % this.speedArrows.Length;
		for (int j = 0; j < this.speedArrows.Length; j++)
		{
			// An arrow lights only while the generator produces and the network both consumes
			// (ratio above 0.1) and generates.
			this.speedArrows[j].color = ((j == activeIndex && powerGeneratorComponent.capacityCurrentTick > 0L && powerNetwork.consumerRatio > 0.10000000149011612 && powerNetwork.generaterRatio > 0.0) ? this.marqueeOnColor : this.marqueeOffColor);
		}
		this.powerNetworkDesc._Update();
		// Wind and solar have no slots, so only the strength ring and load readout appear.
		if (powerGeneratorComponent.wind || powerGeneratorComponent.photovoltaic)
		{
			this.group0.gameObject.SetActive(true);
			this.group1.gameObject.SetActive(false);
			this.group2.gameObject.SetActive(false);
			if (!this.powerNetworkDesc.active)
			{
				this.powerNetworkDesc._Open();
			}
			this.group4_gammainfo.gameObject.SetActive(false);
			this.group5_product.gameObject.SetActive(false);
			this.group6_elec.gameObject.SetActive(true);
			this.speedGroup.anchoredPosition = new Vector2(0f, this.speedGroup.anchoredPosition.y);
			this.elecGroup.anchoredPosition = new Vector2(-80f, this.speedGroup.anchoredPosition.y);
			this.needInventory = false;
			if (powerGeneratorComponent.wind)
			{
				this.fuelIcon0.sprite = this.windSprite;
				this.fuelText0.text = StringTranslate.Translate("风力") + (powerGeneratorComponent.currentStrength * 100f).ToString("0") + "%";
			}
			else if (powerGeneratorComponent.photovoltaic)
			{
				this.fuelIcon0.sprite = this.solarSprite;
				this.fuelText0.text = StringTranslate.Translate("光强") + (powerGeneratorComponent.currentStrength * 100f).ToString("0") + "%";
			}
			// The strength ring is clamped to 0..1 while the text shows the raw percentage, which
			// may exceed 100.
			this.fuelCircle0.fillAmount = Mathf.Clamp01(powerGeneratorComponent.currentStrength);
		}
		else if (powerGeneratorComponent.gamma)
		{
			GameHistoryData history = GameMain.history;
			this.group0.gameObject.SetActive(true);
			this.group1.gameObject.SetActive(false);
			this.group2.gameObject.SetActive(false);
			if (this.powerNetworkDesc.active)
			{
				this.powerNetworkDesc._Close();
			}
			this.group4_gammainfo.gameObject.SetActive(true);
			this.group5_product.gameObject.SetActive(powerGeneratorComponent.productId > 0);
			this.group6_elec.gameObject.SetActive(powerGeneratorComponent.productId == 0);
			this.needInventory = true;
			this.fuelIcon0.sprite = this.gammaSprite;
			this.fuelText0.text = StringTranslate.Translate("照射") + (powerGeneratorComponent.currentStrength * 100f).ToString("0") + "%";
			// Text colour: powerColor3 at zero irradiation, powerColor0 from 0.999 up, and
			// powerColor2 between.
			this.fuelText0.color = ((powerGeneratorComponent.currentStrength > 0f) ? ((powerGeneratorComponent.currentStrength >= 0.999f) ? this.powerColor0 : this.powerColor2) : this.powerColor3);
			this.fuelCircle0.fillAmount = Mathf.Clamp01(powerGeneratorComponent.currentStrength);
			ItemProto itemProto2 = LDB.items.Select(itemProto.prefabDesc.powerProductId);
			ItemProto itemProto3 = LDB.items.Select(itemProto.prefabDesc.powerCatalystId);
			// flag: the product mode is offered only when the product item exists and is unlocked;
			// flag2: the catalyst slot only when the catalyst exists and useIonLayer is set.
			bool flag = itemProto2 != null && history.ItemUnlocked(itemProto.prefabDesc.powerProductId);
			bool flag2 = itemProto3 != null && history.useIonLayer;
			this.gammaMode1Button.highlighted = (powerGeneratorComponent.productId == 0);
			this.gammaMode2Button.highlighted = (powerGeneratorComponent.productId > 0);
			this.gammaMode2Button.button.interactable = flag;
			this.gammaWarmupFg.fillAmount = powerGeneratorComponent.warmup;
			// The heavier receiver and Dyson figures refresh every sixth update; the cheap fields
			// below update every frame.
			if (this.counter % 6 == 0)
			{
				DysonSphere dysonSphere = this.factory.dysonSphere;
				// num2 is the Dyson sphere's response coefficient, taken as 0 with no sphere; it
				// picks the colour of the requested-power figures.
				float num2 = (dysonSphere == null) ? 0f : dysonSphere.energyRespCoef;
				float solarSailLife = 1f - history.solarEnergyLossRate;
				float num3 = powerGeneratorComponent.EtaCurrent_Gamma(solarSailLife);
				this.gammaWarmupText.text = (powerGeneratorComponent.warmup * 100f).ToString("0.00") + "%";
				StringBuilderUtility.WriteKMG(this.powerGenSB, 8, powerGeneratorComponent.MaxOutputCurrent_Gamma() * 60L, true);
				this.gammaOutputText.text = this.powerGenSB.ToString();
				this.gammaEtaText.text = (num3 * 100f).ToString("0.00") + "%";
				string str = string.Empty;
				// Divides output by the current efficiency to get the input power behind it,
				// truncates it to long, then scales per tick to per second.
				long num4 = (long)((double)powerGeneratorComponent.capacityCurrentTick / (double)num3) * 60L;
				long num5 = powerGeneratorComponent.RequiresCurrent_Gamma(solarSailLife) * 60L;
				long num6 = (dysonSphere == null) ? 0L : dysonSphere.energyReqCurrentTick * 60L;
				long num7 = (dysonSphere == null) ? 0L : dysonSphere.energyGenCurrentTick * 60L;
				StringBuilderUtility.WriteKMG(this.powerGenSB, 8, num4, true);
				// Requested power stays uncoloured when the sphere meets requests fully or nothing
				// is requested; otherwise it is tinted by how low the coefficient is.
				if (num2 == 1f || num5 == 0L)
				{
					str = this.powerGenSB.ToString();
				}
				else if (num2 < 0.1f)
				{
					str = this.noPowerColorPrefix + this.powerGenSB.ToString() + this.colorPostfix;
				}
				else
				{
					str = this.lowPowerColorPrefix + this.powerGenSB.ToString() + this.colorPostfix;
				}
				// Each WriteKMG call overwrites the buffer, so the first value was already copied
				// into str above.
				StringBuilderUtility.WriteKMG(this.powerGenSB, 8, num5, true);
				str = str + " / " + this.powerGenSB.ToString().Trim();
				this.gammaReqText.text = str;
				str = string.Empty;
				// Second line: the sphere's requested energy over its generated energy, both per
				// second, tinted by the same coefficient rules.
				StringBuilderUtility.WriteKMG(this.powerGenSB, 8, num6, true);
				str = this.powerGenSB.ToString() + " / ";
				StringBuilderUtility.WriteKMG(this.powerGenSB, 8, num7, true);
				if (num2 == 1f || num6 == 0L)
				{
					str += this.powerGenSB.ToString().Trim();
				}
				else if (num2 < 0.1f)
				{
					str = this.noPowerColorPrefix + str + this.powerGenSB.ToString().Trim() + this.colorPostfix;
				}
				else
				{
					str = this.lowPowerColorPrefix + str + this.powerGenSB.ToString().Trim() + this.colorPostfix;
				}
				this.gammaDysonText.text = str;
			}
			this.cataGroup.alpha = (flag2 ? 1f : 0.3f);
			this.cataGroup.interactable = flag2;
			this.cataIcon.sprite = ((itemProto3 == null) ? null : itemProto3.iconSprite);
			// The catalyst icon shows only when the slot is unlocked and holds any points; the
			// same value is set again below after the alpha change.
			this.cataIcon.enabled = (flag2 && powerGeneratorComponent.catalystPoint > 0);
			Color color = this.cataIcon.color;
			// 3600 points make one catalyst item, so the icon is opaque only with at least one
			// whole item and faint for a part.
			color.a = ((powerGeneratorComponent.catalystPoint >= 3600) ? 1f : 0.25f);
			this.cataIcon.color = color;
			this.cataIcon.enabled = (flag2 && powerGeneratorComponent.catalystPoint > 0);
			this.cataUIButton.tips.itemId = ((itemProto3 == null) ? 0 : itemProto3.ID);
			// Whole items left, e.g. 9000 points shows 2; empty text at zero points.
			this.cataCountText.text = ((powerGeneratorComponent.catalystPoint > 0) ? (powerGeneratorComponent.catalystPoint / 3600).ToString() : string.Empty);
			this.cataSpeedText.text = (flag2 ? ((powerGeneratorComponent.catalystPoint > 0) ? "0.25 / min" : "0.00 / min") : StringTranslate.Translate("尚未解锁"));
			// The ring shows the part item left, e.g. 5400 points gives 1800/3600 = 0.5.
			this.cataCircleFg.fillAmount = (float)(powerGeneratorComponent.catalystPoint % 3600) / 3600f;
			this.cataButton.interactable = flag2;
			this.productIcon.sprite = ((itemProto2 == null) ? null : itemProto2.iconSprite);
			this.productIcon.enabled = (flag && itemProto2 != null);
			this.productUIButton.tips.itemId = ((itemProto2 == null) ? 0 : itemProto2.ID);
			this.productCountText.text = ((int)powerGeneratorComponent.productCount).ToString();
			// 20 or more product units counts as a backlog and replaces the rate text.
			if (powerGeneratorComponent.productCount >= 20f)
			{
				this.productSpeedText.text = StringTranslate.Translate("产物堆积");
				this.productSpeedText.color = this.powerColor2;
			}
			else
			{
				// Product units per minute: output per tick over the heat per unit, times 3600 (60
				// ticks per second, as the *60 wattage scaling implies, times 60 seconds).
				this.productSpeedText.text = ((double)powerGeneratorComponent.capacityCurrentTick / (double)powerGeneratorComponent.productHeat * 3600.0).ToString("0.00") + " / min";
				this.productSpeedText.color = this.powerColor0;
			}
			// The fractional part of productCount is the progress toward the next unit, e.g. 3.4
			// fills the ring to 0.4.
			this.productCircleFg.fillAmount = powerGeneratorComponent.productCount - (int)powerGeneratorComponent.productCount;
			this.productButton.interactable = (flag && itemProto2 != null);
		}
		else if (powerGeneratorComponent.useFuelPerTick > 0L)
		{
			this.group0.gameObject.SetActive(false);
			this.group1.gameObject.SetActive(false);
			this.group2.gameObject.SetActive(true);
			if (!this.powerNetworkDesc.active)
			{
				this.powerNetworkDesc._Open();
			}
			this.group4_gammainfo.gameObject.SetActive(false);
			this.group5_product.gameObject.SetActive(false);
			this.group6_elec.gameObject.SetActive(true);
			this.speedGroup.anchoredPosition = new Vector2(0f, this.speedGroup.anchoredPosition.y);
			this.elecGroup.anchoredPosition = new Vector2(-80f, this.speedGroup.anchoredPosition.y);
			this.needInventory = true;
			// Shows the no-fuel text only when no fuel is burning, no energy is left and the slot
			// is empty.
			if (powerGeneratorComponent.curFuelId == 0 && powerGeneratorComponent.fuelEnergy == 0L && powerGeneratorComponent.fuelId == 0)
			{
				this.fuelText2.text = StringTranslate.Translate("需要燃料");
			}
			else
			{
				// Conversion rate as generated over used energy per tick, e.g. 80 over 100 shows
				// 80%.
				this.fuelText2.text = StringTranslate.Translate("转化率") + (powerGeneratorComponent.genEnergyPerTick * 100f / (float)powerGeneratorComponent.useFuelPerTick).ToString("0.#") + "%";
			}
			ItemProto itemProto4 = LDB.items.Select(powerGeneratorComponent.fuelId);
			ItemProto itemProto5 = LDB.items.Select(powerGeneratorComponent.curFuelId);
			this.fuelIcon2.sprite = ((itemProto4 == null) ? null : itemProto4.iconSprite);
			this.fuelIcon2.enabled = (this.fuelIcon2.sprite != null);
			this.fuelUIButton2.tips.itemId = ((itemProto4 == null) ? 0 : itemProto4.ID);
			this.fuelCount2.text = powerGeneratorComponent.fuelCount.ToString("#");
			// The ring shows how much of the burning item's heat value is left; it stays empty
			// when no item is burning.
			float fillAmount = (itemProto5 == null) ? 0f : ((float)((double)powerGeneratorComponent.fuelEnergy / (double)itemProto5.HeatValue));
			this.fuelCircle2.fillAmount = fillAmount;
		}
		else
		{
			this._Close();
			return;
		}
		this.counter++;
	}

	private void OnGeneratorIdChange()
	{
		// Skips work while inactive; _OnOpen calls this again so the title is still set.
		if (!base.active)
		{
			return;
		}
		if (this.generatorId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		PowerGeneratorComponent powerGeneratorComponent = this.powerSystem.genPool[this.generatorId];
		if (powerGeneratorComponent.id != this.generatorId)
		{
			this._Close();
			return;
		}
		ItemProto itemProto = LDB.items.Select(this.factory.entityPool[powerGeneratorComponent.entityId].protoId);
		this.titleText.text = itemProto.name;
		// The first guess at needInventory, for fuel burners only; _OnUpdate replaces it each
		// frame.
		this.needInventory = (powerGeneratorComponent.useFuelPerTick > 0L);
		this.fuelUIButton1.tips.itemId = 0;
		this.fuelUIButton2.tips.itemId = 0;
		this.fluidUIButton.tips.itemId = 0;
		this.cataUIButton.tips.itemId = 0;
		this.productUIButton.tips.itemId = 0;
	}

	/// <summary>
	/// Puts the held item into the fuel slot or takes fuel out. It refills the same fuel up to 100,
	/// swaps in different fuel, or empties the slot into the empty hand, or into the package when
	/// shift or control is held.
	/// </summary>
	public void OnFuelButtonClick()
	{
		if (this.generatorId == 0 || this.factory == null)
		{
			return;
		}
		if (this.player == null)
		{
			return;
		}
		PowerGeneratorComponent powerGeneratorComponent = this.powerSystem.genPool[this.generatorId];
		if (powerGeneratorComponent.id != this.generatorId)
		{
			return;
		}
		if (powerGeneratorComponent.useFuelPerTick == 0L)
		{
			return;
		}
		// fuelNeeds maps the generator's fuel mask to the item ids it accepts; with no list, fuel
		// cannot be handled.
		int[] array = ItemProto.fuelNeeds[(int)powerGeneratorComponent.fuelMask];
		if (array == null)
		{
			return;
		}
		// A held item id with zero count is an empty leftover, so the hand is cleared and nothing
		// else happens.
		if (this.player.inhandItemId > 0 && this.player.inhandItemCount == 0)
		{
			this.player.SetHandItems(0, 0, 0);
			return;
		}
		if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0)
		{
			if (this.player.inhandItemId == 1000)
			{
				return;
			}
			bool flag = false;
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i] == this.player.inhandItemId)
				{
					flag = true;
					break;
				}
			}
			if (!flag)
			{
				UIRealtimeTip.Popup(StringTranslate.Translate("错误燃料"), true, 0);
				return;
			}
			// Same fuel or empty slot: adds up to the 100-item cap, e.g. 80 in the slot and 50 in
			// hand adds 20 and leaves 30 in hand.
			if (this.player.inhandItemId == powerGeneratorComponent.fuelId || powerGeneratorComponent.fuelId == 0)
			{
				int num = 100 - (int)powerGeneratorComponent.fuelCount;
				if (num < 0)
				{
					num = 0;
				}
				int num2 = ((int)this.player.inhandItemCount < num) ? ((int)this.player.inhandItemCount) : num;
				if (num2 <= 0)
				{
					UIRealtimeTip.Popup(StringTranslate.Translate("栏位已满"), true, 0);
					return;
				}
				if (powerGeneratorComponent.fuelId == 0)
				{
					this.powerSystem.genPool[this.generatorId].SetNewFuel((int)this.player.inhandItemId, (short)num2);
				}
				else
				{
					this.powerSystem.genPool[this.generatorId].fuelCount += (short)num2;
				}
				this.player.AddHandItemCount_Unsafe(-num2);
				if (this.player.inhandItemCount <= 0)
				{
					this.player.SetHandItemId_Unsafe(0);
					this.player.SetHandItemCount_Unsafe(0);
					return;
				}
			}
			else
			{
				if (this.player.inhandItemCount > 100)
				{
					UIRealtimeTip.Popup(StringTranslate.Translate("无法交换燃料"), true, 0);
					return;
				}
				this.powerSystem.genPool[this.generatorId].SetNewFuel((int)this.player.inhandItemId, (short)this.player.inhandItemCount);
				if (VFInput.shift || VFInput.control)
				{
					// The old fuel's id and count come from powerGeneratorComponent, read before
					// SetNewFuel; AddItemStacked returns how many fit, and any rest goes to the
					// hand.
					int num3 = this.player.package.AddItemStacked(powerGeneratorComponent.fuelId, (int)powerGeneratorComponent.fuelCount);
					if ((int)powerGeneratorComponent.fuelCount > num3)
					{
						this.player.SetHandItemId_Unsafe(powerGeneratorComponent.fuelId);
						this.player.SetHandItemCount_Unsafe((int)powerGeneratorComponent.fuelCount - num3);
					}
					else
					{
						this.player.SetHandItemId_Unsafe(0);
						this.player.SetHandItemCount_Unsafe(0);
					}
					UIItemup.Up(powerGeneratorComponent.fuelId, num3);
					return;
				}
				this.player.SetHandItemId_Unsafe(powerGeneratorComponent.fuelId);
				this.player.SetHandItemCount_Unsafe((int)powerGeneratorComponent.fuelCount);
				return;
			}
		}
		else if (this.player.inhandItemId == 0 && this.player.inhandItemCount == 0)
		{
			if (powerGeneratorComponent.fuelId == 0)
			{
				return;
			}
			this.powerSystem.genPool[this.generatorId].ClearFuel();
			if (VFInput.shift || VFInput.control)
			{
				int num4 = this.player.package.AddItemStacked(powerGeneratorComponent.fuelId, (int)powerGeneratorComponent.fuelCount);
				if ((int)powerGeneratorComponent.fuelCount > num4)
				{
					this.player.SetHandItemId_Unsafe(powerGeneratorComponent.fuelId);
					this.player.SetHandItemCount_Unsafe((int)powerGeneratorComponent.fuelCount - num4);
					UIRealtimeTip.Popup(StringTranslate.Translate("背包已满"), true, 0);
				}
				UIItemup.Up(powerGeneratorComponent.fuelId, num4);
				return;
			}
			this.player.SetHandItemId_Unsafe(powerGeneratorComponent.fuelId);
			this.player.SetHandItemCount_Unsafe((int)powerGeneratorComponent.fuelCount);
		}
	}

	/// <summary>
	/// Adds or removes catalyst in whole items, each worth 3600 points; only works while the
	/// catalyst exists and useIonLayer is set.
	/// </summary>
	public void OnCataButtonClick()
	{
		if (this.generatorId == 0 || this.factory == null)
		{
			return;
		}
		if (this.player == null)
		{
			return;
		}
		PowerGeneratorComponent powerGeneratorComponent = this.powerSystem.genPool[this.generatorId];
		if (powerGeneratorComponent.id != this.generatorId)
		{
			return;
		}
		int catalystId = (int)powerGeneratorComponent.catalystId;
		if (catalystId == 0)
		{
			return;
		}
		GameHistoryData history = GameMain.history;
		ItemProto itemProto = LDB.items.Select(catalystId);
		if (!history.useIonLayer)
		{
			return;
		}
		if (itemProto == null)
		{
			return;
		}
		// Slot capacity in items is the catalyst's stack size; num2 counts whole items stored,
		// e.g. 9000 points gives 2.
		int num = (int)itemProto.StackSize;
		int num2 = powerGeneratorComponent.catalystPoint / 3600;
		if (this.player.inhandItemId > 0 && this.player.inhandItemCount == 0)
		{
			this.player.SetHandItems(0, 0, 0);
			return;
		}
		if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0)
		{
			if ((int)this.player.inhandItemId != catalystId)
			{
				UIRealtimeTip.Popup(StringTranslate.Translate("只能放入") + itemProto.name, true, 0);
				return;
			}
			// Free space in items, clamped at zero; the smaller of this and the held count is
			// inserted.
			int num3 = num - num2;
			if (num3 < 0)
			{
				num3 = 0;
			}
			int num4 = (this.player.inhandItemCount < num3) ? ((int)this.player.inhandItemCount) : num3;
			if (num4 <= 0)
			{
				UIRealtimeTip.Popup(StringTranslate.Translate("栏位已满"), true, 0);
				return;
			}
			this.powerSystem.genPool[this.generatorId].catalystPoint += num4 * 3600;
			this.player.AddHandItemCount_Unsafe(-num4);
			if (this.player.inhandItemCount <= 0)
			{
				this.player.SetHandItemId_Unsafe(0);
				this.player.SetHandItemCount_Unsafe(0);
				return;
			}
		}
		else if (this.player.inhandItemId == 0 && this.player.inhandItemCount == 0)
		{
			if (num2 == 0)
			{
				return;
			}
			// Takes out only the whole items, e.g. 9000 points loses 7200 and keeps 1800 as the
			// part item.
			this.powerSystem.genPool[this.generatorId].catalystPoint -= num2 * 3600;
			if (VFInput.shift || VFInput.control)
			{
				int num5 = this.player.package.AddItemStacked(catalystId, num2);
				if (num5 < num2)
				{
					this.player.SetHandItemId_Unsafe(catalystId);
					this.player.SetHandItemCount_Unsafe(num2 - num5);
					UIRealtimeTip.Popup(StringTranslate.Translate("背包已满"), true, 0);
				}
				UIItemup.Up(catalystId, num5);
				return;
			}
			this.player.SetHandItemId_Unsafe(catalystId);
			this.player.SetHandItemCount_Unsafe(num2);
		}
	}

	/// <summary>
	/// Only takes products out; any held item is refused, and the whole product count goes to the
	/// package or the hand.
	/// </summary>
	public void OnProductButtonClick()
	{
		if (this.generatorId == 0 || this.factory == null)
		{
			return;
		}
		if (this.player == null)
		{
			return;
		}
		PowerGeneratorComponent powerGeneratorComponent = this.powerSystem.genPool[this.generatorId];
		if (powerGeneratorComponent.id != this.generatorId)
		{
			return;
		}
		int productId = powerGeneratorComponent.productId;
		if (productId == 0)
		{
			return;
		}
		ItemProto itemProto = LDB.items.Select(productId);
		if (itemProto == null)
		{
			return;
		}
		GameHistoryData history = GameMain.history;
		if (!history.ItemUnlocked(productId))
		{
			return;
		}
		int num = (int)powerGeneratorComponent.productCount;
		// A held id with zero count is cleared after the tip, the same as an empty hand.
		if (this.player.inhandItemId > 0 && this.player.inhandItemCount == 0)
		{
			UIRealtimeTip.Popup(StringTranslate.Translate("不能手动放入物品"), true, 0);
			this.player.SetHandItems(0, 0, 0);
			return;
		}
		if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0)
		{
			UIRealtimeTip.Popup(StringTranslate.Translate("不能手动放入物品"), true, 0);
			return;
		}
		if (this.player.inhandItemId == 0 && this.player.inhandItemCount == 0)
		{
			if (num == 0)
			{
				return;
			}
			// Takes only the integer part, so the fractional progress stays in productCount.
			this.powerSystem.genPool[this.generatorId].productCount -= num;
			if (VFInput.shift || VFInput.control)
			{
				int num2 = this.player.package.AddItemStacked(productId, num);
				if (num2 < num)
				{
					this.player.SetHandItemId_Unsafe(productId);
					this.player.SetHandItemCount_Unsafe(num - num2);
					UIRealtimeTip.Popup(StringTranslate.Translate("背包已满"), true, 0);
				}
				UIItemup.Up(productId, num2);
				return;
			}
			this.player.SetHandItemId_Unsafe(productId);
			this.player.SetHandItemCount_Unsafe(num);
		}
	}

	/// <summary>
	/// Transfer requests go to the fuel and catalyst handlers in that order, and both read the
	/// current hand; the item id and count passed in are ignored.
	/// </summary>
	private void OnPlayerIntendToTransferItems(int _itemId, int _itemCount)
	{
		this.OnFuelButtonClick();
		this.OnCataButtonClick();
	}

	/// <summary>
	/// Switches the receiver back to power mode: moves the whole products into the package (the
	/// rest to the hand), then clears the product id and count, fractional part included.
	/// </summary>
	private void OnGammaMode1Click(int obj)
	{
		if (this.generatorId == 0 || this.factory == null)
		{
			return;
		}
		if (this.player == null)
		{
			return;
		}
		PowerGeneratorComponent powerGeneratorComponent = this.powerSystem.genPool[this.generatorId];
		if (powerGeneratorComponent.id != this.generatorId)
		{
			return;
		}
		int productId = powerGeneratorComponent.productId;
		int num = (int)powerGeneratorComponent.productCount;
		if (productId != 0 && num > 0)
		{
			int num2 = this.player.package.AddItemStacked(productId, num);
			if (num2 < num)
			{
				this.player.SetHandItemId_Unsafe(productId);
				this.player.SetHandItemCount_Unsafe(num - num2);
				UIRealtimeTip.Popup(StringTranslate.Translate("背包已满"), true, 0);
			}
			UIItemup.Up(productId, num2);
		}
		this.powerSystem.genPool[this.generatorId].productId = 0;
		this.powerSystem.genPool[this.generatorId].productCount = 0f;
	}

	/// <summary>
	/// Selects product mode only when the receiver's product is unlocked; otherwise it resets the
	/// receiver to power mode.
	/// </summary>
	private void OnGammaMode2Click(int obj)
	{
		if (this.generatorId == 0 || this.factory == null)
		{
			return;
		}
		if (this.player == null)
		{
			return;
		}
		PowerGeneratorComponent powerGeneratorComponent = this.powerSystem.genPool[this.generatorId];
		if (powerGeneratorComponent.id != this.generatorId)
		{
			return;
		}
		ItemProto itemProto = LDB.items.Select(this.factory.entityPool[powerGeneratorComponent.entityId].protoId);
		if (itemProto == null)
		{
			return;
		}
		GameHistoryData history = GameMain.history;
		ItemProto itemProto2 = LDB.items.Select(itemProto.prefabDesc.powerProductId);
		bool flag = itemProto2 != null && history.ItemUnlocked(itemProto.prefabDesc.powerProductId);
		if (!flag)
		{
			this.powerSystem.genPool[this.generatorId].productId = 0;
			return;
		}
		this.powerSystem.genPool[this.generatorId].productId = itemProto.prefabDesc.powerProductId;
	}
}
