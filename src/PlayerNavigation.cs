/*
 * Holds one navigation task, made of an astro id plus an offset, and decides how the player should
 * travel to it. Navigate stores the task and chooses fly, sail and warp from distance thresholds.
 * GameTick keeps the stage in step with where the player is, and calls Arrive once DetermineArrive
 * reports the target in range; Arrive clears the task and raises onArrive. Movement code calls the
 * Determine*Velocity and DetermineHighOperation helpers to steer velocity and to request lift or
 * drop; these read arriveFactor, the distance DetermineArrive measured last. Export and Import
 * write and read the same fields in the same order.
 */
using System;
using UnityEngine;

public class PlayerNavigation
{
    private GameData gameData { get; set; }
    private Player player { get; set; }
    private Mecha mecha { get; set; }
    private GalaxyData galaxy { get; set; }
    private GameHistoryData history { get; set; }
    public bool hasTask
    {
        get
        {
            // A task exists when either an astro id or a nonzero offset is set; id 0 with a zero
            // offset means idle.
            return naviAstroId > 0 || naviTarget.sqrMagnitude > 0;
        }
    }

    public bool navigating = false;
    public int naviAstroId = 0;
    public VectorLF3 naviTarget = VectorLF3.zero;
    public VectorLF3 naviUTarget
    {
        get
        {
            if (hasTask)
            {
                // With an astro id, the offset is in that astro's rotating frame: it is rotated by
                // the astro's current rotation and added to the astro's position to give universe
                // coordinates. With id 0 the offset is already in universe coordinates.
                if (naviAstroId > 0)
                {
                    return Maths.QRotateLF(galaxy.astroPoses[naviAstroId].uRot, naviTarget) + galaxy.astroPoses[naviAstroId].uPos;
                }
                else return naviTarget;
            }
            else return VectorLF3.zero;
        }
    }
    public double absoluteDistToTarget
    {
        get
        {
            if (hasTask)
            {
                // Straight-line universe distance to the target; 0 when idle.
                return (player.uPosition - naviUTarget).magnitude;
            }
            else return 0;
        }
    }

    public bool useFly = false;
    public bool useSail = false;
    public bool useWarp = false;
    /// <summary>
    /// Each travel mode also needs a thruster level: 1 for fly, 2 for sail, 3 for warp. The plain
    /// flags record only what the plan wants.
    /// </summary>
    public bool useFlyFinally
    {
        get
        {
            return useFly && mecha.thrusterLevel >= 1;
        }
    }
    public bool useSailFinally
    {
        get
        {
            return useSail && mecha.thrusterLevel >= 2;
        }
    }
    public bool useWarpFinally
    {
        get
        {
            return useWarp && mecha.thrusterLevel >= 3;
        }
    }
    /// <summary>
    /// Set each GameTick while navigating, from the astro the player is on. DetermineSailVelocity
    /// moves Departure and Approaching on to their orbit stages.
    /// </summary>
    public ENaviStage stage = ENaviStage.None;

    /// <summary>
    /// Distances above which each mode is used. Fly and sail are compared with the arc distance
    /// over the surface when on the target planet; warp is compared with straight universe
    /// distance.
    /// </summary>
    public double flyThreshold = 50;
    public double sailThreshold = 200;
    public double warpThreshold = 80000;
    public double maxSailSpeed = 300;

    // infinite
    public const double FLY_OFF = 10000f;
    /// <summary>
    /// Free loads these values into the thresholds, so a plan made afterwards uses a mode only
    /// beyond these distances.
    /// </summary>
    public const double SAIL_OFF = 10000f;
    public const double WARP_OFF = 500000000;

    // minimum
    public const double FLY_MIN = 20;
    /// <summary>
    /// FLY_MIN gates fly in DetermineLowVelocity. SAIL_MIN gates lift in DetermineHighOperation and
    /// lowers the target altitude in DetermineSailVelocity.
    /// </summary>
    public const double SAIL_MIN = 80;
    public const double WARP_MIN = 8000;

