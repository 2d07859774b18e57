using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using static GameSession;

// the shop, the account's goods and its timers, in the one game of the menu tests (GameSession)
[Collection("menu")]
public class ShopTests
{
	readonly GameSession m_game;

	public ShopTests(GameSession game)
	{
		m_game = game;
		m_game.Begin();
	}

	static void SetMoney(int cash, int coins)
	{
		App.account.SpendMoney(App.account.money);
		App.account.AddMoney(new dr.Money(cash, coins));
	}

	// the saved entry of an item in a list of the account ("weapon", "funItem")
	static JsonNode SavedItem(string list, dr.UID uid)
	{
		return Saved()[list].AsObject().Single(i => i.Value["uid"].GetValue<string>() == uid.GetAsString()).Value;
	}

	// a tap on the button of a shop item's widget that sends this event
	void TapItem(string eventName, string productID)
	{
		m_game.TapIn((ui.Layer)Field(m_game.screen, "m_itemLayer"), eventName, p => ((Screen_Shop.ItemToBuy)p).shopItem.productID == productID);
	}

	[Fact]
	public void Pause_SavesAccount()
	{
		SetMoney(123, 7);
		UnityPlayer.Pause(true);
		Assert.Equal(123, Saved()["money"]["cash"].GetValue<int>());
		Assert.Equal(7, Saved()["money"]["coins"].GetValue<int>());
		UnityPlayer.Pause(false);
		UnityPlayer.Frame();
	}

	[Fact]
	public void Shop_BuysTwoItems_ThenNotEnoughMoney()
	{
		SetMoney(1000, 5);
		int medkits = App.account.firstAidKit;
		m_game.Fire("screen_shop");
		m_game.TapControl("inventory_tab");

		TapItem("buy_item", "grenade");
		TapItem("buy_item", "medkit");
		Assert.Equal(850, App.account.money.cash);
		Assert.Equal(3, App.account.money.coins);
		Assert.Equal(medkits + 1, App.account.firstAidKit);
		Assert.Equal(3, Saved()["money"]["coins"].GetValue<int>());

		SetMoney(0, 0);
		TapItem("buy_item", "medkit");
		Assert.NotNull(m_game.Layer("window_dialogYesNo"));
	}

	// shotgun shells bought (the shotgun owned): the account's ammo is saved with it, and the saved account loaded again has it
	[Fact]
	public void Shop_BuysAmmo_Saved()
	{
		dr.UID shells = Resources.Load<dr.ShopItemBase>("Shop/Ammo_Shotgun").GetItemUID(0);
		App.account.AddShopItem(Resources.Load<dr.ShopItemBase>("Shop/Weapon_Shotgun"));
		SetMoney(1000, 0);
		int ammo = App.account.GetAmmoCount(shells);
		m_game.Fire("screen_shop");
		m_game.TapControl("inventory_tab");

		TapItem("buy_item", "ammo_shotgun");
		Assert.Equal(ammo + 20, App.account.GetAmmoCount(shells));
		App.Reload(App.prefs.data);
		Assert.Equal(ammo + 20, App.account.GetAmmoCount(shells));
	}

	[Fact]
	public void Shop_EquipUnequip_Saved()
	{
		dr.ShopItemBase cap = Resources.Load<dr.ShopItemBase>("Shop/Cap");
		dr.UID uid = cap.GetItemUID(0);
		App.account.AddShopItem(cap);
		App.account.EquipFunItem(uid);
		m_game.Fire("screen_shop");
		m_game.TapControl("fun_tab");

		TapItem("unequip_item", "cap");
		Assert.False(App.account.IsFunItemEquipped(uid));
		Assert.False(SavedItem("funItem", uid)["equipped"].GetValue<bool>());

		TapItem("equip_item", "cap");
		Assert.True(App.account.IsFunItemEquipped(uid));
		Assert.True(SavedItem("funItem", uid)["equipped"].GetValue<bool>());
	}

	[Fact]
	public void WeaponUpgrade_StartedForCash_FinishedForCoins()
	{
		SetMoney(10000, 100);
		dr.UID pistol = Resources.Load<dr.ShopItemBase>("Shop/Weapon_Pistol").GetItemUID(0);
		int damage = App.account.GetWeaponState(pistol).upgrades[(int)dr.WeaponState.ParamType.Damage];
		m_game.Fire("screen_shop");
		m_game.TapControl("weapon_tab");
		TapItem("upgrade_weapon", "pistol");

		m_game.TapIn("weaponUpgrade_window", "upgradeCash_weaponUpgradeWindow", p => (dr.WeaponState.ParamType)p == dr.WeaponState.ParamType.Damage);
		Assert.NotNull(App.account.upgradingWeapon);
		Assert.True(App.account.money.cash < 10000);

		m_game.TapControl("finish_weaponUpgradeWindow");
		Assert.Null(App.account.upgradingWeapon);
		Assert.True(App.account.money.coins < 100);
		Assert.Equal(damage + 1, App.account.GetWeaponState(pistol).upgrades[(int)dr.WeaponState.ParamType.Damage]);
		Assert.Equal(damage + 1, SavedItem("weapon", pistol)["upgrade"]["0"].GetValue<int>());		// damage
	}

