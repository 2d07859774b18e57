/*
 * Runs the in-game shop screen. Init builds a fixed layer holding the background, navigation
 * buttons and tabs, or a single bank tab in bank-only mode. Each tab change rebuilds a second,
 * horizontally scrolling layer of Widget_Shop_Item widgets, filtered from the global shop item
 * list. Widgets and dialogs report actions as named ui.Event objects to OnEvent, which buys,
 * equips or unequips through the account, starts store purchases and opens upgrade, backpack or
 * energy windows. ManualUpdate ages the buy highlight, closes or times out wait windows, pays
 * video rewards, processes store transactions and lays out page dots. ManualDestroy saves the tab
 * and scroll offset to account settings, and Init reads them back when no start tab is requested.
 */
using System.Collections.Generic;
using UnityEngine;

public class Screen_Shop : ui.Screen
{
	/// <summary>
	/// Values 0–4 double as indices into m_tabs, because Init adds the tab widgets in this same
	/// order and SelectTab compares each list index with the cast value. In Params, Last means no
	/// start tab was requested, so the saved tab is restored. None is the state before any tab is
	/// shown, which makes the first Show* call reset the scroll position.
	/// </summary>
	public enum Tab
	{
		Weapons = 0,
		Inventory,
		Suits,
		Bank,
		Fun,
		Last,
		None
	}

	/// <summary>
	/// Tells ManualUpdate what the open wait window is waiting for, and so when to close it. None
	/// also lets ShowRewardedVideo proceed.
	/// </summary>
	private enum LoadingWaitFor
	{
		None = 0,
		ProductList = 1,
		Purchase = 2,
		Video = 3
	}

	/// <summary>
	/// Pairs a store product with the widget that started the purchase, so the buy highlight can be
	/// drawn over that widget when the store reports the result.
	/// </summary>
	private struct PendingPurchase
	{
		public dr.ShopItemBase product;

		public Widget widget;
	}

	/// <summary>
	/// Payload of the item widget events and of Params.purchaseProduct. The widget is used only to
	/// place the buy highlight.
	/// </summary>
	public class ItemToBuy
	{
		private dr.ShopItemBase m_shopItem;

		private Widget m_widget;

		public ItemToBuy(dr.ShopItemBase si, Widget w)
		{
			this.m_shopItem = si;
			this.m_widget = w;
		}

		public dr.ShopItemBase shopItem
		{
			get
			{
				return this.m_shopItem;
			}
		}

		public Widget widget
		{
			get
			{
				return this.m_widget;
			}
		}
	}

	/// <summary>
	/// Optional argument to Init. A null argument, or one of another type, behaves like not
	/// bank-only with start tab Last.
	/// </summary>
	public class Params
	{
		public Screen_Shop.Tab tab = Screen_Shop.Tab.Last;

		/// <summary>
		/// Shows only a centred bank tab with a continue button, and stops ManualDestroy from
		/// saving the tab and scroll offset.
		/// </summary>
		public bool onlyBank;

		public bool inventoryShowBatteries;

		/// <summary>
		/// Read only when the start tab is Weapons: the list scrolls to that weapon and its upgrade
		/// window opens.
		/// </summary>
		public dr.UID showUpgradeWindow;

		public Screen_Shop.ItemToBuy purchaseProduct;

		/// <summary>
		/// Looked up by pid and recorded through SetNewProduct with its oid. The "You get" dialog
		/// appears only when that call returns true and no window is open after setup.
		/// </summary>
		public dr.GameServer_Azure.Product newProduct;

		/// <summary>
		/// In bank-only mode, any value other than None makes the continue button load this menu
		/// screen with screenParams instead of firing close_shop.
		/// </summary>
		public DR_Menu.MenuScreen menuScreen;

		public object screenParams;
	}

	public ui.Image.InspectorParams2 _Background;

	public ui.TextButton.InspectorParams2 _ButtonHome;

	public ui.TextButton.InspectorParams2 _ButtonProgress;

	public ui.TextButton.InspectorParams2 _ButtonMap;

	public ui.TextButton.InspectorParams2 _ButtonContinue;

	public HasItemIndicator _HasItemIndicator;

	public ui.Tab.InspectorParams _WeaponTab;

	public ui.Tab.InspectorParams _InventoryTab;

	public ui.Tab.InspectorParams _SuitTab;

	public ui.Tab.InspectorParams _FunTab;

	public ui.Tab.InspectorParams _BankTab;

	public DRStyle_Image _Dot;

	public DRStyle_Image _DotVisible;

	public ui.InspectorPos _DotPos;

	/// <summary>
	/// Gap between page dots, added after each dot width when UpdateDots centres them in the
	/// 1024-wide reference.
	/// </summary>
	public int _DotStep;

	/// <summary>
	/// Only its y is used, as the top of the visible scroll area.
	/// </summary>
	public ui.InspectorRect _ItemsRect;

	/// <summary>
	/// Prefab instantiated once per listed item. Its _Width and _Height drive the item layout.
	/// </summary>
	public Widget_Shop_Item _ShopItemWidget;

	public DRStyle_Image _BuyEffect;

	/// <summary>
	/// How long the buy highlight stays visible, counted in dri.App.realDeltaTime units once three
	/// updates have passed.
	/// </summary>
	public float _BuyEffectTime;

	public Window_WeaponUpgrade _WeaponUpgradeWindow;

	public Window_Backpack _BackpackWindow;

	public UI_ImageGroup[] _ImageGroups;

	public ui.StaticText.InspectorParams[] _Texts;

	private HasItemIndicator m_hasItemIndicator;

	private List<ui.Tab> m_tabs;

	private Screen_Shop.Tab m_currentTab;

	/// <summary>
	/// Filled in step with m_itemUIDs, so the same index refers to the same item in both lists.
	/// </summary>
	private List<Widget> m_shopItemWidgets;

	/// <summary>
	/// Holds null for items that are not single items (bank entries and offers). GetItemIndex maps
	/// a UID to its scroll page through this list.
	/// </summary>
	private List<dr.UID> m_itemUIDs;

	/// <summary>
	/// Pool of plain page dots on m_layer. It only grows and is reused across redraws.
	/// </summary>
	private List<ui.Image> m_dots;

	/// <summary>
	/// Highlighted dots for the three items on screen. They are created lazily and reused.
	/// </summary>
	private List<ui.Image> m_dotsVisible;

	/// <summary>
	/// Page the dots were last laid out for. RecreateItems sets it to -1 so the next UpdateDots
	/// redraws even when the page number is unchanged.
	/// </summary>
	private int m_currentDotsPage;

	private ui.Image m_buyEffect;

	private float m_buyEffectTime;

	private int m_buyEffectFrame;

	/// <summary>
	/// When set, each ManualUpdate that reaches the dot update loads the Progress menu screen.
	/// </summary>
	private bool m_goToProgressScreen;

	private bool m_dontSavePos;

	private Screen_Shop.Params m_params;

	/// <summary>
	/// Store purchases awaiting a result. Entries are removed by the
	/// closeInAppProcessorDialog_ShopScreen handler.
	/// </summary>
	private List<Screen_Shop.PendingPurchase> m_pendingPurchases;

	private dr.InAppProcessor m_inAppProcessor;

	private Screen_Shop.LoadingWaitFor m_loadingWaitFor;

