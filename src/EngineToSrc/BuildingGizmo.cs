/*
 * Shows a build preview or selection gizmo for one building, belt or inserter, and keeps a pool of
 * them per item ID. Create hands out an inactive pooled instance or a new one and calls
 * SetGizmoDesc, which poses the body mesh, belt line or inserter material once from the
 * BuildGizmoDesc. Update then runs each frame from that same desc: it eases slot and gate markers
 * into place, tints the vein-miner fan and keeps one CircleGizmo per vein id listed in
 * desc.refArr. Close hides every child and deactivates the object, and OnDisable then calls Reset,
 * which clears desc so Update does nothing until the gizmo is handed out again.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingGizmo : GizmoBase
{
	/// <summary>
	/// Source of all placement and display flags; it is null while the gizmo sits idle in the pool,
	/// and that makes Update return at once.
	/// </summary>
	public BuildGizmoDesc desc;

	public MeshRenderer mr;

	public MeshFilter mf;

	public Transform[] gatesGizmos;

	public Transform[] slotGizmos;

	public Transform areaGizmo0;

	public Transform areaGizmo1;

	public LineRenderer beltLine;

	public MeshRenderer beltDot0;

	public MeshRenderer beltDot1;

	public MeshRenderer beltDot2;

	public Transform minerFan;

	public MeshRenderer minerFanRenderer;

	private Material minerFanMat;

	public Color minerColor;

	public Color previewOkColor;

	public Color previewErrorColor;

	/// <summary>
	/// Vein circles currently shown, keyed by vein id; the dictionary is created only when Create
	/// instantiates a new gizmo, and Close empties it.
	/// </summary>
	public Dictionary<int, CircleGizmo> veinCircles;

	/// <summary>
	/// Shared scratch list for Update that holds keys to remove after the dictionary loop, since a
	/// Dictionary cannot be changed while it is being enumerated.
	/// </summary>
	private static List<int> tmp_ids;

	/// <summary>
	/// Gizmos keyed by item ID; a gizmo counts as free when its GameObject is inactive.
	/// </summary>
	private static Dictionary<int, List<BuildingGizmo>> pool;

	/// <summary>
	/// Returns a free pooled gizmo for desc.item.ID, or instantiates one under GameGizmo.gizmoGroup
	/// and stores it in the first null slot of the list or at its end. The result is not activated;
	/// callers call Open afterwards.
	/// </summary>
	public static BuildingGizmo Create(BuildGizmoDesc desc)
	{
		int iD = desc.item.ID;
		if (pool == null)
		{
			pool = new Dictionary<int, List<BuildingGizmo>>();
		}
		if (tmp_ids == null)
		{
			tmp_ids = new List<int>(20);
		}
		if (!pool.ContainsKey(iD))
		{
			pool.Add(iD, new List<BuildingGizmo>());
		}
		List<BuildingGizmo> list = pool[iD];
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] != null && !list[i].gameObject.activeSelf)
			{
				list[i].Reset();
				list[i].SetGizmoDesc(desc);
				return list[i];
			}
		}
		BuildingGizmo buildingGizmo = Object.Instantiate(Configs.builtin.buildingGizmoPrefab, GameGizmo.gizmoGroup);
		// A reused gizmo keeps its own dictionary, which Close has already emptied.
		buildingGizmo.veinCircles = new Dictionary<int, CircleGizmo>();
		buildingGizmo.Reset();
		buildingGizmo.SetGizmoDesc(desc);
		for (int j = 0; j < list.Count; j++)
		{
			if (list[j] == null)
			{
				list[j] = buildingGizmo;
				return buildingGizmo;
			}
		}
		list.Add(buildingGizmo);
		return buildingGizmo;
	}

	/// <summary>
	/// Applies a desc once. Ordinary buildings get a world pose, the body mesh and marker start
	/// positions; belts get a polyline over their cargo-path segment; inserters get a mesh whose
	/// shader receives both end poses; vein miners also get the fan. The three branches exclude
	/// each other, and a belt keeps whatever material mr already had.
	/// </summary>
	public void SetGizmoDesc(BuildGizmoDesc _desc)
	{
		desc = _desc;
		PrefabDesc desc2 = desc.desc;
		bool flag = desc2.isBelt;
		bool isInserter = desc2.isInserter;
		bool flag2 = desc2.minerType == EMinerType.Vein;
		// A material already on mr is reused across pool rounds; a clone of the preview material
		// is made only when none is set, so later edits never touch the shared asset.
		Material material = mr.sharedMaterial;
		if (!flag && !isInserter)
		{
			base.transform.localPosition = desc.wpos;
			base.transform.localRotation = desc.wrot;
			if (desc2.hasObject && desc2.lodCount > 0 && (bool)desc2.lodMeshes[0])
			{
				mf.sharedMesh = desc2.lodMeshes[0];
				if (material == null)
				{
					material = Object.Instantiate(Configs.builtin.previewGizmoMat);
				}
				Pose[] array = desc2.insertPoses;
				Pose[] array2 = desc2.slotPoses;
				// For a multi-level building that does not allow inserters, no slot or gate
				// markers are placed when connection slot 14 of this object links to another
				// object; Update repeats this check.
				if ((bool)GameMain.localPlanet && desc2.multiLevel && !desc2.multiLevelAllowInserter)
				{
					GameMain.localPlanet.factory.ReadObjectConn(desc.objId, 14, out var _, out var otherObjId, out var _);
					if (otherObjId != 0)
					{
						array = new Pose[0];
						array2 = new Pose[0];
					}
				}
				// insertPoses drive slotGizmos and slotPoses drive gatesGizmos. Each marker starts
				// one unit behind its pose along the pose's forward direction, and Update eases it
				// forward, so it slides into place.
				for (int i = 0; i < array.Length; i++)
				{
					slotGizmos[i].localPosition = array[i].position - array[i].forward;
					slotGizmos[i].localRotation = array[i].rotation;
				}
				for (int j = 0; j < array2.Length; j++)
				{
					gatesGizmos[j].localPosition = array2[j].position - array2[j].forward;
					gatesGizmos[j].localRotation = array2[j].rotation;
				}
			}
		}
		else if (flag)
		{
			// The belt line uses world positions, so the gizmo itself sits at the group origin.
			base.transform.localPosition = Vector3.zero;
			base.transform.localRotation = Quaternion.identity;
			if (desc.objId > 0 && (bool)GameMain.localPlanet)
			{
				PlanetFactory factory = GameMain.localPlanet.factory;
				CargoTraffic cargoTraffic = GameMain.localPlanet.factory.cargoTraffic;
				int beltId = factory.entityPool[desc.objId].beltId;
				BeltComponent beltComponent = cargoTraffic.beltPool[beltId];
				CargoPath cargoPath = cargoTraffic.GetCargoPath(beltComponent.segPathId);
				// Copies this belt's part of its cargo path. With segIndex 10 and segLength 4,
				// path points 10 to 13 are used: dot1 sits on point 10, dot2 on point 13 and dot0
				// on point 10 plus segPivotOffset.
				beltLine.positionCount = beltComponent.segLength;
				for (int k = 0; k < beltComponent.segLength; k++)
				{
					beltLine.SetPosition(k, cargoPath.pointPos[k + beltComponent.segIndex]);
				}
				beltDot0.transform.position = cargoPath.pointPos[beltComponent.segIndex + beltComponent.segPivotOffset];
				beltDot1.transform.position = cargoPath.pointPos[beltComponent.segIndex];
				beltDot2.transform.position = cargoPath.pointPos[beltComponent.segIndex + beltComponent.segLength - 1];
				beltLine.gameObject.SetActive(value: true);
			}
		}
		else if (isInserter && desc2.hasObject && desc2.lodCount > 0 && (bool)desc2.lodMeshes[0])
		{
			base.transform.localPosition = Vector3.zero;
			base.transform.localRotation = Quaternion.identity;
			mf.sharedMesh = desc2.lodMeshes[0];
			if (material == null)
			{
				material = Object.Instantiate(Configs.builtin.previewGizmoMat_Inserter);
			}
			// The shader gets positions and rotations in the first end's local frame. End 1 is the
			// origin with identity rotation, and end 2 is wpos2 - wpos rotated by the inverse of
			// wrot; the w of each position carries t1 or t2 as 1 or 0.
			material.SetVector("_Position1", Vector3BoolToVector4(Vector3.zero, desc.t1));
			material.SetVector("_Position2", Vector3BoolToVector4(Quaternion.Inverse(desc.wrot) * (desc.wpos2 - desc.wpos), desc.t2));
			material.SetVector("_Rotation1", QuaternionToVector4(Quaternion.identity));
			material.SetVector("_Rotation2", QuaternionToVector4(Quaternion.Inverse(desc.wrot) * desc.wrot2));
		}
		if (flag2)
		{
			minerFan.gameObject.SetActive(value: true);
			// Fixed fan pose for vein miners: 1.2 units back along local z and turned half a turn
			// about y.
			float num = 15.686f;
			minerFan.localScale = new Vector3(num, num, num);
			minerFan.localPosition = new Vector3(0f, 0f, -1.2f);
			minerFan.localEulerAngles = new Vector3(0f, 180f, 0f);
			// The fan material is cloned once per instance, so Update can tint it without changing
			// the shared asset.
			if (minerFanMat == null)
			{
				minerFanMat = Object.Instantiate(minerFanRenderer.sharedMaterial);
				minerFanRenderer.sharedMaterial = minerFanMat;
			}
		}
		mr.sharedMaterial = material;
	}

	/// <summary>
	/// Linear scan of desc.refArr; returns false for an empty array.
	/// </summary>
	private bool IsInRefArr(int testid)
	{
		for (int i = 0; i < desc.refArr.Length; i++)
		{
			if (desc.refArr[i] == testid)
			{
				return true;
			}
		}
		return false;
	}

	private Vector4 QuaternionToVector4(Quaternion q)
	{
		return new Vector4(q.x, q.y, q.z, q.w);
	}

	private Vector4 Vector3BoolToVector4(Vector3 v, bool t)
	{
		return new Vector4(v.x, v.y, v.z, t ? 1 : 0);
	}

	public override void Open()
	{
		base.gameObject.SetActive(value: true);
	}

	/// <summary>
	/// Hides markers, area pieces, the belt line and the fan, closes every vein circle, then
	/// deactivates the gizmo. That last step triggers OnDisable and with it Reset.
	/// </summary>
	public override void Close()
	{
		Transform[] array = gatesGizmos;
		foreach (Transform transform in array)
		{
			transform.gameObject.SetActive(value: false);
		}
		array = slotGizmos;
		foreach (Transform transform2 in array)
		{
			transform2.gameObject.SetActive(value: false);
		}
		foreach (KeyValuePair<int, CircleGizmo> veinCircle in veinCircles)
		{
			veinCircle.Value.Close();
		}
		veinCircles.Clear();
		areaGizmo0.gameObject.SetActive(value: false);
		areaGizmo1.gameObject.SetActive(value: false);
		beltLine.gameObject.SetActive(value: false);
		minerFan.gameObject.SetActive(value: false);
		base.gameObject.SetActive(value: false);
	}

	public override void Reset()
	{
		base.Reset();
		desc = null;
	}

	/// <summary>
	/// Runs when Close deactivates the object, so a gizmo returned to the pool holds no desc.
	/// </summary>
	private void OnDisable()
	{
		Reset();
	}

	/// <summary>
	/// Per-frame work driven by desc: body visibility, easing of slot and gate markers, fan tint
	/// and keeping vein circles in step with desc.refArr.
	/// </summary>
	private void Update()
	{
		if (desc == null)
		{
			return;
		}
		mr.enabled = desc.showBody;
		if (desc.showSlots)
		{
			PrefabDesc prefabDesc = desc.desc;
			Pose[] array = prefabDesc.insertPoses;
			if ((bool)GameMain.localPlanet && prefabDesc.multiLevel && !prefabDesc.multiLevelAllowInserter)
			{
				GameMain.localPlanet.factory.ReadObjectConn(desc.objId, 14, out var _, out var otherObjId, out var _);
				if (otherObjId != 0)
				{
					array = new Pose[0];
				}
			}
			for (int i = 0; i < array.Length; i++)
			{
				if (!slotGizmos[i].gameObject.activeSelf)
				{
					slotGizmos[i].gameObject.SetActive(value: true);
				}
				// Each frame the marker covers 30% of the remaining distance, so one that starts
				// one unit back is 0.7 units back after one frame and 0.49 after two.
				slotGizmos[i].localPosition = Vector3.Lerp(slotGizmos[i].localPosition, array[i].position, 0.3f);
				slotGizmos[i].localRotation = array[i].rotation;
			}
		}
		if (desc.showGates)
		{
			PrefabDesc prefabDesc2 = desc.desc;
			Pose[] array2 = desc.desc.slotPoses;
			if ((bool)GameMain.localPlanet && prefabDesc2.multiLevel && !prefabDesc2.multiLevelAllowInserter)
			{
				GameMain.localPlanet.factory.ReadObjectConn(desc.objId, 14, out var _, out var otherObjId2, out var _);
				if (otherObjId2 != 0)
				{
					array2 = new Pose[0];
				}
			}
			for (int j = 0; j < array2.Length; j++)
			{
				if (!gatesGizmos[j].gameObject.activeSelf)
				{
					gatesGizmos[j].gameObject.SetActive(value: true);
				}
				gatesGizmos[j].localPosition = Vector3.Lerp(gatesGizmos[j].localPosition, array2[j].position, 0.3f);
				gatesGizmos[j].localRotation = array2[j].rotation;
			}
		}
		// Everything below applies only once this instance has cloned a vein-miner fan material.
		if (!minerFanMat)
		{
			return;
		}
		// A nonzero objId marks a placed object, which gets the fan in minerColor and a visible
		// body. A preview (objId 0) tints the fan by build condition and hides the body,
		// overriding the showBody value set above.
		if (desc.objId != 0)
		{
			minerFanMat.SetColor("_TintColor", minerColor);
			mr.enabled = true;
		}
		else
		{
			minerFanMat.SetColor("_TintColor", (desc.condition == EBuildCondition.Ok) ? previewOkColor : previewErrorColor);
			mr.enabled = false;
		}
		if (!GameMain.localPlanet)
		{
			return;
		}
		// First close and drop circles whose vein is no longer in refArr, removing their keys only
		// after the loop.
		tmp_ids.Clear();
		foreach (KeyValuePair<int, CircleGizmo> veinCircle in veinCircles)
		{
			if (!IsInRefArr(veinCircle.Value.relateId))
			{
				veinCircle.Value.Close();
				tmp_ids.Add(veinCircle.Key);
			}
		}
		for (int k = 0; k < tmp_ids.Count; k++)
		{
			veinCircles.Remove(tmp_ids[k]);
		}
		int[] refArr = desc.refArr;
		foreach (int num in refArr)
		{
			VeinData veinData = GameMain.localPlanet.factory.veinPool[num];
			// An id gets a circle only when its pool slot still holds that vein (the ids match),
			// the id is not 0 and no circle exists for it yet, so each vein has at most one
			// circle.
			if (veinData.id == num && num != 0 && !veinCircles.ContainsKey(num))
			{
				CircleGizmo circleGizmo = CircleGizmo.Create(4, veinData.pos, 1.2f);
				circleGizmo.multiplier = 2f;
				circleGizmo.fadeInTime = 0.2f;
				circleGizmo.fadeOutTime = 0.2f;
				circleGizmo.fadeInScale = 1.5f;
				circleGizmo.fadeOutScale = 1.5f;
				circleGizmo.rotateSpeed = 60f;
				circleGizmo.relateId = num;
				circleGizmo.relateType = EObjectType.Vein;
				circleGizmo.Open();
				veinCircles.Add(num, circleGizmo);
			}
		}
		tmp_ids.Clear();
	}
}
