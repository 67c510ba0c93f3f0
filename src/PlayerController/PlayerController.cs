/*
 * Runs the player's per-tick movement, command selection and gravity, and keeps the physics body
 * in local planet space in step with the player's universal position and velocity. GameTick
 * refreshes the environment and command state and reads input, clears the force accumulator and
 * adds gravity, then ticks every PlayerAction in array order. After the actions it applies the
 * summed force, rotates, guards the rigidbody's sleep and syncs local and universal coordinates.
 * Velocity is cached in _lVelocity: on foot it mirrors the rigidbody, while sailing the rigidbody
 * is held still and position comes from player.uPosition. Init must run before SetReady and
 * GameTick, since it builds the action objects and the actions array they loop over.
 */
using System;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
	public PlayerController()
	{
	}

	public float softLandingRecover
	{
		get
		{
			// softLandingTime is clamped to [0,1] and inverted, so 0.25 reads as 0.75, and the 1.2
			// set while sailing reads as 0 until the timer decays below 1.
			return 1f - Mathf.Clamp01(this.softLandingTime);
		}
	}

	public void Init()
	{
		// Runs before anything else reads the transform, so the forward axis is never parallel to
		// the radial up used by the re-orientation in SetReady and ApplyGravity.
		this.PresetPlayerRotation();
		this.mainCamera = Camera.main;
		this.ResetCameraTarget();
		GameCamera.instance.ResetAll3rdPersonCameraPoses();
		this.cmd = default(CommandState);
		this.SetCommandStateHeader();
		this.actionNavi = new PlayerAction_Navigate();
		this.actionRts = new PlayerAction_Rts();
		this.actionWalk = new PlayerMove_Walk();
		this.actionDrift = new PlayerMove_Drift();
		this.actionFly = new PlayerMove_Fly();
		this.actionSail = new PlayerMove_Sail();
		this.actionMine = new PlayerAction_Mine();
		this.actionBuild = new PlayerAction_Build();
		this.actionInspect = new PlayerAction_Inspect();
		// The array order is the order actions tick each frame and are freed; the test action is
		// reachable only through this array.
		this.actions = new PlayerAction[]
		{
			new PlayerAction_Test(),
			this.actionNavi,
			this.actionRts,
			this.actionWalk,
			this.actionDrift,
			this.actionFly,
			this.actionSail,
			this.actionMine,
			this.actionBuild,
			this.actionInspect
		};
		foreach (PlayerAction playerAction in this.actions)
		{
			playerAction.Init(this.player);
		}
		// The body stays asleep and fully frozen until SetReady relaxes the constraints.
		this.rigid.Sleep();
		this.rigid.constraints = RigidbodyConstraints.FreezeAll;
		this._modelVisible = true;
	}

	public void SetReady()
	{
		// Syncs the wanted rotation to the current one so the first UpdateRotation doesn't slerp
		// toward a stale target.
		this.uRotationWanted = this.player.uRotation;
		this.UpdateRotation();
		this.rigid.WakeUp();
		this.softLandingTime = 0f;
		this._modelVisible = true;
		if (this.gameData.localPlanet != null)
		{
			VectorLF3 a = VectorLF3.zero;
			if (this.gameData.localPlanet != null)
			{
				a = this.gameData.localPlanet.GetUniversalVelocityAtLocalPoint(GameMain.gameTime, this.player.position);
			}
			// On a planet only rotation is frozen, leaving the body free to move under forces.
			this.rigid.constraints = RigidbodyConstraints.FreezeRotation;
			Vector3 vector = base.transform.forward;
			Vector3 toNorm = base.transform.localPosition.normalized;
			// Projects forward onto the plane tangent to the radial up: with forward (0,0,1) and
			// up (0,1,0), the first cross gives (1,0,0) and the second gives back (0,0,1), so
			// forward is kept and up becomes radial.
			Vector3 vector2 = Vector3.Cross(toNorm, vector).normalized;
			Vector3 vector3 = Vector3.Cross(vector2, toNorm).normalized;
			base.transform.localRotation = Quaternion.LookRotation(vector3, toNorm);
			if (this.player.sailing)
			{
				// While sailing, local velocity is the universal velocity rotated into the planet
				// frame by the inverse of relativeRot.
				this.velocity = Maths.QInvRotateLF(this.gameData.relativeRot, this.player.uVelocity);
			}
			else
			{
				this.velocity = Vector3.zero;
			}
			if (this.player.movementState == EMovementState.Fly)
			{
				this.actionFly.targetAltitude = 15f;
				return;
			}
		}
		else
		{
			// In space the body is fully frozen at identity rotation, and movement comes from the
			// universal velocity.
			this.rigid.constraints = RigidbodyConstraints.FreezeAll;
			base.transform.localRotation = Quaternion.identity;
			this.velocity = this.player.uVelocity;
		}
	}

	public void Free()
	{
		foreach (PlayerAction playerAction in this.actions)
		{
			playerAction.Free();
		}
	}

	public void GameTick(long time)
	{
		this.UpdateEnvironment();
		this.SetCommandStateHeader();
		// The raycast is ticked before UpdateCommandState reads its cast results.
		if (this.cmd.raycast != null)
		{
			this.cmd.raycast.GameTick();
		}
		this.UpdateCommandState();
		this.GetInput();
		this.HandleBaseInput();
		// Clearing and then adding gravity before the actions tick lets each action add its own
		// forces on top of gravity.
		this.ClearForce();
		this.ApplyGravity();
		this.rigidbodySleep = false;
		// Actions write the new state into movementStateInFrame, and it is committed only after
		// all of them have run, so every action in a tick sees the same player.movementState.
		this.movementStateInFrame = this.player.movementState;
		// Zero means no landing happened this tick; a nonzero value overrides the velocity after
		// the physics sync.
		this.velocityOnLanding = Vector3.zero;
		foreach (PlayerAction playerAction in this.actions)
		{
			playerAction.GameTick(time);
		}
		this.ApplyLocalForce();
		this.UpdateRotation();
		this.RigidbodySafer();
		this.UpdatePhysicsDirect();
		this.UpdateTracker();
		this.player.movementState = this.movementStateInFrame;
		if (this.velocityOnLanding.sqrMagnitude > 0f)
		{
			this.velocity = this.velocityOnLanding;
		}
		if (DSPGame.IsMenuDemo)
		{
			base.gameObject.SetActive(false);
		}
	}

	private void UpdateTracker()
	{
		if (this.posTracker != null)
		{
			// The tracker shows the universal position scaled by 0.00025.
			this.posTracker.localPosition = this.player.uPosition * 0.00025;
			this.posTracker.localRotation = this.player.uRotation;
		}
		// Speeds at or below 0.01 are skipped, because a near-zero vector gives LookRotation no
		// usable direction.
		if (this.velTracker != null && this.player.uVelocity.magnitude > 0.01f)
		{
			this.velTracker.rotation = Quaternion.LookRotation(this.player.uVelocity);
		}
	}

	private void UpdateEnvironment()
	{
		if (this.gameData.localPlanet == null)
		{
			// Being without a local planet forces the Sail state.
			this.player.movementState = EMovementState.Sail;
		}
		if (this.player.warpCommand)
		{
			// warpState rises about 0.00557 per tick (about 180 ticks from 0 to 1) and falls about
			// 0.0667 per tick (about 15 ticks back to 0), clamped to [0,1].
			this.player.warpState += 0.0055655558f;
			if (this.player.warpState > 1f)
			{
				this.player.warpState = 1f;
				return;
			}
		}
		else
		{
			this.player.warpState -= 0.06667667f;
			if (this.player.warpState <= 0f)
			{
				this.player.warpState = 0f;
			}
		}
	}

	private void SetCommandStateHeader()
	{
		// onPlanet follows player.factory, and in that case the planet data and raycast are read
		// from gameData.localPlanet.
		this.cmd.onPlanet = (this.player.factory != null);
		if (this.cmd.onPlanet)
		{
			this.cmd.planetData = this.gameData.localPlanet;
			this.cmd.factory = this.player.factory;
			this.cmd.planetTrans = this.player.planetTrans;
			this.cmd.raycast = this.gameData.localPlanet.physics.raycastLogic;
		}
		else
		{
			this.cmd.planetData = null;
			this.cmd.factory = null;
			this.cmd.planetTrans = null;
			this.cmd.raycast = null;
		}
		this.cmd.origin = this.player.position;
	}

	private void UpdateCommandState()
	{
		// Holding an item: the command becomes Build only if the item can build, build input is
		// ready and the item matches the planet's gas type. On a gas planet only BuildInGas items
		// pass; elsewhere only items without it pass. Otherwise the command is Hand.
		if (this.player.inhandItemId > 0)
		{
			ItemProto itemProto = LDB.items.Select(this.player.inhandItemId);
			if (itemProto != null)
			{
				bool flag = false;
				flag = itemProto.CanBuild && VFInput.readyToBuild;
				if (this.player.planetData != null)
				{
					bool buildInGas = itemProto.BuildInGas;
					bool flag2 = (this.player.planetData.type == EPlanetType.Gas) ? buildInGas : (!buildInGas);
					flag = (flag && flag2);
				}
				this.cmd.type = (flag ? ECommand.Build : ECommand.Hand);
				this.cmd.mode = ((this.cmd.type == ECommand.Build) ? itemProto.BuildMode : 0);
				// Switching items restarts the command's stage and state, and resets the build
				// action when building.
				if (this.cmd.refId != this.player.inhandItemId)
				{
					this.cmd.refId = this.player.inhandItemId;
					this.cmd.stage = 0;
					this.cmd.state = 0;
					if (this.cmd.type == ECommand.Build)
					{
						this.actionBuild.ResetOnHandChange();
					}
				}
				// A Hand command with an empty stack, or an item id with no proto, empties the
				// hand.
				if (this.cmd.type == ECommand.Hand && this.player.inhandItemCount == 0)
				{
					this.player.SetHandItems(0, 0, 0);
				}
			}
			else
			{
				this.player.SetHandItems(0, 0, 0);
			}
		}
		else
		{
			// Empty hand: Hand, or no build readiness, drops to None; a Build command keeps its
			// type but loses its mode.
			if (this.cmd.type == ECommand.Hand || !VFInput.readyToBuild)
			{
				this.cmd.type = ECommand.None;
				this.cmd.mode = 0;
				this.cmd.state = 0;
			}
			else if (this.cmd.type == ECommand.Build && this.cmd.mode > 0)
			{
				this.cmd.mode = 0;
			}
			this.cmd.refId = 0;
			this.cmd.stage = 0;
		}
		if (VFInput.readyToBuild)
		{
			// The build key enters Build with an empty hand, consuming the key and resetting axes
			// so the press doesn't leak into movement.
			if (VFInput.buildKey.onDown && this.cmd.type != ECommand.Build && VFInput.inScreen && VFInput.readyToBuild)
			{
				VFInput.UseBuildKey();
				if (this.player.inhandItemId > 0)
				{
					this.player.SetHandItems(0, 0, 0);
				}
				this.cmd.type = ECommand.Build;
				VFInput.ResetAllAxes();
			}
			// Hover priority: vegetation or vein gives Mine, then entity or prebuild gives Follow,
			// then a physics hit within 800 gives Move, else None. Each of these clears mode,
			// state, stage and refId.
			if (this.cmd.type == ECommand.None || this.cmd.type == ECommand.Move || this.cmd.type == ECommand.Follow || this.cmd.type == ECommand.Mine)
			{
				if (this.cmd.raycast.castVege.id != 0 || this.cmd.raycast.castVein.id != 0)
				{
					this.cmd.type = ECommand.Mine;
					this.cmd.target = this.cmd.raycast.castObjectPos;
					this.cmd.test = this.cmd.raycast.castHit.point;
					this.player.gizmo.SetMouseOverTarget(this.cmd.raycast.castCollider.objType, this.cmd.raycast.castCollider.objId);
				}
				else if (this.cmd.raycast.castEntity.id != 0 || this.cmd.raycast.castPrebuild.id != 0)
				{
					this.cmd.type = ECommand.Follow;
					this.cmd.target = this.cmd.raycast.castObjectPos;
					this.cmd.test = this.cmd.raycast.castHit.point;
					this.player.gizmo.SetMouseOverTarget(this.cmd.raycast.castCollider.objType, this.cmd.raycast.castCollider.objId);
				}
				else
				{
					RaycastHit raycastHit;
					if (Physics.Raycast(this.mainCamera.ScreenPointToRay(Input.mousePosition), out raycastHit, 800f, 8720, QueryTriggerInteraction.Collide))
					{
						this.cmd.type = ECommand.Move;
						this.cmd.test = (this.cmd.target = raycastHit.point);
					}
					else
					{
						this.cmd.type = ECommand.None;
						this.cmd.test = (this.cmd.target = Vector3.zero);
					}
					this.player.gizmo.SetMouseOverTarget(EObjectType.Entity, 0);
				}
				this.cmd.mode = 0;
				this.cmd.state = 0;
				this.cmd.stage = 0;
				this.cmd.refId = 0;
			}
			else if (this.cmd.type == ECommand.Build)
			{
				this.player.gizmo.SetMouseOverTarget(EObjectType.Entity, 0);
				// Build mode asks the build action to prepare each tick and refreshes the planet's
				// cursor colliders.
				this.actionBuild.PrepareBuild();
				this.gameData.localPlanet.physics.UpdateCollidersForCursor();
			}
		}
		else
		{
			// Without build readiness every command but Hand is wiped, targets included.
			if (this.cmd.type != ECommand.Hand)
			{
				this.cmd.type = ECommand.None;
				this.cmd.mode = 0;
				this.cmd.state = 0;
				this.cmd.stage = 0;
				this.cmd.refId = 0;
				this.cmd.target = Vector3.zero;
				this.cmd.test = Vector3.zero;
			}
			if (this.player.inhandItemId > 0 && this.player.inhandItemCount == 0)
			{
				this.player.SetHandItems(0, 0, 0);
			}
			this.player.gizmo.SetMouseOverTarget(EObjectType.Entity, 0);
		}
	}

	private void GetInput()
	{
		this.input0 = Vector4.zero;
		this.input1 = Vector4.zero;
		// In full-screen UI, orbit or wider views, or with the controller disabled, both inputs
		// stay zero.
		if (VFInput.inFullscreenGUI || UIGame.viewMode >= EViewMode.OrbitView || this.gameData.disableController)
		{
			return;
		}
		if (VFInput.moveLeft)
		{
			this.input0.x -= 1f;
		}
		if (VFInput.moveRight)
		{
			this.input0.x += 1f;
		}
		if (VFInput.moveForward)
		{
			this.input0.y += 1f;
		}
		if (VFInput.moveBackward)
		{
			this.input0.y -= 1f;
		}
		// Normalizing while z and w are still zero keeps diagonals at unit length: (1,1) becomes
		// about (0.707,0.707). The jump flag is written afterwards so it doesn't shrink the move.
		this.input0.Normalize();
		this.input0.z = (VFInput.jump.onDown ? 1f : 0f);
		// Roll and pitch are not normalized, so each axis is -1, 0 or 1.
		if (VFInput.rollLeft)
		{
			this.input1.x -= 1f;
		}
		if (VFInput.rollRight)
		{
			this.input1.x += 1f;
		}
		if (VFInput.pullUp)
		{
			this.input1.y += 1f;
		}
		if (VFInput.pushDown)
		{
			this.input1.y -= 1f;
		}
	}

	private void HandleBaseInput()
	{
		if (this.cmd.type != ECommand.Follow && this.cmd.type != ECommand.Mine)
		{
			if (this.cmd.type == ECommand.Hand)
			{
				// Putting an item back works only in Hand and when the mouse isn't over a storage.
				if (VFInput.putbackItem.onDown && VFInput.mouseInStorage == null)
				{
					this.player.SetHandItems(0, 0, 0);
					this.cmd.type = ECommand.None;
					this.cmd.mode = 0;
					this.cmd.stage = 0;
					this.cmd.state = 0;
					this.cmd.refId = 0;
				}
			}
		}
		// Discarding zeroes the hand through the unsafe setters and leaves cmd untouched.
		if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0 && VFInput.discardItem.onDown)
		{
			this.player.SetHandItemId_Unsafe(0);
			this.player.SetHandItemCount_Unsafe(0);
		}
	}

	public float speed
	{
		get
		{
			// On foot, every velocity read refreshes the cache from the rigidbody; while sailing
			// the cached value written by UpdatePhysicsDirect is returned.
			if (!this.player.sailing)
			{
				this._lVelocity = this.rigid.velocity;
			}
			return (float)this._lVelocity.magnitude;
		}
	}

	public Vector3 velocity
	{
		get
		{
			if (!this.player.sailing)
			{
				this._lVelocity = this.rigid.velocity;
			}
			return this._lVelocity;
		}
		set
		{
			// While sailing only the cache is written, so the held rigidbody stays still.
			if (!this.player.sailing)
			{
				this.rigid.velocity = value;
			}
			this._lVelocity = value;
		}
	}

	public float horzSpeed
	{
		get
		{
			if (!this.player.sailing)
			{
				this._lVelocity = this.rigid.velocity;
			}
			Vector3 vector = Vector3.zero;
			// Up is the radial direction on a planet and the transform's up in space; the other
			// velocity getters use the same choice.
			if (this.gameData.localPlanet != null)
			{
				vector = this.player.position.normalized;
			}
			else
			{
				vector = base.transform.up;
			}
			Vector3 vector2 = this._lVelocity;
			float num = (float)this._lVelocity.sqrMagnitude;
			float num2 = vector.x * vector2.x + vector.y * vector2.y + vector.z * vector2.z;
			num2 *= num2;
			// Horizontal speed squared is |v|² minus (v·up)²: v=(3,4,0) with up (0,1,0) gives
			// 25-16=9, so 3. Rounding can push the difference below zero, hence the clamp.
			float num3 = num - num2;
			if (num3 < 0f)
			{
				num3 = 0f;
			}
			return Mathf.Sqrt(num3);
		}
	}

	public Vector3 horzVelocity
	{
		get
		{
			if (!this.player.sailing)
			{
				this._lVelocity = this.rigid.velocity;
			}
			Vector3 vector = Vector3.zero;
			if (this.gameData.localPlanet != null)
			{
				vector = this.player.position.normalized;
			}
			else
			{
				vector = base.transform.up;
			}
			Vector3 vector2 = this._lVelocity;
			// Removes the component along up, leaving the tangential velocity.
			return vector2 - vector * (vector.x * vector2.x + vector.y * vector2.y + vector.z * vector2.z);
		}
	}

	public float vertSpeed
	{
		get
		{
			if (!this.player.sailing)
			{
				this._lVelocity = this.rigid.velocity;
			}
			Vector3 vector = Vector3.zero;
			if (this.gameData.localPlanet != null)
			{
				vector = this.player.position.normalized;
			}
			else
			{
				vector = base.transform.up;
			}
			Vector3 vector2 = this._lVelocity;
			// Signed: positive when moving away from the planet centre or along the transform's
			// up.
			return vector.x * vector2.x + vector.y * vector2.y + vector.z * vector2.z;
		}
	}

	public Vector3 vertVelocity
	{
		get
		{
			if (!this.player.sailing)
			{
				this._lVelocity = this.rigid.velocity;
			}
			Vector3 vector = Vector3.zero;
			if (this.gameData.localPlanet != null)
			{
				vector = this.player.position.normalized;
			}
			else
			{
				vector = base.transform.up;
			}
			Vector3 vector2 = this._lVelocity;
			return vector * (vector.x * vector2.x + vector.y * vector2.y + vector.z * vector2.z);
		}
	}

	public void ClearForce()
	{
		this._lForce = VectorLF3.zero;
	}

	public void AddLocalForce(Vector3 force)
	{
		this._lForce += force;
	}

	public void AddLocalForce(VectorLF3 force)
	{
		this._lForce += force;
	}

	public void ApplyLocalForce()
	{
		if (!this.player.sailing)
		{
			// _lForce is scaled by mass, so the summed force acts as an acceleration: 10 with mass
			// 2 adds 20. Nothing is applied while sailing.
			this.rigid.AddForce(this._lForce * (double)this.rigid.mass);
		}
	}

	public void UpdatePhysicsDirect()
	{
		if (this.player.sailing)
		{
			if (this.gameData.localPlanet != null)
			{
				// Sailing: the local position is derived from the universal one.
				Vector3 vector = Maths.QInvRotateLF(this.gameData.relativeRot, this.player.uPosition - this.gameData.relativePos);
				float magnitude = vector.magnitude;
				float num = magnitude - this.gameData.localPlanet.realRadius;
				// Within 5 units of realRadius, a point below the modified terrain height is
				// pushed out radially to that height and written back to uPosition.
				if (num < 5f)
				{
					float d = (float)this.gameData.localPlanet.data.QueryModifiedHeight(vector) * this.gameData.localPlanet.scale;
					if (magnitude < d)
					{
						vector *= d / magnitude;
					}
					this.player.uPosition = this.gameData.relativePos + this.gameData.relativeRot * vector;
				}
				// Local velocity is relative to the planet surface's own universal velocity at
				// that point.
				this._lVelocity = Quaternion.Inverse(this.gameData.relativeRot) * (this.player.uVelocity - this.gameData.localPlanet.GetUniversalVelocityAtLocalPoint(GameMain.gameTime, vector));
				this.player.transform.localPosition = vector;
				this.rigid.position = vector;
			}
			else
			{
				this._lVelocity = this.player.uVelocity;
				base.transform.localPosition = Vector3.zero;
				this.rigid.position = Vector3.zero;
			}
			this.rigid.velocity = Vector3.zero;
			// Keeps the soft-landing timer full while sailing so it starts from 1.2 on touchdown.
			this.softLandingTime = 1.2f;
		}
		else
		{
			VectorLF3 universalPtVel = VectorLF3.zero;
			if (this.gameData.localPlanet != null)
			{
				universalPtVel = this.gameData.localPlanet.GetUniversalVelocityAtLocalPoint(GameMain.gameTime, this.player.position);
			}
			this._lVelocity = this.rigid.velocity;
			this.player.uPosition = this.gameData.relativePos + Maths.QRotateLF(this.gameData.relativeRot, this.player.position);
			// On foot the direction reverses: local state is rotated into universal space and the
			// surface velocity is added back.
			this.player.uVelocity = Maths.QRotateLF(this.gameData.relativeRot, this._lVelocity) + universalPtVel;
			// Decays 1/60 per tick: from 1.2 it reaches zero after 72 ticks, and
			// softLandingRecover starts rising after 12.
			this.softLandingTime -= 0.016666668f;
			if (this.softLandingTime < 0f)
			{
				this.softLandingTime = 0f;
			}
		}
		this.rigid.constraints = ((this.gameData.localPlanet == null) ? RigidbodyConstraints.FreezeAll : RigidbodyConstraints.FreezeRotation);
	}

	public void SleepRigidBody()
	{
		this.rigidbodySleep = true;
	}

	private void RigidbodySafer()
	{
		bool flag = true;
		if (this.gameData.localPlanet != null)
		{
			float num = this.gameData.localPlanet.realRadius;
			if (this.gameData.localPlanet.type != EPlanetType.Gas)
			{
				num = (float)this.gameData.localPlanet.data.QueryModifiedHeight(this.player.position);
			}
			float num2 = this.player.position.magnitude;
			// More than 2 units below the ground height snaps the player to 0.1 above it and stops
			// it; the magnitude > 0 test avoids dividing by zero at the centre.
			if (num2 < num - 2f && num2 > 0f)
			{
				this.player.position = this.player.position / num2 * (num + 0.1f);
				this.rigid.position = this.player.position;
				this.velocity = Vector3.zero;
			}
			Vector3 vector = base.transform.localPosition + base.transform.localPosition.normalized;
			Vector3 normalized = vector.normalized;
			Vector3 direction = -normalized;
			float num3 = 1f;
			RaycastHit raycastHit;
			// Casts 2 units inward from 1 unit above the player, so hit distance minus 1 is the
			// ground offset; a hit at 0.5 gives -0.5, meaning the player sits below the surface.
			if (Physics.Raycast(new Ray(vector, direction), out raycastHit, 2f, 8704, QueryTriggerInteraction.Collide))
			{
				num3 = raycastHit.distance - 1f;
			}
			if (num3 < -0.01f)
			{
				flag = false;
			}
		}
		// A sleep requested through SleepRigidBody is honoured only when the player isn't
		// embedded; otherwise a sleeping body is woken.
		if (this.rigidbodySleep && flag)
		{
			if (!this.rigid.IsSleeping())
			{
				this.rigid.Sleep();
				return;
			}
		}
		else if (this.rigid.IsSleeping())
		{
			this.rigid.WakeUp();
		}
	}

	private void UpdateRotation()
	{
		PlanetData pd = this.gameData.localPlanet;
		Quaternion quaternion = (pd == null) ? Quaternion.identity : pd.runtimeRotation;
		Vector3 localEulerAngles = this.model.localEulerAngles;
		if (this.player.sailing)
		{
			VectorLF3 vectorLF = this.actionSail.visual_uvel;
			// The tiny forward bias keeps the look vector from being zero when the visual velocity
			// is zero.
			vectorLF += this.player.uRotation * new Vector3(0f, 0f, 0.01f);
			if (!this.gameData.disableController)
			{
				// The up axis blends from the current rotation toward the sail poser's target by
				// the input affinity, and rotation then closes 15% of the gap per tick.
				this.uRotationWanted = Quaternion.LookRotation(vectorLF, Quaternion.Slerp(this.player.uRotation, this.actionSail.sailPoser.targetURot, (float)this.actionSail.input_aff_0) * Vector3.up);
				this.player.uRotation = Quaternion.Slerp(this.player.uRotation, this.uRotationWanted, 0.15f);
			}
			this.model.rotation = Quaternion.Inverse(quaternion) * this.player.uRotation;
		}
		else
		{
			Vector3 vector = this.horzVelocity;
			// For mine, build or attack orders, the player faces the order's object once its
			// squared distance is under 1.5 times the squared distance from the object to the
			// order target.
			if (this.player.currentOrder != null && (this.player.currentOrder.type == EOrderType.Mine || this.player.currentOrder.type == EOrderType.Build || this.player.currentOrder.type == EOrderType.Attack))
			{
				Vector3 vector2 = this.player.currentOrder.objPos - this.player.position;
				Vector3 vector3 = this.player.currentOrder.objPos - this.player.currentOrder.target;
				if (vector2.sqrMagnitude < vector3.sqrMagnitude * 1.5f)
				{
					vector = vector2;
				}
			}
			vector += this.model.forward * 0.01f;
			if (!this.gameData.disableController)
			{
				this.uRotationWanted = quaternion * Quaternion.LookRotation(vector, this.player.position);
				// States above Walk turn at 0.15 per tick, Walk and lower at 0.25.
				this.player.uRotation = Quaternion.Slerp(this.player.uRotation, this.uRotationWanted, (this.player.movementState > EMovementState.Walk) ? 0.15f : 0.25f);
			}
			this.model.rotation = Quaternion.Inverse(quaternion) * this.player.uRotation;
			Vector3 localEulerAngles2 = this.model.localEulerAngles;
			localEulerAngles2.x = (localEulerAngles2.z = 0f);
			// Pitch and roll are dropped, then bank comes from turning: turning 40 gives -20
			// (clamped to ±60). Fly eases toward it by 3% per tick, Drift toward 40% of it (-8) by
			// 5%, and other states stay level.
			float num = Mathf.Clamp(-this.turning * 0.5f, -60f, 60f);
			if (this.player.movementState == EMovementState.Fly)
			{
				localEulerAngles2.z = Mathf.LerpAngle(localEulerAngles.z, num, 0.03f);
			}
			else if (this.player.movementState == EMovementState.Drift)
			{
				localEulerAngles2.z = Mathf.LerpAngle(localEulerAngles.z, num * 0.4f, 0.05f);
			}
			this.model.localEulerAngles = localEulerAngles2;
		}
	}

	public void ApplyGamePauseState(bool isPaused)
	{
		// Acts only on transitions, so repeated calls with the same flag don't overwrite the saved
		// velocity.
		if (isPaused)
		{
			if (!this._pauseState)
			{
				this._vel_before_pause = this.rigid.velocity;
				this.rigid.Sleep();
			}
		}
		else if (this._pauseState)
		{
			this.rigid.WakeUp();
			this.rigid.velocity = this._vel_before_pause;
		}
		this._pauseState = isPaused;
	}

	private void ApplyGravity()
	{
		VectorLF3 vectorLF = VectorLF3.zero;
		if (GameMain.localStar != null)
		{
			StarData star = GameMain.localStar;
			double num = 0.0;
			VectorLF3 zero = VectorLF3.zero;
			for (int i = 0; i < star.planetCount; i++)
			{
				PlanetData planetData = star.planets[i];
				VectorLF3 a = planetData.uPosition - this.player.uPosition;
				double num2 = a.magnitude;
				if (num2 > 1.0)
				{
					// Weight grows tenfold per 150 units inside 800: at 650 units it is 10, and at
					// 800 or more it is 1.
					double num3 = (double)Math.Max((800f - (float)num2) / 150f, 0f);
					double num4 = Math.Pow(10.0, num3);
					VectorLF3 a2 = a / num2;
					double num5 = num2 / (double)planetData.realRadius;
					double num6 = num5 * 0.800000011920929;
					// With r = distance/realRadius, strength is r inside the radius and 1/(0.8r)²
					// outside, capped at 1, so it is full until r = 1.25; r = 2.5 gives 0.25.
					double num7 = (num5 < 1.0) ? num5 : (1.0 / (num6 * num6));
					if (num7 > 1.0)
					{
						num7 = 1.0;
					}
					// Peak pull scales with the square root of the radius: radius 200 gives about
					// 49.5.
					double num8 = Math.Sqrt((double)planetData.realRadius) * 3.5;
					zero += a2 * (num8 * num7 * num4);
					num += num4;
				}
			}
			VectorLF3 a3 = star.uPosition - this.player.uPosition;
			double num9 = a3.magnitude;
			if (num9 > 1.0)
			{
				double num10 = 1.0;
				VectorLF3 a4 = a3 / num9;
				// The star always weighs 1 and falls off over orbitScaler×800 with a 0.1 factor,
				// so its full strength of 26.7 reaches out to ten times that scale.
				double num11 = num9 / (star.orbitScaler * 800f);
				double num12 = num11 * 0.10000000149011612;
				double num13 = (num11 < 1.0) ? num11 : (1.0 / (num12 * num12));
				if (num13 > 1.0)
				{
					num13 = 1.0;
				}
				double num14 = 26.7;
				zero += a4 * (num14 * num13 * num10);
				num += num10;
			}
			// The result is the weighted mean of all pulls, not their sum; bodies within 1 unit
			// are skipped.
			vectorLF = zero / num;
		}
		// Gravity under 0.001 in magnitude is treated as none.
		if (vectorLF.sqrMagnitude > 9.999999999999999E-07)
		{
			this.universalGravity = vectorLF;
			this.localGravity = Maths.QInvRotateLF(this.gameData.relativeRot, vectorLF);
		}
		else
		{
			this.universalGravity = VectorLF3.zero;
			this.localGravity = Vector3.zero;
		}
		// Gravity becomes a force only on foot with the controller enabled.
		if (!this.player.sailing && !this.gameData.disableController)
		{
			this.AddLocalForce(this.localGravity);
		}
		Debug.DrawRay(base.transform.localPosition, this.localGravity * 0.1f, Color.white);
		if (this.gameData.localPlanet != null)
		{
			Vector3 vector = base.transform.forward;
			Vector3 toNorm = base.transform.localPosition.normalized;
			Vector3 vector2 = Vector3.Cross(toNorm, vector).normalized;
			Vector3 vector3 = Vector3.Cross(vector2, toNorm).normalized;
			base.transform.localRotation = Quaternion.LookRotation(vector3, toNorm);
			return;
		}
		base.transform.localRotation = Quaternion.identity;
	}

	private void PresetPlayerRotation()
	{
		Vector3 normalized = base.transform.localPosition.normalized;
		// Away from the poles forward points down the y axis and at the poles along z, so it is
		// never parallel to the radial direction.
		if (normalized.y < 0.9999f && normalized.y > -0.9999f)
		{
			base.transform.forward = Vector3.down;
			return;
		}
		base.transform.forward = Vector3.forward;
	}

	private void ResetCameraTarget()
	{
		this.player.cameraTarget.localPosition = Vector3.zero;
		this.player.cameraTarget.localRotation = Quaternion.identity;
		this.player.buildTarget.localPosition = Vector3.zero;
		this.player.buildTarget.localRotation = Quaternion.identity;
	}

	private void SetCameraTarget()
	{
		// Shift with an active order locks the camera target; sailing or building cancels that,
		// and the external lock overrides both.
		if (VFInput.shift && this.player.currentOrder != null)
		{
			this.cameraTargetLock = true;
		}
		else
		{
			this.cameraTargetLock = false;
		}
		if (this.player.sailing || this.cmd.type == ECommand.Build)
		{
			this.cameraTargetLock = false;
		}
		if (this.cameraTargetLockExternal)
		{
			this.cameraTargetLock = true;
		}
		if (this.cameraTargetLock)
		{
			// While locked the target is held at the world pose recorded during the last unlocked
			// frame.
			this.player.cameraTarget.position = this.memCameraTargetPos;
			this.player.cameraTarget.rotation = this.memCameraTargetRot;
			return;
		}
		// Unlocked, the target eases back to the player's origin and its world pose is recorded
		// for a later lock.
		this.player.cameraTarget.localPosition = Lerp.Tween(this.player.cameraTarget.localPosition, Vector3.zero, 13f);
		this.player.cameraTarget.localRotation = Lerp.Tween(this.player.cameraTarget.localRotation, Quaternion.identity, 13f);
		this.memCameraTargetPos = this.player.cameraTarget.position;
		this.memCameraTargetRot = this.player.cameraTarget.rotation;
	}

	public bool modelVisible
	{
		get
		{
			return this._modelVisible;
		}
		set
		{
			this._modelVisible = value;
			// Actual visibility also requires the game-wide hidePlayerModel flag to be off.
			this.model.gameObject.SetActive(this._modelVisible && !this.gameData.hidePlayerModel);
		}
	}

	private void LateUpdate()
	{
		// Reapplied before the pause checks, so hidePlayerModel changes show even while paused.
		this.model.gameObject.SetActive(this._modelVisible && !this.gameData.hidePlayerModel);
		if (!GameMain.isRunning)
		{
			return;
		}
		if (GameMain.isPaused || GameMain.isFullscreenPaused)
		{
			return;
		}
		this.SetCameraTarget();
		if (this.gameData.localPlanet != null)
		{
			// A transform more than 10 units inside realRadius is put back at that depth and
			// stopped.
			float num = this.gameData.localPlanet.realRadius - 10f;
			if (base.transform.localPosition.sqrMagnitude < num * num)
			{
				base.transform.localPosition = base.transform.localPosition.normalized * num;
				this.velocity = Vector3.zero;
			}
		}
		// For the first ticks of sailing, uPosition is still taken from the local position.
		if (this.actionSail.sailCounter < 5)
		{
			this.player.uPosition = this.gameData.relativePos + Maths.QRotateLF(this.gameData.relativeRot, this.player.position);
		}
	}

	public GameData gameData;

	public Player player;

	public Mecha mecha;

	[SerializeField]
	public Rigidbody rigid;

	public Transform model;

	public Transform posTracker;

	public Transform velTracker;

	[NonSerialized]
	public CommandState cmd;

	[NonSerialized]
	public Camera mainCamera;

	[NonSerialized]
	public Vector4 input0;

	[NonSerialized]
	public Vector4 input1;

	private bool rigidbodySleep;

	public float overridePlayerSpeed;

	public PlayerAction_Navigate actionNavi;

	public PlayerAction_Rts actionRts;

	public PlayerMove_Walk actionWalk;

	public PlayerMove_Drift actionDrift;

	public PlayerMove_Fly actionFly;

	public PlayerMove_Sail actionSail;

	public PlayerAction_Mine actionMine;

	public PlayerAction_Build actionBuild;

	public PlayerAction_Inspect actionInspect;

	/// <summary>
	/// Built by Init; ticked in this order each tick and freed by Free.
	/// </summary>
	public PlayerAction[] actions;

	[NonSerialized]
	public EMovementState movementStateInFrame;

	[NonSerialized]
	public Vector3 velocityOnLanding;

	/// <summary>
	/// Feeds model banking in UpdateRotation.
	/// </summary>
	public float turning;

	/// <summary>
	/// Gravity in universal space; localGravity is the same vector in the planet frame.
	/// </summary>
	public VectorLF3 universalGravity;

	public Vector3 localGravity;

	/// <summary>
	/// Full at 1.2 while sailing, then decays to 0 on foot.
	/// </summary>
	public float softLandingTime;

	public static bool operationWhenBuild;

	/// <summary>
	/// Cached local velocity; the authority while sailing.
	/// </summary>
	private VectorLF3 _lVelocity;

	/// <summary>
	/// Per-tick force sum, treated as acceleration.
	/// </summary>
	private VectorLF3 _lForce;

	private Quaternion uRotationWanted;

	private Vector3 _vel_before_pause;

	private bool _pauseState;

	public bool cameraTargetLock;

	public bool cameraTargetLockExternal;

	public Vector3 memCameraTargetPos;

	public Quaternion memCameraTargetRot;

	/// <summary>
	/// Desired visibility, before hidePlayerModel is applied.
	/// </summary>
	private bool _modelVisible = true;
}
