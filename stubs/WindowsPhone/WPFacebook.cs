// Stand-in for the Windows Phone 8 bridge plugin: WindowsPhone.Facebook.WPFacebook (the phone's Facebook
// login page) and WindowsPhone.Dispatcher.WPDispatcher (the app-thread dispatcher the phone app sets).
// Login signs in the one local player (LocalFacebookUser) and answers with the page's redirect address
// carrying access_token and expires_in, through the dispatcher the game gave to Init.
using System;

namespace WindowsPhone.Facebook
{
	public static class WPFacebook
	{
		// a Facebook token lives 60 days
		const int EXPIRES_IN_SECONDS = 60 * 24 * 60 * 60;

		static Action<string> s_onAuthorization;
		static Action<Action> s_dispatch;

		public static void Init(Action<string> onAuthorization, Action<Action> dispatch)
		{
			s_onAuthorization = onAuthorization;
			s_dispatch = dispatch;
		}

		public static void Login(string appId, string permissions)
		{
			if (s_onAuthorization == null)
				return;
			var granted = new System.Collections.Generic.List<string> { "public_profile" };
			foreach (var p in (permissions ?? string.Empty).Split(',')) {
				var s = p.Trim();
				if (s.Length > 0 && !granted.Contains(s))
					granted.Add(s);
			}
			var url = "https://www.facebook.com/connect/login_success.html?access_token="
				+ LocalFacebookUser.MakeToken(granted) + "&expires_in=" + EXPIRES_IN_SECONDS;
			Action answer = delegate { s_onAuthorization(url); };
			if (s_dispatch != null)
				s_dispatch(answer);
			else
				answer();
		}
	}
}

namespace WindowsPhone.Dispatcher
{
	public static class WPDispatcher
	{
		// the stand-in's game loop is the app thread: run the action there and then
		public static Action<Action> InvokeOnAppThread = delegate(Action action) { action(); };
	}
}
