/*
 * Holds one power accumulator's state in a network. InputCap and OutputCap bound one tick's charge
 * and discharge by the per-tick rates and by the stored energy and remaining room. Export and
 * Import write and read the fields in the same order after a leading version int; curPower is not
 * saved.
 */
using System;
using System.IO;

public struct PowerAccumulatorComponent
{
	public int id;

	public int entityId;

	public int networkId;

	public long inputEnergyPerTick;

	public long outputEnergyPerTick;

	public long curEnergy;

	public long maxEnergy;

	public long curPower;

	public long InputCap()
	{
		long room = this.maxEnergy - this.curEnergy;
		// With max 1000, stored 950 and input 100, only 50 fits.
		return (room < this.inputEnergyPerTick) ? room : this.inputEnergyPerTick;
	}

	public long OutputCap()
	{
		return (this.curEnergy < this.outputEnergyPerTick) ? this.curEnergy : this.outputEnergyPerTick;
	}

	public void SetEmpty()
	{
		// Zeroes every field, including id, which leaves the entry unused.
		this = default(PowerAccumulatorComponent);
	}

	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.networkId);
		w.Write(this.inputEnergyPerTick);
		w.Write(this.outputEnergyPerTick);
		w.Write(this.curEnergy);
		w.Write(this.maxEnergy);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.networkId = r.ReadInt32();
		this.inputEnergyPerTick = r.ReadInt64();
		this.outputEnergyPerTick = r.ReadInt64();
		this.curEnergy = r.ReadInt64();
		this.maxEnergy = r.ReadInt64();
	}
}
