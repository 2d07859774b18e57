/*
 * A static front end that loads ad settings from JSON, builds the ad providers and decides when
 * interstitial, more-apps and rewarded-video ads may load or show. Init must run first; until then
 * every public query returns false, 0 or empty and changes nothing. Init picks one interstitial
 * system by weighted random draw and keeps every more-app and rewarded-video provider with a
 * positive priority, highest priority first. Each placement has a loaded flag and a probability,
 * both indexed by the AdPlace value. A single showing flag blocks further loads and shows until a
 * provider calls the OnDismissAds callback it was given at Init.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace pellavel.ads
{
	public static class AdManager
	{
		/// <summary>
		/// Set by UpdateExperience when the player's mission rank reaches m_goodExperienceRank;
		/// non-tutorial placements need it to load or show.
		/// </summary>
		private static bool m_hasGoodExperience = false;
		private static int m_goodExperienceRank = 1;
		private static bool m_initialized = false;
		private static IAdSystem m_adSystem = null;
		
		private static bool m_onShowingAd = false;
		/// <summary>
		/// True once LoadAd succeeded for that placement; ShowAd clears it, so every show needs a
		/// fresh load.
		/// </summary>
		private static bool[] m_adPlaces = new bool[11];
		private static float[] m_adProbs = new float[11];

		private static List<IMoreAppAd> m_moreApps = new List<IMoreAppAd>();
		/// <summary>
		/// The provider chosen by ChooseMoreApp for each placement; a slot stays null until that
		/// call runs for it, so the more-app queries return 0 or false.
		/// </summary>
		private static IMoreAppAd[] m_currentMoreApps = new IMoreAppAd[11];

		private static List<IRewardedVideoAdSystem> m_videoSystems = new List<IRewardedVideoAdSystem>();
		/// <summary>
		/// The rewarded-video provider chosen for each VideoReward value, refreshed on demand by
		/// IsVideoAvailable.
		/// </summary>
		private static IRewardedVideoAdSystem[] m_currentVideoSystems = new IRewardedVideoAdSystem[3];

		private static Chartboost m_chartboostTraker;
		
		const float MID_ADS_TIME = 3*60f;
		
		/// <summary>
		/// Settings parsed from JSON; the constructor holds the defaults used when no JSON can be
		/// read.
		/// </summary>
		private class AdParams
		{
			public int adsRank = 3;
			public float[] adsProb = new float[11];

			public List<AdPriority> adSystemsProb = new List<AdPriority>();
			public List<AdPriority> moreAppPriority = new List<AdPriority>();
			public List<AdPriority> rewardedVideoPriority = new List<AdPriority>();
			
			/// <summary>
			/// Default probabilities: the first four placements always pass the random gate, and
			/// the others never load.
			/// </summary>
			public AdParams()
			{
				adsProb[(int)AdPlace.AppLaunch] = 1f;
				adsProb[(int)AdPlace.AppResume] = 1f;
				adsProb[(int)AdPlace.ReturnToMap] = 1f;
				adsProb[(int)AdPlace.StageComplete] = 1f;
				adsProb[(int)AdPlace.TutorialStart] = 0f;
				adsProb[(int)AdPlace.TutorialEnd] = 0f;
				adsProb[(int)AdPlace.TutorialSkip] = 0f;
				adsProb[(int)AdPlace.ShopOpen] = 0f;
				adsProb[(int)AdPlace.BankOpen] = 0f;
				adsProb[(int)AdPlace.IAPCancelled] = 0f;
				adsProb[(int)AdPlace.Options] = 0f;
			}

			/// <summary>
			/// Puts the highest priority first, which lets Init and the Choose methods treat index
			/// 0 as the preferred provider. Interstitial entries are not sorted because
			/// GetAdSystemName draws from them by weight.
			/// </summary>
			public void SortPriorities()
			{
				moreAppPriority.Sort(AdPriority.SortFunc);
				rewardedVideoPriority.Sort(AdPriority.SortFunc);
			}

			/// <summary>
			/// Weighted random pick. With priorities 3 and 1 the sum is 4, giving shares of 0.75
			/// and 0.25; a roll of 0.8 does not pass 0.75 but passes 1.0, so the second name is
			/// returned. Parsing drops zero and negative priorities, so the sum is positive
			/// whenever the list is non-empty.
			/// </summary>
			public string GetAdSystemName()
			{
				float sum = 0.0f;
				for(int i = 0; i < adSystemsProb.Count; ++i)
					sum += adSystemsProb[i].priority;

				List<float> probs = new List<float>(adSystemsProb.Count);
				for(int i = 0; i < adSystemsProb.Count; ++i)
					probs.Add(adSystemsProb[i].priority / sum);

				float roll = dr.Rand.value;
				float cumulative = 0.0f;
				for(int i = 0; i < adSystemsProb.Count; ++i)
				{
					cumulative += probs[i];
					if(roll < cumulative)
						return adSystemsProb[i].adName;
				}

				// Covers a roll that is not below the final cumulative sum because of float
				// rounding; an empty list yields an empty name, for which CreateAdSystem returns
				// null.
				return (adSystemsProb.Count > 0) ? adSystemsProb[0].adName : string.Empty;
			}

			public class AdPriority
			{
				public string adName;
				public int priority;

				public AdPriority()
				{
				}
				
				/// <summary>
				/// Orders by priority from high to low and treats equal priorities as equal, so
				/// List.Sort may leave tied entries in either order.
				/// </summary>
				public static int SortFunc(AdPriority p1, AdPriority p2)
				{
					if(p1.priority > p2.priority)
						return -1;
					else if(p1.priority < p2.priority)
						return 1;
					return 0;
				}
			}
		}
		
		static IAdSystem CreateAdSystem(string adSystemName)
		{
			switch (adSystemName)
			{
				case "playHaven":	return new PlayHaven();
				default:			return null;
			}
		}
		
		static IMoreAppAd CreateMoreAppAd(string adSystemName)
		{
			switch (adSystemName)
			{
				case "playHaven":	return new PlayHaven();
				default:			return null;
			}
		}
		
		static IRewardedVideoAdSystem CreateRewardedVideoAdSystem(string adSystemName)
		{
			switch (adSystemName)
			{
				case "adColony":	return new AdColony();
				case "flurry":		return new Flurry();
				default:			return null;
			}
		}
		
		/// <summary>
		/// Runs only once; a second call returns at once, so settings saved later by SetAdsParams
		/// take effect only on a later Init that runs before this one sets m_initialized.
		/// </summary>
		public static void Init()
		{
			if(m_initialized)
				return;

			AdParams adParams = LoadAdParams();
			if(adParams == null)
				adParams = new AdParams();

			m_goodExperienceRank = adParams.adsRank;
			// Copies up to the shorter of the two arrays, so a short probability table leaves the
			// remaining placements at 0.
			for(int i = 0; i < m_adProbs.Length && i < adParams.adsProb.Length; ++i)
			{
				m_adProbs[i] = adParams.adsProb[i];
			}

			// Debug builds pass true for both the first and the logging arguments of every
			// provider's Init.
			bool usePersistentDataPath = Debug.isDebugBuild;
			bool logging = Debug.isDebugBuild;

			m_adSystem = CreateAdSystem(adParams.GetAdSystemName());
			if(m_adSystem != null)
				m_adSystem.Init(OnDismissAds, usePersistentDataPath, logging);

			if(m_adSystem is PlayHaven)
				dri.App.Stat_AddSystem(m_adSystem as PlayHaven);

			// The Chartboost object is always created and initialized with the same dismiss
			// callback, whatever the JSON says.
			m_chartboostTraker = new Chartboost();
			m_chartboostTraker.Init(OnDismissAds, usePersistentDataPath, logging);

			for (int i = 0; i < adParams.moreAppPriority.Count; ++i)
			{
				AdParams.AdPriority adPriority = adParams.moreAppPriority[i];
				// Entries with a priority of zero or less are skipped here; parsing keeps them for
				// more-app and video lists but not for interstitial systems.
				if(adPriority.priority <= 0)
					continue;

				IMoreAppAd moreAppAd = CreateMoreAppAd(adPriority.adName);
				if(moreAppAd == null)
					continue;

				moreAppAd.Init(OnDismissAds, usePersistentDataPath, logging);
				m_moreApps.Add(moreAppAd);
			}

			for (int i = 0; i < adParams.rewardedVideoPriority.Count; ++i)
			{
				AdParams.AdPriority adPriority = adParams.rewardedVideoPriority[i];
				if(adPriority.priority <= 0)
					continue;

				IRewardedVideoAdSystem videoSystem = CreateRewardedVideoAdSystem(adPriority.adName);
				if(videoSystem == null)
					continue;

				videoSystem.Init(OnDismissAds, usePersistentDataPath, logging);
				m_videoSystems.Add(videoSystem);
			}

			// Must run before m_initialized is set so the first load or show already sees the
			// player's current rank.
			UpdateExperience();

			m_initialized = true;
		}
		
		/// <summary>
		/// Falls back to the top-priority provider, then replaces it with the first provider in
		/// priority order that reports a non-zero badge count for this placement.
		/// </summary>
		public static void ChooseMoreApp(AdPlace adPlace)
		{
			if(!m_initialized)
				return;
			
			if(m_moreApps.Count == 0)
				return;

			int slot = (int)adPlace;
			m_currentMoreApps[slot] = m_moreApps[0];

			foreach(IMoreAppAd moreApp in m_moreApps)
			{
				if(moreApp.GetMoreAppBadges(adPlace) == 0)
					continue;

				m_currentMoreApps[slot] = moreApp;
				break;
			}
		}
		
		public static int GetMoreAppBadges(AdPlace adPlace)
		{
			if(!m_initialized)
				return 0;

			IMoreAppAd moreApp = m_currentMoreApps[(int)adPlace];
			return (moreApp != null) ? moreApp.GetMoreAppBadges(adPlace) : 0;
		}
		
		public static bool MoreAppAvailableWhenZero(AdPlace adPlace)
		{
			if(!m_initialized)
				return false;

			IMoreAppAd moreApp = m_currentMoreApps[(int)adPlace];
			return (moreApp != null) ? moreApp.MoreAppAvailableWhenZero(adPlace) : false;
		}
		
		public static bool LoadMoreApp(AdPlace adPlace)
		{
			if(!m_initialized)
				return false;
			
			IMoreAppAd moreApp = m_currentMoreApps[(int)adPlace];
			return moreApp != null ? moreApp.LoadMoreApp(adPlace) : false;
		}
		
		public static bool ShowMoreApp(AdPlace adPlace)
		{
			if(!m_initialized)
				return false;
			
			IMoreAppAd moreApp = m_currentMoreApps[(int)adPlace];
			return moreApp != null ? moreApp.ShowMoreApp(adPlace) : false;
		}
		
		/// <summary>
		/// The public Load and Show pairs below all go through LoadAd and ShowAd with a fixed
		/// placement.
		/// </summary>
		public static bool LoadAppLaunch()
		{
			return LoadAd(AdPlace.AppLaunch);
		}
		
		public static bool ShowAppLaunch()
		{
			return ShowAd(AdPlace.AppLaunch);
		}
		
		static bool LoadAppResume()
		{
			return LoadAd(AdPlace.AppResume);
		}
		
		public static bool ShowAppResume()
		{
			return ShowAd(AdPlace.AppResume);
		}
		
		public static bool LoadReturnToMap()
		{
			return LoadAd(AdPlace.ReturnToMap);
		}
		
		public static bool ShowReturnToMap()
		{
			return ShowAd(AdPlace.ReturnToMap);
		}
		
		public static bool LoadStageComplete()
		{
			return LoadAd(AdPlace.StageComplete);
		}
		
		public static bool ShowStageComplete()
		{
			return ShowAd(AdPlace.StageComplete);
		}
		
		public static bool LoadTutorialStart()
		{
			return LoadAd(AdPlace.TutorialStart);
		}
		
		public static bool ShowTutorialStart()
		{
			return ShowAd(AdPlace.TutorialStart);
		}
		
		public static bool LoadTutorialSkip()
		{
			return LoadAd(AdPlace.TutorialSkip);
		}
		
		public static bool ShowTutorialSkip()
		{
			return ShowAd(AdPlace.TutorialSkip);
		}
		
		public static bool LoadTutorialEnd()
		{
			return LoadAd(AdPlace.TutorialEnd);
		}
		
		public static bool ShowTutorialEnd()
		{
			return ShowAd(AdPlace.TutorialEnd);
		}

		/// <summary>
		/// Same rule as ChooseMoreApp: the top-priority system by default, replaced by the first
		/// one that has a video ready for this reward.
		/// </summary>
		static void ChooseRewardedVideoSystem(VideoReward reward)
		{
			if(!m_initialized)
				return;
			
			if(m_videoSystems.Count == 0)
				return;
			
			int slot = (int)reward;
			m_currentVideoSystems[slot] = m_videoSystems[0];
			
			foreach(IRewardedVideoAdSystem videoSystem in m_videoSystems)
			{
				if(!videoSystem.IsVideoAvailable(reward))
					continue;
				
				m_currentVideoSystems[slot] = videoSystem;
				break;
			}
		}

		public static bool isRewardedVideoSupported
		{
			get { return (m_videoSystems.Count != 0); }
		}

		/// <summary>
		/// True while any video provider reports a video in progress.
		/// </summary>
		public static bool onVideo
		{
			get
			{
				if(!m_initialized)
					return false;

				foreach(IRewardedVideoAdSystem video in m_videoSystems)
				{
					if(video.onVideo)
						return true;
				}

				return false;
			}
		}
		
		/// <summary>
		/// Keeps the cached provider while it still has a video; otherwise it picks again and asks
		/// the newly chosen one.
		/// </summary>
		public static bool IsVideoAvailable(VideoReward reward)
		{
			if(!m_initialized)
				return false;

			IRewardedVideoAdSystem video = m_currentVideoSystems[(int)reward];
			if(video != null && video.IsVideoAvailable(reward))
				return true;

			ChooseRewardedVideoSystem(reward);
			video = m_currentVideoSystems[(int)reward];
			return ((video != null) ? video.IsVideoAvailable(reward) : false);
		}

		/// <summary>
		/// Sums the pending rewards of every provider, not just the current one, so a reward earned
		/// on a provider that has since been replaced is still counted; DropVideoReward then clears
		/// every provider's count.
		/// </summary>
		public static int GetVideoReward(VideoReward reward)
		{
			if(!m_initialized)
				return 0;

			int total = 0;
			foreach(IRewardedVideoAdSystem video in m_videoSystems)
				total += video.GetVideoReward(reward);

			return total;
		}

		public static void DropVideoReward(VideoReward reward)
		{
			if(!m_initialized)
				return;
			
			foreach(IRewardedVideoAdSystem video in m_videoSystems)
				video.DropVideoReward(reward);
		}

		public static string GetVideoRewardCurrencyName(VideoReward reward)
		{
			if(!m_initialized)
				return string.Empty;

			IRewardedVideoAdSystem video = m_currentVideoSystems[(int)reward];
			return ((video != null) ? video.GetVideoRewardCurrencyName(reward) : string.Empty);
		}
		
		public static int GetVideoRewardAmount(VideoReward reward)
		{
			if(!m_initialized)
				return 0;

			IRewardedVideoAdSystem video = m_currentVideoSystems[(int)reward];
			return ((video != null) ? video.GetVideoRewardAmount(reward) : 0);
		}
		
		public static bool ShowRewardedVideo(VideoReward reward)
		{
			if(!m_initialized)
				return false;

			IRewardedVideoAdSystem video = m_currentVideoSystems[(int)reward];
			return ((video != null) ? video.ShowRewardedVideo(reward) : false);
		}

		// internal calls

		public static void OnRankReached()
		{
			UpdateExperience();
		}
		
		/// <summary>
		/// Requests an app-resume ad whatever the pause argument is; LoadAd does nothing if one is
		/// already loaded.
		/// </summary>
		public static void OnPause(bool pause)
		{
			LoadAppResume();
		}

		/// <summary>
		/// Forwards the per-frame update to video providers only.
		/// </summary>
		public static void ManualUpdate()
		{
			foreach(IRewardedVideoAdSystem video in m_videoSystems)
				video.ManualUpdate();
		}

		// utilities
		
		static bool noAds
		{
			get { return dri.App.account.HasNoAdsItem(); }
		}
		
		/// <summary>
		/// An already loaded placement reports success without another request. While an ad is on
		/// screen, loads are refused, and the ShouldLoadAds gate may refuse at random. The
		/// provider's result becomes the loaded flag.
		/// </summary>
		static bool LoadAd(AdPlace adPlace)
		{
			if(!m_initialized || m_adSystem == null)
				return false;
			
			if(m_adPlaces[(int)adPlace])
				return true;
			
			if(m_onShowingAd)
				return false;
			
			if(!ShouldLoadAds(adPlace))
				return false;
			
			bool result = m_adSystem.LoadAd(adPlace);
			m_adPlaces[(int)adPlace] = result;
			return result;
		}
		
		/// <summary>
		/// Also refused during an in-app purchase or a Facebook connection. The loaded flag is
		/// cleared before the show is attempted, so a failed show still needs a new load.
		/// </summary>
		static bool ShowAd(AdPlace adPlace)
		{
			if(!m_initialized || m_adSystem == null)
				return false;
			
			if(!m_adPlaces[(int)adPlace])
				return false;
			
			if(m_onShowingAd || dr.InAppPurchase.onBuyProduct || dr.Facebook.connecting)
				return false;

			if(!ShouldShowAds(adPlace))
				return false;
			
			m_adPlaces[(int)adPlace] = false;
			bool result = m_adSystem.ShowAd(adPlace);
            // Stays true until a provider invokes OnDismissAds, blocking all other loads and
            // shows.
            m_onShowingAd = result;
			return result;
		}
		
		static void OnDismissAds()
		{
			m_onShowingAd = false;
		}

		static void UpdateExperience()
		{
			m_hasGoodExperience = (dri.App.account.mission.rank >= m_goodExperienceRank);
		}
		
		/// <summary>
		/// Tutorial placements skip the rank check. For the others the placement's probability is
		/// the chance to load: with 0.25, a roll of 0.3 refuses and a roll of 0.2 allows.
		/// </summary>
		static bool ShouldLoadAds(AdPlace adPlace)
		{
			if(noAds)
				return false;

			switch(adPlace)
			{
				case AdPlace.TutorialStart:
				case AdPlace.TutorialEnd:
				case AdPlace.TutorialSkip:
					break;

				default:
					if(!m_hasGoodExperience)
						return false;
					break;
			}

			float prob = m_adProbs[(int)adPlace];
			if(prob <= 0.0f)
				return false;

			return dr.Rand.value <= prob;
		}

		/// <summary>
		/// Unlike loading, there is no random draw here; non-tutorial placements also need
		/// App.onMenu to be true.
		/// </summary>
		static bool ShouldShowAds(AdPlace adPlace)
		{
			if(noAds)
				return false;

			switch(adPlace)
			{
				case AdPlace.TutorialStart:
				case AdPlace.TutorialEnd:
				case AdPlace.TutorialSkip:
					break;

				default:
					if(!m_hasGoodExperience)
						return false;

					if(!App.onMenu)
						return false;
					break;
			}

			return true;
		}

		/// <summary>
		/// Display name for a reward type that does not depend on which provider serves the video.
		/// </summary>
		public static string GetVideoRewardCommonCurrencyName(VideoReward reward)
		{
			switch(reward)
			{
				case VideoReward.Coins:		return "Zombie coins";
				case VideoReward.Energy:	return "Energy";
				case VideoReward.Supplies:	return "Supplies pack";
				default:					return string.Empty;
			}
		}

		/// <summary>
		/// Saves the string only if it parses into settings; invalid JSON leaves the stored
		/// settings unchanged.
		/// </summary>
		public static void SetAdsParams(string jsonString)
		{
			if(string.IsNullOrEmpty(jsonString))
				return;

			AdParams adParams = LoadAdParams(jsonString);
			if(adParams == null)
				return;

			PlayerPrefs.SetString("ads.params", jsonString);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Settings saved by SetAdsParams take precedence; if they are missing or do not parse, the
		/// bundled Core/dr_data text asset is read instead. Returns null when neither yields
		/// settings, and Init then uses the defaults.
		/// </summary>
		static AdParams LoadAdParams()
		{
			string jsonString;
			jsonString = PlayerPrefs.GetString("ads.params");
			if(!string.IsNullOrEmpty(jsonString))
			{
				AdParams stParams = LoadAdParams(jsonString);
				if(stParams != null)
					return stParams;
			}

			TextAsset jsonResource = Resources.Load<TextAsset>("Core/dr_data");
			if(!jsonResource || string.IsNullOrEmpty(jsonResource.text))
				return null;
			
			jsonString = jsonResource.text;
			// The text is copied out before the asset is unloaded.
			Resources.UnloadAsset(jsonResource);
			
			return LoadAdParams(jsonString);
		}

		/// <summary>
		/// Reads ads.android. A missing root, ads or android object returns null, while missing
		/// sub-sections keep the constructor defaults. Any exception is logged and also returns
		/// null.
		/// </summary>
		static AdParams LoadAdParams(string jsonString)
		{
			try
			{
				dr.JsonData root = dr.JsonData.ParseJson(jsonString);
				if(!root)
					return null;
				
				dr.JsonData ads;
				if(!root.GetObject("ads", out ads))
					return null;
				
				string name = "android";
				dr.JsonData platform;
				if(!ads.GetObject(name, out platform))
					return null;

				AdParams adParams = new AdParams();
				
				dr.JsonData adPlaces;
				if(platform.GetObject("ads", out adPlaces))
				{
					// rank

					adPlaces.GetInt("rank", out adParams.adsRank);

					// probability

					dr.JsonData adsProb;
					if(adPlaces.GetArray("prob", out adsProb))
					{
						int i = 0;
						foreach(dr.JsonValue value in adsProb.GetArrayEmumerator())
						{
							// Entries beyond the eleven placements are ignored; a shorter array
							// leaves later placements at their defaults.
							if(i >= adParams.adsProb.Length)
								break;
							
							value.GetValue_Float(out adParams.adsProb[i]);
							++i;
						}
					}

					// ad systems probability

					dr.JsonData adSystemsProb;
					if(adPlaces.GetObject("priorities", out adSystemsProb))
					{
						foreach(dr.JsonValue value in adSystemsProb.GetObjectEmumerator())
						{
							if(!value.isPair)
								continue;
							
							AdParams.AdPriority adPriority = new AdParams.AdPriority();
							
							if(!value.GetPairValue_Int(out adPriority.priority))
								continue;
							
							// Only positive weights enter the weighted draw, which keeps its sum
							// above zero.
							if(adPriority.priority <= 0)
								continue;
							
							value.GetPairKey(out adPriority.adName);
							adParams.adSystemsProb.Add(adPriority);
						}
					}
				}

				// moreApp ad

				dr.JsonData moreApp;
				if(platform.GetObject("moreApp", out moreApp))
				{
					foreach(dr.JsonValue value in moreApp.GetObjectEmumerator())
					{
						if(!value.isPair)
							continue;
						
						AdParams.AdPriority adPriority = new AdParams.AdPriority();

						if(!value.GetPairValue_Int(out adPriority.priority))
							continue;

						value.GetPairKey(out adPriority.adName);
						adParams.moreAppPriority.Add(adPriority);
					}
				}

				// rewarded video ad

				dr.JsonData rewardedVideo;
				if(platform.GetObject("rewardedVideo", out rewardedVideo))
				{
					foreach(dr.JsonValue value in rewardedVideo.GetObjectEmumerator())
					{
						if(!value.isPair)
							continue;
						
						AdParams.AdPriority adPriority = new AdParams.AdPriority();
						
						if(!value.GetPairValue_Int(out adPriority.priority))
							continue;

						value.GetPairKey(out adPriority.adName);
						adParams.rewardedVideoPriority.Add(adPriority);
					}
				}

				// Sorting here lets Init create providers in priority order.
				adParams.SortPriorities();

				return adParams;
			}
			catch (Exception ex)
			{
				dri.App.Error(ex.Message);
			}
			
			return null;
		}
	}
}
