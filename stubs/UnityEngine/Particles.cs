// Stand-in for the Unity engine: ParticleSystem keeping its play state and main module settings; it emits nothing.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		private Color startColor = Color.white;

		private float startLifetime = 5f;

		private float startSize = 1f;

		public bool isPlaying { get; private set; }

		public bool isStopped { get { return !this.isPlaying; } }

		public MainModule main { get { return new MainModule(this); } }

		/// <summary>
		/// Child systems are not played, unlike Unity's Play, which includes them by default.
		/// </summary>
		public void Play()
		{
			this.isPlaying = true;
		}

		public void Stop()
		{
			this.isPlaying = false;
		}

		public struct MainModule
		{
			private readonly ParticleSystem system;

			internal MainModule(ParticleSystem system)
			{
				this.system = system;
			}

			public Color startColor { get { return this.system.startColor; } set { this.system.startColor = value; } }

			public float startLifetime { get { return this.system.startLifetime; } set { this.system.startLifetime = value; } }

			public float startSize { get { return this.system.startSize; } set { this.system.startSize = value; } }
		}
	}
}
