/*
 * Shows a tournament summary: the player's place, a countdown, an optional rewards button, and
 * prefab images and texts. The rewards button fires 'screen_social' with params that open the
 * Events tab. ManualUpdate advances the countdown and ManualDestroy hides the button and timer.
 */
using UnityEngine;
using dr;
using static dr.Multiplayer;

public class Widget_TournamentInfo : Widget
{
	////////////////////////////
	// Prefab parameters
	////////////////////////////
	
	public ui.TextButton.InspectorParams2 _ButtonRewards = new ui.TextButton.InspectorParams2();
	public ui.TimeControl.InspectorParams _Timer = new ui.TimeControl.InspectorParams();
	public ui.StaticText.InspectorParams _Place = new ui.StaticText.InspectorParams();
	public ui.Image.InspectorParams2[] _Images = null;
	public ui.StaticText.InspectorParams[] _Texts = null;
	
	////////////////////////////
	// Private data
	////////////////////////////
	
	ui.TextButton m_button = null;
	ui.TimeControl m_timer = null;
	ui.RectHelper m_widgetRect = null;
	
	////////////////////////////
	// Class functions
	////////////////////////////
	
	public override UnityEngine.Rect GetRect()
	{
		return m_widgetRect.rect;
	}
	
	public void Init(Tournament t, bool button, ui.InspectorPos placement, UnityEngine.Rect relative, ui.Layer layer)
	{
		// Nothing is created without a placement, layer and tournament, and GetRect then has no
		// rect.
		if (placement == null || layer == null || t == null)
			return;

		m_widgetRect = new ui.RectHelper();
		m_widgetRect.Init(placement, _Width, _Height, relative);
		
		// The place is written only when the player has joined; otherwise _Place keeps whatever
		// text it already holds.
		if (t.joined)
			_Place._Text = t.GetMyPlace().ToString();
		m_widgetRect.CreateText(_Place, layer);
		
		Screen_Social.Params p = new Screen_Social.Params();
		p.showTab = Screen_Social.Tab.Events;

		// m_button stays null without the button, and ManualDestroy checks for that.
		if (button)
			m_button = m_widgetRect.CreateButton(_ButtonRewards, new ui.Event("screen_social", p), layer);
		
		m_timer = m_widgetRect.CreateTimer(_Timer, layer);
		
		// A tournament that is not alive leaves the timer at its prefab time.
		if (m_timer != null && t.alive)
			m_timer.time = t.timeLeft;
		
		if (_Images != null)
		{
			foreach (ui.Image.InspectorParams2 item in _Images)
				m_widgetRect.CreateImage(item, layer);
		}
		
		m_widgetRect.CreateTexts(_Texts, layer);
	}

	public override void ManualDestroy()
	{
		if (m_button != null)
		{
			m_button.visible = false;
			m_button.enabled = false;
		}
		
		if (m_timer != null)
			m_timer.visible = false;
	}
	
	public override void ManualUpdate()
	{
		if (m_timer != null)
			m_timer.Update();
	}
}
