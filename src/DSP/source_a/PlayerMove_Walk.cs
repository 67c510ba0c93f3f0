/*
 * Moves the player on foot across a planet each tick. It builds a tangent-plane basis from the
 * camera and the planet-up direction, then blends manual or navigation velocity with order-driven
 * velocity. It charges walk energy, combines a damped vertical speed with any jump, and writes the
 * result to the controller. Jump timers run every tick even when not walking. A second jump press
 * soon after a jump takes off into flight.
 */
using UnityEngine;

public class PlayerMove_Walk : PlayerAction
{
    public override void Init(Player _player)
    {
        base.Init(_player);
        this.mecha = this.controller.mecha;
        this.model = this.controller.model;
        this.navigation = this.player.navigation;
    }

    public override void Free()
    {
        base.Free();
    }

    public override void GameTick(long timei)
    {
        // AlwaysUpdate runs before the state check, so jump timers advance in any movement state.
        float dt = 0.016666668f;
        this.AlwaysUpdate(dt);
        if (this.player.movementState != EMovementState.Walk)
        {
            return;
        }
        Vector3 forward = this.controller.mainCamera.transform.forward;
        // Up is the direction from the planet center. The cross products strip camera pitch,
        // leaving forward and right tangent to the ground.
        Vector3 up = this.player.position.normalized;
        Vector3 right = Vector3.Cross(up, forward).normalized;
        forward = Vector3.Cross(right, up);
        Vector3 moveDir = forward * this.controller.input0.y + right * this.controller.input0.x;
        Vector3 checkCenter = this.player.position + up * 0.15f;
        float checkRadius = 0.35f;
        // Grounded means a small sphere just above the feet overlaps the given layer mask.
        if (Physics.CheckSphere(checkCenter, checkRadius, 15873))
        {
            this.isGrounded = true;
        }
        else
        {
            this.isGrounded = false;
        }
        bool jump = this.UpdateJump();
        // Building without shift, or navigating, freezes manual movement and jumping. UpdateJump
        // has already run, so while navigating a second press can still switch to flying.
        if ((this.controller.cmd.type == ECommand.Build && !VFInput.shift && !PlayerController.operationWhenBuild) || this.navigation.navigating)
        {
            moveDir = Vector3.zero;
            jump = false;
        }
        // The landing-recovery value is squared before it scales the blend rate. Recovery 0.5
        // gives 0.25 × 0.2 = 0.05 of the gap closed per tick.
        float recover = this.controller.softLandingRecover;
        recover *= recover;
        float lerp = 0.2f * recover;
        float speed = this.player.mecha.walkSpeed;
        if (this.controller.overridePlayerSpeed > 0.01f)
        {
            speed = this.controller.overridePlayerSpeed;
        }
        OrderNode currentOrder = this.player.currentOrder;
        // An unfinished order steers toward its target, flattened onto the tangent plane.
        // Otherwise the order velocity decays toward zero at 6 × speed per second.
        if (currentOrder != null && !currentOrder.targetReached)
        {
            Vector3 toTarget = currentOrder.target - this.player.position;
            Vector3 side = Vector3.Cross(up, toTarget).normalized;
            toTarget = Vector3.Cross(side, up).normalized;
            this.rtsVelocity = Vector3.Slerp(this.rtsVelocity, toTarget * speed, lerp);
        }
        else
        {
            this.rtsVelocity = Vector3.MoveTowards(this.rtsVelocity, Vector3.zero, dt * 6f * speed);
        }
        if (this.navigation.navigating)
        {
            bool switchToFly = false;
            this.navigation.DetermineLowVelocity(speed, lerp, ref this.moveVelocity, ref switchToFly);
            if (switchToFly)
            {
                this.SwitchToFly();
            }
        }
        else
        {
            this.moveVelocity = Vector3.Slerp(this.moveVelocity, moveDir * speed, lerp);
        }
        Vector3 velocity = this.moveVelocity + this.rtsVelocity;
        // The speed cap applies only once landing recovery is above 0.9.
        if (recover > 0.9f)
        {
            velocity = Vector3.ClampMagnitude(velocity, speed);
        }
        this.UseWalkEnergy(ref velocity, (double)(this.mecha.walkPower * dt * this.controller.softLandingRecover));
        // The vertical part of velocity is removed here and supplied instead by
        // controller.vertSpeed.
        float vertical = Vector3.Dot(velocity, up);
        Vector3 verticalVel = vertical * up;
        velocity -= verticalVel;
        float vertSpeed = this.controller.vertSpeed;
        float upDamp = 0.6f;
        float downDamp = 1f;
        // Rising speed is kept almost whole just after a jump and damped to 0.6 per tick one
        // second later. Falling speed is left unchanged.
        upDamp = Mathf.Lerp(1f, upDamp, Mathf.Clamp01(this.jumpedTime * 1f));
        if (vertSpeed > 0f)
        {
            vertSpeed *= upDamp;
        }
        else if (vertSpeed < 0f)
        {
            vertSpeed *= downDamp;
        }
        if (jump && this.UseJumpEnergy())
        {
            vertSpeed += this.mecha.jumpSpeed;
        }
        // Sleeps the rigid body when the player stands on the ground with no input and almost no
        // motion.
        if (this.isGrounded && velocity.sqrMagnitude < 0.005f && this.controller.input0.sqrMagnitude == 0f)
        {
            this.controller.SleepRigidBody();
        }
        this.controller.velocity = vertSpeed * up + velocity;
        if (moveDir.sqrMagnitude > 0.25f)
        {
            this.controller.turning = Vector3.SignedAngle(velocity, moveDir, up);
        }
        else
        {
            this.controller.turning = 0f;
        }
        this.controller.actionDrift.rtsVelocity = this.rtsVelocity;
        this.controller.actionDrift.moveVelocity = this.moveVelocity;
        this.controller.actionFly.rtsVelocity = this.rtsVelocity;
        this.controller.actionFly.moveVelocity = this.moveVelocity;
    }

