/*
 * Flies the object toward target while steering around planets, which are given as sphere
 * colliders. While run is false it only copies its pose from the transform. While run is true,
 * LateUpdate advances speed, heading, roll and position by a fixed 1/60 s step and writes the pose
 * back. astroPoses keeps each planet's pose from the previous and the current frame, so a ship
 * near a planet is carried along with that planet's motion. Coming within 0.01 of the target
 * clears run.
 */
using System;
using UnityEngine;

public class TestShipPath3 : MonoBehaviour
{
	private void Start()
	{
		this.uPos = base.transform.position;
		this.uRot = base.transform.rotation;
		this.uVel = Vector3.zero;
		this.uSpeed = 0f;
		this.uAngularVel = Vector3.zero;
		// Fixed at 16 entries, so planets may hold at most 16 colliders; current and next poses
		// start equal, so the first frame carries the ship by nothing.
		this.astroPoses = new AstroPose[16];
		int num = this.planets.Length;
		for (int i = 0; i < num; i++)
		{
			this.astroPoses[i].uRadius = this.planets[i].radius;
			this.astroPoses[i].uPos = this.planets[i].transform.position;
			this.astroPoses[i].uRot = this.planets[i].transform.rotation;
			this.astroPoses[i].uPosNext = this.planets[i].transform.position;
			this.astroPoses[i].uRotNext = this.planets[i].transform.rotation;
		}
	}

