/*
 * Moves one drone through launch, outbound flight and return, and charges each flight step to an
 * energy value passed in by reference. The caller reads Update's result: -1 when the target
 * prebuild slot has been emptied, 1 on arrival within 0.5 units, and 0 otherwise. A drone that
 * reaches the player in stage 3 resets itself to stage 0. Stages 2 and 3 share one step: a
 * straight move toward the target, then a rescale of the radius so that altitude changes evenly
 * over the remaining distance.
 */
using System;
using UnityEngine;

public struct MechaDrone
{
	public void Reset()
	{
		this.stage = 0;
		this.position = Vector3.zero;
		this.target = Vector3.zero;
		this.forward = Vector3.zero;
		this.movement = 0;
		this.targetObject = 0;
		this.progress = 0f;
		this.initialVector = Vector3.zero;
	}

	public int Update(PrebuildData[] prebuildPool, Vector3 playerPos, float dt, ref double energy, ref double energyChange, double energyRate)
	{
		Vector3 vector = this.position;
		if (stage == 1)
		{
			// Launch time does not depend on distance. Speed 4 gives a rate of 1.4 per second, so
			// progress reaches 1 after about 0.71 seconds, and any speed below about 2.86 uses the
			// minimum rate of 1.
			progress += dt * Mathf.Clamp(speed * 0.35f, 1f, 3f);
			if (progress >= 1f)
			{
				progress = 1f;
				stage = 2;
			}
			// Cubic ease-out: progress 0.5 maps to 1 - 0.125 = 0.875, so the drone covers most of
			// the hop early and slows as it nears initialVector.
			float num = 1f - (1f - progress) * (1f - progress) * (1f - progress);
			position = Vector3.Lerp(playerPos, initialVector, num);
		}
		else if (stage == 2)
		{
			// A slot whose id is 0 no longer holds a prebuild, and returning -1 lets the caller
			// release the claim.
			if (prebuildPool[-this.targetObject].id == 0)
			{
				return -1;
			}
			this.progress = 0f;
			Vector3 vector2 = new Vector3(target.x - position.x, target.y - position.y, target.z - position.z);
			float num2 = (float)Math.Sqrt((double)(position.x * position.x + position.y * position.y + position.z * position.z));
			float num3 = (float)Math.Sqrt((double)(target.x * target.x + target.y * target.y + target.z * target.z));
			float num4 = (float)Math.Sqrt((double)(vector2.x * vector2.x + vector2.y * vector2.y + vector2.z * vector2.z));
			if (num4 < 0.5f)
			{
				return 1;
			}
			// With no energy left the drone keeps its position and waits here until energy
			// returns.
			if (energy > 0.0)
			{
				float num5 = this.speed * dt;
				double num6 = (double)num5 * energyRate;
				energyChange -= num6;
				// If energy covers only part of the cost, the step shrinks by the same fraction.
				// Energy 2 against a cost of 8 moves a quarter step and drains energy to 0.
				if (energy < num6)
				{
					num5 *= (float)(energy / num6);
					num6 = energy;
				}
				energy -= num6;
				float num7 = num5 / num4;
				Vector3 vector3 = new Vector3(vector2.x * num7, vector2.y * num7, vector2.z * num7);
				// num8 is the time left at full speed, and num9 spreads the radius gap over that
				// time. Distance 10 at speed 5 leaves 2 seconds, so a radius going from 200 to 204
				// grows by 2 per second, which is 0.2 for dt 0.1.
				float num8 = num4 / this.speed;
				float num9 = (num3 - num2) / num8 * dt;
				this.position.x = this.position.x + vector3.x;
				this.position.y = this.position.y + vector3.y;
				this.position.z = this.position.z + vector3.z;
				// Rescaling after the straight step bends the path around the planet centre
				// instead of cutting toward it.
				this.position = this.position.normalized * (num2 + num9);
				this.forward = (this.position - vector).normalized;
			}
		}
		else if (this.stage == 3)
		{
			this.progress = 0f;
			// The target follows the lifted player position every tick, so a returning drone
			// chases a moving player.
			this.target = playerPos;
			Vector3 vector4 = new Vector3(this.target.x - this.position.x, this.target.y - this.position.y, this.target.z - this.position.z);
			float num10 = (float)Math.Sqrt((double)(this.position.x * this.position.x + this.position.y * this.position.y + this.position.z * this.position.z));
			float num11 = (float)Math.Sqrt((double)(this.target.x * this.target.x + this.target.y * this.target.y + this.target.z * this.target.z));
			float num12 = (float)Math.Sqrt((double)(vector4.x * vector4.x + vector4.y * vector4.y + vector4.z * vector4.z));
			if (num12 < 0.5f)
			{
				this.Reset();
				return 0;
			}
			if (energy > 0.0)
			{
				float num13 = this.speed * dt;
				double num14 = (double)num13 * energyRate;
				energyChange -= num14;
				if (energy < num14)
				{
					num13 *= (float)(energy / num14);
					num14 = energy;
				}
				energy -= num14;
				float num15 = num13 / num12;
				Vector3 vector5 = new Vector3(vector4.x * num15, vector4.y * num15, vector4.z * num15);
				float num16 = num12 / speed;
				float num17 = (num11 - num10) / num16 * dt;
				position.x = position.x + vector5.x;
				position.y = position.y + vector5.y;
				position.z = position.z + vector5.z;
				position = position.normalized * (num10 + num17);
				forward = (position - vector).normalized;
			}
		}
		return 0;
	}

	public void Export(System.IO.BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.stage);
		w.Write(this.position.x);
		w.Write(this.position.y);
		w.Write(this.position.z);
		w.Write(this.target.x);
		w.Write(this.target.y);
		w.Write(this.target.z);
		w.Write(this.forward.x);
		w.Write(this.forward.y);
		w.Write(this.forward.z);
		w.Write(this.speed);
		w.Write(this.movement);
		w.Write(this.targetObject);
		w.Write(this.progress);
		w.Write(this.initialVector.x);
		w.Write(this.initialVector.y);
		w.Write(this.initialVector.z);
	}
	public void Import(System.IO.BinaryReader r)
	{
		int num = r.ReadInt32();
		this.stage = r.ReadInt32();
		this.position.x = r.ReadSingle();
		this.position.y = r.ReadSingle();
		this.position.z = r.ReadSingle();
		this.target.x = r.ReadSingle();
		this.target.y = r.ReadSingle();
		this.target.z = r.ReadSingle();
		this.forward.x = r.ReadSingle();
		this.forward.y = r.ReadSingle();
		this.forward.z = r.ReadSingle();
		this.speed = r.ReadSingle();
		this.movement = r.ReadInt32();
		this.targetObject = r.ReadInt32();
		this.progress = r.ReadSingle();
		this.initialVector.x = r.ReadSingle();
		this.initialVector.y = r.ReadSingle();
		this.initialVector.z = r.ReadSingle();
	}

	/// <summary>
	/// Stage values: 0 is idle and is skipped by the drone logic, 1 is launching, 2 is flying to
	/// targetObject, and 3 is returning to the player.
	/// </summary>
	public int stage;
	public Vector3 position;
	public Vector3 target;
	public Vector3 forward;
	public float speed;
	public int movement;
	/// <summary>
	/// Signed id: a negative value indexes prebuildPool by its negation, a positive value names an
	/// entity, and 0 means no target.
	/// </summary>
	public int targetObject;
	public float progress;
	public Vector3 initialVector;
}
