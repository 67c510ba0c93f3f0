/*
 * Flies the player through space while sailing, and is advanced once per game tick by GameTick.
 * Each tick it refreshes the mecha speed limits and handles the warp key. It turns input into a
 * velocity change toward where the sail camera aims, then applies boost and brake. Near a planet
 * or star it bends the velocity toward an orbit-like motion and cancels part of gravity, paying
 * for every change through UseSailEnergy. It then applies the summed force and turns the camera
 * targets to follow the curve. Finally it hands off to flying or soft-limits the player,
 * integrates and clamps the position, and passes a velocity on to the walk, drift and fly actions.
 * The input_aff fields are decaying input-activity levels, kept across ticks, that weaken the
 * orbit assists while the player is steering.
 */
using System;
using UnityEngine;

public class PlayerMove_Sail : PlayerAction
{
    public double currentWarpSpeed
    {
        get
        {
            // Grows exponentially with warpState: (1001^s − 1) / 1000 is 0 at s = 0 and 1 at s =
            // 1, while s = 0.5 gives about (31.64 − 1) / 1000 ≈ 0.031 of maxWarpSpeed.
            // maxWarpSpeed is refreshed from the mecha in GameTick, so this reflects the last
            // tick.
            return (double)this.maxWarpSpeed * ((Math.Pow(1001.0, (double)this.player.warpState) - 1.0) / 1000.0);
        }
    }

    public VectorLF3 currentWarpVelocity
    {
        get
        {
            // Same speed formula as currentWarpSpeed, pointed along the player's local +Z and
            // rotated by uRotation into universal space.
            double warpSpeed = (double)this.maxWarpSpeed * ((Math.Pow(1001.0, (double)this.player.warpState) - 1.0) / 1000.0);
            return Maths.QRotateLF(this.player.uRotation, new VectorLF3(0.0, 0.0, warpSpeed));
        }
    }

    public override void Init(Player _player)
    {
        base.Init(_player);
        this.mecha = this.controller.mecha;
        this.model = this.controller.model;
        this.navigation = this.player.navigation;
        this.galaxy = this.controller.gameData.galaxy;
        this.sailPoser = GameCamera.instance.sailPoser;
        // Starts negative so that GameTick, which scales input by Clamp01(input_cd), ignores input
        // for the first 0.6 s of sailing and reaches full strength after 1.6 s.
        this.input_cd = -0.6;
        this.sailCounter = 0;
    }

    public override void Free()
    {
        this.sailCounter = 0;
        base.Free();
    }

    public void ResetSailState()
    {
        // Seeds the sail velocity from the rigid body when sailing begins. The rigid-body
        // velocity, which is in the relative frame, is rotated by relativeRot and the planet's
        // surface velocity is added, so motion carries over without a jump. The input-activity
        // levels are also cleared and the input ramp-in is restarted.
        VectorLF3 planetVelocity = VectorLF3.zero;
        PlanetData localPlanet = this.controller.gameData.localPlanet;
        if (localPlanet != null)
        {
            planetVelocity = localPlanet.GetUniversalVelocityAtLocalPoint(GameMain.gameTime, this.player.position);
        }
        this.input_aff_0 = 0.0;
        this.input_aff_1 = 0.0;
        this.input_aff_2 = 0.0;
        this.input_cd = -0.6;
        if (this.controller.rigid != null)
        {
            this.player.uVelocity = Maths.QRotateLF(this.controller.gameData.relativeRot, this.controller.rigid.velocity) + planetVelocity;
        }
    }

