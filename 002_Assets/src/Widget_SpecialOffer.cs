/*
 * Draws a special offer panel: the background, image groups and texts from the prefab, then, when
 * an offer is given, its image, discount banner, price and a buy button. The buy button fires
 * 'buyProduct_specialOfferWidget' with a Screen_Shop.ItemToBuy naming the offer and this widget.
 */
using UnityEngine;
using dr;

public class Widget_SpecialOffer : Widget
{
	////////////////////////////
	// Prefab parameters
	////////////////////////////
	
	public ui.Image.InspectorParams2 _Background = new ui.Image.InspectorParams2();
	public ui.TextButton.InspectorParams2 _ButtonBuy = new ui.TextButton.InspectorParams2();
	public ui.TextButton.InspectorParams2 _ButtonBuyUnavailable = new ui.TextButton.InspectorParams2();
	public ui.StaticText.InspectorParams _Price = new ui.StaticText.InspectorParams();
	public ui.InspectorPos _Decription1Pos = new ui.InspectorPos();
	public ui.InspectorPos _Decription2Pos = new ui.InspectorPos();

	public UI_ImageGroup[] _ImageGroups = null;
	public ui.StaticText.InspectorParams[] _Texts = null;

	////////////////////////////
	// Private data
	////////////////////////////	
	
	ui.RectHelper m_widgetRect = null;
	
	////////////////////////////
	// Class functions
	////////////////////////////
	
	public override UnityEngine.Rect GetRect()
	{
		// Needs Init to have run with a non-null layer, because the rect is created there.
		return m_widgetRect.rect;
	}

	public void Init(SpecialOfferShopItem offer, ui.InspectorPos placement, UnityEngine.Rect relative, ui.Layer layer)
	{
		if (layer == null)
			return;
		
		m_widgetRect = new ui.RectHelper();
		m_widgetRect.Init(placement, _Width, _Height, relative);
		
		m_widgetRect.CreateImage(_Background, layer);
		
		m_widgetRect.CreateImageGroups(_ImageGroups, layer);

		m_widgetRect.CreateTexts(_Texts, layer);
		
		// Without an offer the prefab decoration is still shown, but no price or button.
		if (offer == null)
			return;

		m_widgetRect.CreateImage(offer._OfferImage, layer);
		m_widgetRect.CreateImage(offer.GetOfferDiscountBanner(), layer);

		// Offer only description for iAP items if they are fur sale
		if (!offer.inApp || !offer.inApp_valid)
		{	
			// Any offer that is not in-app reaches this branch, as does an in-app offer whose
			// product is not valid. The price reads '-', and the Unavailable button has no event
			// and is disabled.
			m_widgetRect.CreateText("-", _Price, layer);
			ui.TextButton b = m_widgetRect.CreateButton(_ButtonBuyUnavailable, null, layer);
			if (b != null)
				b.enabled = false;
		}
		else
		{
			m_widgetRect.CreateText(offer.inApp_price, _Price, layer);
			m_widgetRect.CreateButton(_ButtonBuy, new ui.Event("buyProduct_specialOfferWidget", new Screen_Shop.ItemToBuy(offer, this)), layer);
		}
	}
	
}
