/*
 * Runs the mecha's low hover ("drift") movement each game tick and decides when to enter or leave
 * that state. While the player is in Drift, GameTick turns camera-relative input into a direction
 * along the planet surface. It holds altitude near 1 with thrust that depends on energy, blends
 * order-following and manual velocities, charges energy for horizontal motion and damps vertical
 * speed before writing the controller's velocity. DetermineDrift runs every tick in any state and
 * uses downward raycasts and a timer to request Drift or Walk. State changes are only requested
 * through controller.movementStateInFrame.
 */
using UnityEngine;

public class PlayerMove_Drift : PlayerAction
{
	public Mecha mecha;

	public Transform model;

	public PlayerNavigation navigation;

	public Vector3 rtsVelocity = Vector3.zero;

	public Vector3 moveVelocity = Vector3.zero;

	public float driftDownPrepareTime;

	public float verticalThrusterForce;

	public float targetAltitude;

	public float currentAltitude;

	public bool inWater;

	public override void Init(Player _player)
	{
		base.Init(_player);
		mecha = base.controller.mecha;
		model = base.controller.model;
		navigation = player.navigation;
	}

	public override void Free()
	{
		base.Free();
	}

	public override void GameTick(long timei)
	{
		// Fixed step of 1/60 second, used here only for the rtsVelocity decay.
		float num = 0.0166666675f;
		if (player.movementState == EMovementState.Drift)
		{
			// The next three lines flatten the camera's forward direction onto the plane tangent
			// to the sphere at the player. Up × forward gives "right", and right × up gives a
			// forward vector with no radial part.
			Vector3 vector = base.controller.mainCamera.transform.forward;
			Vector3 normalized = player.position.normalized;
			Vector3 normalized2 = Vector3.Cross(normalized, vector).normalized;
			vector = Vector3.Cross(normalized2, normalized);
			Vector3 vector2 = vector * base.controller.input0.y + normalized2 * base.controller.input0.x;
			// Manual input is dropped while building (unless shift or operationWhenBuild) or while
			// navigating, so only orders or navigation move the player.
			if ((base.controller.cmd.type == ECommand.Build && !VFInput.shift && !PlayerController.operationWhenBuild) || navigation.navigating)
			{
				vector2 = Vector3.zero;
			}
			float realRadius = player.planetData.realRadius;
			float magnitude = player.position.magnitude;
			// Radius is floored at 0.9 of the planet radius, so the altitude can never fall below
			// -0.1 × realRadius.
			float num2 = Mathf.Max(magnitude, realRadius * 0.9f);
			currentAltitude = num2 - realRadius;
			targetAltitude = 1f;
			float num3 = targetAltitude - currentAltitude;
			verticalThrusterForce = 0f;
			// Thrust is proportional to altitude error plus gravity. Example: altitude 3 gives
			// error -2, and clamp(-1) × 100 = -100. If gravity is under 100, the Max below yields
			// 0 and the mecha sinks.
			float num4 = Mathf.Clamp(num3 * 0.5f, -10f, 10f) * 100f + (float)base.controller.universalGravity.magnitude;
			num4 = Mathf.Max(0f, num4);
			verticalThrusterForce += num4;
			UseThrustEnergy(ref verticalThrusterForce, 0.016666666666666666);
			// Oscillates between 0.9 and 1.1 over time, making the hover bob.
			float num5 = Mathf.Sin(Time.time * 2f) * 0.1f + 1f;
			if (Mathf.Abs(verticalThrusterForce) > 0.001f)
			{
				base.controller.AddLocalForce(normalized * (verticalThrusterForce * num5));
			}
			UpdateJump();
			// Squaring softLandingRecover slows the blend right after a landing. At 1 the factor
			// is 0.055 per tick; at 0.5 it is about 0.014.
			float num6 = base.controller.softLandingRecover;
			num6 *= num6;
			float num7 = 0.055f * num6;
			OrderNode currentOrder = player.currentOrder;
			if (currentOrder != null && !currentOrder.targetReached)
			{
				// The order direction is flattened onto the tangent plane the same way as the
				// camera vector.
				Vector3 orderDirection = currentOrder.target - player.position;
				Vector3 normalized3 = Vector3.Cross(normalized, orderDirection).normalized;
				orderDirection = Vector3.Cross(normalized3, normalized).normalized;
				rtsVelocity = Vector3.Slerp(rtsVelocity, orderDirection * player.mecha.walkSpeed, num7);
			}
			else
			{
				// With no active order, the order velocity decays toward zero by walkSpeed × 0.1
				// per tick.
				rtsVelocity = Vector3.MoveTowards(rtsVelocity, Vector3.zero, num * 6f * player.mecha.walkSpeed);
			}
			if (navigation.navigating)
			{
				bool stopped = false;
				// Navigation writes moveVelocity itself. When it reports a stop, the code tries to
				// switch to flight.
				navigation.DetermineLowVelocity(player.mecha.walkSpeed, num7, ref moveVelocity, ref stopped);
				if (stopped)
				{
					SwitchToFly();
				}
			}
			else
			{
				moveVelocity = Vector3.Slerp(moveVelocity, vector2 * player.mecha.walkSpeed, num7);
			}
			Vector3 vector3 = moveVelocity + rtsVelocity;
			// The speed cap applies only once landing recovery is nearly complete.
			if ((double)num6 > 0.9)
			{
				vector3 = Vector3.ClampMagnitude(vector3, player.mecha.walkSpeed);
			}
			UseDriftEnergy(ref vector3, (double)mecha.walkPower * 0.01666666753590107 * (double)base.controller.softLandingRecover);
			// Removes the radial part so vector3 is purely horizontal. Vertical motion comes only
			// from vertSpeed below.
			float num8 = Vector3.Dot(vector3, normalized);
			Vector3 vector4 = num8 * normalized;
			vector3 -= vector4;
			float num9 = base.controller.vertSpeed;
			float num10 = 0.6f;
			float value = 1f;
			// Damping for rising speed goes from 0.95 at zero error to 0.8 at |error| ≥ 3.33. Both
			// factors fade to 1 (no damping) when thrust is zero. Falling damping also needs
			// coreEnergy above 5000 and reaches full strength at 15000.
			num10 = Mathf.Lerp(0.95f, 0.8f, Mathf.Abs(num3) * 0.3f);
			value = num10;
			num10 = Mathf.Lerp(1f, num10, Mathf.Clamp01(verticalThrusterForce));
			value = Mathf.Lerp(1f, value, Mathf.Clamp01(verticalThrusterForce) * Mathf.Clamp01((float)(mecha.coreEnergy - 5000.0) * 0.0001f));
			if (num9 > 0f)
			{
				num9 *= num10;
			}
			else if (num9 < 0f)
			{
				num9 *= value;
			}
			base.controller.velocity = num9 * normalized + vector3;
			// Turning is set only when the input magnitude exceeds 0.5.
			if (vector2.sqrMagnitude > 0.25f)
			{
				base.controller.turning = Vector3.SignedAngle(vector3, vector2, normalized);
			}
			else
			{
				base.controller.turning = 0f;
			}
			if ((double)mecha.coreEnergy < 10000.0)
			{
				base.controller.movementStateInFrame = EMovementState.Walk;
			}
			// Walk and fly receive the same velocities, so switching state keeps momentum.
			base.controller.actionWalk.rtsVelocity = rtsVelocity;
			base.controller.actionWalk.moveVelocity = moveVelocity;
			base.controller.actionFly.rtsVelocity = rtsVelocity;
			base.controller.actionFly.moveVelocity = moveVelocity;
		}
		DetermineDrift();
	}

