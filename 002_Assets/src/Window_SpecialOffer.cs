/*
 * Shows one special offer with its buy widget and, through the timed Init overload, a countdown of
 * the time left. The timed overload builds everything through the plain one, then adds the timer
 * only if the window layer exists. A buy event from the offer widget becomes a "screen_shop" event
 * carrying the item to purchase, and ManualUpdate advances the timer every frame.
 */
using UnityEngine;
using ui;
using dr;
using Event = ui.Event;
using Screen = ui.Screen;

//----------------------------------------------------------------------------------------------------
// special offer window of the main menu and the map: the offer, the time it is left on and its buy button
//----------------------------------------------------------------------------------------------------
public class Window_SpecialOffer : Window
{
	public Image.InspectorParams2 _Background;
	public TextButton.InspectorParams2 _ButtonClose;
	public Widget_SpecialOffer _OfferWidget;
	public InspectorPos _OfferPos;
	public TimeControl.InspectorParams _OfferTimer;
	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;

	Widget_SpecialOffer m_offerWidget;
	TimeControl m_timer;
	Layer m_layer;

	//----------------------------------------------------------------------------------------------------
	public override void CloseWindow()
	{
		// Same event as the close button, so both ways out are handled alike.
		m_layer.FireEvent(new Event("close_specialOfferWindow"));
	}

	//----------------------------------------------------------------------------------------------------
	public void Init(SpecialOfferShopItem offer, System.TimeSpan timeLeft, Screen.CreateLayer createLayer, Screen.DestroyLayer destroyLayer)
	{
		Init(offer, createLayer, destroyLayer);

		// Also covers a null createLayer, because the plain Init then returns before creating
		// m_layer.
		if (m_layer == null)
			return;

		m_timer = CreateTimer(_OfferTimer, m_layer);
		if (m_timer != null)
			m_timer.time = timeLeft;
	}

	//----------------------------------------------------------------------------------------------------
	public void Init(SpecialOfferShopItem offer, Screen.CreateLayer createLayer, Screen.DestroyLayer destroyLayer)
	{
		if (createLayer == null)
			return;

		InitWindow(createLayer, destroyLayer);
		m_layer = createLayer("specialOffer_window", Renderer2D.RenderLayer.Layer2);
		if (m_layer == null)
			return;

		m_layer.opaque = true;

		CreateImage(_Background, m_layer);
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);

		CreateButton(_ButtonClose, new Event("close_specialOfferWindow"), m_layer);

		m_offerWidget = InstantiateGui<Widget_SpecialOffer>(_OfferWidget);
		// The offer widget sits on the window layer, placed by _OfferPos inside m_windowRect.
		if (m_offerWidget)
			m_offerWidget.Init(offer, _OfferPos, m_windowRect, m_layer);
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
				// Any other param type is ignored, and no shop screen is requested.
				if (e.param is Screen_Shop.ItemToBuy)
				{
					// the shop buys the product and waits for the purchase
					Screen_Shop.Params shopParams = new Screen_Shop.Params();
					shopParams.purchaseProduct = e.param as Screen_Shop.ItemToBuy;
					m_layer.FireEvent(new Event("screen_shop", shopParams));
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

		// Without the timed Init, m_timer stays null and nothing counts down.
		if (m_timer != null)
			m_timer.Update();
	}
}
