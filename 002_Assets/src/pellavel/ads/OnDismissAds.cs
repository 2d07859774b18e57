namespace pellavel.ads
{
	//----------------------------------------------------------------------------------------------------
	// called by an ad system when the ad it showed is closed
	//----------------------------------------------------------------------------------------------------
	public delegate void OnDismissAds();
}
