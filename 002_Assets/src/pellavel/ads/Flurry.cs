/*
 * All state is static, so every instance shares one reward tally and one playing video.
 * ShowRewardedVideo mutes music and marks a video as playing. The next ManualUpdate counts one
 * unit for that reward, restores the music and calls the dismiss callback. The game reads the
 * tally with GetVideoReward and clears it with DropVideoReward.
 */
using UnityEngine;

namespace pellavel.ads
{
	//----------------------------------------------------------------------------------------------------
	// Flurry rewarded video. No Flurry SDK is in the project: a video is always ready, it plays from
	// ShowRewardedVideo to the next ManualUpdate, where it ends and its reward is stored.
	//----------------------------------------------------------------------------------------------------
	public class Flurry : IRewardedVideoAdSystem
	{
		/// <summary>
		/// One counter each for Coins, Energy and Supplies, indexed by the VideoReward value.
		/// </summary>
		private static int[] m_videoRewards = new int[3];

		private static OnDismissAds m_dismissCallback;
		private static bool m_onVideo = false;
		private static VideoReward m_videoReward = VideoReward.None;
		private static bool m_musicEnabled = false;
		private static bool m_initialized = false;

		//----------------------------------------------------------------------------------------------------
		public void Init(OnDismissAds dismissCallback, bool testMode, bool enableLogging)
		{
			// Only the first Init takes effect, so later calls keep the first dismiss callback.
			if(m_initialized)
				return;

			m_dismissCallback = dismissCallback;

			m_initialized = true;
		}

		public void ManualUpdate()
		{
			if(m_onVideo)
				OnVideoFinished();
		}

		//----------------------------------------------------------------------------------------------------
		// IRewardedVideoAdSystem
		//----------------------------------------------------------------------------------------------------
		bool IRewardedVideoAdSystem.onVideo
		{
			get { return m_onVideo; }
		}

		bool IRewardedVideoAdSystem.IsVideoAvailable(VideoReward reward)
		{
			// A video counts as available for every reward kind as soon as Init has run.
			return m_initialized;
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

		int IRewardedVideoAdSystem.GetVideoRewardAmount(VideoReward reward)
		{
			// The amount is 1 for every reward kind.
			return 1;
		}

		bool IRewardedVideoAdSystem.ShowRewardedVideo(VideoReward reward)
		{
			// Only one video can play at a time, so a second show is refused until the first
			// finishes.
			if(!m_initialized || m_onVideo)
				return false;

			OnVideoStarted(reward);
			return true;
		}

		//----------------------------------------------------------------------------------------------------
		// video
		//----------------------------------------------------------------------------------------------------
		static void OnVideoStarted(VideoReward reward)
		{
			m_onVideo = true;
			m_videoReward = reward;

			// The current music setting is saved before muting, so music that was already off
			// stays off afterwards.
			m_musicEnabled = dr.Sound.musicEnabled;
			dr.Sound.musicEnabled = false;
		}

		static void OnVideoFinished()
		{
			m_onVideo = false;

			// The None check keeps the -1 value from being used as an index.
			if(m_videoReward != VideoReward.None)
				m_videoRewards[(int)m_videoReward] += 1;
			m_videoReward = VideoReward.None;

			dr.Sound.musicEnabled = m_musicEnabled;

			// The callback runs after the state is reset, so it can start another video.
			if(m_dismissCallback != null)
				m_dismissCallback();
		}
	}
}
