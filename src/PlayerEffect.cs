/*
 * Drives the player's cosmetic effects each frame from the controller's velocity and the player's
 * movement state: back engine particles and their flame length, atmosphere trails on the hands,
 * and a mining torch. Start spawns separate sail and warp effect objects from the built-in prefabs
 * and gives them the player, its sail action and the global game data. OnDestroy destroys those
 * two objects, so they go away together with this component.
 */
using System;
using UnityEngine;

public class PlayerEffect : MonoBehaviour
{
    public Player player;
    /// <summary>
    /// Horizontal part of the controller velocity, recomputed in every Update; horzSpeed is its
    /// length and vertSpeed the signed speed along transform.up.
    /// </summary>
    private Vector3 horzVel = Vector3.zero;
    private float horzSpeed = 0f;
    private float vertSpeed = 0f;
    [SerializeField] private PlayerAnimator animator;
    [SerializeField] private ParticleSystem[] backEngineEffect;
    [SerializeField] private ParticleSystemRenderer[] backEngineFlameRenderer;
    [SerializeField] private TrailRenderer[] handAtmosTrails;
    [SerializeField] private VFSailEffect sailEffect;
    [SerializeField] private VFWarpEffect warpEffect;
    [SerializeField] private ParticleSystem torchEffect;

    private void Start()
    {
        // Any sail or warp effect assigned in the inspector is replaced here by a fresh instance
        // of the built-in prefab.
        sailEffect = UnityEngine.Object.Instantiate<VFSailEffect>(Configs.builtin.sailEffectPrefab);
        sailEffect.gameObject.name = "Space Sail Effect";
        sailEffect.player = player;
        sailEffect.actionSail = player.controller.actionSail;
        sailEffect.gameData = GameMain.data;
        sailEffect.univsim = GameMain.universeSimulator;
        warpEffect = UnityEngine.Object.Instantiate<VFWarpEffect>(Configs.builtin.warpEffectPrefab);
        warpEffect.gameObject.name = "Space Warp Effect";
        warpEffect.player = player;
        warpEffect.actionSail = player.controller.actionSail;
        warpEffect.gameData = GameMain.data;
        warpEffect.univsim = GameMain.universeSimulator;
        warpEffect.galaxy = GameMain.galaxy;
    }

    private void Update()
    {
        PlayerController c = player.controller;
        // Splits velocity against the local up: velocity (3,4,0) with up (0,1,0) gives vertSpeed
        // 4, horzVel (3,0,0) and horzSpeed 3. vertSpeed is negative when falling, and the flame
        // length below uses the larger of the two signed values.
        vertSpeed = Vector3.Dot(transform.up, c.velocity);
        horzVel = c.velocity - vertSpeed * transform.up;
        horzSpeed = horzVel.magnitude;

        #region translate to particles
        // Engines run while the state is above Walk or a jump cooldown is active; the tick check
        // keeps them off for the first five game ticks.
        if ((player.movementState > EMovementState.Walk || c.actionWalk.jumpCoolTime > 0) && GameMain.gameTick > 5)
        {
            for (int i = 0; i < backEngineEffect.Length; i++)
            {
                ParticleSystem effect = backEngineEffect[i];
                if (!effect.isPlaying) effect.Play();
            }
            for (int i = 0; i < backEngineFlameRenderer.Length; i++)
            {
                ParticleSystemRenderer psRenderer = backEngineFlameRenderer[i];
                if (player.movementState == EMovementState.Walk)
                {
                    // The walking flame reaches full length at speed 25: speed 12.5 gives t 0.5
                    // and a length scale of -5.75. Mathf.Lerp clamps t, so faster speeds stay at
                    // -8.
                    psRenderer.lengthScale = Mathf.Lerp(-3.5f, -8f, Mathf.Max(horzSpeed, vertSpeed) * 0.04f);
                }
                else if(player.movementState == EMovementState.Drift)
                {
                    psRenderer.lengthScale = -3.5f;
                }
                else if (player.movementState == EMovementState.Fly)
                {
                    // Flying stretches the flame to -10 by speed 33.3 (0.03 per unit); speed 20
                    // gives -3.5 + (-6.5 × 0.6) = -7.4.
                    psRenderer.lengthScale = Mathf.Lerp(-3.5f, -10f, Mathf.Max(horzSpeed, vertSpeed) * 0.03f);
                }
                else
                {
                    psRenderer.lengthScale = Mathf.Lerp(-3.5f, -10f, Mathf.Max(horzSpeed, vertSpeed) * 0.03f);
                }
            }
        }
        else
        {
            for (int i = 0; i < backEngineEffect.Length; i++)
            {
                ParticleSystem effect = backEngineEffect[i];
                if (effect.isPlaying) effect.Stop();
            }
        }

        for (int i = 0; i < handAtmosTrails.Length; i++)
        {
            TrailRenderer trail = handAtmosTrails[i];
            if (player.movementState >= EMovementState.Fly && player.planetData != null)
            {
                // Altitude is the distance from the world origin minus the planet's real radius.
                float altitude = player.position.magnitude - player.planetData.realRadius;
                float intens = 0.2f;
                // The atmosphere factor is 1 up to altitude 50 and fades to 0 at 100: altitude 75
                // gives 0.5, so the trail multiplier becomes 0.2 × 0.5 = 0.1.
                float atmos = Mathf.Clamp01((100f - altitude) * 0.02f);
                trail.material.SetFloat("_Multiplier", intens * atmos);
            }
            else
            {
                // When walking, drifting or away from a planet, the trails are hidden by zeroing
                // the multiplier rather than by disabling the renderer.
                trail.material.SetFloat("_Multiplier", 0f);
            }
        }
 
        #endregion

        // The torch follows the mining animation weight and runs only while that weight is
        // essentially full.
        if (animator.miningWeight > 0.99f)
        {
            if (!torchEffect.isPlaying) torchEffect.Play();
        }
        else
        {
            if (torchEffect.isPlaying) torchEffect.Stop();
        }
    }

    private void OnDestroy()
    {
        // Unity's null check also treats already destroyed objects as null, so an effect that was
        // removed elsewhere is skipped here.
        if (sailEffect != null)
        {
            UnityEngine.Object.Destroy(sailEffect.gameObject);
            sailEffect = null;
        }
        if (warpEffect != null)
        {
            UnityEngine.Object.Destroy(warpEffect.gameObject);
            warpEffect = null;
        }
    }
}
