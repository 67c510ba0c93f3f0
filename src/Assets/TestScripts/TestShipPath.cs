/*
 * Moves the object back and forth along a path from a dock on planet A to a dock on planet B, with
 * t bouncing between 0 and 1. Dock offsets are kept in each planet's local frame, so the path
 * follows the planets as they rotate. Each time t reaches an end, the outward hover directions
 * outWOfsAN and outWOfsBN are recomputed and then held for the whole next leg. A leg has three
 * phases: a swing up from dock A over the fraction prepareA, a cruise between hover points above
 * both planets, and a swing down to dock B over prepareB. Debug markers show the docks, hover
 * points and swing axes.
 */
using System;
using UnityEngine;

public class TestShipPath : MonoBehaviour
{
	private void Start()
	{
	}

	private void LateUpdate()
	{
		// A dir of 0 leaves t still; its sign is forced at each end, so only its size sets the
		// speed of 0.05 × dir per second.
		this.t += (double)this.dir * (double)Time.deltaTime * 0.05;
		VectorLF3 vectorLF = this.planetA.position;
		VectorLF3 vectorLF2 = this.planetB.position;
		Quaternion rotation = this.planetA.rotation;
		Quaternion rotation2 = this.planetB.rotation;
		VectorLF3 vectorLF3 = (VectorLF3)this.dockA.position - vectorLF;
		// Dock offset from the planet centre, expressed in the planet's local frame.
		vectorLF3 = Maths.QInvRotateLF(rotation, vectorLF3);
		VectorLF3 vectorLF4 = (VectorLF3)this.dockB.position - vectorLF2;
		vectorLF4 = Maths.QInvRotateLF(rotation2, vectorLF4);
		// Until t first passes 0 or 1, outWOfsAN and outWOfsBN keep their default zero value.
		if (this.t > 1.0)
		{
			this.t = 1.0;
			this.dir = -Math.Abs(this.dir);
			VectorLF3 vectorLF5 = Maths.QRotateLF(rotation, vectorLF3);
			VectorLF3 vectorLF6 = Maths.QRotateLF(rotation2, vectorLF4);
			VectorLF3 normalized = vectorLF5.normalized;
			VectorLF3 normalized2 = vectorLF6.normalized;
			VectorLF3 normalized3 = (vectorLF2 - vectorLF).normalized;
			VectorLF3 normalized4 = VectorLF3.Cross(normalized3, normalized).normalized;
			VectorLF3 normalized5 = VectorLF3.Cross(normalized2, normalized3).normalized;
			// By the triple product identity this is the unit vector perpendicular to the A-to-B
			// line, pointing opposite the sideways part of dock A's offset; the next line gives
			// the same for dock B.
			this.outWOfsAN = VectorLF3.Cross(normalized3, normalized4);
			this.outWOfsBN = VectorLF3.Cross(normalized5, normalized3);
		}
		if (this.t < 0.0)
		{
			this.t = 0.0;
			this.dir = Math.Abs(this.dir);
			VectorLF3 vectorLF7 = Maths.QRotateLF(rotation, vectorLF3);
			VectorLF3 vectorLF8 = Maths.QRotateLF(rotation2, vectorLF4);
			VectorLF3 normalized6 = vectorLF7.normalized;
			VectorLF3 normalized7 = vectorLF8.normalized;
			VectorLF3 normalized8 = (vectorLF2 - vectorLF).normalized;
			VectorLF3 normalized9 = VectorLF3.Cross(normalized8, normalized6).normalized;
			VectorLF3 normalized10 = VectorLF3.Cross(normalized7, normalized8).normalized;
			this.outWOfsAN = VectorLF3.Cross(normalized8, normalized9);
			this.outWOfsBN = VectorLF3.Cross(normalized10, normalized8);
		}
		double magnitude = (vectorLF2 - vectorLF).magnitude;
		// Swing length for each end is (dock radius + 0.75 × lift) × 6. Example: centres 100
		// apart, dock radius 1 and lift 0.5 give 8.25 per end and a total of 116.5, so prepareA =
		// prepareB ≈ 0.071 and blendLength ≈ 0.035; the inspector values are overwritten every
		// frame.
		double num = (vectorLF3.magnitude + this.liftAmount * 0.75) * 6.0;
		double num2 = (vectorLF4.magnitude + this.liftAmount * 0.75) * 6.0;
		double num3 = magnitude + num + num2;
		this.prepareA = num / num3;
		this.prepareB = num2 / num3;
		this.blendLength = (this.prepareA + this.prepareB) * 0.25;
		VectorLF3 position = VectorLF3.zero;
		Quaternion rotation3 = Quaternion.identity;
		for (int i = 0; i < 1; i++)
		{
			double magnitude2 = vectorLF3.magnitude;
			double magnitude3 = vectorLF4.magnitude;
			VectorLF3 vectorLF9 = Maths.QRotateLF(rotation, vectorLF3);
			VectorLF3 vectorLF10 = Maths.QRotateLF(rotation2, vectorLF4);
			VectorLF3 normalized11 = vectorLF9.normalized;
			VectorLF3 normalized12 = vectorLF10.normalized;
			// Swing axis for A, perpendicular to both the dock direction and the hover direction;
			// the next line does the same for B.
			VectorLF3 normalized13 = VectorLF3.Cross(normalized11, this.outWOfsAN).normalized;
			VectorLF3 normalized14 = VectorLF3.Cross(this.outWOfsBN, normalized12).normalized;
			VectorLF3 vectorLF11 = VectorLF3.Cross(normalized13, this.outWOfsAN);
			VectorLF3 vectorLF12 = VectorLF3.Cross(normalized14, this.outWOfsBN);
			VectorLF3 normalized15 = (vectorLF2 - vectorLF).normalized;
			double num4 = normalized15.x * vectorLF11.x + normalized15.y * vectorLF11.y + normalized15.z * vectorLF11.z;
			double num5 = normalized15.x * vectorLF12.x + normalized15.y * vectorLF12.y + normalized15.z * vectorLF12.z;
			// Each axis is flipped so that the cross of axis and hover direction does not point
			// against the A-to-B direction.
			if (num4 < 0.0)
			{
				normalized13 = -normalized13;
			}
			if (num5 < 0.0)
			{
				normalized14 = -normalized14;
			}
			// Tangent at each dock, used as the forward direction while swinging.
			VectorLF3 vectorLF13 = VectorLF3.Cross(normalized13, normalized11);
			VectorLF3 vectorLF14 = VectorLF3.Cross(normalized12, normalized14);
			// Cosine of the angle between hover and dock directions, taken from their dot product.
			double num6 = this.outWOfsAN.x * normalized11.x + this.outWOfsAN.y * normalized11.y + this.outWOfsAN.z * normalized11.z;
			double num7 = this.outWOfsBN.x * normalized12.x + this.outWOfsBN.y * normalized12.y + this.outWOfsBN.z * normalized12.z;
			double num8 = Math.Acos(num6);
			double num9 = Math.Acos(num7);
			// The quaternions below use the sine and cosine of this value directly, so it holds
			// half the rotation. Example: for a 90° angle it becomes 45° (a 90° swing) when num4 ≤
			// 0, and 135° (a 270° swing) when num4 > 0.
			if (num4 > 0.0)
			{
				num8 = 3.141592653589793 - num8 * 0.5;
			}
			else
			{
				num8 *= 0.5;
			}
			if (num5 > 0.0)
			{
				num9 = 3.141592653589793 - num9 * 0.5;
			}
			else
			{
				num9 *= 0.5;
			}
			VectorLF3 unit_y = VectorLF3.unit_y;
			VectorLF3 unit_z = VectorLF3.unit_z;
			DebugUtils.DebugDrawPoint(this.outWOfsAN * (magnitude2 + this.liftAmount) + vectorLF, 0.05f, Color.red);
			DebugUtils.DebugDrawPoint(this.outWOfsBN * (magnitude3 + this.liftAmount) + vectorLF2, 0.05f, Color.blue);
			DebugUtils.DebugDrawPoint(vectorLF9 + vectorLF, 0.05f, Color.red);
			DebugUtils.DebugDrawPoint(vectorLF10 + vectorLF2, 0.05f, Color.blue);
			Debug.DrawRay(vectorLF, normalized13 * 2.0, Color.red);
			Debug.DrawRay(vectorLF2, normalized14 * 2.0, Color.blue);
			DebugUtils.DebugDrawPoint(vectorLF10 + vectorLF2, 0.05f, Color.blue);
			// Lift-off phase: t / prepareA runs from 0 to 1 and scales both the swing angle and
			// the lift height; up is the swung radial direction and forward is the swung dock
			// tangent.
			if (this.t < this.prepareA)
			{
				double num10 = this.t / this.prepareA;
				num8 *= num10;
				double num11 = Math.Cos(num8);
				double num12 = Math.Sin(num8);
				Quaternion quaternion = new Quaternion((float)(num12 * normalized13.x), (float)(num12 * normalized13.y), (float)(num12 * normalized13.z), (float)num11);
				VectorLF3 vectorLF15 = quaternion * normalized11;
				unit_z = quaternion * vectorLF13;
				unit_y = vectorLF15;
				position = vectorLF15 * (magnitude2 + this.liftAmount * num10) + vectorLF;
			}
			else if (this.t >= this.prepareA && this.t <= 1.0 - this.prepareB)
			{
				double num13 = this.t / this.prepareA;
				double num14 = (1.0 - this.t) / this.prepareB;
				num8 *= num13;
				num9 *= num14;
				double num15 = Math.Cos(num8);
				double num16 = Math.Sin(num8);
				double num17 = Math.Cos(num9);
				double num18 = Math.Sin(num9);
				Quaternion quaternion2 = new Quaternion((float)(num16 * normalized13.x), (float)(num16 * normalized13.y), (float)(num16 * normalized13.z), (float)num15);
				Quaternion quaternion3 = new Quaternion((float)(num18 * normalized14.x), (float)(num18 * normalized14.y), (float)(num18 * normalized14.z), (float)num17);
				VectorLF3 vectorLF16 = quaternion2 * normalized11;
				VectorLF3 vectorLF17 = quaternion2 * vectorLF13;
				VectorLF3 vectorLF18 = vectorLF16;
				VectorLF3 vectorLF19 = vectorLF16 * (magnitude2 + this.liftAmount * num13) + vectorLF;
				VectorLF3 vectorLF20 = quaternion3 * normalized12;
				VectorLF3 vectorLF21 = quaternion3 * vectorLF14;
				VectorLF3 vectorLF22 = vectorLF20;
				VectorLF3 vectorLF23 = vectorLF20 * (magnitude3 + this.liftAmount * num14) + vectorLF2;
				double num19 = magnitude2 + this.liftAmount;
				double num20 = magnitude3 + this.liftAmount;
				// Remaps t to 0..1 over the cruise segment between the two swing phases.
				double t = (this.t - this.prepareA) / (1.0 - this.prepareA - this.prepareB);
				VectorLF3 vectorLF24 = this.outWOfsAN * num19 + vectorLF;
				VectorLF3 vectorLF25 = this.outWOfsBN * num20 + vectorLF2;
				double num21 = (this.blendLength - t) / this.blendLength;
				if (num21 < 0.0)
				{
					num21 = 0.0;
				}
				double num22 = (t - 1.0 + this.blendLength) / this.blendLength;
				if (num22 < 0.0)
				{
					num22 = 0.0;
				}
				// (3 − 2x)x² smoothstep applied to the two end blend weights.
				num21 = (3.0 - num21 - num21) * num21 * num21;
				num22 = (3.0 - num22 - num22) * num22 * num22;
				num21 = 0.0;
				num22 = 0.0;
				// The cruise pose gets whatever weight the two end poses leave.
				double num23 = 1.0 - num21 - num22;
				// Eases as −t³ + 1.5t² + 0.5t: 0 → 0, 0.5 → 0.5, 1 → 1, with slope 0.5 at the ends
				// and 1.25 in the middle, so cruising is slowest near the hover points.
				t = -t * (t * (t - 1.5) - 0.5);
				// Forward during cruise points from the hover point above A to the one above B,
				// while up slerps between the two hover directions.
				VectorLF3 normalized16 = (vectorLF25 - vectorLF24).normalized;
				VectorLF3 vectorLF26 = Vector3.Slerp(this.outWOfsAN, this.outWOfsBN, (float)t);
				VectorLF3 vectorLF27 = vectorLF24 * (1.0 - t) + vectorLF25 * t;
				unit_z = (vectorLF17 * num21 + vectorLF21 * num22 + normalized16 * num23).normalized;
				unit_y = (vectorLF18 * num21 + vectorLF22 * num22 + vectorLF26 * num23).normalized;
				position = vectorLF19 * num21 + vectorLF23 * num22 + vectorLF27 * num23;
			}
			else
			{
				// Landing mirrors lift-off: (1 − t) / prepareB falls to 0 at t = 1, so the ship
				// ends on dock B.
				double num24 = (1.0 - this.t) / this.prepareB;
				num9 *= num24;
				double num25 = Math.Cos(num9);
				double num26 = Math.Sin(num9);
				Quaternion quaternion4 = new Quaternion((float)(num26 * normalized14.x), (float)(num26 * normalized14.y), (float)(num26 * normalized14.z), (float)num25);
				VectorLF3 vectorLF28 = quaternion4 * normalized12;
				unit_z = quaternion4 * vectorLF14;
				unit_y = vectorLF28;
				position = vectorLF28 * (magnitude3 + this.liftAmount * num24) + vectorLF2;
			}
			// Forward first, then up; LookRotation bends up to be orthogonal to forward.
			rotation3 = Quaternion.LookRotation(unit_z, unit_y);
		}
		base.transform.position = position;
		base.transform.rotation = rotation3;
	}

	public Transform planetA;

	public Transform planetB;

	public Transform dockA;

	public Transform dockB;

	public double t;

	public double dir;

	public double liftAmount = 0.5;

	public double prepareA = 0.1;

	public double prepareB = 0.1;

	public double blendLength = 0.05;

	private VectorLF3 outWOfsAN;

	private VectorLF3 outWOfsBN;
}
