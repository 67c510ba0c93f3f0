/*
 * An entity's placement plus the ids that link it to each factory subsystem's pool, with a
 * versioned binary save. Export writes a leading 0, the id, the two shorts, position and rotation,
 * then the subsystem ids, and Import reads them back in the same order.
 */
using System;
using System.IO;
using UnityEngine;

public struct EntityData
{
	public int id;

	public short protoId;

	public short modelIndex;

	public Vector3 pos;

	public Quaternion rot;

	public int modelId;

	public int mmblockId;

	public int colliderId;

	public int audioId;

	public int beltId;

	public int splitterId;

	public int storageId;

	public int tankId;

	public int minerId;

	public int inserterId;

	public int assemblerId;

	public int fractionateId;

	public int ejectorId;

	public int siloId;

	public int labId;

	public int stationId;

	public int powerNodeId;

	public int powerGenId;

	public int powerConId;

	public int powerAccId;

	public int powerExcId;

	public int monsterId;

	public void SetNull()
	{
		// Zeroes every field, so every id reads as 0.
		this = default(EntityData);
	}

	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.id);
		// Written with the short overloads at 2 bytes each, matched by ReadInt16 on load.
		w.Write(this.protoId);
		w.Write(this.modelIndex);
		w.Write(this.pos.x);
		w.Write(this.pos.y);
		w.Write(this.pos.z);
		w.Write(this.rot.x);
		w.Write(this.rot.y);
		w.Write(this.rot.z);
		w.Write(this.rot.w);
		// modelId, mmblockId, colliderId and audioId are not written, so Import leaves whatever
		// values the struct already holds.
		w.Write(this.beltId);
		w.Write(this.splitterId);
		w.Write(this.storageId);
		w.Write(this.tankId);
		w.Write(this.minerId);
		w.Write(this.inserterId);
		w.Write(this.assemblerId);
		w.Write(this.fractionateId);
		w.Write(this.ejectorId);
		w.Write(this.siloId);
		w.Write(this.labId);
		w.Write(this.stationId);
		w.Write(this.powerNodeId);
		w.Write(this.powerGenId);
		w.Write(this.powerConId);
		w.Write(this.powerAccId);
		w.Write(this.powerExcId);
		w.Write(this.monsterId);
	}

	public void Import(BinaryReader r)
	{
		// Discards the version int that Export writes first.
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
		this.beltId = r.ReadInt32();
		this.splitterId = r.ReadInt32();
		this.storageId = r.ReadInt32();
		this.tankId = r.ReadInt32();
		this.minerId = r.ReadInt32();
		this.inserterId = r.ReadInt32();
		this.assemblerId = r.ReadInt32();
		this.fractionateId = r.ReadInt32();
		this.ejectorId = r.ReadInt32();
		this.siloId = r.ReadInt32();
		this.labId = r.ReadInt32();
		this.stationId = r.ReadInt32();
		this.powerNodeId = r.ReadInt32();
		this.powerGenId = r.ReadInt32();
		this.powerConId = r.ReadInt32();
		this.powerAccId = r.ReadInt32();
		this.powerExcId = r.ReadInt32();
		this.monsterId = r.ReadInt32();
	}
}
