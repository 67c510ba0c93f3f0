/*
 * Flies the main player through a scripted arrival on the local planet and then hands over
 * control. Init and Skip work out a landing spot in planet-local and universe coordinates. Start
 * builds a four-node Bezier path and puts the player at its start. GameTick then runs a state
 * machine over Stage: Curve, Drive, ArriveA, ArriveB and Land, with each call counted as a 1/60 s
 * step. Skip and BeforeStartGame instead place the player at the landing spot directly, and Free
 * undoes the camera and controller overrides the stages set.
 */
using System;
using GALRIDOR;
using UnityEngine;

/// <summary>
/// State is kept in public fields, and the stage field selects which branch of GameTick runs on
/// each tick.
/// </summary>
public class GuideMissionStandardMode : CustomMission
{
	public override void Init(GameData _gameData)
	{
		// gameData and player are read right after base.Init, so they must be set by then. Skip
		// does not call base.Init and assigns them itself.
		base.Init(_gameData);
		this.localPlanet = this.gameData.localPlanet;
		this.targetPos = this.localPlanet.DefaultLandingPos(0.0);
		// Keeps the direction of the default landing spot and sets the length to the terrain
		// height there plus 0.05, so the target sits just above the ground.
		this.targetPos = this.targetPos.normalized * (this.localPlanet.data.QueryHeight(this.targetPos) + 0.05f);
		// Converts the planet-local target to universe space by rotating it with the planet's
		// runtime rotation and offsetting by the planet's universe position. ArriveB and Land
		// steer toward this point.
		this.targetUPos = this.localPlanet.uPosition + this.localPlanet.runtimeRotation * this.targetPos;
		// The forward axis is perpendicular to both the surface normal and world up, and the up
		// axis is the surface normal, so the capsule stands upright on the surface.
		this.targetRot = Quaternion.LookRotation(Vector3.Cross(this.targetPos, Vector3.up).normalized, this.targetPos.normalized) * Quaternion.Euler(0f, 0f, 0f);
		this.targetURot = this.localPlanet.runtimeRotation * this.targetRot;
		this.spaceCapsule = SpaceCapsule.CreateInstance(this.player, this.localPlanet, this.player.position);
		this.sailPoser = GameCamera.instance.sailPoser;
		// The terrain under the target is flattened once the planet factory finishes loading. Free
		// removes this handler.
		this.localPlanet.onFactoryLoaded += this.OnPlanetFactoryLoad;
	}

	/// <summary>
	/// Computes the same target as Init, but flattens the terrain and places the capsule object at
	/// once without waiting for the load event. No Bezier path or capsule instance is created on
	/// this path.
	/// </summary>
	public override void Skip(GameData _gameData)
	{
		this.gameData = _gameData;
		this.player = this.gameData.mainPlayer;
		this.controller = this.player.controller;
		this.localPlanet = this.gameData.localPlanet;
		this.targetPos = this.localPlanet.DefaultLandingPos(0.0);
		this.targetPos = this.targetPos.normalized * (this.localPlanet.data.QueryHeight(this.targetPos) + 0.05f);
		this.targetUPos = this.localPlanet.uPosition + this.localPlanet.runtimeRotation * this.targetPos;
		this.targetRot = Quaternion.LookRotation(Vector3.Cross(this.targetPos, Vector3.up).normalized, this.targetPos.normalized) * Quaternion.Euler(0f, 0f, 0f);
		this.targetURot = this.localPlanet.runtimeRotation * this.targetRot;
		// Flattens a 10x5x10 box centred on the target, using the target rotation.
		// OnPlanetFactoryLoad uses the same arguments.
		this.localPlanet.factory.FlattenTerrain(this.targetPos, this.targetRot, new Bounds(Vector3.zero, new Vector3(10f, 5f, 10f)), 6f, 1f, true, true);
		this.CreateSpaceCapsuleVegetable();
		this.gameData.InitLandingPlace();
	}

	public override void Free()
	{
		this.localPlanet.onFactoryLoaded -= this.OnPlanetFactoryLoad;
		// Clears the flags and poser locks that the GameTick stages set, so normal play resumes
		// after the mission.
		this.gameData.hidePlayerModel = false;
		this.gameData.disableController = false;
		this.sailPoser.disableRot = false;
		this.sailPoser.disableDist = false;
		this.sailPoser.disableFov = false;
		if (GameCamera.instance != null)
		{
			GameCamera.instance.sailOverride = false;
			GameCamera.instance.overrideGameMode = -1;
			GameCamera.instance.rtsPoser.disableDist = false;
		}
		SpaceCapsule.DestroyInstance();
		// bezierObject is only created in CalculateCurve, so it is still null if Start never ran.
		if (this.bezierObject != null)
		{
			UnityEngine.Object.Destroy(this.bezierObject);
			this.bezierObject = null;
		}
		base.Free();
	}

