using System;
using UnityEngine;

[Serializable]
public class RTSPoser : CameraPoser
{
	public void ToWanted()
	{
		this.yaw = this.yawWanted;
		this.pitchCoef = this.pitchCoefWanted;
		this.distCoef = this.distCoefWanted;
	}

	[NonSerialized]
	public float yaw;

	[NonSerialized]
	public float yawWanted;

	[NonSerialized]
	public float pitchCoef;

	[NonSerialized]
	public float pitchCoefWanted;

	[NonSerialized]
	public float distCoef;

	[NonSerialized]
	public float distCoefWanted;

	[NonSerialized]
	public bool disableDist;
}
