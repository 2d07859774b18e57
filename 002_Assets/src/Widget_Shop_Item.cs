/*
 * Builds one shop entry from a shop item. A RectHelper laid out from the placement creates the
 * icons, texts, buttons, money and stat rows on the given layer. Each button fires a ui.Event
 * carrying a Screen_Shop.ItemToBuy that names the item and this widget. Init reads ownership and
 * equip state from App.account to choose the buttons, price tag and background, and for a weapon
 * being upgraded it starts a countdown that ManualUpdate advances. Special offer items take their
 * own path: only their artwork is drawn, and touch handlers on the layer turn a tap inside the
 * widget's rect into an event.
 */
using UnityEngine;
using System.Collections.Generic;
using dr;
using dri;

public class Widget_Shop_Item : Widget
{
	/// <summary>
	/// Chosen by the caller. Upgrade suppresses the equip and upgrade buttons and the timer on
	/// owned weapons, while Shop and Progress pick different timer and timer icon styles.
	/// </summary>
	public enum ViewType
	{
		Shop,
		Progress,
		Upgrade
	}
	
	////////////////////////////
	// Prefab parameters
	////////////////////////////
	
	public ui.Image.InspectorParams2 _Background = new ui.Image.InspectorParams2();
	public ui.Image.InspectorParams2 _BackgroundBought = new ui.Image.InspectorParams2();
	public ui.Image.InspectorParams2 _BackgroundEquipped = new ui.Image.InspectorParams2();
	public ui.InspectorPos _ItemIconPos = new ui.InspectorPos();
	public ui.InspectorPos _ItemBannerPos = new ui.InspectorPos();
	public ui.InspectorPos _ItemAbitityIconPos = new ui.InspectorPos();
	public ui.InspectorPos _ItemNamePos = new ui.InspectorPos();
	public ui.TextButton.InspectorParams2 _ButtonBuy = new ui.TextButton.InspectorParams2();
	public ui.TextButton.InspectorParams2 _ButtonBuyUnavailable = new ui.TextButton.InspectorParams2();
	public ui.TextButton.InspectorParams2 _ButtonEquip = new ui.TextButton.InspectorParams2();
	public ui.TextButton.InspectorParams2 _ButtonUnequip = new ui.TextButton.InspectorParams2();
	public ui.TextButton.InspectorParams2 _ButtonUpgrade = new ui.TextButton.InspectorParams2();
	public ui.TextButton.InspectorParams2 _ButtonWatch = new ui.TextButton.InspectorParams2();
	public ui.TextButton.InspectorParams2 _ButtonWatchUnavailable = new ui.TextButton.InspectorParams2();
	public ui.Image.InspectorParams2 _EquippedIcon = new ui.Image.InspectorParams2();
	public ui.StaticText.InspectorParams _Price = new ui.StaticText.InspectorParams();
	public ui.InspectorPos _PricePos = new ui.InspectorPos();
	public ui.InspectorPos _CashCoinsAmountPos = new ui.InspectorPos();
	public ui.InspectorPos _Decription1Pos = new ui.InspectorPos();
	public ui.InspectorPos _Decription2Pos = new ui.InspectorPos();
	public ui.InspectorPos _AlternativeDecription1Pos = new ui.InspectorPos();
	public ui.InspectorPos _Damage = new ui.InspectorPos();
	public ui.InspectorPos _Accuracy = new ui.InspectorPos();
	public ui.InspectorPos _Range = new ui.InspectorPos();
	public ui.InspectorPos _Clip = new ui.InspectorPos();
	/// <summary>
	/// Horizontal gap used by CreateParam. A stat label sits half of it left of its position and
	/// the cells start half of it to the right, so with 200 the label ends at X-100 and the first
	/// cell begins at X+100.
	/// </summary>
	public int _ParamDist = 200;
	public ui.TimeControl.InspectorParams _UpgradeTimer = new ui.TimeControl.InspectorParams();
	public ui.TimeControl.InspectorParams _UpgradeTimerProgress = new ui.TimeControl.InspectorParams();
	public ui.Image.InspectorParams2 _UpgradeTimerIcon = new ui.Image.InspectorParams2();
	public ui.Image.InspectorParams2 _UpgradeTimerIconProgress = new ui.Image.InspectorParams2();
	public ui.InspectorPos _BackpackSlots1 = new ui.InspectorPos();
	public ui.InspectorPos _BackpackSlots2 = new ui.InspectorPos();
	
