/*
 * Scene-wide singleton that reuses Unity AudioSource objects instead of creating one for each
 * sound. Create spawns a GameObject with the component, and Awake registers it as instance.
 * TakeAudio pops an inactive source from a stack or instantiates the prefab under the pool, and
 * PutAudio deactivates a source and pushes it back. Both static calls do nothing when no instance
 * exists; in that case TakeAudio returns null.
 */
using System;
using UnityEngine;

public class AudioPool : MonoBehaviour
{
    public static AudioPool instance { get; private set; }

    private AudioSource audioPrefab;

    private AudioSource[] audioPool;

    private int audioCapacity;

    private int audioCursor;

    public static void Create()
    {
        if (instance != null)
        {
            Debug.LogWarning("Audio pool already exist!");
            return;
        }
        GameObject gameObject = new GameObject("Planet Audio Pool");
        gameObject.AddComponent<AudioPool>();
    }

    public static void Destroy()
    {
        if (instance != null)
        {
            UnityEngine.Object.Destroy(instance.gameObject);
        }
    }

    private void Awake()
    {
        instance = this;
        // The pool array starts empty with 128 slots; audioCursor counts the parked sources at its
        // front.
        this.SetAudioCapacity(128);
        this.audioPrefab = Configs.builtin.generalAudioSourcePrefab;
    }

    private void OnDestroy()
    {
        instance = null;
        this.audioPool = null;
    }

    private void SetAudioCapacity(int newCapacity)
    {
        AudioSource[] array = this.audioPool;
        this.audioPool = new AudioSource[newCapacity];
        if (array != null)
        {
            // Copies only as many entries as fit in both sizes, so shrinking would drop the parked
            // sources beyond the new capacity.
            Array.Copy(array, this.audioPool, (newCapacity > this.audioCapacity) ? this.audioCapacity : newCapacity);
        }
        this.audioCapacity = newCapacity;
    }

    public static AudioSource TakeAudio(AudioData au)
    {
        if (instance == null)
        {
            return null;
        }
        AudioSource audioSource = null;
        if (instance.audioCursor > 0)
        {
            audioSource = instance.audioPool[--instance.audioCursor];
        }
        else
        {
            audioSource = UnityEngine.Object.Instantiate<AudioSource>(instance.audioPrefab, instance.transform);
        }
        // The source comes back silent and without a clip; the caller must set both before
        // anything is heard.
        audioSource.clip = null;
        audioSource.volume = 0f;
        // Pitch and doppler are stored in ten-thousandths, so a stored 10000 becomes 1.0.
        audioSource.pitch = (float)au.pitch * 0.0001f;
        audioSource.dopplerLevel = (float)au.doppler * 0.0001f;
        audioSource.gameObject.layer = 27;
        audioSource.transform.localPosition = au.pos;
        audioSource.gameObject.SetActive(true);
        return audioSource;
    }

    public static void PutAudio(AudioSource c)
    {
        if (instance == null)
        {
            return;
        }
        c.gameObject.SetActive(false);
        c.volume = 0f;
        c.clip = null;
        c.loop = false;
        instance.audioPool[instance.audioCursor++] = c;
        // The stack doubles as soon as it fills, so the next push always has a free slot.
        if (instance.audioCursor == instance.audioCapacity)
        {
            instance.SetAudioCapacity(instance.audioCapacity * 2);
        }
    }
}
