// Stand-in for UnityEngine (Unity 4.x): Application: the folders (persistentDataPath from DEATHRUN_DATA, a new folder
// is a new install), the platform, LoadLevel/LoadLevelAdditive, Quit and OpenURL.
// Scenes are not written: LoadLevel destroys every root object not kept by DontDestroyOnLoad at the end of the frame,
// then sends OnLevelWasLoaded(index) to the live objects at the start of the next frame. A level (additive or not)
// whose content ships as the resource "Levels/<name>" gets that GameObject instantiated into the scene.
// A level's index is its place in the order the levels were first loaded (0 is the start scene).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public sealed class Application
	{
		static string s_persistentDataPath;
		static readonly List<string> s_levelNames = new List<string> { "" };

		Application()
		{
		}

		public static string persistentDataPath
		{
			get
			{
				if (s_persistentDataPath == null)
				{
					string path = Environment.GetEnvironmentVariable("DEATHRUN_DATA");
					if (string.IsNullOrEmpty(path))
						path = Path.Combine(Path.GetTempPath(), "deathrun-data");
					s_persistentDataPath = Path.GetFullPath(path);
					Directory.CreateDirectory(s_persistentDataPath);
				}
				return s_persistentDataPath;
			}
		}

		// the game's files: the folder of the build
		public static string dataPath
		{
			get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
		}

		public static string temporaryCachePath
		{
			get
			{
				string path = Path.Combine(persistentDataPath, "cache");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static bool isEditor { get { return false; } }

		// the game is an Android build (its code only branches on the platform for a stats label, the iOS documents
		// folder and a Windows half-pixel offset)
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

		public static void LoadLevel(string name)
		{
			UnityPlayer.RequestLevel(name, LevelIndex(name), false);
		}

		public static void LoadLevelAdditive(string name)
		{
			UnityPlayer.RequestLevel(name, LevelIndex(name), true);
		}

		public static void Quit()
		{
			UnityPlayer.RequestQuit();
		}

		public static void OpenURL(string url)
		{
			Console.WriteLine("OpenURL: " + url);
		}

		static int LevelIndex(string name)
		{
			int i = s_levelNames.IndexOf(name);
			if (i < 0)
			{
				s_levelNames.Add(name);
				i = s_levelNames.Count - 1;
			}
			return i;
		}

		internal static void Reset()
		{
			s_persistentDataPath = null;
			s_levelNames.Clear();
			s_levelNames.Add("");
		}
	}

	// Unity's values (the game prints them as numbers)
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11
	}

	public enum SystemLanguage
	{
		English = 10
	}
}