	public DRStyle_Image _ParamCellEmpty = null;
	public DRStyle_Image _ParamCellFilled = null;
	public DRStyle_Image _ParamCellFilledYellow = null;
	public DRStyle_Image _ParamCellFilledBlue = null;
	public DRStyle_Image _ParamCellFilledStake = null;
	public DRStyle_Image _ParamCellBought = null;
	public DRStyle_Image _ParamCellPlus = null;
	
	////////////////////////////
	// Private data
	////////////////////////////
	
	ui.RectHelper m_widgetRect = null;
	ui.TimeControl m_upgradeTimer = null;
	ui.Image m_upgradeTimerIcon = null;
	/// <summary>
	/// Set only when Init receives a SpecialOfferShopItem; the tap event in OnTouchEnd sends this
	/// offer.
	/// </summary>
	SpecialOfferShopItem m_offer = null;
	/// <summary>
	/// True from a touch that began inside the widget until its end or abort; OnTouchMove and
	/// OnTouchEnd claim touches only while it is set.
	/// </summary>
	bool m_onTouch = false;
	/// <summary>
	/// Kept so OnTouchEnd can fire its event on the layer that Init drew into.
	/// </summary>
	ui.Layer m_layer = null;
	
	////////////////////////////
	// Class functions
	////////////////////////////
	
	public override UnityEngine.Rect GetRect()
	{
		// m_widgetRect is created by Init, so this needs Init to have run with a non-null layer.
		return m_widgetRect.rect;
	}
	