	public override void Start()
	{
		// Builds the path and seeds curveSpeed before the path is sampled below.
		this.CalculateCurve();
		Path.Location locationByLength = this.bezierPath.GetLocationByLength(0f, -1, Space.Self);
		// The point at length 0 is node 0 of the path, which lies far out from the star.
		Vector3 b = this.bezierPath.GetPoint(locationByLength, Space.Self) / 1f;
		Vector3 normalized = this.bezierPath.GetDerivative(locationByLength, Space.Self).normalized;
		// The up vector blends world up with the radial direction of the start point.
		Quaternion quaternion = Quaternion.LookRotation(normalized, (Vector3.up + b.normalized).normalized);
		this.player.movementState = EMovementState.Sail;
		this.player.uPosition = b;
		this.player.uRotation = quaternion;
		// curveSpeed was set by CalculateCurve from speedOverCurveTime at time 0, so the opening
		// velocity matches the first Curve tick.
		this.player.uVelocity = normalized * this.curveSpeed;
		Vector3 normalized2 = (this.localPlanet.uPosition - b).normalized;
		Vector3 normalized3 = (this.localPlanet.star.uPosition - b).normalized;
		// LerpUnclamped with t = 3.5 gives -2.5 times the planet direction plus 3.5 times the star
		// direction. This pushes the view past the star, and a 0.1 downward tilt is applied before
		// normalising.
		Vector3 normalized4 = (Vector3.LerpUnclamped(normalized2, normalized3, 3.5f) - Vector3.up * 0.1f).normalized;
		// Both the current and the wanted camera rotation are set, so the opening shot does not
		// blend in. The random term adds up to 0.1 of jitter to the up axis.
		this.sailPoser.targetURot = (this.sailPoser.targetURotWanted = Quaternion.LookRotation(normalized4, Vector3.up + UnityEngine.Random.insideUnitSphere * 0.1f));
		this.sailPoser.distCoef = 0.25f;
		this.sailPoser.distCoefWanted = 0.25f;
		// lastURot is seeded with the starting rotation so the first Curve tick measures its
		// rotation change from here.
		this.lastURot = quaternion;
		this.spaceCapsule.animTime = 0f;
	}

	public override void End()
	{
		// Drops any advisor tips still queued by GameTick and fades out the tip being shown.
		UIRoot.instance.uiGame.advisorTip.requests.Clear();
		UIRoot.instance.uiGame.advisorTip.FadeOutAndStop();
	}

	public override void BeforeStartGame()
	{
		// Jumps straight to the landed state, with zero velocity and walking movement.
		this.player.uVelocity = VectorLF3.zero;
		this.player.movementState = EMovementState.Walk;
		this.player.controller.velocityOnLanding = Vector3.zero;
		if (this.player.animator != null)
		{
			this.player.animator.Refresh();
		}
		this.stage = GuideMissionStandardMode.Stage.Land;
		Vector3 a = this.localPlanet.DefaultLandingPos(0.0);
		// The height of 1.6 + 0.2 above realRadius matches the height that the Land stage pins the
		// player to.
		a = a.normalized * (this.localPlanet.realRadius + 1.6f + 0.2f);
		this.player.position = a;
		this.player.uPosition = this.localPlanet.uPosition + this.localPlanet.runtimeRotation * a;
		// The universe simulator is ticked with zero time on both sides of ArrivePlanet, and
		// camera frame logic runs once before the landing place is set up.
		GameMain.universeSimulator.GameTick(0.0);
		this.gameData.ArrivePlanet(this.localPlanet);
		GameMain.universeSimulator.GameTick(0.0);
		GameCamera.instance.FrameLogic();
		this.gameData.InitLandingPlace();
		this.gameData.hidePlayerModel = false;
		this.gameData.disableController = false;
		GameCamera.instance.sailOverride = false;
		GameCamera.instance.overrideGameMode = -1;
		GameCamera.instance.rtsPoser.disableDist = false;
		this.player.controller.cameraTargetLockExternal = false;
		this.CreateSpaceCapsuleVegetable();
	}

	public void OnPlanetFactoryLoad(PlanetData planet)
	{
		// The planet argument is ignored, and the flattening always applies to localPlanet around
		// the target.
		this.localPlanet.factory.FlattenTerrain(this.targetPos, this.targetRot, new Bounds(Vector3.zero, new Vector3(10f, 5f, 10f)), 6f, 1f, true, true);
	}

