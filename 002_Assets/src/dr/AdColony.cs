/*
 * Wraps the global AdColony plugin for two rewarded-video zones, one paying coins and one paying
 * energy. Init stores both zone IDs and hooks three plugin callbacks; before it runs, the
 * availability, name and amount queries return false, empty or zero and the show calls do nothing.
 * Granted rewards build up in static totals that the game reads and clears with the DropReward
 * methods, and music is muted while each video plays.
 */
using UnityEngine;

namespace dr
{
	public class AdColony
	{
		private static int m_rewardCoins = 0;
		private static int m_rewardEnergy = 0;
		private static bool m_onVideo = false;
		private static bool m_musicEnabled = false;
		private static bool m_initialized = false;
		private static string m_coinsZoneID = string.Empty;
		private static string m_energyZoneID = string.Empty;
		
		public static void Init(string appVersion, string appID, string coinsZoneID, string energyZoneID)
		{
			// A repeated call is ignored, so the first call's zone IDs and callbacks stay in
			// force.
			if (m_initialized)
				return;
			m_coinsZoneID = coinsZoneID;
			m_energyZoneID = energyZoneID;
			global::AdColony.Configure(appVersion, appID, new string[]{ coinsZoneID, energyZoneID });
			global::AdColony.OnVideoStarted = OnVideoStarted;
			global::AdColony.OnVideoFinished = OnVideoFinished;
			global::AdColony.OnV4VCResult = OnV4VCResult;
			m_initialized = true;
		}

		public static bool onVideo { get { return m_onVideo; } }

		public static bool videoAvailable_Coins
		{
			get { return m_initialized ? global::AdColony.IsVideoAvailable(m_coinsZoneID) : false; }
		}

		public static bool videoAvailable_Energy
		{
			get { return m_initialized ? global::AdColony.IsVideoAvailable(m_energyZoneID) : false; }
		}

		public static int reward_Coins { get { return m_rewardCoins; } }

		public static int reward_Energy { get { return m_rewardEnergy; } }

		public static string rewardCurrencyName_Coins
		{
			get { return m_initialized ? global::AdColony.GetV4VCName(m_coinsZoneID) : string.Empty; }
		}

		public static string rewardCurrencyName_Energy
		{
			get { return m_initialized ? global::AdColony.GetV4VCName(m_energyZoneID) : string.Empty; }
		}

		public static int rewardAmount_Coins
		{
			// Passes the advertised amount through CRC, so it matches what OnV4VCResult would add.
			get { return m_initialized ? CRC(global::AdColony.GetV4VCAmount(m_coinsZoneID)) : 0; }
		}

		public static int rewardAmount_Energy
		{
			get { return m_initialized ? CRE(global::AdColony.GetV4VCAmount(m_energyZoneID)) : 0; }
		}

		public static void ShowVideo_Coins()
		{
			// Does nothing before Init, or between a video's start and finish callbacks.
			if (!m_initialized || m_onVideo)
				return;
			global::AdColony.ShowV4VC(false, m_coinsZoneID);
		}

		public static void ShowVideo_Energy()
		{
			if (!m_initialized || m_onVideo)
				return;
			global::AdColony.ShowV4VC(false, m_energyZoneID);
		}

		/// <summary>
		/// Clears the coin total built up by OnV4VCResult.
		/// </summary>
		public static void DropReward_Coins()
		{
			m_rewardCoins = 0;
		}

		public static void DropReward_Energy()
		{
			m_rewardEnergy = 0;
		}

		private static void OnVideoStarted()
		{
			m_onVideo = true;
			// Saves the current setting so OnVideoFinished restores it instead of forcing music
			// on.
			m_musicEnabled = Sound.musicEnabled;
			Sound.musicEnabled = false;
		}

		private static void OnVideoFinished(bool adShown)
		{
			m_onVideo = false;
			Sound.musicEnabled = m_musicEnabled;
		}

		private static void OnV4VCResult(bool success, string currencyName, int amount)
		{
			if (!success)
				return;
			// The zone is found by matching the currency name. If both zones share a name, coins
			// win; a name matching neither adds nothing but is still reported.
			if (currencyName == rewardCurrencyName_Coins)
				m_rewardCoins += CRC(amount);
			else if (currencyName == rewardCurrencyName_Energy)
				m_rewardEnergy += CRE(amount);
			// The statistics call receives the raw amount, not the clamped one.
			DR_STAT.OnAdColonyRewardGot(currencyName, amount);
		}

		/// <summary>
		/// Negative amounts give 0, amounts from 0 to 2 pass through, and larger ones give 1; for
		/// example, 2 gives 2 and 5 gives 1.
		/// </summary>
		private static int CRC(int amount) { return amount < 0 ? 0 : (amount <= 2 ? amount : 1); }
		/// <summary>
		/// Clamps the amount to 0 or 1; for example, 3 gives 1 and -2 gives 0.
		/// </summary>
		private static int CRE(int amount) { return Mathf.Clamp(amount, 0, 1); }
	}
}
