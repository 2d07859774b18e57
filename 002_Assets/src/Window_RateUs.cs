/// <summary>
/// Asks the player to rate the game and records one of three answers on the account. Init builds
/// the layer with Rate and Never buttons that send their own events, and uses Later as the close
/// button. CloseWindow turns any close into the Later event. Each handled event stores the choice
/// on the account and then asks for the window to close.
/// </summary>
public class Window_RateUs : ui.Window
{
	//------------------------
	// new params
	//------------------------

	public			ui.Image.InspectorParams2		_Background;

	public			ui.TextButton.InspectorParams2	_ButtonRateUs;
	public			ui.TextButton.InspectorParams2	_ButtonLater;
	public			ui.TextButton.InspectorParams2	_ButtonNever;

	public			UI_ImageGroup[]					_ImageGroups;
	
	public	ui.StaticText.InspectorParams[]		_Texts;
	
	//------------------------
	// private variables
	//------------------------

	private ui.Layer	m_layer = null;

	public override void CloseWindow()
	{
		// Closing without choosing counts as "later".
		m_layer.FireEvent(new ui.Event("later_rateUsWindow"));
	}

	public void Init(ui.Screen.CreateLayer createLayer, ui.Screen.DestroyLayer destroyLayer)
	{
		if(createLayer == null)
			return;
		
		InitWindow(createLayer, destroyLayer);
		m_layer = createLayer("rateUs_window", Renderer2D.RenderLayer.Layer2);
		if(m_layer == null)
			return;
		
		m_layer.opaque = true;

		CreateImage(_Background, m_layer);
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);
		CreateButton(_ButtonRateUs, new ui.Event("rateUs_rateUsWindow"), m_layer);
		CreateButton(_ButtonNever, new ui.Event("never_rateUsWindow"), m_layer);
		// Later is wired as the window's close button rather than given an explicit event.
		CreateCloseButton(_ButtonLater, m_layer);
	}

	public override void ManualDestroy()
	{
		if(m_destroyLayer != null && m_layer != null)
		{
			m_destroyLayer(m_layer.name);
			m_layer = null;
		}
		
		base.ManualDestroy();
	}

	public override void OnEvent(ui.Event e)
	{
		// Does not call base.OnEvent; events other than the three below are ignored.
		switch(e.name)
		{
		case "rateUs_rateUsWindow":
			// The answer is stored before the close event, and the store link opens after the
			// window has been asked to close.
			dri.App.account.RateUs_Rated();
			m_layer.FireEvent(new ui.Event("close_rateUsWindow"));
			pellavel.Url.Open(dr.Constants.rateUsURL);
			break;

		case "later_rateUsWindow":
			dri.App.account.RateUs_Later();
			m_layer.FireEvent(new ui.Event("close_rateUsWindow"));
			break;

		case "never_rateUsWindow":
			dri.App.account.RateUs_Never();
			m_layer.FireEvent(new ui.Event("close_rateUsWindow"));
			break;

		default:
			break;
		}
	}
}
