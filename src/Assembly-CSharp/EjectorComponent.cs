/*
 * A ground ejector that aims at a point on a swarm orbit around its star and fires sail bullets
 * into it. Each InternalUpdate recomputes the target and checks the line of fire against the
 * star's other bodies. It then advances a charge, fire, cool cycle kept in direction (0 idle, 1
 * charging, -1 cooling) and in time. The target fields are not saved; the next InternalUpdate
 * rebuilds them.
 */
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

	public EjectorComponent.ETargetState targetState;

	public double targetDist;

	public VectorLF3 targetPos;

	public enum ETargetState
	{
		None,
		OK,
		Blocked,
		AngleLimit
	}

	public void SetOrbit(int _orbitId)
	{
		this.orbitId = _orbitId;
	}

	public void SetPCState(PowerConsumerComponent[] pcPool)
	{
		// Power is requested while charging or cooling, but not while idle.
		pcPool[this.pcId].SetRequiredEnergy(this.direction != 0);
	}

	public uint InternalUpdate(float power, DysonSwarm swarm, AstroPose[] astroPoses, AnimData[] animPool, int[] consumeRegister)
	{
		if (this.needs == null)
		{
			this.needs = new int[6];
		}
		// Asks for more bullets only while fewer than 20 are loaded; the other five needs slots
		// are not written here.
		this.needs[0] = (this.bulletCount < 20) ? this.bulletId : 0;
		if (swarm == null || astroPoses == null || !swarm.OrbitEnabled(this.orbitId))
		{
			this.targetState = EjectorComponent.ETargetState.None;
		}
		else
		{
			AstroPose planetPose = astroPoses[this.planetId];
			// Dividing and then multiplying by 100 rounds down to the star's pose index; for
			// example, planet 305 uses pose 300.
			VectorLF3 starPos = astroPoses[this.planetId / 100 * 100].uPos;
			SailOrbit orbit = swarm.orbits[this.orbitId];
			VectorLF3 muzzle = planetPose.uPos + Maths.QRotateLF(planetPose.uRot, (VectorLF3)(this.localPosN * (this.localAlt + this.muzzleY)));
			// The target sits on the orbit ring at orbit.radius from the star, perpendicular to
			// both orbit.up and the line from the muzzle to the star.
			this.targetPos = starPos + VectorLF3.Cross((VectorLF3)orbit.up, starPos - muzzle).normalized * (double)orbit.radius;
			VectorLF3 toTarget = this.targetPos - muzzle;
			this.targetDist = toTarget.magnitude;
			this.localDir = Maths.QInvRotate(planetPose.uRot, (Vector3)(toTarget / this.targetDist));
			this.targetState = (Vector3.Dot(this.localDir, this.localPosN) < 0.08715574f) ? EjectorComponent.ETargetState.AngleLimit : EjectorComponent.ETargetState.OK;
			// Checks the poses after the star and stops once one blocks; for planet 305 it checks
			// 301 up to 300 + kMaxLayerCount - 1.
			for (int i = this.planetId / 100 * 100 + 1; i < this.planetId / 100 * 100 + DysonSphere.kMaxLayerCount && this.targetState == EjectorComponent.ETargetState.OK; i++)
			{
				VectorLF3 toBody = astroPoses[i].uPos - muzzle;
				// Distance of the body's centre along the firing line. The test then compares the
				// body's distance from the closest point on that line with its radius, skipping
				// the ejector's own planet and bodies of radius 1 or less.
				double along = (toBody.x * toTarget.x + toBody.y * toTarget.y + toBody.z * toTarget.z) / this.targetDist;
				if (i != this.planetId && astroPoses[i].uRadius > 1f && along > 0.0 && along < this.targetDist && (toBody - toTarget * (along / this.targetDist)).magnitude < (double)astroPoses[i].uRadius)
				{
					this.targetState = EjectorComponent.ETargetState.Blocked;
				}
			}
		}
		if (this.direction == 0 && this.bulletCount > 0 && this.targetState == EjectorComponent.ETargetState.OK)
		{
			this.direction = 1;
		}
		else if (this.direction == 1 && this.targetState != EjectorComponent.ETargetState.OK)
		{
			// Losing the target while charging drops the charge back to zero; a cooldown already
			// under way still finishes.
			this.direction = 0;
			this.time = 0;
		}
		if (this.direction == 0)
		{
			animPool[this.entityId].time = 0f;
			return 0U;
		}
		// Charge or cooldown advances by power × 10000 per call; for example, power 0.5 adds 5000,
		// so a chargeSpend of 20000 takes four calls.
		this.time += (int)(power * 10000f);
		if (this.direction == 1 && this.time >= this.chargeSpend)
		{
			SailBullet bullet = default(SailBullet);
			// Flight time grows with distance: targetDist / 5000.
			bullet.maxt = (float)(this.targetDist / 5000.0);
			bullet.lBegin = this.localPosN * (this.localAlt + this.muzzleY);
			bullet.uBegin = astroPoses[this.planetId].uPos + Maths.QRotateLF(astroPoses[this.planetId].uRot, (VectorLF3)bullet.lBegin);
			bullet.uEnd = this.targetPos;
			VectorLF3 starPos = astroPoses[this.planetId / 100 * 100].uPos;
			// Arrival velocity points along the orbit's tangent with speed sqrt(gravity / radius).
			bullet.uEndVel = (Vector3)(VectorLF3.Cross(this.targetPos - starPos, (VectorLF3)swarm.orbits[this.orbitId].up).normalized * Math.Sqrt((double)(swarm.dysonSphere.gravity / swarm.orbits[this.orbitId].radius)));
			swarm.AddBullet(bullet, this.orbitId);
			this.bulletCount--;
			// Counts one bullet item as consumed in the factory statistics.
			consumeRegister[this.bulletId]++;
			this.direction = -1;
			this.time = 0;
		}
		else if (this.direction == -1 && this.time >= this.coldSpend)
		{
			this.direction = 0;
			this.time = 0;
		}
		animPool[this.entityId].time = (this.direction == 1) ? ((float)this.time / (float)this.chargeSpend) : 0f;
		// Returns 1 while charging and 2 while cooling; idle returned 0 earlier.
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
		// needs is not saved, so it is recreated empty on load.
		this.needs = new int[6];
	}
}
