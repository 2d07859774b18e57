// Stand-in for the Facebook Unity SDK 5.x/6.x: FB (Init, Login, AppRequest, AccessToken, IsLoggedIn, UserId,
// FB.AppEvents, FB.AppEventName, FB.AppEventParameterName), FBResult and the delegates FacebookDelegate,
// InitDelegate, HideUnityDelegate. Login signs in the one local player (LocalFacebookUser) and grants the
// asked permissions; the session is kept in PlayerPrefs ("fb.session") like the SDK keeps it on the device.
// Requests go to the friends the setting names (none by default) and succeed. App events are logged.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Callbacks here run at once, inside the calls to Init, Login and AppRequest, whereas the Facebook
/// SDK answers them later from native code, so code after such a call already sees the result.
/// </summary>
public delegate void FacebookDelegate(FBResult result);
public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isUnityShown);

public class FBResult
{
	public FBResult(string text, string error = null)
	{
		Text = text;
		Error = error;
	}

	public string Text { get; private set; }
	public string Error { get; private set; }
}

public sealed class FB
{
	const string SESSION_KEY = "fb.session";

	static bool s_initialized;
	static string s_accessToken = string.Empty;
	static string s_userId = string.Empty;
	static readonly List<string> s_permissions = new List<string>();
	static int s_requestCounter;

	public static string AccessToken { get { return s_accessToken; } }
	public static bool IsLoggedIn { get { return !string.IsNullOrEmpty(s_accessToken); } }
	public static string UserId { get { return s_userId; } }

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		if (!s_initialized) {
			s_initialized = true;
			var saved = PlayerPrefs.GetString(SESSION_KEY);
			if (!string.IsNullOrEmpty(saved)) {
				var parts = saved.Split(',');
				// the saved session holds for the same local player only
				if (parts[0] == LocalFacebookUser.id) {
					for (int i = 1; i < parts.Length; ++i)
						s_permissions.Add(parts[i]);
					SignIn();
				}
			}
		}
		if (onInitComplete != null)
			onInitComplete();
	}

	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		if (!s_initialized) {
			if (callback != null)
				callback(new FBResult(string.Empty, "FB.Login called before FB.Init"));
			return;
		}
		if (!s_permissions.Contains("public_profile"))
			s_permissions.Add("public_profile");
		foreach (var p in (scope ?? string.Empty).Split(',')) {
			var s = p.Trim();
			if (s.Length > 0 && !s_permissions.Contains(s))
				s_permissions.Add(s);
		}
		// The access token is made locally from the granted permissions instead of being issued by
		// Facebook, and no login dialog is shown before the callback.
		SignIn();
		PlayerPrefs.SetString(SESSION_KEY, LocalFacebookUser.id + "," + string.Join(",", s_permissions));
		PlayerPrefs.Save();
		Debug.Log("FB: logged in " + s_userId + " (" + LocalFacebookUser.name + ") with " + string.Join(",", s_permissions));
		if (callback != null)
			callback(new FBResult("{\"is_logged_in\":true,\"user_id\":\"" + s_userId + "\",\"access_token\":\"" + s_accessToken + "\"}"));
	}

	public static void AppRequest(string message, string[] to = null, string filters = "", string[] excludeIds = null,
		int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
	{
		if (!IsLoggedIn) {
			if (callback != null)
				callback(new FBResult(string.Empty, "not logged in"));
			return;
		}
		var recipients = new List<string>();
		if (to != null) {
			recipients.AddRange(to);
		} else {
			foreach (var f in LocalFacebookUser.friends) {
				if (excludeIds != null && System.Array.IndexOf(excludeIds, f.Key) >= 0)
					continue;
				if (maxRecipients.HasValue && recipients.Count >= maxRecipients.Value)
					break;
				recipients.Add(f.Key);
			}
		}
		var request = (++s_requestCounter).ToString();
		Debug.Log("FB: app request " + request + " \"" + title + "\": \"" + message + "\" to " + recipients.Count + " friends");
		if (callback != null) {
			var sb = new StringBuilder("{\"request\":\"" + request + "\",\"to\":[");
			for (int i = 0; i < recipients.Count; ++i)
				sb.Append(i > 0 ? ",\"" : "\"").Append(recipients[i]).Append('"');
			callback(new FBResult(sb.Append("]}").ToString()));
		}
	}

	static void SignIn()
	{
		s_userId = LocalFacebookUser.id;
		s_accessToken = LocalFacebookUser.MakeToken(s_permissions);
	}

	public sealed class AppEvents
	{
		public static void LogEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			Debug.Log("FB: app event " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : string.Empty) + Describe(parameters));
		}

		public static void LogPurchase(float logPurchase, string currency = "USD", Dictionary<string, object> parameters = null)
		{
			Debug.Log("FB: purchase " + logPurchase + " " + currency + Describe(parameters));
		}

		static string Describe(Dictionary<string, object> parameters)
		{
			if (parameters == null || parameters.Count == 0)
				return string.Empty;
			var sb = new StringBuilder(" {");
			foreach (var kv in parameters)
				sb.Append(' ').Append(kv.Key).Append('=').Append(kv.Value is Dictionary<string, object> ? Describe((Dictionary<string, object>)kv.Value).Trim() : kv.Value);
			return sb.Append(" }").ToString();
		}
	}

	public sealed class AppEventName
	{
		public const string AchievedLevel = "fb_mobile_level_achieved";
		public const string ActivatedApp = "fb_mobile_activate_app";
		public const string CompletedTutorial = "fb_mobile_tutorial_completion";
		public const string SpentCredits = "fb_mobile_spent_credits";
		public const string ViewedContent = "fb_mobile_content_view";
	}

	public sealed class AppEventParameterName
	{
		public const string ContentID = "fb_content_id";
		public const string ContentType = "fb_content_type";
		public const string Level = "fb_level";
	}
}
