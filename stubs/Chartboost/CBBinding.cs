// Stand-in for the Chartboost 3.x Unity plugin (namespace Chartboost): the static CBBinding bridge to the
// native SDK, used here for session tracking. It keeps the session state; no impression stays on screen,
// so the back button is never taken by Chartboost.
using UnityEngine;

namespace Chartboost
{
	public static class CBBinding
	{
		static string s_appId = string.Empty;
		static string s_appSignature = string.Empty;
		static bool s_started;
		static bool s_paused;

		public static void init(string appId, string appSignature)
		{
			s_appId = appId;
			s_appSignature = appSignature;
			s_started = true;
			Debug.Log("Chartboost: session started for app " + appId);
		}

		public static bool onBackPressed()
		{
			return false;
		}

		public static void pause(bool paused)
		{
			s_paused = paused;
		}

		public static void destroy()
		{
			s_started = false;
			s_paused = false;
		}
	}
}
