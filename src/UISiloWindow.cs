/*
 * Inspector window for one silo building on the local planet's factory, refreshed every frame from
 * the silo's component in factorySystem.siloPool. It shows power supply, a charge/cool progress
 * bar, the launch rate, a state line and Dyson sphere progress. A temporary one-slot storage
 * mirrors the silo's rocket count so the player can add or remove rockets through a storage grid.
 * Changes to that storage are written back to the silo. The window requires _OnOpen to bind the
 * factory before siloId changes can take effect, and it closes itself when the silo slot no longer
 * matches siloId.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UISiloWindow : ManualBehaviour
		{
		public int siloId
				{
				get
						{
						return this._siloId;
						}
				set
						{
						// Every assignment, even of the same id, rebuilds the view.
						this._siloId = value;
						this.OnSiloIdChange();
						}
				}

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
		private Text value0Text;

		[SerializeField]
		private Text value1Text;

		[SerializeField]
		private Text value2Text;

		[SerializeField]
		private Text value3Text;

		[SerializeField]
		private RectTransform servingGroup;

		[SerializeField]
		private UIStorageGrid servingBox;

		[SerializeField]
		private Image chargeFg;

		[SerializeField]
		private UIButton autoButton;

		[SerializeField]
		private UIButton editButton;

		[SerializeField]
		private Text nodeIdText;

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
		private Color chargeColor;

		[SerializeField]
		private Color coldColor;

		private int _siloId;

		public PlanetFactory factory;

		public FactorySystem factorySystem;

		public PowerSystem powerSystem;

		public Player player;

		public DysonSphere dysonSphere;

		private StorageComponent servingStorage;

		private StringBuilder powerServedSB;

		protected override void _OnCreate()
				{
				this.servingBox._Create();
				}

		protected override void _OnDestroy()
				{
				this.servingBox._Destroy();
				}

		protected override bool _OnInit()
				{
				// Fixed-width template whose number fields are overwritten in place each frame by
				// the StringBuilderUtility writers.
				this.powerServedSB = new StringBuilder("         W     %", 20);
				return true;
				}

		protected override void _OnFree()
				{
				this.servingBox._Close();
				this.servingBox._Free();
				}

		protected override void _OnRegEvent()
				{
				}

		protected override void _OnUnregEvent()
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
						this.dysonSphere = this.factory.dysonSphere;
						// Empties the player's hand when the window opens.
						this.player.SetHandItems(0, 0, 0);
						// Called after the references are set, because OnSiloIdChange needs
						// factory and factorySystem.
						this.OnSiloIdChange();
						this.autoButton.onClick += this.OnAutoToggleClick;
						this.editButton.onClick += this.OnEditNodeClick;
						}
				// Draws this window above its sibling windows.
				this.transform.SetAsLastSibling();
				}

		protected override void _OnClose()
				{
				if (this.siloId != 0)
						{
						PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
						// If the player is still inspecting the entity that owns this silo,
						// inspection is cleared so the window isn't reopened.
						if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity && this.factory.entityPool[actionInspect.inspectId].siloId == this.siloId)
								{
								actionInspect.InspectNothing();
								}
						}
				this.autoButton.onClick -= this.OnAutoToggleClick;
				this.editButton.onClick -= this.OnEditNodeClick;
				this.FreeServingBox();
				this._siloId = 0;
				this.factory = null;
				this.factorySystem = null;
				this.powerSystem = null;
				this.player = null;
				this.dysonSphere = null;
				}

		private void OnSiloIdChange()
				{
				if (!this.active)
						{
						return;
						}
				if (this.siloId == 0 || this.factory == null)
						{
						this._Close();
						return;
						}
				SiloComponent siloComponent = this.factorySystem.siloPool[this.siloId];
				// A slot whose id no longer matches means the silo was removed or the slot reused,
				// so the window closes.
				if (siloComponent.id != this.siloId)
						{
						this._Close();
						return;
						}
				ItemProto itemProto = LDB.items.Select((int)this.factory.entityPool[siloComponent.entityId].protoId);
				this.titleText.text = itemProto.name;
				this.OnServingBoxChange();
				}

		private void FreeServingBox()
				{
				if (this.servingStorage != null)
						{
						// Unsubscribes before freeing, so the discarded storage cannot write
						// rocket counts back to the silo.
						this.servingStorage.onStorageChange -= this.OnManualServingContentChange;
						this.servingStorage.Free();
						this.servingStorage = null;
						}
				this.servingBox._Free();
				}

		public void OnManualServingContentChange()
				{
				if (this.siloId == 0 || this.factory == null)
						{
						return;
						}
				SiloComponent siloComponent = this.factorySystem.siloPool[this.siloId];
				if (siloComponent.id != this.siloId)
						{
						return;
						}
				if (this.servingStorage == null)
						{
						return;
						}
				// Copies the single grid's count into the silo, so rockets moved in or out of the
				// box change the silo's stock.
				this.factorySystem.siloPool[this.siloId].bulletCount = this.servingStorage.grids[0].count;
				}

		private void OnServingBoxChange()
				{
				this.FreeServingBox();
				if (this.siloId == 0 || this.factory == null)
						{
						return;
						}
				SiloComponent siloComponent = this.factorySystem.siloPool[this.siloId];
				if (siloComponent.id != this.siloId)
						{
						return;
						}
				// Builds a one-slot filtered storage for the silo's rocket item, stack size 20,
				// seeded with the current rocket count, and hands it to the grid UI.
				this.servingStorage = new StorageComponent(1);
				this.servingStorage.onStorageChange += this.OnManualServingContentChange;
				this.servingStorage.type = EStorageType.Filtered;
				this.servingStorage.SetFilter(0, siloComponent.bulletId, 20);
				this.servingStorage.grids[0].count = siloComponent.bulletCount;
				this.servingBox.colCount = 1;
				this.servingBox._Init(this.servingStorage);
				this.servingBox._Open();
				this.servingBox.OnStorageContentChanged();
				}

		protected override void _OnUpdate()
				{
				if (this.siloId == 0 || this.factory == null)
						{
						this._Close();
						return;
						}
				SiloComponent siloComponent = this.factorySystem.siloPool[this.siloId];
				if (siloComponent.id != this.siloId)
						{
						this._Close();
						return;
						}
				PowerConsumerComponent powerConsumerComponent = this.powerSystem.consumerPool[siloComponent.pcId];
				int networkId = powerConsumerComponent.networkId;
				PowerNetwork powerNetwork = this.powerSystem.netPool[networkId];
				// Supply ratio of the silo's power network, or 0 when it has no network.
				float num = (powerNetwork != null && networkId > 0) ? ((float)powerNetwork.consumerRatio) : 0f;
				// requiredEnergy is scaled by 60 and then by the ratio. Example: 500000 at ratio
				// 0.5 gives 30000000 × 0.5 = 15000000, and 50 is written as the percentage.
				double num2 = (double)(powerConsumerComponent.requiredEnergy * 60L);
				long num3 = (long)(num2 * (double)num);
				StringBuilderUtility.WriteKMG(this.powerServedSB, 8, num3, false);
				StringBuilderUtility.WriteUInt(this.powerServedSB, 12, 3, (uint)(num * 100f), 1, ' ');
				// Exactly full supply uses the normal colours, above 0.1 the low colours, and
				// otherwise the unpowered text with a hidden icon.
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
						this.powerText.text = StringTranslate.Translate("未供电");
						this.powerIcon.color = Color.clear;
						this.powerText.color = this.powerOffColor;
						}
				if (this.servingStorage != null)
						{
						// Re-syncs the slot from the silo every frame, so counts changed by the
						// factory show in the box.
						this.servingStorage.grids[0].filter = siloComponent.bulletId;
						this.servingStorage.grids[0].itemId = siloComponent.bulletId;
						this.servingStorage.grids[0].stackSize = 20;
						this.servingStorage.grids[0].count = siloComponent.bulletCount;
						this.servingBox.OnStorageContentChanged();
						}
				int direction = siloComponent.direction;
				// Launch rate from the combined charge and cool durations. Example: a sum of
				// 3600000 gives 60 / 3600000 × 600000 = 10.0 per minute.
				float num4 = 60f / (float)(siloComponent.chargeSpend + siloComponent.coldSpend) * 600000f;
				if (direction > 0)
						{
						this.chargeFg.color = this.chargeColor;
						}
				else if (direction < 0)
						{
						this.chargeFg.color = this.coldColor;
						}
				else
						{
						this.chargeFg.color = this.idleColor;
						}
				this.value0Text.text = num4.ToString("0.0") + StringTranslate.Translate("每分钟");
				// The bar fills with time over chargeSpend while charging, otherwise over
				// coldSpend, clamped to 0..1.
				float num5 = (direction > 0) ? Mathf.Clamp01((float)((double)siloComponent.time / (double)siloComponent.chargeSpend)) : Mathf.Clamp01((float)((double)siloComponent.time / (double)siloComponent.coldSpend));
				this.chargeFg.fillAmount = num5;
				// State priority: no node, then no rockets, then power below 0.1 (which also dims
				// the bar), then charging or cooling at full power, low power otherwise, then
				// standby.
				if (!siloComponent.hasNode)
						{
						this.stateText.text = StringTranslate.Translate("待机无需求");
						this.stateText.color = this.idleColor;
						}
				else if (siloComponent.bulletCount == 0)
						{
						this.stateText.text = StringTranslate.Translate("缺少火箭");
						this.stateText.color = this.workStoppedColor;
						}
				else if ((double)num < 0.1)
						{
						this.stateText.text = StringTranslate.Translate("电力不足");
						this.stateText.color = this.powerOffColor;
						this.chargeFg.color = this.powerOffColor * 0.5f;
						}
				else if (siloComponent.direction != 0)
						{
						if (num == 1f)
								{
								this.stateText.text = ((siloComponent.direction > 0) ? StringTranslate.Translate("充能中") : StringTranslate.Translate("冷却中"));
								this.stateText.color = this.workNormalColor;
								}
						else
								{
								this.stateText.text = StringTranslate.Translate("电力不足");
								this.stateText.color = this.powerLowColor;
								}
						}
				else
						{
						this.stateText.text = StringTranslate.Translate("待机");
						this.stateText.color = this.idleColor;
						}
				if (this.dysonSphere != null)
						{
						// Dyson sphere progress as constructed points over total structure points,
						// or "-" without a sphere.
						this.value3Text.text = string.Format("{0} / {1}", this.dysonSphere.totalConstructedPoint, this.dysonSphere.totalStructurePoint);
						}
				else
						{
						this.value3Text.text = "-";
						}
				}

		private void OnAutoToggleClick(int obj)
				{
				}

		private void OnEditNodeClick(int obj)
				{
				UIRoot.instance.uiGame.OpenDysonMap();
				}

		private void OnSetNode(int layerId, int nodeId)
				{
				}
		}