	/// <summary>
	/// Fixed layer on Layer0 for background, buttons, tabs and dots. The item layer below is on
	/// Layer1 and is destroyed and recreated by every RecreateItems.
	/// </summary>
	private ui.Layer m_layer;

	private ui.Layer m_itemLayer;

	public Screen_Shop()
	{
	}

	/// <summary>
	/// Init and the Show* methods rely on these lists being non-null. Starting at Tab.None means
	/// the first tab shown never keeps a scroll position.
	/// </summary>
	private void Awake()
	{
		this.m_shopItemWidgets = new List<Widget>();
		this.m_itemUIDs = new List<dr.UID>();
		this.m_dots = new List<ui.Image>();
		this.m_dotsVisible = new List<ui.Image>();
		this.m_currentDotsPage = 1;
		this.m_pendingPurchases = new List<Screen_Shop.PendingPurchase>();
		this.m_loadingWaitFor = Screen_Shop.LoadingWaitFor.None;
		this.m_currentTab = Screen_Shop.Tab.None;
		this.m_goToProgressScreen = false;
		this.m_dontSavePos = false;
	}

	/// <summary>
	/// Before Init has made the layer, returns false so the back press is left unhandled. Otherwise
	/// it fires screen_main, the same event as the home button, and reports the press as handled.
	/// </summary>
	protected override bool OnBackButton()
	{
		bool result;
		if (this.m_layer == null)
		{
			result = false;
		}
		else
		{
			this.m_layer.FireEvent(new ui.Event("screen_main", null));
			result = true;
		}
		return result;
	}

	public override void Init(ui.Screen.CreateLayer createLayer, ui.Screen.DestroyLayer destroyLayer, object param)
	{
		// With a null createLayer nothing is built and m_layer stays null, so OnBackButton returns
		// false.
		if (createLayer != null)
		{
			base.Init(createLayer, destroyLayer, param);
			Screen_Shop.Params shopParams = param as Screen_Shop.Params;
			this.m_params = shopParams;
			this.m_tabs = new List<ui.Tab>();
			this.m_createLayer = createLayer;
			this.m_destroyLayer = destroyLayer;
			this.m_layer = createLayer("shop_screen", Renderer2D.RenderLayer.Layer0);
			if (this.m_layer != null)
			{
				this.m_layer.CreateImage(this._Background);
				this.CreateImageGroups(this._ImageGroups, this.m_layer);
				this.CreateTexts(this._Texts, this.m_layer);
				// The processor shows its result dialogs through CreateOkDialog and closes them
				// with the named event. OnEvent handles that event and resolves pending purchases
				// there.
				this.m_inAppProcessor = new dr.InAppProcessor();
				this.m_inAppProcessor.Init(new dr.InAppProcessor.CreateOkDialogDelegate(this.CreateOkDialog), "closeInAppProcessorDialog_ShopScreen");
				// Missing Params means not bank-only, with start tab Last.
				bool onlyBank = shopParams != null && shopParams.onlyBank;
				Screen_Shop.Tab startTab = (shopParams == null) ? Screen_Shop.Tab.Last : shopParams.tab;
				if (onlyBank)
				{
					if (shopParams != null && shopParams.menuScreen != DR_Menu.MenuScreen.None)
					{
						this.m_layer.CreateButton(this._ButtonContinue, new ui.Event("goToScreen_shopScreen", null));
					}
					else
					{
						this.m_layer.CreateButton(this._ButtonContinue, new ui.Event("close_shop", null));
					}
					// m_tabs is still empty at this point, so the SelectTab inside ShowBank
					// selects nothing. The bank tab is created and selected directly below
					// instead.
					this.ShowBank();
					// Writes into the inspector-assigned params, so the single tab is centred
					// horizontally.
					this._BankTab._Position._X = 0;
					this._BankTab._Position._HAlign = ui.HAlign.Center_C;
					ui.Tab bankTab = this.m_layer.CreateTab(this._BankTab, null);
					if (bankTab != null)
					{
						bankTab.SetSelected(true);
					}
					this.m_dontSavePos = true;
				}
				else
				{
					this.m_layer.CreateButton(this._ButtonHome, new ui.Event("screen_main", null));
					this.m_layer.CreateButton(this._ButtonProgress, new ui.Event("screen_progress", null));
					this.m_layer.CreateButton(this._ButtonMap, new ui.Event("screen_map", null));
					this.m_tabs.Add(this.m_layer.CreateTab(this._WeaponTab, new ui.Event("weapon_tab", null)));
					this.m_tabs.Add(this.m_layer.CreateTab(this._InventoryTab, new ui.Event("inventory_tab", null)));
					this.m_tabs.Add(this.m_layer.CreateTab(this._SuitTab, new ui.Event("suit_tab", null)));
					this.m_tabs.Add(this.m_layer.CreateTab(this._BankTab, new ui.Event("bank_tab", null)));
					this.m_tabs.Add(this.m_layer.CreateTab(this._FunTab, new ui.Event("fun_tab", null)));
					// An explicit start tab is shown from its first item. The saved tab and offset
					// are used only when Params asks for Last.
					if (startTab != Screen_Shop.Tab.Last)
					{
						this.ShowTab(startTab);
						if (shopParams != null)
						{
							if (startTab != Screen_Shop.Tab.Weapons)
							{
								if (startTab == Screen_Shop.Tab.Inventory)
								{
									if (shopParams.inventoryShowBatteries)
									{
										// Which items sit on page 1 depends on the inventory order
										// that RecreateItems builds from the global item list.
										this.m_itemLayer.scroller.SetCurrentPage(1);
									}
								}
							}
							else if (shopParams.showUpgradeWindow)
							{
								// ShowTab has just rebuilt m_itemUIDs for weapons, so GetItemIndex
								// can find the weapon's page. A weapon not listed gives -1 and the
								// scroll stays put, but the upgrade window still opens.
								dr.ShopItemBase item = dr.ShopHelpers.GetItem(shopParams.showUpgradeWindow);
								int itemIndex = this.GetItemIndex(shopParams.showUpgradeWindow);
								if (itemIndex >= 0)
								{
									this.m_itemLayer.scroller.SetCurrentPage(itemIndex);
								}
								this.RecreateWeaponUpgradeWindow(item);
							}
						}
					}
					else
					{
						// Restores the tab string written by ManualDestroy. The Show* calls start
						// at offset 0 because m_currentTab is still None, and SetXY then applies
						// the saved x. An empty or unknown string shows weapons at the start.
						bool restorePos = true;
						switch (dri.App.account.settings.shop.tab)
						{
						case "weapons":
							this.ShowWeapons();
							break;
						case "inventory":
							this.ShowInventory();
							break;
						case "suits":
							this.ShowSuits();
							break;
						case "fun":
							this.ShowFun();
							break;
						case "bank":
							this.ShowBank();
							break;
						default:
							this.ShowWeapons();
							restorePos = false;
							break;
						}
						if (restorePos)
						{
							this.m_itemLayer.scroller.SetXY((int)dri.App.account.settings.shop.pos, 0);
						}
					}
				}
				// Resets the highlight countdown state so no highlight is active after setup.
				this.m_buyEffectTime = 0f;
				this.m_buyEffectFrame = 0;
				// _HasItemIndicator is a prefab. The instance is parented under this screen and is
				// updated from ManualUpdate.
				if (this._HasItemIndicator)
				{
					this.m_hasItemIndicator = this.InstantiateGui<HasItemIndicator>(this._HasItemIndicator);
					if (this.m_hasItemIndicator)
					{
						this.m_hasItemIndicator.Init(this.m_layer, onlyBank);
						this.m_hasItemIndicator.transform.parent = base.transform;
					}
				}
				// A purchase passed in by the caller starts as soon as the screen is built.
				if (shopParams != null && shopParams.purchaseProduct != null)
				{
					this.PurchaseProduct(shopParams.purchaseProduct);
				}
				// Skipped when a window is already open, for example the upgrade window or a
				// purchase wait started just above. Save and SendPurchases run only if
				// SetNewProduct accepts the product.
				if (!this.anyWindowPresent && shopParams != null && shopParams.newProduct)
				{
					dr.ShopItemBase shopItemByID = dri.App.globalParams.GetShopItemByID(shopParams.newProduct.pid);
					if (shopItemByID && dri.App.account.SetNewProduct(shopItemByID.inApp_productID, shopParams.newProduct.oid))
					{
						dri.App.account.Save();
						dr.GameServerHelper.SendPurchases();
						this.CreateOkDialog("You get", shopItemByID.title);
					}
				}
			}
		}
	}

