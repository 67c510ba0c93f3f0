/*
 * Plays footstep sounds and foot particles in LateUpdate while the player runs on the ground. The
 * run animation's normalized time is split into two steps per loop, which alternate between left
 * and right. Each new step casts a short ray down from that foot to find terrain and water, then
 * chooses a sound from the surface value and tints dust or water particles from the planet's
 * ambient settings. On reformed terrain, which is checked through the local planet's platform
 * system, the sound is swapped and the particles are skipped.
 */
using System.Linq;
using UnityEngine;

public class PlayerFootsteps : MonoBehaviour
{
    private Player player;
    public PlayerAnimator animator;
    public ParticleSystem lFootEffect;
    public ParticleSystem rFootEffect;
    public ParticleSystem[] lSmokes;
    public ParticleSystem[] rSmokes;
    public ParticleSystem[] lWaters;
    public ParticleSystem[] rWaters;
    public ParticleSystem[] smallSmokes; // 0.8
    public ParticleSystem[] largeSmokes; // 1.2
    public string[] solidSoundEvents;
    public string waterSoundEvents;
    /// <summary>
    /// Index of the last step that fired. Each step triggers once, even though LateUpdate runs
    /// every frame.
    /// </summary>
    private int lastTriggeredFoot;

    private void Start()
    {
        // The player is taken from the animator, so the animator field must be set before Start.
        player = animator.player;
    }

    private void LateUpdate()
    {
        AnimationState runFast = animator.runFast;
        AnimationState runSlow = animator.runSlow;
        // Loudness is the squared sum of the two run weights, capped at 1. Weights 0.3 and 0.2
        // give 0.25, which is enough for sound (over 0.15) but not for particles, which need over
        // 0.5.
        float vol = Mathf.Min(1f, Mathf.Pow(runSlow.weight + runFast.weight, 2f));
        bool footSoundReady = (runFast.enabled || runSlow.enabled) && vol > 0.15f && player.movementState == EMovementState.Walk && GameMain.gameTick > 10;
        if (footSoundReady && player.controller.actionWalk.isGrounded)
        {
            float normalizedTime = runFast.normalizedTime;
            // Two steps per animation loop, shifted back by 0.02. Normalized time 1.26 gives iter
            // 2.50, which is step 2; that step is even, so it uses the left foot, and its phase
            // within the step is 0.50.
            float iter = normalizedTime * 2f - 0.02f;
            int int_iter = Mathf.FloorToInt(iter);
            bool foot = int_iter % 2 == 0;
            float inst_iter = iter - int_iter;
            if (lastTriggeredFoot != int_iter)
            {
                lastTriggeredFoot = int_iter;
                Vector3 raypos = (foot ? lFootEffect : rFootEffect).transform.position;
                // Up is the direction from the world origin to the foot. The ray starts one unit
                // above the foot and, with length 2, reaches one unit below it.
                Vector3 up = raypos.normalized;
                raypos = raypos + up;
                Ray ray = new Ray(raypos, -up);
                // 100 marks "no hit" for both distances and lies well beyond every range tested
                // below.
                float maxDistance = 100f;
                float mDistance = 100f;
                // -1 means no terrain was hit; otherwise the surface value comes from the hit's
                // secondary UV coordinate.
                float biomoInfo = -1f;
                RaycastHit hit;
                RaycastHit hit2;

                if (Physics.Raycast(ray, out hit, 2f, 512, QueryTriggerInteraction.Collide)) // for terrain only (umask ground)
                {
                    maxDistance = hit.distance;
                    biomoInfo = hit.textureCoord2.x;
                }
                if (Physics.Raycast(ray, out hit2, 2f, 16, QueryTriggerInteraction.Collide)) // for water only
                {
                    // Water counts as closer only when its hit distance plus 0.1 is below the
                    // terrain distance, so water level with the ground is treated as ground.
                    mDistance = hit2.distance + 0.1f;
                }
                // Sound plays only early in a step (phase under 0.3) and only with ground within
                // 0.8 below the foot, since the ray starts one unit above it.
                if (inst_iter < 0.3f && maxDistance < 1.8f)
                {
                    if (lastTriggeredFoot > 0 || int_iter < 2)
                    {
                        PlayFootstepSound(vol, biomoInfo, (mDistance < maxDistance));
                    }
                }
                if (inst_iter < 0.5f && vol > 0.5f)
                {
                    // Because both rays are capped at 2, this passes whenever either ray hit
                    // anything.
                    if (maxDistance < 3f || mDistance < 3f)
                    {
                        PlayFootstepEffect(foot, biomoInfo, (mDistance < maxDistance));
                    }
                }
            }
        }
    }

