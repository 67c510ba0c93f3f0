/*
 * Describes a building waiting to be built: its prototype, model, two poses, attachments, recipe,
 * filter and a list of references. It is saved and loaded as a binary record whose length depends
 * on refCount.
 */
using System;
using System.IO;
using UnityEngine;

public struct PrebuildData
{
	public int id;

	public short protoId;

	public short modelIndex;

	public int modelId;

	public Vector3 pos;

	public Quaternion rot;

	public Vector3 pos2;

	public Quaternion rot2;

	public int colliderId;

	public int upEntity;

	public int recipeId;

	public int filterId;

	public short pickOffset;

	public short insertOffset;

	public int refCount;

	public int[] refArr;

	public void SetNull()
	{
		this = default(PrebuildData);
	}

	public void Export(BinaryWriter w)
	{
		// The leading zero is a version that Import skips; modelId and colliderId are not part of
		// the record.
		w.Write(0);
		w.Write(this.id);
		w.Write(this.protoId);
		w.Write(this.modelIndex);
		w.Write(this.pos.x);
		w.Write(this.pos.y);
		w.Write(this.pos.z);
		w.Write(this.rot.x);
		w.Write(this.rot.y);
		w.Write(this.rot.z);
		w.Write(this.rot.w);
		w.Write(this.pos2.x);
		w.Write(this.pos2.y);
		w.Write(this.pos2.z);
		w.Write(this.rot2.x);
		w.Write(this.rot2.y);
		w.Write(this.rot2.z);
		w.Write(this.rot2.w);
		w.Write(this.upEntity);
		w.Write(this.recipeId);
		w.Write(this.filterId);
		w.Write(this.pickOffset);
		w.Write(this.insertOffset);
		w.Write(this.refCount);
		// refCount, not refArr.Length, sets how many values follow, so the reader can size its
		// array before reading them.
		for (int i = 0; i < this.refCount; i++)
		{
			w.Write((this.refArr != null) ? this.refArr[i] : 0); // an inserter's count is its length, with no array
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.protoId = r.ReadInt16();
		this.modelIndex = r.ReadInt16();
		this.pos.x = r.ReadSingle();
		this.pos.y = r.ReadSingle();
		this.pos.z = r.ReadSingle();
		this.rot.x = r.ReadSingle();
		this.rot.y = r.ReadSingle();
		this.rot.z = r.ReadSingle();
		this.rot.w = r.ReadSingle();
		this.pos2.x = r.ReadSingle();
		this.pos2.y = r.ReadSingle();
		this.pos2.z = r.ReadSingle();
		this.rot2.x = r.ReadSingle();
		this.rot2.y = r.ReadSingle();
		this.rot2.z = r.ReadSingle();
		this.rot2.w = r.ReadSingle();
		this.upEntity = r.ReadInt32();
		this.recipeId = r.ReadInt32();
		this.filterId = r.ReadInt32();
		this.pickOffset = r.ReadInt16();
		this.insertOffset = r.ReadInt16();
		this.refCount = r.ReadInt32();
		// Import always allocates refArr, so after loading it is non-null even if it was null when
		// exported, and it then holds zeros.
		this.refArr = new int[this.refCount];
		for (int i = 0; i < this.refCount; i++)
		{
			this.refArr[i] = r.ReadInt32();
		}
	}
}