	public override void ManualDestroy()
	{
		// In bank-only mode nothing is saved. Otherwise the tab is stored as the string Init
		// understands, and None or Last store an empty string. The settings are assigned back and
		// saved only when the item scroller exists.
		if (!this.m_dontSavePos)
		{
			dr.Account.Settings settings = dri.App.account.settings;
			switch (this.m_currentTab)
			{
			case Screen_Shop.Tab.Weapons:
				settings.shop.tab = "weapons";
				break;
			case Screen_Shop.Tab.Inventory:
				settings.shop.tab = "inventory";
				break;
			case Screen_Shop.Tab.Suits:
				settings.shop.tab = "suits";
				break;
			case Screen_Shop.Tab.Fun:
				settings.shop.tab = "fun";
				break;
			case Screen_Shop.Tab.Bank:
				settings.shop.tab = "bank";
				break;
			default:
				settings.shop.tab = string.Empty;
				break;
			}
			if (this.m_itemLayer != null && this.m_itemLayer.scroller != null)
			{
				int x;
				int y;
				this.m_itemLayer.scroller.GetXY(out x, out y);
				// Only x is stored, since the list scrolls horizontally.
				settings.shop.pos = (float)x;
				dri.App.account.settings = settings;
				dri.App.account.SaveSettings();
			}
		}
		// Windows and item widgets are destroyed before the layers they draw on.
		this.DestroyCustomWindow();
		this.DestroyWaitWindow();
		this.DestroyShopItems();
		if (this.m_destroyLayer != null)
		{
			if (this.m_layer != null)
			{
				this.m_destroyLayer(this.m_layer.name);
				this.m_layer = null;
			}
			if (this.m_itemLayer != null)
			{
				this.m_destroyLayer(this.m_itemLayer.name);
				this.m_itemLayer = null;
			}
		}
		base.ManualDestroy();
	}

