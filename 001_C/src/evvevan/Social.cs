/*
 * Tracks achievement and leaderboard progress locally and syncs it with the platform social API.
 * Init builds one entry per asset in the global parameters, then restores the saved confirmed and
 * pending values from player prefs; Save writes them back. Game events (OnLevelEnd, OnRankReached)
 * add pending progress and raise m_needUpdate. Sign-in starts on demand through the UI requests.
 * When it succeeds, the platform's current achievements and scores are loaded and merged into the
 * entries. ManualUpdate reports pending values only after sign-in and after both loads have
 * arrived, then commits them locally without waiting for the report result.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Game.Track;
using UnityEngine.SocialPlatforms;

namespace evvevan {
	public class Social 
	{
        /// <summary>
        /// Splits progress into two parts. The confirmed percent was last known from the platform
        /// or committed after reporting. The pending percent was gained locally but not yet
        /// reported. Progress is their sum.
        /// </summary>
        public class AchievementEntry {
            string m_achievementID;
            int m_targetCompletionNum;
            double m_completedPercentage;
            double m_reportedPercentage;
            Achievement.AchievementType m_achievementType;

            public AchievementEntry(Achievement achievementAsset)
            {
                m_achievementID = achievementAsset.achievementID;
                m_targetCompletionNum = achievementAsset.achievementValue;
                m_achievementType = achievementAsset.achievementType;
                m_completedPercentage = 0;
                m_reportedPercentage = 0;
            }

            public string Id
            {
                get { return m_achievementID; }
            }
            public int TotalSteps
            {
                get { return m_targetCompletionNum; }
            }
            public double ConfirmedPercent
            {
                get { return m_completedPercentage; }
            }
            public double PendingPercent
            {
                get { return m_reportedPercentage; }
            }

            public double Progress
            {
                get { return m_completedPercentage + m_reportedPercentage; }
            }
            public bool IsComplete
            {
                // Uses 99.99 rather than 100, so a sum of fractional step percents that falls just
                // short through floating-point rounding still counts as complete.
                get { return this.Progress >= 99.99; }
            }
            
            public Achievement.AchievementType Type
            {
                get { return m_achievementType; }
            }

            public bool HasPendingPercent
            {
                get { return m_reportedPercentage > 0; }
            }

            /// <summary>
            /// Converts a step count into a percent of the target: with a target of 500, 25 steps
            /// add 25*100/500 = 5 percent. Non-positive counts, finished achievements and a
            /// non-positive target are ignored; the last check also avoids a division by zero.
            /// </summary>
            internal void AddSteps(int number_reached)
            {
                if (number_reached <= 0) return;
                if (this.IsComplete) return;
                if (m_targetCompletionNum <= 0) return;

                m_reportedPercentage += number_reached * 100.0 / m_targetCompletionNum;
            }

            /// <summary>
            /// Adopts a platform percent only when it is at least the local total, and then drops
            /// the pending part. With 20 confirmed and 5 pending, 22 is ignored so the unsent 5 is
            /// kept, while 30 becomes confirmed with nothing pending.
            /// </summary>
            internal void UpdateConfirmed(double percentage)
            {
                if (percentage < this.Progress) return;
                m_completedPercentage = percentage;
                m_reportedPercentage = 0;
            }

            /// <summary>
            /// Overwrites both values without checks; Load uses it to bring back persisted state.
            /// </summary>
            internal void Restore(double completed, double reported)
            {
                m_completedPercentage = completed;
                m_reportedPercentage = reported;
            }

            /// <summary>
            /// Folds pending into confirmed after ManualUpdate has sent the total, so the same
            /// progress is not reported twice.
            /// </summary>
            internal void Commit()
            {
                m_completedPercentage += m_reportedPercentage;
                m_reportedPercentage = 0; 
            }
        }

        /// <summary>
        /// Works in one of two modes set by m_increasesOnly. In accumulating mode, pending counts
        /// add up and are reported on top of the confirmed score. In best-value mode, only a new
        /// maximum is kept.
        /// </summary>
        public class LeaderboardEntry
        {
            string m_leaderboardID;
            long m_completedScore;
            long m_reportedScore;
            Leaderboard.LeaderboardType m_leaderboardType;
            bool m_increasesOnly;

            public LeaderboardEntry(dr.Leaderboard leaderboardAsset)
            {
                m_leaderboardID = leaderboardAsset.leaderboardID;
                m_leaderboardType = leaderboardAsset.leaderboardtType;
                m_completedScore = 0;
                // m_reportedScore is left at its default of zero.
                m_increasesOnly = dr.Leaderboard.IsCumulativeType(m_leaderboardType);
            }

            public string Id
            {
                get { return m_leaderboardID; }
            }
            public long ConfirmedScore
            {
                get { return m_completedScore; }
            }
            public long PendingScore
            {
                get { return m_reportedScore; }
            }
            public long TotalScore
            {
                // In best-value mode AddPending already copies a new best into the confirmed
                // score, so the confirmed score alone is the total.
                get { return m_increasesOnly ? m_completedScore + m_reportedScore : m_completedScore; }
            }
            public dr.Leaderboard.LeaderboardType Type
            {
                get { return m_leaderboardType; }
            }
            public bool HasPendingScore
            {
                // For best-value boards this flag alone marks a new best as unsent, since the
                // pending field holds the same number as the confirmed one.
                get { return m_reportedScore > 0; }
            }

            /// <summary>
            /// Merges a platform score. Best-value boards accept it if it is at least the confirmed
            /// score. Accumulating boards accept it only if it beats confirmed plus pending: with
            /// 100 confirmed and 30 pending, 120 is ignored and 140 replaces both.
            /// </summary>
            internal void UpdateConfirmed(long value)
            {
                // A negative confirmed score blocks all merging.
                if (m_completedScore < 0) return;

                if (!m_increasesOnly)
                {
                    if (value >= m_completedScore)
                    {
                        m_completedScore = value;
                        m_reportedScore = 0;
                    }
                }
                else
                {
                    if(value > (m_completedScore + m_reportedScore))
                    {
                        m_completedScore = value;
                        m_reportedScore = 0;
                    }
                }
            }

            /// <summary>
            /// Accumulating boards add the count to pending. Best-value boards keep it only if it
            /// beats the confirmed score: with a best of 120, a run of 150 sets both fields to 150,
            /// while a run of 110 changes nothing.
            /// </summary>
            internal void AddPending(long number_reached)
            {
                if (number_reached <= 0) return;

                if (m_increasesOnly)
                {
                    m_reportedScore += number_reached;
                }
                else
                {
                    if (m_completedScore >= number_reached) return;

                    m_completedScore = m_reportedScore = number_reached;
                }
                
            }

            internal void Restore(long completed, long reported)
            {
                // Negative stored values are rejected and leave the entry unchanged.
                if (completed < 0 || reported < 0) return;
                m_completedScore = completed;
                m_reportedScore = reported;
            }

            /// <summary>
            /// Accumulating boards move the pending count into the confirmed score. Best-value
            /// boards already hold it there, so only pending is cleared.
            /// </summary>
            internal void Commit()
            {
                if (m_increasesOnly)
                {
                    m_completedScore += m_reportedScore;
                }
                m_reportedScore = 0; 
            }
        }

        /// <summary>
        /// Keyed by asset ID and filled once in Init, which is why the lookups refuse to answer
        /// before Init.
        /// </summary>
        Dictionary<string, AchievementEntry> m_achievements;
        Dictionary<string, LeaderboardEntry> m_leaderboards;

        //Autheticator
        enum AuthState {None, Authenticated, Failed}; 
        /// <summary>
        /// Read from and written to prefs under sc_as, and set again by the sign-in callback.
        /// </summary>
        AuthState m_authenticatorStatus;

        /// <summary>
        /// Screen requested before sign-in finished; it is opened and cleared once sign-in allows
        /// it.
        /// </summary>
        PendingScreen m_currScreen;

        //update checker
        bool m_achievementListLoaded;
        /// <summary>
        /// Both load flags are set by the first non-null achievement and score results.
        /// ManualUpdate waits for both, so local pending values are merged with the platform values
        /// before anything is sent.
        /// </summary>
        bool m_scoreLoaded;
        /// <summary>
        /// Raised by game events and load callbacks, and cleared after ManualUpdate has reported.
        /// </summary>
        bool m_needUpdate;

        /// <summary>
        /// Prefs group used by Save and Load; Init assigns it before calling Load.
        /// </summary>
        PlayerPreferences.Prefs m_userPref;
        bool m_initialized;

		public Social ()
        {
            m_achievements = new Dictionary<string, AchievementEntry>();
            m_leaderboards = new Dictionary<string, LeaderboardEntry>();
            
		}

		/// <summary>
		/// Runs once; any later call returns early. Null asset references are skipped, and a
		/// duplicate ID keeps the first entry and logs an error. Load runs after the dictionaries
		/// are filled because it restores only entries that already exist.
		/// </summary>
		public void Init (){

            if (m_initialized) return;

            m_userPref = AppRoot.Prefs.GetPrefs(PlayerPreferences.Group.SOCIAL);

            // Lets Game Center show its own banner when an achievement completes.
            UnityEngine.SocialPlatforms.GameCenter.GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);

            //read achievements from asset
            foreach (Achievement assetRef in AppRoot.GlobalParameters._Achievements){

                if (assetRef)
                {
                    if (m_achievements.ContainsKey(assetRef.achievementID))
                    {
                        DebugLog.LogError("Achievement [" + assetRef.achievementID + "] duplicated!");
                    }
                    else
                    {
                        AchievementEntry achievement = new AchievementEntry(assetRef);
                        m_achievements.Add(assetRef.achievementID, achievement);
                    }
                }
            }

            //read leaderboards from asset
            foreach (dr.Leaderboard leaderboardAsset in AppRoot.GlobalParameters._Leaderboards){
                if (leaderboardAsset)
                {
                    if (m_leaderboards.ContainsKey(leaderboardAsset.leaderboardID))
                    {
                        DebugLog.LogError("Leaderboard [" + leaderboardAsset.leaderboardID + "] duplicated!");
                    }
                    else
                    {
                        LeaderboardEntry leaderboard = new LeaderboardEntry(leaderboardAsset);
                        m_leaderboards.Add(leaderboardAsset.leaderboardID, leaderboard);
                    }
                }
            }


            //read from player prefs
            Load();

            // Set after Load, so the status just read from prefs is replaced with None here.
            m_authenticatorStatus = AuthState.None;
            m_initialized = true;
        }

        /// <summary>
        /// Stores each achievement's confirmed and pending percents under its ID, with an extra r
        /// key part for the pending one; the percents are narrowed from double to float.
        /// Leaderboard scores are stored the same way as 64-bit values.
        /// </summary>
        public void Save()
        {
            m_userPref.SetInt((int)m_authenticatorStatus, "sc_as");

            foreach (KeyValuePair<string, AchievementEntry> pair in m_achievements)
            {
                m_userPref.SetFloat((float)pair.Value.ConfirmedPercent, "sc_a", pair.Key);
                m_userPref.SetFloat((float)pair.Value.PendingPercent, "sc_a", pair.Key, "r");
            }

            foreach (KeyValuePair<string, LeaderboardEntry> pair in m_leaderboards)
            {
                m_userPref.SetInt64(pair.Value.ConfirmedScore, "sc_l", pair.Key);
                m_userPref.SetInt64(pair.Value.PendingScore, "sc_l", pair.Key, "r");
            }
        }

        /// <summary>
        /// Reads back exactly the keys Save writes. It needs m_userPref, which Init sets first.
        /// </summary>
        public void Load()
        {
            m_authenticatorStatus = (AuthState)m_userPref.GetInt("sc_as");

            foreach (KeyValuePair<string, AchievementEntry> pair in m_achievements)
            {
                double completed = m_userPref.GetFloat("sc_a", pair.Key);
                double reported = m_userPref.GetFloat("sc_a", pair.Key, "r");
                pair.Value.Restore(completed, reported);
            }

            foreach (KeyValuePair<string, LeaderboardEntry> pair in m_leaderboards)
            {
                long completed = m_userPref.GetInt64("sc_l", pair.Key);
                long reported = m_userPref.GetInt64("sc_l", pair.Key, "r");
                pair.Value.Restore(completed, reported);
            }

        }

        /// <summary>
        /// Requests no screen, so it only starts sign-in when the user is not yet authenticated; an
        /// authenticated user sees nothing.
        /// </summary>
        public void Authenticate()
        { 
            this.ShowScreen(PendingScreen.None);
        }

        public void ShowAchievementsUI()
        {
            this.ShowScreen(PendingScreen.AchievementsUI);
        }
        public void ShowLeaderboardUI()
        {
            this.ShowScreen(PendingScreen.LeaderboardUI);
        }

        /// <summary>
        /// Returns null before Init or for an unknown ID; a null ID makes the dictionary throw.
        /// </summary>
        public AchievementEntry GetAchivement(string achievementID)
        {
            if (!m_initialized) return null;

            AchievementEntry result=null;
            if (m_achievements.TryGetValue(achievementID, out result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Feeds one level's counters into every entry whose type matches; other types are
        /// untouched. The fat board sums three counters, and metres are truncated to a whole
        /// number. m_needUpdate is raised even when nothing was added; ManualUpdate then finds no
        /// pending entries.
        /// </summary>
        public void OnLevelEnd(LevelStates lstates)
        {
            if (lstates == null || !m_initialized) return;

            foreach (KeyValuePair<string, AchievementEntry> pair in m_achievements)
            {
                AchievementEntry achievement = pair.Value;
                switch (achievement.Type)
                {
                    case Achievement.AchievementType.Kill:
                        achievement.AddSteps(lstates.totalZombieKilled);
                        break;
                    case Achievement.AchievementType.Kill_Grenade:
                        achievement.AddSteps(lstates.zombieKilled_Grenade);
                        break;
                    case Achievement.AchievementType.Kill_Headshot:
                        achievement.AddSteps(lstates.zombieKilled_Headshot);
                        break;
                }
            }

            foreach (KeyValuePair<string, LeaderboardEntry> pair in m_leaderboards)
            {
                LeaderboardEntry leaderboard = pair.Value;
                switch (leaderboard.Type)
                {
                    case Leaderboard.LeaderboardType.Kill:
                        leaderboard.AddPending(lstates.totalZombieKilled);
                        break;
                    case Leaderboard.LeaderboardType.Kill_Grenade:
                        leaderboard.AddPending(lstates.zombieKilled_Grenade);
                        break;
                    case Leaderboard.LeaderboardType.Kill_Headshot:
                        leaderboard.AddPending(lstates.zombieKilled_Headshot);
                        break;
                    case Leaderboard.LeaderboardType.Kill_Fat:
                        leaderboard.AddPending(lstates.fatZombieKilled_Weapon + lstates.fatZombieKilled_Headshot + lstates.fatZombieKilled_Grenade);
                        break;
                    case Leaderboard.LeaderboardType.MetresSurvived:
                        leaderboard.AddPending((long)lstates.metersRunned);
                        break;
                    case Leaderboard.LeaderboardType.MaxExplodedZombies:
                        leaderboard.AddPending(lstates.maxExplodedZombies);
                        break;
                }
            }

            m_needUpdate = true;
        }

        /// <summary>
        /// Only Rank achievements whose target equals this rank advance. Adding the rank as steps
        /// gives rank*100/rank = 100 percent, which finishes the achievement at once.
        /// </summary>
        public void OnRankReached(int rank)
        {
            if (!m_initialized) return;

            foreach (KeyValuePair<string, AchievementEntry> pair in m_achievements)
            { 
                AchievementEntry achievement = pair.Value;
                var achievementType = achievement.Type;
                if (achievementType == Achievement.AchievementType.Rank && achievement.TotalSteps == rank)
                {  
                    achievement.AddSteps(rank);
                    m_needUpdate = true;
                }
            }
        }

        /// <summary>
        /// Returns null before Init or for an unknown ID.
        /// </summary>
        public LeaderboardEntry GetLeaderboard(string leaderboardID)
        {
            if (!m_initialized) return null;

            LeaderboardEntry r = null;
            if (m_leaderboards.TryGetValue(leaderboardID, out r))
            {
                return r;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sends nothing until there is work, the local user is signed in, and both platform loads
        /// have arrived. Each entry with pending progress is reported and then committed straight
        /// away; the result callbacks only log.
        /// </summary>
        public void ManualUpdate()
        {
            if (m_needUpdate && UnityEngine.Social.localUser.authenticated && m_achievementListLoaded && m_scoreLoaded)
            {
                foreach (KeyValuePair<string, AchievementEntry> pair in m_achievements)
                {
                    if (pair.Value.HasPendingPercent)
                    {
                        // Sends the total percent rounded to a whole number, so 37.6 is reported
                        // as 38.
                        UnityEngine.Social.ReportProgress(pair.Value.Id, Mathf.Round((float)pair.Value.Progress), this.ReportCompleted);
                        pair.Value.Commit();
                    }
                }
                foreach (KeyValuePair<string, LeaderboardEntry> pair in m_leaderboards)
                {
                    if (pair.Value.HasPendingScore)
                    {
                        // Best-value boards report their confirmed score and accumulating boards
                        // report confirmed plus pending, as TotalScore computes.
                        UnityEngine.Social.ReportScore(pair.Value.TotalScore, pair.Value.Id, this.ReportScore);
                        pair.Value.Commit();
                    }
                }

                m_needUpdate = false;
            }
        }

        /// <summary>
        /// Records the request, then either starts sign-in, with the screen opened later from the
        /// callback, or opens the screen now if the user is already signed in.
        /// </summary>
        void ShowScreen(PendingScreen screen)
        {
            m_currScreen = screen;

            if (!UnityEngine.Social.localUser.authenticated)
            {
                UnityEngine.Social.localUser.Authenticate(this.OnAuthintication);
            }
            else
            {
                this.ShowScreen();
            }
        }

        /// <summary>
        /// On failure the status is marked and logged, and the requested screen stays recorded. On
        /// success outside the Editor, it asks for the platform achievements and one score load per
        /// leaderboard, then opens the requested screen. In the Editor neither happens, so the
        /// loaded flags stay false and ManualUpdate never reports.
        /// </summary>
        void OnAuthintication(bool success)
        {
            if (!success)
            {
                m_authenticatorStatus = AuthState.Failed;
                DebugLog.LogError(StringTable.GetString416());
                return;
            }

            m_authenticatorStatus = AuthState.Authenticated;
            DebugLog.Log(StringTable.GetString417());

            if (!Application.isEditor)
            {
                UnityEngine.Social.LoadAchievements(this.OnAchievementsLoaded);

                foreach (KeyValuePair<string, LeaderboardEntry> pair in m_leaderboards)
                {
                    UnityEngine.Social.LoadScores(pair.Value.Id, this.OnScorLoaded);
                }

                this.ShowScreen();
            }
        }

        /// <summary>
        /// None opens nothing. The request is cleared afterwards, so each request opens its screen
        /// at most once.
        /// </summary>
        void ShowScreen()
        {
		    switch (m_currScreen) {
		    	case PendingScreen.AchievementsUI:
                    UnityEngine.Social.ShowAchievementsUI();
    				break;

	    		case PendingScreen.LeaderboardUI:
		    		UnityEngine.Social.ShowLeaderboardUI();
			    	break;
		    }
            m_currScreen = PendingScreen.None;
        }


        /// <summary>
        /// A null result leaves the loaded flag unset. Each platform percent is merged through
        /// UpdateConfirmed, and IDs without a local entry are skipped.
        /// </summary>
        void OnAchievementsLoaded(IAchievement[] achievements)
        {
            if (achievements == null) return;

            m_achievementListLoaded = true;
            m_needUpdate = true;

            foreach (IAchievement achievement in achievements)
            {
                if(achievement == null) continue;

                AchievementEntry achi = this.GetAchivement(achievement.id);
                if (achi != null)
                {
                    achi.UpdateConfirmed(achievement.percentCompleted);
                }
            }
        }

        /// <summary>
        /// Called once per leaderboard load, and the first non-null result sets the flag. Scores
        /// belonging to other users are skipped, so only the local user's values are merged.
        /// </summary>
        void OnScorLoaded(IScore[] scores)
        {
            if (scores == null) return;

            m_scoreLoaded = true;
            m_needUpdate = true;

            foreach (var score in scores)
            {
                if (score == null) continue;
                if (score.userID != UnityEngine.Social.localUser.id) continue;

                LeaderboardEntry leaderboard = this.GetLeaderboard(score.leaderboardID);
                if (leaderboard != null)
                {
                    leaderboard.UpdateConfirmed(score.value);
                }
            }
        }

        /// <summary>
        /// Only logs; ManualUpdate has already committed the entry.
        /// </summary>
        void ReportCompleted(bool success)
        {
            DebugLog.Log("Report Achievement [" + success);
        }

        void ReportScore(bool success)
        {
            DebugLog.Log("Report Score [" + success);
        }

        /// <summary>
        /// Screen to open once sign-in completes.
        /// </summary>
        enum PendingScreen {None, AchievementsUI, LeaderboardUI};
    }
}
