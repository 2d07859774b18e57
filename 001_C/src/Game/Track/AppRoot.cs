/*
 * Static hub that starts the app's core services in a fixed order, exposes them and the frame
 * timers through accessors, and relays pause and quit to analytics, sound and the account. Each
 * UpdateTimers call advances the clock, refreshes the analytics day counters when the clock's
 * passport changes, tracks game time and real time, and fires the 15, 30 and 60 minute play-time
 * events once each, storing progress in the account's local settings. Reload swaps in
 * server-provided preferences and rebuilds the clock, account and session state.
 */
using System;
using UnityEngine;
using dr;

namespace Game.Track {
    public class AppRoot {
        #region Methods

        /// <summary>
        /// Order matters: preferences and the clock are ready before Analytics.Initialize, which
        /// reads the prefs and the UTC time. deviceId and bundleVersion are set before it because
        /// its common event properties read them. The account exists before BeginSession reads its
        /// local settings.
        /// </summary>
        protected static void Initialize(dri.App.InitData data) {
            //---- Data Variables ----//

            deviceId = SystemInfo.deviceUniqueIdentifier;
            deviceName = SystemInfo.deviceName;
            deviceModel = SystemInfo.deviceModel;
            bundleVersion = data.bundleVersion;

            //---- Internal Systems ----//

            Layers.Init();
            if (!preferences.Load()) {
                preferences.Save();
            }

            clock.Init();

            // Without the GlobalParams resource, a new object carrying a GlobalParams component is
            // created, and Reset is called on it instead of Init.
            globalParams = Resources.Load(StringTable.GetString272(), typeof(GlobalParams)) as GlobalParams;
            if (globalParams) {
                globalParams.Init();
            } else {
                var objGlobalParams = new GameObject(StringTable.GetString273());
                globalParams = objGlobalParams.AddComponent<GlobalParams>();
                globalParams.Reset();
            }

            Analytics.Initialize();
            Quality.Init(data.lowQuality);
            Sound.Initialize();

            if (globalParams._Fonts) {
                globalParams._Fonts.Init();
            }

            account = new Account(true);
            BeginSession();

            social.Init();
        }

        protected static void AuthenticateSocial() {
            social.Authenticate();
        }

        public static string DeviceId() {
            return deviceId;
        }

        public static string BundleVersion() {
            return bundleVersion;
        }

        public static GlobalParams GlobalParameters() {
            return globalParams;
        }

        public static dr.PlayerPreferences Prefs() {
            return preferences;
        }

        public static Account CurrentAccount() {
            return account;
        }

        public static dr.Social SocialService() {
            return social;
        }

        public static float DeltaTime() {
            return deltaTime;
        }

        public static float TotalPlayTime() {
            return totalPlayTime;
        }

        public static float TimeSinceLevelLoad() {
            return Time.timeSinceLevelLoad;
        }

        public static float FrameDelta() {
            return frameDelta;
        }

        public static float SessionTime() {
            return sessionTime;
        }

        public static DateTime TimeUTC() {
            return clock.timeUTC;
        }

        public static bool IsClockReady() {
            return clock.onTimeSynk;
        }

        public static bool IsPaused() {
            return paused;
        }

        public static void ResetAccount() {
            account = new Account(false);
        }

        /// <summary>
        /// Returns false without changing any state when the server data is not loaded. Otherwise
        /// analytics reloads its values and opens a new session, the clock is replaced, the account
        /// is recreated and saved, and a new app session is counted.
        /// </summary>
        public static bool Reload(string data) {
            if (!preferences.LoadFromServer(data)) {
                return false;
            }

            Analytics.LoadPrefs();

            clock = new dr.Time();
            clock.Init();

            lastTimePassport = -1;

            account = new Account(true);
            account.Save();

            BeginSession();

            social.Load();
            return true;
        }

