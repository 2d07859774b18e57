/*
 * Holds shared values: music crossfade and volume levels, time limits in seconds for waiting on
 * network answers, and external addresses opened by the game.
 */
namespace dr
{
	//--------------------------------------------------------------------------------
	//Constants
	//--------------------------------------------------------------------------------
	public static class Constants
	{
		// music
		public const float musicCrossfadeDuration = 1.0f;
		public const float musicVolume_Pause = 0.3f;
		public const float musicVolume_Win = 0.5f;

		// waiting for an answer (seconds)
		public const float waitMultiplayerJoinTime = 20.0f;
		public const float waitPostTime = 30.0f;
		public const float waitProductListTime = 10.0f;
		public const float waitPurchaseTime = 60.0f;
		public const float waitUploadGameData = 20.0f;

		// addresses (placeholders: the game's own addresses are not in its code)
		public const string deadRouteUrl_Site = "https://dead-route.example";
		public const string galreNex_MobileSiteUrl = "https://m.galrenex.example";
		public const string galreNex_TwitterUrl = "https://twitter.example/galrenex";
		/// <summary>
		/// A mailto URI whose subject and body are percent-encoded, so spaces and link characters
		/// survive in the URI.
		/// </summary>
		public const string inviteFriends_emailURL = "mailto:?subject=Dead%20Route&body=https%3A%2F%2Fdead-route.example";
		public const string privacyUrl = "https://galrenex.example/privacy";
		public const string rateUsURL = "market://details?id=com.galrenex.deadroute";
		public const string supportUrl = "mailto:support@galrenex.example";
	}
}
