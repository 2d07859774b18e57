// Stand-in for UnityEngine.SocialPlatforms.GameCenter (Unity 4.x): GameCenterPlatform (iOS Game Center);
// only the banner switch the game sets, held.
namespace UnityEngine.SocialPlatforms.GameCenter
{
	public class GameCenterPlatform
	{
		static bool s_showBanner;

		public static void ShowDefaultAchievementCompletionBanner(bool value)
		{
			s_showBanner = value;
		}
	}
}
