using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using static GameSession;

// the services the game starts itself: backpack slots, the loading screen, interstitials, statistics, sharing
[Collection("menu")]
public class ServiceTests : IDisposable
{
	readonly GameSession m_game;

	public ServiceTests(GameSession game)
	{
		m_game = game;
		m_game.Begin();
	}

	public void Dispose()
	{
		m_game.End();
	}

	// the shop's backpack window: a tap on a locked slot's OPEN button pays its price and unlocks it
	[Fact]
	public void BackpackSlot_UnlocksForItsPrice()
	{
		m_game.Fire("screen_shop");
		m_game.TapControl("inventory_tab");
		m_game.TapControl("upgradeBackpack");
		// The first locked slot; the test needs at least one.
		int slot = Enumerable.Range(0, App.globalParams._Backpack.Length).First(i => !App.account.IsBackpackSlotUnloked(i));
		dr.Money cost = App.account.UnlockBackpackSlotCost(slot);
		// Exactly its cost is added, so the account can pay.
		App.account.AddMoney(cost);
		dr.Money before = App.account.money;

		// Only the OPEN button whose parameter is this slot.
		m_game.TapIn("backpack_window_slots", "unlockSlot_backpackWindow", p => (int)p == slot);

		Assert.True(App.account.IsBackpackSlotUnloked(slot));
		Assert.Equal(before.coins - cost.coins, App.account.money.coins);
	}

	// a level started from its window on the map: the loading screen is up, with one of the game's tips, until the
	// level is up
	[Fact]
	public void LevelStart_ShowsLoadingScreenWithTip()
	{
		m_game.ShowMap();
		m_game.TapControl("level_0");
		m_game.TapControl("startLevel_levelWindow");
		// Up to 60 frames for the loading screen to be created.
		Assert.True(FramesUntil(() => StaticField(typeof(App), "m_levelLoading") != null, 60));

		ui.Layer layer = (ui.Layer)Field(StaticField(typeof(App), "m_levelLoading"), "m_layer");
		string[] tips = Resources.Load<LoadingTips>("Common/LoadingTips")._Tips;
		Assert.Contains(layer.controls.OfType<ui.StaticText>(), t => tips.Contains((string)Field(t, "m_text")));
		UnityPlayer.Frames(3);
		// Three frames later the level is up and the loading object is gone.
		Assert.Null(StaticField(typeof(App), "m_levelLoading"));
		Assert.Null(GameObject.Find("@renderer2d[@level_loading]"));
	}

	// a DR_STAT event (the menu entered) reaches the Facebook statistics system, which logs it to Facebook's app events
	[Fact]
	public void StatEvent_ReachesFacebookAppEvents()
	{
		string log = m_game.Log(() => m_game.Fire("screen_options"));
		Assert.Contains("FB: app event menu_Options", log);
	}

	// share from Options: the picture is posted (the device's share activity started) and the first share's reward
	// is paid once; the next share ends Shared with no reward
	[Fact]
	public void ShareFromOptions_EndsSharedWithOneTimeReward()
	{
		// None, so this share counts as the first and pays.
		App.prefs.GetPrefs("reward").SetInt((int)dr.RewardManager.RewardState.None, "share");
		m_game.Fire("screen_options");
		int cash = App.account.money.cash;

		m_game.TapControl("share_optionsScreen");
		string log = m_game.Log(() => m_game.TapControl("post_picturePostScreen"));
		Assert.Contains("Android: com.unity3d.player.UnityPlayer.currentActivity.startActivity(android.content.Intent)", log);
		Assert.Equal(cash + dr.GlobalParams.SOCIAL_REWARD_CASH, App.account.money.cash);

		m_game.TapControl("closeThisWindow");
		Assert.IsType<Screen_Options>(m_game.screen);
		m_game.TapControl("share_optionsScreen");
		m_game.TapControl("post_picturePostScreen");
		Assert.Contains("Shared", m_game.Texts("window_dialogOk"));
		Assert.Equal(cash + dr.GlobalParams.SOCIAL_REWARD_CASH, App.account.money.cash);
	}

	// a player of rank 3 (Core/dr_data's ad rank: the third mission done) starts the game: the main menu shows the
	// app-launch ad, and a resume the app-resume ad (shown content reaches the statistics as playHavenDisplay_<place>)
	[Fact]
	public void Interstitials_AppLaunchOnMainMenu_AppResumeOnResume()
	{
		string data = HostProcess.NewInstall((account, stat) => account["currentMission"] = JsonNode.Parse("{\"uid\":\""
			+ Resources.Load<dr.Mission>("Missions/Mission_3").prefabUID.GetAsString() + "\",\"missionCompleteShown\":true,\"taskValue\":{\"0\":10,\"1\":1,\"2\":200}}"));

		string output = HostProcess.Run(data, "frames 10\npause\nresume\nquit\n");

		Assert.Contains("FB: app event playHavenDisplay_app_launch", output);
		// Searched only after the "== after pause:" marker, so the launch ad's line can't pass it;
		// a missing marker makes Substring throw.
		Assert.Contains("FB: app event playHavenDisplay_app_resume", output.Substring(output.IndexOf("== after pause:")));
	}
}
