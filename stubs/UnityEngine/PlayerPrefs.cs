// Stand-in for the Unity engine: PlayerPrefs, kept in PlayerPrefs.txt under the persistent data path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private static Dictionary<string, string> values;

		private static string FilePath
		{
			get
			{
				return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
			}
		}

		private static Dictionary<string, string> Values
		{
			get
			{
				if (PlayerPrefs.values == null)
				{
					PlayerPrefs.values = new Dictionary<string, string>();
					if (File.Exists(PlayerPrefs.FilePath))
					{
						string[] lines = File.ReadAllLines(PlayerPrefs.FilePath);
						for (int i = 0; i < lines.Length; i++)
						{
							int tab = lines[i].IndexOf('\t');
							if (tab > 0)
							{
								PlayerPrefs.values[Uri.UnescapeDataString(lines[i].Substring(0, tab))] = Uri.UnescapeDataString(lines[i].Substring(tab + 1));
							}
						}
					}
				}
				return PlayerPrefs.values;
			}
		}

		private static string Get(string key)
		{
			string value;
			return PlayerPrefs.Values.TryGetValue(key, out value) ? value : null;
		}

		private static void Set(string key, string value)
		{
			// Every set writes the whole file at once, unlike Unity, which writes to disk on Save
			// or when the application quits.
			PlayerPrefs.Values[key] = value;
			PlayerPrefs.Save();
		}

		public static void Save()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, string> pair in PlayerPrefs.Values)
			{
				sb.Append(Uri.EscapeDataString(pair.Key)).Append('\t').Append(Uri.EscapeDataString(pair.Value)).Append('\n');
			}
			File.WriteAllText(PlayerPrefs.FilePath, sb.ToString());
		}

		public static bool HasKey(string key)
		{
			return PlayerPrefs.Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			if (PlayerPrefs.Values.Remove(key))
			{
				PlayerPrefs.Save();
			}
		}

		public static int GetInt(string key)
		{
			return PlayerPrefs.GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			// Values are stored as untyped text, so a number saved with SetString reads back here,
			// whereas Unity gives the default for a key of another type.
			int value;
			return int.TryParse(PlayerPrefs.Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			PlayerPrefs.Set(key, value.ToString(CultureInfo.InvariantCulture));
		}

		public static float GetFloat(string key)
		{
			return PlayerPrefs.GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			float value;
			return float.TryParse(PlayerPrefs.Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public static void SetFloat(string key, float value)
		{
			PlayerPrefs.Set(key, value.ToString("R", CultureInfo.InvariantCulture));
		}

		public static string GetString(string key)
		{
			return PlayerPrefs.GetString(key, string.Empty);
		}

		public static string GetString(string key, string defaultValue)
		{
			string value = PlayerPrefs.Get(key);
			return value ?? defaultValue;
		}

		public static void SetString(string key, string value)
		{
			PlayerPrefs.Set(key, value);
		}
	}
}
