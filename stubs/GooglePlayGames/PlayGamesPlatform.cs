// Stand-in for the Google Play Games Unity plugin: PlayGamesPlatform.Activate(). The platform is only
// activated; the signed-in player is the one of UnityEngine.Social (the local player setting).
namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		static PlayGamesPlatform s_instance;

		public static PlayGamesPlatform Activate()
		{
			if (s_instance == null)
				s_instance = new PlayGamesPlatform();
			return s_instance;
		}
	}
}
