/*
 * Stores one block: an entity id, a type, and a position, rotation and scale. Its dataLen of 48 is
 * 4 + 4 + 12 + 16 + 12 bytes.
 */
using UnityEngine;

public struct MiniBlock
{
	public int entityId;

	public int type;

	public Vector3 position;

	public Quaternion rotation;

	public Vector3 scale;

	public const int dataLen = 48;
}
