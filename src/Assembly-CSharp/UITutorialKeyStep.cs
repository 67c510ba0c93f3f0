/*
 * A tutorial step that passes once the chosen key has been pressed progressMax times since OnBegin
 * reset the count.
 */
using System;
using UnityEngine;

public class UITutorialKeyStep : UITutorialStep
{
	public override void OnBegin()
	{
		this.progress = 0;
	}

	public override int PassCheck()
	{
		if (Input.GetKeyDown(this.key))
		{
			this.progress++;
		}
		return (this.progress >= this.progressMax) ? 1 : 0;
	}

	public KeyCode key;
}
