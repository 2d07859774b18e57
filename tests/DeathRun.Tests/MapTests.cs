using System;
using System.Linq;
using UnityEngine;
using Xunit;
using dr;
using static GameSession;

// the map and its levels through the game's controls (a level tapped on the map, its window's or screen's buttons);
// each test loads the saved game it needs as a downloaded one is loaded (GameSession.LoadGame)
[Collection("menu")]
public class MapTests : IDisposable
{
	readonly GameSession m_game;

	public MapTests(GameSession game)
	{
		m_game = game;
		m_game.Begin();
	}

	public void Dispose()
	{
		m_game.End();
	}

	// the map, a tap on the level's icon
	void TapLevel(LevelDesc level)
	{
		m_game.ShowMap();
		ui.Layer map = m_game.Layer("map_screen_map");
		m_game.TapAt(map, map.controls.OfType<ui.MapLevel>().First(c => ((ui.Event)Field(c, "m_event")).param == (object)level).rect.center);
	}

	// PLAY pressed by a player who has completed a level: the rewarded video offered first (when one is ready), closed
	void CloseWatchForReward()
	{
		if (m_game.Layer("watchForReward_window") != null)
			m_game.TapIn("watchForReward_window", "closeThisWindow");
	}

	// the frames until the level is up (however long it loads)
	static void WaitForLevel(LevelDesc level)
	{
		Assert.True(FramesUntil(() => App.currentLevel, 300));
		Assert.Same(level, App.currentLevelPrefab);
	}

	// a new player's first level from its window (PLAY): one energy spent and saved
	[Fact]
	public void LevelStart_SpendsEnergyAndSaves()
	{
		m_game.LoadGame(new string[0]);
		TapLevel(Stage("City_1"));
		m_game.TapControl("startLevel_levelWindow");
		WaitForLevel(Stage("City_1"));

		Assert.Equal(9, App.account.energy);
		Assert.Equal(9, Saved()["energy"]["value"].GetValue<int>());
	}

	// with no energy PLAY asks to charge it (the no-energy dialog); YES opens the energy window, where the first charge
	// is free (its dialog's OK): full energy, saved
	[Fact]
	public void LevelStartWithoutEnergy_NoEnergyDialog_FreeCharge()
	{
		m_game.LoadGame(new string[0], a =>
		{
			a.SetInt(0, "energy", "value");
			a.SetInt64(App.timeUTC.ToBinary(), "energy", "regenTime");
			a.SetBool(false, "energy", "freeCharged");
		});
		TapLevel(Stage("City_1"));
		m_game.TapControl("startLevel_levelWindow");
		m_game.TapIn("window_dialogYesNo", "chargeEnergy");
		m_game.TapIn("window_dialogOk", "closeThisWindow");

		Assert.Equal(10, App.account.energy);
		Assert.True(Saved()["energy"]["freeCharged"].GetValue<bool>());
	}

	// the day's challenge chosen on the map: its icon, PLAY starts it; run to its finish, the level's end brings the
	// reward screen, a card picked there: its bonus is the player's, saved
	[Fact]
	public void DailyChallenge_Played_BonusCollectedOnRewardScreen()
	{
		m_game.LoadGame(new string[0], a => a.SetInt(0, "dailyChallenge", "state"));
		RunTests.Run("DailyChallenge", () =>
		{
			Assert.True(FramesUntil(() => App.onMenu, 5000));
			UnityPlayer.Frames(5);
			m_game.TapControl("pick_rewardScreen");
		}, () =>
		{
			TapLevel(Stage("DailyChallenge"));
			m_game.TapControl("startLevel_levelWindow");
			WaitForLevel(Stage("DailyChallenge"));
		});

		Assert.NotEqual(-1, (int)Field(m_game.screen, "m_wonCard"));
		Assert.Equal(3, Saved()["dailyChallenge"]["state"].GetValue<int>());		// BonusCollected
	}

	// ten stages completed and no shotgun: the special level is on the map (past the special offer that six stages
	// bring); its window shows what it lends, PLAY starts it, and the player it makes takes the shotgun
	[Fact]
	public void SpecialLevel_WindowAndStartWithItsWeapon()
	{
		string pistol = App.globalParams._Weapons[0].prefabUID.GetAsString();
		m_game.LoadGame(TenStages, a =>
		{
			a.SetInt(1, "weaponCount");
			a.SetString(pistol, "weapon", "0", "uid");
			a.SetString(pistol, "equippedWeapon");
			a.SetInt(0, "specialLevels", "state");
		});
		m_game.Fire("screen_map");
		m_game.TapIn("specialOffer_window", "close_specialOfferWindow");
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

	// the second City stage opens the cash run, a battery level; on its screen PLAY spends a battery and an energy, saved
	[Fact]
	public void BatterySurvival_StartUsesBattery()
	{
		m_game.LoadGame(new[] { "City_1", "City_2" }, a => a.SetInt(2, "batteryCount"));
		TapLevel(Stage("City_Cash"));
		m_game.TapControl("startLevel_levelSurvivalScreen");
		CloseWatchForReward();
		WaitForLevel(Stage("City_Cash"));

		Assert.Equal(1, Saved()["batteryCount"].GetValue<int>());
		Assert.Equal(9, Saved()["energy"]["value"].GetValue<int>());
	}
}