    /// <summary>
    /// Last distance measured by DetermineArrive. The braking in DetermineHighVelocity and the drop
    /// test in DetermineHighOperation read it, so it is only current after a GameTick that ran
    /// while navigating.
    /// </summary>
    private float arriveFactor;

    public event Action onArrive;

    /// <summary>
    /// The player must already have its mecha, since it is captured here along with the galaxy and
    /// history.
    /// </summary>
    public PlayerNavigation(GameData _gameData, Player _player)
    {
        gameData = _gameData;
        player = _player;
        galaxy = _gameData.galaxy;
        history = _gameData.history;
        mecha = player.mecha;
    }

    /// <summary>
    /// Init and SetForNewGame set the same defaults. Free differs: it loads the OFF thresholds,
    /// sets the sail speed to zero and drops every onArrive subscriber.
    /// </summary>
    public void Init()
    {
        navigating = false;
        naviAstroId = 0;
        naviTarget = VectorLF3.zero;
        useFly = false;
        useSail = false;
        useWarp = false;
        stage = ENaviStage.None;

        flyThreshold = 50;
        sailThreshold = 200;
        warpThreshold = 80000f;
        maxSailSpeed = 300;
    }

    public void SetForNewGame()
    {
        navigating = false;
        naviAstroId = 0;
        naviTarget = VectorLF3.zero;
        useFly = false;
        useSail = false;
        useWarp = false;
        stage = ENaviStage.None;

        flyThreshold = 50;
        sailThreshold = 200;
        warpThreshold = 80000f;
        maxSailSpeed = 300;
    }

    public void Free()
    {
        navigating = false;
        naviAstroId = 0;
        naviTarget = VectorLF3.zero;
        useFly = false;
        useSail = false;
        useWarp = false;
        stage = ENaviStage.None;

        flyThreshold = FLY_OFF;
        sailThreshold = SAIL_OFF;
        warpThreshold = WARP_OFF;
        maxSailSpeed = 0;

        onArrive = null;
    }

    public void Export(System.IO.BinaryWriter w)
    {
        // A leading int 0 is written ahead of the fields, and Import reads and discards it. The
        // field order must match Import one for one.
        w.Write(0);
        w.Write(navigating);
        w.Write(naviAstroId);
        w.Write(naviTarget.x);
        w.Write(naviTarget.y);
        w.Write(naviTarget.z);
        w.Write(useFly);
        w.Write(useSail);
        w.Write(useWarp);
        w.Write((int)stage);
        w.Write(flyThreshold);
        w.Write(sailThreshold);
        w.Write(warpThreshold);
        w.Write(maxSailSpeed);
    }

    public void Import(System.IO.BinaryReader r)
    {
        // Fields must be read in Export's exact order and types.
        r.ReadInt32();
        navigating = r.ReadBoolean();
        naviAstroId = r.ReadInt32();
        naviTarget.x = r.ReadDouble();
        naviTarget.y = r.ReadDouble();
        naviTarget.z = r.ReadDouble();
        useFly = r.ReadBoolean();
        useSail = r.ReadBoolean();
        useWarp = r.ReadBoolean();
        stage = (ENaviStage)r.ReadInt32();
        flyThreshold = r.ReadDouble(); // 50
        sailThreshold = r.ReadDouble(); // 200
        warpThreshold = r.ReadDouble(); // 80000
        maxSailSpeed = r.ReadDouble();
    }

    public void OnThresholdChange()
    {
        // Re-plans the modes for the current task with the same rules as Navigate. It leaves stage
        // and navigating untouched.
        int startPlanet = player.planetId;
        int endPlanet = naviAstroId;
        // Different astro: fly and sail are always on, and warp only beyond warpThreshold in
        // straight distance.
        if (startPlanet != endPlanet)
        {
            useFly = true;
            useSail = true;
            useWarp = absoluteDistToTarget > warpThreshold;
        }
        else if (startPlanet == 0)
        {
            // Reached only when both ids are 0, meaning the player is in space with a
            // universe-coordinate target; the same rule applies as between astros.
            useFly = true;
            useSail = true;
            useWarp = absoluteDistToTarget > warpThreshold;
        }
        else
        {
            // Same planet: arc distance over the surface at the astro's radius. With radius 200
            // and a target a quarter turn away, dist is about 314, above both 50 and 200, so fly
            // and sail are both used; warp never is.
            double dist = SphericalDistance((VectorLF3)player.position, naviTarget, galaxy.astroPoses[endPlanet].uRadius, false);
            useFly = dist > flyThreshold;
            useSail = dist > sailThreshold;
            useWarp = false;
        }
    }