    public override void GameTick(long timei)
    {
        // Re-read every tick, so any change to the mecha's limits takes effect at once.
        this.maxSailSpeed = this.player.mecha.maxSailSpeed;
        this.maxWarpSpeed = this.player.mecha.maxWarpSpeed;
        // Fixed step of 1/60 s. Every integration below assumes exactly one call per 60 Hz tick.
        double dt = 0.016666666666666666;
        if (this.player.sailing)
        {
            // Counts consecutive sailing ticks. It is reset to 0 on any non-sailing tick and in
            // Free.
            this.sailCounter++;
            if (this.navigation.navigating)
            {
                this.navigation.DetermineSailVelocity();
            }
            // Rebuilt from zero each tick as gravity plus anti-gravity, then integrated as an
            // acceleration further down.
            this.uForce = VectorLF3.zero;
            PlanetData localPlanet = GameMain.localPlanet;
            StarData localStar = GameMain.localStar;
            if (this.player.warping)
            {
                Assert.Null(localPlanet);
            }
            bool guideRunning = this.controller.gameData.guideRunning;
            bool disableController = this.controller.gameData.disableController;
            bool warpKeyDown = VFInput.warpKey.onDown && !disableController;
            // While the guide runs, turning is 0.4 times as fast. energy_scale of 0 also drives
            // every sail and warp cost below 1, so those methods return full scale and draw
            // nothing.
            float turnScale = guideRunning ? 0.4f : 1f;
            this.energy_scale = (guideRunning ? 0.0 : 1.0);
            // The warp key is a toggle. Stopping clears warpCommand. Starting requires no local
            // planet, core energy above warpStartPowerPerSpeed × maxWarpSpeed, and a warper
            // consumed by UseWarper. Each failure shows a translated tip instead.
            if (this.player.mecha.thrusterLevel >= 3)
            {
                if (warpKeyDown)
                {
                    if (this.player.warping)
                    {
                        this.player.warpCommand = false;
                        VFAudio.Create("warp-end", this.player.transform, Vector3.zero, true);
                    }
                    else if (localPlanet == null)
                    {
                        if ((double)this.mecha.coreEnergy > this.mecha.warpStartPowerPerSpeed * (double)this.maxWarpSpeed)
                        {
                            if (this.player.mecha.UseWarper())
                            {
                                this.player.warpCommand = true;
                                VFAudio.Create("warp-begin", this.player.transform, Vector3.zero, true);
                                GameMain.gameScenario.NotifyOnWarpModeEnter();
                            }
                            else
                            {
                                UIRealtimeTip.PopupAhead("空间翘曲器不足".Translate(), true, 0);
                            }
                        }
                        else
                        {
                            UIRealtimeTip.PopupAhead("曲速能量不足".Translate(), true, 0);
                        }
                    }
                }
            }
            else
            {
                // Below thruster level 3 the warp command is forced off every tick.
                this.player.warpCommand = false;
                if (localPlanet == null && warpKeyDown)
                {
                    UIRealtimeTip.PopupAhead("驱动引擎等级不足".Translate(), true, 0);
                }
            }
            // Warp continues only while UseWarpEnergy can pay. Once the available energy ratio is
            // 0.5 or less, the command is dropped.
            if (this.player.warping && !this.UseWarpEnergy(dt, 1.0))
            {
                this.player.warpCommand = false;
            }
            Quaternion rotation = Quaternion.identity;
            VectorLF3 planetUPos = this.player.uPosition;
            VectorLF3 localPoint = VectorLF3.zero;
            VectorLF3 planetSurfaceVel = VectorLF3.zero;
            VectorLF3 velocityOffset = VectorLF3.zero;
            // Defaults used when there is no local planet. With the factors left at 0, no planet
            // assist, surface offset or camera follow applies.
            double altitude = 1000.0;
            double nearFactor = 0.0;
            double closeFactor = 0.0;
            double starFactor = 0.0;
            if (localPlanet != null)
            {
                planetUPos = localPlanet.uPosition;
                rotation = localPlanet.runtimeRotation;
                VectorLF3 relPos = this.player.uPosition - planetUPos;
                double distance = relPos.magnitude;
                altitude = distance - (double)localPlanet.realRadius;
                localPoint = Maths.QInvRotateLF(rotation, relPos);
                planetSurfaceVel = localPlanet.GetUniversalVelocityAtLocalPoint(GameMain.gameTime, localPoint);
                if (guideRunning)
                {
                    planetSurfaceVel = VectorLF3.zero;
                }
                // nearFactor ramps from 0 at altitude 600 to 1 at 150, and closeFactor from 0 at
                // 600 to 1 at 300. At altitude 375, near = 225/450 = 0.5 and close = 225/300 =
                // 0.75, so half of the surface velocity becomes the reference frame.
                nearFactor = Maths.Clamp01((600.0 - altitude) / 450.0);
                closeFactor = Maths.Clamp01((600.0 - altitude) / 300.0);
                velocityOffset = planetSurfaceVel * nearFactor;
            }
            // Velocity relative to the partly followed planet surface. Steering speed, boost and
            // brake are all measured against this value.
            this.visual_uvel = this.player.uVelocity - velocityOffset;
            double visualSpeed = this.visual_uvel.magnitude;
            // Decay rates per second are 1 for aff_0, 0.35 for aff_1 and 0.7 for aff_2, each
            // floored at 0. For example, aff_1 set to 1 by steering needs about 2.9 s to fade back
            // to 0.
            this.input_aff_0 -= dt;
            this.input_aff_1 -= dt * 0.35;
            this.input_aff_2 -= dt * 0.7;
            if (this.input_aff_0 < 0.0)
            {
                this.input_aff_0 = 0.0;
            }
            if (this.input_aff_1 < 0.0)
            {
                this.input_aff_1 = 0.0;
            }
            if (this.input_aff_2 < 0.0)
            {
                this.input_aff_2 = 0.0;
            }
            this.input_cd += dt;
            if (this.input_cd > 1.0)
            {
                this.input_cd = 1.0;
            }
            // x is strafe and y is forward, with backward clipped to 0 because backward is handled
            // as braking below. z comes from input1.y as the vertical axis. All three are scaled
            // by the input ramp.
            Vector3 moveInput = new Vector3(this.controller.input0.x, Mathf.Max(0f, this.controller.input0.y), this.controller.input1.y) * (float)Maths.Clamp01(this.input_cd);
            bool accelerating = VFInput.shift && !disableController;
            if (this.navigation.navigating)
            {
                // Navigation silences manual steering and clears the stored axes. Only a positive
                // input0.y is cleared, so a negative value still brakes. input1.x is left
                // untouched, so rolling still works.
                moveInput = Vector3.zero;
                this.controller.input0.x = 0f;
                if (this.controller.input0.y > 0f)
                {
                    this.controller.input0.y = 0f;
                }
                this.controller.input0.z = 0f;
                this.controller.input0.w = 0f;
                this.controller.input1.y = 0f;
                this.controller.input1.z = 0f;
                this.controller.input1.w = 0f;
            }
            bool forwardHandled = false;
            // Steering needs an input length above 0.5. Sideways or vertical input without forward
            // gets 1.2 of forward added, so the ship curves instead of sliding: (1, 0, 0) becomes
            // (1, 1.2, 0) before normalizing.
            if (moveInput.sqrMagnitude > 0.25)
            {
                bool forwardInput = moveInput.y > 0.5f;
                if (!forwardInput && moveInput.x * moveInput.x + moveInput.z * moveInput.z > 0.25f)
                {
                    moveInput.y += 1.2f;
                }
                // Steering sets aff_1 to 1, which fully suppresses orbit blending and the inward
                // centripetal pull. aff_0 gains 2·dt, a net +dt after its decay.
                this.input_aff_1 = 1.0;
                this.input_aff_0 += dt * 2.0;
                // The basis comes from the sail camera's target rotation, so input is relative to
                // where the camera aims.
                VectorLF3 forward = Maths.QRotateLF(this.sailPoser.targetURot, Vector3.forward);
                VectorLF3 up = Maths.QRotateLF(this.sailPoser.targetURot, Vector3.up);
                VectorLF3 right = Maths.QRotateLF(this.sailPoser.targetURot, Vector3.right);
                VectorLF3 moveDir = (forward * (double)moveInput.y + up * (double)moveInput.z + right * (double)moveInput.x).normalized;
                double targetSpeed = visualSpeed;
                if (forwardInput)
                {
                    forwardHandled = true;
                    double currentSpeed = targetSpeed;
                    double minSpeed = 100.0;
                    // Forward input holds the target at no less than 100, even when starting from
                    // rest.
                    targetSpeed = ((currentSpeed > minSpeed) ? currentSpeed : minSpeed);
                    // Boost is 2% of speed clamped to [7, max_acc], then trimmed so it does not
                    // exceed maxSailSpeed. At speed 500 it gives 10; at 2000 with max_acc 20 it
                    // gives 20. Above the cap, acc turns negative and slows the ship. The result
                    // is scaled by the fraction of energy paid.
                    if (accelerating && !this.player.warping)
                    {
                        double acc = targetSpeed * 0.02;
                        double minAcc = 7.0;
                        double maxAcc = this.max_acc;
                        if (acc < minAcc)
                        {
                            acc = minAcc;
                        }
                        else if (acc > maxAcc)
                        {
                            acc = maxAcc;
                        }
                        if (targetSpeed + acc > (double)this.maxSailSpeed)
                        {
                            acc = (double)this.maxSailSpeed - targetSpeed;
                        }
                        acc *= this.UseSailEnergy(acc, 1.0);
                        targetSpeed += acc;
                    }
                }
                // Adding velocityOffset back puts the target into universal space, matching
                // player.uVelocity.
                VectorLF3 targetVel = moveDir * targetSpeed + velocityOffset;
                float angle = Vector3.Angle(targetVel, this.player.uVelocity);
                // For angles of 10° or more, t = 1.6/angle turns the velocity by about 1.6° per
                // tick whatever the gap. Smaller gaps close 16% per tick. Both rates are scaled by
                // turnScale.
                float t = 1.6f * turnScale / Mathf.Max(10f, angle);
                VectorLF3 newVel = Vector3.Slerp(this.player.uVelocity, targetVel, t);
                VectorLF3 delta = newVel - this.player.uVelocity;
                // The change is paid at scale 0.6 and shrunk if energy is short. It is applied
                // only while the controller is enabled.
                this.UseSailEnergy(ref delta, 0.6000000238418579);
                if (!disableController)
                {
                    this.player.uVelocity += delta;
                }
            }
            // Shift without forward steering boosts along the current visual direction with the
            // same acceleration rule. It sets aff_1 to 0.5, which only partly weakens the assists.
            if (!forwardHandled && accelerating && !this.player.warping)
            {
                double boostSpeed = visualSpeed;
                double boostAcc = boostSpeed * 0.02;
                double boostMinAcc = 7.0;
                double boostMaxAcc = this.max_acc;
                if (boostAcc < boostMinAcc)
                {
                    boostAcc = boostMinAcc;
                }
                else if (boostAcc > boostMaxAcc)
                {
                    boostAcc = boostMaxAcc;
                }
                if (boostSpeed + boostAcc > (double)this.maxSailSpeed)
                {
                    boostAcc = (double)this.maxSailSpeed - boostSpeed;
                }
                boostAcc *= this.UseSailEnergy(boostAcc, 1.0);
                boostSpeed += boostAcc;
                this.input_aff_1 = 0.5;
                VectorLF3 boostVel = this.visual_uvel.normalized * boostSpeed + velocityOffset;
                float boostAngle = Vector3.Angle(boostVel, this.player.uVelocity);
                float boostT = 1.6f * turnScale / Mathf.Max(10f, boostAngle);
                this.player.uVelocity = Vector3.Slerp(this.player.uVelocity, boostVel, boostT);
            }
            // Braking removes 0.8% of the visual velocity per tick at energy scale 2.5, about 38%
            // per second at full power. The velocity is then rebuilt from the reduced visual
            // velocity plus the surface offset.
            if (this.controller.input0.y < 0f && !this.player.warping)
            {
                VectorLF3 brake = this.visual_uvel * 0.008;
                this.UseSailEnergy(ref brake, 2.5);
                this.visual_uvel -= brake;
                this.input_aff_1 = 0.85;
                this.player.uVelocity = this.visual_uvel + velocityOffset;
                this.input_aff_2 = 0.7;
            }
            // Rolls the wanted camera rotation by input1.x degrees per tick around the ship's
            // forward axis.
            if (this.controller.input1.x != 0f)
            {
                Vector3 axis = this.player.uRotation * Vector3.forward;
                Quaternion roll = Quaternion.AngleAxis(-this.controller.input1.x, axis);
                this.sailPoser.targetURotWanted = roll * this.sailPoser.targetURotWanted;
                this.input_aff_0 += dt * 2.0;
            }
            if (this.input_aff_0 > 1.0)
            {
                this.input_aff_0 = 1.0;
            }
            VectorLF3 universalGravity = this.controller.universalGravity;
            double gravity = universalGravity.magnitude;
            // Gravity acts on the ship unless the guide is running.
            if (!guideRunning)
            {
                this.uForce = universalGravity;
            }
            // Splits the velocity relative to the surface into radial and tangent parts. blend =
            // near² × 0.08 × (1 − aff_1)², so at full nearFactor with no steering, 8% per tick
            // pulls the tangent speed toward sqrt(0.7·g·r). The radial speed is pulled toward a
            // hover target: above 60 it sinks at 1% of the excess (altitude 160 → −1), and below
            // 60 it climbs at half the deficit (40 → +10).
            if (localPlanet != null)
            {
                VectorLF3 toPlayer = this.player.uPosition - planetUPos;
                double dist = toPlayer.magnitude;
                VectorLF3 radialDir = toPlayer / dist;
                VectorLF3 relVel = this.player.uVelocity - planetSurfaceVel;
                double blend = nearFactor * nearFactor * 0.08 * (1.0 - this.input_aff_1) * (1.0 - this.input_aff_1);
                double radialSpeed = relVel.x * radialDir.x + relVel.y * radialDir.y + relVel.z * radialDir.z;
                VectorLF3 radialVel = radialDir * radialSpeed;
                VectorLF3 tangentVel = relVel - radialVel;
                double tangentSpeed = tangentVel.magnitude;
                double centripetal = tangentSpeed * tangentSpeed / dist;
                double centripetalDelta = centripetal * dt;
                double orbitSpeed = Math.Sqrt(gravity * dist * 0.7);
                double newTangentSpeed = tangentSpeed * (1.0 - blend) + orbitSpeed * blend;
                double altitudeCorrection = (altitude > 60.0) ? (-(altitude - 60.0) * 0.01) : ((60.0 - altitude) * 0.5);
                // The centripetal term subtracts v²/r·dt, scaled by closeFactor, so the path bends
                // to follow the surface curve.
                double newRadialSpeed = radialSpeed * (1.0 - blend) + altitudeCorrection * blend - centripetalDelta * closeFactor * (1.0 - this.input_aff_1);
                VectorLF3 correction = radialDir * newRadialSpeed + tangentVel.normalized * newTangentSpeed + planetSurfaceVel - this.player.uVelocity;
                this.UseSailEnergy(ref correction, 1.5);
                if (!disableController && !guideRunning)
                {
                    this.player.uVelocity += correction;
                }
                // Cancels nearFactor × (1 − aff_2) of gravity. Braking sets aff_2 to 0.7, which
                // lets gravity pull harder. The threshold skips tiny values and also avoids
                // dividing by a zero gravity.
                double antiGravFactor = nearFactor * (1.0 - this.input_aff_2);
                double antiGrav = gravity * antiGravFactor;
                if (antiGrav > 0.0010000000474974513)
                {
                    VectorLF3 dvel = -universalGravity * (antiGrav / gravity);
                    this.UseSailEnergy(ref dvel, dt, 1.0);
                    if (!guideRunning)
                    {
                        this.uForce += dvel;
                    }
                }
            }
            else if (localStar != null && !this.player.warping)
            {
                VectorLF3 starToPlayer = this.player.uPosition - localStar.uPosition;
                double starDist = starToPlayer.magnitude;
                VectorLF3 starDir = starToPlayer / starDist;
                double starAltitude = starDist - (double)localStar.viewRadius;
                if (starAltitude < 1000.0)
                {
                    starFactor = Maths.Clamp01((1000.0 - starAltitude) / 500.0);
                    VectorLF3 uVelocity = this.player.uVelocity;
                    double starBlend = starFactor * starFactor * 0.08 * (1.0 - this.input_aff_1) * (1.0 - this.input_aff_1);
                    double starRadialSpeed = uVelocity.x * starDir.x + uVelocity.y * starDir.y + uVelocity.z * starDir.z;
                    VectorLF3 starRadialVel = starDir * starRadialSpeed;
                    VectorLF3 starTangentVel = uVelocity - starRadialVel;
                    double starTangentSpeed = starTangentVel.magnitude;
                    double starCentripetal = starTangentSpeed * starTangentSpeed / starDist;
                    double starCentripetalDelta = starCentripetal * dt;
                    double starOrbitSpeed = Math.Sqrt(gravity * starDist * 2.0);
                    double starNewTangentSpeed = starTangentSpeed * (1.0 - starBlend) + starOrbitSpeed * starBlend;
                    double starAltitudeCorrection = (starAltitude > 300.0) ? (-(starAltitude - 300.0) * 0.01) : ((300.0 - starAltitude) * 0.1);
                    double starNewRadialSpeed = starRadialSpeed * (1.0 - starBlend) + starAltitudeCorrection * starBlend - starCentripetalDelta * starFactor * (1.0 - this.input_aff_1);
                    VectorLF3 starCorrection = starDir * starNewRadialSpeed + starTangentVel.normalized * starNewTangentSpeed - this.player.uVelocity;
                    this.UseSailEnergy(ref starCorrection, 1.5);
                    if (!disableController && !guideRunning)
                    {
                        this.player.uVelocity += starCorrection;
                    }
                    double starAntiGravFactor = starFactor * (1.0 - this.input_aff_2);
                    double starAntiGrav = gravity * starAntiGravFactor;
                    if (starAntiGrav > 0.0010000000474974513)
                    {
                        VectorLF3 dvel2 = -universalGravity * (starAntiGrav / gravity);
                        this.UseSailEnergy(ref dvel2, dt, 1.0);
                        if (!guideRunning)
                        {
                            this.uForce += dvel2;
                        }
                    }
                }
            }
            if (!disableController)
            {
                // uForce is an acceleration, so it is integrated over one tick.
                this.player.uVelocity += this.uForce * dt;
            }
            // Finds the rotation that the player's direction from the planet center goes through
            // in one tick. The planet's own motion is taken from the next and current astroPoses.
            // The rotation is scaled by closeFactor and applied to both camera targets, so the
            // view keeps level while circling.
            if (localPlanet != null && closeFactor > 0.0 && !this.player.warping)
            {
                VectorLF3 planetVel = (this.galaxy.astroPoses[localPlanet.id].uPosNext - this.galaxy.astroPoses[localPlanet.id].uPos) / dt;
                VectorLF3 fromPos = this.player.uPosition - planetUPos;
                VectorLF3 toPos = fromPos + (this.player.uVelocity - planetVel) * dt;
                fromPos = fromPos.normalized;
                toPos = toPos.normalized;
                Quaternion followRot = Quaternion.FromToRotation(fromPos, toPos);
                followRot = Quaternion.Slerp(Quaternion.identity, followRot, (float)closeFactor);
                if (!disableController)
                {
                    this.sailPoser.targetURot = followRot * this.sailPoser.targetURot;
                    this.sailPoser.targetURotWanted = followRot * this.sailPoser.targetURotWanted;
                }
            }
            else if (localStar != null && !this.player.warping && starFactor > 0.0)
            {
                VectorLF3 starFrom = this.player.uPosition - localStar.uPosition;
                VectorLF3 starTo = starFrom + this.player.uVelocity * dt;
                starFrom = starFrom.normalized;
                starTo = starTo.normalized;
                Quaternion starFollowRot = Quaternion.FromToRotation(starFrom, starTo);
                starFollowRot = Quaternion.Slerp(Quaternion.identity, starFollowRot, (float)starFactor);
                if (!disableController)
                {
                    this.sailPoser.targetURot = starFollowRot * this.sailPoser.targetURot;
                    this.sailPoser.targetURotWanted = starFollowRot * this.sailPoser.targetURotWanted;
                }
            }
            // Recomputed after all changes, so the landing test and the hand-off velocity see the
            // final motion.
            this.visual_uvel = this.player.uVelocity - velocityOffset;
            visualSpeed = this.visual_uvel.magnitude;
            if (localPlanet != null && !this.player.warping && !guideRunning)
            {
                float vertSpeed = Mathf.Abs(this.controller.vertSpeed);
                if (localPlanet.type != EPlanetType.Gas)
                {
                    // On solid planets, sailing switches to Fly when the ship is low and slow.
                    // That means below 46 with speed under 75 and vertical speed under 7, or below
                    // 25 with under 85 and under 18, or below 7 at any speed. The landing velocity
                    // is the visual velocity in the planet's local frame.
                    if ((altitude < 46.0 && visualSpeed < 75.0 && vertSpeed < 7f) || (altitude < 25.0 && visualSpeed < 85.0 && vertSpeed < 18f) || altitude < 7.0)
                    {
                        this.controller.movementStateInFrame = EMovementState.Fly;
                        this.controller.actionFly.targetAltitude = (float)altitude;
                        GameCamera.instance.SyncForSailMode();
                        if (!guideRunning)
                        {
                            this.controller.velocityOnLanding = Maths.QInvRotate(rotation, this.visual_uvel);
                        }
                        else
                        {
                            this.controller.velocityOnLanding = Vector3.zero;
                        }
                        Debug.DrawRay(this.player.position, this.controller.velocityOnLanding * 0.3f, Color.yellow, 20f);
                    }
                }
                else
                {
                    // Gas giants cannot be landed on. SoftLimit keeps the player outside
                    // realRadius with a soft shell 48 thick, and below altitude 48 the player
                    // switches to Fly with a target altitude of at least 20.
                    this.SoftLimit(localPlanet.uPosition, (double)localPlanet.realRadius, (double)(localPlanet.realRadius + 48f), 1f, ref this.player.uPosition, ref this.player.uVelocity);
                    if (altitude < 48.0)
                    {
                        this.controller.movementStateInFrame = EMovementState.Fly;
                        this.controller.actionFly.targetAltitude = Mathf.Max(20f, (float)altitude);
                        GameCamera.instance.SyncForSailMode();
                        if (!guideRunning)
                        {
                            this.controller.velocityOnLanding = Maths.QInvRotate(rotation, this.visual_uvel);
                        }
                        else
                        {
                            this.controller.velocityOnLanding = Vector3.zero;
                        }
                        Debug.DrawRay(this.player.position, this.controller.velocityOnLanding * 0.3f, Color.yellow, 20f);
                    }
                }
            }
            else if (localStar != null)
            {
                // Reached whenever the planet branch above is not taken. The star gets a hard
                // radius of viewRadius + 10 and soft limits out to + 80. During the guide, every
                // planet except the birth planet also gets a weak limit (strength 0.025) from +40
                // to +400.
                this.SoftLimit(localStar.uPosition, (double)(localStar.viewRadius + 10f), (double)(localStar.viewRadius + 80f), 1f, ref this.player.uPosition, ref this.player.uVelocity);
                if (guideRunning)
                {
                    for (int i = 0; i < localStar.planetCount; i++)
                    {
                        PlanetData planetData = localStar.planets[i];
                        if (planetData.id != GameMain.galaxy.birthPlanetId)
                        {
                            this.SoftLimit(planetData.uPosition, (double)(planetData.realRadius + 40f), (double)(planetData.realRadius + 400f), 0.025f, ref this.player.uPosition, ref this.player.uVelocity);
                        }
                    }
                }
            }
            if (!disableController)
            {
                // Warp velocity is added on top of the sail velocity, not instead of it.
                this.player.uPosition += this.player.uVelocity * dt;
                if (this.player.warping)
                {
                    this.player.uPosition += this.currentWarpVelocity * dt;
                }
            }
            this.controller.gameData.DetermineRelative();
            // Each axis is clamped on its own, to ±4.8e8 in x and z and ±2.4e8 in y.
            if (this.player.uPosition.x < -4.8E+08)
            {
                this.player.uPosition.x = -4.8E+08;
            }
            else if (this.player.uPosition.x > 4.8E+08)
            {
                this.player.uPosition.x = 4.8E+08;
            }
            if (this.player.uPosition.y < -2.4E+08)
            {
                this.player.uPosition.y = -2.4E+08;
            }
            else if (this.player.uPosition.y > 2.4E+08)
            {
                this.player.uPosition.y = 2.4E+08;
            }
            if (this.player.uPosition.z < -4.8E+08)
            {
                this.player.uPosition.z = -4.8E+08;
            }
            else if (this.player.uPosition.z > 4.8E+08)
            {
                this.player.uPosition.z = 4.8E+08;
            }
            Vector3 moveVelocity = Vector3.zero;
            // Walk, drift and fly receive 80% of the planet-local visual velocity, capped at 110.
            // Away from a planet they receive zero, and their order-driven velocities are always
            // cleared.
            if (localPlanet != null)
            {
                moveVelocity = Maths.QInvRotate(rotation, this.visual_uvel);
                moveVelocity *= 0.8f;
                moveVelocity = Vector3.ClampMagnitude(moveVelocity, 110f);
            }
            this.controller.actionWalk.rtsVelocity = Vector3.zero;
            this.controller.actionWalk.moveVelocity = moveVelocity;
            this.controller.actionDrift.rtsVelocity = Vector3.zero;
            this.controller.actionDrift.moveVelocity = moveVelocity;
            this.controller.actionFly.rtsVelocity = Vector3.zero;
            this.controller.actionFly.moveVelocity = moveVelocity;
            return;
        }
        this.sailCounter = 0;
    }

