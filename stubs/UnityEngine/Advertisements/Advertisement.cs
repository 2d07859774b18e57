// Stand-in for UnityEngine.Advertisements (Unity Ads asset-store SDK 1.x): Advertisement. Supported, every zone
// is ready once initialized; Show plays the video "to the end" over one frame (a DontDestroyOnLoad "UnityAds"
// object, as the SDK makes) and then reports ShowResult.Finished. Nothing is shown; a line is printed.
using System;

namespace UnityEngine.Advertisements
{
	public static class Advertisement
	{
		[Flags]
		public enum DebugLevel
		{
			NONE = 0,
			ERROR = 1,
			WARNING = 2,
			INFO = 4,
			DEBUG = 8,
		}

		static bool s_initialized;
		static AdPlayer s_player;

		public static bool isSupported { get { return true; } }
		public static bool allowPrecache { get; set; }
		public static DebugLevel debugLevel { get; set; }

		public static bool isShowing
		{
			get { return s_player != null && s_player.showing; }
		}

		public static void Initialize(string appId, bool testMode)
		{
			s_initialized = true;
		}

		public static bool isReady(string zoneId)
		{
			return s_initialized && !isShowing;
		}

		public static void Show(string zoneId, ShowOptions options)
		{
			if (!isReady(zoneId))
				return;
			if (s_player == null)
			{
				GameObject go = new GameObject("UnityAds");
				Object.DontDestroyOnLoad(go);
				s_player = go.AddComponent<AdPlayer>();
			}
			Console.WriteLine("[UnityAds] showing ad in zone " + (zoneId ?? "default"));
			s_player.Begin(options != null ? options.resultCallback : null);
		}

		// forgets the initialization (UnityPlayer.Reset)
		internal static void Reset()
		{
			s_initialized = false;
			s_player = null;
		}
	}
}
