// Stand-in for UnityEngine (Unity 4.x): Social, the social platform API (Game Center / Google Play Games)
// over the local platform of SocialPlatforms/Local.cs; the platform's own screens are a printed line.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		static Local s_platform = new Local();

		// forgets the sign-in and what was reported (UnityPlayer.Reset)
		internal static void Reset()
		{
			s_platform = new Local();
		}

		public static ILocalUser localUser { get { return s_platform.localUser; } }

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			s_platform.ReportProgress(achievementID, progress, callback);
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			s_platform.ReportScore(score, board, callback);
		}

		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			s_platform.LoadAchievements(callback);
		}

		public static void LoadScores(string leaderboardID, Action<IScore[]> callback)
		{
			s_platform.LoadScores(leaderboardID, callback);
		}

		public static void ShowAchievementsUI()
		{
			Console.WriteLine("[Social] achievements UI shown");
		}

		public static void ShowLeaderboardUI()
		{
			Console.WriteLine("[Social] leaderboard UI shown");
		}
	}
}
