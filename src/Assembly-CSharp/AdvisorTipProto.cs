/*
 * A proto for an advisor tip: Preload translates its script and, when an audio path is given,
 * loads the clip from Resources.
 */
using System;
using UnityEngine;

public class AdvisorTipProto : Proto
{
	public int Priority;

	public string Script;

	public string AudioPath;

	public float MinLength;

	public float MaxLength;

	public string script;

	public AudioClip auclip;

	public float[] samples = new float[0];

	public override void Preload()
	{
		base.Preload();
		// A null Script becomes an empty string instead of being translated.
		this.script = ((this.Script == null) ? string.Empty : this.Script.Translate());
		if (!string.IsNullOrEmpty(this.AudioPath))
		{
			this.auclip = Resources.Load<AudioClip>(this.AudioPath);
		}
	}
}
