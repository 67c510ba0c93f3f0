/*
 * Simulates one inserter stored as a value in a pool. Each update moves it through four phases,
 * all scaled by power: picking from pickTarget, travelling by raising time toward stt, inserting
 * into insertTarget, then returning by lowering time to zero. Item moves go through PlanetFactory,
 * and InternalOffsetCorrection clamps belt offsets. Export and Import persist every field in one
 * fixed order.
 */
using System;
using System.IO;
using UnityEngine;

public struct InserterComponent
{
	public int id;

	public int entityId;

	public int pcId;

	public Vector3 pos2;

	public Quaternion rot2;

	public int t1;

	public int t2;

	public int speed;

	public int time;

	public int stt;

	public int delay;

	public int filter;

	public bool canStack;

	public int itemId;

	public int stackCount;

	public int stackSize;

	public int pickTarget;

	public int insertTarget;

	public short pickOffset;

	public short insertOffset;

	public bool careNeeds;

	public void SetPCState(PowerConsumerComponent[] pcPool)
	{
		// Energy is demanded while an item is held or the arm is still mid-travel, with time above
		// zero.
		pcPool[this.pcId].SetRequiredEnergy(this.itemId > 0 || this.time > 0);
	}

	private short CorrectOffset(int target, short offset, EntityData[] entityPool, CargoTraffic traffic, BeltComponent[] beltPool)
	{
		// Only belt targets are corrected; any other entity keeps its offset unchanged.
		int beltId = entityPool[target].beltId;
		if (beltId <= 0)
		{
			return offset;
		}
		CargoPath cargoPath = traffic.GetCargoPath(beltPool[beltId].segPathId);
		if (cargoPath == null)
		{
			return offset;
		}
		// Clamps the absolute path position to between 4 and pathLength minus 6, then turns it
		// back into an offset. For example, pivot 10, offset 3 and pathLength 16 give index 13;
		// that is cut to 10, so the offset becomes 0.
		int pivot = beltPool[beltId].segPivotOffset + beltPool[beltId].segIndex;
		int index = pivot + offset;
		if (index + 5 >= cargoPath.pathLength)
		{
			index = cargoPath.pathLength - 5 - 1;
		}
		if (index < 4)
		{
			index = 4;
		}
		return (short)(index - pivot);
	}

	public void InternalOffsetCorrection(EntityData[] entityPool, CargoTraffic traffic, BeltComponent[] beltPool)
	{
		if (this.pickTarget > 0)
		{
			this.pickOffset = this.CorrectOffset(this.pickTarget, this.pickOffset, entityPool, traffic, beltPool);
		}
		if (this.insertTarget > 0)
		{
			this.insertOffset = this.CorrectOffset(this.insertTarget, this.insertOffset, entityPool, traffic, beltPool);
		}
	}

	public void InternalUpdate(PlanetFactory factory, int[][] needsPool, AnimData[] animPool, float power)
	{
		// Below a tenth of full power nothing moves and the animation is not refreshed.
		if (power < 0.1f)
		{
			return;
		}
		// Progress per update: power 0.5 with speed 10000 gives a step of 5000.
		int step = (int)(power * (float)this.speed);
		// Without stacking, the inserter carries one item at a time.
		int maxStack = (this.canStack && this.stackSize > 1) ? this.stackSize : 1;
		// Returning empty: time counts down to zero before the next pick may start.
		if (this.itemId == 0 && this.time > 0)
		{
			this.time -= step;
			if (this.time < 0)
			{
				this.time = 0;
			}
		}
		else if (this.time == 0 && this.stackCount < maxStack && this.pickTarget > 0 && this.insertTarget > 0)
		{
			// With careNeeds set, the insert target must have a needs entry, or no pick is tried.
			int[] needs = this.careNeeds ? needsPool[this.insertTarget] : null;
			if (!this.careNeeds || needs != null)
			{
				// Once an item is held, further picks must match it; before that, filter is passed
				// as the wanted item.
				int picked = factory.PickFrom(this.pickTarget, (int)this.pickOffset, (this.itemId > 0) ? this.itemId : this.filter, needs);
				if (picked > 0)
				{
					this.itemId = picked;
					this.stackCount++;
				}
				else if (this.itemId > 0)
				{
					// A failed pick while already holding items starts the trip with the partial
					// stack.
					this.time += step;
				}
			}
		}
		else if (this.itemId > 0 && this.time < this.stt)
		{
			// Travelling: time rises toward stt and is clamped so it never passes it.
			this.time += step;
			if (this.time > this.stt)
			{
				this.time = this.stt;
			}
		}
		else if (this.itemId > 0 && this.insertTarget > 0 && factory.InsertInto(this.insertTarget, (int)this.insertOffset, this.itemId))
		{
			// Each successful insert hands over one item. Time stays at stt, so after the last
			// item the returning branch takes over.
			this.stackCount--;
			if (this.stackCount <= 0)
			{
				this.itemId = 0;
				this.stackCount = 0;
			}
		}
		if (this.stt > 0)
		{
			// Animation progress is time as a fraction of stt, skipped when stt is zero to avoid
			// dividing by zero.
			animPool[this.entityId].time = (float)this.time / (float)this.stt;
		}
		animPool[this.entityId].state = (uint)((this.itemId > 0) ? 1 : 0);
		animPool[this.entityId].power = power;
	}

	public void SetEmpty()
	{
		// Zeroes every field, id included.
		this = default(InserterComponent);
	}

	public void Export(BinaryWriter w)
	{
		// Leading version number 0, which Import reads and discards. Every later field must keep
		// the same order and type in both methods.
		w.Write(0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.pcId);
		w.Write(this.pos2.x);
		w.Write(this.pos2.y);
		w.Write(this.pos2.z);
		w.Write(this.rot2.x);
		w.Write(this.rot2.y);
		w.Write(this.rot2.z);
		w.Write(this.rot2.w);
		w.Write(this.t1);
		w.Write(this.t2);
		w.Write(this.speed);
		w.Write(this.time);
		w.Write(this.stt);
		w.Write(this.delay);
		w.Write(this.filter);
		w.Write(this.canStack);
		w.Write(this.itemId);
		w.Write(this.stackCount);
		w.Write(this.stackSize);
		w.Write(this.pickTarget);
		w.Write(this.insertTarget);
		w.Write(this.pickOffset);
		w.Write(this.insertOffset);
		w.Write(this.careNeeds);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.pcId = r.ReadInt32();
		this.pos2.x = r.ReadSingle();
		this.pos2.y = r.ReadSingle();
		this.pos2.z = r.ReadSingle();
		this.rot2.x = r.ReadSingle();
		this.rot2.y = r.ReadSingle();
		this.rot2.z = r.ReadSingle();
		this.rot2.w = r.ReadSingle();
		this.t1 = r.ReadInt32();
		this.t2 = r.ReadInt32();
		this.speed = r.ReadInt32();
		this.time = r.ReadInt32();
		this.stt = r.ReadInt32();
		this.delay = r.ReadInt32();
		this.filter = r.ReadInt32();
		this.canStack = r.ReadBoolean();
		this.itemId = r.ReadInt32();
		this.stackCount = r.ReadInt32();
		this.stackSize = r.ReadInt32();
		this.pickTarget = r.ReadInt32();
		this.insertTarget = r.ReadInt32();
		this.pickOffset = r.ReadInt16();
		this.insertOffset = r.ReadInt16();
		this.careNeeds = r.ReadBoolean();
	}
}