	public void Init(dr.ShopItemBase item, ViewType viewType, ui.InspectorPos placement, UnityEngine.Rect relative, ui.Layer layer)
	{
		// With no layer nothing is set up, not even the rect.
		if (layer == null)
			return;
		
		m_offer = null;
		m_layer = layer;
		m_onTouch = false;
		m_widgetRect = new ui.RectHelper();
		m_widgetRect.Init(placement, _Width, _Height, relative);
		
		// A null or invalid item still leaves a sized but empty rect, so the layout around it
		// keeps its spacing.
		if ((item == null) || !item.valid)
			return;
		
		bool singleItem = dr.ShopHelpers.IsSingleItem(item);
		
		// Only single-item entries have a UID to classify; bundles classify UID.EMPTY and, unless
		// they are AdColony items, reach the last branch below that shows their cash or coins.
		UID itemUID = (singleItem) ? item.GetItemUID(0) : UID.EMPTY;
		
		ShopHelpers.ItemType itemType = dr.ShopHelpers.GetType(itemUID);
		
		////////////////////////////
		// Special offer items
		////////////////////////////
		
		m_offer = item as SpecialOfferShopItem;
		// Offer entries draw only their shop image and banners, then register touch handlers and
		// return, so none of the buttons, price tags or background below are created for them.
		if (m_offer != null)
		{
			m_widgetRect.CreateImage(m_offer._OfferShopImage, layer);
			m_widgetRect.CreateImage(m_offer._OfferShopBanner, layer);
			m_widgetRect.CreateImage(m_offer.GetOfferShopDiscountBanner(), layer);
			
			ui.EventTransmitter.Params p = new ui.EventTransmitter.Params();
			p.onTouchBeginDelegate = OnTouchBegin;
			p.onTouchMoveDelegate = OnTouchMove;
			p.onTouchEndDelegate = OnTouchEnd;
			p.onTouchAbortDelegate = OnTouchAbort;
			// The transmitter routes the layer's touches to the four handlers at the end of this
			// class, which turn a tap into an 'offerTapped_shopItemWidget' event.
			layer.CreateEventTransmitter(p);
			return;
		}
		
		////////////////////////////
		// Normal items
		////////////////////////////
		
		m_widgetRect.CreateImage(item.shopIcon, _ItemIconPos, layer);
		m_widgetRect.CreateImage(item.shopBanner, _ItemBannerPos, layer);
		m_widgetRect.CreateImage(item.shopAbilityIcon, _ItemAbitityIconPos, layer);
		
		// Offer only description for iAP items if they are fur sale
		if (!item.inApp || item.inApp_valid)
		{
			// Title
			m_widgetRect.CreateText(item.title, _ItemNamePos, layer);
			// A weapon shows its description only while the account does not own it. A suit uses
			// one or two positions depending on whether description2 is empty. Every other type
			// places both description lines.
			switch (itemType)
			{
			case ShopHelpers.ItemType.Weapon:
				if (!App.account.HasWeapon(item.GetItemUID(0)))
				{
					// Alternative decription for non-bought weapon
					m_widgetRect.CreateText(item.description, _AlternativeDecription1Pos, layer);
				}
				break;
			case ShopHelpers.ItemType.Suit:
				if (string.IsNullOrEmpty(item.description2))
				{
					// Middle position for 1 line of description
					m_widgetRect.CreateText(item.description, _Decription2Pos, layer);
				}
				else
				{
					// Top position for 2 lines of description
					m_widgetRect.CreateText(item.description, _Decription1Pos, layer);
					m_widgetRect.CreateText(item.description2, _Decription2Pos, layer);
				}
				break;
			default:
				m_widgetRect.CreateText(item.description, _Decription1Pos, layer);
				m_widgetRect.CreateText(item.description2, _Decription2Pos, layer);
				break;
			}
		}
		
		// itemAction names the event for the buy or watch button: 'buy_product' for in-app items,
		// 'buy_item' for everything else.
		Money itemPrice = item.price;
		string itemAction = (item.inApp) ? "buy_product" : "buy_item";
		// actionAvailable marks AdColony items, which replace the buy button and price tag with a
		// watch button.
		bool actionAvailable = ((item as AdColonyShopItem) != null);
		
		// These flags start at the defaults for an unowned item, and the branches below change
		// them. The background, buy button and price tag after the branches read them: the
		// background is _Background when not bought, and otherwise the equipped or the bought
		// variant.
		bool showBuyButton = true;
		bool showPriceTag = true;
		bool bought = false;
		bool equipped = false;
		
		// AdColony item
		if (actionAvailable)
		{
			showPriceTag = false;
			showBuyButton = false;
			AdColonyShopItem aItem = item as AdColonyShopItem;
			// The watch button carries the same event in both styles; only the coin reward display
			// depends on the ad being available.
			m_widgetRect.CreateButton((aItem.available) ? _ButtonWatch : _ButtonWatchUnavailable,
				new ui.Event(itemAction, new Screen_Shop.ItemToBuy(item, this)), layer);
			
			if (aItem.available)
			{
				// Instead of decription display reward itself
				m_widgetRect.CreateMoney(item.money.coins, false, ui.MoneyControl.InspectorParams.Type.Coins,
					dr.GlobalParams.MoneyStyles.Style.Big, _CashCoinsAmountPos, layer);
			} 
		} 
		else if (singleItem)
		{
			// Owned suits, fun items and weapon upgrades are marked bought and lose the buy button
			// and price tag; unowned ones keep the defaults. Suits get an Equip button only while
			// unequipped, while fun items and weapon upgrades switch between Equip and Unequip.
			switch (itemType)
			{
			case ShopHelpers.ItemType.Suit:
				if (App.account.HasSuit(itemUID))
				{
					equipped = App.account.IsSuitEquipped(itemUID);
					if (!equipped)
						// Equip button
						m_widgetRect.CreateButton(_ButtonEquip,
							new ui.Event("equip_item", new Screen_Shop.ItemToBuy(item, this)), layer);
					showBuyButton = false;
					showPriceTag = false;
					bought = true;
				}
				break;
			case ShopHelpers.ItemType.FunItem:
				if (App.account.HasFunItem(itemUID))
				{
					equipped = App.account.IsFunItemEquipped(itemUID);
					if (equipped)
						// Unequip button
						m_widgetRect.CreateButton(_ButtonUnequip,
							new ui.Event("unequip_item", new Screen_Shop.ItemToBuy(item, this)), layer);
					else
						// Equip button
						m_widgetRect.CreateButton(_ButtonEquip,
							new ui.Event("equip_item", new Screen_Shop.ItemToBuy(item, this)), layer);
					showBuyButton = false;
					showPriceTag = false;
					bought = true;
				}
				break;
			case ShopHelpers.ItemType.WeaponUpgrade:
				if (App.account.HasWeaponUpgrade(itemUID))
				{
					equipped = App.account.IsWeaponUpgradeEquipped(itemUID);
					if (equipped)
						// Unequip button
						m_widgetRect.CreateButton(_ButtonUnequip,
							new ui.Event("unequip_item", new Screen_Shop.ItemToBuy(item, this)), layer);
					else
						// Equip button
						m_widgetRect.CreateButton(_ButtonEquip,
							new ui.Event("equip_item", new Screen_Shop.ItemToBuy(item, this)), layer);
					showBuyButton = false;
					showPriceTag = false;
					bought = true;
				}
				break;
			case ShopHelpers.ItemType.Weapon:
				// Weapons show their stat rows whether owned or not; ownership only hides the
				// price and enables the equip, upgrade and timer parts.
				bool weaponBought = App.account.HasWeapon(itemUID);
				if (weaponBought)
				{
					showPriceTag = false;
					showBuyButton = false;
					bought = true;
				}
				
				// The cast and LoadWeapon can each give null, and then no stats, buttons or timer
				// are drawn for this weapon.
				DR_Weapon weaponDescription = App.globalParams.GetWeaponByUID(itemUID) as DR_Weapon;
				Weapon weapon = (weaponDescription != null) ? weaponDescription.LoadWeapon() : null;
				if (weapon != null)
				{
					// An unowned weapon has no account state, so a WeaponState is built from its
					// description with an empty upgrade map.
					WeaponState weaponState = (weaponBought) ?
						App.account.GetWeaponState(itemUID) : new WeaponState(weaponDescription, new Dictionary<WeaponUpgrade.Type, UID>());
					
					// Only the damage row uses a class-specific fill: shotguns, grenade launchers
					// and machine guns get yellow, freezers blue, and stake guns the stake style.
					// The other three rows always use _ParamCellFilled.
					DRStyle_Image filledStyle = _ParamCellFilled;
					if (weapon is Shotgun || weapon is GrenadeLauncher || weapon is MachineGun)
						filledStyle = _ParamCellFilledYellow;
					else if (weapon is Freezer)
						filledStyle = _ParamCellFilledBlue;
					else if (weapon is StakeGun)
						filledStyle = _ParamCellFilledStake;
					
					// Extra upgrade cells appear only on the equipped weapon; for any other weapon
					// the style is null and CreateParam skips them.
					DRStyle_Image extraEquippedStyle = (App.account.equippedWeapon.uid == itemUID) ? _ParamCellFilledYellow : null;
					CreateParam("DAMAGE", weaponDescription._Damage._UpgradeCount, weaponDescription._Damage._InitialUpgrade, weaponState.damage, filledStyle, weaponState.GetExtraUpgradeIndex(WeaponState.ParamType.Damage), extraEquippedStyle, _Damage, layer);
					CreateParam("HEADSHOT", weaponDescription._Accuracy._UpgradeCount, weaponDescription._Accuracy._InitialUpgrade, weaponState.accuracy, _ParamCellFilled, weaponState.GetExtraUpgradeIndex(WeaponState.ParamType.Accuracy), extraEquippedStyle, _Accuracy, layer);
					CreateParam("RANGE", weaponDescription._Range._UpgradeCount, weaponDescription._Range._InitialUpgrade, weaponState.range, _ParamCellFilled, weaponState.GetExtraUpgradeIndex(WeaponState.ParamType.Range), extraEquippedStyle, _Range, layer);
					CreateParam("CLIP", weaponDescription._Clip._UpgradeCount, weaponDescription._Clip._InitialUpgrade, weaponState.clip, _ParamCellFilled, weaponState.GetExtraUpgradeIndex(WeaponState.ParamType.Clip), extraEquippedStyle, _Clip, layer);
					
					// Equip, upgrade and timer controls are only for owned weapons outside the
					// Upgrade view.
					if (weaponBought && (viewType != ViewType.Upgrade))
					{
						// equipped also feeds the background choice. The Upgrade button below
						// appears while any stat's index plus one is under its upgrade count:
						// damage 3 of count 5 gives 4 < 5 and shows it, while all four stats at 4
						// of 5 hide it.
						equipped = App.account.IsWeaponEquipped(itemUID);
						if (!equipped)
							// Equip button
							m_widgetRect.CreateButton(_ButtonEquip,
								new ui.Event("equip_item", new Screen_Shop.ItemToBuy(item, this)), layer);
						
						// Upgrade button
						if ((weaponState.damage+1 < weaponDescription._Damage._UpgradeCount) ||
							(weaponState.accuracy+1 < weaponDescription._Accuracy._UpgradeCount) ||
							(weaponState.range+1 < weaponDescription._Range._UpgradeCount) ||
							(weaponState.clip+1 < weaponDescription._Clip._UpgradeCount))
							m_widgetRect.CreateButton(_ButtonUpgrade,
								new ui.Event("upgrade_weapon", new Screen_Shop.ItemToBuy(item, this)), layer);
						
						// The timer appears only when the account's current upgrade is for this
						// weapon, and it starts from that upgrade's remaining time.
						Account.CurrentWeaponUpgrade upgrade = App.account.upgradingWeapon;
						if ((upgrade != null) && (upgrade.weaponUID == itemUID))
						{
							// The Shop view uses the regular timer and icon styles and Progress
							// uses the progress ones; Upgrade never reaches here.
							if (viewType == ViewType.Shop)
							{
								m_upgradeTimer = m_widgetRect.CreateTimer(_UpgradeTimer, layer);
								m_upgradeTimerIcon = m_widgetRect.CreateImage(_UpgradeTimerIcon, layer);
							}
							else
							{
								m_upgradeTimer = m_widgetRect.CreateTimer(_UpgradeTimerProgress, layer);
								m_upgradeTimerIcon = m_widgetRect.CreateImage(_UpgradeTimerIconProgress, layer);
							}
							
							if (m_upgradeTimer != null)
								m_upgradeTimer.time = upgrade.timeLeft;
						}
					}
				}
				break;
			// A backpack is always treated as owned and equipped, with an Upgrade button firing
			// 'upgradeBackpack' and one row of slot cells.
			case ShopHelpers.ItemType.Backpack:
				showBuyButton = false;
				showPriceTag = false;
				bought = true;
				equipped = true;
	
				// Upgrade button
				m_widgetRect.CreateButton(_ButtonUpgrade,
					new ui.Event("upgradeBackpack", new Screen_Shop.ItemToBuy(item, this)), layer);
				
				// One cell is drawn per entry of the global backpack table, and the first
				// backpackSlotCount of them are filled; 6 entries with 4 slots gives 4 filled and
				// 2 empty cells.
				CreateParam(App.globalParams._Backpack.Length, App.account.backpackSlotCount, _BackpackSlots1, layer);
				break;
			}
		} 
		else
		{
			// Bundles show what they contain: cash if it is positive, otherwise coins, and nothing
			// when both are zero.
			if (item.money.cash > 0 || item.money.coins > 0)
			{
				if (item.money.cash > 0)
				{
					m_widgetRect.CreateMoney(item.money.cash, false, ui.MoneyControl.InspectorParams.Type.Cash,
						dr.GlobalParams.MoneyStyles.Style.Big, _CashCoinsAmountPos, layer);
				} 
				else
				{
					m_widgetRect.CreateMoney(item.money.coins, false, ui.MoneyControl.InspectorParams.Type.Coins,
						dr.GlobalParams.MoneyStyles.Style.Big, _CashCoinsAmountPos, layer);
				}
			}
		}
		
		// Background: normal or particular case
		if (!bought)
			m_widgetRect.CreateImage(_Background, layer);
		else if (equipped)
			m_widgetRect.CreateImage(_BackgroundEquipped, layer);
		else
			m_widgetRect.CreateImage(_BackgroundBought, layer);

		
		// Buy button
		if (showBuyButton)
		{
			// Non-in-app items and valid in-app items get a Buy button that fires itemAction.
			if (!item.inApp || item.inApp_valid)
			{
				m_widgetRect.CreateButton(_ButtonBuy, new ui.Event(itemAction, new Screen_Shop.ItemToBuy(item, this)), layer);
			}
			else
			{
				// Show 'Unavailable' button for iAP items if they are not for sale
				ui.TextButton b = m_widgetRect.CreateButton(_ButtonBuyUnavailable, null, layer);
				// CreateButton may return null, so disabling the button is guarded.
				if (b != null)
					b.enabled = false;
			}
		}
		
		// Price tag
		if (showPriceTag)
		{
			// In-app items show '-' until their product is valid, then the store price string.
			// Other items show coins when the price has any coins and cash only when it has none.
			// The second argument is true when the price exceeds the account's balance in that
			// currency.
			if (item.inApp)
			{
				// iAP item
				if (!item.inApp_valid)
					m_widgetRect.CreateText("-", _Price, layer);
				else
					m_widgetRect.CreateText(item.inApp_price, _Price, layer);
			}
			else if (itemPrice.coins > 0)
			{
				// Coins price tag
				m_widgetRect.CreateMoney(itemPrice.coins, (itemPrice.coins > App.account.money.coins),
					ui.MoneyControl.InspectorParams.Type.Coins, dr.GlobalParams.MoneyStyles.Style.Default,
					_PricePos, layer);
			}
			else
			{
				// Cash price tag
				m_widgetRect.CreateMoney(itemPrice.cash, (itemPrice.cash > App.account.money.cash), 
					ui.MoneyControl.InspectorParams.Type.Cash, dr.GlobalParams.MoneyStyles.Style.Default,
					_PricePos, layer);
			}
		}
	}

