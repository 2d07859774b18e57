using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using static HostProcess;
using static GameSession;

// progress, social and settings jobs in the one menu session: each taps the real controls of its screen or window
[Collection("menu")]
public class SocialTests
{
	readonly GameSession m_game;

	public SocialTests(GameSession game)
	{
		m_game = game;
		m_game.Begin();
	}

	// the social screen's bottom buttons take their taps while the ranking is up
	[Fact]
	public void SocialScreen_RankTab_BottomButtonsTakeTaps()
	{
		m_game.Fire("screen_social");
		m_game.TapControl("inviteFriends_socialScreen");
		Assert.NotNull(m_game.Layer("window_inviteFriends"));
		m_game.TapControl("closeThisWindow");
		m_game.TapControl("screen_map");
		Assert.IsType<Screen_Map>(m_game.screen);
	}

	// Progress (Google Play signed in at the start): GAMES opens the Google Play window, LEADERBOARDS shows them and closes it
	[Fact]
	public void GooglePlayWindow_ShowsLeaderboards()
	{
		m_game.Fire("screen_progress");
		m_game.TapControl("showGameCenter_progressScreen");
		Assert.NotNull(m_game.Layer("window_googlePlay"));
		string log = m_game.Log(() => m_game.TapControl("leaderboards_googlePlayWindow"));
		Assert.Contains("leaderboard UI shown", log);
		Assert.Null(m_game.Layer("window_googlePlay"));
	}

	// Options: INVITE, MAIL, the player comes back to the game (pause, resume): the social reward cash, saved
	[Fact]
	public void InviteFriends_ComingBack_GivesRewardCash()
	{
		App.prefs.GetPrefs("reward").SetInt(0, "invite");
		m_game.Fire("screen_options");
		int cash = App.account.money.cash;
		m_game.TapControl("inviteFriends_optionsScreen");
		m_game.TapControl("inviteMail_inviteFriendsWindow");
		UnityPlayer.Pause(true);
		UnityPlayer.Pause(false);
		UnityPlayer.Frames(3);
		Assert.Equal(cash + dr.GlobalParams.SOCIAL_REWARD_CASH, App.account.money.cash);
		m_game.TapControl("closeThisWindow");
		UnityPlayer.Frames(3);
		Assert.Equal(dr.RewardManager.RewardState.Given, dr.RewardManager.inviteState);
		Assert.Equal(cash + dr.GlobalParams.SOCIAL_REWARD_CASH, (int)Saved()["money"]["cash"]);
	}

	// Options: SOUND's check box and GAME's swipe-to-turn, kept in the saved account
	[Fact]
	public void Options_SoundAndSwipeToTurn_Saved()
	{
		dr.Sound.soundEnabled = true;
		// The sound flag starts on and swipe-to-turn off, so each tap below flips a known value.
		SetSettings((ref dr.Account.Settings s) => s.swipeToTurn = false);
		m_game.Fire("screen_options");
		m_game.TapControl("sound_tab");
		m_game.TapControl("switch_sound");
		m_game.TapControl("game_tab");
		m_game.TapControl("swipeToTurn_optionsScreen");
		var saved = Saved();
		Assert.False((bool)saved["soundEnabled"]);
		Assert.True((bool)saved["swipeToTurn"]);
	}

	// Options GAME, RESET, YES: the account is back to a new one's levels and the map forgets its levels
	[Fact]
	public void Options_ResetProgress()
	{
		// SetState is called by reflection, public or not.
		Invoke(App.account.levels[0], "SetState", dr.Account.LevelState.State.CompletedClosed);
		// The map remembers every level, so the reset has something to forget.
		SetSettings((ref dr.Account.Settings s) => s.map.levels = App.account.levels.Select(l => l.level.prefabUID).ToArray());
		m_game.Fire("screen_options");
		m_game.TapControl("game_tab");
		m_game.TapControl("resetProgress_optionsScreen");
		m_game.TapControl("doResetProgress_optionsScreen");
		Assert.All(App.account.levels, l => Assert.Equal(dr.Account.LevelState.State.New, l.state));
		var saved = Saved();
		Assert.Equal(App.account.levels.Count(), (int)saved["levelCount"]);
		// The map's level list is emptied.
		Assert.Equal(0, (int)saved["map"]["levelCount"]);
	}

