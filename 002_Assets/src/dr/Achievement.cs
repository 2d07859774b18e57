/*
 * Component holding an achievement's identifier, kind and threshold value as inspector fields
 * behind read-only accessors; achievementID returns the Google identifier field.
 */
using UnityEngine;

namespace dr
{
public class Achievement : MonoBehaviour
{
	public string _AchievementIDGoogle;
	
	public AchievementType _AchievementType;

	public int _AchievementValue = 0;

	public string achievementID {
		get {
			return _AchievementIDGoogle;
		}
	}

	public AchievementType achievementType {
		get {
			return _AchievementType;
		}
	}

	public int achievementValue {
		get {
			return _AchievementValue;
		}
	}
	
	public enum AchievementType
	{
		Kill,
		Kill_Grenade,
		Kill_Headshot,
		Kill_OneGrenade,
		Rank
	}
}
}