	public override void OnEvent(ui.Event e)
	{
		// Dispatches by event name. Names not handled here go to the base screen.
		switch (e.name)
		{
		// Checks run in order: video items go to ShowRewardedVideo, then a cash shortfall, then a
		// coin shortfall, then BuyShopItem. The follow-up below runs only for single-item products
		// that the account accepted.
		case "buy_item":
		{
			if (e.param is Screen_Shop.ItemToBuy)
			{
				Screen_Shop.ItemToBuy itemToBuy = e.param as Screen_Shop.ItemToBuy;
				if (itemToBuy.shopItem)
				{
					if (itemToBuy.shopItem is AdColonyShopItem)
					{
						this.ShowRewardedVideo();
					}
					else if (itemToBuy.shopItem.price.cash > dri.App.account.money.cash)
					{
						this.CreateNoEnoughCashDialog();
					}
					else if (itemToBuy.shopItem.price.coins > dri.App.account.money.coins)
					{
						this.CreateNoEnoughCoinsDialog();
					}
					else if (dri.App.account.BuyShopItem(itemToBuy.shopItem) && dr.ShopHelpers.IsSingleItem(itemToBuy.shopItem))
					{
						dr.UID itemUID = itemToBuy.shopItem.GetItemUID(0);
						dr.ShopHelpers.ItemType type = dr.ShopHelpers.GetType(itemUID);
						// Weapons, fun items and suits lead to the Progress screen. Grenades,
						// medkits and batteries rebuild the list at the same offset and flash the
						// tapped widget. Other types are only saved.
						switch (type)
						{
						case dr.ShopHelpers.ItemType.Weapon:
						case dr.ShopHelpers.ItemType.FunItem:
						case dr.ShopHelpers.ItemType.Suit:
							this.m_goToProgressScreen = true;
							break;
						case dr.ShopHelpers.ItemType.Grenade:
						case dr.ShopHelpers.ItemType.Medkit:
						case dr.ShopHelpers.ItemType.Battery:
							this.RecreateItems(true);
							this.ShowBuyEffect(itemToBuy.widget);
							break;
						}
						dri.App.account.Save();
					}
				}
			}
			break;
		}
		// Only fun items, suits, weapons and weapon upgrades can be equipped here. Each success
		// rebuilds the list at the same offset and flashes the tapped widget.
		case "equip_item":
		{
			if (e.param is Screen_Shop.ItemToBuy)
			{
				Screen_Shop.ItemToBuy itemToEquip = e.param as Screen_Shop.ItemToBuy;
				if (itemToEquip.shopItem && itemToEquip.shopItem.valid && dr.ShopHelpers.IsSingleItem(itemToEquip.shopItem))
				{
					dr.UID equipUID = itemToEquip.shopItem.GetItemUID(0);
					dr.ShopHelpers.ItemType equipType = dr.ShopHelpers.GetType(equipUID);
					switch (equipType)
					{
					case dr.ShopHelpers.ItemType.FunItem:
						if (dri.App.account.EquipFunItem(equipUID))
						{
							dri.App.account.Save();
							this.RecreateItems(true);
							this.ShowBuyEffect(itemToEquip.widget);
						}
						break;
					default:
						if (equipType == dr.ShopHelpers.ItemType.Suit)
						{
							if (dri.App.account.EquipSuit(equipUID))
							{
								this.RecreateItems(true);
								this.ShowBuyEffect(itemToEquip.widget);
							}
						}
						else if (equipType == dr.ShopHelpers.ItemType.Weapon)
						{
							if (dri.App.account.EquipWeapon(equipUID))
							{
								dri.App.account.Save();
								this.RecreateItems(true);
								this.ShowBuyEffect(itemToEquip.widget);
							}
						}
						else if (equipType == dr.ShopHelpers.ItemType.WeaponUpgrade)
						{
							if (dri.App.account.EquipWeaponUpgrade(equipUID))
							{
								dri.App.account.Save();
								this.RecreateItems(true);
								this.ShowBuyEffect(itemToEquip.widget);
							}
						}
						break;
					}
				}
			}
			break;
		}
		// Only fun items and weapon upgrades can be unequipped here. Other types are ignored.
		case "unequip_item":
		{
			if (e.param is Screen_Shop.ItemToBuy)
			{
				Screen_Shop.ItemToBuy itemToUnequip = e.param as Screen_Shop.ItemToBuy;
				if (itemToUnequip.shopItem && itemToUnequip.shopItem.valid && dr.ShopHelpers.IsSingleItem(itemToUnequip.shopItem))
				{
					dr.UID unequipUID = itemToUnequip.shopItem.GetItemUID(0);
					switch (dr.ShopHelpers.GetType(unequipUID))
					{
					case dr.ShopHelpers.ItemType.FunItem:
						if (dri.App.account.UnequipFunItem(unequipUID))
						{
							dri.App.account.Save();
							this.RecreateItems(true);
							this.ShowBuyEffect(itemToUnequip.widget);
						}
						break;
					case dr.ShopHelpers.ItemType.WeaponUpgrade:
						if (dri.App.account.UnequipWeaponUpgrade(unequipUID))
						{
							dri.App.account.Save();
							this.RecreateItems(true);
							this.ShowBuyEffect(itemToUnequip.widget);
						}
						break;
					}
				}
			}
			break;
		}
		case "buy_product":
			if (e.param is Screen_Shop.ItemToBuy)
			{
				Screen_Shop.ItemToBuy itb = e.param as Screen_Shop.ItemToBuy;
				this.PurchaseProduct(itb);
			}
			break;
		case "weapon_tab":
			this.ShowWeapons();
			break;
		case "inventory_tab":
			this.ShowInventory();
			break;
		case "suit_tab":
			this.ShowSuits();
			break;
		case "fun_tab":
			this.ShowFun();
			break;
		case "bank_tab":
			this.ShowBank();
			break;
		// Fired by the button of the not-enough-money dialog from CheckMoney. It closes that
		// dialog and switches to the bank.
		case "show_bank":
			this.DestroyDialog();
			this.ShowBank();
			break;
		case "upgrade_weapon":
			if (e.param is Screen_Shop.ItemToBuy && this._WeaponUpgradeWindow)
			{
				Screen_Shop.ItemToBuy weaponItem = e.param as Screen_Shop.ItemToBuy;
				if (weaponItem.shopItem)
				{
					// Any open custom window is replaced by the upgrade window.
					this.DestroyCustomWindow();
					this.RecreateWeaponUpgradeWindow(weaponItem.shopItem);
				}
			}
			break;
		case "upgradeBackpack":
			if (e.param is Screen_Shop.ItemToBuy && this._BackpackWindow)
			{
				Screen_Shop.ItemToBuy backpackItem = e.param as Screen_Shop.ItemToBuy;
				if (backpackItem.shopItem)
				{
					this.DestroyCustomWindow();
					this.CreateBackpackWindow();
				}
			}
			break;
		case "recreate_weapon_update_window":
			// A null param, or one of another type, makes RecreateWeaponUpgradeWindow only close
			// the current window.
			this.RecreateWeaponUpgradeWindow(e.param as dr.ShopItemBase);
			break;
		case "close_weaponUpgrade_window":
			this.DestroyCustomWindow();
			// The list is rebuilt at the same offset so item widgets reflect any change made while
			// the window was open.
			this.RecreateItems(true);
			break;
		case "offerTapped_shopItemWidget":
			if (e.param is Screen_Shop.ItemToBuy)
			{
				Screen_Shop.ItemToBuy offerItem = e.param as Screen_Shop.ItemToBuy;
				// The cast gives null when the tapped item is not a SpecialOfferShopItem, and that
				// null is passed on to the offer screen.
				Screen_SpecialOffers.Params p = new Screen_SpecialOffers.Params
				{
					offer = (offerItem.shopItem as SpecialOfferShopItem)
				};
				this.m_layer.FireEvent(new ui.Event("screen_specialOffer", p));
			}
			break;
		case "continue_backpackWindow":
			this.DestroyCustomWindow();
			this.RecreateItems(true);
			break;
		case "chargeEnergy":
			this.CreateEnergyChargeWindow();
			break;
		case "close_chargeEnergyWindow":
			this.DestroyCustomWindow();
			break;
		// Store result. After a completed purchase, weapons and suits lead to the Progress screen
		// and other products redraw the current tab. An unknown product ID changes nothing.
		case "closeInAppProcessorDialog_ShopScreen":
			this.DestroyDialog();
			if (e.param is dr.InAppProcessor.EventParams)
			{
				dr.InAppProcessor.EventParams eventParams = e.param as dr.InAppProcessor.EventParams;
				dr.InAppProcessor.State state = eventParams.state;
				if (state == dr.InAppProcessor.State.Purchased)
				{
					dr.ShopItemBase productByID = dri.App.globalParams.GetProductByID(eventParams.productID);
					if (productByID)
					{
						dr.ShopHelpers.ItemType productType = dr.ShopHelpers.GetType(productByID.GetItemUID(0));
						if (productType == dr.ShopHelpers.ItemType.Weapon)
						{
							this.m_goToProgressScreen = true;
						}
						else if (productType == dr.ShopHelpers.ItemType.Suit)
						{
							this.m_goToProgressScreen = true;
						}
						else
						{
							this.ShowTab(this.m_currentTab);
						}
					}
				}
				// Resolves the first pending purchase with the same product ID. Breaking right
				// after Remove keeps the foreach valid. The highlight is shown only for a
				// completed purchase that is not leaving for the Progress screen.
				foreach (Screen_Shop.PendingPurchase pending in this.m_pendingPurchases)
				{
					if (pending.product && pending.product.inApp_productID == eventParams.productID)
					{
						if (pending.widget && eventParams.state == dr.InAppProcessor.State.Purchased && !this.m_goToProgressScreen)
						{
							this.ShowBuyEffect(pending.widget);
						}
						this.m_pendingPurchases.Remove(pending);
						break;
					}
				}
			}
			break;
		case "goToScreen_shopScreen":
			// Only reachable from the bank-only continue button created when menuScreen was set,
			// so m_params is non-null here.
			App.LoadMainMenu(this.m_params.menuScreen, this.m_params.screenParams, false);
			break;
		default:
			base.OnEvent(e);
			break;
		}
	}

