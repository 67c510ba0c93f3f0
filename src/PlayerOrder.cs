/*
 * Manages the player's orders: one current order plus a first-in, first-out queue of up to
 * kMaxOrder waiting orders. Order replaces everything with a single order. Enqueue appends, and
 * promotes the oldest waiting order when nothing is current. GameTick re-runs ReachTest on the
 * current order and calls Achieve when its completion rule holds, which pulls the next order from
 * the queue. Every order accepted by Order or Enqueue is also passed to the player's gizmo
 * display.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class PlayerOrder
{
    private Player player;
    /// <summary>
    /// Slots 0 to orderCount-1 hold waiting orders, oldest first; slots past orderCount are kept
    /// null by _trimEnd.
    /// </summary>
    public OrderNode[] orderQueue { get; private set; }
    public int orderCount { get; private set; }
    public OrderNode currentOrder { get; private set; }
    public const int kMaxOrder = 16;

    public PlayerOrder(Player _player)
    {
        player = _player;
        orderQueue = new OrderNode[kMaxOrder];
    }

    private void _trimEnd()
    {
        // Must run after orderCount is updated, since it nulls every slot from orderCount to the
        // end.
        Array.Clear(orderQueue, orderCount, kMaxOrder - orderCount);
    }

    private OrderNode Dequeue()
    {
        if (orderCount > 0)
        {
            OrderNode result = orderQueue[0];
            // orderCount is decremented inside the argument, so the copy length is already the new
            // count. With 3 waiting, slots 1–2 move to 0–1, the count becomes 2, and trimming
            // clears slot 2 onward.
            Array.Copy(orderQueue, 1, orderQueue, 0, orderCount -= 1);
            _trimEnd();
            // Reach is retested as the order becomes current, since the player may have moved
            // after it was queued.
            ReachTest(result);
            return result;
        }
        return null;
    }

    public void Order(OrderNode order)
    {
        if (order == null)
        {
            // A null order becomes OrderNode.Stop, so Order always leaves a current order.
            order = OrderNode.Stop;
        }
        ReachTest(order);
        currentOrder = order;
        // Replacing the current order drops every waiting one.
        orderCount = 0;
        _trimEnd();
        player.gizmo.AddOrderGizmo(order);
    }

    public void Enqueue(OrderNode order)
    {
        if (order == null) return;
        // A full queue rejects the new order with a translated tip; nothing is evicted.
        if (orderCount == kMaxOrder)
        {
            UIRealtimeTip.Popup("指令列表已满".Translate(), true, 0);
            return;
        }
        orderQueue[orderCount++] = order;
        // With nothing current, Dequeue takes the oldest waiting order at once; if the queue was
        // empty, that is the new order.
        if (currentOrder == null)
        {
            currentOrder = Dequeue();
        }
        player.gizmo.AddOrderGizmo(order);
    }

    public Vector3 GetNextOrderStartPos(bool multiOrdering)
    {
        // Chained orders start where the previous one ends: the last queued target, else the
        // current target, else the player.
        if (!multiOrdering) return player.position;
        if (orderCount > 0) return orderQueue[orderCount - 1].target;
        if (currentOrder != null) return currentOrder.target;
        return player.position;
    }

    /// <summary>
    /// Finds the order run just before the given one. The current order has none, the first waiting
    /// order follows the current one, and any later one follows the slot before it. Null or unknown
    /// orders return both as null.
    /// </summary>
    public void FindOrderAndPrevOrder(ref OrderNode order, ref OrderNode prev)
    {
        if (order == null)
        {
            prev = null;
            return;
        }
        if (order == currentOrder)
        {
            prev = null;
            return;
        }
        if (orderCount > 0)
        {
            if (order == orderQueue[0])
            {
                order = orderQueue[0];
                prev = currentOrder;
                return;
            }
            for (int i = 1; i < orderCount; i++)
            {
                if (order == orderQueue[i])
                {
                    order = orderQueue[i];
                    prev = orderQueue[i - 1];
                    return;
                }
            }
        }
        order = null;
        prev = null;
    }

    /// <summary>
    /// Achieve and Abort both advance to the oldest waiting order, or to null when the queue is
    /// empty.
    /// </summary>
    public void Achieve()
    {
        currentOrder = Dequeue();
    }

    public void Abort()
    {
        currentOrder = Dequeue();
    }

    public void Clear()
    {
        currentOrder = null;
        orderCount = 0;
        _trimEnd();
    }

    public void ReachTest(OrderNode order)
    {
        if (order == null) return;
        if (order.type == EOrderType.None)
        {
            order.targetReached = true;
            return;
        }
        order.targetReached = false;
        if(player.planetData != null)
        {
            float planetRadius = player.planetData.realRadius;
            // On a planet, both points are projected onto the surface sphere, so only horizontal
            // distance counts; without a planet, raw positions are compared.
            Vector3 startPos = player.position.normalized * planetRadius;
            Vector3 endPos = order.target.normalized * planetRadius;
            // The threshold grows with speed: 1.0 at speed 10, or 1.5 while flying. Below speed
            // 2.5 it stays at 0.25 (0.375 while flying).
            float threshold = Mathf.Max(0.25f, player.speed * 0.1f);
            if (player.movementState >= EMovementState.Fly) threshold *= 1.5f;
            if (Vector3.Distance(startPos, endPos) < threshold)
            {
                order.targetReached = true;
            }
        }
        else if (Vector3.Distance(player.position, order.target) < Mathf.Max(0.25f, player.speed * 0.1f))
        {
            order.targetReached = true;
        }
        // Object orders also count as reached once the player is at least as close to the object
        // as the target point is.
        if ((order.type == EOrderType.Mine || order.type == EOrderType.Attack || order.type == EOrderType.Build || order.type == EOrderType.Remove))
        {
            Vector3 startToObj = order.objPos - player.position;
            Vector3 endToObj = order.objPos - order.target;
            if (startToObj.sqrMagnitude <= endToObj.sqrMagnitude)
            {
                order.targetReached = true;
            }
        }
    }

    public void GameTick(long time)
    {
        if (currentOrder != null)
        {
            ReachTest(currentOrder);
            // Completion per type: None always; Move once reached; Mine when the vegetable or vein
            // with that id now reads id 0, and at once for other object types; Build when the
            // prebuild reads id 0. Mine and Build wait while off-planet, and other types, such as
            // Attack or Remove, are never completed here.
            if (currentOrder.type == EOrderType.None)
            {
                Achieve();
            }
            else if (currentOrder.type == EOrderType.Move)
            {
                if (currentOrder.targetReached)
                {
                    Achieve();
                }
            }
            else if (currentOrder.type == EOrderType.Mine)
            {
                if (player.planetData != null)
                {
                    PlanetFactory planetFactory = player.factory;
                    if (currentOrder.objType == EObjectType.Vegetable)
                    {
                        if (planetFactory.GetVegeData(currentOrder.objId).id == 0)
                        {
                            Achieve();
                        }
                    }
                    else if (currentOrder.objType == EObjectType.Vein)
                    {
                        if (planetFactory.GetVeinData(currentOrder.objId).id == 0)
                        {
                            Achieve();
                        }
                    }
                    else
                    {
                        Achieve();
                    }
                }
            }
            else if (currentOrder.type == EOrderType.Build)
            {
                if (player.planetData != null)
                {
                    PlanetFactory planetFactory = player.factory;
                    if (planetFactory.GetPrebuildData(currentOrder.objId).id == 0)
                    {
                        Achieve();
                    }
                }
            }
        }
    }
}
