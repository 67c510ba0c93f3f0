/*
 * A proto whose Preload loads its AudioClip from Resources when ClipPath is non-empty.
 */
using System;
using UnityEngine;

public class AudioProto : Proto
{
	public string ClipPath;

	public AudioClip audioClip;

	public override void Preload()
	{
		base.Preload();
		if (!string.IsNullOrEmpty(this.ClipPath))
		{
			this.audioClip = Resources.Load<AudioClip>(this.ClipPath);
		}
	}
}
