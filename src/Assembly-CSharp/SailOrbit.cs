/*
 * Orbit record with binary save and load in one field order: a leading int 0, id, radius, the
 * rotation's four components, the up vector, count and enabled. SetEmpty gives an identity
 * rotation with up along +Y instead of all zeros, so an empty orbit still has a usable rotation.
 */
using System.IO;
using UnityEngine;

public struct SailOrbit
{
	public void SetEmpty()
	{
		this.id = 0;
		this.radius = 0f;
		this.rotation = Quaternion.identity;
		this.up = Vector3.up;
		this.count = 0;
		this.enabled = false;
	}

	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.id);
		w.Write(this.radius);
		w.Write(this.rotation.x);
		w.Write(this.rotation.y);
		w.Write(this.rotation.z);
		w.Write(this.rotation.w);
		w.Write(this.up.x);
		w.Write(this.up.y);
		w.Write(this.up.z);
		w.Write(this.count);
		w.Write(this.enabled);
	}

	public void Import(BinaryReader r)
	{
		// Skips the leading int that Export writes.
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.radius = r.ReadSingle();
		this.rotation.x = r.ReadSingle();
		this.rotation.y = r.ReadSingle();
		this.rotation.z = r.ReadSingle();
		this.rotation.w = r.ReadSingle();
		this.up.x = r.ReadSingle();
		this.up.y = r.ReadSingle();
		this.up.z = r.ReadSingle();
		this.count = r.ReadInt32();
		this.enabled = r.ReadBoolean();
	}

	public int id;

	public float radius;

	public Quaternion rotation;

	public Vector3 up;

	public int count;

	public bool enabled;
}
