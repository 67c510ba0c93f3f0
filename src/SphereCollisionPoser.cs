/*
 * Pushes the transform radially outward from the world origin. The new radius x is the larger root
 * of (x−r)(x−clampRadius)=softDistance, which rounds off the boundary. Field of view and clip
 * planes are copied from prevPoser.
 */
using UnityEngine;

public class SphereCollisionPoser : CameraPoser
{
	public override void Calculate()
	{
		if (this.softDistance < 0f)
		{
			this.softDistance = 0f;
		}
		float num = (this.clampRadius <= 0f) ? 0f : this.softDistance;
		// The transform first moves to its parent's position, and that point is then measured and
		// pushed.
		base.transform.localPosition = Vector3.zero;
		float magnitude = base.transform.position.magnitude;
		float d = this.clampRadius;
		float num2 = magnitude + d;
		// With r=10, clampRadius=10 and softDistance=1: (20+sqrt(400−396))/2 = 11. When
		// softDistance is 0 the result is max(r, clampRadius).
		float num3 = (num2 + Mathf.Sqrt(Mathf.Max(0f, num2 * num2 - 4f * (magnitude * d - num)))) / 2f;
		base.transform.position = base.transform.position.normalized * num3;
		this.fov = this.prevPoser.fov;
		this.near = this.prevPoser.near;
		this.far = this.prevPoser.far;
		this.oldR = magnitude;
		this.newR = num3;
	}

	public CameraPoser prevPoser;

	public float clampRadius;

	public float softDistance;

	[Header("结果调试")]
	public float oldR;

	public float newR;
}
