using System;
using UnityEngine;

public class VFPreload : MonoBehaviour
{
	private void Awake()
	{
		DysonSphereSegmentRenderer.LoadStatic();
	}

	public static void Free()
	{
		DysonSphereSegmentRenderer.FreeStatic();
		Resources.UnloadUnusedAssets();
	}
}