	public override void ManualUpdate()
	{
		base.ManualUpdate();
		if (this.m_hasItemIndicator)
		{
			this.m_hasItemIndicator.ManualUpdate();
		}
		foreach (Widget widget in this.m_shopItemWidgets)
		{
			widget.ManualUpdate();
		}
		// The countdown skips the first three updates. With _BuyEffectTime 0.5, updates 1–3 leave
		// 0.5 untouched; from the fourth on, real delta time is subtracted until the value reaches
		// zero and the image is hidden.
		if (this.m_buyEffectTime > 0f)
		{
			this.m_buyEffectFrame++;
			if (this.m_buyEffectFrame > 3)
			{
				this.m_buyEffectTime -= dri.App.realDeltaTime;
			}
			if (this.m_buyEffectTime <= 0f)
			{
				this.m_buyEffect.visible = false;
			}
		}
		// A product list wait closes when the list arrives, redrawing the tab, or shows a timeout
		// dialog after waitProductListTime. A purchase wait only times out here; transaction
		// processing below closes it otherwise. A video wait closes once no video is playing.
		if (this.waitWindowPresent)
		{
			switch (this.m_loadingWaitFor)
			{
			case Screen_Shop.LoadingWaitFor.ProductList:
				if (App.InApp.hasProductList)
				{
					this.DestroyWaitWindow();
					this.ShowTab(this.m_currentTab);
				}
				else if (this.waitTime >= dr.Constants.waitProductListTime)
				{
					this.DestroyWaitWindow();
					this.CreateOkDialog("Timeout expired", "Check your internet connection");
				}
				break;
			case Screen_Shop.LoadingWaitFor.Purchase:
				if (this.waitTime >= dr.Constants.waitPurchaseTime)
				{
					this.DestroyWaitWindow();
					this.CreateOkDialog("Timeout expired", "Check your internet connection");
				}
				break;
			case Screen_Shop.LoadingWaitFor.Video:
				if (!pellavel.ads.AdManager.onVideo)
				{
					this.DestroyWaitWindow();
				}
				break;
			}
		}
		if (!this.anyWindowPresent)
		{
			// Rewards are paid only when no window is open. DropVideoReward runs after adding and
			// saving, so each reward is granted once. A reward of 1 reads "1 zombie coin"; any
			// other amount says "coins".
			int videoReward = pellavel.ads.AdManager.GetVideoReward(pellavel.ads.VideoReward.Coins);
			if (videoReward > 0)
			{
				this.CreateOkDialog("You received " + videoReward + " zombie " + ((videoReward != 1) ? "coins" : "coin"), string.Empty);
				dri.App.account.AddMoney(new dr.Money(0, videoReward));
				dri.App.account.Save();
				pellavel.ads.AdManager.DropVideoReward(pellavel.ads.VideoReward.Coins);
			}
		}
		if (!this.customWindowPresent && !this.dialogPresent)
		{
			// Transactions are processed only when no custom window or dialog is open. Either a
			// processed transaction or a user cancel closes the wait window.
			if (this.m_inAppProcessor != null)
			{
				if (this.m_inAppProcessor.ProcessTransactions())
				{
					this.DestroyWaitWindow();
				}
				if (this.m_inAppProcessor.userCanceled)
				{
					this.DestroyWaitWindow();
				}
			}
			// Finished weapon upgrades are checked only when nothing is being waited for.
			if (!this.waitWindowPresent)
			{
				this.CheckFinishedWeaponUpgrade();
			}
		}
		// With a window open, CheckAndShowBreakingScreenAndWindows is not called and the dots
		// update. With none open, the dots update and the Progress jump happen only when that
		// check returns false.
		if (this.anyWindowPresent || !this.CheckAndShowBreakingScreenAndWindows())
		{
			this.UpdateDots();
			if (this.m_goToProgressScreen)
			{
				App.LoadMainMenu(DR_Menu.MenuScreen.Progress, null, false);
			}
		}
	}

	/// <summary>
	/// Moves the single highlight image over the widget and restarts its timer and frame count.
	/// Nothing happens when the item layer has no highlight image.
	/// </summary>
	private void ShowBuyEffect(Widget widget)
	{
		if (widget && !(this.m_buyEffect == null))
		{
			this.m_buyEffect.SetRect(widget.GetRect());
			this.m_buyEffect.visible = true;
			this.m_buyEffectTime = this._BuyEffectTime;
			this.m_buyEffectFrame = 0;
		}
	}

	/// <summary>
	/// Last and None show nothing.
	/// </summary>
	private void ShowTab(Screen_Shop.Tab tab)
	{
		switch (tab)
		{
		case Screen_Shop.Tab.Weapons:
			this.ShowWeapons();
			break;
		case Screen_Shop.Tab.Inventory:
			this.ShowInventory();
			break;
		case Screen_Shop.Tab.Suits:
			this.ShowSuits();
			break;
		case Screen_Shop.Tab.Fun:
			this.ShowFun();
			break;
		case Screen_Shop.Tab.Bank:
			this.ShowBank();
			break;
		}
	}

	private void ShowWeapons()
	{
		// The scroll offset is kept only when the tab is re-shown while already current, as after
		// a purchase. Switching tabs starts at the first item. The other Show* methods work the
		// same way.
		bool keepPos = this.m_currentTab == Screen_Shop.Tab.Weapons;
		this.m_currentTab = Screen_Shop.Tab.Weapons;
		this.SelectTab(this.m_currentTab);
		this.RecreateItems(keepPos);
	}

	private void ShowInventory()
	{
		bool keepPos = this.m_currentTab == Screen_Shop.Tab.Inventory;
		this.m_currentTab = Screen_Shop.Tab.Inventory;
		this.SelectTab(this.m_currentTab);
		this.RecreateItems(keepPos);
	}

	private void ShowSuits()
	{
		bool keepPos = this.m_currentTab == Screen_Shop.Tab.Suits;
		this.m_currentTab = Screen_Shop.Tab.Suits;
		this.SelectTab(this.m_currentTab);
		this.RecreateItems(keepPos);
	}

	private void ShowFun()
	{
		bool keepPos = this.m_currentTab == Screen_Shop.Tab.Fun;
		this.m_currentTab = Screen_Shop.Tab.Fun;
		this.SelectTab(this.m_currentTab);
		this.RecreateItems(keepPos);
	}

	/// <summary>
	/// Also requests the store product list if it is missing. If the list is still missing right
	/// after the request, a wait window opens, and ManualUpdate redraws the tab once the list
	/// arrives.
	/// </summary>
	private void ShowBank()
	{
		bool keepPos = this.m_currentTab == Screen_Shop.Tab.Bank;
		this.m_currentTab = Screen_Shop.Tab.Bank;
		this.SelectTab(this.m_currentTab);
		this.RecreateItems(keepPos);
		if (!App.InApp.hasProductList)
		{
			App.InApp.RequestProducts();
		}
		if (!App.InApp.hasProductList)
		{
			this.CreateLoadingWindow(Screen_Shop.LoadingWaitFor.ProductList);
		}
	}

	/// <summary>
	/// Relies on m_tabs being in enum order. An empty list, as in bank-only mode, selects nothing,
	/// and None or Last clear every tab.
	/// </summary>
	private void SelectTab(Screen_Shop.Tab index)
	{
		for (int i = 0; i < this.m_tabs.Count; i++)
		{
			this.m_tabs[i].SetSelected(i == (int)index);
		}
	}

	/// <summary>
	/// Destroys the item widgets, reports the old layer's scroll offset through x and y (0,0
	/// without a scroller), and replaces the layer with a fresh one that holds a hidden buy
	/// highlight at order 1000. Returns whether a new layer exists. Without createLayer, the old
	/// layer is left in place and false is returned.
	/// </summary>
	private bool RecreateItemLayer(out int x, out int y)
	{
		x = 0;
		y = 0;
		this.DestroyShopItems();
		bool result;
		if (this.m_createLayer == null)
		{
			result = false;
		}
		else
		{
			if (this.m_itemLayer != null && this.m_itemLayer.scroller != null)
			{
				this.m_itemLayer.scroller.GetXY(out x, out y);
			}
			if (this.m_itemLayer != null && this.m_destroyLayer != null)
			{
				// The highlight image belonged to the old layer, so the reference is dropped along
				// with it.
				this.m_buyEffect = null;
				this.m_destroyLayer(this.m_itemLayer.name);
				this.m_itemLayer = null;
			}
			this.m_itemLayer = this.m_createLayer("shop_screen_weapons", Renderer2D.RenderLayer.Layer1);
			if (this.m_itemLayer != null)
			{
				ui.Image.InspectorParams2 inspectorParams = new ui.Image.InspectorParams2();
				inspectorParams._Image = this._BuyEffect;
				inspectorParams._Position._X = 0;
				inspectorParams._Position._Y = 0;
				inspectorParams._Position._HAlign = ui.HAlign.Left;
				inspectorParams._Position._HAlign = ui.HAlign.Right;
				inspectorParams._Position._Scale = ui.SizeScale.Default;
				inspectorParams._Position._Order = 1000;
				this.m_buyEffect = this.m_itemLayer.CreateImage(inspectorParams);
				if (this.m_buyEffect != null)
				{
					this.m_buyEffect.visible = false;
				}
			}
			result = (this.m_itemLayer != null);
		}
		return result;
	}

