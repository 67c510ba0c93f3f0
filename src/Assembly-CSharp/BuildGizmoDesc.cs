/*
 * Holds an item, its PrefabDesc, two world poses, show flags and a build condition, the input to
 * BuildingGizmo.Create.
 */
using System;
using UnityEngine;

public class BuildGizmoDesc
{
	public ItemProto item;

	public PrefabDesc desc;

	public int objId;

	public Vector3 wpos;

	public Quaternion wrot;

	public Vector3 wpos2;

	public Quaternion wrot2;

	public bool t1;

	public bool t2;

	public bool showBody;

	public bool showGates;

	public bool showSlots;

	public int[] refArr;

	public EBuildCondition condition;

	public GizmoBase gizmo;

	public void CreateGizmo()
	{
		// Creates the gizmo at most once, and only when item and desc are both set.
		if (this.gizmo == null && this.item != null && this.desc != null)
		{
			this.gizmo = BuildingGizmo.Create(this);
		}
	}
}
