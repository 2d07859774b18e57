namespace pellavel.ads
{
	//----------------------------------------------------------------------------------------------------
	// interstitial ads shown at the ad places (AdManager.LoadAd / ShowAd)
	//----------------------------------------------------------------------------------------------------
	public interface IAdSystem
	{
		/// <summary>
		/// Later calls after a successful Init do nothing in every system shown.
		/// </summary>
		void Init(OnDismissAds dismissCallback, bool testMode, bool enableLogging);

		/// <summary>
		/// LoadAd prepares an ad and ShowAd displays it. Both return false when the system is not
		/// initialized.
		/// </summary>
		bool LoadAd(AdPlace adPlace);
		bool ShowAd(AdPlace adPlace);
	}
}
