/*
 * Builds the credits layer from its inspector params in Init and removes it in ManualDestroy. The
 * back button and the device back key both fire "screen_options".
 */
using UnityEngine;
using ui;
using dr;
using Event = ui.Event;
using Screen = ui.Screen;

//----------------------------------------------------------------------------------------------------
// credits screen (options "screen_credits"); back goes to the options
//----------------------------------------------------------------------------------------------------
public class Screen_Credits : Screen
{
	public Image.InspectorParams2 _Background;
	public TextButton.InspectorParams2 _ButtonBack;
	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;

	Layer m_layer;

	//----------------------------------------------------------------------------------------------------
	protected override bool OnBackButton()
	{
		// Until Init has made a layer, the back key is left unhandled by returning false.
		if (m_layer == null)
			return false;

		m_layer.FireEvent(new Event("screen_options"));
		return true;
	}

	//----------------------------------------------------------------------------------------------------
	public override void Init(CreateLayer createLayer, DestroyLayer destroyLayer, object param)
	{
		// Without createLayer, base Init is skipped too, so the screen stays uninitialised.
		if (createLayer == null)
			return;

		base.Init(createLayer, destroyLayer, param);

		m_layer = createLayer("credits_screen", Renderer2D.RenderLayer.Layer0);
		if (m_layer == null)
			return;

		m_layer.CreateImage(_Background);
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);

		m_layer.CreateButton(_ButtonBack, new Event("screen_options"));
	}

	//----------------------------------------------------------------------------------------------------
	public override void ManualDestroy()
	{
		if (m_destroyLayer != null && m_layer != null)
		{
			// The layer is removed by the name it got at creation.
			m_destroyLayer(m_layer.name);
			m_layer = null;
		}

		base.ManualDestroy();
	}
}
