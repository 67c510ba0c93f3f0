/*
 * Holds one power node's network id, connect distance, cover radius, power point and charger
 * energy figures, and saves or loads them as a fixed binary record.
 */
using System;
using System.IO;
using UnityEngine;

public struct PowerNodeComponent
{
	public int id;

	public int entityId;

	public int networkId;

	public float connectDistance;

	public float coverRadius;

	public Vector3 powerPoint;

	public bool isCharger;

	public int workEnergyPerTick;

	public int idleEnergyPerTick;

	public int requiredEnergy;

	public void SetEmpty()
	{
		this = default(PowerNodeComponent);
	}

	public void Export(BinaryWriter w)
	{
		// The leading zero is a version that Import skips. The energy fields are int here, so they
		// are stored as 4-byte values.
		w.Write(0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.networkId);
		w.Write(this.connectDistance);
		w.Write(this.coverRadius);
		w.Write(this.powerPoint.x);
		w.Write(this.powerPoint.y);
		w.Write(this.powerPoint.z);
		w.Write(this.isCharger);
		w.Write(this.workEnergyPerTick);
		w.Write(this.idleEnergyPerTick);
		w.Write(this.requiredEnergy);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.networkId = r.ReadInt32();
		this.connectDistance = r.ReadSingle();
		this.coverRadius = r.ReadSingle();
		this.powerPoint.x = r.ReadSingle();
		this.powerPoint.y = r.ReadSingle();
		this.powerPoint.z = r.ReadSingle();
		this.isCharger = r.ReadBoolean();
		this.workEnergyPerTick = r.ReadInt32();
		this.idleEnergyPerTick = r.ReadInt32();
		this.requiredEnergy = r.ReadInt32();
	}
}
