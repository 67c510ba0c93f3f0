// Stand-in for the Unity engine: Screen, Resolution and QualitySettings.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width;

		public int height;

		public int refreshRate;

		public override string ToString()
		{
			return this.width.ToString() + " x " + this.height.ToString() + " @ " + this.refreshRate.ToString() + "Hz";
		}
	}

	public static class Screen
	{
		public static int width = 1920;

		public static int height = 1080;

		public static bool fullScreen = true;

		public static float dpi = 96f;

		public static Resolution[] resolutions
		{
			get
			{
				return new Resolution[]
				{
					Screen.Make(1280, 720),
					Screen.Make(1600, 900),
					Screen.Make(1920, 1080)
				};
			}
		}

		public static Resolution currentResolution
		{
			get
			{
				return Screen.Make(Screen.width, Screen.height);
			}
		}

		private static Resolution Make(int w, int h)
		{
			Resolution r = default(Resolution);
			r.width = w;
			r.height = h;
			r.refreshRate = 60;
			return r;
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.SetResolution(width, height, fullscreen, 0);
		}

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			// Width, height and mode change at once and the refresh-rate argument is ignored;
			// Unity applies a resolution switch only when the current frame ends.
			Screen.width = width;
			Screen.height = height;
			Screen.fullScreen = fullscreen;
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount = 1;

		public static int antiAliasing;

		public static float shadowDistance = 150f;
	}
}
