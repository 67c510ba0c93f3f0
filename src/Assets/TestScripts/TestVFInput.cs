/*
 * Logs the frame number whenever rtsConfirm.onDown is seen in Update, FixedUpdate or LateUpdate,
 * showing which callbacks observe a press in which frame.
 */
using UnityEngine;

public class TestVFInput : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
		if (VFInput.rtsConfirm.onDown)
		{
			Debug.Log("Update - onDown " + Time.frameCount);
		}
	}

	private void FixedUpdate()
	{
		if (VFInput.rtsConfirm.onDown)
		{
			Debug.Log("FixedUpdate - onDown " + Time.frameCount);
		}
	}

	private void LateUpdate()
	{
		if (VFInput.rtsConfirm.onDown)
		{
			Debug.Log("LateUpdate - onDown " + Time.frameCount);
		}
	}
}
