// Stand-in for the AdColony Unity SDK 2.x (global AdColony, ADCVideoZoneType). A video is ready in every
// zone the app's AdColony dashboard configures (the table below stands in for that dashboard: the game's
// zones and their V4VC currency and amount). ShowV4VC plays the video to the end: OnVideoStarted on the next
// frame, then OnV4VCResult(success) and OnVideoFinished on the frame after, sent from the "AdColony" object
// that Configure creates, as the SDK does.
using System.Collections.Generic;
using UnityEngine;

public class AdColony : MonoBehaviour
{
	public delegate void VideoStartedDelegate();
	public delegate void VideoFinishedDelegate(bool adWasShown);
	public delegate void V4VCResultDelegate(bool success, string name, int amount);

	public static VideoStartedDelegate OnVideoStarted;
	public static VideoFinishedDelegate OnVideoFinished;
	public static V4VCResultDelegate OnV4VCResult;

	class Zone
	{
		public string currency;
		public int amount;
		public Zone(string c, int a) { currency = c; amount = a; }
	}

	// the dashboard's V4VC settings of the game's zones (pellavel.ads.AdColony)
	static readonly Dictionary<string, Zone> s_dashboard = new Dictionary<string, Zone> {
		{ "YOUR_ADCOLONY_ZONE_ID_COINS", new Zone("Zombie Coins", 1) },
		{ "YOUR_ADCOLONY_ZONE_ID_ENERGY", new Zone("Energy", 1) },
		{ "YOUR_ADCOLONY_ZONE_ID_SUPPLIES", new Zone("Supplies", 1) },
	};

	static AdColony s_instance;
	static readonly List<string> s_zones = new List<string>();
	static readonly List<System.Action> s_pending = new List<System.Action>();
	static bool s_onVideo;

	public static void Configure(string appVersion, string appId, params string[] zoneIds)
	{
		s_zones.Clear();
		if (zoneIds != null)
			s_zones.AddRange(zoneIds);
		if (!s_instance) {
			var go = new GameObject("AdColony");
			DontDestroyOnLoad(go);
			s_instance = go.AddComponent<AdColony>();
		}
		Debug.Log("AdColony: configured app " + appId + " version " + appVersion + " with " + s_zones.Count + " zones");
	}

	public static bool IsVideoAvailable(string zoneId)
	{
		return s_instance && !s_onVideo && s_zones.Contains(zoneId) && s_dashboard.ContainsKey(zoneId);
	}

	public static string GetV4VCName(string zoneId)
	{
		Zone z;
		return s_zones.Contains(zoneId) && s_dashboard.TryGetValue(zoneId, out z) ? z.currency : string.Empty;
	}

	public static int GetV4VCAmount(string zoneId)
	{
		Zone z;
		return s_zones.Contains(zoneId) && s_dashboard.TryGetValue(zoneId, out z) ? z.amount : 0;
	}

	public static bool ShowV4VC(bool popupResult, string zoneId)
	{
		if (!IsVideoAvailable(zoneId))
			return false;
		var zone = s_dashboard[zoneId];
		s_onVideo = true;
		s_pending.Add(delegate {
			Debug.Log("AdColony: video in zone " + zoneId + " plays");
			if (OnVideoStarted != null)
				OnVideoStarted();
			s_pending.Add(delegate {
				Debug.Log("AdColony: video in zone " + zoneId + " watched to the end");
				s_onVideo = false;
				if (OnV4VCResult != null)
					OnV4VCResult(true, zone.currency, zone.amount);
				if (OnVideoFinished != null)
					OnVideoFinished(true);
			});
		});
		return true;
	}

	void Update()
	{
		var actions = s_pending.ToArray();
		s_pending.Clear();
		foreach (var a in actions)
			a();
	}
}

// the kind of an AdColony zone (interstitial or V4VC)
public enum ADCVideoZoneType
{
}
