/*
 * Component that ties one leaderboard's Google ID to the statistic it tracks.
 */
using UnityEngine;


namespace dr
{
public class Leaderboard : MonoBehaviour
{
	public enum LeaderboardType // ALSO CHANGE in Social.cs
	{
		Kill,
		Kill_Grenade,
		Kill_Headshot,
		MetresSurvived,
		MaxExplodedZombies,
        Kill_Fat
	}
	
	/// <summary>
	/// Every type except MaxExplodedZombies accumulates totals across levels; that one keeps a best
	/// value instead.
	/// </summary>
	public static bool IsCumulativeType( LeaderboardType type )
	{
		switch(type)
		{
		case LeaderboardType.MaxExplodedZombies:
			return false;
		}
		return true;
	}

	public string		_LeaderboardIDGoogle;
	public LeaderboardType			_LeaderboardType;


	//-----------------------------------------------------
	public string	leaderboardID	{get{return _LeaderboardIDGoogle;}}
	public LeaderboardType	leaderboardtType	{get{return _LeaderboardType;}}
}
}
