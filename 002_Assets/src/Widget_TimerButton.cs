/*
 * Shows a button with a countdown timer plus prefab images and texts. Init creates everything,
 * SetTime resets the countdown, ManualUpdate advances it, HideTimer removes it for good, and
 * ManualDestroy hides the button and timer.
 */
using UnityEngine;

public class Widget_TimerButton : Widget
{
	////////////////////////////
	// Prefab parameters
	////////////////////////////
	
	public ui.TextButton.InspectorParams2 _Button = new ui.TextButton.InspectorParams2();
	public ui.TimeControl.InspectorParams _Timer = new ui.TimeControl.InspectorParams();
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
	
	public void Init(System.TimeSpan time, ui.Event buttonEvent, ui.InspectorPos placement, UnityEngine.Rect relative, ui.Layer layer)
	{
		// With no placement or layer nothing is created, and GetRect then has no rect to return.
		if (placement == null || layer == null)
			return;

		m_widgetRect = new ui.RectHelper();
		m_widgetRect.Init(placement, _Width, _Height, relative);
		
		m_button = m_widgetRect.CreateButton(_Button, buttonEvent, layer);
		
		m_timer = m_widgetRect.CreateTimer(_Timer, layer);
		// CreateTimer can return null, so the timer may be absent, and every later use checks for
		// it.
		if (m_timer != null)
			m_timer.time = time;
		
		if (_Images != null)
		{
			foreach (ui.Image.InspectorParams2 p in _Images)
				m_widgetRect.CreateImage(p, layer);
		}
		
		m_widgetRect.CreateTexts(_Texts, layer);
	}
	
	/// <summary>
	/// Dropping the reference after hiding stops ManualUpdate and SetTime from touching the timer.
	/// </summary>
	public void HideTimer()
	{
		if (m_timer == null)
			return;

		m_timer.visible = false;
		m_timer = null;
	}

	/// <summary>
	/// Hides and disables the controls rather than removing them; the references are kept.
	/// </summary>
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

	public void SetTime(System.TimeSpan time)
	{
		if (m_timer != null)
			m_timer.time = time;
	}

	public override void ManualUpdate()
	{
		// Upgrade timer
		if (m_timer != null)
			m_timer.Update();
	}
}