        /// <summary>
        /// deltaTime and totalPlayTime are game time and stay still while paused; frameDelta and
        /// sessionTime come from realtimeSinceStartup and ignore paused.
        /// </summary>
        protected static void UpdateTimers() {
            clock.ManualUpdate();
            var timePassport = clock.passport;
            if (timePassport != lastTimePassport) {
                lastTimePassport = timePassport;
                Analytics.UpdateDailyCounters();
            }

            deltaTime = paused ? 0.0f : Time.deltaTime;
            totalPlayTime += deltaTime;

            var now = Time.realtimeSinceStartup;

            frameDelta = now - lastRealtime;

            lastRealtime = now;
            sessionTime += frameDelta;

            // Only the next threshold is checked per call, at 900, 1800 and 3600 seconds of
            // earlier plus current play. For example, an account restored with 2000 seconds at
            // Sent_None sends the 15 minute event on one call, the 30 minute event on the next,
            // then waits for 3600.
            switch (timeEvent) {
                case Account.LocalSettings.TimeEvent.Sent_None: //~ zero
                    if (cumulativeSessionTime + sessionTime >= 900f) {
                        DR_STAT.OnTimeEvent_15();
                        timeEvent = Account.LocalSettings.TimeEvent.Sent_15;
                        SaveSessionTime();
                    }
                    break;
                case Account.LocalSettings.TimeEvent.Sent_15: //~ after 15 min
                    if (cumulativeSessionTime + sessionTime >= 1800f) {
                        DR_STAT.OnTimeEvent_30();
                        timeEvent = Account.LocalSettings.TimeEvent.Sent_30;
                        SaveSessionTime();
                    }
                    break;
                case Account.LocalSettings.TimeEvent.Sent_30: //~ after 30 min
                    if (cumulativeSessionTime + sessionTime >= 3600f) {
                        DR_STAT.OnTimeEvent_60();
                        timeEvent = Account.LocalSettings.TimeEvent.Sent_60;
                        SaveSessionTime();
                    }
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Restores the saved cumulative time and time-event state and increments the session
        /// number, writing the settings back through the property without saving the account.
        /// </summary>
        private static void BeginSession() {
            var ls = account.localSettings;
            cumulativeSessionTime = ls.cumulativeSessionTime;
            timeEvent = ls.timeEvent;
            ls.sessionNumber = ls.sessionNumber + 1;
            account.localSettings = ls;
        }

        /// <summary>
        /// Stores the floor of earlier plus current seconds: 100 saved and 50.7 current gives 150.
        /// cumulativeSessionTime is left unchanged and sessionTime keeps growing, so repeated saves
        /// overwrite the total instead of adding to it.
        /// </summary>
        private static void SaveSessionTime() {
            if (account == null) {
                return;
            }

            var ls = account.localSettings;
            ls.cumulativeSessionTime = Mathf.FloorToInt(cumulativeSessionTime + sessionTime);
            ls.timeEvent = timeEvent;
            account.localSettings = ls;
            account.SaveLocalSettings();
        }

        protected static void UpdateSocialAndSound() {
            social.ManualUpdate();
            Sound.Update(deltaTime, frameDelta);
        }

        /// <summary>
        /// On pause, the session time and local settings are saved, analytics writes its counters,
        /// and the account is saved last; resuming only notifies the clock, analytics and sound.
        /// </summary>
        protected static void OnApplicationPause(bool pause) {
            clock.OnPause(pause);

            if (pause) {
                SaveSessionTime();
            }

            Analytics.OnPause(pause);
            Sound.Pause(pause);

            if (pause && CurrentAccount() != null) {
                CurrentAccount().Save();
            }
        }

        protected static void OnApplicationQuit() {
            Analytics.OnQuit();
        }

        /// <summary>
        /// Resetting lastRealtime on resume makes the next frameDelta count from this moment
        /// instead of including the paused span.
        /// </summary>
        public static void SetPaused(bool pause) {
            paused = pause;
            if (!pause) {
                lastRealtime = Time.realtimeSinceStartup;
            }
            Time.timeScale = pause ? 0 : 1;
        }

        /// <summary>
        /// Keeps the first object with the sector tag and deactivates it; extra tagged objects are
        /// destroyed after a warning. Children with SectorPrepared are marked not in use and kept,
        /// and any other child with the wrong tag or left active is logged and destroyed. Returns
        /// null with an error when no tagged object exists.
        /// </summary>
        protected static GameObject FindSectorRoot() {
            var sectors = GameObject.FindGameObjectsWithTag(StringTable.GetString274());
            if (sectors.Length == 0) {
                DebugLog.LogError(StringTable.GetString275());
                return null;
            }

            if (sectors.Length > 1) {
                DebugLog.LogWarning(StringTable.GetString276());
            }
            var sectorsStorage = sectors[0];
            sectorsStorage.SetActive(false);

            var destroyList = new System.Collections.Generic.List<GameObject>();
            foreach (Transform it in sectorsStorage.transform) {
                if (!it) {
                    continue;
                }
                var go = it.gameObject;
                var prepared = go.GetComponent<SectorPrepared>();
                if (prepared) {
                    prepared.inUse = false;
                    continue;
                }

                // Set by either check below, not only by a tag mismatch.
                var badTag = false;
                if (go.tag != StringTable.GetString277()) {
                    DebugLog.LogError(StringTable.GetString278() + go.name + StringTable.GetString279() + go.tag + StringTable.GetString280());
                    badTag = true;
                }
                if (go.activeSelf) {
                    DebugLog.LogError(StringTable.GetString278() + go.name + StringTable.GetString281());
                    badTag = true;
                }
                if (badTag) {
                    destroyList.Add(go);
                }
            }
            foreach (var it in destroyList) {
                GameObject.Destroy(it);
            }

            for (int i = 1; i < sectors.Length; i++) {
                GameObject.DestroyObject(sectors[i]);
            }

            return sectorsStorage;
        }

        protected static void CollectGarbage() {
            GC.Collect();
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        /// <summary>
        /// Picks randomly among the non-null music entries, leaving out the last played index when
        /// another choice exists, so a track repeats only if it is the only one. Example: entries
        /// 0, 2 and 3 set and lastMusicIndex 2 leave 0 and 3.
        /// </summary>
        protected static void PlayNextMusic(float fadeTime) {
            var variants = new System.Collections.Generic.List<int>(globalParams._GameMusic.Length);
            for (var i = 0; i < globalParams._GameMusic.Length; i++) {
                if (globalParams._GameMusic[i]) {
                    variants.Add(i);
                }
            }
            if (variants.Count == 0) {
                return;
            }
            if (variants.Count > 1) {
                for (int i = 0; i < variants.Count; ++i) {
                    if (variants[i] == lastMusicIndex) {
                        variants.RemoveAt(i);
                        break;
                    }
                }
            }

            lastMusicIndex = variants[dr.Rand.Random(variants.Count)];
            var music = globalParams._GameMusic[lastMusicIndex];
            Sound.PlayMusic(music, false, fadeTime);
        }

        protected static void StopMusic() {
            Sound.StopMusic();
        }

        #endregion

        #region Private variables

        private static bool paused = false;

        private static float totalPlayTime = 0;
        private static float deltaTime = 0;
        private static float sessionTime = 0;
        private static float frameDelta = 0;
        private static float lastRealtime = 0;

        private static int cumulativeSessionTime = 0;
        private static string deviceId = "";
        private static string deviceName = "";
        private static string deviceModel = "";
        private static string bundleVersion = "";

        private static dr.PlayerPreferences preferences = dr.PlayerPreferences.instance;
        private static dr.Time clock = new dr.Time();

        private static Account account = null;
        private static GlobalParams globalParams = null;
        private static dr.Social social = new dr.Social();

        /// <summary>
        /// -1 matches no entry, so the first pick excludes nothing.
        /// </summary>
        private static int lastMusicIndex = -1;
        private static int lastTimePassport = -1;

        /// <summary>
        /// Highest play-time event already sent, restored each session from the local settings.
        /// </summary>
        private static Account.LocalSettings.TimeEvent timeEvent = Account.LocalSettings.TimeEvent.Sent_None;

        #endregion
    }
}
