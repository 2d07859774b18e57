// Stand-in for the Chartboost Unity SDK 5.x/6.x (namespace ChartboostSDK): the Chartboost MonoBehaviour
// (a prefab loaded from Resources "Core/Chartboost"), CBLocation, CBImpressionError, CBSettings.
// An ad is always ready: an interstitial shows and closes at once (didDismissInterstitial on the next frame);
// a rewarded video is watched to the end (willDisplayVideo, then didCompleteRewardedVideo and
// didDismissRewardedVideo on the following frame). The SDK sends its events from the Chartboost object's
// Update, as the native SDK does through UnitySendMessage, so nothing is reported without a live instance.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartboostSDK
{
	public class Chartboost : MonoBehaviour
	{
		// the reward the dashboard sets for a completed rewarded video
		const int REWARD = 1;

		static Chartboost s_instance;
		static readonly List<Action> s_pending = new List<Action>();

		public static event Action<CBLocation> didDismissInterstitial;
		public static event Action<CBLocation> didDismissRewardedVideo;
		public static event Action<CBLocation> willDisplayVideo;
		public static event Action<CBLocation, int> didCompleteRewardedVideo;
		public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;
		public static event Func<CBLocation, bool> shouldDisplayRewardedVideo;

		void Awake()
		{
			if (s_instance && s_instance != this) {
				Destroy(gameObject);
				return;
			}
			s_instance = this;
			DontDestroyOnLoad(gameObject);
		}

		void Update()
		{
			if (s_instance != this)
				return;
			var actions = s_pending.ToArray();
			s_pending.Clear();
			foreach (var a in actions)
				a();
		}

		void OnDestroy()
		{
			if (s_instance == this)
				s_instance = null;
		}

		public static void cacheInterstitial(CBLocation location)
		{
			// ads are always ready; nothing to fetch
		}

		public static void cacheMoreApps(CBLocation location)
		{
			// ads are always ready; nothing to fetch
		}

		public static void cacheRewardedVideo(CBLocation location)
		{
			// ads are always ready; nothing to fetch
		}

		public static bool hasMoreApps(CBLocation location)
		{
			return true;
		}

		public static bool hasRewardedVideo(CBLocation location)
		{
			return true;
		}

		public static void showInterstitial(CBLocation location)
		{
			Debug.Log("Chartboost: interstitial at " + location + " shown and closed");
			s_pending.Add(delegate {
				if (didDismissInterstitial != null)
					didDismissInterstitial(location);
			});
		}

		public static void showMoreApps(CBLocation location)
		{
			Debug.Log("Chartboost: more apps at " + location + " shown and closed");
		}

		public static void showRewardedVideo(CBLocation location)
		{
			s_pending.Add(delegate {
				if (shouldDisplayRewardedVideo != null && !shouldDisplayRewardedVideo(location))
					return;
				Debug.Log("Chartboost: rewarded video at " + location + " plays");
					if (willDisplayVideo != null)
					willDisplayVideo(location);
				s_pending.Add(delegate {
					Debug.Log("Chartboost: rewarded video at " + location + " watched to the end");
					if (didCompleteRewardedVideo != null)
						didCompleteRewardedVideo(location, REWARD);
					if (didDismissRewardedVideo != null)
						didDismissRewardedVideo(location);
				});
			});
		}
	}

	public sealed class CBLocation
	{
		static readonly Dictionary<string, CBLocation> s_locations = new Dictionary<string, CBLocation>();

		readonly string m_name;

		CBLocation(string name)
		{
			m_name = name;
			s_locations[name] = this;
		}

		public override string ToString()
		{
			return m_name;
		}

		public static readonly CBLocation Default = new CBLocation("Default");
		public static readonly CBLocation Startup = new CBLocation("Startup");
		public static readonly CBLocation GameScreen = new CBLocation("Game Screen");
		public static readonly CBLocation Pause = new CBLocation("Pause");
		public static readonly CBLocation LevelComplete = new CBLocation("Level Complete");
		public static readonly CBLocation IAPStore = new CBLocation("IAP Store");
		public static readonly CBLocation ItemStore = new CBLocation("Item Store");
		public static readonly CBLocation Settings = new CBLocation("Settings");

		public static CBLocation locationFromName(string name)
		{
			if (name == null)
				return Default;
			CBLocation l;
			if (s_locations.TryGetValue(name, out l))
				return l;
			return new CBLocation(name);
		}
	}

	// why an impression failed to load; the stand-in's ads never fail
	public enum CBImpressionError
	{
	}

	public static class CBSettings
	{
		static int s_androidPlatformIndex;

		public static void SetAndroidPlatformIndexStatic(int index)
		{
			s_androidPlatformIndex = index;
		}
	}
}
