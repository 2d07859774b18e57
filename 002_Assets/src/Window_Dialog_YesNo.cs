/*
 * Shows a two-line yes/no dialog. The yes button fires the yes event directly. The no button and
 * CloseWindow both fire the no event stored by Init. Layer setup and ordering match the OK dialog.
 */
using UnityEngine;
using ui;
using Event = ui.Event;
using Screen = ui.Screen;

public class Window_Dialog_YesNo : Window
{
	[Header("Scene Params")]
	public Image.InspectorParams2 _Background;
	public TextButton.InspectorParams2 _ButtonYes;
	public TextButton.InspectorParams2 _ButtonNo;
	public StaticText.InspectorParams _Text1;
	public StaticText.InspectorParams _Text2;
	public UI_ImageGroup[] _ImageGroups;

	Event m_noEvent = null;

	Layer m_layer;

	public override void CloseWindow()
	{
		m_layer.FireEvent(m_noEvent);
	}

	public void Init(string text1, string text2, Event yesEvent, Event noEvent, Screen.CreateLayer createLayer, Screen.DestroyLayer destroyLayer)
	{
		if (createLayer == null) return;

		// Only the no event is kept, because only CloseWindow needs it later.
		m_noEvent = noEvent;

		InitWindow(createLayer, destroyLayer);

		m_layer = createLayer("window_dialogYesNo", Renderer2D.RenderLayer.Layer3);
		if (m_layer == null) return;

		m_layer.opaque = true;
		m_layer.SetOrder(1000);
		m_layer.AddEvent(new Event("@lm_sort"));

		CreateImage(_Background, m_layer);
		// The yes event goes straight to its button and is not stored.
		CreateButton(_ButtonYes, yesEvent, m_layer);
		// The close button routes through CloseWindow, so pressing it fires the stored no event.
		CreateCloseButton(_ButtonNo, m_layer);
		CreateText(text1, _Text1, m_layer);
		CreateText(text2, _Text2, m_layer);

		foreach(UI_ImageGroup ig in _ImageGroups)
			CreateImageGroup(ig, m_layer);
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