    public void PlayFootstepSound(float vol, float biomo, bool water)
    {
        AmbientDesc aDesc = player.planetData.ambientDesc;
        Color color = Color.clear;
        string sound = string.Empty;
        try
        {
            if (!water)
            {
                // The surface value picks one of three planet sounds: up to 0.8 the first, up to
                // 1.8 the second, above that the third. The -1 from a missed terrain ray falls
                // into the first.
                if (biomo <= 0.8) sound = solidSoundEvents[aDesc.biomoSound0];
                else if (biomo <= 1.8) sound = solidSoundEvents[aDesc.biomoSound1];
                else sound = solidSoundEvents[aDesc.biomoSound2];
                // Reformed ground always uses the fourth solid sound, whatever the surface value.
                if (CheckPlayerInReform()) sound = solidSoundEvents[3];
            }
            else
            {
                sound = waterSoundEvents;
            }
        }
        catch { sound = string.Empty; }
        // Any failure above, such as a sound index outside solidSoundEvents, leaves an empty name.
        // The audio object is still created and played on this transform at the step volume.
        VFAudio vFAudio = VFAudio.Create(sound, transform, Vector3.zero, false);
        vFAudio.volumeMultiplier = vol;
        vFAudio.Play();
    }

    public void PlayFootstepEffect(bool lr, float biomo, bool water)
    {
        // No particles are played at all on reformed terrain.
        if (CheckPlayerInReform()) return;

        var waters = lr ? lWaters : rWaters;
        var smokes = lr ? lSmokes : rSmokes;
        var efct = lr ? lFootEffect : rFootEffect;

        AmbientDesc desc = player.planetData.ambientDesc;

        Color biomoDustColor = Color.clear;
        float biomoDustStrength = 1f;

        if (!water)
        {
            // Dust colour and strength are blended between the planet's three settings by surface
            // value; 1.5 gives the halfway mix of sets 1 and 2. On water both stay at clear and 1.
            if (biomo <= 0) { biomoDustColor = desc.biomoDustColor0; biomoDustStrength = desc.biomoDustStrength0; }
            else if (biomo <= 1) { biomoDustColor = Color.Lerp(desc.biomoDustColor0, desc.biomoDustColor1, biomo); biomoDustStrength = Mathf.Lerp(desc.biomoDustStrength0, desc.biomoDustStrength1, biomo); }
            else if (biomo <= 2) { biomoDustColor = Color.Lerp(desc.biomoDustColor1, desc.biomoDustColor2, biomo - 1f); biomoDustStrength = Mathf.Lerp(desc.biomoDustStrength1, desc.biomoDustStrength2, biomo - 1f); }
            else { biomoDustColor = desc.biomoDustColor2; biomoDustStrength = desc.biomoDustStrength2; }
        }

        // Nothing plays when the terrain ray missed (-1) and no water was found.
        if (biomo >= 0 || water)
        {
            foreach (ParticleSystem system in waters)
            {
                var main = system.main;
                // Water droplets are visible only on water; on ground they are made transparent
                // rather than stopped.
                main.startColor = water ? Color.white : Color.clear;
            }
            foreach (ParticleSystem system in smokes)
            {
                var main = system.main;
                main.startColor = biomoDustColor;
            }
            foreach (ParticleSystem system in smallSmokes)
            {
                var main = system.main;
                // Strength scales the smoke. At strength 1 the small puffs last 1.0 s at size 1.3,
                // and the large ones last 1.2 s at size 4.6.
                main.startLifetime = 0.8f + 0.2f * biomoDustStrength;
                main.startSize = 1.1f + 0.2f * biomoDustStrength;
            }
            foreach (ParticleSystem system in largeSmokes)
            {
                var main = system.main;
                main.startLifetime = 1.2f * biomoDustStrength;
                main.startSize = 2.2f + 2.4f * biomoDustStrength;
            }
            // Only the chosen foot's effect is played; the array systems above only receive new
            // settings.
            efct.Play();
        }
    }

    public bool CheckPlayerInReform()
    {
        // Returns true only when a local planet with a factory and reform data exists and the
        // reform type at the player's position counts as terrain mapping. A position outside the
        // reform grid (index -1) tests type 0.
        PlanetData planet = GameMain.localPlanet;
        bool result = false;
        if (planet != null)
        {
            PlanetFactory factory = planet.factory;
            if (factory != null)
            {
                PlatformSystem platformSystem = factory.platformSystem;
                if (platformSystem.reformData != null)
                {
                    int index = platformSystem.GetReformIndexForPosition(player.position);
                    int type = 0;
                    if (index > -1) type = platformSystem.GetReformType(index);
                    result = platformSystem.IsTerrainMapping(type);
                }
                else result = false;
            }
        }
        return result;
    }
}
