/*
 * Scene object for a capsule that travels with the player. CreateInstance spawns it from a
 * configured prefab under the player's transform, and Awake registers it as the static instance
 * and starts its particles. LateUpdate copies the player model's local pose onto it each frame.
 * DestroyInstance and OnDestroy clear the static reference.
 */
using System;
using UnityEngine;

public class SpaceCapsule : MonoBehaviour
{
    public static SpaceCapsule instance { get; private set; }

    [NonSerialized]
    public Player player;
    [NonSerialized]
    public PlanetData targetPlanet;
    [NonSerialized]
    public Vector3 targetPos;

    public ParticleSystem[] particlesSmall;
    public ParticleSystem[] particlesBig;

    public AnimationCurve speedOverCurveTime;
    public AnimationCurve lerpOverArriveTime;
    public AnimationCurve heightOverArriveLerp;

    public Animation anim;

    /// <summary>
    /// Looked up in Awake, so animTime works only after Awake has run.
    /// </summary>
    public AnimationState landanim;

    public float animTime 
    {
        get
        {
            return landanim.time;
        }
        set
        {
            landanim.time = value;
        }
    }

    /// <summary>
    /// Awake runs inside Instantiate before these fields are assigned, so Awake must not read
    /// player, targetPlanet or targetPos.
    /// </summary>
    public static SpaceCapsule CreateInstance(Player player, PlanetData targetPlanet, Vector3 targetPos)
    {
         SpaceCapsule prefab = Configs.builtin.spaceCapsulePrefab;
         SpaceCapsule obj = Instantiate<SpaceCapsule>(prefab, player.transform);
         obj.player = player;
         obj.targetPlanet = targetPlanet;
         obj.targetPos = targetPos;
         return obj;
    }

    public static void DestroyInstance()
    {
        if (instance != null)
        {
            Destroy(instance.gameObject);
            instance = null;
        }
    }

    private void Awake()
    {
        instance = this;
        landanim = anim["space-capsule"];
        foreach (ParticleSystem particleSystem in particlesSmall)
        {
            particleSystem.Play();
        }
        foreach (ParticleSystem particleSystem in particlesBig)
        {
            particleSystem.Play();
        }
    }

    private void OnDestroy()
    {
        instance = null;
    }

    private void LateUpdate()
    {
        Transform model = player.controller.model;
        this.transform.localPosition = model.localPosition;
        this.transform.localRotation = model.localRotation;
    }
}
