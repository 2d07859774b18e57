/*
 * Draws a map level as a pressable icon and turns a tap on it into an event. The constructor sizes
 * the base quad from its style and aligned position, keeps a pressed rect and a touch rect, and
 * places the optional icons and timer against the unpressed rect. Touches run begin, move, then
 * end or abort. A touch that starts inside the touch rect owns the control until it ends, and the
 * base quad shows the pressed rect while the finger is inside. Only a release inside fires the
 * sound and the event. The owner calls ManualUpdate so the timer ticks.
 */
using System;
using UnityEngine;

namespace ui
{
	//------------------------------------------------------------------------------------------
	// a level on the map: its icon (style) at pos, with an optional state icon, place icon and
	// timer on it; a tap on it plays its sound and sends its event
	//------------------------------------------------------------------------------------------
	public class MapLevel : Control
	{
		[Serializable]
		public class InspectorParams
		{
			public InspectorPos pos;
			public dr.ui.Style_Image style;
			public Image.InspectorParams2 icon;
			public Image.InspectorParams2 multiplayerIcon;
			public TimeControl.InspectorParams timer;
			public AudioClip sound;

			public InspectorParams()
			{
				pos = new InspectorPos();
			}
		}

		/// <summary>
		/// The pressed look is the rect scaled to 95%. Only the base quad switches to it; the icons
		/// and timer keep their place.
		/// </summary>
		private static readonly Vector2 PRESSED_SCALE = new Vector2(0.95f, 0.95f);

		private Rect m_rect;
		private Rect m_pressedRect;
		private Rect m_touchRect;
		private Renderer2D.Quad m_quad;
		private Image m_icon;
		private Image m_multiplayerIcon;
		private TimeControl m_timer;
		private AudioClip m_sound;
		private EventHandler m_eventHandler;
		private Event m_event;
		private bool m_onTouch;
		private bool m_onButton;
		private bool m_visible = true;
		private bool m_enabled = true;

		//------------------------------------------------------------------------------------------
		public MapLevel(InspectorParams param, Renderer2D renderer, EventHandler eventHandler, Event e)
		{
			// Without a style nothing is built: the quads stay null and the touch rect stays at
			// zero size, so Pick never succeeds.
			if (renderer == null || param == null || param.pos == null || !param.style) return;

			m_eventHandler = eventHandler;
			m_event = e;
			m_sound = param.sound;

			dr.ui.Style_Image style = param.style;

			Rect size = new Rect(0, 0, style._Width, style._Height);
			UI.SizeFromUV(ref size, style._UV);

			m_rect = UI.CalcRect(new Rect(param.pos._X, param.pos._Y, size.width, size.height), param.pos._HAlign, param.pos._VAlign, param.pos._Scale);
			m_pressedRect = UI.ScaleRect(m_rect, PRESSED_SCALE);
			m_touchRect = UI.CalcTouchRect(m_rect);

			m_quad = Image.CreateQuad(style, m_rect, param.pos._Order, renderer);
			if (m_quad != null) m_quad.visible = true;

			if (param.icon != null && param.icon._Image)
			{
				m_icon = new Image(param.icon, m_rect, renderer);
			}

			if (param.multiplayerIcon != null && param.multiplayerIcon._Image)
			{
				m_multiplayerIcon = new Image(param.multiplayerIcon, m_rect, renderer);
			}

			if (param.timer != null)
			{
				m_timer = new TimeControl(param.timer, m_rect, renderer);
			}
		}

		//------------------------------------------------------------------------------------------
		public override Rect rect
		{
			get { return m_rect; }
		}

		//------------------------------------------------------------------------------------------
		public override Rect touchRect
		{
			get { return m_touchRect; }
		}

		//------------------------------------------------------------------------------------------
		// a disabled level (a New one, a special one that waits) still takes taps: Screen_Map opens
		// Window_Level for it, which tells the player; disabled only keeps it from looking pressed
		public override bool enabled
		{
			get { return true; }
			set { m_enabled = value; }
		}

		//------------------------------------------------------------------------------------------
		public override bool visible
		{
			set
			{
				// Hiding in the middle of a touch drops both the pressed look and the touch, so a
				// later release fires nothing. Pick also refuses while the level is hidden.
				if (!value && m_onTouch)
				{
					AbortTouch();
				}
				m_visible = value;

				if (m_quad != null) m_quad.visible = value;
				if (m_icon != null) m_icon.visible = value;
				if (m_multiplayerIcon != null) m_multiplayerIcon.visible = value;
				if (m_timer != null) m_timer.visible = value;
			}
		}

		//------------------------------------------------------------------------------------------
		public void SetTimer(TimeSpan time)
		{
			if (m_timer != null) m_timer.time = time;
		}

		//------------------------------------------------------------------------------------------
		public void ManualUpdate()
		{
			if (m_timer != null) m_timer.Update();
		}

		//------------------------------------------------------------------------------------------
		public override bool OnTouchBegin(int x, int y)
		{
			// A new touch begin while another touch is still held aborts the old touch first.
			if (m_onTouch)
			{
				OnTouchAbort(x, y);
				m_onTouch = false;
			}

			if (!Pick(x, y)) return false;

			m_onTouch = true;
			SetOnButton(true);

			return true;
		}

		//------------------------------------------------------------------------------------------
		public override bool OnTouchMove(int x, int y)
		{

			// The pressed look follows the finger in and out of the touch rect. The move stays
			// claimed for the whole touch, even outside the rect.
			SetOnButton(m_onTouch && Pick(x, y));

			return m_onTouch;
		}

		//------------------------------------------------------------------------------------------
		public override bool OnTouchEnd(int x, int y)
		{

			if (!m_onTouch) return false;

			m_onTouch = false;
			SetOnButton(false);

			// Any release of a touch that began here returns true, but only a release inside the
			// touch rect plays the sound and sends the event.
			if (Pick(x, y))
			{
				UI.PlaySound(m_sound);

				if (m_eventHandler != null && m_event != null)
				{
					m_eventHandler(m_event);
				}
			}

			return true;
		}

		//------------------------------------------------------------------------------------------
		public override bool OnTouchAbort(int x, int y)
		{
			return AbortTouch();
		}

		//------------------------------------------------------------------------------------------
		private bool Pick(int x, int y)
		{
			if (!m_visible) return false;

			return m_touchRect.Contains(new Vector2((float)x, (float)y));
		}

		//------------------------------------------------------------------------------------------
		private bool AbortTouch()
		{
			bool touch = m_onTouch;
			m_onTouch = false;
			SetOnButton(false);
			return touch;
		}

		//------------------------------------------------------------------------------------------
		private void SetOnButton(bool onButton)
		{
			// An unchanged state returns early, so repeated moves do not rewrite the quad rect.
			// While the level is disabled, the quad stays at m_rect even when pressed.
			if (m_onButton == onButton) return;

			m_onButton = onButton;
			if (m_quad != null) m_quad.rect = (m_onButton && m_enabled) ? m_pressedRect : m_rect;
		}
	}
}
