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
		UnityEngine.Object.DontDestroyOnLoad(gameObject);
		VFListener.listenerTransform = gameObject.transform;
	}

	public static void ListenerUpdate()
	{
		if (VFListener.listenerTransform == null)
		{
			return;
		}
		Camera main = Camera.main;
		if (main != null)
		{
			VFListener.listenerTransform.position = main.transform.position;
			VFListener.listenerTransform.rotation = main.transform.rotation;
		}
	}

	public static Transform listenerTransform;
}
