/*
 * Builds a window that shows the player's equipped weapon beside one randomly suggested shop item,
 * and handles buy and upgrade requests from those item widgets. Init first creates the layer and
 * static art. It then scans the shop catalogue for unowned weapons that have a coin price and a
 * damage upgrade count at least equal to the equipped weapon's, plus the largest grenade pack and
 * the largest medkit pack, and picks one at random. OnEvent checks funds before buying, or sends
 * an upgrade request on to the shop screen. ManualUpdate drives the created widgets each frame.
 */
using UnityEngine;
using System.Collections.Generic;
using ui;
using dr;
using Random = dr.Rand;
using Event = ui.Event;
using Screen = ui.Screen;

public class Window_BuyOrUpgrade : Window
{
	[Header("Scene Params")]
	public Image.InspectorParams2 _Background;
	public TextButton.InspectorParams2 _ButtonClose;
	public Widget_Shop_Item _ShopItemWidget;
	public ui.InspectorPos _CurrentWeaponPos;
	public ui.InspectorPos _SuggestedWeaponPos;
	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;

	Layer m_layer;
	Event m_closeEvent = null;

	/// <summary>
	/// Holds the item widgets made in Init so that ManualUpdate can update them every frame.
	/// </summary>
	List<Widget> m_widgets = new List<Widget>();

	public override void CloseWindow()
	{
		m_layer.FireEvent(m_closeEvent);
	}

	public void Init(Screen.CreateLayer createLayer, Screen.DestroyLayer destroyLayer)
	{
		if (createLayer == null) return;

		InitWindow(createLayer, destroyLayer);

		m_layer = createLayer("window_buyOrUpgrade", Renderer2D.RenderLayer.Layer2);
		if (m_layer == null) return;

		m_layer.opaque = true;

		CreateImage(_Background, m_layer);
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);

		// CloseWindow fires this event, and it stays null until this line runs.
		m_closeEvent = new Event("close_buyOrUpgradeWindow");
		CreateCloseButton(_ButtonClose, m_layer);


		// With no equipped weapon, or when its uid maps to no shop item, the window keeps only its
		// background, texts and close button.
		if (dri.App.account.equippedWeapon == null) return;
		ShopItemBase equippedWeaponShopItem = dri.App.globalParams.GetShopItemByUID(dri.App.account.equippedWeapon.uid);

		if (!equippedWeaponShopItem) return;

		// A suggested weapon must have at least this damage upgrade count.
		int level = dri.App.account.equippedWeapon.weapon._Damage._UpgradeCount;
		var purchasables = new List<ShopItemBase>();
		ShopItemBase grenade = null;
		ShopItemBase medkit = null;

		foreach (ShopItemBase wsb in dri.App.globalParams._ShopItems)
		{
			// Weapons fall through to the ownership check below the switch. Grenades and medkits
			// only compete on GetItemAmount(0) and then skip that check, and other types are
			// ignored. For example, grenade packs of 3 and 5 leave the 5 pack. With equal amounts
			// the first one found stays, because the comparison is strict.
			switch (ShopHelpers.GetType(wsb))
			{
				case ShopHelpers.ItemType.Weapon: break;
				case ShopHelpers.ItemType.Grenade:
					if (!grenade || grenade.GetItemAmount(0) < wsb.GetItemAmount(0))
						grenade = wsb;
					continue;
				case ShopHelpers.ItemType.Medkit:
					if (!medkit || medkit.GetItemAmount(0) < wsb.GetItemAmount(0))
						medkit = wsb;
					continue;
				default: continue;
			}

			if (dri.App.account.HasWeapon(wsb.GetItemUID(0))) continue;
			purchasables.Add(wsb);
		}

		var purchasablesWithPrice = new List<ShopItemBase>();
		foreach (ShopItemBase wsb in purchasables)
		{
			// Weapons whose coin price is zero are never suggested.
			if (wsb.price.coins == 0) continue;

			dr.Weapon w = dri.App.globalParams.GetWeaponByUID(wsb.GetItemUID(0));
			// Example: if the equipped weapon has upgrade count 2, a catalogue weapon with count 1
			// is dropped and one with 2 or 3 is kept. A uid that resolves to no weapon is dropped
			// too.
			if (!w || w._Damage._UpgradeCount < level) continue;

			purchasablesWithPrice.Add(wsb);
		}

		// The grenade and medkit join the pool even when no weapon qualifies, so the pool can hold
		// only those two.
		if (grenade) purchasablesWithPrice.Add(grenade);
		if (medkit) purchasablesWithPrice.Add(medkit);

		ShopItemBase best = null;
		// An empty pool leaves best null, and then only the equipped item is shown.
		if (purchasablesWithPrice.Count > 0)
			best = purchasablesWithPrice[Random.Random(purchasablesWithPrice.Count)];

		if (_ShopItemWidget)
		{
			if (equippedWeaponShopItem)
			{
				Widget_Shop_Item w = InstantiateGui<Widget_Shop_Item>(_ShopItemWidget);
				if (w)
				{
					w.Init(equippedWeaponShopItem, Widget_Shop_Item.ViewType.Shop, _CurrentWeaponPos, m_windowRect, m_layer);
					m_widgets.Add(w);
				}
			}

			if (best)
			{
				Widget_Shop_Item w = InstantiateGui<Widget_Shop_Item>(_ShopItemWidget);
				if (w)
				{
					w.Init(best, Widget_Shop_Item.ViewType.Shop, _SuggestedWeaponPos, m_windowRect, m_layer);
					m_widgets.Add(w);
				}
			}
		}
	}

	public override void ManualDestroy()
	{
		if (m_destroyLayer != null && m_layer != null)
		{
			m_destroyLayer(m_layer.name);
			m_layer = null;
		}
		base.ManualDestroy();
	}

	public override void OnEvent(Event e)
	{
		// The base handler runs first for every event, before the names handled here.
		base.OnEvent(e);

		switch (e.name)
		{
			case "buy_item":
				if (e.param is Screen_Shop.ItemToBuy)
				{
					Screen_Shop.ItemToBuy groupItem = e.param as Screen_Shop.ItemToBuy;
					if (!groupItem.shopItem) break;

					// Cash is checked before coins, so an item that is short on both shows only
					// the cash dialog.
					if (groupItem.shopItem.price.cash > dri.App.account.money.cash)
					{
						CreateNoEnoughCashDialog();
						break;
					}

					if (groupItem.shopItem.price.coins > dri.App.account.money.coins)
					{
						CreateNoEnoughCoinsDialog();
						break;
					}

					// The account is saved and screen_progress is fired only when BuyShopItem
					// succeeds.
					if (!dri.App.account.BuyShopItem(groupItem.shopItem)) break;

					dri.App.account.Save();
					e.FireEvent(new Event("screen_progress"));
				}
				break;
			// Nothing is upgraded here. The shop opens on its weapons tab with the upgrade window
			// for the item's first uid.
			case "upgrade_weapon":
				if (e.param is Screen_Shop.ItemToBuy)
				{
					Screen_Shop.ItemToBuy groupItem = e.param as Screen_Shop.ItemToBuy;
					if (!groupItem.shopItem) break;

					Screen_Shop.Params upgradeParams = new Screen_Shop.Params();
					upgradeParams.tab = Screen_Shop.Tab.Weapons;
					upgradeParams.showUpgradeWindow = groupItem.shopItem.GetItemUID(0);
					e.FireEvent(new Event("screen_shop", upgradeParams));
				}
				break;
		}
	}

	public override void ManualUpdate()
	{
		base.ManualUpdate();

		foreach (Widget wid in m_widgets)
			wid.ManualUpdate();
	}
}
