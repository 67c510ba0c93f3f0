/*
 * A launch silo that turns stocked bullets into Dyson rockets. Each InternalUpdate takes a power
 * fraction and cycles direction through 0 idle, 1 charging and −1 cooling. When a charge ends, it
 * builds a rocket at localPos and hands it to the sphere aimed at the next auto node. SetPCState
 * makes the power consumer draw only while a cycle runs. Export and Import share one field order,
 * and needs is rebuilt rather than saved.
 */
using System;
using System.IO;
using UnityEngine;

public struct SiloComponent
{
	public int id;

	public int entityId;

	public int pcId;

	public int planetId;

	public int chargeSpend;

	public int coldSpend;

	public int bulletId;

	public int bulletCount;

	public int autoIndex;

	public Vector3 localPos;

	public Quaternion localRot;

	public int direction;

	public int time;

	public int[] needs;

	public bool hasNode;

	public void SetPCState(PowerConsumerComponent[] pcPool)
	{
		pcPool[this.pcId].SetRequiredEnergy(this.direction != 0);
	}

	public uint InternalUpdate(float power, DysonSphere sphere, AnimData[] animPool, int[] consumeRegister)
	{
		if (this.needs == null)
		{
			this.needs = new int[6];
		}
		// Asks for more bullets only while fewer than 20 are stocked. The other five entries stay
		// 0.
		this.needs[0] = (this.bulletCount < 20) ? this.bulletId : 0;
		this.hasNode = sphere != null && sphere.autoNodeCount > 0;
		// A cycle starts only when idle, stocked and with auto nodes present. Once started, losing
		// the nodes doesn't stop it.
		if (this.direction == 0 && this.bulletCount > 0 && this.hasNode)
		{
			this.direction = 1;
		}
		// Below 0.1 power, or while idle, time doesn't advance, the animation resets and the
		// result is 0.
		if (power < 0.1f || this.direction == 0)
		{
			animPool[this.entityId].time = 0f;
			return 0U;
		}
		// time grows by power × 10000 per call, so at full power a chargeSpend of 50000 takes 5
		// calls.
		this.time += (int)(power * 10000f);
		if (this.direction == 1 && this.time >= this.chargeSpend)
		{
			if (this.bulletCount > 0 && sphere != null && sphere.autoNodeCount > 0)
			{
				// autoIndex walks the auto nodes in turn, and the modulo keeps it in range if the
				// node count changes.
				DysonNode node = sphere.autoNodes[this.autoIndex % sphere.autoNodeCount];
				this.autoIndex++;
				AstroPose pose = sphere.starData.galaxy.astroPoses[this.planetId];
				DysonRocket rocket = default(DysonRocket);
				rocket.planetId = this.planetId;
				rocket.launch = this.localPos.normalized;
				// The rocket starts 6 units out along the silo's direction from the planet's
				// centre, rotated and moved into universe space by the planet's pose.
				rocket.uPos = pose.uPos + Maths.QRotateLF(pose.uRot, (VectorLF3)(this.localPos + rocket.launch * 6f));
				rocket.uVel = Maths.QRotate(pose.uRot, rocket.launch);
				rocket.uRot = pose.uRot * Quaternion.LookRotation(rocket.launch);
				// A bullet is spent and counted in consumeRegister only when the sphere accepts
				// the rocket with an id above 0.
				if (node != null && sphere.AddDysonRocket(rocket, node) > 0)
				{
					this.bulletCount--;
					consumeRegister[this.bulletId]++;
				}
			}
			// Cooling follows every finished charge, whether or not a rocket left.
			this.direction = -1;
			this.time = 0;
		}
		else if (this.direction == -1 && this.time >= this.coldSpend)
		{
			this.direction = 0;
			this.time = 0;
		}
		// The animation shows charge progress from 0 to 1 and is zero while cooling. The result is
		// 1 while charging and 2 while cooling.
		animPool[this.entityId].time = (this.direction == 1) ? ((float)this.time / (float)this.chargeSpend) : 0f;
		return (uint)((this.direction == 1) ? 1 : 2);
	}

	public void SetEmpty()
	{
		this = default(SiloComponent);
	}

	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.pcId);
		w.Write(this.planetId);
		w.Write(this.chargeSpend);
		w.Write(this.coldSpend);
		w.Write(this.bulletId);
		w.Write(this.bulletCount);
		w.Write(this.autoIndex);
		w.Write(this.localPos.x);
		w.Write(this.localPos.y);
		w.Write(this.localPos.z);
		w.Write(this.localRot.x);
		w.Write(this.localRot.y);
		w.Write(this.localRot.z);
		w.Write(this.localRot.w);
		w.Write(this.direction);
		w.Write(this.time);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.pcId = r.ReadInt32();
		this.planetId = r.ReadInt32();
		this.chargeSpend = r.ReadInt32();
		this.coldSpend = r.ReadInt32();
		this.bulletId = r.ReadInt32();
		this.bulletCount = r.ReadInt32();
		this.autoIndex = r.ReadInt32();
		this.localPos.x = r.ReadSingle();
		this.localPos.y = r.ReadSingle();
		this.localPos.z = r.ReadSingle();
		this.localRot.x = r.ReadSingle();
		this.localRot.y = r.ReadSingle();
		this.localRot.z = r.ReadSingle();
		this.localRot.w = r.ReadSingle();
		this.direction = r.ReadInt32();
		this.time = r.ReadInt32();
		this.needs = new int[6];
	}
}