	/// <summary>
	/// Advances the upgrade countdown each frame. Once the account has no weapon upgrading, the
	/// timer and its icon are hidden and m_upgradeTimer is dropped, so later calls do nothing.
	/// </summary>
	public override void ManualUpdate()
	{
		// Upgrade timer
		if (m_upgradeTimer != null)
		{
			m_upgradeTimer.Update();
			
			if (App.account.upgradingWeapon == null)
			{
				m_upgradeTimer.visible = false;
				m_upgradeTimer = null;
				
				if (m_upgradeTimerIcon != null)
					m_upgradeTimerIcon.visible = false;
			}
		}
	}
	
	////////////////////////////
	// Private functions
	////////////////////////////

	void CreateParam(string text, int upgradeCount, int initialUpgrade, int upgradeIndex,
                     DRStyle_Image filledCell, int extraUpgadeCount, DRStyle_Image extraCell, ui.InspectorPos pos, ui.Layer layer)
	{
		// Draws one stat row from pos: the label, then filled cells up to initialUpgrade, bought
		// cells up to upgradeIndex, empty cells up to upgradeCount, and optionally a plus cell and
		// extra cells. pos is moved in place, and each step is the cell width minus one, so
		// neighbouring cells share an edge pixel. For example, count 5, initial 1 and index 3 give
		// two filled, two bought and one empty cell.
		pos._X -= _ParamDist/2;
		pos._HAlign = ui.HAlign.Left_R;
		// An empty label draws no text, but the cells keep their offset.
		if (text.Length > 0)
			m_widgetRect.CreateText(text, pos, layer);
		
		pos._X += _ParamDist;
		pos._HAlign = ui.HAlign.Left;
		
		// Every loop is capped at upgradeCount, so a state index past the count adds no cells.
		for (int i = 0; (i <= initialUpgrade) && (i < upgradeCount); ++i)
		{
			m_widgetRect.CreateImage(filledCell, pos, layer);
			pos._X += filledCell._Width-1;
		}

		for (int i = initialUpgrade+1; (i <= upgradeIndex) && (i < upgradeCount); ++i)
		{
			m_widgetRect.CreateImage(_ParamCellBought, pos, layer);
			pos._X += _ParamCellBought._Width-1;
		}
		
		for (int i = upgradeIndex+1; i < upgradeCount; ++i)
		{
			m_widgetRect.CreateImage(_ParamCellEmpty, pos, layer);
			pos._X += _ParamCellEmpty._Width-1;
		}
		
		// Extra cells need both a non-null style and a positive count; the plus marker is
		// optional.
		if (extraCell && extraUpgadeCount > 0)
		{
			if (_ParamCellPlus)
			{
				m_widgetRect.CreateImage(_ParamCellPlus, pos, layer);
				pos._X += _ParamCellPlus._Width-1;
			}
			
			for (int i = 0; i < extraUpgadeCount; ++i)
			{
				m_widgetRect.CreateImage(extraCell, pos, layer);
				pos._X += extraCell._Width-1;
			}
		}
	}
		
