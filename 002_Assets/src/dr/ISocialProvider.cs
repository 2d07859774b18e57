/*
 * Defines the games-service operations behind dr.Social. Sign-in, loading and submitting report
 * their results through a handler passed to each call instead of a return value. authenticated and
 * userID can be read at any time.
 */
using System;

namespace dr
{
//----------------------------------------------------------------------------------------------------
// platform games service behind dr.Social (Social_Unity): sign-in, achievements, leaderboards
//----------------------------------------------------------------------------------------------------
public interface ISocialProvider
{
    bool authenticated { get; }
    string userID { get; }

    void Init();

    void Authenticate(Action<string> handler);

    void LoadAchievements(string[] ids, Action<IAchievement[], string> handler);
    void LoadLeaderboard(string id, Action<ILeaderboard, string> handler);

    void SubmitAchievement(string id, float percent, Action<string, string> handler);
    void SubmitLeaderboard(string id, long value, Action<string, string> handler);

    void ShowAchievementsUI();
    void ShowLeaderboardUI();
}
}
