/*
 * Keeps a local copy of achievement progress and leaderboard values, stores it in player
 * preferences and syncs it with an ISocialProvider. Init builds one AchievementData or
 * LeaderboardData for each configured asset, keyed by ID, and then restores the saved values.
 * Gameplay events (OnLevelEnd, OnRankReached) update those entries and raise m_uploadValues. Once
 * the user is signed in, the server's values are loaded and merged so that the higher side wins.
 * ManualUpdate, called repeatedly, then submits each entry whose uploaded flag is false, and the
 * submission callbacks set the flag again. Every public method does nothing, or returns null,
 * until Init has run.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms.GameCenter;

namespace dr
{
public class Social 
{
    /// <summary>
    /// Per-achievement progress, held as a percentage of the asset's target value, with an uploaded
    /// flag that is cleared whenever local progress moves ahead of what the server is known to
    /// hold.
    /// </summary>
    public class AchievementData
    {
        string m_id;
        int m_value;
        double m_percentCompleted;
        Achievement.AchievementType m_type;

        bool m_uploaded;

        public AchievementData(Achievement a)
        {
            m_id = a.achievementID;
            m_value = a.achievementValue;
            m_type = a.achievementType;
            m_percentCompleted = 0;

            m_uploaded = false;
        }

        public string achievementID
        {
            get
            {
                return m_id;
            }
        }

        public int value
        {
            get
            {
                return m_value;
            }
        }

        public double percentCompleted
        {
            get
            {
                return m_percentCompleted;
            }
        }

        /// <summary>
        /// Progress at or above 99.99 counts as complete, and AddProgress then stops adding to it.
        /// </summary>
        public bool complete
        {
            get
            {
                return m_percentCompleted >= 99.99;
            }
        }

        public Achievement.AchievementType type
        {
            get
            {
                return m_type;
            }
        }

        public bool uploaded
        {
            get
            {
                return m_uploaded;
            }
        }

        /// <summary>
        /// Converts a raw count into a percent of the target m_value. With a target of 200, adding
        /// 50 adds 25%. Adding 180 on top of 90% reaches 180% and is clamped to 100. Non-positive
        /// input, an already complete achievement or a non-positive target leave it unchanged; the
        /// last check also avoids dividing by zero.
        /// </summary>
        internal void AddProgress(int value)
        {
            if (value <= 0) return;
            if (complete) return;
            if (m_value <= 0) return;

            m_percentCompleted += value * 100.0 / m_value;
            if (m_percentCompleted > 100) m_percentCompleted = 100;
            m_uploaded = false;
        }

        // use after get achievement from the server
        internal void SetServerProgress(double percent)
        {
            // The server never lowers local progress. With 40% locally and 25% on the server, 40%
            // is kept and marked for re-upload. An equal or higher server value is adopted and
            // counts as already uploaded.
            if (percent < m_percentCompleted)
            {
                m_uploaded = false;
            }
            else
            {
                m_percentCompleted = percent;
                m_uploaded = true;
            }
        }

        // use after fetch achievement values from system 
        internal void ResetProgress(double percent)
        {
            // Overwrites progress without clamping and clears the uploaded flag, so restored
            // values are sent again on the next sync.
            m_percentCompleted = percent;
            m_uploaded = false;
        }

        internal void SetUploaded()
        {
            m_uploaded = true;
        }
    }

    /// <summary>
    /// Local leaderboard score: cumulative types sum the amounts from each level, while
    /// non-cumulative types keep the best single value.
    /// </summary>
    public class LeaderboardData
    {
        string m_id;
        long m_value;
        Leaderboard.LeaderboardType m_type;
        bool m_cumulative;

        bool m_uploaded;

        public LeaderboardData(Leaderboard l)
        {
            m_id = l.leaderboardID;
            m_type = l.leaderboardtType;
            m_value = 0;

            m_cumulative = Leaderboard.IsCumulativeType(m_type);

            m_uploaded = false;
        }

        public string leaderboardID
        {
            get
            {
                return m_id;
            }
        }

        public long value
        {
            get
            {
                return m_value;
            }
        }

        public Leaderboard.LeaderboardType type
        {
            get
            {
                return m_type;
            }
        }

        public bool uploaded
        {
            get
            {
                return m_uploaded;
            }
        }

        internal void SetServerValue(long value)
        {
            // Same merge rule as for achievements: a server score below the local one keeps the
            // local score pending upload, otherwise the server score is taken and counts as
            // uploaded.
            if (value < m_value) 
            {
                m_uploaded = false;
            }
            else 
            {
                m_value = value;
                m_uploaded = true;
            }
        }

        /// <summary>
        /// Cumulative example: 120 plus 30 gives 150. Non-cumulative example: a stored best of 12
        /// ignores 9, takes 15, and is marked for upload only when it improves.
        /// </summary>
        internal void AddValue(long value)
        {
            if (value <= 0) return;
            if (m_cumulative) 
            {
                m_value += value; 
                m_uploaded = false;
            }
            else 
            {
                if (m_value >= value) return; 

                m_value = value; 
                m_uploaded = false;
            }
        }

        // use after fetch leaderboard values from system 
        internal void Reset(long value)
        {
            // A negative stored value is ignored and the current value is kept.
            if (value < 0) return;

            m_value = value;
            m_uploaded = false;
        }

        internal void SetUploaded()
        {
            m_uploaded = true;
        }
    }

    enum LoginState
    {
        Initial,
        Logined,
        Refused
    }

    /// <summary>
    /// Both dictionaries are keyed by the asset ID, which is also the ID sent to and returned by
    /// the provider, so callbacks find their entry by ID.
    /// </summary>
    Dictionary<string, AchievementData> m_achievements = new Dictionary<string, AchievementData>();
    Dictionary<string, LeaderboardData> m_leaderboards = new Dictionary<string, LeaderboardData>();
    ShowUIScreen m_showUIScreenOnAuthenticate;
    ISocialProvider m_provider = null;

    /// <summary>
    /// These two flags are set once the server's achievements and all of its leaderboards have
    /// answered. Uploads wait for both, so server values are merged before anything is submitted.
    /// </summary>
    bool m_hasAchievements = false;
    bool m_hasLeaderboards = false;
    /// <summary>
    /// Raised by gameplay events and by server loads; cleared after ManualUpdate issues a round of
    /// submissions.
    /// </summary>
    bool m_uploadValues = false;
    bool m_achievementsAndLeaderboardRequested = false;

    LoginState m_loginState = LoginState.Initial;

    PlayerPreferences.Prefs m_prefs;

    bool m_initialized = false;

    public bool authenticated {
        get {
            // Short-circuits to false before Init, while no provider exists yet.
            return (m_initialized ? m_provider.authenticated : false);
        }
    }

    public void Init()
    {
        if (m_initialized) return;

        m_prefs = DR_APP.prefs.GetPrefs("social");


        // The provider has to be created and initialised before any authentication or load call
        // goes through it.
        m_provider = new Social_Unity();
        m_provider.Init();


        // manual achievements banners not stable
        GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);


        // achievements
        foreach (Achievement a in DR_APP.globalParams._Achievements)
        {
            // Null entries in the configured list are skipped. For a duplicate ID the error is
            // logged and only the first asset with that ID is kept.
            if (!a) continue;

            if (m_achievements.ContainsKey(a.achievementID))
            {
                DR_LOG.Error("achievement " + a.achievementID + " is duplicated");
            }
            else
            {
                AchievementData d = new AchievementData(a);
                m_achievements.Add(a.achievementID, d);
            }
        }

        // leaderboard
        foreach (Leaderboard l in DR_APP.globalParams._Leaderboards)
        {
            if (!l) continue;

            if (m_leaderboards.ContainsKey(l.leaderboardID))
            {
                DR_LOG.Error("leaderboard " + l.leaderboardID + " is duplicated");
            }
            else
            {
                LeaderboardData d = new LeaderboardData(l);
                m_leaderboards.Add(l.leaderboardID, d);
            }
        }

        // Restoring saved values has to follow building the dictionaries, because LoadInternal
        // only updates entries that already exist.
        LoadInternal();

        m_loginState = LoginState.Initial;
        m_initialized = true;
    }

    public void Save()
    {
        if (!m_initialized) return;

        // The login state is stored as its enum integer, percentages are narrowed to float and
        // scores are stored as 64-bit values, each under a per-ID key that matches what
        // LoadInternal reads.
        m_prefs.SetInt((int)m_loginState, "loginState");

        foreach (var v in m_achievements)
        {
            m_prefs.SetFloat((float)v.Value.percentCompleted, "achievement", v.Key);
        }

        foreach (var v in m_leaderboards)
        {
            m_prefs.SetInt64(v.Value.value, "leaderboard", v.Key);
        }
    }

    public void Load()
    {
        if (!m_initialized) return;

        // we load immediatly
        LoadInternal();       
    }

    void LoadInternal()
    {
        // Each restored value clears its uploaded flag, so after a load every entry is resubmitted
        // on the next upload pass.
        m_loginState = (Social.LoginState) m_prefs.GetInt("loginState");

        foreach (var v in m_achievements)
        {
            v.Value.ResetProgress(m_prefs.GetFloat("achievement", v.Key));
        }

        foreach (var v in m_leaderboards)
        {
            v.Value.Reset(m_prefs.GetInt64("leaderboard", v.Key));
        }
    }

    public void Authenticate()
    {
        if (!m_initialized) return;

        AuthenticateWithScreen(ShowUIScreen.None);
    }

    /// <summary>
    /// Signs in first if needed; the UI opens once sign-in succeeds.
    /// </summary>
    public void ShowAchievementsUI()
    {
        if (!m_initialized) return;

        AuthenticateWithScreen(ShowUIScreen.Achievements);
    }

    public void ShowLeaderboardUI()
    {
        if (!m_initialized) return;

        AuthenticateWithScreen(ShowUIScreen.Leaderboard);
    }

    /// <summary>
    /// Returns null for an unknown ID or before Init.
    /// </summary>
    public AchievementData GetAchivement(string achievementID)
    {
        if (!m_initialized) return null;

        AchievementData data = null;
        if (m_achievements.TryGetValue(achievementID, out data))
            return data;

        return null;
    }

    /// <summary>
    /// Feeds one level's statistics into each entry according to its type. Achievement types not
    /// listed here, such as Rank, are left untouched. Kill_Fat sums the fat zombies killed by
    /// weapon, headshot and grenade.
    /// </summary>
    public void OnLevelEnd(LevelStates lstates)
    {
        if (lstates == null || !m_initialized) return;

        // achievements
        foreach (var p in m_achievements)
        {
            AchievementData data = p.Value;
            switch (data.type)
            {
                case Achievement.AchievementType.Kill:
                    data.AddProgress(lstates.totalZombieKilled);
                    break;
                case Achievement.AchievementType.Kill_Grenade:
                    data.AddProgress(lstates.zombieKilled_Grenade);
                    break;
                case Achievement.AchievementType.Kill_Headshot:
                    data.AddProgress(lstates.zombieKilled_Headshot);
                    break;
            }
        }

        // leaderboards
        foreach (var p in m_leaderboards)
        {
            LeaderboardData data = p.Value;
            switch (data.type)
            {
                case Leaderboard.LeaderboardType.Kill:
                    data.AddValue(lstates.totalZombieKilled);
                    break;
                case Leaderboard.LeaderboardType.Kill_Grenade:
                    data.AddValue(lstates.zombieKilled_Grenade);
                    break;
                case Leaderboard.LeaderboardType.Kill_Headshot:
                    data.AddValue(lstates.zombieKilled_Headshot);
                    break;
                case Leaderboard.LeaderboardType.Kill_Fat:
                    data.AddValue(lstates.fatZombieKilled_Weapon+lstates.fatZombieKilled_Headshot+lstates.fatZombieKilled_Grenade);
                    break;
                case Leaderboard.LeaderboardType.MetresSurvived:
                    data.AddValue(lstates.metersRunned);
                    break;
                case Leaderboard.LeaderboardType.MaxExplodedZombies:
                    data.AddValue(lstates.maxExplodedZombies);
                    break;
            }
        }

        // Raised even if nothing changed; ManualUpdate skips entries that are already marked
        // uploaded.
        m_uploadValues = true;
    }

    /// <summary>
    /// A Rank achievement completes when the reached rank equals or exceeds its target. With a
    /// target of 5 and rank 7, AddProgress(5) adds 100%. A lower rank leaves it unchanged.
    /// </summary>
    public void OnRankReached(int rank)
    {
        if (!m_initialized) return;

        foreach (var p in m_achievements)
        {
            AchievementData data = p.Value;
            switch (data.type)
            {
                case Achievement.AchievementType.Rank:
                    if (data.complete)
                    {
                    }
                    else if (data.value == rank)
                    {
                        data.AddProgress(rank);
                    }
                    else if (data.value < rank) 
                    {
                        data.AddProgress(data.value);
                    }
                    break;
            }
        }

        m_uploadValues = true;
    }

    public LeaderboardData GetLeaderboard(string leaderboardID)
    {
        if (!m_initialized) return null;

        LeaderboardData data = null;
        if (m_leaderboards.TryGetValue(leaderboardID, out data))
            return data;

        return null;
    }

    /// <summary>
    /// Meant to be called repeatedly. The first time the provider reports a signed-in user, it
    /// starts the server fetch. Once both fetches are done, it submits the pending entries.
    /// </summary>
    public void ManualUpdate()
    {
        if (!m_initialized) return;

        // check authenticated
        if (m_achievementsAndLeaderboardRequested == false && m_provider.authenticated)
        {
            RequestAchievementsAndLeaderboards();
        }

        // check values
        if (m_uploadValues && m_provider.authenticated && m_hasAchievements && m_hasLeaderboards)
        {
            // achievements
            foreach (var p in m_achievements)
            {
                if (p.Value.uploaded) continue;

                // Progress is rounded to a whole percent before it is submitted; for example, 33.3
                // becomes 33.
                m_provider.SubmitAchievement(p.Value.achievementID, Mathf.Round((float)p.Value.percentCompleted), SubmitAchievementCallback);
            }

            // leaderboards
            foreach (var p in m_leaderboards)
            {
                if (p.Value.uploaded) continue;

                m_provider.SubmitLeaderboard(p.Value.leaderboardID, p.Value.value, SubmitLeaderboardCallback);
            }

            // Cleared right after the submissions are issued, not when they succeed. An entry
            // whose submission fails stays pending until the flag is raised again.
            m_uploadValues = false;
        }
    }

    enum ShowUIScreen
    {
        None,
        Achievements,
        Leaderboard
    }

    /// <summary>
    /// Remembers which UI to open. When not signed in, OnAuthenticated opens it after sign-in;
    /// otherwise it opens right away.
    /// </summary>
    void AuthenticateWithScreen(ShowUIScreen screen)
    {
        m_showUIScreenOnAuthenticate = screen;

        if (!m_provider.authenticated)
        {
            m_provider.Authenticate(OnAuthenticated);
        }
        else
        {
            if (!m_achievementsAndLeaderboardRequested)
            {
                RequestAchievementsAndLeaderboards();
            }

            ShowAuthenticateScreen();
        }
    }

    void OnAuthenticated(string error)
    {
        // Any non-empty error marks the login as refused, and the requested UI is then not shown.
        if (!string.IsNullOrEmpty(error))
        {
            m_loginState = LoginState.Refused;
            DR_LOG.Error("Failed to authenticate user. error=" + error);
        }
        else
        {
            m_loginState = LoginState.Logined;

            DR_LOG.Log("Authenticated, checking achievements");

            // request achivements
            if (!m_achievementsAndLeaderboardRequested)
            {
                RequestAchievementsAndLeaderboards();
            }

            // for editor there's no callback, so we do nothing on editor
            if (!Application.isEditor)
            {
                ShowAuthenticateScreen();
            }
        }
    }

    void RequestAchievementsAndLeaderboards()
    {
        // In the editor nothing is fetched and the requested flag stays false. As a result,
        // m_hasAchievements and m_hasLeaderboards never become true and ManualUpdate uploads
        // nothing there.
        if (Application.isEditor) return;

        // leaderboard
        int leaderboardsCount = m_leaderboards.Count;
        // Every callback captures this counter, and only the last one to return marks the
        // leaderboards as loaded, errors included. With no leaderboards configured, no callback
        // runs and m_hasLeaderboards stays unset.
        int leaderboardsCompleted = 0;
        foreach (var p in m_leaderboards)
        {
            m_provider.LoadLeaderboard(p.Key, delegate(ILeaderboard l, string err)
            {
                ++leaderboardsCompleted;

                if (!string.IsNullOrEmpty(err))
                {
                    DR_LOG.Error( err );
                }
                else
                {
                    // The entry is looked up by the ID the provider returns.
                    LeaderboardData data = GetLeaderboard(l.id);
                    if (data != null)
                    {
                        data.SetServerValue(l.value);
                    }
                }

                if (leaderboardsCompleted == leaderboardsCount)
                {
                    m_hasLeaderboards = true;
                    m_uploadValues = true;
                }
            });
        }

        // achievements
        List<string> ids = new List<string>();
        foreach (var p in m_achievements)
        {
            ids.Add(p.Key);
        }

        m_provider.LoadAchievements( ids.ToArray(),
                delegate(IAchievement[] achievements, string err)
                {
                    // Achievements count as loaded even on error, so uploads can go ahead with the
                    // local values.
                    m_hasAchievements = true;
                    m_uploadValues = true;

                    if (!string.IsNullOrEmpty(err))
                    {
                        Debug.LogError(err);
                    }
                    else
                    {
                        foreach (IAchievement a in achievements)
                        {
                            AchievementData data = GetAchivement(a.id);
                            if (data != null)
                            {
                                data.SetServerProgress(a.percentCompleted);
                            }
                        }
                    }
                });

        // Set straight after issuing the requests, before any answer arrives, so that ManualUpdate
        // and the sign-in paths do not request twice.
        m_achievementsAndLeaderboardRequested = true;
    }

    void ShowAuthenticateScreen()
    {
        switch (m_showUIScreenOnAuthenticate)
        {
            case ShowUIScreen.Achievements:
                m_provider.ShowAchievementsUI();
                break;
            case ShowUIScreen.Leaderboard:
                m_provider.ShowLeaderboardUI();
                break;
        }

        // Reset so that the UI opens only once per request.
        m_showUIScreenOnAuthenticate = ShowUIScreen.None;
    }

    /// <summary>
    /// Only a successful submission marks the entry as uploaded. On error the failure is logged and
    /// the entry is sent again on a later pass.
    /// </summary>
    void SubmitAchievementCallback(string id, string error)
    {
        if (!string.IsNullOrEmpty(error))
        {
            DR_LOG.Log("unable to submit achievement " + id + " error:" + error);
        }
        else
        {
            AchievementData data;
            if( m_achievements.TryGetValue( id, out data) )
            {
                data.SetUploaded();
            }
        }
    }

    /// <summary>
    /// Same rule for leaderboard submissions: a failure leaves the entry pending.
    /// </summary>
    void SubmitLeaderboardCallback(string id, string error)
    {
        if (!string.IsNullOrEmpty(error))
        {
            DR_LOG.Log("unable to submit leaderboard " + id + " error:" + error);
         }
        else
        {
            LeaderboardData data;
            if( m_leaderboards.TryGetValue( id, out data) )
            {
                data.SetUploaded();
            }
        }
    }
}
}