	/// <summary>
	/// Draws a plain row of count cells: the first filled cells use _ParamCellFilled and the rest
	/// use _ParamCellEmpty. The row starts _ParamDist/2 right of pos with left alignment, since the
	/// first alignment is overwritten. A missing style skips its cell without advancing, so later
	/// cells close the gap.
	/// </summary>
	void CreateParam(int count, int filled, ui.InspectorPos pos, ui.Layer layer)
	{
		pos._X -= _ParamDist/2;
		pos._HAlign = ui.HAlign.Left_R;
		pos._X += _ParamDist;
		pos._HAlign = ui.HAlign.Left;
		
		for (int i = 0; i < count; ++i)
		{
			DRStyle_Image image = (i < filled) ? _ParamCellFilled : _ParamCellEmpty;
			if (!image)
				continue;
			
			m_widgetRect.CreateImage(image, pos, layer);
			pos._X += image._Width-1;
		}
	}
	
	/// <summary>
	/// Claims a touch only if it starts inside the widget, which arms OnTouchEnd.
	/// </summary>
	bool OnTouchBegin(int x, int y)
	{
		if (!m_widgetRect.rect.Contains(new Vector2(x, y)))
			return false;
		
		m_onTouch = true;
		return true;
	}
	
	/// <summary>
	/// Keeps consuming moves only for a touch this widget claimed.
	/// </summary>
	bool OnTouchMove(int x, int y)
	{
		return m_onTouch;
	}
	
	/// <summary>
	/// A claimed touch released inside the rect fires the tap event with the offer and plays the
	/// button sound; one released outside is dropped. Either way the touch is consumed and
	/// disarmed.
	/// </summary>
	bool OnTouchEnd(int x, int y)
	{
		if (!m_onTouch)
			return false;
		
		if (m_widgetRect.rect.Contains(new Vector2(x, y)))
		{
			m_layer.FireEvent(new ui.Event("offerTapped_shopItemWidget", new Screen_Shop.ItemToBuy(m_offer, this)));
			ui.UI.PlaySound(App.globalParams._GUI._ButtonSound);
		}
		
		m_onTouch = false;
		return true;
	}

	/// <summary>
	/// Disarms a claimed touch without firing anything.
	/// </summary>
	bool OnTouchAbort(int x, int y)
	{
		if (!m_onTouch)
			return false;

		m_onTouch = false;
		return true;
	}
}
