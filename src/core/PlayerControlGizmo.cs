/*
 * Draws and maintains the on-planet highlight markers for one player: a hover marker for the
 * object under the cursor, a progress ring around the current mining target, a marker at a pending
 * build point, and circles and lines for queued move and mine orders. The Set methods remember the
 * last type and id they were given. They rebuild their markers only when that pair changes, and
 * they close the old marker first. GameTick is the per-frame driver: it prunes and re-aims the
 * order markers against the player's order queue, then passes the mining action and build command
 * state into SetMiningTarget, AlterMiningPercent and SetPrebuildTarget. Order markers are added
 * from outside through AddOrderGizmo and stay in orderGizmos until GameTick drops them.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerControlGizmo
{
	public Player player;

	public PlayerController playerController;

	public Transform playerTrans;

	/// <summary>
	/// Up to three hover markers can be alive at once: a circle for vegetables and veins, a box for
	/// entities and prebuilds, and an extra building gizmo for miners.
	/// </summary>
	private CircleGizmo mouseOverTargetGizmo;

	private BoxGizmo mouseOverBuildingGizmo;

	private BuildingGizmo mouseOverMinerGizmo;

	/// <summary>
	/// Last hovered type and id, compared on each call so that repeating the same target every
	/// frame does not rebuild the markers; they start at the enum default and 0.
	/// </summary>
	private EObjectType mouseOverTargetType;

	private int mouseOverTargetId;

	private CircleGizmo miningTargetGizmo;

	private EObjectType miningTargetType;

	private int miningTargetId;

	/// <summary>
	/// Null means no build marker is shown; while enabled the same instance is kept and moved
	/// rather than recreated.
	/// </summary>
	private CircleGizmo prebuildTargetGizmo;

	/// <summary>
	/// Owns every gizmo created by AddOrderGizmo; each one's relateObject points back to its
	/// OrderNode, which GameTick uses to find the order again.
	/// </summary>
	private List<GizmoBase> orderGizmos;

	public PlayerControlGizmo(Player _player)
	{
		player = _player;
		playerController = player.controller;
		playerTrans = player.transform;
		orderGizmos = new List<GizmoBase>(50);
	}

	public void SetMouseOverTarget(EObjectType tarType, int tarId)
	{
		if (mouseOverTargetType != tarType || mouseOverTargetId != tarId)
		{
			mouseOverTargetType = tarType;
			mouseOverTargetId = tarId;
			// All three hover markers are closed before any new one is built, so a change to id 0
			// simply clears the hover display.
			if (mouseOverTargetGizmo != null)
			{
				mouseOverTargetGizmo.Close();
				mouseOverTargetGizmo = null;
			}
			if (mouseOverBuildingGizmo != null)
			{
				mouseOverBuildingGizmo.Close();
				mouseOverBuildingGizmo = null;
			}
			if (mouseOverMinerGizmo != null)
			{
				mouseOverMinerGizmo.Close();
				mouseOverMinerGizmo = null;
			}
			if (tarId != 0)
			{
				PlanetFactory factory = player.factory;
				Vector3 position = player.position;
				float num = 0f;
				// Fade-in time shared by the vegetable and vein hover circles.
				float multiplier = 0.13f;
				if (tarType == EObjectType.Vegetable)
				{
					VegeData vegeData = factory.vegePool[tarId];
					Assert.Positive(vegeData.id);
					// A pool slot whose id is 0 produces no hover marker.
					if (vegeData.id != 0)
					{
						VegeProto vegeProto = LDB.veges.Select(vegeData.protoId);
						position = vegeData.pos;
						num = vegeProto.CircleRadius;
						mouseOverTargetGizmo = CircleGizmo.Create(2, position, num);
						mouseOverTargetGizmo.multiplier = 2f;
						mouseOverTargetGizmo.alphaMultiplier = 0.7f;
						mouseOverTargetGizmo.fadeInScale = 1.3f;
						mouseOverTargetGizmo.fadeInTime = multiplier;
						mouseOverTargetGizmo.fadeInFalloff = 0.5f;
						mouseOverTargetGizmo.color = Configs.builtin.gizmoColors[2];
						mouseOverTargetGizmo.rotateSpeed = 60f;
						mouseOverTargetGizmo.Open();
					}
				}
				else if (tarType == EObjectType.Vein)
				{
					VeinData veinData = factory.veinPool[tarId];
					Assert.Positive(veinData.id);
					if (veinData.id != 0)
					{
						VeinProto veinProto = LDB.veins.Select((byte)veinData.type);
						position = veinData.pos;
						num = veinProto.CircleRadius;
						mouseOverTargetGizmo = CircleGizmo.Create(2, position, num);
						mouseOverTargetGizmo.multiplier = 2f;
						mouseOverTargetGizmo.alphaMultiplier = 0.7f;
						mouseOverTargetGizmo.fadeInScale = 1.3f;
						mouseOverTargetGizmo.fadeInTime = multiplier;
						mouseOverTargetGizmo.fadeInFalloff = 0.5f;
						mouseOverTargetGizmo.color = Configs.builtin.gizmoColors[2];
						mouseOverTargetGizmo.rotateSpeed = 60f;
						mouseOverTargetGizmo.Open();
					}
				}
				else if (tarType == EObjectType.Entity)
				{
					EntityData entityData = factory.entityPool[tarId];
					Assert.Positive(entityData.id);
					if (entityData.id != 0)
					{
						ItemProto itemProto = LDB.items.Select(entityData.protoId);
						position = entityData.pos;
						num = itemProto.prefabDesc.buildCollider.ext.magnitude * 0.7f;
						// Non-inserters use the prefab's select box at the entity's pose.
						// Inserters use their physics collider instead: x extent grows by 0.1,
						// then the extents are doubled into a full size, e.g. ext.x 0.5 becomes
						// 0.6 and a box width of 1.2, with no centre offset.
						if (entityData.inserterId == 0)
						{
							mouseOverBuildingGizmo = BoxGizmo.Create(entityData.pos, entityData.rot, itemProto.prefabDesc.selectCenter, itemProto.prefabDesc.selectSize);
						}
						else
						{
							ColliderData colliderData = player.planetData.physics.GetColliderData(entityData.colliderId);
							colliderData.ext.x += 0.1f;
							mouseOverBuildingGizmo = BoxGizmo.Create(colliderData.pos, colliderData.q, Vector3.zero, colliderData.ext * 2f);
						}
						mouseOverBuildingGizmo.multiplier = 1f;
						mouseOverBuildingGizmo.alphaMultiplier = itemProto.prefabDesc.selectAlpha;
						mouseOverBuildingGizmo.fadeInScale = 1.3f;
						mouseOverBuildingGizmo.fadeInTime = 0.05f;
						mouseOverBuildingGizmo.fadeInFalloff = 0.5f;
						mouseOverBuildingGizmo.fadeOutScale = 1.3f;
						mouseOverBuildingGizmo.fadeOutTime = 0.05f;
						mouseOverBuildingGizmo.fadeOutFalloff = 0.5f;
						mouseOverBuildingGizmo.color = Color.white;
						mouseOverBuildingGizmo.Open();
						// Miners also get a body-only building gizmo carrying the miner's vein id
						// array as refArr; a null array is swapped for an empty one before
						// CreateGizmo runs.
						if (entityData.minerId > 0)
						{
							BuildGizmoDesc buildGizmoDesc = new BuildGizmoDesc();
							buildGizmoDesc.objId = tarId;
							buildGizmoDesc.item = LDB.items.Select(entityData.protoId);
							if (buildGizmoDesc.item != null)
							{
								buildGizmoDesc.desc = buildGizmoDesc.item.prefabDesc;
								buildGizmoDesc.wpos = entityData.pos;
								buildGizmoDesc.wpos2 = Vector3.zero;
								buildGizmoDesc.wrot = entityData.rot;
								buildGizmoDesc.wrot2 = Quaternion.identity;
								buildGizmoDesc.showBody = true;
								buildGizmoDesc.showGates = false;
								buildGizmoDesc.showSlots = false;
								buildGizmoDesc.refArr = factory.factorySystem.minerPool[entityData.minerId].veins;
								if (buildGizmoDesc.refArr == null)
								{
									buildGizmoDesc.refArr = new int[0];
								}
								buildGizmoDesc.CreateGizmo();
								// If the created gizmo is not a BuildingGizmo, the cast gives null
								// and no miner marker is kept.
								mouseOverMinerGizmo = buildGizmoDesc.gizmo as BuildingGizmo;
							}
						}
					}
				}
				else if (tarType == EObjectType.Prebuild)
				{
					PrebuildData prebuildData = factory.prebuildPool[tarId];
					Assert.Positive(prebuildData.id);
					if (prebuildData.id != 0)
					{
						ItemProto itemProto2 = LDB.items.Select(prebuildData.protoId);
						position = prebuildData.pos;
						num = itemProto2.prefabDesc.buildCollider.ext.magnitude * 0.7f;
						// Prebuilds choose the collider path from the prefab's isInserter flag,
						// since they have no inserterId.
						if (!itemProto2.prefabDesc.isInserter)
						{
							mouseOverBuildingGizmo = BoxGizmo.Create(prebuildData.pos, prebuildData.rot, itemProto2.prefabDesc.selectCenter, itemProto2.prefabDesc.selectSize);
						}
						else
						{
							ColliderData colliderData2 = player.planetData.physics.GetColliderData(prebuildData.colliderId);
							colliderData2.ext.x += 0.1f;
							mouseOverBuildingGizmo = BoxGizmo.Create(colliderData2.pos, colliderData2.q, Vector3.zero, colliderData2.ext * 2f);
						}
						mouseOverBuildingGizmo.multiplier = 1f;
						mouseOverBuildingGizmo.alphaMultiplier = itemProto2.prefabDesc.selectAlpha;
						mouseOverBuildingGizmo.fadeInScale = 1.3f;
						mouseOverBuildingGizmo.fadeInTime = 0.05f;
						mouseOverBuildingGizmo.fadeInFalloff = 0.5f;
						mouseOverBuildingGizmo.fadeOutScale = 1.3f;
						mouseOverBuildingGizmo.fadeOutTime = 0.05f;
						mouseOverBuildingGizmo.fadeOutFalloff = 0.5f;
						mouseOverBuildingGizmo.color = Color.white;
						mouseOverBuildingGizmo.Open();
					}
				}
			}
		}
	}

	public void SetMiningTarget(EObjectType tarType, int tarId)
	{
		if (miningTargetType != tarType || miningTargetId != tarId)
		{
			miningTargetType = tarType;
			miningTargetId = tarId;
			if (miningTargetGizmo != null)
			{
				miningTargetGizmo.Close();
				miningTargetGizmo = null;
			}
			// Unlike the hover path, the ring is created for any nonzero id; for other object
			// types, or a pool slot with id 0, it stays at the player position with radius 0.
			if (tarId != 0)
			{
				PlanetFactory factory = player.factory;
				Vector3 position = player.position;
				float num = 0f;
				if (tarType == EObjectType.Vegetable)
				{
					VegeData vegeData = factory.vegePool[tarId];
					Assert.Positive(vegeData.id);
					if (vegeData.id != 0)
					{
						VegeProto vegeProto = LDB.veges.Select(vegeData.protoId);
						position = vegeData.pos;
						num = vegeProto.CircleRadius;
					}
				}
				else if (tarType == EObjectType.Vein)
				{
					VeinData veinData = factory.veinPool[tarId];
					Assert.Positive(veinData.id);
					if (veinData.id != 0)
					{
						VeinProto veinProto = LDB.veins.Select((byte)veinData.type);
						position = veinData.pos;
						num = veinProto.CircleRadius;
					}
				}
				// Pushes the point 0.1 further from the origin along its own direction, e.g. a
				// magnitude of 200 becomes 200.1.
				position = position.normalized * (position.magnitude + 0.1f);
				// Ring radius is 1.19 times the object's circle radius, e.g. 2.0 gives 2.38.
				miningTargetGizmo = CircleGizmo.Create(3, position, num * 1.19f);
				miningTargetGizmo.multiplier = 2.5f;
				miningTargetGizmo.alphaMultiplier = 1f;
				miningTargetGizmo.fadeInScale = 1.3f;
				miningTargetGizmo.fadeInTime = 0.13f;
				miningTargetGizmo.fadeInFalloff = 0.5f;
				miningTargetGizmo.color = Configs.builtin.gizmoColors[2];
				miningTargetGizmo.rotateSpeed = 0f;
				miningTargetGizmo.Open();
			}
		}
	}

	public void AlterMiningPercent(float percent)
	{
		// Progress is dropped when there is no active ring, so calling this without a mining
		// target is harmless.
		if (miningTargetGizmo != null && miningTargetGizmo.active)
		{
			miningTargetGizmo.percent = percent;
		}
	}

	public void SetPrebuildTarget(bool enable, Vector3 pos)
	{
		if (enable && prebuildTargetGizmo == null)
		{
			prebuildTargetGizmo = CircleGizmo.Create(7, pos, 0.7f);
			prebuildTargetGizmo.autoRefresh = true;
			prebuildTargetGizmo.multiplier = 1.5f;
			prebuildTargetGizmo.alphaMultiplier = 1f;
			prebuildTargetGizmo.fadeInScale = 1.3f;
			prebuildTargetGizmo.fadeInTime = 0.13f;
			prebuildTargetGizmo.fadeInFalloff = 0.5f;
			prebuildTargetGizmo.color = Configs.builtin.gizmoColors[0];
			prebuildTargetGizmo.rotateSpeed = 0f;
			prebuildTargetGizmo.Open();
		}
		else if (!enable && prebuildTargetGizmo != null)
		{
			prebuildTargetGizmo.Close();
			prebuildTargetGizmo = null;
		}
		// Runs on the same call that created the marker too, so a new marker is positioned
		// immediately.
		if (enable && prebuildTargetGizmo != null)
		{
			// Smoothing depends on distance. Under 3 units the marker is tweened at rate 20, and
			// from 3 up to 10 at rate 40. At 10 or more it snaps, e.g. a 12-unit jump is instant.
			float num = (prebuildTargetGizmo.position - pos).magnitude;
			if (num < 3f)
			{
				prebuildTargetGizmo.position = Lerp.Tween(prebuildTargetGizmo.position, pos, 20f);
			}
			else if (num < 10f)
			{
				prebuildTargetGizmo.position = Lerp.Tween(prebuildTargetGizmo.position, pos, 40f);
			}
			else
			{
				prebuildTargetGizmo.position = pos;
			}
		}
	}

	public void AddOrderGizmo(OrderNode order)
	{
		// Only Move and Mine orders get markers; any other order type adds nothing.
		if (order.type == EOrderType.Move)
		{
			CircleGizmo circleGizmo = CircleGizmo.Create(0, order.target, 0.27f);
			circleGizmo.relateObject = order;
			circleGizmo.color = Configs.builtin.gizmoColors[0];
			circleGizmo.fadeInScale = 1.8f;
			circleGizmo.fadeInTime = 0.15f;
			circleGizmo.fadeOutScale = 1.8f;
			circleGizmo.fadeOutTime = 0.15f;
			circleGizmo.Open();
			orderGizmos.Add(circleGizmo);
			// Created from target to player, but GameTick rewrites both ends every tick.
			LineGizmo lineGizmo = LineGizmo.Create(0, order.target, player.position);
			lineGizmo.color = Configs.builtin.gizmoColors[0];
			lineGizmo.relateObject = order;
			lineGizmo.autoRefresh = true;
			lineGizmo.width = 0.4f;
			lineGizmo.alphaMultiplier = 0.15f;
			lineGizmo.Open();
			orderGizmos.Add(lineGizmo);
		}
		else if (order.type == EOrderType.Mine)
		{
			CircleGizmo circleGizmo2 = CircleGizmo.Create(0, order.target, 0.17f);
			circleGizmo2.relateObject = order;
			circleGizmo2.color = Configs.builtin.gizmoColors[2];
			circleGizmo2.multiplier = 2f;
			circleGizmo2.fadeInScale = 1.8f;
			circleGizmo2.fadeInTime = 0.15f;
			circleGizmo2.fadeOutScale = 1.8f;
			circleGizmo2.fadeOutTime = 0.15f;
			circleGizmo2.Open();
			orderGizmos.Add(circleGizmo2);
			// Besides the small target circle, a mine order gets a circle at the mined object's
			// own position and radius, a ring 1.25 times larger rotating at -90, and a line.
			// Neither a vegetable nor a vein falls back to the order target and radius 0.25.
			PlanetFactory factory = player.factory;
			Vector3 vector = order.target;
			float num = 0.25f;
			if (order.objType == EObjectType.Vegetable)
			{
				// Pool entries are read here without the id check the hover path uses.
				VegeData vegeData = factory.vegePool[order.objId];
				VegeProto vegeProto = LDB.veges.Select(vegeData.protoId);
				vector = vegeData.pos;
				num = vegeProto.CircleRadius;
			}
			else if (order.objType == EObjectType.Vein)
			{
				VeinData veinData = factory.veinPool[order.objId];
				VeinProto veinProto = LDB.veins.Select((byte)veinData.type);
				vector = veinData.pos;
				num = veinProto.CircleRadius;
			}
			CircleGizmo circleGizmo3 = CircleGizmo.Create(1, vector, num);
			circleGizmo3.relateObject = order;
			circleGizmo3.color = Configs.builtin.gizmoColors[2];
			circleGizmo3.multiplier = 2f;
			circleGizmo3.fadeInScale = 1.8f;
			circleGizmo3.fadeInTime = 0.15f;
			circleGizmo3.fadeOutScale = 1.8f;
			circleGizmo3.fadeOutTime = 0.15f;
			circleGizmo3.Open();
			orderGizmos.Add(circleGizmo3);
			CircleGizmo circleGizmo4 = CircleGizmo.Create(4, vector, num * 1.25f);
			circleGizmo4.relateObject = order;
			circleGizmo4.color = Configs.builtin.gizmoColors[2];
			circleGizmo4.multiplier = 2f;
			circleGizmo4.alphaMultiplier = 0.7f;
			circleGizmo4.fadeInScale = 1.3f;
			circleGizmo4.fadeInTime = 0.15f;
			circleGizmo4.fadeOutScale = 1.3f;
			circleGizmo4.fadeOutTime = 0.15f;
			circleGizmo4.rotateSpeed = -90f;
			circleGizmo4.Open();
			orderGizmos.Add(circleGizmo4);
			LineGizmo lineGizmo2 = LineGizmo.Create(0, order.target, player.position);
			lineGizmo2.color = Configs.builtin.gizmoColors[2];
			lineGizmo2.relateObject = order;
			lineGizmo2.autoRefresh = true;
			lineGizmo2.width = 0.4f;
			lineGizmo2.multiplier = 5f;
			lineGizmo2.alphaMultiplier = 0.15f;
			lineGizmo2.Open();
			orderGizmos.Add(lineGizmo2);
		}
	}

	public void GameTick()
	{
		// After RemoveAt, i-- makes the loop revisit the slot the next element shifted into.
		for (int i = 0; i < orderGizmos.Count; i++)
		{
			GizmoBase gizmoBase = orderGizmos[i];
			OrderNode rootOrder = gizmoBase.relateObject as OrderNode;
			OrderNode prevOrder = null;
			// The gizmo's own order is passed by ref; a null rootOrder afterwards means the order
			// is gone, and prevOrder is the one queued before it.
			player.orders.FindOrderAndPrevOrder(ref rootOrder, ref prevOrder);
			// Gizmos that are already inactive are only dropped from the list, not closed again.
			if (!gizmoBase.active)
			{
				orderGizmos.RemoveAt(i);
				i--;
				continue;
			}
			if (rootOrder != null)
			{
				LineGizmo lineGizmo = gizmoBase as LineGizmo;
				if (lineGizmo != null)
				{
					// The line runs from this order's target back to the previous order's target,
					// or to the player for the first order in the queue.
					Vector3 vector = rootOrder.target;
					Vector3 vector2 = ((prevOrder == null) ? player.position : prevOrder.target);
					float num = Vector3.Distance(vector, vector2);
					Vector3 normalized = (vector2 - vector).normalized;
					float num2 = 0.25f;
					// Both ends are pulled inward along the line, 0.25 at the target end and 1 at
					// the player end, or 0.25 when that end is another order.
					float num3 = ((prevOrder == null) ? 1f : 0.25f);
					vector += normalized * num2;
					vector2 -= normalized * num3;
					lineGizmo.startPoint = vector;
					lineGizmo.endPoint = vector2;
					// Fades short lines: a distance of 1 or less gives alpha 0, 1.5 gives 0.075,
					// and 2 or more gives the full 0.15.
					lineGizmo.alphaMultiplier = 0.15f * Mathf.Clamp01(num - 1f);
				}
			}
			else
			{
				gizmoBase.Close();
				orderGizmos.RemoveAt(i);
				i--;
			}
		}
		// With no mining action, the call with id 0 clears the ring through SetMiningTarget's
		// id-zero path.
		PlayerAction_Mine actionMine = player.controller.actionMine;
		if (actionMine != null)
		{
			SetMiningTarget(actionMine.miningType, actionMine.miningId);
			// Progress is inverted for the ring, e.g. an action percent of 0.3 sets 0.7.
			AlterMiningPercent(1f - actionMine.percent);
		}
		else
		{
			SetMiningTarget(EObjectType.Entity, 0);
		}
		CommandState cmd = player.controller.cmd;
		// The build marker shows only for a Build command with state above 0 and mode 1, placed at
		// cmd.test.
		if (cmd.type == ECommand.Build && cmd.state > 0 && cmd.mode == 1)
		{
			SetPrebuildTarget(enable: true, cmd.test);
		}
		else
		{
			SetPrebuildTarget(enable: false, Vector3.zero);
		}
	}
}
