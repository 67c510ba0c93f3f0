using System;
using UnityEngine;

public class VFPreload : MonoBehaviour
{
	private void Awake()
	{
		DysonSphereSegmentRenderer.LoadStatic();
		AudioData.LoadStatic();
	}

	// the launch splash's loading: the prototype database is read in the first frame, then the work has ended
	private void Update()
	{
		if (VFPreload.dbDone)
		{
			return;
		}
		if (this.onLoad != null)
		{
			this.onLoad();
		}
		VFPreload.dbDone = LDB.items.dataArray != null && LDB.themes.dataArray != null && LDB.audios.dataArray != null;
		if (this.onLoadHalf != null)
		{
			this.onLoadHalf();
		}
		if (this.onLoadWorkEnded != null)
		{
			this.onLoadWorkEnded();
		}
	}

	public static void Free()
	{
		DysonSphereSegmentRenderer.FreeStatic();
		Resources.UnloadUnusedAssets();
	}

	public static bool dbDone;

	public bool musicReached;

	public event Action onLoad;

	public event Action onLoadHalf;

	public event Action onLoadWorkEnded;
}
