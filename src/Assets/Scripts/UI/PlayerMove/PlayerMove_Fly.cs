/*
 * Runs the mecha's flight above a planet each tick while the player is in Fly. The target altitude
 * rises and falls with vertical input or navigation between 15 and 50, and drifts back to 15 when
 * there is no input. Reaching 50 at speed can switch to Sail, and on non-gas planets sinking below
 * 14.5 or running low on energy lands the mecha into Walk. Thrust, velocity blending, energy
 * charging and damping follow the same pipeline as drift, with a speed limit of 2.5 × walkSpeed.
 * Init subscribes to navigation arrival and Free unsubscribes, so the two must be paired.
 */
using UnityEngine;

public class PlayerMove_Fly : PlayerAction
{
	public Mecha mecha;

	public Transform model;

	public PlayerNavigation navigation;

	public Vector3 rtsVelocity = Vector3.zero;

	public Vector3 moveVelocity = Vector3.zero;

	public float verticalThrusterForce;

	public float targetAltitude;

	public float currentAltitude;

	public override void Init(Player _player)
	{
		base.Init(_player);
		mecha = base.controller.mecha;
		model = base.controller.model;
		navigation = player.navigation;
		navigation.onArrive += OnNavigationArrive;
	}

	public void ResetFlyState()
	{
		// Flight starts at altitude 15. All axes are reset if push-down or roll input is held, so
		// that input does not carry into flight.
		targetAltitude = 15f;
		if ((bool)VFInput.pushDown)
		{
			VFInput.ResetAllAxes();
		}
		if ((bool)VFInput.rollLeft)
		{
			VFInput.ResetAllAxes();
		}
		if ((bool)VFInput.rollRight)
		{
			VFInput.ResetAllAxes();
		}
	}

	public override void Free()
	{
		base.Free();
		navigation.onArrive -= OnNavigationArrive;
	}