	// the pistol's upgrade price set to zero in memory (as a cheat tool does; the game's own weapon object, restored
	// after) while its upgrade window is up: UPGRADE (cash) is refused, no upgrade starts, the money is unchanged and
	// the game reports the cheat (its "chd" statistics event, sent on to Facebook's app events)
	[Fact]
	public void WeaponUpgrade_PriceZeroedInMemory_RefusedAndReported()
	{
		SetMoney(10000, 100);
		dr.UID pistol = Resources.Load<dr.ShopItemBase>("Shop/Weapon_Pistol").GetItemUID(0);
		dr.Money.Inspector price = App.account.GetWeaponState(pistol).weapon._UpgradeCost;
		int cash = price._Cash;
		Assert.True(FramesUntil(() => App.account.CanUpgradeWeapon(pistol, dr.WeaponState.ParamType.Damage, true), 900));		// an earlier test's upgrade over: its end is kept in game time, which each load sets back to the clock
		m_game.Fire("screen_shop");
		m_game.TapControl("weapon_tab");
		TapItem("upgrade_weapon", "pistol");
		price._Cash = 0;
		try
		{
			string log = m_game.Log(() => m_game.TapIn("weaponUpgrade_window", "upgradeCash_weaponUpgradeWindow", p => (dr.WeaponState.ParamType)p == dr.WeaponState.ParamType.Damage));
			Assert.Null(App.account.upgradingWeapon);
			Assert.Equal(10000, App.account.money.cash);
			Assert.Equal(100, App.account.money.coins);
			Assert.Contains("FB: app event chd", log);
		}
		finally
		{
			price._Cash = cash;
		}
	}

	[Fact]
	public void EnergyCharge_ForCoins_AndByVideo()
	{
		SetMoney(0, 15);
		SetEnergy(5);
		m_game.Fire("screen_map");
		m_game.TapControl("chargeEnergy");

		m_game.TapControl("charge_chargeEnergyWindow");
		Assert.Equal(10, App.account.energy);
		Assert.Equal(5, App.account.money.coins);
		Assert.Equal(10, Saved()["energy"]["value"].GetValue<int>());

		UnityPlayer.Frames(160);		// the charge shown (2 cells a second)
		SetEnergy(5);
		m_game.TapControl("viewVideo_chargeEnergyWindow");
		UnityPlayer.Frames(30);
		Assert.True(App.account.energy > 5);
		Assert.Equal(App.account.energy, Saved()["energy"]["value"].GetValue<int>());
	}

	[Fact]
	public void FollowUsOnTwitter_RewardOnResume()
	{
		int cash = App.account.money.cash;
		m_game.Fire("screen_options");
		m_game.TapControl("twitterFollowUs_optionsScreen");
		Assert.Equal(cash, App.account.money.cash);
		UnityPlayer.Pause(true);
		UnityPlayer.Pause(false);
		UnityPlayer.Frames(3);
		Assert.Equal(cash + dr.GlobalParams.SOCIAL_REWARD_CASH, App.account.money.cash);
		Assert.Equal(cash + dr.GlobalParams.SOCIAL_REWARD_CASH, Saved()["money"]["cash"].GetValue<int>());
	}

	// 5 energy, the last cell charged 31 minutes ago (the game's clock is the device's): the next start regains 2 (one
	// each 15 minutes) on the map (PLAY), and pause saves them
	[Fact]
	public void Energy_RegeneratesOverTime()
	{
		string data = HostProcess.NewInstall((account, stat) =>
		{
			account["energy"]["value"] = 5;
			account["energy"]["regenTime"] = DateTime.UtcNow.AddMinutes(-31).ToBinary();
		});
		HostProcess.Run(data, "frames 10\ntap 480 359\nframes 5\npause\nquit\n");
		Assert.Equal(7, HostProcess.Prefs(data, "account")["energy"]["value"].GetValue<int>());
	}

	// the last day the game saw was yesterday: the next start is the second day in a row and shows its bonus (2 grenades)
	[Fact]
	public void DailyBonus_OfANewDay()
	{
		string data = HostProcess.NewInstall((account, stat) => stat["lastTime"] = stat["lastTime"].GetValue<long>() - TimeSpan.TicksPerDay);
		string output = HostProcess.Run(data, "frames 10\ntap 480 80\nquit\n");
		Assert.Contains("Screen_DailyBonus(Clone)", HostProcess.After(output, "frames 10"));
		Assert.Contains("Screen_MainMenu(Clone)", HostProcess.After(output, "tap 480 80"));
		Assert.Equal(1, HostProcess.Prefs(data, "stat")["cumulativeDay"].GetValue<int>());
		Assert.Equal(5, HostProcess.Prefs(data, "account")["grenade"]["0"]["count"].GetValue<int>());
	}
}
