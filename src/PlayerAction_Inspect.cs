/*
 * Tracks which single object (an entity, vein or vegetable) the player is inspecting, and each
 * tick handles copy and paste of entity settings plus a few quick-pick shortcuts. SetInspectee and
 * the end of GameTick both resolve an id through the factory pool. Both accept an object only
 * while the player is within its select distance, comparing squared lengths so no square root is
 * needed. Every change of target, including clearing, goes through SetInspectee or InspectNothing,
 * and both raise onInpecteeChange. EntitySettingDesc.clipboard is static and is reset to zero by
 * both Init and Free.
 */
using System;
using UnityEngine;

#pragma warning disable IDE1006

/// <summary>
/// Plain value holding one entity's copyable settings; zero returns default(EntitySettingDesc),
/// while SetEmpty resets an existing value in place field by field.
/// </summary>
public struct EntitySettingDesc
{
    public EntitySettingType type;
    public int recipeId;
    public ERecipeType recipeType;
    public bool researchMode;
    public int filterId;
    public int orbitId;
    public int mode;
    /// <summary>
    /// Static, so one clipboard is shared by every PlayerAction_Inspect instance.
    /// </summary>
    public static EntitySettingDesc clipboard = EntitySettingDesc.zero;
    public static EntitySettingDesc zero
    {
        get
        {
            return default(EntitySettingDesc);
        }
    }
    public void SetEmpty()
    {
        this.type = EntitySettingType.None;
        this.recipeId = 0;
        this.recipeType = ERecipeType.None;
        this.researchMode = false;
        this.filterId = 0;
        this.orbitId = 0;
        this.mode = 0;
    }
}

public class PlayerAction_Inspect : PlayerAction
{
    public PlayerAction_Inspect() {
    }

    /// <summary>
    /// Together with inspectId this forms the inspected target; an id of 0 means nothing is
    /// inspected, and the type is then kept at Entity.
    /// </summary>
    public EObjectType inspectType { get; private set; }

    public int inspectId { get; private set; }

    public override void Init(Player _player)
    {
        base.Init(_player);
        EntitySettingDesc.clipboard = EntitySettingDesc.zero;
    }

    public override void Free()
    {
        base.Free();
        EntitySettingDesc.clipboard = EntitySettingDesc.zero;
    }

    /// <summary>
    /// Resolves and range-checks a requested target. An id of 0 or a missing factory clears the
    /// inspection. An object that is out of range is ignored: the current inspectee stays and no
    /// event is raised.
    /// </summary>
    public void SetInspectee(EObjectType objType, int objId)
    {
        if (objId == 0)
        {
            InspectNothing();
            return;
        }
        if (this.player.factory == null)
        {
            InspectNothing();
            return;
        }
        if (objType == EObjectType.Entity)
        {
            // The caller's id is replaced by the id stored in that pool slot, so a freed slot
            // (stored id 0) is caught by the check below.
            objId = this.player.factory.entityPool[objId].id;
        }
        if (objType == EObjectType.Vegetable)
        {
            objId = this.player.factory.vegePool[objId].id;
        }
        if (objType == EObjectType.Vein)
        {
            objId = this.player.factory.veinPool[objId].id;
        }
        if (objId == 0)
        {
            InspectNothing();
            return;
        }
        Vector3 objectPos = GetObjectPos(objType, objId);
        float objectSelectDistance = GetObjectSelectDistance(objType, objId);
        // Worked example: a select distance of 35 with the player 30 units away gives 900 <= 1225,
        // so the target is accepted.
        float num = (this.player.position - objectPos).sqrMagnitude;
        if (num <= objectSelectDistance * objectSelectDistance)
        {
            this.inspectType = objType;
            this.inspectId = objId;
            if (this.onInpecteeChange != null)
            {
                this.onInpecteeChange(this.inspectType, this.inspectId);
            }
        }
    }

    /// <summary>
    /// The empty state is Entity with id 0; listeners are notified even when nothing was being
    /// inspected before.
    /// </summary>
    public void InspectNothing()
    {
        this.inspectType = EObjectType.Entity;
        this.inspectId = 0;
        if (this.onInpecteeChange != null)
        {
            this.onInpecteeChange(this.inspectType, this.inspectId);
        }
    }

