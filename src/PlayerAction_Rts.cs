/*
 * Turns RTS-style clicks into player orders each tick. Move, follow and mine clicks queue
 * OrderNodes, the stop key issues Stop, and direct movement input clears orders. All orders are
 * cleared while there is no planet, while sailing, or while the controller is disabled.
 */
using UnityEngine;

public class PlayerAction_Rts : PlayerAction
{
    public PlayerAction_Rts() {
    }

    public override void Init(Player _player)
    {
        base.Init(_player);
        this.mecha = base.controller.mecha;
        this.model = base.controller.model;
    }

    public override void Free()
    {
        base.Free();
    }

    public override void GameTick(long timei)
    {
        CommandState cmd = base.controller.cmd;
        if (this.player.planetData == null)
        {
            this.player.ClearOrders();
            return;
        }
        if (this.player.sailing)
        {
            this.player.ClearOrders();
            return;
        }
        if (base.controller.gameData.disableController)
        {
            this.player.ClearOrders();
            return;
        }
        // Shift in Build mode counts as a move command, but multi-ordering is forced off in Build,
        // so the new order does not append.
        if (cmd.type == ECommand.Move || cmd.type == ECommand.Build && VFInput.shift)
        {
            if (VFInput.rtsMove.onDown)
            {
                this.player.Order(OrderNode.MoveTo(cmd.target), VFInput.multiOrdering && cmd.type != ECommand.Build);
                RTSTargetGizmo.Create(cmd.target);
            }
        }
        else if (cmd.type == ECommand.Follow)
        {
            if (VFInput.rtsMove.onDown)
            {
                // Start point of the next order, depending on whether it will be appended.
                Vector3 nextOrderStartPos = this.player.orders.GetNextOrderStartPos(VFInput.multiOrdering && cmd.type != ECommand.Build);
                // The click point is pulled back toward the start by a standoff distance and
                // rescaled to its original length, keeping its distance from the origin. Example:
                // object size magnitude 2 with bodyRadius 0.5 gives 0.6 + 0.5 + 0.1 = 1.2.
                float d = cmd.raycast.castObjectSize.magnitude * 0.3f + this.bodyRadius + 0.1f;
                Vector3 vector = (cmd.target - nextOrderStartPos).normalized;
                cmd.target = (cmd.target - vector * d).normalized * cmd.target.magnitude;
                this.player.Order(OrderNode.MoveTo(cmd.target), VFInput.multiOrdering);
                RTSTargetGizmo.Create(cmd.target);
            }
        }
        else if (cmd.type == ECommand.Mine)
        {
            if (VFInput.rtsMine.onDown)
            {
                Vector3 nextOrderStartPos2 = this.player.orders.GetNextOrderStartPos(VFInput.multiOrdering);
                // Mining stands off by half the object's x size plus bodyRadius plus 0.6; for
                // example, x = 2 gives 2.1.
                float d2 = cmd.raycast.castObjectSize.x * 0.5f + this.bodyRadius + 0.6f;
                Vector3 vector2 = (cmd.target - nextOrderStartPos2).normalized;
                cmd.target = (cmd.target - vector2 * d2).normalized * cmd.target.magnitude;
                // A vegetable hit is preferred over a vein hit.
                if (cmd.raycast.castVege.id != 0)
                {
                    this.player.Order(OrderNode.MineTarget(cmd.target, EObjectType.Vegetable, cmd.raycast.castVege.id, cmd.raycast.castObjectPos), VFInput.multiOrdering);
                }
                else if (cmd.raycast.castVein.id != 0)
                {
                    this.player.Order(OrderNode.MineTarget(cmd.target, EObjectType.Vein, cmd.raycast.castVein.id, cmd.raycast.castObjectPos), VFInput.multiOrdering);
                }
            }
        }
        if (VFInput.rtsStop.onDown)
        {
            this.player.Order(OrderNode.Stop, VFInput.multiOrdering);
        }
        // In Build mode with shift held, a further Stop is issued with multi-ordering off, after
        // the one above.
        if (cmd.type == ECommand.Build && VFInput.shift && VFInput.rtsStop.onDown)
        {
            this.player.Order(OrderNode.Stop, false);
        }
        // Outside Build mode, any movement input cancels orders; in Build mode it does so only
        // when operationWhenBuild is set or shift is held.
        if (cmd.type != ECommand.Build)
        {
            if (base.controller.input0.x != 0f || base.controller.input0.y != 0f)
            {
                this.player.ClearOrders();
            }
        }
        else if (PlayerController.operationWhenBuild || VFInput.shift)
        {
            if (base.controller.input0.x != 0f || base.controller.input0.y != 0f)
            {
                this.player.ClearOrders();
            }
        }
    }

    public Mecha mecha;
    public Transform model;
    /// <summary>
    /// Body size term in the follow and mine standoff distances.
    /// </summary>
    public float bodyRadius = 0.5f;
}
