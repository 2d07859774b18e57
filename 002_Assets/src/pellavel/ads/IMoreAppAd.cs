/*
 * Contract for a "more games" ad source. Each method takes the AdPlace that asks, and Init
 * receives the callback to run when the shown ad closes.
 */
namespace pellavel.ads
{
	//----------------------------------------------------------------------------------------------------
	// "more games" ads with badge counts (AdManager.ChooseMoreApp / ShowMoreApp)
	//----------------------------------------------------------------------------------------------------
	public interface IMoreAppAd
	{
		void Init(OnDismissAds dismissCallback, bool testMode, bool enableLogging);

		int GetMoreAppBadges(AdPlace adPlace);
		bool MoreAppAvailableWhenZero(AdPlace adPlace);
		bool LoadMoreApp(AdPlace adPlace);
		bool ShowMoreApp(AdPlace adPlace);
	}
}
