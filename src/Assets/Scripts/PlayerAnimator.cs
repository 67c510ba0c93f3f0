/*
 * Blends legacy Animation states for the player model every frame. It reads horizontal speed,
 * turning, movement state, sailing and mining from the player and controller. States sit on layers
 * 0 to 4: idle, then run, drift, fly or sail, and mining. Each layer's weight is eased toward a
 * target computed from the player's state. Start copies the listed materials for this player and
 * swaps them onto the child renderers. Update then feeds these copies the player's position and an
 * emission color that reflects core energy. Refresh runs the same update on demand.
 */
using UnityEngine;

public class PlayerAnimator : MonoBehaviour
{
    public Player player;
    public Rigidbody rigid;
    public Animation anim;
    public Material[] materials;
    public Color normalEnergyColor;
    public Color lackEnergyColor;
    /// <summary>
    /// Maps horizontal speed to the speed at which a run clip plays at rate 1. Between the keys, 6
    /// maps to 5.4 and 16 maps to 10.
    /// </summary>
    public AnimationCurve normalizedRunSpeedCurve = AnimationCurve.Linear(6f, 5.4f, 16f, 10f);
    /// <summary>
    /// Share of the run weight given to runSlow. It is 1 at speed 6 and 0 at speed 16, and runFast
    /// receives the rest.
    /// </summary>
    public AnimationCurve runSlowWeightCurve = AnimationCurve.Linear(6f, 1f, 16f, 0f);
    private Material[] inst_materials;

    public AnimationState idle { get; private set; }
    public AnimationState runSlow { get; private set; }
    public AnimationState runFast { get; private set; }
    public AnimationState drift { get; private set; }
    public AnimationState driftF { get; private set; }
    public AnimationState driftL { get; private set; }
    public AnimationState driftR { get; private set; }
    public AnimationState fly { get; private set; }
    public AnimationState sail { get; private set; }
    public AnimationState mining0 { get; private set; }

    private float runWeight;
    private float driftWeight;
    private float driftWeightTarget;
    private float flyWeight;
    private float flyWeightTarget;
    private float sailWeight;
    private float sailWeightTarget;
    public float horzSpeed;
    private float centerWeight;
    private float forwardWeight;
    private float leftWeight;
    private float rightWeight;
    public float turningAngle;
    public float miningWeight;

    private void Start()
    {
        idle = anim["idle"];
        runSlow = anim["run-slow"];
        runFast = anim["run-fast"];
        drift = anim["drift"];
        driftF = anim["drift-f"];
        driftL = anim["drift-l"];
        driftR = anim["drift-r"];
        fly = anim["fly"];
        sail = anim["sail"];
        mining0 = anim["mining-0"];

        idle.layer = 0;
        runSlow.layer = 1;
        runFast.layer = 1;
        drift.layer = 2;
        driftF.layer = 2;
        driftL.layer = 2;
        driftR.layer = 2;
        fly.layer = 3;
        sail.layer = 3;
        mining0.layer = 4;

        idle.weight = 1f;
        runSlow.weight = 0f;
        runFast.weight = 0f;
        drift.weight = 0f;
        fly.weight = 0f;
        sail.weight = 0f;
        mining0.weight = 0f;

        mining0.speed = 0.8f;

        // Every renderer that uses one of the listed shared materials gets this player's copy
        // instead. Later SetVector and SetColor calls therefore change only these copies.
        inst_materials = new Material[materials.Length];
        for (int i = 0; i < materials.Length; ++i)
        {
            inst_materials[i] = UnityEngine.Object.Instantiate(materials[i]);
        }
        Renderer[] mats = GetComponentsInChildren<Renderer>(true);
        foreach (Renderer mat in mats)
        {
            for (int i = 0; i < materials.Length; ++i)
            {
                if (mat.sharedMaterial == materials[i])
                {
                    mat.sharedMaterial = inst_materials[i];
                }
            }
        }
    }

    public void Refresh()
    {
        if (isActiveAndEnabled)
        {
            Update();
        }
    }

