/*
 * Shows a location unlock popup for a shop item. It offers an in-app purchase button when the
 * item's in-app data is valid, and a placeholder disabled button otherwise. When an alternative
 * item is given, a second button fires show_location_unlock_window. That event carries a Params
 * with the alternative as location and this item as locationAlternative, the reverse of the order
 * Init receives them. CloseWindow fires closeWindow_locationWindow on the layer.
 */
using UnityEngine;
using dr;
using ui;
using dri;
using pellavel;
using Event = ui.Event;
using Screen = ui.Screen;

public class Window_Location : Window
{
	/// <summary>
	/// Event payload pairing a location with its alternative.
	/// </summary>
	public class Params 
	{
		public ShopItemBase location;
		public ShopItemBase locationAlternative;
		public Params(ShopItemBase l, ShopItemBase la) 
		{
			location = l;
			locationAlternative = la;
		}
		
	}
	
	public Image.InspectorParams2 _Background;
	public TextButton.InspectorParams2 _ButtonUnlock;
	public TextButton.InspectorParams2 _ButtonUnlockUnavailable;
	public TextButton.InspectorParams2 _ButtonUnlockAll;
	public Image.InspectorParams2 _UnlockAllBack;
	public TextButton.InspectorParams2 _ButtonUnlockOne;
	public TextButton.InspectorParams2 _ButtonClose;
	public InspectorPos _LocationImagePos;
	public StaticText.InspectorParams _Price;
	public StaticText.InspectorParams _Title;
	public StaticText.InspectorParams _Description;
	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;
	
	Layer m_layer;
	
	public override void CloseWindow()
	{
		m_layer.FireEvent(new Event("closeWindow_locationWindow"));
	}
	
	public void Init(ShopItemBase l, ShopItemBase alternative, Screen.CreateLayer createLayer, Screen.DestroyLayer destroyLayer)
	{
		if (!l || createLayer == null)
			return;
		InitWindow(createLayer, destroyLayer);
		m_layer = createLayer("location_level", Renderer2D.RenderLayer.Layer2);
		if (m_layer == null)
			return;
		m_layer.opaque = true;
		// Chooses the unlock-all label when the alternative holds more than one item; for example
		// itemCount 3 gives Unlock All and 1 gives Unlock One.
		bool allToUnlock = alternative ? alternative.itemCount > 1 : false;
		
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);
		CreateImage(_Background, m_layer);
		CreateCloseButton(_ButtonClose, m_layer);
		if (alternative != null)
		{
			CreateImage(_UnlockAllBack, m_layer);
			CreateButton(allToUnlock ? _ButtonUnlockAll : _ButtonUnlockOne, new Event("show_location_unlock_window", new Params(alternative, l)), m_layer);
		}
        if (l.shopIcon)
			CreateImage(l.shopIcon, _LocationImagePos, m_layer);
		if (l.inApp_valid)
		{
			// The purchase event carries the item, and the title and description are shown only in
			// this valid case.
			CreateButton(_ButtonUnlock, new Event("purchaseLocation_locationWindow", l), m_layer);
			CreateText(l.inApp_price, _Price, m_layer);
			CreateText(l.title, _Title, m_layer);
			string description = l.description;
			// description2 is appended after a space only when it is non-empty.
			if (l.description2.Length > 0)
				description += " " + l.description2;
			CreateText(description, _Description, m_layer);
		}
		else
		{
			// Without valid in-app data the price reads "-" and a disabled button with no event is
			// shown.
			CreateText("-", _Price, m_layer);
			TextButton b = CreateButton(_ButtonUnlockUnavailable, null, m_layer);
            if (b != null)
                b.enabled = false;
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
}
