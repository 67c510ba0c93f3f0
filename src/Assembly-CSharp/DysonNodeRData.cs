/*
 * Holds one node's render data as a 40-byte record packed at 4 bytes (two ints, then ten floats).
 * The swarm shader fills arrays of it straight from a GPU buffer, so the field order and types
 * have to match that buffer. It also saves and loads itself with a leading version int.
 */
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct DysonNodeRData
{
	public void SetEmpty()
	{
		this.id = 0;
		this.layerId = 0;
		this.pos = Vector3.zero;
		this.angularVel = 0f;
		this.layerRot = Quaternion.identity;
	}

	public void Export(BinaryWriter w)
	{
		// Version marker; Import reads it and ignores it.
		w.Write(0);
		w.Write(this.id);
		w.Write(this.layerId);
		w.Write(this.pos.x);
		w.Write(this.pos.y);
		w.Write(this.pos.z);
		w.Write(this.angularVel);
		w.Write(this.layerRot.x);
		w.Write(this.layerRot.y);
		w.Write(this.layerRot.z);
		w.Write(this.layerRot.w);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.layerId = r.ReadInt32();
		this.pos.x = r.ReadSingle();
		this.pos.y = r.ReadSingle();
		this.pos.z = r.ReadSingle();
		this.angularVel = r.ReadSingle();
		this.layerRot.x = r.ReadSingle();
		this.layerRot.y = r.ReadSingle();
		this.layerRot.z = r.ReadSingle();
		this.layerRot.w = r.ReadSingle();
	}

	public int id;

	public int layerId;

	public Vector3 pos;

	public float angularVel;

	public Quaternion layerRot;
}