    /// <summary>
    /// Pushes pos out of the sphere of radius hitRadius and slows inward motion inside the soft
    /// shell that reaches to softRadius. It also bends a velocity aimed at the sphere so it grazes
    /// past. velDir and speed are taken before the shell adjustment, and softWidth is at least 1.
    /// </summary>
    public void SoftLimit(VectorLF3 center, double hitRadius, double softRadius, float strength, ref VectorLF3 pos, ref VectorLF3 vel)
    {
        VectorLF3 offset = pos - center;
        double distance = offset.magnitude;
        VectorLF3 outDir = offset.normalized;
        VectorLF3 inDir = -outDir;
        VectorLF3 velDir = vel.normalized;
        double speed = vel.magnitude;
        if (distance < hitRadius)
        {
            offset = outDir * hitRadius;
            distance = hitRadius;
        }
        pos = center + offset;
        double depth = distance - hitRadius;
        double softWidth = softRadius - hitRadius;
        if (softWidth < 1.0)
        {
            softWidth = 1.0;
        }
        double inwardSpeed = vel.x * inDir.x + vel.y * inDir.y + vel.z * inDir.z;
        VectorLF3 inwardVel = inDir * Math.Max(0.0, inwardSpeed);
        VectorLF3 otherVel = vel - inwardVel;
        double ratio = depth / softWidth;
        if (ratio < 1.0)
        {
            // weight goes from 1 at the inner edge toward strength almost at once, since ratio^0.1
            // rises steeply. With strength 1 and ratio 0.5, damp = sqrt(0.45) ≈ 0.67 of the inward
            // speed is kept, and an outward push of 5 is added.
            double weight = (double)Mathf.Lerp(1f, strength, (float)Math.Pow(ratio, 0.1));
            double damp = (double)Mathf.Lerp(1f, (float)Math.Pow(ratio * 0.9, 0.5), (float)(weight * weight));
            inwardVel *= damp;
            vel = otherVel + inwardVel + outDir * ((1.0 - ratio) * 10.0) * weight;
        }
        // approach is the distance along the velocity toward the center's closest point. missDist
        // is the closest-approach distance, and the small epsilon keeps the square-root argument
        // from dipping below zero through rounding.
        double approach = -(velDir.x * offset.x + velDir.y * offset.y + velDir.z * offset.z);
        if (approach > 0.0)
        {
            double avoidRadius = hitRadius + softWidth * 0.85;
            double missDist = Math.Sqrt(distance * distance - approach * approach + 9.9999999999999995E-07);
            if (missDist < avoidRadius)
            {
                // travel is the distance before entering avoidRadius. timeFactor falls to 0 once
                // entry is 1.5 s or more away at the current speed. missFactor is full when the
                // miss is within 7/8 of avoidRadius.
                double travel = approach - Math.Sqrt(avoidRadius * avoidRadius - missDist * missDist);
                if (travel < 0.0)
                {
                    travel = 0.0;
                }
                double timeFactor = Maths.Clamp01((1.0 - travel / (speed * 1.5)) * 1.1);
                double missFactor = Maths.Clamp01((1.0 - missDist / avoidRadius) * 8.0);
                double steer = timeFactor * missFactor * (double)Maths.Clamp01(strength);
                if (steer > 0.0)
                {
                    // Heads toward the point on the avoid sphere nearest the projected closest
                    // approach, keeping the original speed, and blends by steer.
                    VectorLF3 steerVel = ((velDir * approach + offset).normalized * avoidRadius - offset).normalized * speed;
                    vel = steerVel * steer + vel * (1.0 - steer);
                }
            }
        }
    }

