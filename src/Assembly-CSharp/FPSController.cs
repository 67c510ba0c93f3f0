/*
 * Applies the static vSync and targetFPS settings every frame. With vSync on, the frame cap is -1
 * and vSync paces frames; otherwise targetFPS caps the rate.
 */
using System;
using UnityEngine;

public class FPSController : MonoBehaviour
{
	private void Update()
	{
		QualitySettings.vSyncCount = FPSController.vSync ? 1 : 0;
		Application.targetFrameRate = FPSController.vSync ? -1 : FPSController.targetFPS;
	}

	public static int targetFPS = 60;

	public static bool vSync = true;
}
