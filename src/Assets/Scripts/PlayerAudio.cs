/*
 * Drives the player's sounds every frame from movement state, height and collisions. It plays
 * landing sounds based on the highest altitude reached while airborne, and vegetation collision
 * sounds with a random cooldown. It also runs a warp loop whose volume follows warpState, drift
 * and fly loops whose volumes depend on the ion layer and altitude, and a mining loop. Start
 * creates the four persistent loops and marks them occupied, and OnDestroy releases them. The
 * build-related methods play one-off sounds at a given target position.
 */
using UnityEngine;
using UnityEngine.Audio;

public class PlayerAudio : MonoBehaviour
{
    public Player player;
    public PlayerController controller;

    private PlayerFootsteps footsteps;

    private VFAudio miningAudio;
    private VFAudio warpingAudio;
    private VFAudio vegeCollideAudio;
    private float vegeCollideColdTime;
    private float maxAltitude;
    private VFAudio driftAudio;
    private VFAudio flyAudio0;
    private VFAudio flyAudio1;
    private VFAudio mining;
    private float flying_thrust_inc = 1.0f;
    private Collider[] overlapResult = new Collider[16];

    void Start()
    {
        controller = player.controller;
        footsteps = GetComponent<PlayerFootsteps>();

        driftAudio = VFAudio.Create("drift", transform, Vector3.zero, false);
        driftAudio.occupied = true;

        flyAudio0 = VFAudio.Create("fly-atmos", transform, Vector3.zero, false);
        flyAudio0.occupied = true;

        flyAudio1 = VFAudio.Create("fly-space", transform, Vector3.zero, false);
        flyAudio1.occupied = true;

        mining = VFAudio.Create("mecha-mining", transform, Vector3.zero, false);
        mining.occupied = true;

        driftAudio.fadeInDuration = 0.3f;
        flyAudio0.fadeInDuration = 0.3f;
        flyAudio1.fadeInDuration = 0.3f;
        mining.fadeInDuration = 0.1f;

        driftAudio.fadeOutDuration = 0.3f;
        flyAudio0.fadeOutDuration = 0.5f;
        flyAudio1.fadeOutDuration = 0.4f;
        mining.fadeOutDuration = 0.1f;

        flying_thrust_inc = 1.0f;
    }

    void OnDestroy()
    {
        if (driftAudio != null)
        {
            driftAudio.occupied = false;
            flyAudio0.occupied = false;
            flyAudio1.occupied = false;
            mining.occupied = false;

            driftAudio.Stop();
            flyAudio0.Stop();
            flyAudio1.Stop();
            mining.Stop();

            driftAudio = null;
            flyAudio0 = null;
            flyAudio1 = null;
            mining = null;
        }
    }

