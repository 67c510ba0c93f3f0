// Stand-in for the Unity engine: Application, paths and state of the running program.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		LinuxPlayer = 13,
		LinuxEditor = 16
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event Application.LogCallback logMessageReceived;

		public static int targetFrameRate = -1;

		public static bool runInBackground;

		public static bool isFocused = true;

		/// <summary>
		/// Fixed here, while Unity returns the version set in the player settings.
		/// </summary>
		public static string version = "1.0";

		private static string persistentPath;

		private static string dataFolder;

		public static bool isEditor
		{
			get
			{
				// Always false here, while Unity gives true inside the Editor.
				return false;
			}
		}

		public static bool isPlaying
		{
			get
			{
				// Always true here, while in the Unity Editor it is false outside play mode.
				return true;
			}
		}

		public static RuntimePlatform platform
		{
			get
			{
				return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : (OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer);
			}
		}

		public static string persistentDataPath
		{
			get
			{
				if (Application.persistentPath == null)
				{
					string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
					if (string.IsNullOrEmpty(path))
					{
						path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "dsp-host", "persistent");
					}
					Directory.CreateDirectory(path);
					Application.persistentPath = path;
				}
				return Application.persistentPath;
			}
		}

		public static string dataPath
		{
			get
			{
				if (Application.dataFolder == null)
				{
					string path = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
					if (string.IsNullOrEmpty(path))
					{
						path = Application.EntryFolder();
					}
					Directory.CreateDirectory(path);
					Application.dataFolder = path;
				}
				return Application.dataFolder;
			}
		}

		internal static string EntryFolder()
		{
			Assembly entry = Assembly.GetEntryAssembly();
			return (entry != null && !string.IsNullOrEmpty(entry.Location)) ? Path.GetDirectoryName(entry.Location) : AppContext.BaseDirectory;
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			if (Application.logMessageReceived != null)
			{
				Application.logMessageReceived(condition, stackTrace, type);
			}
		}

		public static void Quit()
		{
			Engine.Quit();
		}
	}
}