    /// <summary>
    /// Returns Vector3.zero for id 0, for a missing factory or for any type other than the three
    /// pooled kinds. Otherwise it indexes the pool directly, so objid must be a valid slot index.
    /// </summary>
    public Vector3 GetObjectPos(EObjectType objType, int objid)
    {
        if (objid == 0)
        {
            return Vector3.zero;
        }
        if (this.player.factory == null)
        {
            return Vector3.zero;
        }
        if (objType == EObjectType.Entity)
        {
            return this.player.factory.entityPool[objid].pos;
        }
        if (objType == EObjectType.Vegetable)
        {
            return this.player.factory.vegePool[objid].pos;
        }
        if (objType != EObjectType.Vein)
        {
            return Vector3.zero;
        }
        return this.player.factory.veinPool[objid].pos;
    }

    /// <summary>
    /// Entities use the selectDistance of their item prototype's prefab, falling back to 35 when no
    /// prototype is found. Vegetables, veins and every other type get 35. An id of 0 or a missing
    /// factory gives 0.
    /// </summary>
    public float GetObjectSelectDistance(EObjectType objType, int objid)
    {
        if (objid == 0)
        {
            return 0f;
        }
        if (this.player.factory == null)
        {
            return 0f;
        }
        if (objType == EObjectType.Entity)
        {
            ItemProto itemProto = LDB.items.Select(this.player.factory.entityPool[objid].protoId);
            if (itemProto != null)
            {
                return itemProto.prefabDesc.selectDistance;
            }
            return 35f;
        }
        else
        {
            if (objType == EObjectType.Vegetable)
            {
                return 35f;
            }
            if (objType == EObjectType.Vein)
            {
                return 35f;
            }
            return 35f;
        }
    }

    /// <summary>
    /// Raised with the new (type, id) after each accepted SetInspectee call and each InspectNothing
    /// call.
    /// </summary>
    public event Action<EObjectType, int> onInpecteeChange;

    /// <summary>
    /// Clears only when the destroyed object is the one being inspected; the non-zero check keeps
    /// the empty state from matching a destroyed id of 0.
    /// </summary>
    public void NotifyObjectDestruct(EObjectType objType, int objId)
    {
        if (this.inspectType == objType && this.inspectId == objId && this.inspectId != 0)
        {
            this.InspectNothing();
        }
    }

