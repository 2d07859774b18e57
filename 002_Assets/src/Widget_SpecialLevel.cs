/*
 * Draws a card for a level: background and title images, the shop icons of any weapon, suit or
 * item the level overrides, and the level name. Each override is resolved through its prefab UID
 * to a shop item. Its icon is drawn only when both the override and that item exist.
 */
using UnityEngine;
using dr;
using dri;

public class Widget_SpecialLevel : Widget
{
	////////////////////////////
	// Prefab parameters
	////////////////////////////
	
	public ui.Image.InspectorParams2 _Background = new ui.Image.InspectorParams2();
	public ui.Image.InspectorParams2 _Title = new ui.Image.InspectorParams2();
	public ui.InspectorPos _WeaponPos = new ui.InspectorPos();
	public ui.InspectorPos _SuitPos = new ui.InspectorPos();
	public ui.InspectorPos _ItemPos = new ui.InspectorPos();
	public ui.InspectorPos _LevelImage = new ui.InspectorPos();
	public ui.StaticText.InspectorParams _LevelName = new ui.StaticText.InspectorParams();

	////////////////////////////
	// Private data
	////////////////////////////	

	ui.RectHelper m_widgetRect = null;
	
	////////////////////////////
	// Class functions
	////////////////////////////
	
	public void Init(LevelDesc level, ui.InspectorPos placement, UnityEngine.Rect relative, ui.Layer layer)
	{
		// A null level or layer leaves m_widgetRect unset and draws nothing.
		if (level == null || layer == null)
			return;

		m_widgetRect = new ui.RectHelper();
		m_widgetRect.Init(placement, _Width, _Height, relative);

		m_widgetRect.CreateImage(_Background, layer);

		m_widgetRect.CreateImage(_Title, layer);

		if (level._OverrideWeapon)
		{
			ShopItemBase item = App.globalParams.GetShopItemByUID(level._OverrideWeapon.prefabUID);
			if (item)
				m_widgetRect.CreateImage(item.shopIcon, _WeaponPos, layer);
		}

		if (level._OverrideSuit)
		{
			ShopItemBase item = App.globalParams.GetShopItemByUID(level._OverrideSuit.prefabUID);
			if (item)
				m_widgetRect.CreateImage(item.shopIcon, _SuitPos, layer);
		}

		if (level._OverrideItem)
		{
			ShopItemBase item = App.globalParams.GetShopItemByUID(level._OverrideItem.prefabUID);
			if (item)
				m_widgetRect.CreateImage(item.shopIcon, _ItemPos, layer);
		}

		// The name is written into the shared _LevelName params before the text is created, which
		// replaces whatever text those params held.
		_LevelName._Text = level._Name;
		m_widgetRect.CreateText(_LevelName, layer);
	}

}