	public override void GameTick(long timei)
	{
		float num = 0.0166666675f;
		if (player.movementState != EMovementState.Fly)
		{
			return;
		}
		Vector3 vector = base.controller.mainCamera.transform.forward;
		Vector3 normalized = player.position.normalized;
		Vector3 normalized2 = Vector3.Cross(normalized, vector).normalized;
		vector = Vector3.Cross(normalized2, normalized);
		Vector3 vector2 = vector * base.controller.input0.y + normalized2 * base.controller.input0.x;
		if ((base.controller.cmd.type == ECommand.Build && !VFInput.shift && !PlayerController.operationWhenBuild) || navigation.navigating)
		{
			vector2 = Vector3.zero;
		}
		PlanetData localPlanet = GameMain.localPlanet;
		bool flag = localPlanet != null && localPlanet.type != EPlanetType.Gas;
		float num2 = base.controller.softLandingRecover;
		num2 *= num2;
		float num3 = 0.022f * num2;
		// Horizontal flight speed, also used as the navigation speed.
		float num4 = player.mecha.walkSpeed * 2.5f;
		float num5 = base.controller.input1.y;
		if ((base.controller.cmd.type == ECommand.Build && !VFInput.shift && !PlayerController.operationWhenBuild) || navigation.navigating)
		{
			num5 = 0f;
		}
		if (navigation.navigating)
		{
			bool up = false;
			bool down = false;
			// Navigation supplies up/down. Down is accepted only while the target is above 15 plus
			// one tick's step (1/3).
			navigation.DetermineHighOperation(num4, ref up, ref down);
			num5 = 0f;
			if (up)
			{
				num5 += 1f;
			}
			if (down && targetAltitude > 15.01f + num * 20f)
			{
				num5 += -1f;
			}
		}
		// The target altitude moves 20 units per second (1/3 per tick) at full input.
		targetAltitude += num5 * num * 20f;
		// During build without operationWhenBuild, the target altitude is capped at 40.
		if (base.controller.cmd.type == ECommand.Build && !PlayerController.operationWhenBuild && (double)targetAltitude > 40.0)
		{
			targetAltitude = 40f;
		}
		// With no vertical input, the target sinks 6 units per second back toward 15. Otherwise it
		// is capped at 50.
		if (num5 == 0f && (double)targetAltitude > 15.0)
		{
			targetAltitude -= num * 20f * 0.3f;
			if ((double)targetAltitude < 15.0)
			{
				targetAltitude = 15f;
			}
		}
		else if ((double)targetAltitude >= 50.0)
		{
			// Sail needs altitude above 49, horizontal speed above 12.5 and thrusterLevel 2 or
			// more. A build command is cancelled first.
			if ((double)currentAltitude > 49.0 && (double)base.controller.horzSpeed > 12.5 && mecha.thrusterLevel >= 2)
			{
				if (base.controller.cmd.type == ECommand.Build)
				{
					base.controller.cmd.type = ECommand.None;
				}
				base.controller.movementStateInFrame = EMovementState.Sail;
				base.controller.actionSail.ResetSailState();
				GameCamera.instance.SyncForSailMode();
				GameMain.gameScenario.NotifyOnSailModeEnter();
			}
			targetAltitude = 50f;
		}
		// flag means a solid (non-gas) local planet. There, a target below 14.5 snaps to 15 when
		// climbing or 1 when descending, and the mecha lands to Walk once under altitude 3. Gas
		// planets keep at least altitude 20.
		if (flag)
		{
			if (targetAltitude < 14.5f)
			{
				targetAltitude = ((!(num5 > 0f)) ? 1f : 15f);
				if ((double)currentAltitude < 3.0)
				{
					base.controller.movementStateInFrame = EMovementState.Walk;
					base.controller.softLandingTime = 1.2f;
				}
			}
		}
		else if ((double)targetAltitude < 20.0)
		{
			targetAltitude = 20f;
		}
		float realRadius = player.planetData.realRadius;
		float magnitude = player.position.magnitude;
		float num6 = Mathf.Max(magnitude, realRadius * 0.9f);
		currentAltitude = num6 - realRadius;
		float num7 = targetAltitude - currentAltitude;
		verticalThrusterForce = 0f;
		float num8 = Mathf.Clamp(num7 * 0.5f, -10f, 10f) * 100f + (float)base.controller.universalGravity.magnitude;
		num8 = Mathf.Max(0f, num8);
		verticalThrusterForce += num8;
		// Thrust cost rises with upward speed above 12. For example, vspeed 24 doubles it.
		UseThrustEnergy(ref verticalThrusterForce, base.controller.vertSpeed, 0.016666666666666666);
		float num9 = Mathf.Sin(Time.time * 2f) * 0.1f + 1f;
		if (Mathf.Abs(verticalThrusterForce) > 0.001f)
		{
			base.controller.AddLocalForce(normalized * (verticalThrusterForce * num9));
		}
		OrderNode currentOrder = player.currentOrder;
		if (currentOrder != null && !currentOrder.targetReached)
		{
			// Both points are projected onto the planet surface, so an altitude difference does
			// not tilt the order direction.
			Vector3 vector3 = currentOrder.target.normalized * localPlanet.realRadius - player.position.normalized * localPlanet.realRadius;
			Vector3 normalized3 = Vector3.Cross(normalized, vector3).normalized;
			vector3 = Vector3.Cross(normalized3, normalized).normalized;
			rtsVelocity = Vector3.Slerp(rtsVelocity, vector3 * num4, num3);
		}
		else
		{
			rtsVelocity = Vector3.MoveTowards(rtsVelocity, Vector3.zero, num * 6f * num4);
		}
		if (navigation.navigating)
		{
			// Navigation writes moveVelocity directly.
			navigation.DetermineHighVelocity(num4, num3, ref moveVelocity, num);
		}
		else
		{
			moveVelocity = Vector3.Slerp(moveVelocity, vector2 * num4, num3);
		}
		Vector3 vector4 = moveVelocity + rtsVelocity;
		if ((double)num2 > 0.9)
		{
			vector4 = Vector3.ClampMagnitude(vector4, num4);
		}
		UseFlyEnergy(ref vector4, (double)mecha.walkPower * 0.01666666753590107 * (double)base.controller.softLandingRecover);
		float num10 = Vector3.Dot(vector4, normalized);
		Vector3 vector5 = num10 * normalized;
		vector4 -= vector5;
		float num11 = base.controller.vertSpeed;
		float num12 = 0.6f;
		float value = 1f;
		num12 = Mathf.Lerp(0.95f, 0.8f, Mathf.Abs(num7) * 0.3f);
		value = num12;
		num12 = Mathf.Lerp(1f, num12, Mathf.Clamp01(verticalThrusterForce));
		value = Mathf.Lerp(1f, value, Mathf.Clamp01(verticalThrusterForce) * Mathf.Clamp01((float)(mecha.coreEnergy - 5000.0) * 0.0001f));
		if (num11 > 0f)
		{
			num11 *= num12;
		}
		else if (num11 < 0f)
		{
			num11 *= value;
		}
		base.controller.velocity = num11 * normalized + vector4;
		if (vector2.sqrMagnitude > 0.25f)
		{
			base.controller.turning = Vector3.SignedAngle(vector4, vector2, normalized);
		}
		else
		{
			base.controller.turning = 0f;
		}
		// Low energy forces a landing only on solid planets.
		if (flag && (double)mecha.coreEnergy < 10000.0)
		{
			base.controller.movementStateInFrame = EMovementState.Walk;
			base.controller.softLandingTime = 1.2f;
		}
		base.controller.actionWalk.rtsVelocity = rtsVelocity;
		// Walk and drift receive half of moveVelocity, so a landing starts slower than flight
		// speed.
		base.controller.actionWalk.moveVelocity = moveVelocity * 0.5f;
		base.controller.actionDrift.rtsVelocity = rtsVelocity;
		base.controller.actionDrift.moveVelocity = moveVelocity * 0.5f;
	}

