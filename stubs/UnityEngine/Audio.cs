// Stand-in for the Unity engine: audio sources, clips and filters keeping their play state and settings; nothing sounds.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public int samples;

		public int frequency = 44100;

		public int channels = 1;

		public float length { get { return this.frequency > 0 ? (float)this.samples / this.frequency : 0f; } }
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;

		public float volume = 1f;

		public float pitch = 1f;

		public bool loop;

		public bool playOnAwake = true;

		public bool mute;

		public float spatialBlend;

		public float time;

		public float dopplerLevel = 1f;

		public bool isPlaying { get; private set; }

		public void Play()
		{
			this.isPlaying = this.clip != null;
		}

		public void Stop()
		{
			this.isPlaying = false;
			this.time = 0f;
		}

		public void Pause()
		{
			this.isPlaying = false;
		}

		public void UnPause()
		{
			this.isPlaying = this.clip != null;
		}

		/// <summary>
		/// Empty here, so nothing plays; Unity plays the given clip once alongside the source's own
		/// clip.
		/// </summary>
		public void PlayOneShot(AudioClip clip)
		{
		}
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume = 1f;
	}

	public sealed class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency = 5000f;
	}

	public sealed class AudioHighPassFilter : Behaviour
	{
		public float cutoffFrequency = 5000f;
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
	}
}
