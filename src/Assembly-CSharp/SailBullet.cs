/*
 * Fixed-layout bullet record with binary save and load. Export writes a leading int 0, then id,
 * state, t, maxt and the four vectors, and Import reads them back in the same order, so the two
 * must change together. rBegin and rEnd are never saved; Import and SetEmpty both reset them to
 * zero.
 */
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct SailBullet
{
	public void SetEmpty()
	{
		this.id = 0;
		this.state = 0;
		this.t = 0f;
		this.maxt = 0f;
		this.lBegin = Vector3.zero;
		this.uEndVel = Vector3.zero;
		this.uBegin = VectorLF3.zero;
		this.uEnd = VectorLF3.zero;
		this.rBegin = Vector3.zero;
		this.rEnd = Vector3.zero;
	}

	public void Export(BinaryWriter w)
	{
		// Import reads this leading int and discards it.
		w.Write(0);
		w.Write(this.id);
		w.Write(this.state);
		w.Write(this.t);
		w.Write(this.maxt);
		w.Write(this.lBegin.x);
		w.Write(this.lBegin.y);
		w.Write(this.lBegin.z);
		w.Write(this.uEndVel.x);
		w.Write(this.uEndVel.y);
		w.Write(this.uEndVel.z);
		// Import reads uBegin and uEnd as doubles and the other vectors as floats, so their writes
		// must keep those widths.
		w.Write(this.uBegin.x);
		w.Write(this.uBegin.y);
		w.Write(this.uBegin.z);
		w.Write(this.uEnd.x);
		w.Write(this.uEnd.y);
		w.Write(this.uEnd.z);
	}

	public void Import(BinaryReader r, DysonSphere dysonSphere)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.state = r.ReadInt32();
		this.t = r.ReadSingle();
		this.maxt = r.ReadSingle();
		this.lBegin.x = r.ReadSingle();
		this.lBegin.y = r.ReadSingle();
		this.lBegin.z = r.ReadSingle();
		this.uEndVel.x = r.ReadSingle();
		this.uEndVel.y = r.ReadSingle();
		this.uEndVel.z = r.ReadSingle();
		this.uBegin.x = r.ReadDouble();
		this.uBegin.y = r.ReadDouble();
		this.uBegin.z = r.ReadDouble();
		this.uEnd.x = r.ReadDouble();
		this.uEnd.y = r.ReadDouble();
		this.uEnd.z = r.ReadDouble();
		this.rBegin = Vector3.zero;
		this.rEnd = Vector3.zero;
	}

	public int id;

	public int state;

	public float t;

	public float maxt;

	public Vector3 lBegin;

	public Vector3 uEndVel;

	public VectorLF3 uBegin;

	public VectorLF3 uEnd;

	public Vector3 rBegin;

	public Vector3 rEnd;
}