    public void Navigate(int astroId, VectorLF3 ofs)
    {
        // The task is stored before the hasTask check, so Navigate(0, zero) only clears the target
        // and starts nothing.
        naviAstroId = astroId;
        naviTarget = ofs;
        if (hasTask)
        {
            useFly = false;
            useSail = false;
            useWarp = false;
            stage = ENaviStage.None;

            int startPlanet = player.planetId;
            int endPlanet = naviAstroId;
            if (startPlanet != endPlanet)
            {
                useFly = true;
                useSail = true;
                useWarp = absoluteDistToTarget > warpThreshold;
            }
            else if (startPlanet == 0)
            {
                useFly = true;
                useSail = true;
                useWarp = absoluteDistToTarget > warpThreshold;
            }
            else
            {
                double dist = SphericalDistance((VectorLF3)player.position, naviTarget, galaxy.astroPoses[endPlanet].uRadius, false);
                useFly = dist > flyThreshold;
                useSail = dist > sailThreshold;
                useWarp = false;
            }

            // navigating is set only after the modes are chosen; the log line records the task and
            // those modes.
            navigating = true;
            Debug.Log(string.Format("navi start: [{0}]-[{1:0.00}, {2:0.00}, {3:0.00}] fly:{4} sail:{5} warp:{6}", naviAstroId, naviTarget.x, naviTarget.y, naviTarget.z, useFly, useSail, useWarp));
        }
    }

    public void Arrive()
    {
        // Navigation stops even with no task. The task, flags and stage are cleared before
        // onArrive runs, so handlers see an idle navigator and may start a new task.
        navigating = false;
        if (hasTask)
        {
            naviTarget = VectorLF3.zero;
            naviAstroId = 0;
            useFly = false;
            useSail = false;
            useWarp = false;
            stage = ENaviStage.None;
            Debug.Log("navi arrived");
            if (onArrive != null) onArrive();
        }
    }

    public void Abort()
    {
        // Same clearing as Arrive, but onArrive is not raised.
        navigating = false;
        if (hasTask)
        {
            naviTarget = VectorLF3.zero;
            naviAstroId = 0;
            useFly = false;
            useSail = false;
            useWarp = false;
            stage = ENaviStage.None;
            Debug.Log("navi abort");
        }
    }

    public void Pause()
    {
        // Pause and Resume keep the target and flags and only toggle navigating; both do nothing
        // when idle.
        if (hasTask)
        {
            navigating = false;
            Debug.Log("navi pause");
        }
    }

    public void Resume()
    {
        if (hasTask)
        {
            navigating = true;
            Debug.Log("navi resume");
        }
    }

    public void GameTick(long time)
    {
        // Fly never needs more distance than sail: with sail 200 and fly 300, fly becomes 200.
        if (flyThreshold > sailThreshold)
        {
            flyThreshold = sailThreshold;
        }
        if (navigating)
        {
            // Clears navigating when the task is gone, but the rest of this tick still sets the
            // stage and tests arrival.
            if (!hasTask) navigating = false;
            int startPlanet = player.planetId;
            int endPlanet = naviAstroId;
            // Stage comes from the player's astro: 0 means in space, another astro means leaving
            // it, and the target astro means approaching.
            if (startPlanet == 0) stage = ENaviStage.Space;
            else if (startPlanet != endPlanet) stage = ENaviStage.Departure;
            else stage = ENaviStage.Approaching;

            if (DetermineArrive()) Arrive();
        }
    }

