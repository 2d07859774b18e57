using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using dr;
using LevelState = dr.Account.LevelState;

// the map and its levels through the game's controls (a level tapped on the map, its window's or screen's buttons);
// each test loads the saved game it needs as a downloaded one is loaded (App.Reload) and at the end the one it found
[Collection("menu")]
public class MapTests
{
	readonly GameSession m_game;

	public MapTests(GameSession game)
	{
		m_game = game;
	}

	// the saved game with these stages completed and full energy, changed by 'edit', loaded; returns the game as it was
	static string LoadGame(string[] completed, Action<PlayerPreferences.Prefs> edit = null)
	{
		App.account.Save();
		string saved = PlayerPreferences.instance.data;
		PlayerPreferences.Prefs account = PlayerPreferences.instance.GetPrefs("account");
		account.SetInt(completed.Length, "levelCount");
		for (int i = 0; i < completed.Length; i++)
		{
			if (completed[i] == "Park_1")		// the Park's first stage: the Park unlocked (by 3 stages completed)
			{
				account.SetInt(2, "locationCount");
				account.SetString(App.globalParams._Locations[1].prefabUID.GetAsString(), "location", "1", "uid");
			}
			account.SetString(Stage(completed[i]).prefabUID.GetAsString(), "level", i.ToString(), "uid");
			account.SetInt((int)LevelState.State.CompletedClosed, "level", i.ToString(), "state");
		}
		account.SetInt(10, "energy", "value");
		if (edit != null)
			edit(account);
		App.Reload(PlayerPreferences.instance.data);
		return saved;
	}

	// back from a level to the menu as the game goes back (App.LoadMainMenu), the game found loaded again
	void LeaveLevel(string saved)
	{
		if (!App.onMenu)
		{
			App.LoadMainMenu(DR_Menu.MenuScreen.Map, null, true);
			UnityPlayer.Frames(5);
		}
		App.Reload(saved);
		m_game.ShowMain();
	}

	static LevelDesc Stage(string name)
	{
		return Resources.Load<LevelDesc>("Stages/" + name);
	}

	static JsonNode SavedAccount()
	{
		return HostProcess.Prefs(Environment.GetEnvironmentVariable("DEATHRUN_DATA"), "account");
	}

	// the map, a tap on the level's icon
	void TapLevel(LevelDesc level)
	{
		m_game.ShowMain();
		m_game.Fire("screen_map");
		UnityPlayer.Frames(60);		// the new levels' effects
		ui.Layer map = m_game.Layer("map_screen_map");
		ui.MapLevel icon = map.controls.OfType<ui.MapLevel>().First(c => ((ui.Event)GameSession.Field(c, "m_event")).param == (object)level);
		m_game.TapAt(map, icon.rect.center);
	}

	// a tap on the control of this layer that sends this event
	void TapIn(string layerName, string eventName)
	{
		ui.Layer layer = m_game.Layer(layerName);
		m_game.TapAt(layer, layer.controls.First(c => (GameSession.Field(c, "m_event") as ui.Event)?.name == eventName).rect.center);
	}

	// PLAY pressed by a player who has completed a level: the rewarded video offered first (when one is ready), closed
	void CloseWatchForReward()
	{
		if (m_game.Layer("watchForReward_window") != null)
			TapIn("watchForReward_window", "closeThisWindow");
	}

	// the frames until the level is up (however long it loads)
	static void WaitForLevel(LevelDesc level)
	{
		for (int i = 0; i < 300 && !App.currentLevel; i++)
			UnityPlayer.Frame();
		Assert.Same(level, App.currentLevelPrefab);
		Assert.True(App.currentLevel);
	}

	// a new player's first level from its window (PLAY): one energy spent and saved
	[Fact]
	public void LevelStart_SpendsEnergyAndSaves()
	{
		string saved = LoadGame(new string[0]);
		try
		{
			TapLevel(Stage("City_1"));
			m_game.TapControl("startLevel_levelWindow");
			WaitForLevel(Stage("City_1"));

			Assert.Equal(9, App.account.energy);
			Assert.Equal(9, SavedAccount()["energy"]["value"].GetValue<int>());
		}
		finally
		{
			LeaveLevel(saved);
		}
	}

	// with no energy PLAY asks to charge it (the no-energy dialog); YES opens the energy window, where the first charge
	// is free (its dialog's OK): full energy, saved
	[Fact]
	public void LevelStartWithoutEnergy_NoEnergyDialog_FreeCharge()
	{
		string saved = LoadGame(new string[0], a =>
		{
			a.SetInt(0, "energy", "value");
			a.SetInt64(App.timeUTC.ToBinary(), "energy", "regenTime");
			a.SetBool(false, "energy", "freeCharged");
		});
		try
		{
			TapLevel(Stage("City_1"));
			m_game.TapControl("startLevel_levelWindow");
			TapIn("window_dialogYesNo", "chargeEnergy");
			TapIn("window_dialogOk", "closeThisWindow");

			Assert.Equal(10, App.account.energy);
			Assert.True(SavedAccount()["energy"]["freeCharged"].GetValue<bool>());
		}
		finally
		{
			LeaveLevel(saved);
		}
	}

