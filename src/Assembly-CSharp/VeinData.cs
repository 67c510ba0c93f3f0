/*
 * Holds one resource vein's type, amount, product and position, plus up to four attached miner
 * entity ids, with a binary record for saving. AddMiner and RemoveMiner keep minerCount equal to
 * the number of filled miner slots, using 0 to mark an empty slot.
 */
using System;
using System.IO;
using UnityEngine;

public struct VeinData
{
	public int id;

	public EVeinType type;

	public short modelIndex;

	public short groupIndex;

	public int amount;

	public int productId;

	public Vector3 pos;

	public int minerCount;

	public static float oilSpeedMultiplier = 4E-05f;

	public int minerId0;

	public int minerId1;

	public int minerId2;

	public int minerId3;

	public int minerBaseModelId;

	public int minerCircleModelId0;

	public int minerCircleModelId1;

	public int minerCircleModelId2;

	public int minerCircleModelId3;

	public int colliderId;

	public int modelId;

	public void AddMiner(int minerEntityId)
	{
		// Adding an id already present, or adding 0, which matches an empty slot, changes nothing.
		if (this.minerId0 == minerEntityId || this.minerId1 == minerEntityId || this.minerId2 == minerEntityId || this.minerId3 == minerEntityId)
		{
			return;
		}
		// Fills the first empty slot, so holes left by removal are reused: slots (5,0,7,0) plus 9
		// become (5,9,7,0).
		if (this.minerId0 == 0)
		{
			this.minerId0 = minerEntityId;
		}
		else if (this.minerId1 == 0)
		{
			this.minerId1 = minerEntityId;
		}
		else if (this.minerId2 == 0)
		{
			this.minerId2 = minerEntityId;
		}
		else if (this.minerId3 == 0)
		{
			this.minerId3 = minerEntityId;
		}
		else
		{
			// With all four slots full the miner is not recorded and the count stays 4.
			return;
		}
		this.minerCount++;
	}

	public void RemoveMiner(int minerEntityId)
	{
		if (this.minerId0 == minerEntityId)
		{
			this.minerId0 = 0;
		}
		else if (this.minerId1 == minerEntityId)
		{
			this.minerId1 = 0;
		}
		else if (this.minerId2 == minerEntityId)
		{
			this.minerId2 = 0;
		}
		else if (this.minerId3 == minerEntityId)
		{
			this.minerId3 = 0;
		}
		else
		{
			return;
		}
		// Only a removal that found the id lowers the count; an unknown id leaves it unchanged.
		this.minerCount--;
	}

	public void SetNull()
	{
		this = default(VeinData);
	}

	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.id);
		// The type is written as one byte, so its values must fit 0 to 255. The record is 53
		// bytes, and the model, collider and circle ids are not saved.
		w.Write((byte)this.type);
		w.Write(this.modelIndex);
		w.Write(this.groupIndex);
		w.Write(this.amount);
		w.Write(this.productId);
		w.Write(this.pos.x);
		w.Write(this.pos.y);
		w.Write(this.pos.z);
		w.Write(this.minerCount);
		w.Write(this.minerId0);
		w.Write(this.minerId1);
		w.Write(this.minerId2);
		w.Write(this.minerId3);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.type = (EVeinType)r.ReadByte();
		this.modelIndex = r.ReadInt16();
		this.groupIndex = r.ReadInt16();
		this.amount = r.ReadInt32();
		this.productId = r.ReadInt32();
		this.pos.x = r.ReadSingle();
		this.pos.y = r.ReadSingle();
		this.pos.z = r.ReadSingle();
		this.minerCount = r.ReadInt32();
		this.minerId0 = r.ReadInt32();
		this.minerId1 = r.ReadInt32();
		this.minerId2 = r.ReadInt32();
		this.minerId3 = r.ReadInt32();
	}
}