    /// <summary>
    /// Arc length on a sphere of the given radius between the directions of a and b, both measured
    /// from the sphere's centre. Perpendicular vectors with radius 200 give π/2 × 200 ≈ 314.2; ext
    /// takes the long way round, ≈ 942.5.
    /// </summary>
    public static double SphericalDistance(VectorLF3 a, VectorLF3 b, double radius, bool ext)
    {
        VectorLF3 an = a.normalized;
        VectorLF3 bn = b.normalized;
        double f = an.x * bn.x + an.y * bn.y + an.z * bn.z;
        double angle = Math.Acos(f);
        if (ext) angle = 2 * Math.PI - angle;
        return angle * radius;
    }

    public bool DetermineArrive()
    {
        int startPlanet = player.planetId;
        int endPlanet = naviAstroId;
        // By default arriveFactor is the universe distance; each branch below replaces it with the
        // distance it tests.
        arriveFactor = (float)absoluteDistToTarget;
        if (startPlanet == endPlanet)
        {
            if (endPlanet == 0)
            {
                // Both in space: arrival is within 20 units of the universe target.
                double dist = (player.uPosition - naviTarget).magnitude;
                arriveFactor = (float)dist;
                float range = 20f;
                if (dist < range) return true;
            }
            else
            {
                float radius = galaxy.astroPoses[startPlanet].uRadius;
                Vector3 startPoint = Vector3.zero;
                Vector3 endPoint = Vector3.zero;
                float range = 0;
                // An offset longer than 1 is a surface point: both positions are projected onto
                // the sphere of uRadius and must be within 3 units, so altitude is ignored. A
                // near-zero offset stands for the planet itself, and arrival is anywhere within
                // 200 above the radius; radius 200 means |position| under 400.
                if (naviTarget.sqrMagnitude > 1.0)
                {
                    startPoint = player.position.normalized * radius;
                    endPoint = naviTarget.normalized * radius;
                    range = 3f;
                }
                else
                {
                    startPoint = player.position;
                    endPoint = Vector3.zero;
                    range = radius + 200f;
                }
                float dist = (startPoint - endPoint).magnitude;
                arriveFactor = dist;
                if (dist < range) return true;
            }
        }
        else if (startPlanet == 0 && endPlanet % 100 == 0)
        {
            // In space, heading for an astro whose id is a multiple of 100: the offset is added to
            // its position without rotation. Arrival is within 40 of that point, or within radius
            // + 400 when no offset is set. Every other case, such as still standing on another
            // astro, returns false.
            float radius = galaxy.astroPoses[endPlanet].uRadius;
            VectorLF3 startPoint = player.uPosition;
            VectorLF3 endPoint = galaxy.astroPoses[endPlanet].uPos + naviTarget;

            float range = 0;
            if (naviTarget.sqrMagnitude > 1.0) range = 40;
            else range = radius + 400f;

            double dist = (startPoint - endPoint).magnitude;
            arriveFactor = (float)dist;

            if (dist < range) return true;
        }
        return false;
    }

    public void DetermineLowVelocity(float speedWanted, float turningRatio, ref Vector3 vel, ref bool fly)
    {
        // Both points are projected onto the planet's real radius. The heading is the chord with
        // its up component removed by two cross products, which gives the tangent at the player
        // pointing toward the target.
        float planetRadius = player.planetData.realRadius;
        Vector3 startPoint = player.position.normalized * planetRadius;
        Vector3 endPoint = naviTarget.normalized * planetRadius;
        Vector3 up0 = startPoint.normalized;
        Vector3 forward0 = endPoint - startPoint;
        float dist = forward0.magnitude;
        Vector3 right0 = Vector3.Cross(up0, forward0).normalized;
        forward0 = Vector3.Cross(right0, up0).normalized;
        // Turns the current velocity toward that heading at speedWanted by turningRatio per call;
        // 0 keeps the velocity and 1 snaps to the heading.
        vel = Vector3.Slerp(vel, forward0 * speedWanted, turningRatio);
        // fly is only ever set true here. When the chord is 20 or less, or fly is not permitted,
        // the caller's value stands.
        if (useFlyFinally && dist > FLY_MIN)
        {
            fly = true;
        }
    }

