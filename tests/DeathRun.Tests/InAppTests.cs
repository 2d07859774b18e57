using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using static GameSession;

// in-app purchases through the billing stand-in (stubs/OpenIAB): its store listing gives each product its price and
// title, and every purchase answers unpaid (cancelled by the user) unless the test itself marks it paid
[Collection("menu")]
public class InAppTests
{
	const string Coins50 = "com.zenmetor.deadroute.coins_50";

	readonly GameSession m_game;

	public InAppTests(GameSession game)
	{
		m_game = game;
		m_game.Begin();
	}

	static bool Waiting(GameSession game)
	{
		return Field(game.screen, "m_waitWindow") != null;
	}

	// the bank tab's BUY of a product (its price the store's): the wait window, the store's answer cancelled by the
	// user, the wait window gone with no dialog, and the account as it was
	[Fact]
	public void BankBuy_Unpaid_CancelledByUser_NothingCredited()
	{
		m_game.Fire("screen_shop");
		m_game.TapControl("bank_tab");
		UnityPlayer.Frames(3);
		ui.Layer items = m_game.Layer("shop_screen_weapons");
		ui.Control buy = Control(items, "buy_product", p => ((Screen_Shop.ItemToBuy)p).shopItem.inApp_productID == Coins50);
		Assert.True(buy.enabled);
		Assert.Contains("$0.99", m_game.Texts("shop_screen_weapons"));
		dr.Money before = App.account.money;

		bool waited = false;
		string log = m_game.Log(() =>
		{
			Vector2 p = ScreenPoint(items, buy.rect.center);
			UnityPlayer.Tap(p.x, 640 - p.y);
			for (int i = 0; i < 8; i++)
			{
				UnityPlayer.Frame();
				waited |= Waiting(m_game);
			}
		});

		Assert.True(waited);
		Assert.Contains("purchase of " + Coins50 + " cancelled by the user", log);
		Assert.DoesNotContain("Exception:", log);
		Assert.False(Waiting(m_game));
		Assert.Null(Field(m_game.screen, "m_dialog"));
		Assert.Equal(before.cash, App.account.money.cash);
		Assert.Equal(before.coins, App.account.money.coins);
		Assert.False(dr.InAppPurchase.onBuyProduct);
	}

	// the map's UNLOCK of the Park: its window shows the store's price and title; its UNLOCK reaches billing, which
	// answers cancelled: no location, no wait window left
	[Fact]
	public void LocationWindow_ShowsStorePrice_UnlockReachesBilling()
	{
		m_game.ShowMap();
		m_game.TapControl("show_location_unlock_window");
		Assert.Contains("$0.99", m_game.Texts("location_level"));
		Assert.Contains("Park", m_game.Texts("location_level"));

		string log = m_game.Log(() => m_game.TapControl("purchaseLocation_locationWindow"));

		Assert.Contains("purchase of com.zenmetor.deadroute.location_park cancelled by the user", log);
		Assert.False(App.account.HasLocation(Resources.Load<Location>("Locations/Park").prefabUID));
		Assert.False(Waiting(m_game));
	}

	// the results of a special level (Stages/Special_1, its weapon the shotgun, as a run leaves them), CONTINUE: the map
	// opens buy-or-die with the shotgun; its BUY takes the shotgun for its price and opens the progress screen
	[Fact]
	public void BuyOrDie_AfterSpecialLevel_BuyTakesTheWeapon()
	{
		dr.UID shotgun = Resources.Load<dr.Weapon>("Items/Weapon_Shotgun").prefabUID;
		Assert.False(App.account.HasWeapon(shotgun));
		App.account.AddMoney(new dr.Money(2000, 0));
		int cash = App.account.money.cash;
		App.LoadMainMenu(DR_Menu.MenuScreen.Results, new Screen_Results.Params { level = Stage("Special_1"), levelStates = App.LStates }, true);
		UnityPlayer.Frames(5);
		m_game.TapControl("continue_resultsScreen");
		UnityPlayer.Frames(3);
		Assert.NotNull(m_game.screen.GetComponentInChildren<Window_BuyOrDie>());
		Assert.Contains("SHOTGUN", m_game.Texts("window_buyOrDieItem0"));

		m_game.TapControl("buy_item");

		Assert.True(App.account.HasWeapon(shotgun));
		Assert.Equal(cash - 2000, App.account.money.cash);
		Assert.IsType<Screen_Progress>(m_game.screen);
	}

	// a new install: the daily bonus, Facebook later, PLAY, the map's shop, the bank tab, BUY of the coin pack, which
	// this test marks paid (StartupHook below, the host's startup hook). The game hands the paid purchase to its receipt check (ABV.CheckABV),
	// whose placeholder store key verifies no signature: the check fails (its key decodes to nothing and it throws),
	// so nothing is credited; the purchase stays pending, the wait window up until the shop's purchase timeout (60 s)
	[Fact]
	public void BankBuy_Paid_ReceiptCheckRefuses_NothingCredited()
	{
		string data = HostProcess.NewDataFolder();
		string output = HostProcess.Run(data, "frames 10\ntap 480 80\ntap 630 160\ntap 480 359\ntap 784 64\ntap 658 495\ntap 160 133\nframes 30\nframes 1800\nquit\n", HostProcess.NoServer, typeof(StartupHook).Assembly.Location);

		Assert.Contains("purchase of " + Coins50 + " paid", output);
		Assert.Contains("Exception: System.IndexOutOfRangeException", output);
		Assert.Contains("at ABV.CheckABV", output);
		Assert.DoesNotContain("successfully purchased", output);
		Assert.Contains("@renderer2d[window_loading]", HostProcess.After(output, "frames 30"));
		Assert.Contains("@renderer2d[window_dialogOk]", HostProcess.After(output, "frames 1800"));
		Assert.Equal(5, HostProcess.Prefs(data, "account")["money"]["coins"].GetValue<int>());		// a new install's
		JsonNode purchase = HostProcess.Prefs(data, "iab")["0"];
		Assert.Equal(Coins50, purchase["pid"].GetValue<string>());
		Assert.Equal(0, purchase["state"].GetValue<int>());		// Pending
	}
}

// run by .NET in the host process of BankBuy_Paid_ReceiptCheckRefuses_NothingCredited (DOTNET_STARTUP_HOOKS), before
// the game starts: the test's own call that makes the next purchase of the coin pack paid. A paid purchase leaves
// the game waiting on it for the rest of its process, so it gets a process of its own, not the shared menu session.
// SocialTests.RankTab_TapOnFriendsName_SelectsThatRow starts it too, for its probe of the ranking (RankHighlightProbe).
static class StartupHook
{
	public static void Initialize()
	{
		OnePF.OpenIAB.TestMarkPaid("com.zenmetor.deadroute.coins_50");
		GameObject probe = new GameObject("@rankHighlightProbe");
		probe.AddComponent<RankHighlightProbe>();
		UnityEngine.Object.DontDestroyOnLoad(probe);
	}
}