    /// <summary>
    /// Steps in order: clear when there is no factory or the guide is running, then the copy, paste
    /// and mining-machine keys, then inspect picking unless in Build mode, and last a check that
    /// the current inspectee still exists and is in reach.
    /// </summary>
    public override void GameTick(long timei)
    {
        if (this.player.factory == null || base.controller.gameData.guideRunning)
        {
            this.InspectNothing();
            return;
        }
        if (!VFInput.inputing && VFInput.readyToBuild)
        {
            RaycastLogic raycast = base.controller.cmd.raycast;
            // An entity under the cursor wins when the pointer is not over GUI. If that entity is
            // out of reach, nothing is copied and there is no fallback. Only when there is no
            // raycast hit, or the pointer is on GUI, is the inspected entity used.
            if (VFInput.copyKey.onDown)
            {
                if (!VFInput.onGUIOperate && raycast.castEntity.id > 0)
                {
                    Vector3 objectPos = this.GetObjectPos(EObjectType.Entity, raycast.castEntity.id);
                    float objectSelectDistance = this.GetObjectSelectDistance(EObjectType.Entity, raycast.castEntity.id);
                    float num = (this.player.position - objectPos).sqrMagnitude;
                    if (num <= objectSelectDistance * objectSelectDistance)
                    {
                        this.player.factory.CopyEntitySetting(raycast.castEntity.id);
                    }
                }
                else if (this.inspectType == EObjectType.Entity && this.inspectId > 0)
                {
                    this.player.factory.CopyEntitySetting(this.inspectId);
                }
            }
            else if (VFInput.pasteKey.onDown)
            {
                if (!VFInput.onGUIOperate && raycast.castEntity.id > 0)
                {
                    Vector3 objectPos2 = this.GetObjectPos(EObjectType.Entity, raycast.castEntity.id);
                    float objectSelectDistance2 = this.GetObjectSelectDistance(EObjectType.Entity, raycast.castEntity.id);
                    float num2 = (this.player.position - objectPos2).sqrMagnitude;
                    if (num2 <= objectSelectDistance2 * objectSelectDistance2)
                    {
                        this.player.factory.PasteEntitySetting(raycast.castEntity.id);
                    }
                }
                else if (this.inspectType == EObjectType.Entity && this.inspectId > 0)
                {
                    this.player.factory.PasteEntitySetting(this.inspectId);
                }
            }
            // With a vein under the cursor, puts one of two item ids in hand (2307 for oil veins,
            // 2301 otherwise) and switches the command to Build.
            if (VFInput.miningMachineKey.onDown && raycast.castVein.id > 0)
            {
                int num3 = (raycast.castVein.type == EVeinType.Oil) ? 2307 : 2301;
                // An item already in hand is cleared before the new one is set.
                if (this.player.inhandItemId > 0)
                {
                    this.player.SetHandItems(0, 0, 0);
                }
                this.player.SetHandItems(num3, 0, 0);
                base.controller.cmd.type = ECommand.Build;
            }
        }
        // This reads cmd.type after the mining key may have set Build, so a tick that entered
        // Build does no inspect picking.
        if (base.controller.cmd.type != ECommand.Build)
        {
            // Plain confirm picks in priority order entity, then vein, then vegetable.
            // UseRtsConfirm is called only when something was picked.
            if (VFInput.rtsConfirm.onDown && !VFInput.shift)
            {
                RaycastLogic raycast2 = base.controller.cmd.raycast;
                if (raycast2.castEntity.id > 0)
                {
                    this.SetInspectee(EObjectType.Entity, raycast2.castEntity.id);
                    VFInput.UseRtsConfirm();
                }
                else if (raycast2.castVein.id > 0)
                {
                    this.SetInspectee(EObjectType.Vein, raycast2.castVein.id);
                    VFInput.UseRtsConfirm();
                }
                else if (raycast2.castVege.id > 0)
                {
                    this.SetInspectee(EObjectType.Vegetable, raycast2.castVege.id);
                    VFInput.UseRtsConfirm();
                }
            }
            else if (VFInput.rtsConfirm.onDown && VFInput.shift && VFInput.readyToBuild && !VFInput.inputing)
            {
                RaycastLogic raycast3 = base.controller.cmd.raycast;
                if (raycast3.castEntity.id > 0)
                {
                    if (this.player.inhandItemId > 0)
                    {
                        this.player.SetHandItems(0, 0, 0);
                    }
                    this.player.SetHandItems(raycast3.castEntity.protoId, 0, 0);
                    base.controller.cmd.type = ECommand.Build;
                    VFInput.UseRtsConfirm();
                    VFInput.ResetAllAxes();
                    base.controller.actionBuild.SetCopyInfo(raycast3.castEntity.protoId, raycast3.castEntity.id);
                }
                else if (raycast3.castPrebuild.id > 0)
                {
                    if (this.player.inhandItemId > 0)
                    {
                        this.player.SetHandItems(0, 0, 0);
                    }
                    this.player.SetHandItems(raycast3.castPrebuild.protoId, 0, 0);
                    base.controller.cmd.type = ECommand.Build;
                    VFInput.UseRtsConfirm();
                    VFInput.ResetAllAxes();
                    base.controller.actionBuild.SetCopyInfo(raycast3.castPrebuild.protoId, -raycast3.castPrebuild.id);
                }
            }
        }
        // With nothing inspected, only the type is normalized; no event is raised here.
        if (this.inspectId == 0)
        {
            this.inspectType = EObjectType.Entity;
            return;
        }
        // Re-reads the pool slot. If its stored id no longer equals inspectId, the object was
        // freed or replaced, so the inspection is cleared. The factory is known non-null here
        // because of the early return at the top.
        int num4 = this.inspectId;
        if (this.inspectType == EObjectType.Entity)
        {
            num4 = this.player.factory.entityPool[num4].id;
        }
        if (this.inspectType == EObjectType.Vegetable)
        {
            num4 = this.player.factory.vegePool[num4].id;
        }
        if (this.inspectType == EObjectType.Vein)
        {
            num4 = this.player.factory.veinPool[num4].id;
        }
        if (num4 != this.inspectId)
        {
            this.InspectNothing();
            return;
        }
        // Unlike SetInspectee, which only ignores an out-of-range request, walking out of range
        // here actively clears the inspectee.
        Vector3 objectPos3 = this.GetObjectPos(this.inspectType, this.inspectId);
        float objectSelectDistance3 = this.GetObjectSelectDistance(this.inspectType, this.inspectId);
        float num5 = (this.player.position - objectPos3).sqrMagnitude;
        if (num5 > objectSelectDistance3 * objectSelectDistance3)
        {
            this.InspectNothing();
        }
    }
}
