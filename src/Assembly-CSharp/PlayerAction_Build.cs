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
		this.veinBuried = false;
		this.handItemBeforeDestructing = 0;
		this.lastHandItemId = 0;
		this.destructing = false;
		this.copyProtoId = 0;
		this.copyObjId = 0;
	}

	public override void Free()
	{
		this.copyProtoId = 0;
		this.copyObjId = 0;
		this.handItemBeforeDestructing = 0;
		base.Free();
	}

	public void ResetOnHandChange()
	{
		this.yaw = 0f;
		this.condition = EBuildCondition.Ok;
		this.controller.cmd.state = 0;
	}

	public void SetCopyInfo(int protoId, int objId)
	{
		this.copyProtoId = protoId;
		this.copyObjId = objId;
	}

	public void NotifyBuilt(int preObjId, int postObjId)
	{
		if (this.copyObjId != 0 && this.copyObjId == preObjId)
		{
			this.copyObjId = postObjId;
		}
	}

	public void NotifyDestruct(int objId)
	{
		if (this.copyObjId != 0 && this.copyObjId == objId)
		{
			this.copyProtoId = 0;
			this.copyObjId = 0;
		}
	}

	public void PrepareBuild()
	{
		this.controller.cmd.state = 0;
		this.condition = EBuildCondition.Ok;
		this.buildPreviews.Clear();
		if (this.player.factory == null || this.controller.mainCamera == null)
		{
			return;
		}
		if (VFInput.rotate.onDown)
		{
			this.yaw = Mathf.Repeat(this.yaw + 90f, 360f);
		}
		if (VFInput.counterRotate.onDown)
		{
			this.yaw = Mathf.Repeat(this.yaw - 90f, 360f);
		}
		RaycastHit raycastHit;
		if (!Physics.Raycast(this.controller.mainCamera.ScreenPointToRay(Input.mousePosition), out raycastHit, 800f, 8720, QueryTriggerInteraction.Collide))
		{
			return;
		}
		this.controller.cmd.state = 1;
		this.controller.cmd.target = raycastHit.point;
		this.controller.cmd.test = raycastHit.point;
		if ((raycastHit.point - this.player.position).magnitude > this.player.mecha.buildArea)
		{
			this.condition = EBuildCondition.OutOfReach;
		}
		BuildPreview buildPreview = new BuildPreview();
		buildPreview.condition = this.condition;
		this.buildPreviews.Add(buildPreview);
	}

	public override void GameTick(long timei)
	{
		if (this.controller.cmd.type == ECommand.Build && this.controller.cmd.mode == -1)
		{
			if (!this.destructing)
			{
				this.destructing = true;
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
		if (this.controller.cmd.type != ECommand.Build || this.controller.cmd.mode <= 0 || this.controller.cmd.state <= 0 || factory == null)
		{
			return;
		}
		if (!VFInput.rtsConfirm.onDown || VFInput.shift || this.condition != EBuildCondition.Ok)
		{
			return;
		}
		int itemId = this.player.inhandItemId;
		ItemProto itemProto = LDB.items.Select(itemId);
		if (itemProto == null || !itemProto.CanBuild)
		{
			return;
		}
		if (this.player.inhandItemCount <= 0)
		{
			int takeId = itemId;
			int takeCount = 1;
			this.player.package.TakeTailItems(ref takeId, ref takeCount, false);
			if (takeId != itemId || takeCount <= 0)
			{
				UIRealtimeTip.Popup("物品不足".Translate(), true, 0);
				return;
			}
			this.player.AddHandItemCount_Unsafe(takeCount);
		}
		Vector3 pos = this.controller.cmd.target;
		PrebuildData prebuild = new PrebuildData();
		prebuild.protoId = (short)itemId;
		prebuild.pos = pos;
		prebuild.pos2 = pos;
		prebuild.rot = Maths.SphericalRotation(pos, this.yaw);
		prebuild.rot2 = prebuild.rot;
		if (factory.AddPrebuildDataWithComponents(prebuild) > 0)
		{
			this.player.UseHandItems(1);
			VFInput.UseRtsConfirm();
		}
	}

	private void DestructTick()
	{
		PlanetFactory factory = this.player.factory;
		RaycastLogic raycast = this.controller.cmd.raycast;
		if (factory == null || raycast == null || !VFInput.rtsConfirm.onDown)
		{
			return;
		}
		int objId = 0;
		int protoId = 0;
		Vector3 pos = Vector3.zero;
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
			UIRealtimeTip.Popup("距离太远".Translate(), true, 0);
			return;
		}
		int destructProtoId = protoId;
		factory.DestructFinally(this.player, objId, ref destructProtoId);
		if (protoId > 0)
		{
			this.player.package.AddItemStacked(protoId, 1);
		}
		VFInput.UseRtsConfirm();
	}

	public static bool buildTargetAutoMove = true;

	public EBuildCondition condition;

	public float yaw;

	public int reformType;

	public bool veinBuried;

	public int handItemBeforeDestructing;

	public int lastHandItemId;

	public bool destructing;

	public int copyProtoId;

	public int copyObjId;

	public List<BuildPreview> buildPreviews = new List<BuildPreview>();
}
