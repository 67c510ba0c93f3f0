using System;
using UnityEngine;

public static class VFListener
{
	public static void Init()
	{
		if (VFListener.listenerTransform != null)
		{
			return;
		}
		GameObject gameObject = new GameObject("Audio Listener");
		gameObject.AddComponent<AudioListener>();
		VFListener.lowPass = gameObject.AddComponent<AudioLowPassFilter>();
		VFListener.highPass = gameObject.AddComponent<AudioHighPassFilter>();
		VFListener.SetPassFilter(0f);
		UnityEngine.Object.DontDestroyOnLoad(gameObject);
		VFListener.listenerTransform = gameObject.transform;
	}

	public static void ListenerUpdate()
	{
		if (VFListener.listenerTransform == null)
		{
			return;
		}
		// in a game the mecha hears, elsewhere the camera
		Transform hearer = (GameMain.isRunning && GameMain.mainPlayer != null) ? GameMain.mainPlayer.transform : ((Camera.main != null) ? Camera.main.transform : null);
		if (hearer != null)
		{
			VFListener.listenerTransform.position = hearer.position;
			VFListener.listenerTransform.rotation = hearer.rotation;
		}
	}

	// a negative frequency dulls what is heard through a low pass at that many hertz, a positive one thins it through a high pass; zero passes all
	public static void SetPassFilter(float freq)
	{
		if (VFListener.lowPass == null)
		{
			return;
		}
		VFListener.lowPass.enabled = freq < 0f;
		VFListener.lowPass.cutoffFrequency = (freq < 0f) ? (-freq) : 22000f;
		VFListener.highPass.enabled = freq > 0f;
		VFListener.highPass.cutoffFrequency = (freq > 0f) ? freq : 10f;
	}

	public static Transform listenerTransform;

	private static AudioLowPassFilter lowPass;

	private static AudioHighPassFilter highPass;
}
