/// <summary>
/// Shows a static tap-to-turn hint made of a background, image groups, texts and an OK button. OK
/// is the close button, and closing asks the base screen through the layer to destroy this custom
/// window.
/// </summary>
public class Window_TapToTurnInfo : ui.Window
{
	//------------------------
	// new params
	//------------------------

	public			ui.Image.InspectorParams2		_Background;
	public			ui.TextButton.InspectorParams2	_OkButton;

	public			UI_ImageGroup[]					_ImageGroups;			
	public			ui.StaticText.InspectorParams[]			_Texts;

	//------------------------
	// private variables
	//------------------------
	
	private ui.Layer	m_layer = null;

	public override void CloseWindow()
	{
		// Closing is delegated to the base screen via an event.
		m_layer.FireEvent(new ui.Event("destroyCustomWindow_baseScreen"));
	}

	public void Init(ui.Screen.CreateLayer createLayer, ui.Screen.DestroyLayer destroyLayer)
	{
		if(createLayer == null)
			return;
		
		InitWindow(createLayer, destroyLayer);
		m_layer = createLayer("tapToTurnInfo_window", Renderer2D.RenderLayer.Layer2);
		if(m_layer == null)
			return;
		
		m_layer.opaque = true;

		CreateImage(_Background, m_layer);
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);

		CreateCloseButton(_OkButton, m_layer);
	}

	public override void ManualDestroy()
	{
		if(m_destroyLayer != null && m_layer != null)
		{
			// Removes the layer by name and clears it, so later calls skip this block.
			m_destroyLayer(m_layer.name);
			m_layer = null;
		}
		
		base.ManualDestroy();
	}
}
