/*
 * Shows the backpack on its own window layer, with the slot widgets on a second layer that is
 * rebuilt from scratch by CreateSlots whenever a slot is opened, unlocked or revealed after a
 * delay. Init builds the fixed content and stores which slots are open and the run's items, then
 * creates the slots. Items are handed out in order to unlocked slots only. SetOnShot and
 * SetShopReturnScreen only change what happens when an unlock fails for lack of money, so they
 * must be called before the player taps.
 */
using System.Collections.Generic;
using UnityEngine;
using ui;
using dr;
using Event = ui.Event;
using Screen = ui.Screen;

//----------------------------------------------------------------------------------------------------
// backpack window (results, rank, shop): one slot widget per backpack slot; the random items of the
// last run lie closed in the unlocked slots and open on a tap; a locked slot can be unlocked for money
//----------------------------------------------------------------------------------------------------
public class Window_Backpack : Window
{
	public Image.InspectorParams2 _Background;
	public TextButton.InspectorParams2 _ButtonContinue;
	public Widget_BackpackSlot _SlotWidget;
	public InspectorPos[] _SlotPos;						// one per GlobalParams._Backpack slot
	public DRStyle_Image _ClosedItemImage;				// item not opened yet
	public AudioClip _OpenSound;
	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;

	bool[] m_openSlots;
	ShopItemBase[] m_items;
	bool m_onShop;
	DR_Menu.MenuScreen m_shopReturnScreen = DR_Menu.MenuScreen.None;
	object m_shopReturnParams;
	int m_openingSlot = -1;
	float m_openingDelay;
	List<Widget_BackpackSlot> m_slots = new List<Widget_BackpackSlot>();
	Layer m_layer;
	Layer m_slotLayer;

	//----------------------------------------------------------------------------------------------------
	public override void CloseWindow()
	{
		// Same event as the Continue button, so closing and continuing take one path for whoever
		// listens on the layer.
		m_layer.FireEvent(new Event("continue_backpackWindow"));
	}

	//----------------------------------------------------------------------------------------------------
	public void Init(bool[] openSlots, ShopItemBase[] items, Screen.CreateLayer createLayer, Screen.DestroyLayer destroyLayer)
	{
		if (createLayer == null)
			return;

		InitWindow(createLayer, destroyLayer);
		m_layer = createLayer("backpack_window", Renderer2D.RenderLayer.Layer2);
		if (m_layer == null)
			return;

		m_layer.opaque = true;

		CreateImage(_Background, m_layer);
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);

		CreateButton(_ButtonContinue, new Event("continue_backpackWindow"), m_layer);

		// CreateSlots indexes this array by slot, so a caller's array needs one entry per
		// GlobalParams._Backpack slot. Only the reference is stored, so opening a slot also writes
		// into the caller's array.
		m_openSlots = (openSlots != null) ? openSlots : new bool[dri.App.globalParams._Backpack.Length];
		// Items are not indexed by slot: CreateSlots gives them, in order, to the unlocked slots.
		m_items = items;

