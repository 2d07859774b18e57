/*
 * Wraps Unity Ads behind the interstitial and rewarded-video interfaces, with all of its state
 * held in static fields. Init must run first. It loads the AdParams asset, registers each zone by
 * name with a reward counter of zero, and initializes the ad library. Until then every method
 * returns false, zero or an empty string. A rewarded request turns the reward's enum name into a
 * zone, checks that the zone is ready and shows it. A finished view increments that zone's
 * counter, which GetVideoReward reads and DropVideoReward resets. The dismiss callback runs after
 * every show result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

using ChartboostSDK;
using dr;

namespace pellavel.ads
{
    public class UnityAds : IAdSystem, IRewardedVideoAdSystem
    {
        /// <summary>
        /// Stored by the first Init that succeeds, and invoked at the end of both kinds of ad.
        /// </summary>
        static OnDismissAds m_dismissCallback = null;
        static Dictionary<string, VideoZone> m_zones = new Dictionary<string, VideoZone>();
        /// <summary>
        /// Counts finished views per zone name that have not yet been dropped. Its keys match those
        /// of m_zones.
        /// </summary>
        static Dictionary<string, int> m_videoRewards = new Dictionary<string, int>();

        static bool m_initialized = false;

        bool IRewardedVideoAdSystem.onVideo
        {
            get { return m_initialized ? Advertisement.isShowing : false; }
        }
        bool IRewardedVideoAdSystem.IsVideoAvailable(VideoReward reward)
        {
            if (!m_initialized)
                return false;

            VideoZone zone = GetZone(reward);
            // The implicit bool conversion of VideoZone is false for null, so an unknown reward
            // name fails here.
            if (!zone)
                return false;

            return Advertisement.isReady(zone.id);
        }
        int IRewardedVideoAdSystem.GetVideoReward(VideoReward reward)
        {
            // The key is the enum member name, which has to match a configured zone name.
            if (!m_initialized || !m_videoRewards.ContainsKey(reward.ToString()))
                return 0;

            return m_videoRewards[reward.ToString()];
        }
        void IRewardedVideoAdSystem.DropVideoReward(VideoReward reward)
        {
            if (!m_initialized || !m_videoRewards.ContainsKey(reward.ToString()))
                return;

            m_videoRewards[reward.ToString()] = 0;
        }
        string IRewardedVideoAdSystem.GetVideoRewardCurrencyName(VideoReward reward)
        {
            if (!m_initialized)
                return string.Empty;

            VideoZone zone = GetZone(reward);
            if (!zone)
                return string.Empty;

            return zone.currency;
        }
        int IRewardedVideoAdSystem.GetVideoRewardAmount(VideoReward reward)
        {
            if (!m_initialized)
                return 0;

            VideoZone zone = GetZone(reward);

            // The amount is one whenever the reward has a zone, and zero otherwise.
            return zone ? 1 : 0;
        }
        bool IRewardedVideoAdSystem.ShowRewardedVideo(VideoReward reward)
        {
            // Refuses to start a second ad while one is already on screen.
            if (!(m_initialized) || Advertisement.isShowing)
                return false;

            VideoZone vz = GetZone(reward);
            if (!vz)
                return false;

            if (!Advertisement.isReady(vz.id))
                return false;

            Advertisement.Show(vz.id, new ShowOptions()
            {
                pause = true,
                resultCallback = (ShowResult results) => {
                    // Only a finished view counts. Skipped or failed views still fire the dismiss
                    // callback. The increment cannot miss a key, because Init added each zone to
                    // both dictionaries together.
                    if (results == ShowResult.Finished)
                        m_videoRewards[vz.name]++;

                    if (m_dismissCallback != null)
                        m_dismissCallback();
                }
            });

            return true;
        }

        bool IAdSystem.LoadAd(AdPlace adPlace)
        {
            if (!m_initialized)
                return false;

            // no way to precache ad

            return true;
        }
        bool IAdSystem.ShowAd(AdPlace adPlace)
        {
            if (!m_initialized)
                return false;
            
            // The placement id comes from the enum name, not from AdParams.
            string placement = GetAdPlace(adPlace);
            if (!Advertisement.isReady(placement))
                return false;

            Advertisement.Show(placement, new ShowOptions() {
                pause = true,
                resultCallback = (ShowResult results) => {
                    if (m_dismissCallback != null)
                        m_dismissCallback();
                }
            });

            return true;
        }
        
        public void Init(OnDismissAds dismissCallback, bool testMode, bool enableLogging)
        {
            // Calling Init again does nothing, so the first callback and test mode stay in effect.
            if (m_initialized)
                return;

            if (!Advertisement.isSupported)
                return;

            // If ads are unsupported or the asset is missing, the class stays uninitialized and
            // every call returns its default.
            var _adParams = Resources.Load<AdParams>("Core/Ads/UnityAds");
            if (_adParams == null)
                return;
            
            m_dismissCallback = dismissCallback;
            
            VideoZone[] videoZones = _adParams.GetZones();
            for (int i = 0; i < videoZones.Length; ++i)
            {
                // Dictionary.Add throws on a duplicate name, so zone names must be unique for Init
                // to complete.
                m_videoRewards.Add(videoZones[i].name, 0);
                m_zones.Add(videoZones[i].name, videoZones[i]);
            }
            
            // Errors, warnings and info are always logged, and enableLogging adds debug output.
            if (enableLogging)
                Advertisement.debugLevel = Advertisement.DebugLevel.ERROR | Advertisement.DebugLevel.WARNING | Advertisement.DebugLevel.INFO | Advertisement.DebugLevel.DEBUG;
            else
                Advertisement.debugLevel = Advertisement.DebugLevel.ERROR | Advertisement.DebugLevel.WARNING | Advertisement.DebugLevel.INFO;

            Advertisement.allowPrecache = true;
            Advertisement.Initialize(_adParams.appID, testMode);

            // Set last, so the other methods become active only after Initialize has been called.
            m_initialized = true;
        }

        public void ManualUpdate()
        {
        }

        static VideoZone GetZone(VideoReward reward)
        {
            return GetZone(reward.ToString());
        }
        static VideoZone GetZone(string name)
        {
            VideoZone zone;

            m_zones.TryGetValue(name, out zone);

            return zone;
        }
        static string GetAdPlace(AdPlace adPlace)
        {
            string name = adPlace.ToString();

            // Lowercases only the first letter, so a value named MainMenu becomes "mainMenu".
            return name.ToLower()[0] + name.Substring(1);
        }
    }

}