    /// <summary>
    /// Cost is thrustPowerPerAcc × 3 × |force| × dt × energy_scale × scale. Costs below 1 are free
    /// and return 1. A ratio of 0.01 or less zeroes the force and returns 0. Otherwise the force is
    /// scaled by the fraction delivered. Only three-argument ref calls reach this overload;
    /// two-argument ref calls bind to the dt-less overload, because C# prefers the candidate that
    /// needs no default filled in.
    /// </summary>
    public double UseSailEnergy(ref VectorLF3 force, double dt, double scale = 1.0)
    {
        float powerScale = 3f;
        double energy = this.mecha.thrustPowerPerAcc * (double)powerScale * force.magnitude * dt * this.energy_scale * scale;
        if (energy < 1.0)
        {
            return 1.0;
        }
        double energyGot;
        float ratio;
        this.mecha.QueryEnergy(energy, out energyGot, out ratio);
        if (ratio <= 0.01f)
        {
            force = VectorLF3.zero;
            return 0.0;
        }
        if (energy > 0.0)
        {
            this.mecha.MarkEnergyChange(4, -energy);
        }
        float used = this.mecha.UseEnergy(energy);
        if ((double)used < 0.99999)
        {
            force *= (double)used;
        }
        return (double)used;
    }

    /// <summary>
    /// Scalar form of the same cost with no dt, for a per-tick speed change. It leaves its argument
    /// alone, so callers multiply by the returned fraction.
    /// </summary>
    public double UseSailEnergy(double dvel, double scale = 1.0)
    {
        float powerScale = 3f;
        double energy = this.mecha.thrustPowerPerAcc * (double)powerScale * Math.Abs(dvel) * this.energy_scale * scale;
        if (energy < 1.0)
        {
            return 1.0;
        }
        double energyGot;
        float ratio;
        this.mecha.QueryEnergy(energy, out energyGot, out ratio);
        if (ratio <= 0.01f)
        {
            return 0.0;
        }
        if (energy > 0.0)
        {
            this.mecha.MarkEnergyChange(4, -energy);
        }
        float used = this.mecha.UseEnergy(energy);
        return (double)used;
    }

