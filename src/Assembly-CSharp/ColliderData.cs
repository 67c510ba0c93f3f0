/*
 * A collider's local placement and size. BindToObject returns a copy in world terms for one
 * object: the position is rotated by the object's rotation and moved by its position, the
 * rotations are composed, and link takes the previous id. The original is left unchanged.
 */
using System;
using UnityEngine;

[Serializable]
public struct ColliderData
{
	public int idType;

	public int link;

	public int objId;

	public EObjectType objType;

	public EColliderUsage usage;

	public EColliderShape shape;

	public Vector3 pos;

	public Quaternion q;

	public Vector3 ext;

	public float radius;

	public ColliderData BindToObject(int _objId, int _prevId, EObjectType _objType, Vector3 _objPos, Quaternion _objRot)
	{
		ColliderData result = this;
		result.objId = _objId;
		result.link = _prevId;
		result.objType = _objType;
		result.pos = _objPos + _objRot * this.pos;
		result.q = _objRot * this.q;
		return result;
	}

	public ColliderData BindToObject(int _objId, int _prevId, EObjectType _objType, Vector3 _objPos, Quaternion _objRot, Vector3 _objScale)
	{
		ColliderData result = this;
		result.pos = new Vector3(this.pos.x * _objScale.x, this.pos.y * _objScale.y, this.pos.z * _objScale.z);
		result.ext = new Vector3(this.ext.x * _objScale.x, this.ext.y * _objScale.y, this.ext.z * _objScale.z);
		// The scaled overload first scales the position and extents per axis, and the radius by
		// the largest axis: scale (2, 1, 3) turns radius 0.5 into 1.5.
		result.radius = this.radius * Mathf.Max(_objScale.x, Mathf.Max(_objScale.y, _objScale.z));
		return result.BindToObject(_objId, _prevId, _objType, _objPos, _objRot);
	}
}
