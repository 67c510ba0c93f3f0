/*
 * Each LateUpdate scales its transform uniformly to radius on all three axes.
 */
using System;
using UnityEngine;

public class BlackHoleHandler : MonoBehaviour
{
	private void LateUpdate()
	{
		base.transform.localScale = new Vector3(this.radius, this.radius, this.radius);
	}

	public float radius;
}