    /// <summary>
    /// Vector form with no dt, used for per-tick velocity changes. It zeroes or scales dvel in
    /// place like the dt overload.
    /// </summary>
    public double UseSailEnergy(ref VectorLF3 dvel, double scale = 1.0)
    {
        float powerScale = 3f;
        double energy = this.mecha.thrustPowerPerAcc * (double)powerScale * (double)dvel.magnitude * this.energy_scale * scale;
        if (energy < 1.0)
        {
            return 1.0;
        }
        double energyGot;
        float ratio;
        this.mecha.QueryEnergy(energy, out energyGot, out ratio);
        if (ratio <= 0.01f)
        {
            dvel = VectorLF3.zero;
            return 0.0;
        }
        if (energy > 0.0)
        {
            this.mecha.MarkEnergyChange(4, -energy);
        }
        float used = this.mecha.UseEnergy(energy);
        if ((double)used < 0.99999)
        {
            dvel *= (double)used;
        }
        return (double)used;
    }

    /// <summary>
    /// The keep cost grows with warpState. The start cost applies only while warpCommand is set and
    /// shrinks as (1 − warpState)³, for example to 0.125 of full at state 0.5. A ratio of 0.5 or
    /// less returns false without drawing any energy.
    /// </summary>
    public bool UseWarpEnergy(double dt, double scale = 1.0)
    {
        double keepSpeed = (double)this.mecha.maxWarpSpeed * (double)this.player.warpState;
        double startSpeed = (double)this.mecha.maxWarpSpeed * (this.player.warpCommand ? Math.Pow((double)(1f - this.player.warpState), 3.0) : 0.0);
        double energy = (this.mecha.warpKeepingPowerPerSpeed * keepSpeed + this.mecha.warpStartPowerPerSpeed * startSpeed) * dt * this.energy_scale * scale;
        if (energy < 1.0)
        {
            return true;
        }
        float ratio = 1f;
        double energyGot;
        this.mecha.QueryEnergy(energy, out energyGot, out ratio);
        if (ratio <= 0.5f)
        {
            return false;
        }
        if (energy > 0.0)
        {
            this.mecha.MarkEnergyChange(9, -energy);
        }
        this.mecha.UseEnergy(energy);
        return true;
    }