	public void CreateSpaceCapsuleVegetable()
	{
		// The object is placed at realRadius + 0.2 along the target direction, not at the terrain
		// height used for targetPos.
		Vector3 vector = this.targetPos.normalized * (this.localPlanet.realRadius + 0.2f);
		VegeProto vegeProto = LDB.veges.Select(9999);
		VegeData vegeData = default(VegeData);
		vegeData.protoId = 9999;
		vegeData.modelIndex = (short)vegeProto.ModelIndex;
		vegeData.hp = (short)vegeProto.HpMax;
		vegeData.pos = vector;
		vegeData.rot = this.targetRot;
		vegeData.scl = Vector3.one;
		// AddVegeData returns the pool index. A ref into the pool is taken so that modelId and
		// colliderId are written to the stored entry and not to the local copy vegeData.
		int num = this.localPlanet.factory.AddVegeData(vegeData);
		ref VegeData ptr = ref this.localPlanet.factory.vegePool[num];
		ptr.modelId = this.localPlanet.factoryModel.gpuiManager.AddModel((int)vegeData.modelIndex, num, vector, this.targetRot, true);
		ColliderData[] colliders = vegeProto.prefabDesc.colliders;
		// The loop is skipped when the prototype has no colliders. Each collider is bound using
		// the entry's current colliderId, and the returned id replaces it, so after the loop the
		// entry holds the last id returned.
		for (int i = 0; colliders != null && i < colliders.Length; i++)
		{
			ptr.colliderId = this.localPlanet.physics.AddColliderData(colliders[i].BindToObject(num, ptr.colliderId, EObjectType.Vegetable, vector, this.targetRot, Vector3.one));
		}
		// Colliders are refreshed once, after all of them have been added.
		this.localPlanet.physics.RefreshColliders();
	}

