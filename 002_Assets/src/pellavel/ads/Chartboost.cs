/*
 * Adapts the Chartboost SDK's static API to the interstitial, more-apps and rewarded-video
 * interfaces. All state is static, so every instance shares one initialization, one dismiss
 * callback and one set of reward counters. Init loads and instantiates the SDK prefab and
 * subscribes to its events. Those events track whether a video is playing, mute music during it,
 * add completed-video rewards per reward type and report dismissals back through the callback.
 * AdManager reads the accumulated rewards and later clears them with DropVideoReward.
 */
using UnityEngine;
using ChartboostSDK;

namespace pellavel.ads
{
	public class Chartboost : IAdSystem, IMoreAppAd, IRewardedVideoAdSystem
	{
		private static bool m_initialized = false;
		private static bool m_onVideo = false;

		private static OnDismissAds m_dismissCallback;
		/// <summary>
		/// The music setting saved when a video starts, restored when it is dismissed.
		/// </summary>
		private static bool m_musicEnabled = false;

		/// <summary>
		/// Pending reward count per VideoReward value, raised by OnCompleteRewardedVideo and zeroed
		/// by DropVideoReward.
		/// </summary>
		private static int[] m_videoRewards = new int[3];
		private static int m_badges = 0;

		int IMoreAppAd.GetMoreAppBadges(AdPlace adPlace)
		{
			if(!m_initialized)
				return 0;

			// The badge count drawn at Init is reported only while the SDK says more-apps content
			// is cached for this location.
			return ChartboostSDK.Chartboost.hasMoreApps(GetCBLocation(adPlace)) ? m_badges : 0;
		}
		
		bool IMoreAppAd.MoreAppAvailableWhenZero(AdPlace adPlace)
		{
			return false;
		}
		
		bool IMoreAppAd.LoadMoreApp(AdPlace adPlace)
		{
			if(!m_initialized)
				return false;

			// Returns true once the cache request is made, not when content has actually loaded.
			ChartboostSDK.Chartboost.cacheMoreApps(GetCBLocation(adPlace));
			return true;
		}
		
		bool IMoreAppAd.ShowMoreApp(AdPlace adPlace)
		{
			if(!m_initialized)
				return false;

			ChartboostSDK.Chartboost.showMoreApps(GetCBLocation(adPlace));
			return true;
		}

		bool IAdSystem.LoadAd(AdPlace adPlace)
		{
			if(!m_initialized)
				return false;
			
			ChartboostSDK.Chartboost.cacheInterstitial(GetCBLocation(adPlace));
			return true;
		}
		
		bool IAdSystem.ShowAd(AdPlace adPlace)
		{
			if(!m_initialized)
				return false;
			
			CBLocation location = GetCBLocation(adPlace);
			ChartboostSDK.Chartboost.showInterstitial(location);
			return true;
		}

		/// <summary>
		/// True from the moment the SDK is about to display a video until it is dismissed.
		/// </summary>
		bool IRewardedVideoAdSystem.onVideo
		{
			get { return m_onVideo; }
		}

		bool IRewardedVideoAdSystem.IsVideoAvailable(VideoReward reward)
		{
			if(!m_initialized)
				return false;

			return ChartboostSDK.Chartboost.hasRewardedVideo(GetCBLocation(reward));
		}
		
		int IRewardedVideoAdSystem.GetVideoReward(VideoReward reward)
		{
			if(!m_initialized)
				return 0;

			return m_videoRewards[(int)reward];
		}
		
		void IRewardedVideoAdSystem.DropVideoReward(VideoReward reward)
		{
			if(m_initialized)
				m_videoRewards[(int)reward] = 0;
		}
		
		string IRewardedVideoAdSystem.GetVideoRewardCurrencyName(VideoReward reward)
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
		/// Each completed video adds at most 1, so the per-video amount is always 1.
		/// </summary>
		int IRewardedVideoAdSystem.GetVideoRewardAmount(VideoReward reward)
		{
			return 1;
		}
		
		bool IRewardedVideoAdSystem.ShowRewardedVideo(VideoReward reward)
		{
			// Refuses while a video is already playing.
			if(!m_initialized || m_onVideo)
				return false;
			
			CBLocation location = GetCBLocation(reward);
			ChartboostSDK.Chartboost.showRewardedVideo(location);
			return true;
		}

