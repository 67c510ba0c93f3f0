/*
 * Runs the mecha's manual mining each tick. When the current order is a Mine order whose target
 * has been reached, progress builds up in miningTick. On completion a vegetable is harvested into
 * the package, or ore is extracted from a vein. Progress per tick is miningSpeed times the granted
 * energy ratio times 10000, and an item completes at the prototype's MiningTime times 10000. At
 * full speed 1, MiningTime is therefore the number of ticks. After the mining step, outside Build
 * mode, a resource tip is shown for the vein or vegetable under the cursor when it is within 160
 * units.
 */
using UnityEngine;
using System;

public class PlayerAction_Mine : PlayerAction
{
    public PlayerAction_Mine() {
    }

    public float percent { get; private set; }

    public int miningProtoId { get; private set; }

    public override void GameTick(long timei)
    {
        // This is 1/60 at float precision; the energy requested per call is miningPower times
        // this.
        double num = 0.01666666753590107;
        PlanetFactory planetFactory = this.player.factory;
        if (planetFactory == null)
        {
            return;
        }
        if (base.controller.gameData.guideRunning)
        {
            return;
        }
        double num2 = (double)this.player.mecha.miningPower * num;
        double num3;
        float num4;
        // num3 receives the energy actually granted and num4 the granted fraction, so a partly
        // drained core slows mining proportionally.
        this.player.mecha.QueryEnergy(num2, out num3, out num4);
        // Example: miningSpeed 1 with fraction 0.5 gives (int)(5000 + 0.49) = 5000 progress units
        // this tick.
        int num5 = (int)(this.player.mecha.miningSpeed * num4 * 10000f + 0.49f);
        EObjectType objtype = EObjectType.Entity;
        int num6 = 0;
        OrderNode currentOrder = this.player.currentOrder;
        if (currentOrder != null && currentOrder.type == EOrderType.Mine && currentOrder.targetReached)
        {
            objtype = currentOrder.objType;
            num6 = currentOrder.objId;
        }
        // Entities are not mineable by hand, so an Entity target, which is also the default when
        // no reached Mine order exists, means no target.
        if (objtype == EObjectType.Entity)
        {
            num6 = 0;
        }
        if (objtype == EObjectType.Vegetable)
        {
            VegeData vegeData = planetFactory.GetVegeData(num6);
            if (vegeData.id == 0)
            {
                num6 = 0;
            }
        }
        // Missing veins and oil veins both yield no target.
        if (objtype == EObjectType.Vein)
        {
            VeinData veinData = planetFactory.GetVeinData(num6);
            if (veinData.id == 0)
            {
                num6 = 0;
            }
            if (veinData.type == EVeinType.Oil)
            {
                num6 = 0;
            }
        }
        // Any change of target restarts progress from zero.
        if (this.miningType != objtype || this.miningId != num6)
        {
            this.miningType = objtype;
            this.miningId = num6;
            this.miningTick = 0;
        }
        // Idle: nothing is mined and no energy is drawn.
        if (this.miningId == 0)
        {
            this.miningProtoId = 0;
            this.miningTick = 0;
            this.percent = 0f;
        }
        else
        {
            if (this.miningType == EObjectType.Vegetable)
            {
                VegeData vegeData2 = planetFactory.GetVegeData(this.miningId);
                this.miningProtoId = vegeData2.protoId;
                VegeProto vegeProto = LDB.veges.Select(vegeData2.protoId);
                if (vegeProto != null)
                {
                    // The core is reduced by the granted energy num3, while MarkEnergyChange
                    // records the requested amount num2 as negative.
                    this.miningTick += num5;
                    this.player.mecha.coreEnergy -= num3;
                    this.player.mecha.MarkEnergyChange(5, -num2);
                    // Example: MiningTime 60 and miningTick 300000 give percent 0.5.
                    this.percent = Mathf.Clamp01((float)((double)this.miningTick / (double)(vegeProto.MiningTime * 10000)));
                    if (this.miningTick >= vegeProto.MiningTime * 10000)
                    {
                        // The generator is seeded from the vegetable id plus the low 14 bits of
                        // the planet seed shifted left 14, so the drops for a given plant on a
                        // given planet are reproducible.
                        System.Random random = new System.Random(vegeData2.id + ((this.player.planetData.seed & 16383) << 14));
                        bool flag = false;
                        int num7 = 0;
                        // Each drop entry is rolled independently against its chance. The count is
                        // scaled by the square of the vertical scale and rounded; for example,
                        // count 2 at scl.y 1.5 gives (int)(4.5 + 0.5) = 5.
                        for (int i = 0; i < vegeProto.MiningItem.Length; i++)
                        {
                            float num8 = (float)random.NextDouble();
                            if (num8 < vegeProto.MiningChance[i])
                            {
                                int num9 = vegeProto.MiningItem[i];
                                int num10 = (int)((float)vegeProto.MiningCount[i] * (vegeData2.scl.y * vegeData2.scl.y) + 0.5f);
                                if (num10 > 0 && LDB.items.Select(num9) != null)
                                {
                                    // The returned value is compared with the requested count. If
                                    // zero was added, flag is set and the order is aborted after
                                    // removal; a short amount shows a warning popup. The vegetable
                                    // is removed in every case.
                                    int num11 = this.player.package.AddItemStacked(num9, num10);
                                    if (num11 != 0)
                                    {
                                        UIItemup.Up(num9, num11);
                                        // num7 increments per successful drop and is passed to
                                        // each popup.
                                        UIRealtimeTip.PopupItemGet(num9, num11, vegeData2.pos + vegeData2.pos.normalized, num7++);
                                    }
                                    else
                                    {
                                        flag = true;
                                    }
                                    if (num11 != num10)
                                    {
                                        UIRealtimeTip.PopupAhead("无法获得采集物品".Translate(), true, 0);
                                    }
                                }
                            }
                        }
                        VFEffectEmitter.Emit(vegeProto.MiningEffect, vegeData2.pos, vegeData2.rot);
                        VFAudio.Create(vegeProto.MiningAudio, null, vegeData2.pos, true);
                        planetFactory.RemoveVegeWithComponents(vegeData2.id);
                        GameMain.gameScenario.NotifyOnVegetableMined(vegeData2.protoId);
                        // The target is cleared so the next tick re-resolves from the order, which
                        // now finds the vegetable gone.
                        this.miningType = EObjectType.Entity;
                        this.miningId = 0;
                        if (flag)
                        {
                            this.player.AbortOrder();
                        }
                        this.miningTick = 0;
                    }
                }
                else
                {
                    // Without a prototype, the vegetable is removed with no yield.
                    this.miningTick = 0;
                    this.percent = 0f;
                    planetFactory.RemoveVegeWithComponents(vegeData2.id);
                }
            }
            else if (miningType == EObjectType.Vein)
            {
                VeinData veinData2 = planetFactory.GetVeinData(miningId);
                miningProtoId = (int)veinData2.type;
                VeinProto veinProto = LDB.veins.Select((int)veinData2.type);
                if (veinProto != null)
                {
                    this.miningTick += num5;
                    this.player.mecha.coreEnergy -= num3;
                    this.player.mecha.MarkEnergyChange(5, -num2);
                    this.percent = Mathf.Clamp01((float)((double)this.miningTick / (double)(veinProto.MiningTime * 10000)));
                    // The loop lets one tick produce several ores when progress exceeds several
                    // periods. Example: MiningTime 60 gives a period of 600000; 800000 progress
                    // yields one ore and keeps 200000.
                    while (this.miningTick >= veinProto.MiningTime * 10000)
                    {
                        this.miningTick -= veinProto.MiningTime * 10000;
                        // One ore is granted per period only while the vein has amount left. The
                        // vein, the planet's per-type total and the vein group's total are each
                        // reduced by the count actually added.
                        if (planetFactory.veinPool[this.miningId].amount > 0)
                        {
                            int num12 = this.player.package.AddItemStacked(veinProto.MiningItem, 1);
                            if (num12 == 1)
                            {
                                UIItemup.Up(veinProto.MiningItem, num12);
                                UIRealtimeTip.PopupItemGet(veinProto.MiningItem, num12, veinData2.pos + veinData2.pos.normalized * 2f, 0);
                            }
                            planetFactory.veinPool[miningId].amount -= num12;
                            VFEffectEmitter.Emit(veinProto.MiningEffect, veinData2.pos, Maths.SphericalRotation(veinData2.pos, 0f));
                            VFAudio.Create(veinProto.MiningAudio, null, veinData2.pos, true);
                            int veinAmount = planetFactory.veinPool[miningId].amount;
                            // The animation time is 0 at 20000 or more and rises toward 1 as the
                            // vein empties; for example, 10000 left gives 0.5.
                            planetFactory.veinAnimPool[miningId].time = ((veinAmount < 20000) ? (1f - (float)veinAmount * 0.00005f) : 0f);
                            planetFactory.planet.veinAmounts[(int)veinData2.type] -= num12;
                            planetFactory.planet.veinGroups[(int)veinData2.groupIndex].amount -= num12;
                            // A full package aborts the order, drops progress and leaves the loop.
                            if (num12 == 0)
                            {
                                this.player.AbortOrder();
                                this.miningTick = 0;
                                UIRealtimeTip.PopupAhead("无法获得矿物".Translate(), true, 0);
                                break;
                            }
                        }
                        // A depleted vein lowers its group's count, plays the effects once more,
                        // is removed, and the target is cleared.
                        if (planetFactory.veinPool[miningId].amount <= 0)
                        {
                            planetFactory.planet.veinGroups[(int)veinData2.groupIndex].count--;
                            VFEffectEmitter.Emit(veinProto.MiningEffect, veinData2.pos, Maths.SphericalRotation(veinData2.pos, 0f));
                            VFAudio.Create(veinProto.MiningAudio, null, veinData2.pos, true);
                            planetFactory.RemoveVeinWithComponents(veinData2.id);
                            this.miningTick = 0;
                            this.miningType = EObjectType.Entity;
                            this.miningId = 0;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a prototype, the vein is removed with no yield.
                    this.miningTick = 0;
                    this.percent = 0f;
                    planetFactory.RemoveVeinWithComponents(veinData2.id);
                }
            }
            else
            {
                this.miningProtoId = 0;
                this.miningTick = 0;
                this.percent = 0f;
            }
        }
        // The hover tip is skipped in Build mode.
        if (base.controller.cmd.type == ECommand.Build)
        {
            return;
        }
        RaycastLogic raycast = base.controller.cmd.raycast;
        if (raycast.castVein.id > 0)
        {
            // Oil veins and veins beyond 160 units show nothing, and do not fall through to the
            // vegetable branch.
            if (raycast.castHit.dist < 160f && raycast.castVein.type != EVeinType.Oil)
            {
                int productId = raycast.castVein.productId;
                int amount = raycast.castVein.amount;
                // The tip is lifted 1 unit along the direction of the position from the origin.
                Vector3 position = raycast.castVein.pos.normalized * 1f + raycast.castVein.pos;
                UIResourceTip.Show(position, productId, amount, 0.6f);
                return;
            }
        }
        else if (raycast.castVege.id > 0 && raycast.castHit.dist < 160f)
        {
            VegeProto vegeProto2 = LDB.veges.Select(raycast.castVege.protoId);
            // For vegetables, only the first drop entry is shown, with its scale-adjusted count
            // and without the chance roll.
            if (vegeProto2 != null && vegeProto2.MiningItem.Length > 0 && vegeProto2.MiningCount.Length > 0)
            {
                int num13 = vegeProto2.MiningItem[0];
                int num14 = (int)((float)vegeProto2.MiningCount[0] * (raycast.castVege.scl.y * raycast.castVege.scl.y) + 0.5f);
                int protoId = num13;
                int amount2 = num14;
                Vector3 position2 = raycast.castVege.pos.normalized * 1f + raycast.castVege.pos;
                UIResourceTip.Show(position2, protoId, amount2, 0.6f);
            }
        }
    }
    public EObjectType miningType;
    public int miningId;
    public int miningTick;
}