	// Options STATS: the account's numbers
	[Fact]
	public void Statistics_ShowsTheAccountsNumbers()
	{
		// Powers of two, so every shown sum tells which fields went into it.
		dr.Account.Statistics stats = new dr.Account.Statistics { zombieKilled_Weapon = 1, zombieKilled_Grenade = 2, zombieKilled_Headshot = 4, metersRunned = 8, cashPicked = 16, cashErn = 32, coinsErn = 64 };
		typeof(dr.Account).GetField("m_statistics", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(App.account, stats);
		m_game.Fire("screen_options");
		m_game.TapControl("screen_statistics");
		string[] texts = m_game.Texts("statistics_screen");
		int[] money = ((System.Collections.IEnumerable)Field(m_game.Layer("statistics_screen"), "m_baseControls")).OfType<ui.MoneyControl>().Select(m => m.Value).ToArray();
		// The last four texts are 2 and 4 as set, 7 = 1 + 2 + 4 (the three kill counts together),
		// then 8.
		Assert.Equal(new[] { "2", "4", "7", "8" }, texts.Skip(texts.Length - 4));
		// Picked cash, earned cash and earned coins, in that order.
		Assert.Equal(new[] { 16, 32, 64 }, money);
	}

	// the map after the tutorial with tap-to-turn on: the tap-to-turn window, once; OK closes it
	[Fact]
	public void Map_TapToTurnInfo_ShownOnce()
	{
		SetSettings((ref dr.Account.Settings s) => { s.swipeToTurn = false; s.tutorialShown = true; });
		// Cleared so the window is due.
		App.prefs.GetPrefs("screen").SetBool(false, "tapToTurnInfoShown");
		m_game.Fire("screen_map");
		Assert.NotNull(m_game.Layer("tapToTurnInfo_window"));
		m_game.TapControl("closeThisWindow");
		Assert.Null(m_game.Layer("tapToTurnInfo_window"));
		m_game.Fire("screen_main");
		m_game.Fire("screen_map");
		// The window is not shown again on a later visit.
		Assert.Null(m_game.Layer("tapToTurnInfo_window"));
	}

	delegate void SettingsChange(ref dr.Account.Settings s);

	static void SetSettings(SettingsChange change)
	{
		// The settings are read, changed, then set back through the property, so the account's own
		// setter takes the change.
		dr.Account.Settings s = App.account.settings;
		change(ref s);
		App.account.settings = s;
	}

	static void Invoke(object o, string method, params object[] args)
	{
		// GetMethod gives null for an unknown name, and the call then throws
		// NullReferenceException.
		o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(o, args);
	}

	//---------------------------------------------------------------------------------------------
	// against the game server stand-in (stubs/GameServer), one host process per start; the player signs in from the
	// main menu's Facebook prompt of a new install (past the daily bonus; LOGIN, then OK)

	// a friend (DEATHRUN_FRIENDS) who plays (the server keeps their data): the game asks for the friends' data with
	// its next post, a minute later; SOCIAL, the friend's row of the ranking, COLLECT: 5 coins, once
	[Fact]
	public void FriendsRankingReward_Collected()
	{
		// Facebook id 200, rank 3.
		string server = ServerData("{\"players\":{" + Friend(200, 3) + "}}");
		string url;
		Process process = StartServer(server, null, out url);
		// Read by the host processes started below; the id has to match the server's player entry.
		Environment.SetEnvironmentVariable("DEATHRUN_FRIENDS", "200:Friend One");
		try
		{
			string data = NewDataFolder();
			// The first start only signs in.
			Run(data, SignIn + "quit\n", url);
			int coins = (int)Prefs(data, "account")["money"]["coins"];
			// 1900 frames for the game's next post, a minute later, to bring the friend's data;
			// then SOCIAL and COLLECT.
			string output = Run(data, "frames 1900\ntap 602 75\ntap 833 426\nquit\n", url);

			Assert.Contains("@renderer2d[window_dialogOk]", After(output, "tap 833 426"));
			Assert.Equal(coins + dr.GlobalParams.SOCIAL_REWARD_COINS, (int)Prefs(data, "account")["money"]["coins"]);
			// The collected reward is kept per friend id.
			Assert.True((bool)Prefs(data, "rankWidget")["rewardCollected"]["200"]);
		}
		finally
		{
			// Cleared in finally, so later host starts see no friends.
			Environment.SetEnvironmentVariable("DEATHRUN_FRIENDS", null);
			Stop(process);
		}
	}

	// two friends who play, Alice (rank 3) and Bob (rank 2): the ranking lists Alice, Bob, the player. A tap on Bob's name
	// selects his row: the highlight stands on his row, not on another (RankHighlightProbe prints what it covers)
	[Fact]
	public void RankTab_TapOnFriendsName_SelectsThatRow()
	{
		string url;
		// Alice at rank 3, Bob at rank 2.
		Process process = StartServer(ServerData("{\"players\":{" + Friend(200, 3) + "," + Friend(300, 2) + "}}"), null, out url);
		Environment.SetEnvironmentVariable("DEATHRUN_FRIENDS", "200:Alice A,300:Bob B");
		try
		{
			string data = NewDataFolder();
			Run(data, SignIn + "quit\n", url);
			// The startup hook's assembly puts RankHighlightProbe in the host's game.
			string output = Run(data, "frames 1900\ntap 602 75\ntap 560 380\nquit\n", url, typeof(StartupHook).Assembly.Location);

			// The last such line, the one the probe printed at quit.
			string highlighted = output.Split('\n').Last(l => l.StartsWith("highlight on:"));
			Assert.Contains("Bob B.", highlighted);
			Assert.DoesNotContain("Alice A.", highlighted);
			Assert.DoesNotContain("Local P.", highlighted);
		}
		finally
		{
			Environment.SetEnvironmentVariable("DEATHRUN_FRIENDS", null);
			Stop(process);
		}
	}

	// SOCIAL, EVENTS, JOIN for coins: the server enters the player, the coins are spent and the tournament's level
	// starts; once the results are out (the server started again on the same data, the tournament over), the social
	// screen shows them and TAKE gives the prize
	[Fact]
	public void Tournament_JoinedForItsCost_PrizeClaimed()
	{
		string server = ServerData("{}");
		string url;
		// Started an hour ago, ending in one, results in two: open for joining.
		Process process = StartServer(server, Tournament(-1, 1, 2), out url);
		try
		{
			string data = NewDataFolder();
			Run(data, SignIn + "quit\n", url);
			JsonNode money = Prefs(data, "account")["money"];
			string joined = Run(data, "frames 60\ntap 602 75\ntap 480 504\ntap 667 245\nframes 30\nquit\n", url);

			Assert.Contains("Tournament_1(Clone)", After(joined, "frames 30"));
			Assert.Equal((int)money["cash"], (int)Prefs(data, "account")["money"]["cash"]);
			// Paid in coins: 3 coins, with the cash untouched.
			Assert.Equal((int)money["coins"] - 3, (int)Prefs(data, "account")["money"]["coins"]);

			Stop(process);
			// Same server data; the tournament is now over and its results came out an hour ago.
			process = StartServer(server, Tournament(-3, -2, -1), out url);
			string claimed = Run(data, "frames 60\ntap 602 75\ntap 330 160\nquit\n", url);

			Assert.Contains("@renderer2d[tournamentResults_window]", After(claimed, "tap 602 75"));
			Assert.Equal((int)money["cash"] + 2000, (int)Prefs(data, "account")["money"]["cash"]);
			// The 3 coins spent, then the prize's 10.
			Assert.Equal((int)money["coins"] - 3 + 10, (int)Prefs(data, "account")["money"]["coins"]);
		}
		finally
		{
			Stop(process);
		}
	}

	// a friend who plays, as the server's data file keeps them: their rank, no scores, the default look
	static string Friend(int id, int rank)
	{
		return "\"Facebook:" + id + "\":{\"products\":[],\"scores\":{},\"shared\":{\"rank\":" + rank + ",\"suit\":\"\",\"weapon\":\"\",\"weaponUpgrades\":[],\"funItems\":[]}}";
	}

	// a tournaments file of one tournament on tournament_1 (start, end and results in hours from now) that costs 500
	// cash or 3 coins, places 1 to 3 win 2000 cash and 10 coins
	static string Tournament(int start, int end, int results)
	{
		// UTC, in the form the tournaments file holds.
		Func<int, string> time = h => DateTime.UtcNow.AddHours(h).ToString("yyyy-MM-ddTHH:mm:ssZ");
		return ServerData("{\"t1\":{\"version\":1,\"platforms\":\"android\",\"level\":\"tournament_1\",\"startTime\":\"" + time(start) + "\",\"endTime\":\"" + time(end) +
			"\",\"resultsTime\":\"" + time(results) + "\",\"joinCostCash\":500,\"joinCostCoins\":3,\"prizes\":[{\"fromPlace\":1,\"toPlace\":3,\"cash\":2000,\"coins\":10,\"item\":\"\"}]}}");
	}
}

// put in the host's game by its startup hook (StartupHook, InAppTests.cs): when the game quits, it prints the texts of
// the social screen's ranking that the Rank tab's highlight stands on
class RankHighlightProbe : MonoBehaviour
{
	void OnApplicationQuit()
	{
		GameObject social = GameObject.Find("Screen_Social(Clone)");
		if (social == null)
			return;
		Screen_Social screen = social.GetComponent<Screen_Social>();
		Widget_Ranks ranks = ((System.Collections.Generic.List<Widget>)Field(screen, "m_tabWidgets")).OfType<Widget_Ranks>().First();
		Rect highlight = ((ui.Image)Field(ranks, "m_highlight")).rect;
		ui.Layer layer = (ui.Layer)Field(screen, "m_tabLayer2");
		// A text counts as under the highlight when its rect's centre lies inside the highlight's
		// rect.
		Console.WriteLine("highlight on: " + string.Join(", ", layer.controls.OfType<ui.StaticText>().Where(t => highlight.Contains(t.rect.center)).Select(t => (string)Field(t, "m_text"))));
	}
}
