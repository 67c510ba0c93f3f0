/*
 * Moves its own transform after the follow transform. Position uses SmoothDamp toward a target
 * offset by a lagged difference, and rotation uses Slerp.
 */
using UnityEngine;

public class SmoothFollowPoser : CameraPoser
{
	public override void Calculate()
	{
		if (this.followPosition)
		{
			if (this.smoothTime > 0f)
			{
				Vector3 vector = this.follow.position - base.transform.position;
				// overshot sets how fast the lagged difference catches up, and the SmoothDamp
				// target is the current position plus that difference.
				this.last_tar_diff = Vector3.Lerp(this.last_tar_diff, vector, this.overshot);
				Vector3 vector2 = base.transform.position + this.last_tar_diff;
				base.transform.position = Vector3.SmoothDamp(base.transform.position, vector2, ref this.smooth_vel, this.smoothTime, float.PositiveInfinity);
			}
			else
			{
				base.transform.position = this.follow.position;
			}
		}
		if (this.followRotation)
		{
			// The blend factor is clamped to 1, so at low frame rates the rotation snaps to the
			// followed rotation.
			base.transform.rotation = Quaternion.Slerp(base.transform.rotation, this.follow.rotation, Mathf.Clamp01(this.rotationDamping * Time.deltaTime));
		}
	}

	public Transform follow;

	public bool followRotation;

	public bool followPosition = true;

	public float smoothTime = 0.05f;

	public float overshot = 0.2f;

	public float rotationDamping = 5f;

	private Vector3 smooth_vel = Vector3.zero;

	private Vector3 last_tar_diff = Vector3.zero;
}