    public Mecha mecha;

    public Transform model;

    public PlayerNavigation navigation;

    public GalaxyData galaxy;

    /// <summary>
    /// Default only; overwritten from the mecha at the start of every GameTick.
    /// </summary>
    public float maxSailSpeed = 1000f;

    public float maxWarpSpeed = 1000000f;

    /// <summary>
    /// Input-activity level capped at 1, raised by steering and rolling.
    /// </summary>
    public double input_aff_0;

    /// <summary>
    /// Suppresses orbit blending and the centripetal pull in (1 − value) terms. It is set to 1 by
    /// steering, 0.85 by braking and 0.5 by boosting.
    /// </summary>
    public double input_aff_1;

    /// <summary>
    /// Reduces the anti-gravity share while it decays. Braking sets it to 0.7.
    /// </summary>
    public double input_aff_2;

    public SailPoser sailPoser;

    public int sailCounter;

    private double input_cd = -0.6;

    private VectorLF3 uForce = VectorLF3.zero;

    public VectorLF3 visual_uvel = VectorLF3.zero;

    /// <summary>
    /// Upper clamp for a single tick's boost step.
    /// </summary>
    public double max_acc = 20.0;

    /// <summary>
    /// Multiplies every sail and warp energy cost. GameTick sets it to 0 while the guide runs.
    /// </summary>
    public double energy_scale = 1.0;
}
