namespace pellavel.ads
{
	//----------------------------------------------------------------------------------------------------
	// places in the game where an ad may be shown (index into the AdManager arrays of 11)
	//----------------------------------------------------------------------------------------------------
	public enum AdPlace
	{
		/// <summary>
		/// The numeric value is used as an array index, and PlayHaven sizes its arrays to these
		/// eleven places, so add new places at the end.
		/// </summary>
		AppLaunch,
		AppResume,
		BankOpen,
		IAPCancelled,
		Options,
		ReturnToMap,
		ShopOpen,
		StageComplete,
		TutorialStart,
		TutorialSkip,
		TutorialEnd
	}
}