	public override void GameTick()
	{
		// With weight 1 and speed 0 the landing animation does not play by itself. Its pose
		// follows spaceCapsule.animTime, which each stage sets.
		this.spaceCapsule.landanim.enabled = true;
		this.spaceCapsule.landanim.weight = 1f;
		this.spaceCapsule.landanim.speed = 0f;
		// The player model is hidden on every tick. The Land branch sets it visible again later in
		// the same tick.
		this.gameData.hidePlayerModel = true;
		// The controller is enabled only in Drive.
		this.gameData.disableController = (this.stage != GuideMissionStandardMode.Stage.Drive);
		// Altitude of the player above the planet's radius, in universe units. The Drive
		// thresholds and the forceLocalPlanet thresholds are compared against it.
		float num = (float)(this.player.uPosition - this.localPlanet.uPosition).magnitude - this.localPlanet.realRadius;
		if (this.stage == GuideMissionStandardMode.Stage.Curve)
		{
			this.sailPoser.disableFov = true;
			float t = (float)(this.player.uPosition - GameMain.localStar.uPosition).magnitude / GameMain.localStar.physicsRadius;
			// The speed scale depends on distance to the star in physics radii. At 2 radii or
			// closer it is 0.1, and at 5 radii or more it is 1.0. At 3 radii it is 0.3 + 0.1 =
			// 0.4.
			float num2 = Mathf.Clamp((t - 2f) * 0.3f, 0f, 0.9f) + 0.1f;
			// The speed is looked up from the fraction of the path travelled so far, then scaled.
			this.curveSpeed = this.spaceCapsule.speedOverCurveTime.Evaluate(this.curveDistance / this.curveLength) * num2;
			// curveSpeed is in units per second, and each tick advances 1/60 of it.
			this.curveDistance += (float)((double)this.curveSpeed * 0.016666666666666666);
			Path.Location locationByLength = this.bezierPath.GetLocationByLength(this.curveDistance * 1f, -1, Space.Self);
			Vector3 b = this.bezierPath.GetPoint(locationByLength, Space.Self) / 1f;
			Vector3 normalized = this.bezierPath.GetDerivative(locationByLength, Space.Self).normalized;
			Quaternion quaternion = Quaternion.LookRotation(normalized, Vector3.up);
			// The capsule's rotation change since last tick is applied to both camera rotations,
			// so the camera turns with the capsule while keeping the player's offset.
			Quaternion quaternion2 = quaternion * Quaternion.Inverse(this.lastURot);
			this.sailPoser.targetURot = quaternion2 * this.sailPoser.targetURot;
			this.sailPoser.targetURotWanted = quaternion2 * this.sailPoser.targetURotWanted;
			this.player.uPosition = b;
			this.player.uRotation = quaternion;
			this.player.uVelocity = normalized * this.curveSpeed;
			this.lastURot = this.player.uRotation;
			// The camera eases toward the travel direction between 15 and 18 s of curve time,
			// while speed is above 3000, or within the last 1000 units of the path.
			bool flag = (this.curveTime > 15f && this.curveTime < 18f) || this.curveSpeed > 3000f || this.curveLength - this.curveDistance < 1000f;
			bool flag2 = this.curveLength - this.curveDistance < 1000f;
			if (flag2)
			{
				this.sailPoser.disableRot = true;
			}
			else
			{
				this.sailPoser.disableRot = false;
			}
			// Mathf.Log with one argument is the natural log. Speed 0 gives a field of view of 55,
			// and speed 2000 gives about 55 + 0.693 × 15 ≈ 65.4.
			this.sailPoser.fov = 55f + Mathf.Log(this.curveSpeed / 2000f + 1f) * 15f;
			if (flag)
			{
				// The easing rate is at most 0.015 per tick and falls to 0 once mouse movement
				// reaches 10. This lets the player's own look input win over the easing.
				float num3 = Mathf.Clamp01(1f - VFInput.mouseMoveAxis.magnitude / 10f) * 0.015f;
				this.sailPoser.targetURot = Quaternion.Slerp(this.sailPoser.targetURot, quaternion, num3);
				this.sailPoser.targetURotWanted = Quaternion.Slerp(this.sailPoser.targetURotWanted, quaternion, num3);
			}
			this.curveTime += 0.016666668f;
			// Switches to Drive when the next step would pass the end of the path. curveTime is
			// reset, so the tip timers below only count during Curve.
			if (this.curveDistance + (double)this.curveSpeed * 0.016666666666666666 > this.curveLength)
			{
				this.sailPoser.disableRot = false;
				this.curveTime = 0f;
				this.stage = GuideMissionStandardMode.Stage.Drive;
			}
			this.spaceCapsule.animTime = 0f;
			// Each tip flag makes its tip play once, at 7.5 s and 36 s of curve time.
			if (this.curveTime > 7.5f && !this.tip1Played)
			{
				UIRoot.instance.uiGame.RequestAdvisorTip(1);
				this.tip1Played = true;
			}
			if (this.curveTime > 36f && !this.tip2Played)
			{
				UIRoot.instance.uiGame.RequestAdvisorTip(2);
				this.tip2Played = true;
			}
			this.forceLocalPlanet = (num < 9000f);
		}
		else if (this.stage == GuideMissionStandardMode.Stage.Drive)
		{
			this.sailPoser.disableFov = false;
			this.gameData.disableController = false;
			// Speed is capped at 500 while the player steers.
			if (this.player.uVelocity.magnitude > 500.0)
			{
				this.player.uVelocity = this.player.uVelocity.normalized * 500.0;
			}
			// Below 400 altitude, the current velocity and position become the state that ArriveA
			// integrates. Both are captured before the slowdown below runs in the same tick.
			if (num < 400f)
			{
				this.stage = GuideMissionStandardMode.Stage.ArriveA;
				this.arriveHorzSpeedWanted = 70.0;
				this.arriveUVel = this.player.uVelocity;
				this.arriveUPos = this.player.uPosition;
				this.arriveLandTime = 0f;
			}
			if (num < 900f)
			{
				double d = this.player.uVelocity.magnitude;
				// d = 0.98d + 2 settles at 100. For example, 500 becomes 492, while 50 becomes 51,
				// so speed is pulled toward 100 from either side.
				d = d * 0.98 + 2.0;
				this.player.uVelocity = this.player.uVelocity.normalized * d;
			}
			if (num < 600f && !this.tip3Played)
			{
				UIRoot.instance.uiGame.RequestAdvisorTip(3);
				this.tip3Played = true;
			}
			this.forceLocalPlanet = (num < 5000f);
			this.lastURot = this.player.uRotation;
			this.spaceCapsule.animTime = 0f;
		}
		else if (this.stage == GuideMissionStandardMode.Stage.ArriveA)
		{
			this.gameData.disableController = true;
			// ArriveA moves arriveUPos and arriveUVel itself and copies them to the player.
			VectorLF3 @in = this.arriveUPos - this.localPlanet.uPosition;
			VectorLF3 vectorLF;
			VectorLF3 vectorLF2;
			// arriveUVel is split against the radial direction. The first output's direction,
			// scaled to the wanted speed and with 20 subtracted along the radial direction, is the
			// target velocity.
			Maths.HorzVertVector(this.arriveUVel, @in.normalized, out vectorLF, out vectorLF2);
			VectorLF3 vectorLF3 = vectorLF.normalized * this.arriveHorzSpeedWanted - @in.normalized * 20.0;
			float num4 = Vector3.Angle(vectorLF3, this.arriveUVel);
			// The turn fraction is divided by the angle (at least 5°), so the angular step stays
			// roughly constant. For example, with arriveControl 1 and 35°, the velocity turns
			// 0.7/35 = 0.02 of the way.
			float d2 = this.arriveControl * 0.7f / Mathf.Max(5f, num4);
			this.arriveUVel = Vector3.Slerp(this.arriveUVel, vectorLF3, d2);
			this.arriveUPos += this.arriveUVel * 0.016666666666666666;
			this.player.uPosition = this.arriveUPos;
			this.player.uVelocity = this.arriveUVel;
			this.player.uRotation = Quaternion.Slerp(this.player.uRotation, Quaternion.LookRotation(this.arriveUVel, @in.normalized), 0.005f);
			this.lastURot = this.player.uRotation;
			// The wanted speed drops 0.05 per tick, so going from 70 to 40 takes 600 ticks (10 s).
			// arriveControl rises to 1 over 120 ticks.
			this.arriveHorzSpeedWanted -= 0.05;
			this.arriveControl += 0.008333334f;
			if (this.arriveControl > 1f)
			{
				this.arriveControl = 1f;
			}
			GameCamera.instance.sailOverride = true;
			// The camera trails behind the player along its rotation, 10 units further for each
			// second of arriveLandTime.
			this.sailPoser.targetUPos = this.player.uPosition + Maths.QRotateLF(this.player.uRotation, new VectorLF3(0f, 0f, -this.arriveLandTime * 10f));
			this.arriveLandTime += 0.016666668f;
			this.forceLocalPlanet = true;
			if (this.arriveHorzSpeedWanted <= 40.0)
			{
				this.arriveHorzSpeedWanted = 40.0;
				this.arriveLandTime = 0f;
				this.stage = GuideMissionStandardMode.Stage.ArriveB;
			}
			this.spaceCapsule.animTime = 0f;
		}
		else if (this.stage == GuideMissionStandardMode.Stage.ArriveB)
		{
			GameCamera.instance.sailOverride = true;
			this.sailPoser.disableRot = true;
			this.sailPoser.disableDist = true;
			this.gameData.disableController = true;
			VectorLF3 vectorLF4 = this.localPlanet.star.uPosition - this.localPlanet.uPosition;
			VectorLF3 vectorLF5 = this.localPlanet.uPosition + vectorLF4.normalized * (double)this.localPlanet.realRadius;
			// The approach starts 300 units from the target, toward the point on the planet
			// surface that faces the star, with that offset taken along the surface.
			VectorLF3 vectorLF6 = Maths.HorzVector(vectorLF5 - this.targetUPos, (this.targetUPos - this.localPlanet.uPosition).normalized).normalized;
			Vector3 vector = (this.targetUPos + vectorLF6 * 300.0 - this.localPlanet.uPosition).normalized * this.localPlanet.realRadius;
			Vector3 to = (this.targetUPos - this.localPlanet.uPosition).normalized * this.localPlanet.realRadius;
			// In ArriveB, arriveLandTime is progress from 0 to 1 at 0.0011666667 per tick, so it
			// reaches 1 after about 857 ticks (about 14.3 s).
			this.arriveLandTime += 0.0011666667f;
			if (this.arriveLandTime > 1f)
			{
				this.arriveLandTime = 1f;
			}
			float num5 = Mathf.Clamp01(this.spaceCapsule.lerpOverArriveTime.Evaluate(this.arriveLandTime));
			// Height comes from the capsule's curve plus 1.6. The position slerps across the
			// surface from the start point to the target and sits at that height above realRadius
			// + 0.2.
			float num6 = this.spaceCapsule.heightOverArriveLerp.Evaluate(num5) + 1.6f;
			Vector3 vector2 = Vector3.Slerp(vector, to, num5);
			vector2 = vector2.normalized * (this.localPlanet.realRadius + 0.2f + num6);
			Vector3 normalized = vector2.normalized;
			this.arriveUPos = vector2 + this.localPlanet.uPosition;
			Quaternion quaternion = Quaternion.LookRotation(Maths.HorzVector(to - vector, normalized).normalized, normalized);
			this.arriveUVel = quaternion * (Vector3.forward * 30f);
			// The rotation blends from the travel direction to targetURot as height falls. At
			// height 20 or more it is the travel rotation, and at 5 or less it is targetURot.
			quaternion = Quaternion.Slerp(this.targetURot, quaternion, Mathf.Clamp01((num6 - 5f) / 15f));
			this.player.uPosition = this.arriveUPos;
			this.player.uRotation = quaternion;
			this.player.uVelocity = this.arriveUVel;
			this.lastURot = this.player.uRotation;
			// In the first half of the progress the camera sweeps around the capsule. In the
			// second half it switches to the RTS poser locked on the landing spot, with distance
			// going from 0.9 down to 0.65.
			if (this.arriveLandTime < 0.5)
			{
				// These keep the pose from the last tick before progress reaches 0.5.
				this.arriveUPosMark = this.arriveUPos;
				this.arriveURotMark = quaternion;
				this.sailPoser.targetUPos = this.player.uPosition - Maths.QRotateLF(this.player.uRotation, new VectorLF3(0f, 0f, 70f - this.arriveLandTime * 140f)) + (this.localPlanet.uPosition - this.player.uPosition).normalized * 5.0;
				this.sailPoser.targetURot = (this.sailPoser.targetURotWanted = this.player.uRotation * Quaternion.Euler(20f - this.arriveLandTime * 40f, this.arriveLandTime * 120f, 25f - this.arriveLandTime * 50f));
				this.sailPoser.distCoef = (this.sailPoser.distCoefWanted = 0.3f);
				GameCamera.instance.rtsPoser.distCoefWanted = 1f;
				GameCamera.instance.rtsPoser.distCoef = 1f;
				GameCamera.instance.rtsPoser.pitchCoefWanted = 0.4f;
				GameCamera.instance.rtsPoser.pitchCoef = 0.4f;
				GameCamera.instance.rtsPoser.disableDist = true;
			}
			else
			{
				this.player.cameraTarget.position = this.targetPos;
				this.player.cameraTarget.rotation = this.targetRot;
				GameCamera.instance.rtsPoser.distCoefWanted = 0.9f - (this.arriveLandTime - 0.5f) * 0.5f;
				GameCamera.instance.rtsPoser.distCoef = 0.9f - (this.arriveLandTime - 0.5f) * 0.5f;
				GameCamera.instance.rtsPoser.disableDist = true;
				this.player.controller.cameraTargetLockExternal = true;
				this.player.controller.memCameraTargetPos = this.targetPos;
				this.player.controller.memCameraTargetRot = this.targetRot;
				GameCamera.instance.overrideGameMode = 0;
			}
			// animTime is 0 until progress reaches 0.6, 1 at 0.7 and 4 at 1.0. Land continues from
			// 4.
			this.spaceCapsule.animTime = Mathf.Max(0f, (this.arriveLandTime - 0.6f) / 0.1f);
			this.forceLocalPlanet = true;
			// The exact comparison can succeed because the clamp above sets the value to exactly
			// 1f.
			if (this.arriveLandTime == 1f)
			{
				this.player.uVelocity = VectorLF3.zero;
				this.player.controller.velocityOnLanding = Vector3.zero;
				this.arriveLandTime = 0f;
				this.stage = GuideMissionStandardMode.Stage.Land;
			}
		}
		else if (this.stage == GuideMissionStandardMode.Stage.Land)
		{
			this.gameData.disableController = true;
			GameCamera.instance.sailOverride = true;
			this.sailPoser.disableRot = true;
			this.sailPoser.disableDist = true;
			// In Land, arriveLandTime counts seconds again after being reset to 0.
			this.arriveLandTime += 0.016666668f;
			this.player.uPosition = (this.targetUPos - this.localPlanet.uPosition).normalized * (this.localPlanet.realRadius + 0.2f + 1.6f) + this.localPlanet.uPosition;
			this.player.position = this.targetPos.normalized * (this.localPlanet.realRadius + 0.2f + 1.6f);
			this.player.uRotation = this.targetURot;
			this.player.uVelocity = VectorLF3.zero;
			this.player.controller.velocityOnLanding = Vector3.zero;
			this.spaceCapsule.animTime = 4f + this.arriveLandTime;
			this.gameData.hidePlayerModel = false;
			// After 1 s in Land the player switches to walking, while staying pinned at the
			// target.
			if (this.arriveLandTime > 1f)
			{
				this.player.movementState = EMovementState.Walk;
				this.player.animator.Refresh();
			}
			this.forceLocalPlanet = true;
			// At 5 s (300 ticks) the guide ends and the scenario, if present, is told that the
			// game has started.
			if (this.arriveLandTime >= 5f)
			{
				this.arriveLandTime = 5f;
				this.gameData.EndStandardModeGuide(true);
				if (GameMain.gameScenario != null)
				{
					GameMain.gameScenario.NotifyOnGameStart();
				}
			}
		}
		// elapseTime grows by 1/60 on every tick, in every stage.
		this.elapseTime += 0.016666668f;
	}

