/*
 * Shows one special offer through a Widget_SpecialOffer placed at _OfferPos, with home and shop
 * buttons; the back key goes to the main screen. The offer comes in Params, and a missing or
 * differently typed param gives the widget a null offer. When the widget fires a buy event
 * carrying a Screen_Shop.ItemToBuy, the screen opens the shop with that item as purchaseProduct.
 */
using UnityEngine;
using ui;
using dr;
using Event = ui.Event;
using Screen = ui.Screen;

//----------------------------------------------------------------------------------------------------
// special offer screen (main menu discount, shop offer item): the offer and its buy button
//----------------------------------------------------------------------------------------------------
public class Screen_SpecialOffers : Screen
{
	public class Params
	{
		public SpecialOfferShopItem offer;
	}

	public Image.InspectorParams2 _Background;
	public TextButton.InspectorParams2 _ButtonHome;
	public TextButton.InspectorParams2 _ButtonShop;
	public Widget_SpecialOffer _OfferWidget;
	public InspectorPos _OfferPos;
	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;

	Widget_SpecialOffer m_offerWidget;
	Layer m_layer;

	//----------------------------------------------------------------------------------------------------
	protected override bool OnBackButton()
	{
		if (m_layer == null)
			return false;

		m_layer.FireEvent(new Event("screen_main"));
		return true;
	}

	//----------------------------------------------------------------------------------------------------
	public override void Init(CreateLayer createLayer, DestroyLayer destroyLayer, object param)
	{
		if (createLayer == null)
			return;

		base.Init(createLayer, destroyLayer, param);

		// as yields null for any other param type, and Init then passes a null offer on.
		Params offerParams = param as Params;

		m_layer = createLayer("specialOffers_screen", Renderer2D.RenderLayer.Layer0);
		if (m_layer == null)
			return;

		m_layer.CreateImage(_Background);
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);

		m_layer.CreateButton(_ButtonHome, new Event("screen_main"));
		m_layer.CreateButton(_ButtonShop, new Event("screen_shop"));

		// The widget is instantiated from the _OfferWidget prefab; if that fails, the screen shows
		// without an offer.
		m_offerWidget = InstantiateGui<Widget_SpecialOffer>(_OfferWidget);
		if (m_offerWidget)
			m_offerWidget.Init(offerParams != null ? offerParams.offer : null, _OfferPos, UI.screenRect, m_layer);
	}

	//----------------------------------------------------------------------------------------------------
	public override void ManualDestroy()
	{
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
			case "buyProduct_specialOfferWidget":
				// A buy event with any other param is dropped, and the screen stays as it is.
				if (e.param is Screen_Shop.ItemToBuy)
				{
					// the shop buys the product and waits for the purchase
					Screen_Shop.Params shopParams = new Screen_Shop.Params();
					shopParams.purchaseProduct = e.param as Screen_Shop.ItemToBuy;
					// The shop params travel with the screen change event to the shop screen.
					m_layer.FireEvent(new Event("screen_shop", shopParams));
				}
				break;

			default:
				base.OnEvent(e);
				break;
		}
	}
}
