/*
 * Plain order record for a unit: an order kind, a world target, and for mining orders the object's
 * type, id and position. Static helpers build stop, move and mine orders with the unused fields
 * given defaults.
 */
using UnityEngine;

public class OrderNode
{
    public EOrderType type;
    public Vector3 target;
    public EObjectType objType;
    public int objId;
    public Vector3 objPos;
    public bool targetReached;
    /// <summary>
    /// Builds a fresh node on each read, so callers can change the result without affecting other
    /// orders.
    /// </summary>
    public static OrderNode Stop
    {
        get
        {
            return new OrderNode(EOrderType.Stop, Vector3.zero, EObjectType.Entity, 0, Vector3.zero);
        }
    }
    public static OrderNode MoveTo(Vector3 target)
    {
        return new OrderNode(EOrderType.Move, target, EObjectType.Entity, 0, Vector3.zero);
    }

    public static OrderNode MineTarget(Vector3 target,EObjectType objType,int objId,Vector3 _objPos)
    {
        return new OrderNode(EOrderType.Mine, target, objType, objId, _objPos);
    }
    public OrderNode()
    {
    }
    public OrderNode(EOrderType _type, Vector3 _target, EObjectType _objType, int _objId,Vector3 _objPos)
    {
        this.type = _type;
        this.target = _target;
        this.objType = _objType;
        this.objId = _objId;
        this.objPos = _objPos;
    }
}
