/*
 * Exposes a static emit call taking an effect id, a position and a rotation.
 */
using UnityEngine;

public static class VFEffectEmitter
{
	public static void Emit(int effectId, Vector3 pos, Quaternion rot)
	{
	}
}
