// Stand-in for UnityEngine.SocialPlatforms (Unity 4.x): IScore, one player's score on a leaderboard.
namespace UnityEngine.SocialPlatforms
{
	public interface IScore
	{
		string leaderboardID { get; }
		string userID { get; }
		long value { get; }
	}
}
