/*
 * Adapts the AdColony SDK to IRewardedVideoAdSystem by mapping each VideoReward to a zone. Init
 * configures the SDK once and wires three static callbacks, and before that the queries return
 * false, 0 or empty. While a video plays, music is muted and new shows are refused. When it
 * finishes, music is restored and the dismiss callback fires. Successful results are matched to a
 * reward by currency name and accumulated until dropped.
 */
namespace pellavel.ads
{
    /// <summary>
    /// AdColony rewarded video ad system. 
    /// </summary>
    public class AdColony : IRewardedVideoAdSystem
    {
        // app & zone IDs
        private const string APP_ID = "YOUR_ADCOLONY_APP_ID";
        private const string ZONE_ID_COINS = "YOUR_ADCOLONY_ZONE_ID_COINS";
        private const string ZONE_ID_ENERGY = "YOUR_ADCOLONY_ZONE_ID_ENERGY";
        private const string ZONE_ID_SUPPLIES = "YOUR_ADCOLONY_ZONE_ID_SUPPLIES";

        // video rewards
        private static int[] m_videoRewards = new int[3];

        // cached
        private static OnDismissAds m_dismissCallback;
        /// <summary>
        /// True between OnVideoStarted and OnVideoFinished; ShowRewardedVideo refuses to start
        /// another video while it is set.
        /// </summary>
        private static bool m_onVideo = false;
        /// <summary>
        /// Music setting saved when a video starts, so that OnVideoFinished can put it back.
        /// </summary>
        private static bool m_musicEnabled = false;
        private static bool m_initialized = false;

        #region IAdSystem interface implementation

        void IRewardedVideoAdSystem.Init(OnDismissAds dismissCallback, bool testMode, bool enableLogging)
        {
            // Repeated calls return here, so the first dismiss callback and SDK configuration stay
            // in effect.
            if (m_initialized) return;

            // cache calback
            m_dismissCallback = dismissCallback;

            // init
            global::AdColony.Configure(
                "2.0.0",
                APP_ID,
                new string[] { ZONE_ID_COINS, ZONE_ID_ENERGY, ZONE_ID_SUPPLIES }
            );
            // These static handlers drive m_onVideo, the music state and the reward bookkeeping.
            global::AdColony.OnVideoStarted = OnVideoStarted;
            global::AdColony.OnVideoFinished = OnVideoFinished;
            global::AdColony.OnV4VCResult = OnV4VCResult;

            // mark as initialized
            m_initialized = true;
        }

        bool IRewardedVideoAdSystem.onVideo
        {
            get { return m_onVideo; }
        }

        bool IRewardedVideoAdSystem.IsVideoAvailable(VideoReward reward)
        {
            if (!m_initialized) return false;
            return global::AdColony.IsVideoAvailable(GetZoneID(reward));
        }

        int IRewardedVideoAdSystem.GetVideoReward(VideoReward reward)
        {
            if (!m_initialized) return 0;
            // Reports what results actually credited, not the zone's configured amount.
            return m_videoRewards[(int)reward];
        }

        void IRewardedVideoAdSystem.DropVideoReward(VideoReward reward)
        {
            UnityEngine.Debug.Log("AdColony: drop reward");
            if (m_initialized) m_videoRewards[(int)reward] = 0;
        }

        string IRewardedVideoAdSystem.GetVideoRewardCurrencyName(VideoReward reward)
        {
            if (!m_initialized) return string.Empty;
            return global::AdColony.GetV4VCName(GetZoneID(reward));
        }

        int IRewardedVideoAdSystem.GetVideoRewardAmount(VideoReward reward)
        {
            if (!m_initialized) return 0;
            // Asks the SDK for the zone's configured amount, unlike GetVideoReward, which reports
            // credited totals.
            return global::AdColony.GetV4VCAmount(GetZoneID(reward));
        }

        bool IRewardedVideoAdSystem.ShowRewardedVideo(VideoReward reward)
        {
            // Returns false before Init or while a video is playing, without contacting the SDK.
            if (!m_initialized || m_onVideo) return false;
            return global::AdColony.ShowV4VC(false, GetZoneID(reward));
        }

        #endregion

        public void ManualUpdate()
        {
        }

        #region AdColony callbacks
        private static string GetZoneID(VideoReward reward)
        {
            switch (reward)
            {
                case VideoReward.Coins: return ZONE_ID_COINS;
                case VideoReward.Energy: return ZONE_ID_ENERGY;
                case VideoReward.Supplies: return ZONE_ID_SUPPLIES;
                default: return string.Empty;
            }
        }
        /// <summary>
        /// Matching in OnV4VCResult is by exact string comparison, so these names must equal the
        /// currency names the SDK reports.
        /// </summary>
        private static string GetZoneCurrencyName(VideoReward reward)
        {
            switch (reward)
            {
                case VideoReward.Coins: return "Zombie Coins";
                case VideoReward.Energy: return "Energy";
                case VideoReward.Supplies: return "Supplies";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// The music setting is captured before muting. Reversing these steps would save false and
        /// leave music off after the video.
        /// </summary>
        private static void OnVideoStarted()
        {
            // cache on video
            m_onVideo = true;

            // store music & stop it
            m_musicEnabled = dr.Sound.musicEnabled;
            dr.Sound.musicEnabled = false;
        }

        /// <summary>
        /// The playing flag is cleared before the dismiss callback runs, so that callback can
        /// already start another video.
        /// </summary>
        private static void OnVideoFinished(bool adShown)
        {
            // cache on video
            m_onVideo = false;

            // restore music
            dr.Sound.musicEnabled = m_musicEnabled;

            // cache on dismiss
            if (m_dismissCallback != null) m_dismissCallback();
        }

        private static void OnV4VCResult(bool success, string currencyName, int amount)
        {
            if (!success) return;

            // Each index is cast to VideoReward and its currency name is compared. The first match
            // is credited and the loop stops, so an unknown name credits nothing.
            for (int i = 0; i < 3; i++)
            {
                if (currencyName != GetZoneCurrencyName((VideoReward)i)) continue;

                // store reward
                m_videoRewards[i] += CR(amount);
                
                // DR_STAT
                global::DR_STAT.OnAdColonyRewardGot(currencyName, amount);

                // gotcha
                break;
            }
        }

        /// <summary>
        /// Clamps a reported amount: negative values give 0, 0 and 1 pass through unchanged, and
        /// anything larger gives 1. For example, a result of 5 adds just 1.
        /// </summary>
        private static int CR(int amount)
        {
            if(amount < 0){
                return 0;
            }
            switch(amount){
            case 0: return amount;
            case 1: return amount;
            default:
                return 1;
            }
        }

        #endregion
    }
}