	public void CalculateCurve()
	{
		PlanetData planetData = this.gameData.localPlanet;
		StarData localStar = this.gameData.localStar;
		VectorLF3 uPosition = planetData.uPosition;
		// By default the pivot point sits 5% of the way from the planet toward the universe
		// origin. If the planet orbits a gas giant in this system, the gas giant's position is
		// used instead.
		VectorLF3 vectorLF = planetData.uPosition * 0.95;
		VectorLF3 uPosition2 = localStar.uPosition;
		PlanetData planetData2 = null;
		double num = 0.0;
		for (int i = 0; i < localStar.planetCount; i++)
		{
			if (localStar.planets[i].type == EPlanetType.Gas && localStar.planets[i] == planetData.orbitAroundPlanet)
			{
				planetData2 = localStar.planets[i];
				vectorLF = localStar.planets[i].uPosition;
				break;
			}
		}
		// Scans non-gas planets whose orbitAroundPlanet equals the pivot planet, which is null
		// when no gas giant was found. The last match sets the radius term to orbitRadius × 40000.
		for (int j = 0; j < localStar.planetCount; j++)
		{
			if (localStar.planets[j].type != EPlanetType.Gas)
			{
				if (localStar.planets[j].orbitAroundPlanet == planetData2)
				{
					num = localStar.planets[j].orbitRadius * 40000.0;
				}
			}
		}
		// The swing radius around the pivot is that radius term plus 2000, and never less than
		// 7000.
		double num2 = num + 2000.0;
		if (num2 < 7000.0)
		{
			num2 = 7000.0;
		}
		Vector3 normalized = (vectorLF - uPosition).normalized;
		Vector3 normalized2 = (uPosition2 - vectorLF).normalized;
		Quaternion runtimeOrbitRotation = planetData.runtimeOrbitRotation;
		Vector3 vector = runtimeOrbitRotation * Vector3.up;
		// The sign picks the side of the orbit plane the star lies on, relative to the pivot, and
		// mirrors every rotation that follows.
		float num3 = (Vector3.Dot(normalized2, Vector3.Cross(vector, normalized)) >= 0f) ? 1f : -1f;
		Quaternion rotation = Quaternion.AngleAxis(60f * num3, normalized);
		// Node 3 sits 40% of the way from the planet to the pivot, lifted 3000 along a tilted
		// orbit-plane up. Its forward tangent aims just past the planet and 70 units higher.
		VectorLF3 vectorLF2 = uPosition * 0.6 + vectorLF * 0.4 + Maths.QRotateLF(rotation, vector * 3000f);
		Vector3 vector2 = uPosition * 1.05 - vectorLF * 0.05 + new VectorLF3(0f, 70f, 0f) - vectorLF2;
		VectorLF3 origin = vectorLF2 - vectorLF;
		float num4 = Vector3.Angle(-normalized, normalized2);
		// The swing angle around the pivot grows as the planet and star directions close up. For
		// example, 90° between them gives 108° of swing and a node-3 back-tangent length of 108 ×
		// π/180 × radius × 0.35.
		float num5 = (360f - num4) * 0.4f;
		float num6 = num5 + num5 * 0.4f;
		float num7 = num5 * 0.017453292f * (float)num2 * 0.35f;
		Quaternion rotation2 = Quaternion.AngleAxis(num5 * num3, vector);
		// Node 2 is the node-3 offset rotated by the swing angle about the orbit up and placed at
		// the swing radius from the pivot. It is then lowered along that up by up to half the
		// radius.
		VectorLF3 b = Maths.QRotateLF(rotation2, origin).normalized * num2 + vectorLF - (VectorLF3)vector * num2 * 0.5 * (double)Mathf.Clamp01(num5 / 120f);
		Vector3 normalized3 = Vector3.Cross(vectorLF2 - b, -vector2).normalized;
		Vector3 a = Quaternion.AngleAxis(num6, normalized3) * vector2.normalized * num7;
		Vector3 vector3 = -a.normalized * 12000f;
		Vector3 vector4 = -vector2.normalized * (num7 * 0.7f);
		// Node 0, where the player starts, is 80000 from the star. Its direction is the
		// star-to-node-2 direction turned 40° and raised slightly.
		VectorLF3 vectorLF3 = (Maths.QRotateLF(Quaternion.AngleAxis(40f, Vector3.down * num3), uPosition2 - b).normalized + new VectorLF3(0.0, 0.25, 0.0)).normalized * 80000.0 + uPosition2;
		VectorLF3 vectorLF4 = (uPosition2 - vectorLF3).normalized + (uPosition2 - b).normalized;
		// Node 1 sits at 0.95 of the star's physics radius, along the sum of the directions from
		// nodes 0 and 2 toward the star. This makes the path graze the star.
		VectorLF3 end = vectorLF4.normalized * (localStar.physicsRadius * 0.95f) + uPosition2;
		Vector3 normalized4 = (vectorLF3 - end).normalized;
		Vector3 normalized5 = (end - (b + vector3)).normalized;
		// The node-1 tangents are 14000 long along the bisector of the incoming and outgoing
		// directions, so the path passes the star smoothly.
		Vector3 normalized6 = (normalized4 + normalized5).normalized;
		Vector3 back_tan = normalized6 * 14000f;
		Vector3 b2 = -back_tan;
		Vector3 vector5 = (end + back_tan - vectorLF3).normalized * 24000.0;
		Vector3 back_tan2 = -vector5 * 0.15f;
		this.bezierObject = new GameObject("Bezier Path");
		this.bezierObject.transform.localPosition = Vector3.zero;
		this.bezierObject.transform.localRotation = Quaternion.identity;
		BezierPath bezierPath = this.bezierObject.AddComponent<BezierPath>();
		// Pads the new path to at least four nodes before the nodes are set by index.
		while (bezierPath.nodeCount < 4)
		{
			bezierPath.InsertNode(0);
		}
		float num8 = 1f;
		bezierPath.localLengthError = 0.1f;
		bezierPath.SetMiddleControlPoint(0, vectorLF3 * num8, Space.Self);
		bezierPath.SetBackTangent(0, back_tan2 * num8, Space.Self);
		bezierPath.SetForwardTangent(0, vector5 * num8, Space.Self);
		bezierPath.SetMiddleControlPoint(1, end * num8, Space.Self);
		bezierPath.SetBackTangent(1, back_tan * num8, Space.Self);
		bezierPath.SetForwardTangent(1, b2 * num8, Space.Self);
		bezierPath.SetMiddleControlPoint(2, b * num8, Space.Self);
		bezierPath.SetBackTangent(2, vector3 * num8, Space.Self);
		bezierPath.SetForwardTangent(2, a * num8, Space.Self);
		bezierPath.SetMiddleControlPoint(3, vectorLF2 * num8, Space.Self);
		bezierPath.SetBackTangent(3, vector4 * num8, Space.Self);
		bezierPath.SetForwardTangent(3, vector2 * num8, Space.Self);
		// Samples are validated before length is read, because curveLength and every length-based
		// lookup in GameTick depend on them.
		bezierPath.ValidateSamples();
		this.bezierPath = bezierPath;
		this.curveLength = bezierPath.length / 1f;
		this.curveDistance = 0f;
		// Curve progress starts at 0, and the starting speed is read from the capsule's speed
		// curve at 0.
		this.curveSpeed = this.spaceCapsule.speedOverCurveTime.Evaluate(0f);
	}

