/*
 * Holds one power consumer's link to its network, its plug position and its per-tick energy
 * figures, and saves or loads them as a fixed binary record.
 */
using System;
using System.IO;
using UnityEngine;

public struct PowerConsumerComponent
{
	public int id;

	public int entityId;

	public int networkId;

	public Vector3 plugPos;

	public long requiredEnergy;

	public long servedEnergy;

	public long workEnergyPerTick;

	public long idleEnergyPerTick;

	/// <summary>
	/// Uses the work rate when the consumer is working and the idle rate otherwise; no other field
	/// changes.
	/// </summary>
	public void SetRequiredEnergy(bool working)
	{
		this.requiredEnergy = (working ? this.workEnergyPerTick : this.idleEnergyPerTick);
	}

	public void SetEmpty()
	{
		this = default(PowerConsumerComponent);
	}

	public void Export(BinaryWriter w)
	{
		// The leading zero is a record version that Import reads and discards; servedEnergy is not
		// part of the record.
		w.Write(0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.networkId);
		w.Write(this.plugPos.x);
		w.Write(this.plugPos.y);
		w.Write(this.plugPos.z);
		w.Write(this.requiredEnergy);
		w.Write(this.workEnergyPerTick);
		w.Write(this.idleEnergyPerTick);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.networkId = r.ReadInt32();
		this.plugPos.x = r.ReadSingle();
		this.plugPos.y = r.ReadSingle();
		this.plugPos.z = r.ReadSingle();
		this.requiredEnergy = r.ReadInt64();
		this.workEnergyPerTick = r.ReadInt64();
		this.idleEnergyPerTick = r.ReadInt64();
	}
}
