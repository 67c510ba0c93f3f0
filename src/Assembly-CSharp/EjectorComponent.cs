using System;
using System.IO;
using UnityEngine;

public struct EjectorComponent
{
	public int id;

	public int entityId;

	public int pcId;

	public int planetId;

	public float pivotY;

	public float muzzleY;

	public int chargeSpend;

	public int coldSpend;

	public int bulletId;

	public int bulletCount;

	public int orbitId;

	public Vector3 localPosN;

	public float localAlt;

	public Quaternion localRot;

	public Vector3 localDir;

	public int direction;

	public int time;

	public int[] needs;

	public void SetOrbit(int _orbitId)
	{
		this.orbitId = _orbitId;
	}

	public void SetPCState(PowerConsumerComponent[] pcPool)
	{
		pcPool[this.pcId].SetRequiredEnergy(this.direction != 0);
	}

	public uint InternalUpdate(float power, DysonSwarm swarm, AstroPose[] astroPoses, AnimData[] animPool, int[] consumeRegister)
	{
		if (this.needs == null)
		{
			this.needs = new int[6];
		}
		this.needs[0] = (this.bulletCount < 20) ? this.bulletId : 0;
		if (this.direction == 0 && this.bulletCount > 0 && this.orbitId > 0 && swarm != null && astroPoses != null && swarm.OrbitExist(this.orbitId))
		{
			this.direction = 1;
		}
		if (power < 0.1f || this.direction == 0)
		{
			animPool[this.entityId].time = 0f;
			return 0U;
		}
		this.time += (int)(power * 10000f);
		if (this.direction == 1 && this.time >= this.chargeSpend)
		{
			if (this.bulletCount > 0 && swarm != null && this.orbitId > 0)
			{
				SailBullet bullet = default(SailBullet);
				bullet.uBegin = astroPoses[this.planetId].uPos;
				bullet.uEnd = astroPoses[this.planetId / 100 * 100].uPos;
				bullet.maxt = 5f;
				bullet.t = 0f;
				swarm.AddBullet(bullet, this.orbitId);
				this.bulletCount--;
				consumeRegister[this.bulletId]++;
			}
			this.direction = -1;
			this.time = 0;
		}
		else if (this.direction == -1 && this.time >= this.coldSpend)
		{
			this.direction = 0;
			this.time = 0;
		}
		animPool[this.entityId].time = (this.direction == 1) ? ((float)this.time / (float)this.chargeSpend) : 0f;
		return (uint)((this.direction == 1) ? 1 : 2);
	}

	public void SetEmpty()
	{
		this = default(EjectorComponent);
	}

	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.pcId);
		w.Write(this.planetId);
		w.Write(this.pivotY);
		w.Write(this.muzzleY);
		w.Write(this.chargeSpend);
		w.Write(this.coldSpend);
		w.Write(this.bulletId);
		w.Write(this.bulletCount);
		w.Write(this.orbitId);
		w.Write(this.localPosN.x);
		w.Write(this.localPosN.y);
		w.Write(this.localPosN.z);
		w.Write(this.localAlt);
		w.Write(this.localRot.x);
		w.Write(this.localRot.y);
		w.Write(this.localRot.z);
		w.Write(this.localRot.w);
		w.Write(this.localDir.x);
		w.Write(this.localDir.y);
		w.Write(this.localDir.z);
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
		this.pivotY = r.ReadSingle();
		this.muzzleY = r.ReadSingle();
		this.chargeSpend = r.ReadInt32();
		this.coldSpend = r.ReadInt32();
		this.bulletId = r.ReadInt32();
		this.bulletCount = r.ReadInt32();
		this.orbitId = r.ReadInt32();
		this.localPosN.x = r.ReadSingle();
		this.localPosN.y = r.ReadSingle();
		this.localPosN.z = r.ReadSingle();
		this.localAlt = r.ReadSingle();
		this.localRot.x = r.ReadSingle();
		this.localRot.y = r.ReadSingle();
		this.localRot.z = r.ReadSingle();
		this.localRot.w = r.ReadSingle();
		this.localDir.x = r.ReadSingle();
		this.localDir.y = r.ReadSingle();
		this.localDir.z = r.ReadSingle();
		this.direction = r.ReadInt32();
		this.time = r.ReadInt32();
		this.needs = new int[6];
	}
}
