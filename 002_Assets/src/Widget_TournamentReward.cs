/*
 * Shows one prize row: its money, the range of places it covers, and the shop icon of any prize
 * item. Cash wins over coins, so a prize with both shows only the cash, and each icon type has its
 * own position.
 */
using UnityEngine;
using dr;
using static dr.Multiplayer;
using dri;

public class Widget_TournamentReward : Widget
{
	////////////////////////////
	// Prefab parameters
	////////////////////////////
	
	public ui.InspectorPos _WeaponIconPos = new ui.InspectorPos();
	public ui.InspectorPos _SuitIconPos = new ui.InspectorPos();
	public ui.InspectorPos _FunItemIconPos = new ui.InspectorPos();

	public ui.MoneyControl.InspectorParams _Cash = new ui.MoneyControl.InspectorParams();
	public ui.Image.InspectorParams2 _CashImage = new ui.Image.InspectorParams2();
	public ui.MoneyControl.InspectorParams _Coins = new ui.MoneyControl.InspectorParams();
	public ui.Image.InspectorParams2 _CoinsImage = new ui.Image.InspectorParams2();

	public ui.StaticText.InspectorParams _Place = new ui.StaticText.InspectorParams();

	public UI_ImageGroup[] _ImageGroups = null;
	public ui.StaticText.InspectorParams[] _Texts = null;
	
	////////////////////////////
	// Private data
	////////////////////////////
	
	ui.RectHelper m_widgetRect = null;
	
	////////////////////////////
	// Class functions
	////////////////////////////	

	public void Init(Prize prize, ui.InspectorPos placement, UnityEngine.Rect relative, ui.Layer layer)
	{
		// Without a layer or prize nothing is created.
		if (layer == null || prize == null)
			return;
		
		m_widgetRect = new ui.RectHelper();
		m_widgetRect.Init(placement, _Width, _Height, relative);

		Money money = prize.money;
		if (money.cash > 0)
		{
			m_widgetRect.CreateMoney(money.cash, _Cash, layer);
			m_widgetRect.CreateImage(_CashImage, layer);
		}
		else if (money.coins > 0)
		{
			m_widgetRect.CreateMoney(money.coins, _Coins, layer);
			m_widgetRect.CreateImage(_CoinsImage, layer);
		}
		
		// Written as toPlace then fromPlace; toPlace 4 and fromPlace 10 give '4-10'.
		_Place._Text = prize.toPlace.ToString() + "-" + prize.fromPlace;
		m_widgetRect.CreateText(_Place, layer);
		
		string itemUID = prize.itemID;
		if (!string.IsNullOrEmpty(itemUID))
		{
			// Looked up by string ID, and the icon is drawn only when the item and its shopIcon
			// both exist.
			ShopItemBase item = App.globalParams.GetShopItemByID(prize.itemID);
			if (item && item.shopIcon)
			{
                // Types other than suit, weapon and fun item get no icon.
                switch (ShopHelpers.GetType(item))
				{
				case ShopHelpers.ItemType.Suit:
					m_widgetRect.CreateImage(item.shopIcon, _SuitIconPos, layer);
					break;
				case ShopHelpers.ItemType.Weapon:
					m_widgetRect.CreateImage(item.shopIcon, _WeaponIconPos, layer);
					break;
				case ShopHelpers.ItemType.FunItem:
					m_widgetRect.CreateImage(item.shopIcon, _FunItemIconPos, layer);
					break;
				}
			}
		}
		
		// Prefab image groups and texts are created after the prize parts.
		m_widgetRect.CreateImageGroups(_ImageGroups, layer);
		
		m_widgetRect.CreateTexts(_Texts, layer);
	}
}
