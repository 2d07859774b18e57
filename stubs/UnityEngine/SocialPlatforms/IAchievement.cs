// Stand-in for UnityEngine.SocialPlatforms (Unity 4.x): IAchievement, the local player's progress on one achievement.
namespace UnityEngine.SocialPlatforms
{
	public interface IAchievement
	{
		string id { get; }
		double percentCompleted { get; }
	}
}
