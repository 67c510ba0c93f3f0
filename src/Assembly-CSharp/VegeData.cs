/*
 * Holds one vegetation instance's prototype, model, health and transform, and reads and writes it
 * as a fixed binary record.
 */
using System;
using System.IO;
using UnityEngine;

public struct VegeData
{
	public int id;

	public short protoId;

	public short modelIndex;

	public short hp;

	public Vector3 pos;

	public Quaternion rot;

	public Vector3 scl;

	public int modelId;

	public int colliderId;

	/// <summary>
	/// Resets every field to zero.
	/// </summary>
	public void SetNull()
	{
		this = default(VegeData);
	}

	public void Export(BinaryWriter w)
	{
		// Writes 54 bytes: a leading int 0, the id, three shorts, then position, rotation and
		// scale floats. Import must read them in the same order, and modelId and colliderId are
		// not written.
		w.Write(0);
		w.Write(this.id);
		w.Write(this.protoId);
		w.Write(this.modelIndex);
		w.Write(this.hp);
		w.Write(this.pos.x);
		w.Write(this.pos.y);
		w.Write(this.pos.z);
		w.Write(this.rot.x);
		w.Write(this.rot.y);
		w.Write(this.rot.z);
		w.Write(this.rot.w);
		w.Write(this.scl.x);
		w.Write(this.scl.y);
		w.Write(this.scl.z);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.protoId = r.ReadInt16();
		this.modelIndex = r.ReadInt16();
		this.hp = r.ReadInt16();
		this.pos.x = r.ReadSingle();
		this.pos.y = r.ReadSingle();
		this.pos.z = r.ReadSingle();
		this.rot.x = r.ReadSingle();
		this.rot.y = r.ReadSingle();
		this.rot.z = r.ReadSingle();
		this.rot.w = r.ReadSingle();
		this.scl.x = r.ReadSingle();
		this.scl.y = r.ReadSingle();
		this.scl.z = r.ReadSingle();
	}
}