		CreateSlots();
	}

	//----------------------------------------------------------------------------------------------------
	// opened from the shop: not enough money shows the shop's dialogs instead of going to the bank
	public void SetOnShot()
	{
		m_onShop = true;
	}

	//----------------------------------------------------------------------------------------------------
	// the screen the bank goes back to when a slot costs more than the player has
	public void SetShopReturnScreen(DR_Menu.MenuScreen screen, object screenParams)
	{
		m_shopReturnScreen = screen;
		m_shopReturnParams = screenParams;
	}

	//----------------------------------------------------------------------------------------------------
	// a slot unlocked by a new rank: shown locked, it opens after the delay
	public void ShowSlotOpening(int slot, float delay)
	{
		// While the delay runs, CreateSlots draws this slot as locked. ManualUpdate then clears it
		// and rebuilds.
		m_openingSlot = slot;
		m_openingDelay = delay;

		CreateSlots();
	}

	//----------------------------------------------------------------------------------------------------
	public override void ManualDestroy()
	{
		// The slot widgets live on their own layer, which DestroySlots removes before the window
		// layer goes.
		DestroySlots();

		if (m_destroyLayer != null && m_layer != null)
		{
			m_destroyLayer(m_layer.name);
			m_layer = null;
		}

		base.ManualDestroy();
	}

	//----------------------------------------------------------------------------------------------------
	public override void OnEvent(Event e)
	{
		switch (e.name)
		{
			case "openSlot_backpackWindow":
				if (e.param is int)
				{
					int slot = (int)e.param;
					// The range check guards against bad params. The open check makes a repeated
					// tap neither replay the sound nor rebuild.
					if (slot >= 0 && slot < m_openSlots.Length && !m_openSlots[slot])
					{
						m_openSlots[slot] = true;
						UI.PlaySound(_OpenSound);
						CreateSlots();
					}
				}
				break;

			case "unlockSlot_backpackWindow":
				if (e.param is int)
				{
					int slot = (int)e.param;
					// On success the account is saved and the slots are rebuilt, so the slot shows
					// unlocked and can take an item.
					if (dri.App.account.UnlockBackpackSlot(slot))
					{
						dri.App.account.Save();
						UI.PlaySound(_OpenSound);
						CreateSlots();
						break;
					}

					Money cost = dri.App.account.UnlockBackpackSlotCost(slot);
					// Past this line only one failure is left: the slot can be unlocked, but the
					// money is short.
					if (!dri.App.account.CanUnlockBackpackSlot(slot) || dri.App.account.money.Enough(cost))
						break;

					if (m_onShop)
					{
						// Any cash in the cost picks the cash dialog. Only a coins-only cost, such
						// as cash 0 and coins 500, shows the coins dialog.
						if (cost.cash > 0)
							CreateNoEnoughCashDialog();
						else
							CreateNoEnoughCoinsDialog();
					}
					else
					{
						// go to the bank, it comes back to the screen that opened the window
						Screen_Shop.Params shopParams = new Screen_Shop.Params();
						shopParams.onlyBank = true;
						shopParams.tab = Screen_Shop.Tab.Bank;
						// Stays None unless SetShopReturnScreen was called.
						shopParams.menuScreen = m_shopReturnScreen;
						shopParams.screenParams = m_shopReturnParams;
						m_layer.FireEvent(new Event("screen_shop", shopParams));
					}
				}
				break;

			default:
				base.OnEvent(e);
				break;
		}
	}

	//----------------------------------------------------------------------------------------------------
	public override void ManualUpdate()
	{
		base.ManualUpdate();

		if (m_openingSlot < 0)
			return;

		// Counts down by real frame time. For example, a delay of 0.5 with frames of 0.2 gives
		// 0.3, 0.1, then -0.1, so the slot opens on the third frame.
		m_openingDelay -= dri.App.realDeltaTime;
		if (m_openingDelay > 0.0f)
			return;

		m_openingSlot = -1;
		UI.PlaySound(_OpenSound);
		CreateSlots();
	}

	//----------------------------------------------------------------------------------------------------
	void CreateSlots()
	{
		// Removing the old widgets and layer first keeps a rebuild from stacking a second set of
		// slots.
		DestroySlots();

		if (m_createLayer == null || !_SlotWidget)
			return;

		m_slotLayer = m_createLayer("backpack_window_slots", Renderer2D.RenderLayer.Layer2);
		if (m_slotLayer == null)
			return;
		m_slotLayer.SetOrder(1);

		int itemIndex = 0;
		// Slots beyond _SlotPos are not shown.
		for (int i = 0; i < dri.App.globalParams._Backpack.Length && i < _SlotPos.Length; ++i)
		{
			bool locked = !dri.App.account.IsBackpackSlotUnloked(i) || i == m_openingSlot;

			ShopItemBase item = null;
			// itemIndex only advances on unlocked slots. With slots 0, 1 and 3 unlocked and items
			// A, B, C: slot 0 gets A, slot 1 gets B and slot 3 gets C.
			if (!locked && m_items != null && itemIndex < m_items.Length)
				item = m_items[itemIndex++];

			dr.ui.Style_Image image = null;
			Money money = null;
			Event touchEvent = null;
			// An unlocked slot without an item gets no image, price or touch event. A closed item
			// shows _ClosedItemImage and opens on a tap.
			if (item)
			{
				if (m_openSlots[i])
				{
					image = item.shopIcon;
					money = item.money;
				}
				else
				{
					image = _ClosedItemImage;
					touchEvent = new Event("openSlot_backpackWindow", i);
				}
			}

			Widget_BackpackSlot widget = InstantiateGui<Widget_BackpackSlot>(_SlotWidget);
			if (!widget)
				continue;

			// Every slot carries the unlock event. The account decides in OnEvent whether
			// unlocking applies.
			widget.Init(i, locked, image, money, touchEvent, new Event("unlockSlot_backpackWindow", i),
				_SlotPos[i], m_windowRect, m_slotLayer);
			m_slots.Add(widget);
		}
	}

	//----------------------------------------------------------------------------------------------------
	void DestroySlots()
	{
		foreach (Widget_BackpackSlot widget in m_slots)
		{
			if (widget)
				Destroy(widget.gameObject);
		}
		m_slots.Clear();

		if (m_destroyLayer != null && m_slotLayer != null)
		{
			m_destroyLayer(m_slotLayer.name);
			m_slotLayer = null;
		}
	}
}