	public SpaceCapsule spaceCapsule;

	public GameObject bezierObject;

	public BezierPath bezierPath;

	/// <summary>
	/// Landing spot in planet-local space, 0.05 above the terrain.
	/// </summary>
	public Vector3 targetPos;

	public Quaternion targetRot;

	public VectorLF3 targetUPos;

	public Quaternion targetURot;

	/// <summary>
	/// Distance travelled along the path so far, compared with curveLength to detect its end.
	/// </summary>
	public float curveDistance;

	public float curveLength;

	/// <summary>
	/// Path speed in units per second, used both for advancing along the path and as the player's
	/// velocity.
	/// </summary>
	public float curveSpeed;

	/// <summary>
	/// Starts at 0 and ramps to 1 during ArriveA, scaling how fast the velocity turns.
	/// </summary>
	public float arriveControl;

	public VectorLF3 arriveUVel;

	public VectorLF3 arriveUPos;

	public VectorLF3 arriveUPosMark;

	public Quaternion arriveURotMark;

	public SailPoser sailPoser;

	/// <summary>
	/// The player's universe rotation from the previous tick, used to turn the sail camera by the
	/// same amount.
	/// </summary>
	public Quaternion lastURot;

	public float curveTime;

	/// <summary>
	/// Seconds in ArriveA and Land, and normalised 0 to 1 progress in ArriveB. Each stage change
	/// resets it.
	/// </summary>
	public float arriveLandTime;

	/// <summary>
	/// Matches the literal 1f factors used when points are set on the path and read back from it.
	/// </summary>
	public const float kBezierScale = 1f;

	private bool tip1Played;

	private bool tip2Played;

	private bool tip3Played;

	/// <summary>
	/// Defaults to Curve, the first enum value, so a mission started through Start begins on the
	/// path.
	/// </summary>
	public GuideMissionStandardMode.Stage stage;

	/// <summary>
	/// Replaced with 70 when ArriveA begins, so this initial value is only seen before then.
	/// </summary>
	public double arriveHorzSpeedWanted = 100.0;

	/// <summary>
	/// Stages run in the declared order. BeforeStartGame jumps straight to Land.
	/// </summary>
	public enum Stage
	{
		Curve,
		Drive,
		ArriveA,
		ArriveB,
		Land
	}
}