	private void OnNavigationArrive()
	{
		// Arrival lands the mecha only while it is flying over a non-gas planet.
		if (player.movementState == EMovementState.Fly)
		{
			PlanetData planetData = player.planetData;
			if (planetData != null && planetData.type != EPlanetType.Gas)
			{
				base.controller.movementStateInFrame = EMovementState.Walk;
				base.controller.softLandingTime = 1.2f;
			}
		}
	}

	public void UseFlyEnergy(ref Vector3 vel, double energy)
	{
		float magnitude = vel.magnitude;
		float num = player.mecha.walkSpeed * 2.5f;
		float num2 = Mathf.Max(1f, magnitude / 6f);
		float num3 = Mathf.Clamp01(Mathf.Max(rtsVelocity.magnitude / magnitude, base.controller.input0.magnitude));
		// Speed is measured against flight speed (2.5 × walkSpeed) with a factor of 1.25. When the
		// returned value is below 0.99, speed is cut to 1.5.
		float num4 = magnitude / num * 1.25f;
		energy = energy * (double)num4 * (double)num2 * (double)num3;
		if (num4 > 0f)
		{
			mecha.MarkEnergyChange(4, (double)(0f - num4) * energy);
		}
		float num5 = mecha.UseEnergy(energy * (double)num4);
		if (num5 < 0.99f)
		{
			vel = Vector3.ClampMagnitude(vel, 1.5f);
		}
	}

	public void UseThrustEnergy(ref float force, float vspeed, double dt)
	{
		// Factor of 1 up to vspeed 12, then growing linearly.
		float num = Mathf.Max(1f, vspeed / 12f);
		float ratio = 1f;
		double num2 = mecha.thrustPowerPerAcc * dt * (double)Mathf.Abs(force) * (double)num;
		double num3 = default(double);
		mecha.QueryEnergy(num2, out num3, out ratio);
		if (ratio > 0.2f)
		{
			if (num2 > 0.0)
			{
				mecha.MarkEnergyChange(4, 0.0 - num2);
			}
			ratio = mecha.UseEnergy(num2);
			force *= ratio;
		}
		else
		{
			force = 0f;
		}
	}
}
