using System;
using UnityEngine;

public static class VFPreload
{
	public static void Free()
	{
		Resources.UnloadUnusedAssets();
	}
}