    public void DetermineHighVelocity(float speedWanted, float turningRatio, ref Vector3 vel, float dt)
    {
        float planetRadius = player.planetData.realRadius;
        Vector3 startPoint = player.position;
        // Uses unprojected local positions, so the heading is the tangent toward the target at the
        // player's actual height.
        Vector3 endPoint = naviTarget; // not naviUTarget
        Vector3 up0 = startPoint.normalized;
        Vector3 forward0 = endPoint - startPoint;
        float dist = forward0.magnitude;
        Vector3 right0 = Vector3.Cross(up0, forward0).normalized;
        forward0 = Vector3.Cross(right0, up0).normalized;
        vel = Vector3.Slerp(vel, forward0 * speedWanted, turningRatio);

        // Braking: s is the seconds left at speedWanted, from arriveFactor. Full speed holds while
        // s ≥ 0.66. For example, arriveFactor 20 at speed 40 gives s 0.5, q 0.76 and a target
        // speed of 30.4, which is approached by at most 6 × speedWanted × dt per call.
        float s = arriveFactor / speedWanted;
        float q = Mathf.Clamp01(s * 1.5f + 0.01f);
        turningRatio = turningRatio + (0.5f - turningRatio) * Mathf.Pow(1f - q, 2f);
        vel = Vector3.MoveTowards(vel, vel.normalized * (q * speedWanted), dt * 6f * speedWanted);
    }

    public void DetermineHighOperation(float speedWanted, ref bool lift, ref bool drop)
    {
        float planetRadius = player.planetData.realRadius;
        // Requests lift when sail is permitted and the surface arc exceeds SAIL_MIN (80). Requests
        // drop when arriveFactor is under two seconds of travel at speedWanted, e.g. under 60 at
        // speed 30. Both flags are only ever set true.
        double dist = SphericalDistance((VectorLF3)player.position, naviTarget, planetRadius, false);
        float f1 = arriveFactor / speedWanted;
        if (useSailFinally && dist > SAIL_MIN)
        {
            lift = true;
        }
        if (f1 < 2)
        {
            drop = true;
        }
    }