		/// <summary>
		/// If the prefab fails to load, m_initialized stays false, so every call reports nothing
		/// available and a later Init tries again. The dismiss callback and badge count are already
		/// set by then.
		/// </summary>
		public void Init(OnDismissAds dismissCallback, bool testMode, bool enableLogging)
		{
			if(m_initialized)
				return;
			
			m_dismissCallback = dismissCallback;

			m_badges = dr.Rand.Random(1, 3); // random badge count
			
			CBSettings.SetAndroidPlatformIndexStatic(0);
			ChartboostSDK.Chartboost prefab = Resources.Load<ChartboostSDK.Chartboost>("Core/Chartboost");
			if(!prefab)
			{
				dri.App.Error("unable to load Chartboost object prefab");
				return;
			}

			Object.Instantiate(prefab);
			
			ChartboostSDK.Chartboost.didDismissInterstitial += OnDismissInterstitial;
			
			ChartboostSDK.Chartboost.didCompleteRewardedVideo += OnCompleteRewardedVideo;
			ChartboostSDK.Chartboost.didDismissRewardedVideo += OnDismissRewardedVideo;
			
			ChartboostSDK.Chartboost.didFailToLoadRewardedVideo += OnFailToLoadRewardedVideo;
			ChartboostSDK.Chartboost.willDisplayVideo += OnWillDisplayVideo;
			ChartboostSDK.Chartboost.shouldDisplayRewardedVideo += OnShouldDisplayRewardedVideo;
			
			m_initialized = true;
		}

		public void ManualUpdate()
		{
		}

		private CBLocation GetCBLocation(AdPlace adPlace)
		{
			switch(adPlace)
			{
				case AdPlace.AppLaunch:			return CBLocation.Startup;
				case AdPlace.AppResume:			return CBLocation.Pause;
				case AdPlace.ReturnToMap:		return CBLocation.GameScreen;
				case AdPlace.StageComplete:		return CBLocation.LevelComplete;
				case AdPlace.TutorialStart:		return CBLocation.locationFromName("TutorialStart");
				case AdPlace.TutorialEnd:		return CBLocation.locationFromName("TutorialEnd");
				case AdPlace.TutorialSkip:		return CBLocation.locationFromName("TutorialSkip");
				case AdPlace.ShopOpen:			return CBLocation.ItemStore;
				case AdPlace.BankOpen:			return CBLocation.IAPStore;
				case AdPlace.IAPCancelled:		return CBLocation.locationFromName("IAPCancelled");
				case AdPlace.Options:			return CBLocation.Settings;
				default:						return CBLocation.Default;
			}
		}

		/// <summary>
		/// Each reward type has its own named location; OnCompleteRewardedVideo matches on these
		/// same names to credit the reward.
		/// </summary>
		private CBLocation GetCBLocation(VideoReward reward)
		{
			switch(reward)
			{
				case VideoReward.Coins:			return CBLocation.locationFromName("VideoCoins");
				case VideoReward.Energy:		return CBLocation.locationFromName("VideoEnergy");
				case VideoReward.Supplies:		return CBLocation.locationFromName("VideoSupplies");
				default:						return CBLocation.Default;
			}
		}

		/// <summary>
		/// Requests a video for every reward location plus the default one.
		/// </summary>
		private void CacheVideos()
		{
			ChartboostSDK.Chartboost.cacheRewardedVideo(GetCBLocation(VideoReward.Coins));
			ChartboostSDK.Chartboost.cacheRewardedVideo(GetCBLocation(VideoReward.Energy));
			ChartboostSDK.Chartboost.cacheRewardedVideo(GetCBLocation(VideoReward.Supplies));
			ChartboostSDK.Chartboost.cacheRewardedVideo(CBLocation.Default);
		}

		/// <summary>
		/// If a video was marked as playing, music is restored first; AdManager is then told that
		/// the ad has closed.
		/// </summary>
		void OnDismissInterstitial(CBLocation location)
		{
			if(m_onVideo)
			{
				m_onVideo = false;
				dr.Sound.musicEnabled = m_musicEnabled;
			}

			if(m_dismissCallback != null)
				m_dismissCallback();
		}

		/// <summary>
		/// The SDK's reward is capped at 1 per completion, so a reported 5 adds 1. Locations with
		/// other names, such as the default, credit nothing.
		/// </summary>
		void OnCompleteRewardedVideo(CBLocation location, int reward)
		{
			if(reward > 1)
				reward = 1;

			switch(location.ToString())
			{
				case "VideoCoins": m_videoRewards[(int)VideoReward.Coins] += reward; break;
				case "VideoEnergy": m_videoRewards[(int)VideoReward.Energy] += reward; break;
				case "VideoSupplies": m_videoRewards[(int)VideoReward.Supplies] += reward; break;
			}
		}
		
		/// <summary>
		/// Restores the music and starts caching the next videos.
		/// </summary>
		void OnDismissRewardedVideo(CBLocation location)
		{
			m_onVideo = false;
			
			dr.Sound.musicEnabled = m_musicEnabled;
			CacheVideos();
		}
		
		void OnFailToLoadRewardedVideo(CBLocation location, CBImpressionError error)
		{
		}
		
		bool OnShouldDisplayRewardedVideo(CBLocation location)
		{
			m_onVideo = true;
			return true;
		}
		
		/// <summary>
		/// Saves the current music setting before muting so that the dismiss handlers can restore
		/// it.
		/// </summary>
		void OnWillDisplayVideo(CBLocation location)
		{
			m_onVideo = true;
			
			m_musicEnabled = dr.Sound.musicEnabled;
			dr.Sound.musicEnabled = false;
		}
	}
}
