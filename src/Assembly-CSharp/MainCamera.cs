/*
 * Passes this object's Camera to every static onPostRender subscriber after Unity renders it.
 */
using System;
using UnityEngine;

public class MainCamera : MonoBehaviour
{
	public static event Action<Camera> onPostRender;

	private void OnPostRender()
	{
		if (MainCamera.onPostRender != null)
		{
			MainCamera.onPostRender(base.GetComponent<Camera>());
		}
	}
}
