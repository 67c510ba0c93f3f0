/*
 * Plays the local ambient sound: the star's clip in a system and the planet's own clip near a
 * planet, with a target volume that falls with distance. The volume eases toward that target each
 * frame, scaled by a per-source multiplier and the ambient volume setting, and the source plays
 * whenever a clip is assigned.
 */
using UnityEngine;

public class SFXAmbController : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip starAmbient;

    public float targetVolume;
    public float volume;
    public float volumeMul;
    
    private void Update()
    {
        // Outside a running non-demo game the source is disabled and its volume reset, so the next
        // entry into a game starts from silence.
        if(GameMain.instance == null || GameMain.instance.isMenuDemo || !GameMain.instance.running)
        {
            volume = 0f;
            targetVolume = 0f;
            audioSource.enabled = false;
            return;
        }
        audioSource.enabled = true;

        PlanetData planet = GameMain.localPlanet;
        StarData star = GameMain.localStar;
        Player player = GameMain.mainPlayer;

        if(planet == null && star == null)
        {
            this.targetVolume = 0f;
            // The clip is dropped only after the volume has faded below 0.001, so the sound fades
            // out instead of cutting.
            if(volume < 0.001f)
            {
                audioSource.clip = null;
            }
        }
        else if(planet == null && star != null)
        {
            // Distance is measured in star view radii: at 1 radius the target clamps to 1, at 3
            // radii it is 0.3, and from 3.6 radii it is 0.
            float distTo = (float)(player.uPosition - star.uPosition).magnitude / star.viewRadius;
            this.targetVolume = Mathf.Clamp01(1.3f - (distTo - 1f) * 0.5f);
            audioSource.clip = starAmbient;
            base.transform.localPosition = GameMain.universeSimulator.FindStarSimulator(star).transform.localPosition;
            volumeMul = 1f;
        }
        else if(planet != null)
        {
            // Uses altitude above the planet surface: 100 units give a target of 0.6, and 200 or
            // more give 0.
            float distTo = (player.position.magnitude - planet.realRadius);
            this.targetVolume = Mathf.Clamp01(1.2f - distTo * 0.006f);
            audioSource.clip = planet.ambientSfx;
            volumeMul = planet.ambientSfxVolume;
            base.transform.localPosition = Vector3.zero;
        }
        else
        {
            this.targetVolume = 0f;
            if(volume < 0.001f)
            {
                audioSource.clip = null;
            }
        }

        this.volume = Lerp.Tween(this.volume, this.targetVolume, 15f);
        audioSource.volume = this.volume * this.volumeMul * VFAudio.ambientVolume;
        // Clip presence decides playback: any clip is started if idle, and no clip stops the
        // source.
        if(audioSource.clip != null)
        {
            if(audioSource.isPlaying == false)
                audioSource.Play();
        }
        else
        {
            if(audioSource.isPlaying == true)
                audioSource.Stop();
        }
        return;
    }

}
