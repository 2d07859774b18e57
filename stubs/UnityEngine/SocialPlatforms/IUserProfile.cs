// Stand-in for UnityEngine.SocialPlatforms (Unity 4.x): IUserProfile, a player of the social platform.
namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}
}
