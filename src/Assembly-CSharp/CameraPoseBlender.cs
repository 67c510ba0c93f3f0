/*
 * A serializable pair of an index and a count of immediate blend frames.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraPoseBlender
{
	public int index;

	public int immediateBlendFrames;
}