    private void Update()
    {
        if (GameMain.isPaused || GameMain.isFullscreenPaused)
        {
            // While paused, only the run clips are frozen. All other weights keep their last
            // values.
            runSlow.speed = 0f;
            runFast.speed = 0f;
            return;
        }

        horzSpeed = player.controller.horzSpeed;
        var runTargetW = horzSpeed > 0.25f ? 1f : 0f;
        // Moves at 5 per second, so a full fade in or out of running takes 0.2 s. On the first two
        // ticks it is forced to 0.
        runWeight = Mathf.MoveTowards(runWeight, runTargetW, Time.deltaTime * 5f);
        if (GameMain.gameTick < 2)
        {
            runWeight = 0f;
        }

        CalculateMoveWeights();
        // Drift clips play in both Drift and Fly states. Fly clips also play while sailing.
        driftWeightTarget = player.movementState == EMovementState.Drift || player.movementState == EMovementState.Fly ? 1f : 0f;
        driftWeight = Lerp.Tween(driftWeight, driftWeightTarget, 10f);

        flyWeightTarget = player.movementState == EMovementState.Fly ? 1f : 0f;
        if (player.sailing)
        {
            flyWeightTarget = 1f;
            sailWeightTarget = 1f;
        }
        else
        {
            sailWeightTarget = 0f;
        }

        // During the first 10 ticks, the fly and sail weights jump straight to their targets
        // instead of easing.
        if (GameMain.gameTick > 10)
        {
            flyWeight = Lerp.Tween(flyWeight, flyWeightTarget, 5f);
            sailWeight = Lerp.Tween(sailWeight, sailWeightTarget, 5f);
        }
        else
        {
            flyWeight = flyWeightTarget;
            sailWeight = sailWeightTarget;
        }

        // Example: horzSpeed 11 gives rw 0.5, so each run clip gets half of runWeight. ns is 7.7,
        // so both clips play at about 1.43 times normal speed, within the clamp of 0.2 to 3.
        var rw = runSlowWeightCurve.Evaluate(horzSpeed);
        runSlow.weight = runWeight * rw;
        runFast.weight = runWeight * (1f - rw);

        runSlow.enabled = runWeight >= 0.01f;
        runFast.enabled = runWeight >= 0.01f;

        var ns = normalizedRunSpeedCurve.Evaluate(horzSpeed);
        runSlow.speed = Mathf.Clamp(horzSpeed / ns, 0.2f, 3f);
        runFast.speed = Mathf.Clamp(horzSpeed / ns, 0.2f, 3f);

        if (runWeight < 0.01f)
        {
            // While not running, the run phase is parked at 0.4 so the next run starts from that
            // point. runFast always copies runSlow's phase, which keeps the two clips in step.
            runSlow.normalizedTime = 0.4f;
        }
        runFast.normalizedTime = runSlow.normalizedTime;

        drift.enabled = driftWeight > 0.01;
        driftF.enabled = driftWeight > 0.01;
        driftL.enabled = driftWeight > 0.01;
        driftR.enabled = driftWeight > 0.01;

        drift.weight = driftWeight * centerWeight;
        driftF.weight = driftWeight * forwardWeight;
        driftL.weight = driftWeight * leftWeight;
        driftR.weight = driftWeight * rightWeight;

        drift.speed = 1f;
        driftF.speed = 1f;
        driftL.speed = 1f;
        driftR.speed = 1f;

        if (!drift.enabled)
        {
            drift.normalizedTime = 0f;
            driftF.normalizedTime = 0f;
            driftL.normalizedTime = 0f;
            driftR.normalizedTime = 0f;
        }

        // Sail takes a sailWeight share of the fly layer and fly keeps the rest, so together they
        // never exceed flyWeight.
        fly.weight = flyWeight * (1f - sailWeight);
        fly.enabled = fly.weight > 0.01;
        fly.speed = 1f;

        sail.weight = flyWeight * sailWeight;
        sail.enabled = sail.weight > 0.01;
        sail.speed = 1f;

        if (!fly.enabled)
        {
            fly.normalizedTime = 0f;
        }
        if (!sail.enabled)
        {
            sail.normalizedTime = 0f;
        }

        foreach (Material mat in inst_materials)
        {
            mat.SetVector("_InitPositionSet", transform.position);
        }

        if (inst_materials.Length > 1)
        {
            Color targetEm = normalEnergyColor;
            // The emission mask is set only on the second material copy. Below 1 energy it is
            // cleared. Below 20% of capacity it pulses between 0.1 and 1.1 times lackEnergyColor.
            double r = player.mecha.coreEnergy / player.mecha.coreEnergyCap;
            if (player.mecha.coreEnergy < 1.0)
            {
                targetEm = Color.clear;
            }
            else if (r < 0.2)
            {
                targetEm = lackEnergyColor * (Mathf.Sin(Time.time * 5f) * 0.5f + 0.6f);
            }
            inst_materials[1].SetColor("_EmissionMask", targetEm);
        }

        float target2 = player.controller.actionMine.miningId > 0 ? 1f : 0f;
        if (miningWeight < target2)
        {
            miningWeight += Time.deltaTime * 4f; //0.25s
            if (miningWeight > target2)
            {
                miningWeight = target2;
            }
        }
        else if (miningWeight > target2)
        {
            miningWeight -= Time.deltaTime * 6f; //0.17s
            if (miningWeight < target2)
            {
                miningWeight = target2;
            }
        }

        mining0.weight = miningWeight;
        mining0.enabled = mining0.weight > 0f;
        if (!mining0.enabled)
        {
            mining0.normalizedTime = 0f;
        }
    }

    /// <summary>
    /// Splits the drift layer into center, forward, left and right weights, which always sum to 1.
    /// Forward is 1 at 0 degrees of turning and 0 at 40 degrees. Left and right start at 20 degrees
    /// and reach full weight at 40. Example: turningAngle 30 gives forward 0.25 and right 0.5,
    /// which normalise to 0.333 and 0.667. Both are then scaled by thr, and center takes what
    /// remains. The sum nw stays above zero for every angle.
    /// </summary>
    private void CalculateMoveWeights()
    {
        // Directional drift reaches full strength at a horizontal speed of 2. At lower speeds,
        // more weight goes to the center clip.
        var thr = Mathf.Clamp01(horzSpeed * 0.5f);
        var turningTarget = player.controller.turning;
        // The angle eases toward a larger turn at rate 4, but relaxes back toward straight at rate
        // 1.
        if (Mathf.Abs(turningTarget) > Mathf.Abs(turningAngle))
        {
            turningAngle = Lerp.Tween(turningAngle, turningTarget, 4f);
        }
        else
        {
            turningAngle = Lerp.Tween(turningAngle, turningTarget, 1f);
        }

        this.forwardWeight = Mathf.Clamp01(1f - (Mathf.Abs(turningAngle) * 0.025f));
        this.leftWeight = Mathf.Clamp01(((-turningAngle) - 20f) * 0.05f);
        this.rightWeight = Mathf.Clamp01((turningAngle - 20f) * 0.05f);

        var nw = forwardWeight + leftWeight + rightWeight;
        this.forwardWeight /= nw;
        this.leftWeight /= nw;
        this.rightWeight /= nw;

        this.forwardWeight *= thr;
        this.leftWeight *= thr;
        this.rightWeight *= thr;

        this.centerWeight = 1f - forwardWeight - leftWeight - rightWeight;
    }
}
