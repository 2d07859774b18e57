// Stand-in for UnityEngine.SocialPlatforms (Unity 4.x): Local, the platform behind UnityEngine.Social here:
// one local player (id and name from DEATHRUN_PLAYER_ID / DEATHRUN_PLAYER_NAME) who signs in at once;
// reported achievement progress and scores are kept in memory for this run.
using System;
using System.Collections.Generic;

namespace UnityEngine.SocialPlatforms
{
	/// <summary>
	/// Holds one local player and, in memory, achievement progress and leaderboard scores for the
	/// Social calls. Sign-in succeeds at once. ReportProgress keeps the highest progress seen for
	/// each achievement id. ReportScore keeps one best entry per board for the player id at the
	/// time of the report. The Load calls hand back new arrays, and an unknown board gives an empty
	/// one.
	/// </summary>
	internal class Local
	{
		//----------------------------------------------------------------------------------------------
		internal class LocalUser : ILocalUser
		{
			bool m_authenticated;

			public string id
			{
				get
				{
					string value = Environment.GetEnvironmentVariable("DEATHRUN_PLAYER_ID");
					return string.IsNullOrEmpty(value) ? "player" : value;
				}
			}

			public string userName
			{
				get
				{
					string value = Environment.GetEnvironmentVariable("DEATHRUN_PLAYER_NAME");
					return string.IsNullOrEmpty(value) ? "Player" : value;
				}
			}

			public bool authenticated { get { return m_authenticated; } }

			public void Authenticate(Action<bool> callback)
			{
				m_authenticated = true;
				if (callback != null)
					callback(true);
			}
		}

		//----------------------------------------------------------------------------------------------
		internal class Achievement : IAchievement
		{
			internal string m_id;
			internal double m_percentCompleted;

			public string id { get { return m_id; } }
			public double percentCompleted { get { return m_percentCompleted; } }
		}

		//----------------------------------------------------------------------------------------------
		internal class Score : IScore
		{
			internal string m_leaderboardID;
			internal string m_userID;
			internal long m_value;

			public string leaderboardID { get { return m_leaderboardID; } }
			public string userID { get { return m_userID; } }
			public long value { get { return m_value; } }
		}

		//----------------------------------------------------------------------------------------------
		LocalUser m_localUser = new LocalUser();
		List<Achievement> m_achievements = new List<Achievement>();
		Dictionary<string, List<Score>> m_scores = new Dictionary<string, List<Score>>();

		internal ILocalUser localUser { get { return m_localUser; } }

		// progress only grows, as on the platforms
		internal void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Achievement achievement = m_achievements.Find(a => a.m_id == achievementID);
			if (achievement == null)
			{
				achievement = new Achievement();
				achievement.m_id = achievementID;
				m_achievements.Add(achievement);
			}
			if (progress > achievement.m_percentCompleted)
				achievement.m_percentCompleted = progress;
			if (callback != null)
				callback(true);
		}

		// a leaderboard keeps the player's best score
		internal void ReportScore(long score, string board, Action<bool> callback)
		{
			List<Score> scores;
			if (!m_scores.TryGetValue(board, out scores))
			{
				scores = new List<Score>();
				m_scores.Add(board, scores);
			}
			Score entry = scores.Find(s => s.m_userID == m_localUser.id);
			if (entry == null)
			{
				entry = new Score();
				entry.m_leaderboardID = board;
				entry.m_userID = m_localUser.id;
				entry.m_value = score;
				scores.Add(entry);
			}
			else if (score > entry.m_value)
			{
				entry.m_value = score;
			}
			if (callback != null)
				callback(true);
		}

		internal void LoadAchievements(Action<IAchievement[]> callback)
		{
			if (callback != null)
				callback(m_achievements.ToArray());
		}

		internal void LoadScores(string leaderboardID, Action<IScore[]> callback)
		{
			List<Score> scores;
			IScore[] result = m_scores.TryGetValue(leaderboardID, out scores) ? scores.ToArray() : new IScore[0];
			if (callback != null)
				callback(result);
		}
	}
}
