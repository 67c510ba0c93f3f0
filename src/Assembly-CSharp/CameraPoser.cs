/*
 * Base component: empty virtual Init and Calculate, default projection values, and a cameraPose
 * that is not serialized.
 */
using System;
using UnityEngine;

public class CameraPoser : MonoBehaviour
{
	public virtual void Init()
	{
	}

	public virtual void Calculate()
	{
	}

	public float fov = 55f;

	public float near = 0.2f;

	public float far = 4000f;

	[NonSerialized]
	public CameraPose cameraPose;
}
