/*
 * Prototype data for a kind of vegetation: type, model, health, scale, collision, audio and mining
 * yield.
 */
using System;
using UnityEngine;

public class VegeProto : Proto
{
	public EVegeType Type;

	public int ModelIndex;

	public PrefabDesc prefabDesc;

	public int HpMax;

	public Vector4 ScaleRange;

	public float CircleRadius;

	public int CollideAudio;

	public int MiningTime;

	/// <summary>
	/// The mining arrays start empty rather than null.
	/// </summary>
	public int[] MiningItem = new int[0];

	public int[] MiningCount = new int[0];

	public float[] MiningChance = new float[0];

	public int MiningAudio;

	public int MiningEffect;
}
