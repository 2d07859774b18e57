using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// progress, social and settings jobs in the one menu session: each taps the real controls of its screen or window
[Collection("menu")]
public class SocialTests
{
	readonly GameSession m_game;

	public SocialTests(GameSession game)
	{
		m_game = game;
	}

	static string DataFolder { get { return Environment.GetEnvironmentVariable("DEATHRUN_DATA"); } }

	// the social screen's bottom buttons take their taps while the ranking is up
	[Fact]
	public void SocialScreen_RankTab_BottomButtonsTakeTaps()
	{
		m_game.ShowMain();
		m_game.Fire("screen_social");
		m_game.TapControl("inviteFriends_socialScreen");
		Assert.NotNull(m_game.Layer("window_inviteFriends"));
		m_game.TapControl("closeThisWindow");
		m_game.TapControl("screen_map");
		Assert.IsType<Screen_Map>(m_game.screen);
	}

	// Progress: GAMES opens the Google Play window, LEADERBOARDS shows them and closes it
	[Fact]
	public void GooglePlayWindow_ShowsLeaderboards()
	{
		m_game.ShowMain();
		m_game.Fire("screen_progress");
		if (!App.social.authenticated)
			m_game.TapControl("signGooglePlus_progressScreen");
		m_game.TapControl("showGameCenter_progressScreen");
		Assert.NotNull(m_game.Layer("window_googlePlay"));
		string log = m_game.Log(() => m_game.TapControl("leaderboards_googlePlayWindow"));
		Assert.Contains("leaderboard UI shown", log);
		Assert.Null(m_game.Layer("window_googlePlay"));
	}

	// Options: INVITE, FACEBOOK, the player comes back to the game: the social reward cash, once
	[Fact]
	public void InviteFriends_ComingBack_GivesRewardCash()
	{
		App.prefs.GetPrefs("reward").SetInt(0, "invite");
		m_game.ShowMain();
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
		Assert.Equal(cash + dr.GlobalParams.SOCIAL_REWARD_CASH, (int)HostProcess.Prefs(DataFolder, "account")["money"]["cash"]);
	}

	// Options: SOUND's check box and GAME's swipe-to-turn, kept in the saved account
	[Fact]
	public void Options_SoundAndSwipeToTurn_Saved()
	{
		m_game.ShowMain();
		dr.Sound.soundEnabled = true;
		SetSettings((ref dr.Account.Settings s) => s.swipeToTurn = false);
		m_game.Fire("screen_options");
		m_game.TapControl("sound_tab");
		m_game.TapControl("switch_sound");
		m_game.TapControl("game_tab");
		m_game.TapControl("swipeToTurn_optionsScreen");
		var saved = HostProcess.Prefs(DataFolder, "account");
		Assert.False((bool)saved["soundEnabled"]);
		Assert.True((bool)saved["swipeToTurn"]);
	}

	// Options GAME, RESET, YES: the account is back to its first level and the map forgets its levels
	[Fact]
	public void Options_ResetProgress()
	{
		m_game.ShowMain();
		Invoke(App.account.levels[0], "SetState", dr.Account.LevelState.State.CompletedClosed);
		SetSettings((ref dr.Account.Settings s) => s.map.levels = App.account.levels.Select(l => l.level.prefabUID).ToArray());
		m_game.Fire("screen_options");
		m_game.TapControl("game_tab");
		m_game.TapControl("resetProgress_optionsScreen");
		m_game.TapControl("doResetProgress_optionsScreen");
		Assert.Equal(new[] { dr.Account.LevelState.State.New }, App.account.levels.Select(l => l.state));
		var saved = HostProcess.Prefs(DataFolder, "account");
		Assert.Equal(1, (int)saved["levelCount"]);
		Assert.Equal(0, (int)saved["map"]["levelCount"]);
	}

	// Options STATS: the account's numbers
	[Fact]
	public void Statistics_ShowsTheAccountsNumbers()
	{
		m_game.ShowMain();
		dr.Account.Statistics stats = new dr.Account.Statistics { zombieKilled_Weapon = 1, zombieKilled_Grenade = 2, zombieKilled_Headshot = 4, metersRunned = 8, cashPicked = 16, cashErn = 32, coinsErn = 64 };
		typeof(dr.Account).GetField("m_statistics", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(App.account, stats);
		m_game.Fire("screen_options");
		m_game.TapControl("screen_statistics");
		ui.Layer layer = m_game.Layer("statistics_screen");
		string[] texts = layer.controls.OfType<ui.StaticText>().Select(t => (string)GameSession.Field(t, "m_text")).ToArray();
		int[] money = ((System.Collections.IEnumerable)GameSession.Field(layer, "m_baseControls")).OfType<ui.MoneyControl>().Select(m => m.Value).ToArray();
		Assert.Equal(new[] { "2", "4", "7", "8" }, texts.Skip(texts.Length - 4));
		Assert.Equal(new[] { 16, 32, 64 }, money);
	}

	// the map after the tutorial with tap-to-turn on: the tap-to-turn window, once; OK closes it
	[Fact]
	public void Map_TapToTurnInfo_ShownOnce()
	{
		m_game.ShowMain();
		bool tutorialShown = App.account.settings.tutorialShown;
		SetSettings((ref dr.Account.Settings s) => { s.swipeToTurn = false; s.tutorialShown = true; });
		App.prefs.GetPrefs("screen").SetBool(false, "tapToTurnInfoShown");
		m_game.Fire("screen_map");
		Assert.NotNull(m_game.Layer("tapToTurnInfo_window"));
		m_game.TapControl("closeThisWindow");
		Assert.Null(m_game.Layer("tapToTurnInfo_window"));
		m_game.Fire("screen_main");
		m_game.Fire("screen_map");
		Assert.Null(m_game.Layer("tapToTurnInfo_window"));
		SetSettings((ref dr.Account.Settings s) => s.tutorialShown = tutorialShown);
	}

	delegate void SettingsChange(ref dr.Account.Settings s);

	static void SetSettings(SettingsChange change)
	{
		dr.Account.Settings s = App.account.settings;
		change(ref s);
		App.account.settings = s;
	}

	static void Invoke(object o, string method, params object[] args)
	{
		o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(o, args);
	}
}
