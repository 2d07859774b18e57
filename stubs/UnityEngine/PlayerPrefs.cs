// Stand-in for UnityEngine (Unity 4.x): PlayerPrefs, kept in the file PlayerPrefs.json under
// Application.persistentDataPath (a JSON object of string values); Save writes it, and so does quitting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public sealed class PlayerPrefs
	{
		static Dictionary<string, string> s_values;

		PlayerPrefs()
		{
		}

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (s_values == null)
				{
					s_values = new Dictionary<string, string>();
					if (File.Exists(FilePath))
					{
						try
						{
							s_values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath));
						}
						catch (Exception e)
						{
							Debug.LogError("PlayerPrefs: cannot read " + FilePath + ": " + e.Message);
						}
					}
				}
				return s_values;
			}
		}

		public static string GetString(string key)
		{
			string value;
			return Values.TryGetValue(key, out value) ? value : "";
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
		}

		public static void Save()
		{
			if (s_values == null)
				return;
			File.WriteAllText(FilePath, JsonSerializer.Serialize(s_values, new JsonSerializerOptions { WriteIndented = true }));
		}

		// forget what is held (UnityPlayer.Reset): the next call reads the file of the current data folder
		internal static void Reset()
		{
			s_values = null;
		}
	}
}