    public void AlwaysUpdate(float dt)
    {
        if (this.jumpCoolTime > 0f)
        {
            this.jumpCoolTime -= dt;
            if (this.jumpCoolTime < 0f)
            {
                this.jumpCoolTime = 0f;
            }
        }
        if (this.flyUpChance > 0f)
        {
            this.flyUpChance -= dt;
            if (this.flyUpChance < 0f)
            {
                this.flyUpChance = 0f;
            }
        }
        this.jumpedTime += dt;
    }

    public bool UpdateJump()
    {
        bool result = false;
        if (this.controller.cmd.type == ECommand.Build && !VFInput.shift && !PlayerController.operationWhenBuild)
        {
            return false;
        }
        if (this.controller.input0.z > 0f)
        {
            // A second press while flyUpChance remains takes off. That window opens for 0.6 s
            // after a jump at thruster level 1 or higher.
            if (this.flyUpChance > 0f)
            {
                this.flyUpChance = 0f;
                this.SwitchToFly();
            }
            else if (this.isGrounded && this.jumpCoolTime == 0f)
            {
                result = true;
                this.jumpCoolTime = 0.3f;
                this.jumpedTime = 0f;
                if (this.mecha.thrusterLevel >= 1)
                {
                    this.flyUpChance = 0.6f;
                }
            }
        }
        return result;
    }

    public void SwitchToFly()
    {
        if (this.mecha.thrusterLevel >= 1)
        {
            this.controller.movementStateInFrame = EMovementState.Fly;
            this.controller.actionFly.ResetFlyState();
            VFAudio.Create("fly-start", this.controller.transform, Vector3.zero, true);
        }
    }

    public void UseWalkEnergy(ref Vector3 vel, double energy)
    {
        float speed = vel.magnitude;
        float walkSpeed = this.player.mecha.walkSpeed;
        // Cost scales by speed / walkSpeed and by speed / 6 above 6. At speed 12 with walkSpeed 6
        // that is 2 × 2 = 4 times the base. If less than 99% is delivered, velocity is capped at
        // 2.
        float speedFactor = Mathf.Max(1f, speed / 6f);
        float factor = 1f;
        float ratio = speed / walkSpeed;
        energy = energy * ratio * speedFactor * factor;
        if (ratio > 0f)
        {
            this.mecha.MarkEnergyChange(3, -energy);
        }
        float used = this.mecha.UseEnergy(energy);
        if ((double)used < 0.99)
        {
            vel = Vector3.ClampMagnitude(vel, 2f);
        }
    }

    public bool UseJumpEnergy()
    {
        double energyGot;
        float ratio;
        this.mecha.QueryEnergy((double)this.mecha.jumpEnergy, out energyGot, out ratio);
        // Jumps only when the full jumpEnergy is available, then draws the reported amount.
        if (ratio == 1f)
        {
            this.mecha.MarkEnergyChange(3, -energyGot);
            this.mecha.UseEnergy(energyGot);
            return true;
        }
        return false;
    }

    public Mecha mecha;

    public Transform model;

    public PlayerNavigation navigation;

    public bool isGrounded;

    /// <summary>
    /// Counts down to 0 and blocks a new jump until it reaches exactly 0.
    /// </summary>
    public float jumpCoolTime;

    /// <summary>
    /// Seconds since the last jump; it drives the rising-speed damping.
    /// </summary>
    public float jumpedTime;

    public float flyUpChance;

    /// <summary>
    /// Order-driven velocity, added to moveVelocity and passed to drift and fly.
    /// </summary>
    public Vector3 rtsVelocity = Vector3.zero;

    public Vector3 moveVelocity = Vector3.zero;
}
