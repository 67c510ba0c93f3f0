/*
 * Drives an inspection window for one entry in the local factory's fractionatePool and redraws it
 * every frame from that entry. The display covers power supply, a row of arrows, input and output
 * counts with their two probabilities, and a status line. Both output buttons share
 * OnProductUIButtonClick, which moves items between the player's hand or package and the entry's
 * productCurrCount or oriProductCurrCount. _OnOpen binds the factory, power system and player and
 * subscribes the buttons; _OnClose undoes this and resets marqueeIndex, the only per-frame state
 * kept besides the id. The window closes itself whenever the id is 0, no factory is bound, or the
 * pool entry's id stops matching.
 */
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIFractionateWindow : ManualBehaviour
{
	/// <summary>
	/// The setter runs OnFractionateIdChange only when the value actually changes.
	/// </summary>
	public int fractionateId
	{
		get
		{
			return this._fractionateId;
		}
		set
		{
			if (this._fractionateId != value)
			{
				this._fractionateId = value;
				this.OnFractionateIdChange();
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
		this.powerServedSB = new StringBuilder("         W     %", 20);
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
			this.factorySystem = this.factory.factorySystem;
			this.powerSystem = this.factory.powerSystem;
			this.player = GameMain.mainPlayer;
			// If the slot no longer holds this id, the method returns without subscribing the
			// buttons, and the next _OnUpdate closes the window.
			FractionateComponent fractionateComponent = this.factorySystem.fractionatePool[this.fractionateId];
			if (fractionateComponent.id != this.fractionateId)
			{
				return;
			}
			// Each button carries one item id in data; the shared click handler tells the two
			// apart by comparing its itemId argument with product and need.
			this.productButton.data = fractionateComponent.product;
			this.oriProductButton.data = fractionateComponent.need;
			this.productButton.onClick += this.OnProductUIButtonClick;
			this.oriProductButton.onClick += this.OnProductUIButtonClick;
			this.OnFractionateIdChange();
		}
		else
		{
			base._Close();
			return;
		}
		base.transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
		if (this.fractionateId != 0)
		{
			PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
			if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity && this.factory.entityPool[actionInspect.inspectId].fractionateId == this.fractionateId)
			{
				actionInspect.InspectNothing();
			}
		}
		// Goes through the setter, so a nonzero id runs OnFractionateIdChange once more before the
		// references below are cleared.
		this.fractionateId = 0;
		this.factory = null;
		this.factorySystem = null;
		this.powerSystem = null;
		this.player = null;
		this.marqueeIndex = 0;
		this.productButton.onClick -= this.OnProductUIButtonClick;
		this.oriProductButton.onClick -= this.OnProductUIButtonClick;
	}

	protected override void _OnUpdate()
	{
		if (this.fractionateId == 0 || this.factory == null)
		{
			base._Close();
			return;
		}
		FractionateComponent fractionateComponent = this.factorySystem.fractionatePool[this.fractionateId];
		if (fractionateComponent.id != this.fractionateId)
		{
			base._Close();
			return;
		}
		PowerConsumerComponent powerConsumerComponent = this.powerSystem.consumerPool[fractionateComponent.pcId];
		int networkId = powerConsumerComponent.networkId;
		PowerNetwork powerNetwork = this.powerSystem.netPool[networkId];
		// The served ratio is 0 without a network; otherwise it is the network's consumerRatio,
		// and the same 1 and 0.1 thresholds as the text below decide the colours.
		float num = (powerNetwork != null && networkId > 0) ? ((float)powerNetwork.consumerRatio) : 0f;
		double num2 = powerConsumerComponent.requiredEnergy * 60.0;
		long num3 = (long)(num2 * (double)num);
		StringBuilderUtility.WriteKMG(this.powerServedSB, 8, num3, false);
		StringBuilderUtility.WriteUInt(this.powerServedSB, 12, 3, (uint)(num * 100f), 1, ' ');
		if (num == 1f)
		{
			this.powerText.text = this.powerServedSB.ToString();
			this.powerIcon.color = this.powerNormalIconColor;
			this.powerText.color = this.powerNormalColor;
		}
		else if (num > 0.1f)
		{
			this.powerText.text = this.powerServedSB.ToString();
			this.powerIcon.color = this.powerLowIconColor;
			this.powerText.color = this.powerLowColor;
		}
		else
		{
			this.powerText.text = "未供电".Translate();
			this.powerIcon.color = Color.clear;
			this.powerText.color = this.powerOffColor;
		}
		// progress is scaled by 10000 into a 0–1 fraction.
		float num4 = Mathf.Clamp01((float)fractionateComponent.progress / 10000f);
		// num5 is half the arrow count, rounded down; with 8 arrows it is 4. The first half is
		// used when fractionateSuccess is set, the second half otherwise.
		int num5 = (int)((float)this.speedArrows.Length * 0.5f);
		// At half the input capacity or more, a whole half of the row is lit instead of a single
		// moving arrow. Every arrow is lit only while the entry is working and the ratio is above
		// 0.1.
		if (fractionateComponent.needCurrCount >= fractionateComponent.needMaxCount * 0.5f)
		{
			if (fractionateComponent.fractionateSuccess)
			{
				this.marqueeIndex = num5;
				for (int i = 0; i < this.speedArrows.Length; i++)
				{
					this.speedArrows[i].color = ((i < num5 && fractionateComponent.isWorking && num > 0.1f) ? this.marqueeOnColor : this.marqueeOffColor);
				}
			}
			else
			{
				for (int j = 0; j < this.speedArrows.Length; j++)
				{
					this.speedArrows[j].color = ((j >= num5 && fractionateComponent.isWorking && num > 0.1f) ? this.marqueeOnColor : this.marqueeOffColor);
				}
			}
		}
		else
		{
			int num6 = 0;
			if (fractionateComponent.fractionateSuccess)
			{
				this.marqueeIndex = num5;
				// A single arrow in the first half tracks progress. Example with num5 4: progress
				// 5000 gives 0.5 × 0.999 × 4 = 1.998, so arrow 1. The 0.999 makes full progress
				// land on arrow 3 rather than wrapping to 0.
				num6 = (int)(num4 * 0.999f * (float)num5) % num5;
			}
			else
			{
				// 0 marks an unset marquee; it is reset to 0 on close and on id change, and starts
				// at the first index of the second half.
				if (this.marqueeIndex == 0)
				{
					this.marqueeIndex = num5;
				}
				if (fractionateComponent.nextMarquee)
				{
					// Each nextMarquee step advances through indices num5 to 2·num5−1 and wraps;
					// with num5 4 that is 4, 5, 6, 7, then back to 4.
					if (this.marqueeIndex == num5 * 2 - 1)
					{
						this.marqueeIndex = num5;
					}
					else
					{
						this.marqueeIndex++;
					}
				}
				num6 = this.marqueeIndex;
			}
			for (int k = 0; k < this.speedArrows.Length; k++)
			{
				this.speedArrows[k].color = ((k == num6 && fractionateComponent.isWorking && num > 0.1f) ? this.marqueeOnColor : this.marqueeOffColor);
			}
		}
		// These prototypes are only dereferenced inside the need > 0 branch.
		ItemProto itemProto = LDB.items.Select(fractionateComponent.need);
		ItemProto itemProto2 = LDB.items.Select(fractionateComponent.product);
		// With no input item set, every count, icon, probability, box and arrow is hidden and only
		// the reminder text is shown.
		if (fractionateComponent.need > 0)
		{
			this.needIcon.enabled = true;
			this.productIcon.enabled = true;
			this.oriProductIcon.enabled = true;
			this.needCountText.enabled = true;
			this.productCountText.enabled = true;
			this.oriProductCountText.enabled = true;
			this.productProbText.enabled = true;
			this.oriProductProbText.enabled = true;
			this.sepLine0.enabled = true;
			this.sepLine1.enabled = true;
			this.productBox.SetActive(true);
			this.oriProductBox.SetActive(true);
			this.remindText.enabled = false;
			for (int l = 0; l < this.speedArrows.Length; l++)
			{
				this.speedArrows[l].enabled = true;
			}
			this.needIcon.sprite = itemProto.iconSprite;
			this.productIcon.sprite = itemProto2.iconSprite;
			this.oriProductIcon.sprite = itemProto.iconSprite;
			this.needCountText.text = fractionateComponent.needCurrCount.ToString();
			this.productCountText.text = fractionateComponent.productCurrCount.ToString();
			this.oriProductCountText.text = fractionateComponent.oriProductCurrCount.ToString();
			float num7 = fractionateComponent.produceProb * 100f;
			this.productProbText.text = num7.ToString() + "%";
			// The original-product probability is the remainder: produceProb 0.5 shows 50% and
			// 50%.
			this.oriProductProbText.text = (100f - num7).ToString() + "%";
		}
		else
		{
			this.needIcon.enabled = false;
			this.productIcon.enabled = false;
			this.oriProductIcon.enabled = false;
			this.needCountText.enabled = false;
			this.productCountText.enabled = false;
			this.oriProductCountText.enabled = false;
			this.productProbText.enabled = false;
			this.oriProductProbText.enabled = false;
			this.sepLine0.enabled = false;
			this.sepLine1.enabled = false;
			this.productBox.SetActive(false);
			this.oriProductBox.SetActive(false);
			this.remindText.enabled = true;
			for (int m = 0; m < this.speedArrows.Length; m++)
			{
				this.speedArrows[m].enabled = false;
			}
		}
		// When working but needCurrCount is 0, no branch runs and the status text keeps whatever
		// the previous frame set.
		if (fractionateComponent.isWorking)
		{
			if (fractionateComponent.needCurrCount > 0)
			{
				if (num == 1f)
				{
					this.stateText.text = "正常运转".Translate();
					this.stateText.color = this.workNormalColor;
					return;
				}
				if (num > 0.1f)
				{
					this.stateText.text = "电力不足".Translate();
					this.stateText.color = this.powerLowColor;
					return;
				}
				this.stateText.text = "停止运转".Translate();
				this.stateText.color = this.powerOffColor;
				return;
			}
		}
		else
		{
			// A full product slot or a full original-product slot counts as output piled up; this
			// takes priority over missing input.
			if (fractionateComponent.productCurrCount >= fractionateComponent.productMaxCount || fractionateComponent.oriProductCurrCount >= fractionateComponent.oriProductMaxCount)
			{
				this.stateText.text = "产物堆积".Translate();
				this.stateText.color = this.workStoppedColor;
				return;
			}
			if (fractionateComponent.need > 0)
			{
				this.stateText.text = "缺少原材料".Translate();
				this.stateText.color = this.workStoppedColor;
				return;
			}
			this.stateText.text = "待机".Translate();
			this.stateText.color = this.idleColor;
		}
	}

	/// <summary>
	/// Handles clicks on either output slot. A hand holding an item id with zero count is simply
	/// cleared. A hand holding items deposits them into the matching slot. An empty hand takes that
	/// slot's whole stack. A hand with id 0 but a nonzero count matches no branch and nothing
	/// happens.
	/// </summary>
	public void OnProductUIButtonClick(int itemId)
	{
		if (this.fractionateId == 0 || this.factory == null || this.player == null)
		{
			return;
		}
		FractionateComponent fractionateComponent = this.factorySystem.fractionatePool[this.fractionateId];
		if (fractionateComponent.id != this.fractionateId)
		{
			return;
		}
		if (this.player.inhandItemId > 0 && this.player.inhandItemCount == 0)
		{
			this.player.SetHandItems(0, 0, 0);
			return;
		}
		if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0)
		{
			// Only the same item as the clicked slot can be deposited.
			if (this.player.inhandItemId != itemId)
			{
				return;
			}
			int num = 0;
			if (itemId == fractionateComponent.product)
			{
				// Clicking the need item fills the original-product slot, so need and oriProduct
				// share a slot. Free space is max minus current, clamped at 0 below.
				num = fractionateComponent.productMaxCount - fractionateComponent.productCurrCount;
			}
			else if (itemId == fractionateComponent.need)
			{
				num = fractionateComponent.oriProductMaxCount - fractionateComponent.oriProductCurrCount;
			}
			if (num < 0)
			{
				num = 0;
			}
			// Moves the smaller of hand count and free space. Example: productMaxCount 20,
			// productCurrCount 15 and 10 in hand moves 5 and leaves 5 in hand.
			int num2 = (this.player.inhandItemCount < num) ? this.player.inhandItemCount : num;
			if (num2 <= 0)
			{
				UIRealtimeTip.Popup("栏位已满".Translate(), true, 0);
				return;
			}
			if (itemId == fractionateComponent.product)
			{
				this.factorySystem.fractionatePool[this.fractionateId].productCurrCount = fractionateComponent.productCurrCount + num2;
			}
			else if (itemId == fractionateComponent.need)
			{
				this.factorySystem.fractionatePool[this.fractionateId].oriProductCurrCount = fractionateComponent.oriProductCurrCount + num2;
			}
			this.player.AddHandItemCount_Unsafe(-num2);
			if (this.player.inhandItemCount <= 0)
			{
				this.player.SetHandItemId_Unsafe(0);
				this.player.SetHandItemCount_Unsafe(0);
				return;
			}
		}
		else if (this.player.inhandItemId == 0 && this.player.inhandItemCount == 0)
		{
			// Any item other than product reads the original-product count.
			int num3 = (itemId == fractionateComponent.product) ? fractionateComponent.productCurrCount : fractionateComponent.oriProductCurrCount;
			if (num3 == 0)
			{
				return;
			}
			// With Control or Shift held, the stack goes to the package. The code treats the
			// returned value as the amount that fit, puts the rest into the hand, and shows the
			// package-full tip.
			if (VFInput.control || VFInput.shift)
			{
				int num4 = this.player.package.AddItemStacked(itemId, num3);
				if (num4 < num3)
				{
					this.player.SetHandItemId_Unsafe(itemId);
					this.player.SetHandItemCount_Unsafe(num3 - num4);
					UIRealtimeTip.Popup("背包已满".Translate(), true, 0);
				}
				UIItemup.Up(itemId, num4);
			}
			else
			{
				this.player.SetHandItemId_Unsafe(itemId);
				this.player.SetHandItemCount_Unsafe(num3);
			}
			// The slot is emptied in both branches, because its whole content went to the hand,
			// the package, or both.
			if (itemId == fractionateComponent.product)
			{
				this.factorySystem.fractionatePool[this.fractionateId].productCurrCount = 0;
				return;
			}
			if (itemId == fractionateComponent.need)
			{
				this.factorySystem.fractionatePool[this.fractionateId].oriProductCurrCount = 0;
			}
		}
	}

	/// <summary>
	/// Also runs from the setter and from _OnOpen; it only validates the id, resets the marquee and
	/// sets the title from the owning entity's item prototype.
	/// </summary>
	public void OnFractionateIdChange()
	{
		if (!this.active)
		{
			return;
		}
		if (this.fractionateId == 0 || this.factory == null)
		{
			base._Close();
			return;
		}
		FractionateComponent fractionateComponent = this.factorySystem.fractionatePool[this.fractionateId];
		if (fractionateComponent.id != this.fractionateId)
		{
			base._Close();
			return;
		}
		this.marqueeIndex = 0;
		ItemProto itemProto = LDB.items.Select((int)this.factory.entityPool[fractionateComponent.entityId].protoId);
		this.titleText.text = itemProto.name;
	}

	[SerializeField]
	private Text titleText;

	[SerializeField]
	private Image needIcon;

	[SerializeField]
	private Image productIcon;

	[SerializeField]
	private Image oriProductIcon;

	[SerializeField]
	private Text needCountText;

	[SerializeField]
	private Text productCountText;

	[SerializeField]
	private Text oriProductCountText;

	[SerializeField]
	private UIButton productButton;

	[SerializeField]
	private UIButton oriProductButton;

	/// <summary>
	/// Arrow row split into two halves by _OnUpdate, one for each fractionateSuccess state.
	/// </summary>
	[SerializeField]
	private Image[] speedArrows;

	[SerializeField]
	private Text productProbText;

	[SerializeField]
	private Text oriProductProbText;

	[SerializeField]
	private Image powerIcon;

	[SerializeField]
	private Text powerText;

	[SerializeField]
	private Text stateText;

	[SerializeField]
	private Image sepLine0;

	[SerializeField]
	private Image sepLine1;

	[SerializeField]
	private GameObject productBox;

	[SerializeField]
	private GameObject oriProductBox;

	[SerializeField]
	private Text remindText;

	[SerializeField]
	private Color marqueeOnColor;

	[SerializeField]
	private Color marqueeOffColor;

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

	public PlanetFactory factory;

	public FactorySystem factorySystem;

	public PowerSystem powerSystem;

	public Player player;

	private StringBuilder powerServedSB;

	private int _fractionateId;

	/// <summary>
	/// Current lit index for the arrow row's second half while input is below half capacity; 0
	/// means not yet started.
	/// </summary>
	private int marqueeIndex;
}
