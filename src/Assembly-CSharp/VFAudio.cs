using System;
using UnityEngine;

public class VFAudio : MonoBehaviour
{
	public static VFAudio Create(string _name, Transform _follow = null, Vector3 _pos = default(Vector3), bool _play = true)
	{
		GameObject gameObject = new GameObject("Audio " + _name);
		if (_follow != null)
		{
			gameObject.transform.SetParent(_follow, false);
			gameObject.transform.localPosition = _pos;
		}
		else
		{
			gameObject.transform.position = _pos;
		}
		VFAudio vfaudio = gameObject.AddComponent<VFAudio>();
		vfaudio.audioName = _name;
		vfaudio.audioSource = gameObject.AddComponent<AudioSource>();
		vfaudio.audioSource.playOnAwake = false;
		if (!string.IsNullOrEmpty(_name))
		{
			vfaudio.audioSource.clip = Resources.Load<AudioClip>("Audio/" + _name);
		}
		if (_play)
		{
			vfaudio.Play();
		}
		return vfaudio;
	}

	public static VFAudio Create(int _audioId, Transform _follow, Vector3 _pos, bool _play)
	{
		return VFAudio.Create(_audioId.ToString(), _follow, _pos, _play);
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
