/*
 * Shows one miner on the local planet, selected by minerId: its product, vein coverage, output
 * rate, cycle progress, power supply and work state, next to the player's inventory grid. _OnOpen
 * binds the local factory's systems and the main player, and _OnClose releases them and clears the
 * player's inspect target if it points at this miner. Each frame, _OnUpdate reads the miner's pool
 * entry and closes the window once the id is 0, no factory is bound, or the slot holds a different
 * id. Clicking the product icon moves the miner's stored output into the player's package.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIMinerWindow : ManualBehaviour
{
	[SerializeField]
	private RectTransform windowTrans;

	[SerializeField]
	private Text titleText;

	[SerializeField]
	private Image powerIcon;

	[SerializeField]
	private Text powerText;

	[SerializeField]
	private Text stateText;

	[SerializeField]
	private Text coverText;

	[SerializeField]
	private Image productIcon;

	[SerializeField]
	private Image progressCircle;

	[SerializeField]
	private Text productCountText;

	[SerializeField]
	private UIButton productIconButton;

	[SerializeField]
	private RectTransform speedGroup;

	[SerializeField]
	private Image[] speedArrows;

	[SerializeField]
	private Text speedText;

	[SerializeField]
	private RectTransform veinGroup;

	[SerializeField]
	private Image veinIcon;

	[SerializeField]
	private Text veinAmountText;

	[SerializeField]
	private UIStorageGrid playerInventory;

	[Header("Colors & Settings")]
	[SerializeField]
	private Color powerNormalColor;

	[SerializeField]
	private Color powerLowColor;

	[SerializeField]
	private Color powerNormalIconColor;

	[SerializeField]
	private Color powerLowIconColor;

	[SerializeField]
	private Color powerOffColor;

	[SerializeField]
	private Color idleColor;

	[SerializeField]
	private Color workNormalColor;

	[SerializeField]
	private Color workStoppedColor;

	[SerializeField]
	private Color marqueeOnColor;

	[SerializeField]
	private Color marqueeOffColor;

	private int _minerId;

	public PlanetFactory factory;

	public FactorySystem factorySystem;

	public PowerSystem powerSystem;

	public Player player;

	private StringBuilder veinAmountSB;

	private StringBuilder powerServedSB;

	/// <summary>
	/// Every assignment, even of the same id, revalidates the miner and refreshes the title.
	/// </summary>
	public int minerId {
		get {
			return _minerId;
		}
		set {
			_minerId = value;
			OnMinerIdChange();
		}
	}

	protected override void _OnCreate()
	{
		playerInventory._Create();
	}

	protected override void _OnDestroy()
	{
		playerInventory._Destroy();
	}

	protected override bool _OnInit()
	{
		veinAmountSB = new StringBuilder("         ", 10);
		// The power text builder has room for a power value and a percentage, which _OnUpdate
		// writes into it each frame.
		powerServedSB = new StringBuilder("         W     %", 20);
		return true;
	}

	protected override void _OnFree()
	{
	}

	protected override void _OnRegEvent()
	{
		productIconButton.button.onClick.AddListener(OnProductIconClick);
	}

	protected override void _OnUnregEvent()
	{
		productIconButton.button.onClick.RemoveListener(OnProductIconClick);
	}

	protected override void _OnOpen()
	{
		// Without a local planet factory nothing is bound, and the first update or id change
		// closes the window.
		if(GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
		{
			factory = GameMain.localPlanet.factory;
			factorySystem = factory.factorySystem;
			powerSystem = factory.powerSystem;
			player = GameMain.mainPlayer;
			playerInventory._Init(player.package);
			playerInventory._Open();
			OnMinerIdChange();
		}
		transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
		if(minerId != 0)
		{
			PlayerAction_Inspect actionInspect = player.controller.actionInspect;
			// The player's inspect target is cleared only when it is an entity (type 0) whose
			// miner is the one shown here.
			if(actionInspect.inspectId > 0 && actionInspect.inspectType == 0 && factory.entityPool[actionInspect.inspectId].minerId == minerId)
			{
				actionInspect.InspectNothing();
			}
		}
		playerInventory._Close();
		playerInventory._Free();
		// Assigning the field bypasses the setter, so OnMinerIdChange and its _Close call are not
		// triggered while closing.
		_minerId = 0;
		factory = null;
		factorySystem = null;
		powerSystem = null;
		player = null;
	}

	private void OnMinerIdChange()
	{
		// An id set while the window is inactive is only stored. _OnOpen calls this again once the
		// factory is bound.
		if(!active)
		{
			return;
		}
		if(minerId == 0 || factory == null)
		{
			_Close();
			return;
		}
		MinerComponent minerComponent = factorySystem.minerPool[minerId];
		// A pool slot whose id differs from minerId no longer holds this miner.
		if(minerComponent.id != minerId)
		{
			_Close();
			return;
		}
		ItemProto itemProto = LDB.items.Select(factory.entityPool[minerComponent.entityId].protoId);
		titleText.text = itemProto.name;
	}

	protected override void _OnUpdate()
	{
		if(minerId == 0 || factory == null)
		{
			_Close();
			return;
		}
		MinerComponent minerComponent = factorySystem.minerPool[minerId];
		if(minerComponent.id != minerId)
		{
			_Close();
		}
		else
		{
			// Window height grows by 50 per inventory row on top of 220, so 4 rows give 420.
			windowTrans.sizeDelta = new Vector2(windowTrans.sizeDelta.x, playerInventory.rowCount * 50 + 220);
			VeinData[] veinPool = factory.veinPool;
			// num is the current vein's id, or 0 when the miner covers no veins.
			int num = ((minerComponent.veinCount == 0) ? 0 : minerComponent.veins[minerComponent.currentVeinIndex]);
			int num2 = minerComponent.productId;
			if(num2 == 0)
			{
				// With no product yet, the current vein's product is shown. Water miners always
				// use their own product id.
				num2 = veinPool[num].productId;
			}
			if(minerComponent.type == EMinerType.Water)
			{
				num2 = minerComponent.productId;
			}
			ItemProto itemProto = LDB.items.Select(num2);
			if(num2 != 0)
			{
				productIcon.sprite = ((itemProto == null) ? null : itemProto.iconSprite);
				productIcon.enabled = true;
				productIconButton.tips.itemId = num2;
				productIconButton.tips.corner = 2;
				productIconButton.tips.delay = 0.2f;
			}
			else
			{
				productIcon.sprite = null;
				productIcon.enabled = false;
				productIconButton.tips.itemId = 0;
			}
			// The count is shown and the icon can be clicked only when both the product id and the
			// count are positive.
			if(minerComponent.productId > 0 && minerComponent.productCount > 0)
			{
				productIconButton.button.interactable = true;
				productCountText.text = minerComponent.productCount.ToString();
			}
			else
			{
				productIconButton.button.interactable = false;
				productCountText.text = string.Empty;
			}
			// Vein and oil miners get their vein icon in the per-type blocks below. Here only
			// water and other types set it.
			if(minerComponent.type == EMinerType.Vein)
			{
			}
			else if(minerComponent.type != EMinerType.Oil)
			{
				if(minerComponent.type == EMinerType.Water)
				{
					ItemProto itemProto2 = LDB.items.Select(factory.planet.waterItemId);
					if(itemProto2 != null)
					{
						veinIcon.sprite = itemProto2.iconSprite;
					}
					else
					{
						veinIcon.sprite = null;
					}
				}
				else
				{
					veinIcon.sprite = null;
				}
			}
			if(minerComponent.type == EMinerType.Vein)
			{
				coverText.text = "覆盖矿".Translate() + minerComponent.veinCount + "个矿脉".Translate();
				if(num == 0)
				{
					speedGroup.gameObject.SetActive(false);
					veinGroup.gameObject.SetActive(false);
					veinAmountText.text = string.Empty;
					speedText.text = string.Empty;
				}
				else
				{
					speedGroup.gameObject.SetActive(true);
					veinGroup.gameObject.SetActive(true);
					VeinData veinData = veinPool[num];
					VeinProto veinProto = LDB.veins.Select((int)veinData.type);
					if(veinProto != null)
					{
						veinIcon.sprite = veinProto.iconSprite;
						veinIcon.color = new Color32(150, 150, 150, 255);
					}
					else
					{
						veinIcon.sprite = null;
						veinIcon.color = new Color32(0, 0, 0, 0);
					}
					// Only veins of the same type as the current one are summed. For example, two
					// matching veins holding 500 and 700 show 1200.
					long num3 = 0L;
					for(int i = 0; i < minerComponent.veinCount; i++)
					{
						int num4 = minerComponent.veins[i];
						if(veinPool[num4].type == veinData.type)
						{
							num3 += veinPool[num4].amount;
						}
					}
					StringBuilderUtility.WriteKMG(veinAmountSB, 8, num3, false);
					veinAmountText.text = veinAmountSB.ToString();
				}
			}
			else if(minerComponent.type == EMinerType.Oil)
			{
				coverText.text = string.Empty;
				if(num == 0)
				{
					speedGroup.gameObject.SetActive(false);
					veinGroup.gameObject.SetActive(false);
					veinAmountText.text = string.Empty;
					speedText.text = string.Empty;
				}
				else
				{
					speedGroup.gameObject.SetActive(true);
					veinGroup.gameObject.SetActive(true);
					VeinData veinData2 = veinPool[num];
					VeinProto veinProto2 = LDB.veins.Select((int)veinData2.type);
					if(veinProto2 != null)
					{
						veinIcon.sprite = veinProto2.iconSprite;
						veinIcon.color = new Color32(150, 150, 150, 255);
					}
					else
					{
						veinIcon.sprite = null;
						veinIcon.color = new Color32(0, 0, 0, 0);
					}
					// The oil rate shown is the vein's amount scaled by oilSpeedMultiplier, per
					// second, with two decimals.
					veinAmountText.text = (veinData2.amount * VeinData.oilSpeedMultiplier).ToString("0.00") + "/s";
				}
			}
			else if(minerComponent.type == EMinerType.Water)
			{
				coverText.text = string.Empty;
				speedGroup.gameObject.SetActive(true);
				veinGroup.gameObject.SetActive(true);
				veinIcon.color = new Color32(150, 150, 150, 255);
				veinAmountText.text = string.Empty;
			}
			PowerConsumerComponent powerConsumerComponent = powerSystem.consumerPool[minerComponent.pcId];
			int networkId = powerConsumerComponent.networkId;
			PowerNetwork powerNetwork = powerSystem.netPool[networkId];
			// The supply ratio is 0 when the consumer has no network (id 0) or the network entry
			// is missing.
			float num5 = ((powerNetwork != null && networkId > 0) ? ((float)powerNetwork.consumerRatio) : 0f);
			// For example, a period of 600000 gives num6 = 1 and 60 per minute. With speed 10000,
			// ratio 1, scale 1 and 3 veins, num8 is 3, so the text reads 180.0.
			float num6 = (float)((double)minerComponent.period / 600000.0);
			float num7 = 60f / num6;
			float num8 = (float)(0.0001 * (double)minerComponent.speed * (double)num5 * GameMain.history.miningSpeedScale);
			if(minerComponent.type == EMinerType.Vein)
			{
				num8 *= (float)minerComponent.veinCount;
			}
			else if(minerComponent.type == EMinerType.Oil)
			{
				num8 *= (float)((double)veinPool[num].amount * VeinData.oilSpeedMultiplier);
			}
			// Idle or lower states show a rate of 0.
			if(minerComponent.workstate <= EWorkState.Idle)
			{
				num8 = 0f;
			}
			num7 *= num8;
			speedText.text = num7.ToString("0.0") + "每分钟".Translate();
			float num9 = Mathf.Clamp01((float)((double)minerComponent.time / (double)minerComponent.period));
			progressCircle.fillAmount = num9;
			// The arrow index advances with cycle progress. With 4 arrows, 0.6 gives index 2, and
			// the 0.999 factor keeps full progress at 3 instead of 4.
			int num10 = (int)(num9 * 0.999f * speedArrows.Length) % speedArrows.Length;
			for(int j = 0; j < speedArrows.Length; j++)
			{
				// An arrow is lit only while the miner works and the supply ratio is above 0.1.
				speedArrows[j].color = ((j == num10 && minerComponent.workstate > EWorkState.Idle && !(num5 <= 0.1f)) ? marqueeOnColor : marqueeOffColor);
			}
			// Served power is the required energy times 60, scaled by the ratio. For example, 5000
			// at a ratio of 0.5 gives 150000, followed by the percentage 50.
			double num11 = powerConsumerComponent.requiredEnergy * 60.0;
			long num12 = (long)(num11 * (double)num5);
			StringBuilderUtility.WriteKMG(powerServedSB, 8, num12, false);
			StringBuilderUtility.WriteUInt(powerServedSB, 12, 3, (uint)(num5 * 100f), 1, ' ');
			// There are three tiers: a ratio of exactly 1 is normal, above 0.1 is low, and
			// anything else shows the unpowered text.
			if(num5 == 1f)
			{
				powerText.text = powerServedSB.ToString();
				powerIcon.color = powerNormalIconColor;
				powerText.color = powerNormalColor;
			}
			else if(num5 > 0.1f)
			{
				powerText.text = powerServedSB.ToString();
				powerIcon.color = powerLowIconColor;
				powerText.color = powerLowColor;
			}
			else
			{
				powerText.text = "未供电".Translate();
				powerIcon.color = Color.clear;
				powerText.color = powerOffColor;
			}
			switch(minerComponent.workstate)
			{
			case EWorkState.Idle:
				stateText.text = "无矿物".Translate();
				stateText.color = idleColor;
				break;
			case EWorkState.Lack:
				stateText.text = "缺少原材料".Translate();
				stateText.color = workStoppedColor;
				break;
			case EWorkState.Full:
				stateText.text = "产物堆积".Translate();
				stateText.color = workStoppedColor;
				break;
			// Running and outputting states reuse the power tiers, so a working miner with poor
			// supply is reported by its power level.
			case EWorkState.Running:
			case EWorkState.Outputing:
				if(num5 == 1f)
				{
					stateText.text = "正常运转".Translate();
					stateText.color = workNormalColor;
				}
				else if(num5 > 0.1f)
				{
					stateText.text = "电力不足".Translate();
					stateText.color = powerLowColor;
				}
				else
				{
					stateText.text = "停止运转".Translate();
					stateText.color = powerOffColor;
				}
				break;
			}
		}
	}

	private void OnProductIconClick()
	{
		if(minerId == 0 || factory == null)
		{
			return;
		}
		MinerComponent minerComponent = factorySystem.minerPool[minerId];
		if(minerComponent.id == minerId && minerComponent.productId != 0 && minerComponent.productCount != 0)
		{
			// Taking products is refused while the player holds an item in hand.
			if(player.inhandItemId > 0)
			{
				UIRealtimeTip.Popup("不能手动放入物品".Translate(), true, 0);
				return;
			}
			// AddItemStacked returns how many were added, and only that many are taken from the
			// pool entry. Any that did not fit stay in the miner, and a notice is shown.
			int num = player.package.AddItemStacked(minerComponent.productId, minerComponent.productCount);
			factorySystem.minerPool[minerId].productCount -= num;
			if(num != minerComponent.productCount)
			{
				UIRealtimeTip.Popup("无法添加物品".Translate(), true, 0);
			}
			// Once the stored count reaches 0 or below, the product id is cleared too, so the icon
			// stops offering a pickup.
			if(factorySystem.minerPool[minerId].productCount <= 0)
			{
				factorySystem.minerPool[minerId].productCount = 0;
				factorySystem.minerPool[minerId].productId = 0;
			}
			UIItemup.Up(minerComponent.productId, num);
		}
	}
}