	private void DetermineDrift()
	{
		PlanetData planetData = player.planetData;
		bool flag = false;
		if (planetData != null)
		{
			float realRadius = planetData.realRadius;
			float magnitude = player.position.magnitude;
			float num = Mathf.Max(magnitude, realRadius * 0.9f);
			currentAltitude = num - realRadius;
			Vector3 normalized = player.position.normalized;
			// The ray starts 10 units above the player and points down 30 units, covering from 10
			// above to 20 below.
			Vector3 origin = player.position + normalized * 10f;
			Vector3 direction = -normalized;
			float num2 = 0f;
			float num3 = 0f;
			Ray ray = new Ray(origin, direction);
			bool flag2 = false;
			float num4 = 0f;
			RaycastHit hitInfo;
			// num2 is the distance to the first layer set and num4 is the altitude of that hit. A
			// miss on either ray sets flag2, which rules out drift.
			if (Physics.Raycast(ray, out hitInfo, 30f, 8704, QueryTriggerInteraction.Collide))
			{
				num2 = hitInfo.distance;
				num4 = hitInfo.point.magnitude - planetData.realRadius;
			}
			else
			{
				flag2 = true;
			}
			if (Physics.Raycast(ray, out hitInfo, 30f, 16, QueryTriggerInteraction.Collide))
			{
				num3 = hitInfo.distance;
			}
			else
			{
				flag2 = true;
			}
			inWater = false;
			float num5 = 0f;
			if (planetData != null)
			{
				num5 = planetData.waterHeight;
			}
			// num2 - num3 is how far the first hit lies beyond the second. Gaps over 0.7 set
			// inWater, and gaps over 0.4 allow drift.
			if (!flag2 && currentAltitude > -2.3f + num5)
			{
				if (num2 - num3 > 0.7f && currentAltitude < -0.6f)
				{
					inWater = true;
				}
				// The flag is only evaluated for states ordered before Fly in the enum.
				if (player.movementState < EMovementState.Fly)
				{
					if (num2 - num3 > 0.4f)
					{
						flag = true;
					}
					else if (num4 < -0.8f)
					{
						flag = true;
					}
					else
					{
						flag = false;
					}
				}
			}
			else
			{
				flag = false;
			}
		}
		if (player.movementState == EMovementState.Walk || player.movementState == EMovementState.Drift)
		{
			// Entering drift needs more than 500000 core energy and more than 2 seconds of game
			// time.
			if (flag && player.movementState != EMovementState.Drift && (double)mecha.coreEnergy > 500000.0 && GameMain.gameTime > 2.0)
			{
				base.controller.movementStateInFrame = EMovementState.Drift;
				driftDownPrepareTime = 0f;
			}
			if (player.movementState == EMovementState.Drift)
			{
				// The timer grows by 1/60 per tick and is pinned at 0.3 while the flag holds.
				// Leaving therefore needs the flag to be false for about 30 ticks (0.3 → 0.8).
				driftDownPrepareTime += 0.01666667f;
				if (flag && driftDownPrepareTime > 0.3f)
				{
					driftDownPrepareTime = 0.3f;
				}
			}
			if (!flag && driftDownPrepareTime > 0.8f)
			{
				base.controller.movementStateInFrame = EMovementState.Walk;
				driftDownPrepareTime = 0f;
			}
		}
		else
		{
			driftDownPrepareTime = 0f;
		}
	}

