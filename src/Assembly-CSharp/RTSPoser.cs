using System;

[Serializable]
public class RTSPoser : CameraPoser
{
	public float distCoef;

	public float distCoefWanted;

	public float pitchCoef;

	public float pitchCoefWanted;

	[NonSerialized]
	public bool disableDist;
}