	/// <summary>
	/// Does nothing when the item layer could not be created. x and y restore the offset and
	/// scrollStep sets the distance of one page.
	/// </summary>
	private void RecreateItemLayerScroller(Rect rect, Rect itemsRect, float scrollStep, int x, int y)
	{
		if (!(this.m_itemLayer == null))
		{
			this.m_itemLayer.SetScroller(rect, itemsRect, 0.4f);
			this.m_itemLayer.scroller.SetXY(x, y);
			this.m_itemLayer.scroller.SetScrollStep(scrollStep);
		}
	}

	/// <summary>
	/// Rebuilds the current tab's widgets from left to right, three per 1024-wide reference. Tab
	/// rules decide which shop items appear, then the scroller is recreated with one page per item.
	/// </summary>
	private void RecreateItems(bool keepPos)
	{
		this.m_currentDotsPage = -1;
		int x = 0;
		int y = 0;
		bool hasLayer = this.RecreateItemLayer(out x, out y);
		if (hasLayer && this._ShopItemWidget)
		{
			ui.InspectorPos inspectorPos = new ui.InspectorPos();
			inspectorPos._HAlign = ui.HAlign.Left;
			inspectorPos._VAlign = ui.VAlign.Top;
			inspectorPos._Scale = ui.SizeScale.Default;
			inspectorPos._Order = 0;
			inspectorPos._Y = 0;
			// Equal gaps around three widgets. With a width of 300, spacing is (1024−900)/3 ≈
			// 41.33, the first widget sits at 20.67, rounded to 21, and the next at 20.67+341.33 =
			// 362.
			float spacing = (float)(1024 - this._ShopItemWidget._Width * 3) / 3f;
			float posX = spacing / 2f;
			inspectorPos._X = Mathf.RoundToInt(posX);
			Rect itemRect = ui.UI.CalcRect(new Rect(0f, 0f, (float)this._ShopItemWidget._Width, (float)this._ShopItemWidget._Height), inspectorPos._HAlign, inspectorPos._VAlign, inspectorPos._Scale);
			// Height comes from the widget. The width is set once the items are counted.
			Rect scrollerRect = new Rect(0f, 0f, 0f, itemRect.height);
			int itemCount = 0;
			bool isInventory = this.m_currentTab == Screen_Shop.Tab.Inventory;
			bool isSuits = this.m_currentTab == Screen_Shop.Tab.Suits;
			bool isWeapons = this.m_currentTab == Screen_Shop.Tab.Weapons;
			bool isFun = this.m_currentTab == Screen_Shop.Tab.Fun;
			bool isBank = this.m_currentTab == Screen_Shop.Tab.Bank;
			if (this._ShopItemWidget && dri.App.globalParams._ShopItems != null)
			{
				SpecialOfferShopItem offer = null;
				// Weapons and suits show one rotating special offer. The stored index advances by
				// one whenever DR_STAT.totalDays differs from the saved day, and suits start three
				// further on. The first offer from there that is not already bought is chosen.
				// Example: 5 offers with index 6 on a new day gives 7, or 10 on suits; 10 mod 5 =
				// 0, so offers[0] is tried first. If every offer is bought, none is shown.
				if (isWeapons || isSuits)
				{
					dr.PlayerPreferences.Prefs prefs = dri.App.prefs.GetPrefs("shop");
					List<SpecialOfferShopItem> offers = new List<SpecialOfferShopItem>();
					foreach (dr.ShopItemBase item in dri.App.globalParams._ShopItems)
					{
						SpecialOfferShopItem candidate = item as SpecialOfferShopItem;
						if (candidate && !candidate.hidden)
						{
							offers.Add(candidate);
						}
					}
					if (offers.Count > 0)
					{
						int lastOfferDay = prefs.GetInt(new string[]
						{
							"lastOfferDay"
						});
						int offerIndex = prefs.GetInt(new string[]
						{
							"lastOfferIndex"
						});
						if (lastOfferDay != DR_STAT.totalDays)
						{
							offerIndex++;
							prefs.SetInt(DR_STAT.totalDays, new string[]
							{
								"lastOfferDay"
							});
							prefs.SetInt(offerIndex, new string[]
							{
								"lastOfferIndex"
							});
						}
						if (isSuits)
						{
							offerIndex += 3;
						}
						int count = offers.Count;
						for (int i = 0; i < count; i++)
						{
							offerIndex %= count;
							SpecialOfferShopItem candidateOffer = offers[offerIndex];
							if (!dri.App.account.IsNonConsumableBought(candidateOffer.productID))
							{
								offer = candidateOffer;
								break;
							}
							offerIndex++;
						}
					}
				}
				else if (isBank)
				{
					foreach (dr.ShopItemBase bankItem in dri.App.globalParams._ShopItems)
					{
						SpecialOfferShopItem bankOffer = bankItem as SpecialOfferShopItem;
						if (bankOffer && !bankOffer.hidden)
						{
							for (int j = 0; j < bankItem.itemCount; j++)
							{
								dr.UID itemUID = bankItem.GetItemUID(j);
								if (dr.ShopHelpers.GetType(itemUID) == dr.ShopHelpers.ItemType.SpecialItem)
								{
									offer = bankOffer;
									break;
								}
							}
							if (offer)
							{
								break;
							}
						}
					}
				}
				bool hasBoughtAnyProduct = dri.App.account.hasBoughtAnyProduct;
				List<dr.UID> addedUIDs = new List<dr.UID>();
				foreach (dr.ShopItemBase shopItem in dri.App.globalParams._ShopItems)
				{
					if (shopItem)
					{
						dr.UID uid = null;
						// The bank drops nonPaidOnly items once anything has been bought, and
						// drops bought non-consumables. Video items need rewarded-video support.
						// Other items must be in-app and be either the chosen offer (never in
						// bank-only mode), a single SpecialItem the player lacks, or a money pack
						// with nonzero cash or coins.
						if (isBank)
						{
							if (shopItem.nonPaidOnly && hasBoughtAnyProduct)
							{
								continue;
							}
							if (shopItem.nonConsumable && dri.App.account.IsNonConsumableBought(shopItem.productID))
							{
								continue;
							}
							if (shopItem is AdColonyShopItem && !pellavel.ads.AdManager.isRewardedVideoSupported)
							{
								continue;
							}
							if (!(shopItem is AdColonyShopItem))
							{
								if (!shopItem.inApp)
								{
									continue;
								}
								SpecialOfferShopItem itemOffer = shopItem as SpecialOfferShopItem;
								if (itemOffer)
								{
									if (itemOffer != offer || (this.m_params != null && this.m_params.onlyBank))
									{
										continue;
									}
								}
								else if (shopItem.itemCount != 0)
								{
									if (shopItem.itemCount != 1)
									{
										continue;
									}
									if (dr.ShopHelpers.GetType(shopItem.GetItemUID(0)) != dr.ShopHelpers.ItemType.SpecialItem || dri.App.account.HasSpecialItem(shopItem.GetItemUID(0)))
									{
										continue;
									}
								}
								else if (shopItem.money.cash == 0 && shopItem.money.coins == 0)
								{
									continue;
								}
							}
						}
						else
						{
							// On other tabs, bundles appear only when they are the chosen offer.
							// Single items are then filtered by ownership and type.
							if (!dr.ShopHelpers.IsSingleItem(shopItem))
							{
								if (!offer)
								{
									continue;
								}
								SpecialOfferShopItem itemOffer = shopItem as SpecialOfferShopItem;
								if (itemOffer != offer)
								{
									continue;
								}
							}
							else
							{
								uid = shopItem.GetItemUID(0);
								// Duplicate UIDs are skipped only on the weapons, suits and fun
								// tabs, because only those add to addedUIDs. The inventory can
								// list several products for the same consumable.
								if (addedUIDs.Contains(uid))
								{
									continue;
								}
								// Hidden single items appear only when owned: weapons on the
								// weapons tab, upgrades on inventory, suits on suits, fun items on
								// fun.
								if (shopItem.hidden)
								{
									if (this.m_currentTab != Screen_Shop.Tab.Weapons)
									{
										if (this.m_currentTab != Screen_Shop.Tab.Inventory)
										{
											if (this.m_currentTab != Screen_Shop.Tab.Suits)
											{
												if (this.m_currentTab != Screen_Shop.Tab.Fun)
												{
													continue;
												}
												if (!dri.App.account.HasFunItem(uid))
												{
													continue;
												}
											}
											else if (!dri.App.account.HasSuit(uid))
											{
												continue;
											}
										}
										else if (!dri.App.account.HasWeaponUpgrade(uid))
										{
											continue;
										}
									}
									else if (!dri.App.account.HasWeapon(uid))
									{
										continue;
									}
								}
								// Backpacks, batteries, grenades, medkits, ammo, weapon upgrades
								// and bracelet fun items go to inventory. Suits go to suits, other
								// fun items to fun, and weapons to weapons. Any other type is not
								// shown.
								dr.ShopHelpers.ItemType type = dr.ShopHelpers.GetType(uid);
								if (type != dr.ShopHelpers.ItemType.Backpack)
								{
									if (type != dr.ShopHelpers.ItemType.Battery)
									{
										if (type != dr.ShopHelpers.ItemType.Grenade)
										{
											if (type != dr.ShopHelpers.ItemType.Medkit)
											{
												if (type != dr.ShopHelpers.ItemType.Ammo)
												{
													if (type != dr.ShopHelpers.ItemType.WeaponUpgrade)
													{
														if (type != dr.ShopHelpers.ItemType.Suit)
														{
															if (type != dr.ShopHelpers.ItemType.FunItem)
															{
																if (type != dr.ShopHelpers.ItemType.Weapon)
																{
																	continue;
																}
																if (!isWeapons)
																{
																	continue;
																}
															}
															else
															{
																dr.FunItem funItemByUID = DR_APP.globalParams.GetFunItemByUID(uid);
																if (funItemByUID && funItemByUID._Type == dr.FunItem.Type.Bracelets)
																{
																	if (!isInventory)
																	{
																		continue;
																	}
																}
																else
																{
																	if (!isFun)
																	{
																		continue;
																	}
																}
															}
														}
														else if (!isSuits)
														{
															continue;
														}
													}
													else if (!isInventory)
													{
														continue;
													}
												}
												else if (!isInventory)
												{
													continue;
												}
											}
											else if (!isInventory)
											{
												continue;
											}
										}
										else if (!isInventory)
										{
											continue;
										}
									}
									else if (!isInventory)
									{
										continue;
									}
								}
								else if (!isInventory)
								{
									continue;
								}
								if (isWeapons || isSuits || isFun)
								{
									addedUIDs.Add(uid);
								}
							}
						}
						// Each created widget moves x by one width plus one gap. uid stays null
						// for bank and bundle items, keeping m_itemUIDs aligned with the widgets.
						Widget_Shop_Item itemWidget = this.InstantiateGui<Widget_Shop_Item>(this._ShopItemWidget);
						if (itemWidget)
						{
							itemWidget.Init(shopItem, Widget_Shop_Item.ViewType.Shop, inspectorPos, scrollerRect, this.m_itemLayer);
							this.m_shopItemWidgets.Add(itemWidget);
							this.m_itemUIDs.Add(uid);
							posX += (float)this._ShopItemWidget._Width + spacing;
							inspectorPos._X = Mathf.RoundToInt(posX);
							itemCount++;
						}
					}
				}
			}
			// Content width is one third of the screen per item, matching the one-item page step.
			// For example, 7 items on a 1920-wide screen give 7×640 = 4480.
			scrollerRect.width = (float)Mathf.RoundToInt((float)(itemCount * (ui.UI.screenWidth / 3)));
			Rect visibleRect = new Rect(0f, ui.UI.CalcRect(this._ItemsRect).y, (float)ui.UI.screenWidth, scrollerRect.height);
			// keepPos restores the old layer's offset. Otherwise the list starts at the left.
			if (!keepPos)
			{
				x = (y = 0);
			}
			this.RecreateItemLayerScroller(scrollerRect, visibleRect, (float)ui.UI.screenWidth / 3f, x, y);
		}
	}

