// Stand-in for the Unity engine: Time.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		internal static float frameDeltaTime;

		internal static bool inFixed;

		private static Stopwatch clock = Stopwatch.StartNew();

		/// <summary>
		/// Settable here; in Unity, time is read-only.
		/// </summary>
		public static float time;

		public static float unscaledTime;

		public static float unscaledDeltaTime;

		public static float fixedTime;

		public static float fixedDeltaTime = 0.016666668f;

		public static float timeScale = 1f;

		public static int frameCount;

		public static float deltaTime
		{
			get
			{
				return Time.inFixed ? Time.fixedDeltaTime : Time.frameDeltaTime;
			}
		}

		public static float realtimeSinceStartup
		{
			get
			{
				return (float)Time.clock.Elapsed.TotalSeconds;
			}
		}
	}
}