    void Update()
    {
        bool isPlaying = GameMain.isRunning && !GameMain.instance.isMenuDemo;
        bool isGuided = isPlaying && GameMain.data.guideComplete && GameMain.gameTick > 10L;
        PlanetData planet = GameMain.localPlanet;
        PlanetPhysics physics = planet == null ? null : planet.physics;
        PlanetFactory factory = planet == null ? null : planet.factory;

        // Away from a planet, height defaults to 1000, which is also the cap, so the space fly
        // loop is silent.
        float height = 1000f;
        float surfaceIonHeight = 0f;
        float ion_mask = 0f;
        if (planet != null)
        {
            height = player.transform.localPosition.magnitude - planet.realRadius;
            if (height > 1000f) height = 1000f;
            surfaceIonHeight = planet.ionHeight;
            // Equals 1 at 20 or more below the ion height, and 0 at 10 or more above it. Example:
            // with ionHeight 60, a height of 40 gives 1 and a height of 55 gives 0.5.
            ion_mask = Mathf.Clamp01((surfaceIonHeight + 10f - height) / 30f);
            if(player.movementState < EMovementState.Drift)
            {
                // landing sound
                if (controller.actionDrift.inWater)
                {
                    // The water check runs first and resets maxAltitude, so a water landing and a
                    // ground landing never both play in the same frame.
                    if (maxAltitude > 1f && isPlaying && isGuided && planet.waterItemId > 0)
                    {
                        VFAudio landing_water = VFAudio.Create("landing-water", transform, Vector3.zero, false);
                        landing_water.volumeMultiplier = Mathf.Clamp01((((float)maxAltitude) / 5.0f) + 0.5f);
                        landing_water.Play();

                        footsteps.PlayFootstepEffect(lr: true, 0f, true);
                        footsteps.PlayFootstepEffect(lr: false, 0f, true);
                    }
                    maxAltitude = 0;
                }
                if(controller.actionWalk.isGrounded){
                    if (maxAltitude > 3f && isPlaying && GameMain.gameTick > 120L)
                    {
                        VFAudio landing = VFAudio.Create("landing", transform, Vector3.zero, false);
                        // Louder for higher falls. Example: a peak of 10 gives 10/25 + 0.5 = 0.9,
                        // and 12.5 or more gives full volume.
                        landing.volumeMultiplier = Mathf.Clamp01((((float)maxAltitude) / 25.0f) + 0.5f);
                        landing.Play();

                    }
                    maxAltitude = 0;
                }
                else {
                    float dheight = (float)height;
                    if (dheight > maxAltitude) maxAltitude = dheight;
                }
            }
            else
            {
                // While drifting or flying, the peak is held at 15. Touching down afterwards
                // therefore counts as a fall from height 15.
                maxAltitude = 15.0f;
            }

            // colliding sound
            if (controller.velocity.sqrMagnitude > 10f && physics != null)
            {
                int num = Physics.OverlapSphereNonAlloc(transform.localPosition, 1.8f, overlapResult, 1024, QueryTriggerInteraction.Collide);
                for (int i = 0; i < num; ++i)
                {
                    int colliderId = physics.nearColliderLogic.FindColliderId(overlapResult[i]);
                    ColliderData cdata = physics.GetColliderData(colliderId);
                    if (cdata.objType == EObjectType.Vegetable && cdata.objId > 0)
                    {
                        VegeData vdata = factory.vegePool[cdata.objId];
                        VegeProto vproto = LDB.veges.Select(vdata.protoId);
                        if (vproto != null)
                        {
                            int collideAudioID = vproto.CollideAudio;
                            if (collideAudioID > 0 && vegeCollideColdTime <= 0f && isPlaying && isGuided)
                            {
                                VFAudio.Create(collideAudioID, transform, Vector3.zero, true);
                                // The random cooldown of 0.1 to 0.33 s stops a burst of collisions
                                // from stacking sounds.
                                vegeCollideColdTime = Random.value * 0.23f + 0.1f;
                            }
                        }
                    }
                }
            }
        }

        if (player.warpState > 0f && isPlaying)
        {
            // The loop is recreated whenever it has stopped. It starts at zero volume and then
            // follows warpState.
            if (warpingAudio == null || !warpingAudio.isPlaying)
            {
                warpingAudio = VFAudio.Create("warp-during", transform, Vector3.zero, false);
                warpingAudio.audioSource.time = 0f;
                warpingAudio.volumeMultiplier = 0f;
                warpingAudio.Play();
            }
            if (warpingAudio != null)
            {
                warpingAudio.volumeMultiplier = player.warpState;
            }
        }
        else
        {
            if (warpingAudio != null && warpingAudio.isPlaying)
            {
                warpingAudio.Stop();
            }
            if (warpingAudio != null)
            {
                warpingAudio.volumeMultiplier = 0f;
            }
            // The reference is dropped so the next warp creates a fresh loop.
            warpingAudio = null;
        }

        if (vegeCollideColdTime > 0f)
        {
            vegeCollideColdTime -= Time.deltaTime;
        }
        else
        {
            vegeCollideColdTime = 0f;
        }

        if (player.movementState == EMovementState.Drift && isPlaying)
        {
            if (!driftAudio.isPlaying)
                driftAudio.Play();
        }
        else
        {
            if (driftAudio.isPlaying)
                driftAudio.Stop();
        }

        // Both fly loops run together in Drift and every state above it, and volume alone decides
        // which one is heard.
        if (player.movementState >= EMovementState.Drift && isPlaying)
        {
            if (!flyAudio0.isPlaying)
            {
                flyAudio0.Play();
            }
            if (!flyAudio1.isPlaying)
            {
                flyAudio1.Play();
            }

            if (controller.actionFly.targetAltitude > height)
            {
                // Rises toward at most 1.8 while the target altitude is above the current height,
                // reaching 1.8 once the gap is 2 or more. It is eased by 11% of the difference per
                // frame.
                flying_thrust_inc = Mathf.Lerp(flying_thrust_inc, 1.0f + 0.8f * Mathf.Clamp01((controller.actionFly.targetAltitude - height) * 0.5f), 0.11f);
            }
            else
            {
                flying_thrust_inc = Mathf.Lerp(flying_thrust_inc, 1.0f, 0.15f);
            }

            flyAudio0.volumeMultiplier = ion_mask * flying_thrust_inc;
            // The space loop fades in outside the ion layer and fades out with height. Its factor
            // is 1 near the ground, 0.7 at height 250 and 0 at height 500.
            flyAudio1.volumeMultiplier = Mathf.Clamp01((1.0f - ion_mask) * 1.6f) * Mathf.Clamp01((1.0f - height / 500.0f) * 1.4f);
        }
        else
        {
            if (flyAudio0.isPlaying)
            {
                flyAudio0.Stop();
            }
            if (flyAudio1.isPlaying)
            {
                flyAudio1.Stop();
            }
            flyAudio0.volumeMultiplier = 0f;
            flyAudio1.volumeMultiplier = 0f;
            flying_thrust_inc = 1.0f;
        }

        if (player.controller.actionMine.miningId > 0)
        {
            if (!mining.isPlaying)
            {
                mining.Play();
            }
        }
        else
        {
            if (mining.isPlaying)
            {
                mining.Stop();
            }
        }
    }

    
    //Call this function by animation event
    void OnPreBuildErrorSound()
    {
        VFAudio vfaudio = VFAudio.Create("prebuild-error", null, player.controller.cmd.target, false);
        vfaudio.Play();
    }

    //Call this function by animation event
    void OnPreBuildSound()
    {
        VFAudio vfaudio = VFAudio.Create("prebuild", null, player.controller.cmd.target, false);
        vfaudio.Play();
    }

    /// <summary>
    /// Plays at the given world position without a parent, so the sound does not follow the player.
    /// </summary>
    void OnBuildSound(Vector3 _pos)
    {
        VFAudio vfaudio = VFAudio.Create("build", null, _pos, false);
        vfaudio.Play();
    }
}