    public void DetermineSailVelocity()
    {
        PlanetData primary = gameData.localPlanet;
        StarData sol = gameData.localStar;
        // Steering works in the frame of the player's current astro. cposl is the player's
        // position rotated into that frame, and fakeVel is the local target offset, not a
        // velocity.
        int astroId = player.planetId;
        VectorLF3 uPos = galaxy.astroPoses[astroId].uPos;
        Quaternion uRot = galaxy.astroPoses[astroId].uRot;
        float planetRadius = galaxy.astroPoses[astroId].uRadius;
        VectorLF3 cpos = player.uPosition;
        VectorLF3 upos = naviUTarget;
        VectorLF3 cposl = Maths.QInvRotateLF(uRot, cpos - uPos);
        VectorLF3 fakeVel = naviTarget;
        VectorLF3 primaryPos = VectorLF3.zero;
        VectorLF3 primaryVel = VectorLF3.zero;
        VectorLF3 primaryFinal = VectorLF3.zero;
        double dist0 = 1000;
        double primaryFactor = 0;
        if (primary != null)
        {
            VectorLF3 primaryDelta = player.uPosition - uPos;
            double dist = primaryDelta.magnitude;
            // dist0 is the altitude above the local planet (1000 when there is none). Near the
            // ground, velocity is judged relative to the planet's moving surface: primaryFactor is
            // 1 up to altitude 150, 0.5 at 375 and 0 from 600. It scales the surface velocity that
            // is removed here and added back at the end.
            dist0 = dist - primary.realRadius;
            primaryPos = Maths.QInvRotateLF(uRot, primaryDelta);
            primaryVel = primary.GetUniversalVelocityAtLocalPoint(GameMain.gameTime, primaryPos);
            primaryFactor = Maths.Clamp01((600 - dist0) / 450);
            primaryFinal = primaryVel * primaryFactor;
        }

        VectorLF3 vpos = player.uVelocity - primaryFinal;
        VectorLF3 vposl = Maths.QInvRotateLF(uRot, vpos);
        double speed = vpos.magnitude;

        // status machine
        if (stage == ENaviStage.Departure) stage = ENaviStage.OriginOrbit;
        else if (stage == ENaviStage.Approaching) stage = ENaviStage.DestOrbit;

        // departure, acceleration and space stages: head for the target as the sail input does
        if (stage == ENaviStage.OriginOrbit || stage == ENaviStage.AccOrbit || stage == ENaviStage.Space)
        {
            // Wanted speed grows with distance and is capped: 1000 away gives 0.2 × 1000 + 50 =
            // 250, while 5000 away would give 1050 and is capped at maxSailSpeed. Each call turns
            // velocity only 2% of the way, and the change passes through UseSailEnergy, which may
            // alter it, before it is applied.
            VectorLF3 toTarget = upos - cpos;
            VectorLF3 velWanted = toTarget.normalized * Math.Min(maxSailSpeed, toTarget.magnitude * 0.2 + 50);
            VectorLF3 dvel = (VectorLF3)Vector3.Slerp((Vector3)vpos, (Vector3)velWanted, 0.02f) - vpos;
            player.controller.actionSail.UseSailEnergy(ref dvel, 0.6);
            player.uVelocity += dvel;
            player.controller.actionSail.input_aff_1 = 1.0;
        }
        // approaching stage:
        else if (stage == ENaviStage.DestOrbit)
        {
            // right is the local radial up; tangDirH is the horizontal direction to the target.
            // velHVpri is the horizontal part of the current velocity, and its length dir1 is the
            // horizontal speed.
            VectorLF3 right = cposl.normalized;
            VectorLF3 tangDirS = fakeVel - cposl;
            VectorLF3 tangDirH = Maths.HorzVector(tangDirS, right);
            VectorLF3 velHVpri, velVVpri;

            VectorLF3 comp = vposl;
            
            Maths.HorzVertVector(comp, right, out velHVpri, out velVVpri);
            double dir1 = velHVpri.magnitude;
            double dir2 = VectorLF3.AngleDEG(tangDirS, comp);
            double sphericalDist = 0;
            // When the velocity points more than 120° away from the target, the horizontal
            // direction is reversed and the angle folded, so 150° becomes 30°.
            if (dir2 > 120)
            {
                tangDirH = -tangDirH;
                dir2 = 180 - dir2;

                sphericalDist = SphericalDistance(cposl, fakeVel, planetRadius, false);
            }
            else
            {
                sphericalDist = SphericalDistance(cposl, fakeVel, planetRadius, false);
            }

            // Blend rate per call: 0.16 within 10°, 0.02 at 80°.
            double tangLerpFactor = 1.6 / Math.Max(10, dir2);

            // Target altitude is 60, or 25 once within SAIL_MIN of the target along the surface.
            // The radial term is 2 × (target − altitude), so at altitude 100 it pushes down at 80.
            double vspeed = 60;
            if (sphericalDist < SAIL_MIN)
            {
                vspeed = 25;
            }
            VectorLF3 velHC = (tangDirH.normalized * dir1 + right * (2.0 * (vspeed - dist0)));
            
            comp = (VectorLF3)Vector3.Slerp((Vector3)comp, (Vector3)velHC, (float)tangLerpFactor);

            // Seconds left at the current horizontal speed. Under 1 second the velocity is cut by
            // 1.2% per call; a zero horizontal speed gives infinity and no cut.
            double timeLeft = sphericalDist / dir1;
            if (timeLeft < 1)
            {
                VectorLF3 tangTimeFacVec = comp * 0.012;
                comp -= tangTimeFacVec;
            }
            
            vposl = comp;
            // Rotates back to universe axes and adds the surface velocity that was removed
            // earlier. Stages matched by neither branch leave uVelocity unchanged.
            vpos = Maths.QRotateLF(uRot, vposl);
            player.uVelocity = vpos + primaryFinal;
        }
    }
}
