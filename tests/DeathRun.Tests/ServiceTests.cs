using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// the services the game starts itself: backpack slots, the loading screen, interstitials, statistics, sharing
[Collection("menu")]
public class ServiceTests
{
	readonly GameSession m_game;

	public ServiceTests(GameSession game)
	{
		m_game = game;
	}

	// the shop's backpack window: a tap on a locked slot's OPEN button pays its price and unlocks it
	[Fact]
	public void BackpackSlot_UnlocksForItsPrice()
	{
		m_game.ShowMain();
		m_game.Fire("screen_shop");
		m_game.TapControl("inventory_tab");
		m_game.TapControl("upgradeBackpack");
		int slot = Enumerable.Range(0, App.globalParams._Backpack.Length).First(i => !App.account.IsBackpackSlotUnloked(i));
		dr.Money cost = App.account.UnlockBackpackSlotCost(slot);
		App.account.AddMoney(cost);
		dr.Money before = App.account.money;

		ui.Layer slots = m_game.Layer("backpack_window_slots");
		ui.Control button = slots.controls.First(c => GameSession.Field(c, "m_event") is ui.Event e && e.name == "unlockSlot_backpackWindow" && (int)e.param == slot);
		m_game.TapAt(slots, button.rect.center);

		Assert.True(App.account.IsBackpackSlotUnloked(slot));
		Assert.Equal(before.coins - cost.coins, App.account.money.coins);
		m_game.TapControl("continue_backpackWindow");
		m_game.TapControl("weapon_tab");		// the shop opens on the tab it was left on
		m_game.Fire("screen_main");
	}
}
