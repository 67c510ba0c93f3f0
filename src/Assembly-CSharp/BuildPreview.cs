/*
 * Plain data for one planned building: its item, prefab description, two local poses, build
 * condition and ids.
 */
using UnityEngine;

public class BuildPreview
{
	public ItemProto item;

	public PrefabDesc desc;

	public Vector3 lpos;

	public Quaternion lrot;

	public Vector3 lpos2;

	public Quaternion lrot2;

	public EBuildCondition condition;

	public int objId;

	public int refCount;

	public int[] refArr;

	public int[] nearestPowerObjId;
}
