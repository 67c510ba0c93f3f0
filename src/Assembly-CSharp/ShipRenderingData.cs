using System;
using UnityEngine;

public struct ShipRenderingData
{
	public void SetPose(VectorLF3 uPos, Quaternion uRot, VectorLF3 relativePos, Quaternion relativeRot, float sail, int _itemId)
	{
		this.pos = Maths.QInvRotateLF(relativeRot, uPos - relativePos);
		this.rot = Quaternion.Inverse(relativeRot) * uRot;
		this.anim.z = sail;
		this.itemId = _itemId;
	}

	public Vector3 pos;

	public Quaternion rot;

	public Vector4 anim;

	public int itemId;
}