	public void UpdateJump()
	{
		// Jump input (z > 0) triggers flight unless the build command blocks it.
		if ((base.controller.cmd.type != ECommand.Build || VFInput.shift || PlayerController.operationWhenBuild) && base.controller.input0.z > 0f)
		{
			SwitchToFly();
		}
	}

	public void SwitchToFly()
	{
		// With thrusterLevel below 1 nothing happens and the mecha stays in its current state.
		if (mecha.thrusterLevel >= 1)
		{
			base.controller.movementStateInFrame = EMovementState.Fly;
			base.controller.actionFly.ResetFlyState();
			VFAudio.Create("fly-start", base.controller.transform, Vector3.zero, true);
		}
	}

	public void UseDriftEnergy(ref Vector3 vel, double energy)
	{
		float magnitude = vel.magnitude;
		float walkSpeed = player.mecha.walkSpeed;
		// Cost scales with speed relative to walkSpeed, with speed above 6, and with how much of
		// the motion is commanded. Example: speed 12, walkSpeed 6, full input gives num3 = 2, num
		// = 2, so 4× energy.
		float num = Mathf.Max(1f, magnitude / 6f);
		float num2 = Mathf.Clamp01(Mathf.Max(rtsVelocity.magnitude / magnitude, base.controller.input0.magnitude));
		float num3 = magnitude / walkSpeed;
		energy = energy * (double)num3 * (double)num * (double)num2;
		if (num3 > 0f)
		{
			mecha.MarkEnergyChange(3, -energy);
		}
		float num4 = mecha.UseEnergy(energy);
		// When UseEnergy returns below 0.99, speed is cut to 1.6.
		if (num4 < 0.99f)
		{
			vel = Vector3.ClampMagnitude(vel, 1.6f);
		}
	}

	public void UseThrustEnergy(ref float force, double dt)
	{
		float ratio = 1f;
		// Cost is thrustPowerPerAcc × dt × |force|. If the queried ratio is 0.2 or less, thrust is
		// dropped entirely; otherwise force is scaled by the ratio UseEnergy returns.
		double num = mecha.thrustPowerPerAcc * dt * (double)Mathf.Abs(force);
		double num2 = default(double);
		mecha.QueryEnergy(num, out num2, out ratio);
		if (ratio > 0.2f)
		{
			if (num > 0.0)
			{
				mecha.MarkEnergyChange(4, 0.0 - num);
			}
			ratio = mecha.UseEnergy(num);
			force *= ratio;
		}
		else
		{
			force = 0f;
		}
	}
}
