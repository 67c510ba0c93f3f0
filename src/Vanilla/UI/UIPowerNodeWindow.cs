/*
 * Inspection window for a single power node on the local planet, which delegates the network
 * figures to an embedded UIPowerNetworkDesc. Every lifecycle call is passed on to that child.
 * _OnOpen binds the factory, power system and player, and _OnClose unbinds them. Each update
 * checks that the node still exists, gives the child the node's current network, shows charger
 * status for charger nodes, and then updates the child. Changing nodeId re-lays out the window
 * through OnNodeIdChange.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIPowerNodeWindow : ManualBehaviour
{
    [SerializeField]
    private UIPowerNetworkDesc powerNetworkDesc;
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private RectTransform chargeGroup;
    [SerializeField]
    private RectTransform nodeGroup;
    [SerializeField]
    private RectTransform windowTrans;
    [SerializeField]
    private Text chargePowerLabelText;
    [SerializeField]
    private Text chargePowerValueText;
    [SerializeField]
    private Text chargeStateValueText;
    [SerializeField]
    private Color chargeColor;
    [SerializeField]
    private Color idleColor;

    public PlanetFactory factory;
    public PowerSystem powerSystem;
    public Player player;
    private int _nodeId;

    private StringBuilder sb;

    /// <summary>
    /// The setter does nothing when the value is unchanged. Only a real change re-runs the title
    /// and layout refresh.
    /// </summary>
    public int nodeId
    {
        get
        {
            return this._nodeId;
        }
        set
        {
            if (this._nodeId != value)
            {
                this._nodeId = value;
                this.OnNodeIdChange();
            }
        }
    }

    protected override void _OnCreate()
    {
        // This buffer ends in W and holds the charger's power draw.
        this.sb = new StringBuilder("         W", 12);
        this.powerNetworkDesc._Create();
    }

    protected override void _OnDestroy()
    {
        this.powerNetworkDesc._Destroy();
    }

    protected override bool _OnInit()
    {
        this.powerNetworkDesc._Init(this.data);
        return true;
    }

    protected override void _OnFree()
    {
        this.powerNetworkDesc._Free();
    }

    protected override void _OnOpen()
    {
        if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
        {
            this.factory = GameMain.localPlanet.factory;
            this.powerSystem = this.factory.powerSystem;
            this.player = GameMain.mainPlayer;
            // The layout refresh needs factory and powerSystem, so it runs again here once they
            // are bound.
            this.OnNodeIdChange();
        }
        this.powerNetworkDesc._Open();
        base.transform.SetAsLastSibling();
    }

    protected override void _OnClose()
    {
        this.powerNetworkDesc._Close();
        // Stops the player's inspection only when it targets the entity that owns this node. The
        // check runs before nodeId is reset below.
        if (this.nodeId != 0)
        {
            PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
            if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity && this.factory.entityPool[actionInspect.inspectId].powerNodeId == this.nodeId)
            {
                actionInspect.InspectNothing();
            }
        }
        this.nodeId = 0;
        this.factory = null;
        this.powerSystem = null;
        this.player = null;
    }

    protected override void _OnUpdate()
    {
        if (this.nodeId == 0 || this.factory == null)
        {
            this._Close();
            return;
        }
        // The slot's stored id must match nodeId. A mismatch means the slot no longer holds this
        // node, so the window closes.
        PowerNodeComponent powerNodeComponent = this.powerSystem.nodePool[this.nodeId];
        if (powerNodeComponent.id != this.nodeId)
        {
            this._Close();
            return;
        }
        PowerNetwork powerNetwork = this.powerSystem.netPool[powerNodeComponent.networkId];
        // The child is given the network before the null check, so a later child update will blank
        // itself rather than show stale data.
        this.powerNetworkDesc.powerNetwork = powerNetwork;
        Assert.NotNull(powerNetwork);
        if (powerNetwork == null)
        {
            this._Close();
            return;
        }
        if (powerNodeComponent.isCharger)
        {
            // Shows charging only when the node draws more than its idle energy and mecha
            // energyChanges[2] is positive. Otherwise it shows the idle label and color.
            if (powerNodeComponent.requiredEnergy > powerNodeComponent.idleEnergyPerTick && this.player.mecha.energyChanges[2] > 0.0)
            {
                this.chargePowerLabelText.text = "运行能耗".Translate();
                this.chargeStateValueText.color = this.chargeColor;
                this.chargeStateValueText.text = "正在充电".Translate();
            }
            else
            {
                this.chargePowerLabelText.text = "待机能耗".Translate();
                this.chargeStateValueText.color = this.idleColor;
                this.chargeStateValueText.text = "待机中".Translate();
            }
            // The node's requiredEnergy is scaled by 60 and written with the W unit.
            StringBuilderUtility.WriteKMG(this.sb, 8, powerNodeComponent.requiredEnergy * 60, true);
            this.chargePowerValueText.text = this.sb.ToString();
        }
        this.powerNetworkDesc._Update();
    }

    private void OnNodeIdChange()
    {
        if (base.active)
        {
            if (this.nodeId == 0 || this.factory == null)
            {
                this._Close();
                return;
            }
            PowerNodeComponent powerNodeComponent = this.powerSystem.nodePool[this.nodeId];
            if (powerNodeComponent.id != this.nodeId)
            {
                this._Close();
                return;
            }
            // The title comes from the item proto of the entity that owns the node.
            ItemProto itemProto = LDB.items.Select(this.factory.entityPool[powerNodeComponent.entityId].protoId);
            this.titleText.text = itemProto.name;
            // For chargers, the charge group appears, the node group moves down to -140 and the
            // window grows to 360 high. Other nodes get -55 and 270.
            if (powerNodeComponent.isCharger)
            {
                this.chargeGroup.gameObject.SetActive(true);
                this.nodeGroup.anchoredPosition = new Vector2(0f, -140f);
                this.windowTrans.sizeDelta = new Vector2(420f, 360f);
            }
            else
            {
                this.chargeGroup.gameObject.SetActive(false);
                this.nodeGroup.anchoredPosition = new Vector2(0f, -55f);
                this.windowTrans.sizeDelta = new Vector2(420f, 270f);
            }
        }
    }
}
