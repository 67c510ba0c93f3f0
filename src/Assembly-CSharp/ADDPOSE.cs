using System;

// an inserter's second pose (where it reaches) and its two ends' joints, beside its GPUOBJECT
public struct ADDPOSE
{
	public void SetZero()
	{
		this.px = this.py = this.pz = 0f;
		this.rx = this.ry = this.rz = this.rw = 0f;
		this.t1 = this.t2 = 0f;
	}

	public float px;

	public float py;

	public float pz;

	public float rx;

	public float ry;

	public float rz;

	public float rw;

	public float t1;

	public float t2;
}
