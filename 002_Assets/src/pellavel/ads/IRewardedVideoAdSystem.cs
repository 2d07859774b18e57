namespace pellavel.ads
{
	//----------------------------------------------------------------------------------------------------
	// rewarded video ads: a finished video adds to the reward of its kind until the game drops it
	//----------------------------------------------------------------------------------------------------
	public interface IRewardedVideoAdSystem
	{
		void Init(OnDismissAds dismissCallback, bool testMode, bool enableLogging);

		/// <summary>
		/// True while a video plays. ShowRewardedVideo refuses to start another during that time.
		/// </summary>
		bool onVideo { get; }

		bool IsVideoAvailable(VideoReward reward);
		int GetVideoReward(VideoReward reward);
		void DropVideoReward(VideoReward reward);
		string GetVideoRewardCurrencyName(VideoReward reward);
		int GetVideoRewardAmount(VideoReward reward);
		bool ShowRewardedVideo(VideoReward reward);

		/// <summary>
		/// The Flurry system ends its video here, so this must be called regularly.
		/// </summary>
		void ManualUpdate();
	}
}
