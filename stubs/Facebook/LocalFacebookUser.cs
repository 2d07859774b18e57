// Stand-in for Facebook's account side (used by the FB and WPFacebook stand-ins): the one local player,
// whose id and name come from DEATHRUN_PLAYER_ID / DEATHRUN_PLAYER_NAME, and the friends DEATHRUN_FRIENDS
// names ("id:name,id:name"; none when unset). An access token names its user, friends and granted
// permissions ("local." + base64url of a JSON object), so the Graph stand-in in stubs/GameServer can
// answer "me", "me/friends" and "me/permissions" for it.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

static class LocalFacebookUser
{
	public const string TOKEN_PREFIX = "local.";

	public static string id
	{
		get {
			var v = Environment.GetEnvironmentVariable("DEATHRUN_PLAYER_ID");
			return string.IsNullOrEmpty(v) ? "100000000000001" : v;
		}
	}

	public static string name
	{
		get {
			var v = Environment.GetEnvironmentVariable("DEATHRUN_PLAYER_NAME");
			return string.IsNullOrEmpty(v) ? "Local Player" : v;
		}
	}

	public static List<KeyValuePair<string, string>> friends
	{
		get {
			var list = new List<KeyValuePair<string, string>>();
			var v = Environment.GetEnvironmentVariable("DEATHRUN_FRIENDS");
			if (string.IsNullOrEmpty(v))
				return list;
			foreach (var entry in v.Split(',')) {
				var e = entry.Trim();
				if (e.Length == 0)
					continue;
				int colon = e.IndexOf(':');
				var fid = colon < 0 ? e : e.Substring(0, colon);
				var fname = colon < 0 ? e : e.Substring(colon + 1);
				list.Add(new KeyValuePair<string, string>(fid, fname));
			}
			return list;
		}
	}

	public static string MakeToken(IEnumerable<string> permissions)
	{
		var fl = new List<Dictionary<string, string>>();
		foreach (var f in friends)
			fl.Add(new Dictionary<string, string> { { "id", f.Key }, { "name", f.Value } });
		var o = new Dictionary<string, object> {
			{ "id", id },
			{ "name", name },
			{ "friends", fl },
			{ "permissions", new List<string>(permissions) },
		};
		var b64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(o)));
		return TOKEN_PREFIX + b64.TrimEnd('=').Replace('+', '-').Replace('/', '_');
	}
}