	// the day's challenge chosen on the map: its icon, PLAY starts it; its finish as the level ends one (the challenge
	// complete, the menu loaded for the reward), a card picked on the reward screen: its bonus is the player's, saved
	[Fact]
	public void DailyChallenge_Played_BonusCollectedOnRewardScreen()
	{
		string saved = LoadGame(new string[0], a => a.SetInt(0, "dailyChallenge", "state"));
		try
		{
			TapLevel(Stage("DailyChallenge"));
			m_game.TapControl("startLevel_levelWindow");
			WaitForLevel(Stage("DailyChallenge"));
			App.account.DailyChallenge_OnComplete();
			App.LoadMainMenu(DR_Menu.MenuScreen.Reward, null, true);
			UnityPlayer.Frames(5);
			m_game.TapControl("pick_rewardScreen");

			Assert.NotEqual(-1, (int)GameSession.Field(m_game.screen, "m_wonCard"));
			Assert.Equal(3, SavedAccount()["dailyChallenge"]["state"].GetValue<int>());		// BonusCollected
		}
		finally
		{
			LeaveLevel(saved);
		}
	}

	static readonly string[] TenStages = { "City_1", "City_2", "City_3", "City_4", "City_5", "Park_1", "Park_2", "Park_3", "Park_4", "Park_5" };

	// ten stages completed and no shotgun: the special level is on the map (past the special offer that six stages
	// bring); its window shows what it lends, PLAY starts it, and the player it makes takes the shotgun
	[Fact]
	public void SpecialLevel_WindowAndStartWithItsWeapon()
	{
		string pistol = App.globalParams._Weapons[0].prefabUID.GetAsString();
		string saved = LoadGame(TenStages, a =>
		{
			a.SetInt(1, "weaponCount");
			a.SetString(pistol, "weapon", "0", "uid");
			a.SetString(pistol, "equippedWeapon");
			a.SetInt(0, "specialLevels", "state");
		});
		try
		{
			m_game.ShowMain();
			m_game.Fire("screen_map");
			TapIn("specialOffer_window", "close_specialOfferWindow");
			TapLevel(Stage("Special_1"));
			Assert.NotNull(m_game.screen.GetComponentInChildren<Widget_SpecialLevel>());
			m_game.TapControl("startLevel_levelWindow");
			CloseWatchForReward();
			WaitForLevel(Stage("Special_1"));

			WeaponState weapon;
			dr.Grenade grenade;
			Suit suit;
			System.Collections.Generic.List<dr.FunItem> items;
			Player.GetEquippedItems(App.currentLevelPrefab, out weapon, out grenade, out suit, out items);
			Assert.Same(Stage("Special_1")._OverrideWeapon, weapon.weapon);
		}
		finally
		{
			LeaveLevel(saved);
		}
	}

	// the second City stage opens the cash run, a battery level; on its screen PLAY spends a battery and an energy, saved
	[Fact]
	public void BatterySurvival_StartUsesBattery()
	{
		string saved = LoadGame(new[] { "City_1", "City_2" }, a => a.SetInt(2, "batteryCount"));
		try
		{
			TapLevel(Stage("City_Cash"));
			m_game.TapControl("startLevel_levelSurvivalScreen");
			CloseWatchForReward();
			WaitForLevel(Stage("City_Cash"));

			Assert.Equal(1, SavedAccount()["batteryCount"].GetValue<int>());
			Assert.Equal(9, SavedAccount()["energy"]["value"].GetValue<int>());
		}
		finally
		{
			LeaveLevel(saved);
		}
	}

	// rate-us after ten completed stages (and three days since a prompt); LATER waits for ten more
	[Fact]
	public void RateUs_PromptedAfterTenStages_LaterWaitsTenMore()
	{
		string saved = LoadGame(TenStages, a =>
		{
			a.SetInt(0, "rateUs", "state");
			a.SetInt(0, "rateUs", "lastPromptCompleteLevel");
			a.SetTime(new DateTime(0), "rateUs", "lastPromptDate");
		});
		try
		{
			Assert.True(App.account.promptRateUs);
			App.account.RateUs_Later();
			Assert.False(App.account.promptRateUs);
		}
		finally
		{
			LeaveLevel(saved);
		}
	}
}
