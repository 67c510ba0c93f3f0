/*
 * Drives building and destroying in the player's build command. Modes come from cmd.mode: 1 is a
 * single building, 2 a belt line, 3 an inserter, 4 a foundation, and -1 destroys. PrepareBuild
 * rebuilds buildPreviews on each call. Along the way it fills the shared targets and slots
 * (pickTarget, insertTarget, pickSlot, insertSlot, stackTarget, inserterCells, the reform arrays)
 * and condition. GameTick routes to DestructTick or BuildTick, which on a confirm click turn those
 * previews into prebuilds and wire their connections. Belt and inserter modes need two clicks: the
 * first stores dragStart and sets cmd.stage to 1, the second builds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerAction_Build : PlayerAction
{
	public override void Init(Player _player)
	{
		base.Init(_player);
		this.yaw = 0f;
		this.condition = EBuildCondition.Ok;
		this.reformType = 0;
		this.reformSize = 1;
		this.veinBuried = false;
		this.handItemBeforeDestructing = 0;
		this.lastHandItemId = 0;
		this.destructing = false;
		this.copyProtoId = 0;
		this.copyObjId = 0;
		this.buildPreviews = new List<BuildPreview>();
		this.previewPose = new Pose(Vector3.zero, Quaternion.identity);
		// snaps is the buffer SnapLineNonAlloc fills for belt lines and inserter spans.
		// reformPoints and reformIndices are passed together to ReformSnap and read in step by
		// Reform.
		this.snaps = new Vector3[160];
		this.reformPoints = new Vector3[100];
		this.reformIndices = new int[100];
	}

	public override void Free()
	{
		this.copyProtoId = 0;
		this.copyObjId = 0;
		this.handItemBeforeDestructing = 0;
		// The previews are cleared before base.Free nulls player and controller.
		this.buildPreviews.Clear();
		base.Free();
	}

	public void ResetOnHandChange()
	{
		this.yaw = 0f;
		this.condition = EBuildCondition.Ok;
		this.showingAltitude = 0;
		this.buildPreviews.Clear();
		// Ends any half-made drag, so a new item in hand starts with a fresh first click.
		this.controller.cmd.stage = 0;
		this.controller.cmd.state = 0;
	}

	public void SetCopyInfo(int protoId, int objId)
	{
		this.copyProtoId = protoId;
		this.copyObjId = objId;
	}

	public void NotifyBuilt(int preObjId, int postObjId)
	{
		// When the copied object is built it gets a new id; this keeps copyObjId on the same
		// object.
		if (this.copyObjId != 0 && this.copyObjId == preObjId)
		{
			this.copyObjId = postObjId;
		}
	}

	public void NotifyDestruct(int objId)
	{
		if (this.copyObjId != 0 && this.copyObjId == objId)
		{
			// Forgets the copy source once it is destroyed.
			this.copyProtoId = 0;
			this.copyObjId = 0;
		}
	}

	// each tick in build mode: the previews of what a click would place, at the cursor snapped to the planet's grid, and their conditions
	public void PrepareBuild()
	{
		this.buildPreviews.Clear();
		// state 0 keeps BuildTick from acting until a valid cursor is found below.
		this.controller.cmd.state = 0;
		this.condition = EBuildCondition.Ok;
		PlanetFactory factory = this.player.factory;
		RaycastLogic raycast = this.controller.cmd.raycast;
		// A ray that hit nothing leaves dist at or below zero.
		this.cursorValid = factory != null && raycast != null && raycast.castHit.dist > 0f;
		if (!this.cursorValid)
		{
			return;
		}
		int mode = this.controller.cmd.mode;
		if (VFInput.rotate.onDown)
		{
			// While a belt is being dragged, the rotate key flips path between 0 and 1 to choose
			// the line's bend. Otherwise it turns yaw by 90 degrees, so 270 + 90 wraps to 0.
			if (mode == 2 && this.controller.cmd.stage == 1)
			{
				this.path = 1 - this.path;
			}
			else
			{
				this.yaw = Mathf.Repeat(this.yaw + 90f, 360f);
			}
		}
		if (VFInput.counterRotate.onDown)
		{
			this.yaw = Mathf.Repeat(this.yaw - 90f, 360f);
		}
		if (mode == 2)
		{
			// Altitude runs from 0 to 10 and the zero key resets it. Each step lifts the cursor
			// 1.3333333 units along the radius, so 3 steps lift it 4 units.
			this.showingAltitude = VFInput.zeroKey.onDown ? 0 : Mathf.Clamp(this.showingAltitude + (VFInput.upArrow.onDown ? 1 : 0) - (VFInput.dnArrow.onDown ? 1 : 0), 0, 10);
		}
		if (mode == 4)
		{
			// The brush size runs from 1 to 10 and is passed to ReformSnap and Reform.
			this.reformSize = Mathf.Clamp(this.reformSize + (VFInput.reformPlusKey.onDown ? 1 : 0) - (VFInput.reformMinusKey.onDown ? 1 : 0), 1, 10);
		}
		Vector3 cursor = this.player.planetData.aux.Snap(raycast.castHit.point, true, false);
		cursor += cursor.normalized * ((float)this.showingAltitude * 1.3333333f);
		// state 1 lets a confirm click act; test keeps the unsnapped hit point.
		this.controller.cmd.state = 1;
		this.controller.cmd.target = cursor;
		this.controller.cmd.test = raycast.castHit.point;
		ItemProto itemProto = LDB.items.Select(this.player.inhandItemId);
		// With no item or no build mode, only the cursor is shown and no previews are made.
		if (itemProto == null || mode <= 0)
		{
			return;
		}
		if (mode == 4)
		{
			// ReformSnap fills the cell points and grid indices and gives their count and centre.
			// The early return skips DetermineConditions, so Reform does its own checks.
			this.reformCount = this.player.planetData.aux.ReformSnap(raycast.castHit.point, this.reformSize, this.reformType, 0, this.reformPoints, this.reformIndices, factory.platformSystem, out this.reformCenter);
			this.controller.cmd.target = this.reformCenter;
			return;
		}
		if (itemProto.prefabDesc == null)
		{
			return;
		}
		int castEntityId = 0; // the building under the cursor, through the trees and veins before it
		// The scan stops at the first hit of any other type, so such a hit in front of a building
		// leaves castEntityId at 0.
		for (int i = 0; i < raycast.castAllCount && (raycast.castAll[i].objType == EObjectType.Vegetable || raycast.castAll[i].objType == EObjectType.Vein || raycast.castAll[i].objType == EObjectType.Entity); i++)
		{
			if (raycast.castAll[i].objType == EObjectType.Entity)
			{
				castEntityId = raycast.castAll[i].objId;
				break;
			}
		}
		// Only a non-belt building with a free slot of the needed kind counts: an output to take
		// from on the first click, an input on the second.
		if (mode == 2 && castEntityId > 0 && factory.entityPool[castEntityId].beltId == 0 && this.FreeSlot(factory, castEntityId, this.controller.cmd.stage == 0, Vector3.zero) >= 0)
		{
			cursor = factory.entityPool[castEntityId].pos; // a belt line started or ended on a building's free slot runs from or to its middle, wherever its top is pointed
			this.controller.cmd.target = cursor;
		}
		// In stage 1 the start stays at the first click and the building there is the one to pick
		// from. The building under the cursor becomes the one to insert into.
		Vector3 start = (this.controller.cmd.stage == 1) ? this.dragStart : cursor;
		this.pickTarget = (this.controller.cmd.stage == 1) ? this.dragStartEntity : castEntityId;
		this.insertTarget = (this.controller.cmd.stage == 1) ? castEntityId : 0;
		this.stackTarget = 0;
		if (mode == 2)
		{
			int count = this.player.planetData.aux.SnapLineNonAlloc(start, cursor, ref this.path, this.snaps);
			for (int i = 0; i < count; i++)
			{
				// Each point is pushed to the start's radius, so the whole line keeps the start's
				// altitude.
				Vector3 pos = this.snaps[i].normalized * start.magnitude;
				// The last point extends the step from the one before it. A line of a single point
				// takes itself, which gives a zero forward and falls back to yaw.
				Vector3 next = (i + 1 < count) ? this.snaps[i + 1] : (this.snaps[i] + (this.snaps[i] - ((i > 0) ? this.snaps[i - 1] : this.snaps[i])));
				Vector3 forward = next - this.snaps[i];
				// Removing the radial part keeps each belt facing along the surface, with its up
				// along pos.
				forward -= pos.normalized * Vector3.Dot(forward, pos.normalized);
				Quaternion rot = (forward.sqrMagnitude > 0.0001f) ? Quaternion.LookRotation(forward, pos) : Maths.SphericalRotation(pos, this.yaw);
				this.AddPreview(itemProto, pos, rot, pos, rot);
			}
			this.PrepareBeltEnds(factory);
			this.path = (this.controller.cmd.stage == 0) ? 0 : this.path; // each drag takes its bend from where it is first dragged
		}
		else
		{
			// For mode 1 the start and end are the same snapped point. For an inserter in stage 1
			// they are the drag start and the cursor.
			this.AddPreview(itemProto, start, Maths.SphericalRotation(start, this.yaw), cursor, Maths.SphericalRotation(cursor, this.yaw));
		}
		// Stacking needs a multi-level item placed on a building of the same prototype.
		if (mode == 1 && castEntityId > 0 && itemProto.prefabDesc.multiLevel && factory.entityPool[castEntityId].protoId == itemProto.ID)
		{
			this.PrepareStack(factory, castEntityId);
		}
		if (mode == 3)
		{
			this.PrepareInserter(factory, itemProto.prefabDesc, start, cursor);
		}
		this.DetermineConditions(factory);
	}

	// a belt line started on a building's free slot (or a belt's free output) takes from it, and one ended on a free slot (or a belt's
	// free input) puts into it: the belts that would stand inside the building are left out and the line's end joins the slot nearest to it
	private void PrepareBeltEnds(PlanetFactory factory)
	{
		this.pickSlot = this.FreeSlot(factory, this.pickTarget, true, Vector3.zero);
		this.insertSlot = this.FreeSlot(factory, this.insertTarget, false, Vector3.zero);
		// insertSlot >= 0 implies insertTarget > 0, because FreeSlot returns -1 for ids up to 0.
		// The line is cut back from its end until its last belt lies outside the target.
		while (this.insertSlot >= 0 && this.buildPreviews.Count > 0 && this.Inside(factory, this.insertTarget, this.buildPreviews[this.buildPreviews.Count - 1].lpos))
		{
			this.buildPreviews.RemoveAt(this.buildPreviews.Count - 1);
		}
		while (this.pickSlot >= 0 && this.buildPreviews.Count > 0 && this.Inside(factory, this.pickTarget, this.buildPreviews[0].lpos))
		{
			this.buildPreviews.RemoveAt(0);
		}
		if (this.buildPreviews.Count > 0)
		{
			// Now that the ends are known, the slot nearest each end is chosen. If every preview
			// was removed, the first-pass slots stand.
			this.pickSlot = this.FreeSlot(factory, this.pickTarget, true, this.buildPreviews[0].lpos);
			this.insertSlot = this.FreeSlot(factory, this.insertTarget, false, this.buildPreviews[this.buildPreviews.Count - 1].lpos);
		}
	}

	// the free slot of a building (its model's slot poses, none on an upper level of a stack) nearest to a point, or of a belt
	// (its output 0, its inputs 1 to 3); -1 for none
	private int FreeSlot(PlanetFactory factory, int entityId, bool output, Vector3 near)
	{
		if (entityId <= 0)
		{
			return -1;
		}
		EntityData entity = factory.entityPool[entityId];
		PrefabDesc desc = LDB.items.Select(entity.protoId).prefabDesc;
		// A belt has one output, slot 0, and takes inputs on slots 1 to 3, which is why the loop
		// starts at 1 for inputs.
		int count = desc.isBelt ? (output ? 1 : 4) : desc.slotPoses.Length;
		factory.ReadObjectConn(entityId, 14, out bool _, out int below, out int _);
		// Connection 14 is what a stacked building stands on. A building that stands on another
		// offers no slots, so the result is -1.
		if (desc.multiLevel && below != 0)
		{
			count = 0;
		}
		int slot = -1;
		float dist = float.MaxValue;
		for (int i = (desc.isBelt && !output) ? 1 : 0; i < count; i++)
		{
			factory.ReadObjectConn(entityId, i, out bool _, out int other, out int _);
			// Belt slots all score 0, so the lowest free one wins. For buildings, ties also go to
			// the lower index because the test is strictly less.
			float d = desc.isBelt ? 0f : (entity.pos + entity.rot * desc.slotPoses[i].position - near).sqrMagnitude;
			if (other == 0 && d < dist)
			{
				slot = i;
				dist = d;
			}
		}
		return slot;
	}

	// a point within a building's build box, seen from above
	private bool Inside(PlanetFactory factory, int entityId, Vector3 pos)
	{
		ColliderData box = LDB.items.Select(factory.entityPool[entityId].protoId).prefabDesc.buildCollider;
		// The point is moved into the box's frame. Only x and z are compared, so height is
		// ignored.
		Vector3 local = Quaternion.Inverse(factory.entityPool[entityId].rot) * (pos - factory.entityPool[entityId].pos) - box.pos;
		return Mathf.Abs(local.x) < box.ext.x && Mathf.Abs(local.z) < box.ext.z;
	}

	// a storage or tank placed on one of its kind stands on the top of that stack, its slot 14 on the top's slot 15
	private void PrepareStack(PlanetFactory factory, int entityId)
	{
		int top = entityId;
		// Follows connection 15 upward, at most 256 steps, to reach the top of the stack.
		for (int i = 0; i < 256; i++)
		{
			factory.ReadObjectConn(top, 15, out bool _, out int above, out int _);
			if (above <= 0)
			{
				break;
			}
			top = above;
		}
		BuildPreview buildPreview = this.buildPreviews[0];
		ColliderData box = buildPreview.desc.buildCollider;
		// The preview's box centre height plus its half height sets the lift along the top's
		// radius. For box.pos.y 2 and ext.y 2, it stands 4 units above the top's position.
		buildPreview.lpos = buildPreview.lpos2 = factory.entityPool[top].pos + factory.entityPool[top].pos.normalized * (box.pos.y + box.ext.y);
		buildPreview.lrot = buildPreview.lrot2 = factory.entityPool[top].rot;
		// BuildTick links stackTarget's slot 15 to the new prebuild's slot 14.
		this.stackTarget = top;
	}

	// an inserter picks from the building under its drag's start and inserts into the one under the cursor; its tip shows the ends,
	// the trips a second over the grid cells it spans (up to the four a built inserter's swing counts) and the filters of what it picks from
	private void PrepareInserter(PlanetFactory factory, PrefabDesc desc, Vector3 start, Vector3 cursor)
	{
		// A local path of 0 keeps the inserter's snapping from changing the belt line's bend.
		int line = 0;
		UIInserterBuildTip tip = UIRoot.instance.uiGame.inserterBuildTip;
		tip.desc = desc;
		tip.position = (start + cursor) * 0.5f;
		tip.position1 = start;
		tip.position2 = cursor;
		tip.direction = cursor - start;
		// Cells are snapped points minus one, so 3 points give 2 cells. Above 4 cells,
		// DetermineConditions gives TooFar.
		this.inserterCells = this.player.planetData.aux.SnapLineNonAlloc(start, cursor, ref line, this.snaps) - 1;
		tip.gridLen = Mathf.Min(this.inserterCells, 4);
		// Belt ends and building ends are flagged separately, so a belt sets only outputBelt or
		// inputBelt.
		tip.outputBelt = this.pickTarget > 0 && factory.entityPool[this.pickTarget].beltId > 0;
		tip.inputBelt = this.insertTarget > 0 && factory.entityPool[this.insertTarget].beltId > 0;
		tip.output = this.pickTarget > 0 && !tip.outputBelt;
		tip.input = this.insertTarget > 0 && !tip.inputBelt;
		tip.SetOutputEntity(this.pickTarget);
		tip._Open();
	}

	private void AddPreview(ItemProto itemProto, Vector3 pos, Quaternion rot, Vector3 pos2, Quaternion rot2)
	{
		BuildPreview buildPreview = new BuildPreview();
		buildPreview.item = itemProto;
		buildPreview.desc = itemProto.prefabDesc;
		buildPreview.lpos = pos;
		buildPreview.lrot = rot;
		buildPreview.lpos2 = pos2;
		buildPreview.lrot2 = rot2;
		this.buildPreviews.Add(buildPreview);
	}

	private void DetermineConditions(PlanetFactory factory)
	{
		// Items in hand and in the package together limit how many previews can be built.
		int items = this.player.inhandItemCount + this.player.package.GetItemCount(this.player.inhandItemId);
		for (int i = 0; i < this.buildPreviews.Count; i++)
		{
			BuildPreview buildPreview = this.buildPreviews[i];
			// Checks are ordered, so each preview reports only the first that fails: reach,
			// collision, inserter length, veins, water, then items.
			if ((buildPreview.lpos - this.player.position).magnitude > this.player.mecha.buildArea)
			{
				buildPreview.condition = EBuildCondition.OutOfReach;
			}
			else if (this.Collides(factory, buildPreview))
			{
				buildPreview.condition = EBuildCondition.Collide;
			}
			else if (buildPreview.desc.isInserter && this.inserterCells > 4)
			{
				buildPreview.condition = EBuildCondition.TooFar;
			}
			else if ((buildPreview.desc.minerType == EMinerType.Vein || buildPreview.desc.minerType == EMinerType.Oil) && this.CoverVeins(factory, buildPreview) == 0)
			{
				buildPreview.condition = EBuildCondition.NeedResource;
			}
			else if (buildPreview.desc.minerType == EMinerType.Water && (factory.planet.waterItemId <= 0 || factory.planet.data.QueryModifiedHeight(buildPreview.lpos) > factory.planet.radius + factory.planet.waterHeight))
			{
				buildPreview.condition = EBuildCondition.NeedWater;
			}
			else if (i >= items)
			{
				buildPreview.condition = EBuildCondition.NotEnoughItem;
			}
			// Once condition leaves Ok it keeps the first preview condition that moved it, which
			// BuildTick then shows.
			if (this.condition == EBuildCondition.Ok)
			{
				this.condition = buildPreview.condition;
			}
		}
	}

	// the veins of a miner's kind (oil or not) under its build box, which the miner takes; their count
	private int CoverVeins(PlanetFactory factory, BuildPreview buildPreview)
	{
		ColliderData box = buildPreview.desc.buildCollider;
		List<int> veins = new List<int>();
		for (int i = 1; i < factory.veinCursor; i++)
		{
			Vector3 local = Quaternion.Inverse(buildPreview.lrot) * (factory.veinPool[i].pos - buildPreview.lpos) - box.pos;
			// veinPool[i].id == i marks an entry in use. Oil veins match only oil miners. A vein
			// counts when it is inside the box in x and z and within 10 units in height.
			if (factory.veinPool[i].id == i && (factory.veinPool[i].type == EVeinType.Oil) == (buildPreview.desc.minerType == EMinerType.Oil) && Mathf.Abs(local.x) < box.ext.x && Mathf.Abs(local.z) < box.ext.z && Mathf.Abs(local.y) < 10f)
			{
				veins.Add(i);
			}
		}
		// refArr and refCount are copied into the prebuild by BuildTick.
		buildPreview.refArr = veins.ToArray();
		buildPreview.refCount = veins.Count;
		return veins.Count;
	}

	// the preview's build box against the boxes of the buildings and prebuilds already placed, but for the ends of an inserter or a belt line
	private bool Collides(PlanetFactory factory, BuildPreview buildPreview)
	{
		ColliderData box = buildPreview.desc.buildCollider;
		Vector3 center = buildPreview.lpos + buildPreview.lrot * box.pos;
		ColliderContainer[] colChunks = factory.planet.physics.colChunks;
		for (int i = 0; i < colChunks.Length; i++)
		{
			// Each chunk's pool is read from index 1 up to its cursor; idType 0 marks an unused
			// entry.
			for (int j = 1; j < colChunks[i].cursor; j++)
			{
				ColliderData other = colChunks[i].colliderPool[j];
				// Colliders more than 20 units from the centre are skipped before the full test. A
				// non-box collider is tested as a box with all half extents equal to its radius.
				if (other.idType != 0 && (other.objType == EObjectType.Entity || other.objType == EObjectType.Prebuild) && !((buildPreview.desc.isInserter || buildPreview.desc.isBelt) && other.objType == EObjectType.Entity && (other.objId == this.pickTarget || other.objId == this.insertTarget)) && (other.pos - center).sqrMagnitude < 400f && PlayerAction_Build.Overlap(center, buildPreview.lrot * box.q, box.ext, other.pos, other.q, (other.shape == EColliderShape.Box) ? other.ext : (Vector3.one * other.radius)))
				{
					return true;
				}
			}
		}
		return false;
	}

	// separating axis test of two oriented boxes (half extents), touching faces apart
	private static bool Overlap(Vector3 ca, Quaternion qa, Vector3 ea, Vector3 cb, Quaternion qb, Vector3 eb)
	{
		Vector3[] a = new Vector3[] { qa * Vector3.right, qa * Vector3.up, qa * Vector3.forward };
		Vector3[] b = new Vector3[] { qb * Vector3.right, qb * Vector3.up, qb * Vector3.forward };
		Vector3 d = cb - ca;
		for (int i = 0; i < 15; i++)
		{
			// The 15 axes are the 3 face axes of each box plus the 9 cross products of their
			// edges. Parallel edges give a zero cross product, and those axes are skipped.
			Vector3 axis = (i < 3) ? a[i] : ((i < 6) ? b[i - 3] : Vector3.Cross(a[(i - 6) / 3], b[(i - 6) % 3]));
			if (axis.sqrMagnitude < 1E-06f)
			{
				continue;
			}
			axis.Normalize();
			float ra = Mathf.Abs(Vector3.Dot(a[0], axis)) * ea.x + Mathf.Abs(Vector3.Dot(a[1], axis)) * ea.y + Mathf.Abs(Vector3.Dot(a[2], axis)) * ea.z;
			float rb = Mathf.Abs(Vector3.Dot(b[0], axis)) * eb.x + Mathf.Abs(Vector3.Dot(b[1], axis)) * eb.y + Mathf.Abs(Vector3.Dot(b[2], axis)) * eb.z;
			// Boxes count as apart on an axis when the gap reaches the sum of projected radii
			// minus 0.01. Two unit cubes 0.995 apart along x test as separate, and 0.98 apart as
			// overlapping.
			if (Mathf.Abs(Vector3.Dot(d, axis)) >= ra + rb - 0.01f)
			{
				return false;
			}
		}
		return true;
	}

	public override void GameTick(long timei)
	{
		if (this.controller.cmd.type != ECommand.Build || this.controller.cmd.mode != 3)
		{
			// The inserter tip closes whenever the command is not inserter building.
			UIRoot.instance.uiGame.inserterBuildTip._Close();
		}
		if (this.controller.cmd.type == ECommand.Build && this.controller.cmd.mode == -1)
		{
			if (!this.destructing)
			{
				this.destructing = true;
				// lastHandItemId is written only on building ticks, so it holds the item from the
				// tick before destroying began.
				this.handItemBeforeDestructing = this.lastHandItemId;
			}
			this.DestructTick();
			return;
		}
		if (this.destructing)
		{
			this.destructing = false;
			if (this.handItemBeforeDestructing > 0 && this.player.inhandItemId == 0 && this.controller.cmd.type == ECommand.Build)
			{
				// The item is restored only if the hand is still empty and the build command is
				// still active.
				this.player.SetHandItems(this.handItemBeforeDestructing, 0, 0);
			}
			this.handItemBeforeDestructing = 0;
		}
		this.lastHandItemId = this.player.inhandItemId;
		this.BuildTick();
	}

	private void BuildTick()
	{
		PlanetFactory factory = this.player.factory;
		CommandState cmd = this.controller.cmd;
		if (cmd.type != ECommand.Build || factory == null || VFInput.shift)
		{
			return;
		}
		if (VFInput.rtsCancel.onDown && !VFInput.onGUI)
		{
			// Cancel steps back one level per press: first the drag, then the item in hand, then
			// the build command.
			if (cmd.stage > 0)
			{
				this.controller.cmd.stage = 0;
			}
			else if (cmd.mode > 0)
			{
				this.player.SetHandItems(0, 0, 0);
			}
			else
			{
				this.controller.cmd.type = ECommand.None;
			}
			return;
		}
		if (cmd.mode <= 0 || cmd.state <= 0 || !VFInput.rtsConfirm.onDown)
		{
			return;
		}
		// The click is consumed here, so it is not handled again elsewhere.
		VFInput.UseRtsConfirm();
		if (cmd.mode == 4)
		{
			this.Reform(factory);
			return;
		}
		if ((cmd.mode == 2 || cmd.mode == 3) && cmd.stage == 0)
		{
			// The first click of a belt or inserter only stores the start point and the building
			// there, for the next PrepareBuild call.
			this.controller.cmd.stage = 1;
			this.dragStart = cmd.target;
			this.dragStartEntity = this.pickTarget;
			return;
		}
		if (this.condition != EBuildCondition.Ok)
		{
			UIRealtimeTip.Popup(PlayerAction_Build.ConditionText(this.condition), true, 0);
			return;
		}
		for (int i = 0; i < this.buildPreviews.Count; i++)
		{
			BuildPreview buildPreview = this.buildPreviews[i];
			if (this.player.inhandItemCount > 0)
			{
				// The hand is used first; otherwise one item comes from the end of the package.
				this.player.UseHandItems(1);
			}
			else
			{
				int itemId = buildPreview.item.ID;
				int count = 1;
				this.player.package.TakeTailItems(ref itemId, ref count, false);
			}
			PrebuildData prebuild = default(PrebuildData);
			prebuild.protoId = (short)buildPreview.item.ID;
			prebuild.pos = buildPreview.lpos;
			prebuild.rot = buildPreview.lrot;
			prebuild.pos2 = buildPreview.lpos2;
			prebuild.rot2 = buildPreview.lrot2;
			prebuild.filterId = buildPreview.desc.isInserter ? UIRoot.instance.uiGame.inserterBuildTip.selectedFilter : 0;
			prebuild.refCount = buildPreview.desc.isInserter ? UIRoot.instance.uiGame.inserterBuildTip.gridLen : buildPreview.refCount; // the cells an inserter spans set its swing time; a miner's veins
			prebuild.refArr = buildPreview.refArr;
			// Prebuild ids are stored negated, so connections can tell them apart from entity ids.
			buildPreview.objId = -factory.AddPrebuildDataWithComponents(prebuild);
			if (buildPreview.desc.isInserter && this.pickTarget > 0)
			{
				// An inserter takes on its slot 1 from pickTarget and gives on its slot 0 to
				// insertTarget.
				factory.WriteObjectConn(buildPreview.objId, 1, false, this.pickTarget, -1);
			}
			if (buildPreview.desc.isInserter && this.insertTarget > 0)
			{
				factory.WriteObjectConn(buildPreview.objId, 0, true, this.insertTarget, -1);
			}
			if (i > 0 && buildPreview.desc.isBelt)
			{
				// Each belt's output, slot 0, feeds the next belt's input, slot 1.
				factory.WriteObjectConn(this.buildPreviews[i - 1].objId, 0, true, buildPreview.objId, 1);
			}
			if (i == 0 && buildPreview.desc.isBelt && this.pickSlot >= 0)
			{
				factory.WriteObjectConn(buildPreview.objId, 1, false, this.pickTarget, this.pickSlot);
			}
			if (i == this.buildPreviews.Count - 1 && buildPreview.desc.isBelt && this.insertSlot >= 0)
			{
				factory.WriteObjectConn(buildPreview.objId, 0, true, this.insertTarget, this.insertSlot);
			}
			if (this.stackTarget > 0)
			{
				factory.WriteObjectConn(this.stackTarget, 15, true, buildPreview.objId, 14);
			}
		}
		// Returning to stage 0 makes the next click start a new line.
		this.controller.cmd.stage = 0;
	}

	// paints foundation on the cursor's cells: the ground is levelled with sand and each newly paved cell takes one foundation
	private void Reform(PlanetFactory factory)
	{
		PlatformSystem platformSystem = factory.platformSystem;
		int cells = 0;
		for (int i = 0; i < this.reformCount; i++)
		{
			// Only grid cells that are still bare are counted, since each needs one foundation
			// item.
			if (this.reformIndices[i] >= 0 && platformSystem.reformData[this.reformIndices[i]] == 0)
			{
				cells++;
			}
		}
		// The levelling radius is the brush size times 0.7, so size 5 gives 3.5. The returned
		// amount is the sand the levelling costs.
		int sand = factory.ComputeFlattenTerrainReform(this.reformPoints, this.reformCenter, (float)this.reformSize * 0.7f, this.reformCount, 3f, 1f);
		// Items and sand are both checked before anything changes, so a failing click leaves the
		// terrain and inventory as they were.
		if (this.player.inhandItemCount + this.player.package.GetItemCount(this.player.inhandItemId) < cells)
		{
			UIRealtimeTip.Popup(PlayerAction_Build.ConditionText(EBuildCondition.NotEnoughItem), true, 0);
			return;
		}
		if (this.player.sandCount < sand)
		{
			UIRealtimeTip.Popup("沙土不足".Translate(), true, 0);
			return;
		}
		factory.FlattenTerrainReform(this.reformCenter, (float)this.reformSize * 0.7f, this.reformSize, this.veinBuried, 3f);
		this.player.SetSandCount(this.player.sandCount - sand);
		for (int j = 0; j < this.reformCount; j++)
		{
			if (this.reformIndices[j] >= 0 && platformSystem.reformData[this.reformIndices[j]] == 0)
			{
				// Stores reformType + 1, so 0 keeps meaning unpaved.
				platformSystem.reformData[this.reformIndices[j]] = (byte)(this.reformType + 1);
				if (this.player.UseHandItems(1) == 0)
				{
					int itemId = this.player.inhandItemId;
					int count = 1;
					this.player.package.TakeTailItems(ref itemId, ref count, false);
				}
			}
		}
	}

	/// <summary>
	/// Gives the translated message for a failed condition, or an empty string for Ok and any other
	/// value.
	/// </summary>
	public static string ConditionText(EBuildCondition condition)
	{
		switch (condition)
		{
		case EBuildCondition.OutOfReach:
			return "超出建造范围".Translate();
		case EBuildCondition.Collide:
			return "与其他建筑碰撞".Translate();
		case EBuildCondition.NotEnoughItem:
			return "物品不足".Translate();
		case EBuildCondition.NeedResource:
			return "没有可开采的矿脉".Translate();
		case EBuildCondition.NeedWater:
			return "需要水源".Translate();
		case EBuildCondition.TooFar:
			return "距离太远".Translate();
		}
		return string.Empty;
	}

	private void DestructTick()
	{
		PlanetFactory factory = this.player.factory;
		RaycastLogic raycast = this.controller.cmd.raycast;
		if (VFInput.rtsCancel.onDown && !VFInput.onGUI)
		{
			// Cancel leaves destroy mode and the build command at once.
			this.controller.cmd.type = ECommand.None;
			this.controller.cmd.mode = 0;
			return;
		}
		if (factory == null || raycast == null || !VFInput.rtsConfirm.onDown)
		{
			return;
		}
		int objId = 0;
		int protoId = 0;
		Vector3 pos = Vector3.zero;
		// An entity under the cursor takes precedence over a prebuild. A prebuild's id is negated
		// to match the convention in BuildTick.
		if (raycast.castEntity.id > 0)
		{
			objId = raycast.castEntity.id;
			protoId = factory.entityPool[objId].protoId;
			pos = factory.entityPool[objId].pos;
		}
		else if (raycast.castPrebuild.id > 0)
		{
			objId = -raycast.castPrebuild.id;
			protoId = factory.prebuildPool[-objId].protoId;
			pos = factory.prebuildPool[-objId].pos;
		}
		if (objId == 0)
		{
			return;
		}
		if ((pos - this.player.position).magnitude > this.player.mecha.buildArea)
		{
			UIRealtimeTip.Popup(PlayerAction_Build.ConditionText(EBuildCondition.OutOfReach), true, 0);
			return;
		}
		int destructProtoId = protoId;
		factory.DestructFinally(this.player, objId, ref destructProtoId);
		if (protoId > 0)
		{
			// One item of the destroyed prototype goes back to the package.
			this.player.package.AddItemStacked(protoId, 1);
		}
		// The click is consumed only when something was destroyed; the earlier returns leave it
		// unused.
		VFInput.UseRtsConfirm();
	}

	public static bool buildTargetAutoMove = true;

	public List<BuildPreview> buildPreviews;

	public Pose previewPose;

	public bool cursorValid;

	public EBuildCondition condition;

	public float yaw;

	/// <summary>
	/// 0 or 1; chooses which way SnapLineNonAlloc bends a belt line.
	/// </summary>
	public int path;

	public int showingAltitude;

	public Vector3 dragStart;

	public int dragStartEntity;

	/// <summary>
	/// The building a belt or inserter takes from; 0 for none.
	/// </summary>
	public int pickTarget;

	public int insertTarget;

	/// <summary>
	/// Slot indices from FreeSlot, or -1 when no slot is free.
	/// </summary>
	public int pickSlot;

	public int insertSlot;

	public int stackTarget;

	public int inserterCells;

	private Vector3[] snaps;

	public int reformType;

	public int reformSize;

	public int reformCount;

	public Vector3 reformCenter;

	public Vector3[] reformPoints;

	public int[] reformIndices;

	public bool veinBuried;

	public int handItemBeforeDestructing;

	public int lastHandItemId;

	public bool destructing;

	public int copyProtoId;

	public int copyObjId;

	public int copyFilterId;
}