	/// <summary>
	/// Clears both aligned lists together after destroying the widgets' GameObjects.
	/// </summary>
	private void DestroyShopItems()
	{
		foreach (Widget widget in this.m_shopItemWidgets)
		{
			if (widget)
			{
				UnityEngine.Object.DestroyObject(widget.gameObject);
			}
		}
		this.m_shopItemWidgets.Clear();
		this.m_itemUIDs.Clear();
	}

	private void RecreateWeaponUpgradeWindow(dr.ShopItemBase weapon)
	{
		// The current custom window is closed first, so a null weapon only closes it. If the
		// account's last finished upgrade is for this weapon, the window plays its effect and the
		// record is cleared, so the effect shows once.
		this.DestroyCustomWindow();
		if (weapon && this._WeaponUpgradeWindow)
		{
			Window_WeaponUpgrade window_WeaponUpgrade = this.InstantiateGui<Window_WeaponUpgrade>(this._WeaponUpgradeWindow);
			if (window_WeaponUpgrade)
			{
				window_WeaponUpgrade.Init(weapon, this.m_createLayer, this.m_destroyLayer);
				if (dri.App.account.lastFinishedWeaponUpgrade != null && dri.App.account.lastFinishedWeaponUpgrade.weaponUID == weapon.GetItemUID(0))
				{
					window_WeaponUpgrade.ShowUpgradeEffect();
					dri.App.account.ClearLastFinishedWeaponUpgrade();
				}
				this.SetCustomWindow(window_WeaponUpgrade);
			}
		}
	}

