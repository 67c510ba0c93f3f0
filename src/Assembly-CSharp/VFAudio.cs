/*
 * Plays one sound per GameObject. Create finds an audio prototype by name or id and builds a
 * GameObject, either under a followed transform at a local offset or under the shared audio box at
 * a world position. It adds this component and an AudioSource, and can start playback. Play and
 * Stop set the target state; Update moves a fade toward it each frame, sets volume to global audio
 * times sound volume times the multiplier times fade, and destroys the object once it is stopped,
 * silent and not occupied.
 */
using System;
using UnityEngine;

public class VFAudio : MonoBehaviour
{
	public static VFAudio Create(string _name, Transform _follow = null, Vector3 _pos = default(Vector3), bool _play = true)
	{
		AudioProto[] dataArray = LDB.audios.dataArray;
		for (int i = 0; i < dataArray.Length; i++)
		{
			// Exact, case-sensitive match on the first prototype with that name; with no match the
			// sound is created without a clip.
			if (dataArray[i].Name == _name)
			{
				return VFAudio.Create(dataArray[i], _follow, _pos, _play);
			}
		}
		return VFAudio.Create((AudioProto)null, _follow, _pos, _play);
	}

	public static VFAudio Create(int _audioId, Transform _follow, Vector3 _pos, bool _play)
	{
		return VFAudio.Create(LDB.audios.Select(_audioId), _follow, _pos, _play);
	}

	// a sound of the audio prototypes, following a transform or standing at a place among the game's audio
	private static VFAudio Create(AudioProto _proto, Transform _follow, Vector3 _pos, bool _play)
	{
		string _name = (_proto != null) ? _proto.Name : string.Empty;
		GameObject gameObject = new GameObject("Audio " + _name);
		if (_follow != null)
		{
			gameObject.transform.SetParent(_follow, false);
			gameObject.transform.localPosition = _pos;
		}
		else
		{
			gameObject.transform.SetParent(GameAudio.audioBox, false);
			gameObject.transform.position = _pos;
		}
		VFAudio vfaudio = gameObject.AddComponent<VFAudio>();
		vfaudio.audioName = _name;
		vfaudio.audioSource = gameObject.AddComponent<AudioSource>();
		vfaudio.audioSource.playOnAwake = false;
		if (_proto != null)
		{
			vfaudio.audioSource.clip = _proto.audioClip;
		}
		if (_play)
		{
			vfaudio.Play();
		}
		return vfaudio;
	}

	public bool isPlaying
	{
		get
		{
			return this.playing;
		}
	}

	public void Play()
	{
		this.playing = true;
		// Without a fade-in the sound starts at full volume; a clip-less sound is marked playing
		// but ends on the next Update unless it is occupied.
		this.fade = (this.fadeInDuration > 0f) ? 0f : 1f;
		this.UpdateVolume();
		if (this.audioSource.clip != null)
		{
			this.audioSource.Play();
		}
	}

	public void Stop()
	{
		this.playing = false;
		// With a fade-out, Update lowers the volume and stops the source once the fade reaches 0,
		// so a duration of 0.5 takes half a second of frames.
		if (this.fadeOutDuration <= 0f)
		{
			this.fade = 0f;
			this.audioSource.Stop();
		}
	}

	private void UpdateVolume()
	{
		this.audioSource.volume = VFAudio.audioVolume * VFAudio.soundVolume * this.volumeMultiplier * this.fade;
	}

	private void Update()
	{
		float deltaTime = Time.deltaTime;
		if (this.playing)
		{
			this.fade = (this.fadeInDuration > 0f) ? Mathf.Min(1f, this.fade + deltaTime / this.fadeInDuration) : 1f;
			// A finished clip ends the sound at once without fading, unless occupied holds it.
			if (!this.occupied && (this.audioSource.clip == null || !this.audioSource.isPlaying))
			{
				this.playing = false;
				this.fade = 0f;
			}
		}
		else
		{
			this.fade = (this.fadeOutDuration > 0f) ? Mathf.Max(0f, this.fade - deltaTime / this.fadeOutDuration) : 0f;
			if (this.fade <= 0f && this.audioSource.isPlaying)
			{
				this.audioSource.Stop();
			}
		}
		this.UpdateVolume();
		if (!this.playing && !this.occupied && this.fade <= 0f)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	public static float audioVolume = 1f;

	public static float soundVolume = 1f;

	public static float ambientVolume = 1f;

	public static float musicVolume = 1f;

	public string audioName;

	public AudioSource audioSource;

	public bool occupied;

	public float volumeMultiplier = 1f;

	public float fadeInDuration;

	public float fadeOutDuration;

	private bool playing;

	private float fade;
}