	private void LateUpdate()
	{
		if (!this.run)
		{
			// Keeps the simulated state in step with the transform, so a flight starts from
			// wherever the object was placed.
			this.uPos = base.transform.position;
			this.uRot = base.transform.rotation;
			this.uVel = Vector3.zero;
			this.uSpeed = 0f;
			this.uAngularVel = Vector3.zero;
			return;
		}
		base.transform.parent = null;
		int num = this.planets.Length;
		for (int i = 0; i < num; i++)
		{
			this.astroPoses[i].uRadius = this.planets[i].radius;
			// Shift next into current, then read the new next; the difference between them is the
			// planet's motion since the last frame.
			this.astroPoses[i].uPos = this.astroPoses[i].uPosNext;
			this.astroPoses[i].uRot = this.astroPoses[i].uRotNext;
			this.astroPoses[i].uPosNext = this.planets[i].transform.position;
			this.astroPoses[i].uRotNext = this.planets[i].transform.rotation;
		}
		VectorLF3 vectorLF = this.target.transform.position;
		VectorLF3 vectorLF2 = this.uPos;
		Vector3 vector = this.uVel;
		float num2 = this.uSpeed;
		Quaternion quaternion = this.uRot;
		Vector3 vector2 = this.uAngularVel;
		int j = 0;
		// Each pass first restores the state saved before the loop, so the pose written after the
		// loop is one step from that saved state.
		while (j < 512)
		{
			this.uPos = vectorLF2;
			this.uVel = vector;
			this.uSpeed = num2;
			this.uRot = quaternion;
			this.uAngularVel = vector2;
			VectorLF3 vectorLF3 = vectorLF - this.uPos;
			double num3 = vectorLF3.x * vectorLF3.x + vectorLF3.y * vectorLF3.y + vectorLF3.z * vectorLF3.z;
			double num4 = Math.Sqrt(num3);
			// On arrival run is cleared and the method returns before writing the transform.
			if (num4 < 0.01)
			{
				this.run = false;
				return;
			}
			// Target speed grows with distance and is capped at maxSpeed: with maxSpeed 5, a
			// distance of 1 gives 2.51, and anything beyond about 2 gives 5.
			float num5 = (float)num4 * 0.5f * this.maxSpeed + 0.01f;
			if (num5 > this.maxSpeed)
			{
				num5 = this.maxSpeed;
			}
			// Speed changes by maxAcc / 60 per step; slowing is five times faster, and inside the
			// band the speed snaps to the target.
			float num6 = 0.016666668f * this.maxAcc;
			if (this.uSpeed < num5 - num6)
			{
				this.uSpeed += num6;
			}
			else if (this.uSpeed > num5 + num6 * 5f)
			{
				this.uSpeed -= num6 * 5f;
			}
			else
			{
				this.uSpeed = num5;
			}
			int num7 = -1;
			double num8 = 0.0;
			double num9 = 1E+40;
			for (int k = 0; k < num; k++)
			{
				VectorLF3 vectorLF4 = this.uPos - this.astroPoses[k].uPos;
				double num10 = vectorLF4.x * vectorLF4.x + vectorLF4.y * vectorLF4.y + vectorLF4.z * vectorLF4.z;
				double num11 = -(this.uVel.x * vectorLF4.x + this.uVel.y * vectorLF4.y + this.uVel.z * vectorLF4.z);
				// Candidates are bodies the forward axis points toward, or bodies within √7 ≈ 2.65
				// radii; of those the nearest wins, and num8 keeps minus the dot of uVel and the
				// offset, clamped at 0, as a look-ahead distance.
				if ((num11 > 0.0 || num10 < (double)(this.astroPoses[k].uRadius * this.astroPoses[k].uRadius * 7f)) && num10 < num9)
				{
					num8 = ((num11 >= 0.0) ? num11 : 0.0);
					num7 = k;
					num9 = num10;
				}
			}
			VectorLF3 vectorLF5 = VectorLF3.zero;
			VectorLF3 vectorLF6 = VectorLF3.zero;
			float num12 = 0f;
			VectorLF3 vectorLF7 = VectorLF3.zero;
			if (num7 >= 0)
			{
				// Avoidance radius in planet radii: 1.25 for the first and last colliders, 1.5 for
				// the rest.
				double num13 = (num7 == 0 || num7 == num - 1) ? 1.25f : 1.5f;
				double num14 = Math.Sqrt(num9);
				// Weight for turning up toward the radial direction: r / d × 1.6 − 0.1, clamped to
				// [0, 1]; at d = 2r it is 0.7.
				double num15 = (double)this.astroPoses[num7].uRadius / num14 * 1.6 - 0.1;
				if (num15 > 1.0)
				{
					num15 = 1.0;
				}
				else if (num15 < 0.0)
				{
					num15 = 0.0;
				}
				double num16 = num14 - (double)this.astroPoses[num7].uRadius * 0.78;
				if (num16 < 0.01)
				{
					num16 = 0.01;
				}
				// Avoidance strength grows with speed over the distance to a shell at 0.78 radii,
				// clamped to [0, 1.2].
				double num17 = (double)this.uSpeed / num16 * 0.4 - 0.01;
				if (num17 > 1.2)
				{
					num17 = 1.2;
				}
				else if (num17 < 0.0)
				{
					num17 = 0.0;
				}
				VectorLF3 vectorLF8 = this.uPos + (VectorLF3)this.uVel * num8 - this.astroPoses[num7].uPos;
				double num18 = vectorLF8.magnitude / (double)this.astroPoses[num7].uRadius;
				// If the look-ahead point lies inside the avoidance radius, push away from the
				// centre, harder the deeper it lies.
				if (num18 < num13)
				{
					double num19 = num18 / num13;
					if (num19 < 0.0)
					{
						num19 = 0.0;
					}
					num19 = 1.0 - num19;
					vectorLF6 = vectorLF8.normalized * (num17 * num19 * 10.0);
				}
				VectorLF3 vectorLF9 = this.uPos - this.astroPoses[num7].uPos;
				VectorLF3 vectorLF10 = new VectorLF3(vectorLF9.x / num14, vectorLF9.y / num14, vectorLF9.z / num14);
				vectorLF5 += vectorLF10 * num15;
				num12 = (float)num15;
				double num20 = num14 / (double)this.astroPoses[num7].uRadius;
				// Follow weight: 1 inside 1.4 radii, 0 beyond 2.5 radii and linear between, then
				// smoothstepped and squared.
				num20 = (2.5 - num20) / 1.1000000238418579;
				if (num20 > 1.0)
				{
					num20 = 1.0;
				}
				else if (num20 < 0.0)
				{
					num20 = 0.0;
				}
				if (num20 > 0.0)
				{
					VectorLF3 vectorLF11 = Maths.QInvRotateLF(this.astroPoses[num7].uRot, vectorLF9);
					// Carries the ship's old offset, taken in the planet's old local frame, to the
					// planet's new pose; its difference from uPos is how far the planet drags the
					// ship this frame.
					VectorLF3 vectorLF12 = Maths.QRotateLF(this.astroPoses[num7].uRotNext, vectorLF11) + this.astroPoses[num7].uPosNext;
					num20 = (3.0 - num20 - num20) * num20 * num20;
					num20 *= num20;
					vectorLF7 = (vectorLF12 - this.uPos) * num20;
				}
			}
			Vector3 vector3;
			// uVel is overwritten here with the forward axis of the rotation, so it holds a
			// direction and uSpeed holds the magnitude.
			Maths.ForwardUp(this.uRot, out this.uVel, out vector3);
			Vector3 vector4 = vector3 * (1f - num12) + (Vector3)vectorLF5 * num12;
			// Desired up blends the current up with the radial direction, with its forward part
			// removed.
			vector4 -= Vector3.Dot(vector4, this.uVel) * this.uVel;
			vector4.Normalize();
			Vector3 vector5 = vectorLF3.normalized + vectorLF6;
			Vector3 vector6 = Vector3.Cross(this.uVel, vector5);
			float num21 = this.uVel.x * vector5.x + this.uVel.y * vector5.y + this.uVel.z * vector5.z;
			Vector3 vector7 = Vector3.Cross(vector3, vector4);
			float num22 = vector3.x * vector4.x + vector3.y * vector4.y + vector3.z * vector4.z;
			// The cross products shrink toward zero near 180°, so when the goal lies behind they
			// are normalized to full strength.
			if (num21 < 0f)
			{
				vector6 = vector6.normalized;
			}
			if (num22 < 0f)
			{
				vector7 = vector7.normalized;
			}
			float num23 = this.uSpeed / this.maxSpeed;
			// The turn toward the goal scales with the speed fraction, and the roll term is
			// doubled.
			vector6 = vector6 * num23 + vector7 * 2f;
			Vector3 vector8 = vector6 - this.uAngularVel;
			// Small errors snap straight to the target angular velocity; larger ones close 5% per
			// step.
			float num24 = (vector8.sqrMagnitude < 0.1f) ? 1f : 0.05f;
			this.uAngularVel += vector8 * num24;
			double num25 = (double)this.uSpeed * 0.016666666666666666;
			this.uPos.x += (double)this.uVel.x * num25 + vectorLF7.x;
			this.uPos.y += (double)this.uVel.y * num25 + vectorLF7.y;
			this.uPos.z += (double)this.uVel.z * num25 + vectorLF7.z;
			Vector3 normalized = this.uAngularVel.normalized;
			float magnitude = this.uAngularVel.magnitude;
			// Half of |ω| / 60, because the quaternion takes the half angle; multiplying on the
			// left applies the turn in world space.
			double num26 = (double)magnitude * 0.016666666666666666 * 0.5;
			float num27 = (float)Math.Cos(num26);
			float num28 = (float)Math.Sin(num26);
			Quaternion quaternion2 = new Quaternion(normalized.x * num28, normalized.y * num28, normalized.z * num28, num27);
			this.uRot = quaternion2 * this.uRot;
			j++;
		}
		base.transform.position = this.uPos;
		base.transform.rotation = this.uRot;
	}

	public bool run;

	public SphereCollider[] planets;

	public Transform target;

	public VectorLF3 uPos;

	public Vector3 uVel;

	public float uSpeed;

	public Quaternion uRot;

	public Vector3 uAngularVel;

	private AstroPose[] astroPoses;

	public float maxSpeed = 5f;

	public float maxAcc = 0.5f;
}