	private void CreateBackpackWindow()
	{
		// Replaces any open custom window with a new backpack window.
		this.DestroyCustomWindow();
		if (this._BackpackWindow)
		{
			Window_Backpack window_Backpack = this.InstantiateGui<Window_Backpack>(this._BackpackWindow);
			if (window_Backpack)
			{
				window_Backpack.Init(null, null, this.m_createLayer, this.m_destroyLayer);
				window_Backpack.SetOnShot();
				this.SetCustomWindow(window_Backpack);
			}
		}
	}

	/// <summary>
	/// Records the pending purchase for the store result handler and opens a Purchase wait. If a
	/// wait window already exists, CreateLoadingWindow keeps the existing wait reason.
	/// </summary>
	private void WaitForPurchase(dr.ShopItemBase product, Widget widget)
	{
		if (product)
		{
			Screen_Shop.PendingPurchase item = new Screen_Shop.PendingPurchase
			{
				product = product,
				widget = widget
			};
			this.m_pendingPurchases.Add(item);
			this.CreateLoadingWindow(Screen_Shop.LoadingWaitFor.Purchase);
		}
	}

	private void CreateLoadingWindow(Screen_Shop.LoadingWaitFor waitFor)
	{
		// Only the first wait request while no wait window is open sets the reason.
		if (!this.waitWindowPresent)
		{
			this.CreateWaitWindow();
			this.m_loadingWaitFor = waitFor;
		}
	}

	/// <summary>
	/// Resetting to None lets ShowRewardedVideo run again and stops ManualUpdate from acting on an
	/// old wait reason.
	/// </summary>
	protected override void DestroyWaitWindow()
	{
		base.DestroyWaitWindow();
		this.m_loadingWaitFor = Screen_Shop.LoadingWaitFor.None;
	}

	/// <summary>
	/// Draws one dot per item, with three highlighted dots for the items on screen starting at the
	/// scroller's page. It redraws only when the page changes and lies in 0..count−3, which also
	/// requires at least three items. Dots are created on m_layer as needed and kept.
	/// </summary>
	private void UpdateDots()
	{
		if (this._Dot && this._DotVisible && this.m_itemLayer != null && this.m_itemLayer.scroller != null)
		{
			int currentPage = this.m_itemLayer.scroller.currentPage;
			if (currentPage != this.m_currentDotsPage && currentPage >= 0 && currentPage <= this.m_shopItemWidgets.Count - 3)
			{
				while (this.m_dotsVisible.Count < 3)
				{
					ui.Image.InspectorParams2 inspectorParams = new ui.Image.InspectorParams2();
					inspectorParams._Image = this._DotVisible;
					inspectorParams._Position = this._DotPos;
					ui.Image visibleDot = this.m_layer.CreateImage(inspectorParams);
					if (visibleDot == null)
					{
						return;
					}
					this.m_dotsVisible.Add(visibleDot);
				}
				int count = this.m_shopItemWidgets.Count;
				// Grows the plain dot pool until it holds at least count + 3 images.
				while (count > this.m_dots.Count - 3)
				{
					ui.Image.InspectorParams2 dotParams = new ui.Image.InspectorParams2();
					dotParams._Image = this._Dot;
					dotParams._Position = this._DotPos;
					ui.Image dot = this.m_layer.CreateImage(dotParams);
					if (dot == null)
					{
						return;
					}
					this.m_dots.Add(dot);
				}
				int width = this._Dot._Width;
				ui.InspectorPos inspectorPos = this._DotPos.Clone();
				// Centres count dots with gaps in the 1024 reference. For example, 10 dots of
				// width 20 with step 8 start at (1024−200−72)/2 = 376.
				inspectorPos._X = (1024 - width * count - this._DotStep * (count - 1)) / 2;
				for (int i = 0; i < count; i++)
				{
					ui.Image dotImage;
					// Items from currentPage to currentPage+2 use highlighted dots. Plain dots
					// after that run are shifted down by 3. Example with count 6 and page 2: items
					// 0 and 1 use plain dots 0 and 1, items 2–4 use highlighted 0–2, and item 5
					// uses plain dot 2.
					if (i >= currentPage && i < currentPage + 3)
					{
						dotImage = this.m_dotsVisible[i - currentPage];
					}
					else
					{
						dotImage = this.m_dots[(i >= currentPage) ? (i - 3) : i];
					}
					Rect rect = ui.UI.CalcRect(new ui.InspectorRect(inspectorPos, this._Dot._Width, this._Dot._Height));
					dotImage.SetRect(rect);
					dotImage.visible = true;
					inspectorPos._X += width + this._DotStep;
				}
				for (int j = count; j < this.m_dotsVisible.Count; j++)
				{
					this.m_dotsVisible[j].visible = false;
				}
				// Plain dots from count−3 upward are not used at this item count, so they are
				// hidden.
				for (int k = count - 3; k < this.m_dots.Count; k++)
				{
					this.m_dots[k].visible = false;
				}
				// Remembering the page stops the layout from running again until the page changes
				// or RecreateItems resets it.
				this.m_currentDotsPage = currentPage;
			}
		}
	}

	/// <summary>
	/// Returns the item's index in the current tab, which is also its scroll page since the
	/// scroller steps one item per page. Gives -1 for a falsy UID or one not listed.
	/// </summary>
	private int GetItemIndex(dr.UID uid)
	{
		int result;
		if (!uid)
		{
			result = -1;
		}
		else
		{
			result = this.m_itemUIDs.IndexOf(uid);
		}
		return result;
	}

	/// <summary>
	/// On a shortfall, shows a dialog whose button fires show_bank.
	/// </summary>
	private bool CheckMoney(dr.Money m)
	{
		bool result;
		if (dri.App.account.money.Enough(m))
		{
			result = true;
		}
		else
		{
			this.CreateOkDialog("YOU DO NOT HAVE ENOUGH MONEY.", "YOU NEED TO GET SOME", new ui.Event("show_bank", null));
			result = false;
		}
		return result;
	}

	private bool CheckInternetConnection()
	{
		return true;
	}

	/// <summary>
	/// Acts only on valid in-app items. When in-app purchase is unavailable, a dialog says so.
	/// Otherwise any dialog is closed and, if the store accepts the request, the screen waits for
	/// the result.
	/// </summary>
	private void PurchaseProduct(Screen_Shop.ItemToBuy itb)
	{
		if (itb != null && itb.shopItem && itb.shopItem.valid && itb.shopItem.inApp)
		{
			if (!App.InApp.isInAppPurchaseAvailable)
			{
				this.CreateInAppDisabledDialog();
			}
			else
			{
				this.DestroyDialog();
				if (App.InApp.BuyProduct(itb.shopItem.inApp_productID))
				{
					this.WaitForPurchase(itb.shopItem, itb.widget);
				}
			}
		}
	}

	/// <summary>
	/// Ignored while any wait is active. When a video starts, a Video wait opens until playback
	/// ends, and ManualUpdate pays the coins once the ad manager reports them.
	/// </summary>
	private void ShowRewardedVideo()
	{
		if (this.m_loadingWaitFor == Screen_Shop.LoadingWaitFor.None)
		{
			if (!pellavel.ads.AdManager.IsVideoAvailable(pellavel.ads.VideoReward.Coins))
			{
				this.CreateOkDialog("There are no videos available right now.", "Please check back again soon.");
			}
			else if (pellavel.ads.AdManager.ShowRewardedVideo(pellavel.ads.VideoReward.Coins))
			{
				this.CreateLoadingWindow(Screen_Shop.LoadingWaitFor.Video);
			}
		}
	}
}
