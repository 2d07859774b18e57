/*
 * Shows a gift popup with the money amount passed to Init, a thanks button that closes it, and two
 * link buttons. CloseWindow fires thanks_giftWindow on the layer. OnEvent opens the matching
 * external page for each link button. Every other event, the thanks event included, is swallowed
 * without reaching base.OnEvent.
 */
using UnityEngine;
using dr;
using ui;
using Event = ui.Event;
using Screen = ui.Screen;

public class Window_Gift : Window
{
	public Image.InspectorParams2 _Background;
	public TextButton.InspectorParams2 _ButtonThanks;
	public TextButton.InspectorParams2 _ButtonFollowUs;
	public TextButton.InspectorParams2 _ButtonjalroDex;
	public MoneyControl.InspectorParams _MoneyGift;

	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;

	Layer m_layer;

	public override void CloseWindow()
	{
		m_layer.FireEvent(new Event("thanks_giftWindow"));
	}
	
	/// <summary>
	/// moneyGift is only displayed through CreateMoney and is not stored.
	/// </summary>
	public void Init(int moneyGift, Screen.CreateLayer createLayer, Screen.DestroyLayer destroyLayer)
	{
		if (createLayer == null)
			return;
		InitWindow(createLayer, destroyLayer);
		m_layer = createLayer("gift_window", Renderer2D.RenderLayer.Layer2);
		if (m_layer == null)
			return;
		m_layer.opaque = true;
		CreateImage(_Background, m_layer);
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);
		
		CreateButton(_ButtonFollowUs, new Event ("followUs_giftWindow"), m_layer);
		CreateButton(_ButtonjalroDex, new Event ("jalrodex_giftWindow"), m_layer);
		
		CreateMoney(moneyGift, _MoneyGift, m_layer);
		
		// The thanks button is a close button, so pressing it goes through CloseWindow.
		CreateCloseButton(_ButtonThanks, m_layer);
		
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
		switch (e.name)
		{
		case "followUs_giftWindow":
			OpenjalroDexFacebookPage();
			break;

		case "jalrodex_giftWindow":
			pellavel.Url.Open(dr.Constants.galreNex_MobileSiteUrl);
			break;

		// Unmatched events are dropped here rather than passed to base.OnEvent.
		default:
			break;
		}
	}
	
}
