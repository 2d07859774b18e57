/*
 * A push button with one image quad and an optional centred label. While a tracked touch is over
 * it, the quad is drawn in a rect shrunk to 95 percent, and it returns to full size on leaving,
 * ending or aborting. m_onTouch records that the touch began on the button, and m_onButton records
 * whether the pressed look is showing. SetOnButton changes the quad only when that look flips. The
 * event is sent only when a tracked touch ends inside the touch rect.
 */
using System;
using UnityEngine;
using dr.ui;

namespace ui
{
	//------------------------------------------------------------------------------------------
	// a button drawn with a Style_Image (and an optional text on it); a touch that begins and
	// ends inside its touch rect plays its sound and sends its event to the layer's handler
	//------------------------------------------------------------------------------------------
	public class TextButton : Control
	{
		[Serializable]
		public class InspectorParams2
		{
			public dr.ui.Style_Image _Button;
			public InspectorPos _Position;
			public string _Text;
			public Fonts.FontStyle _Font = Fonts.FontStyle.Buttons;
			public AudioClip _Sound;

			public InspectorParams2()
			{
				_Position = new InspectorPos();
				_Text = string.Empty;
			}
		}

		/// <summary>
		/// Adds no fields; the constructor accepts it as InspectorParams2.
		/// </summary>
		[Serializable]
		public class InspectorParams3 : InspectorParams2
		{
		}

		/// <summary>
		/// Shrink factor for the pressed look, applied to both width and height by UI.ScaleRect.
		/// </summary>
		private static readonly Vector2 PRESSED_SCALE = new Vector2(0.95f, 0.95f);

		private Rect m_rect;
		private Rect m_pressedRect;
		private Rect m_touchRect;
		private Renderer2D.Quad m_quad;
		private StaticText m_text;
		private AudioClip m_sound;
		private EventHandler m_eventHandler;
		private Event m_event;
		private bool m_onTouch;
		private bool m_onButton;
		private bool m_enabled = true;

		//------------------------------------------------------------------------------------------
		public TextButton(InspectorParams2 param, Rect relative, Renderer2D renderer, EventHandler eventHandler, Event e)
		{
			if (renderer == null || param == null || param._Position == null) return;

			m_eventHandler = eventHandler;
			m_event = e;
			m_sound = param._Sound;

			dr.ui.Style_Image style = param._Button;

			Rect size = new Rect(0, 0, 0, 0);
			if (style)
			{
				size = new Rect(0, 0, style._Width, style._Height);
				UI.SizeFromUV(ref size, style._UV);
			}

			m_rect = UI.CalcRelativeRect(param._Position, (int)size.width, (int)size.height, relative);
			// The pressed rect is computed once here and swapped in by SetOnButton.
			m_pressedRect = UI.ScaleRect(m_rect, PRESSED_SCALE);
			m_touchRect = UI.CalcTouchRect(m_rect);

			m_quad = Image.CreateQuad(style, m_rect, param._Position._Order, renderer);
			// Shown from the start, unlike Tab, which waits for Show.
			if (m_quad != null) m_quad.visible = true;

			if (!string.IsNullOrEmpty(param._Text))
			{
				StaticText.InspectorParams tp = new StaticText.InspectorParams();
				tp._Text = param._Text;
				tp._Font = param._Font;
				tp._Pos._HAlign = HAlign.Center_C;
				tp._Pos._VAlign = VAlign.Center_C;
				tp._Pos._Scale = param._Position._Scale;
				tp._Pos._Order = param._Position._Order + 1;
				// Only the image quad shrinks when pressed; the label keeps its place and size.
				m_text = new StaticText(tp, m_rect, renderer);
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
		public override bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (!value && m_onTouch) // then touch aborted
				{
					// AbortTouch also restores the full-size image.
					AbortTouch();
				}
				m_enabled = value;
			}
		}

		//------------------------------------------------------------------------------------------
		public override bool visible
		{
			set
			{
				if (!value && m_onTouch)
				{
					AbortTouch();
				}

				// Visibility goes straight to the quads; no flag is stored for it.
				if (m_quad != null) m_quad.visible = value;
				if (m_text != null) m_text.visible = value;
			}
		}

		//------------------------------------------------------------------------------------------
		public override bool OnTouchBegin(int x, int y)
		{
			if (!m_enabled) return false;
			// A second begin while a touch is tracked first aborts the old one and restores the
			// full rect.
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
			if (!m_enabled) return false;

			// The pressed look follows the finger: moving out restores m_rect and moving back
			// shrinks it again, while the touch stays claimed.
			SetOnButton(m_onTouch && Pick(x, y));

			return m_onTouch;
		}

		//------------------------------------------------------------------------------------------
		public override bool OnTouchEnd(int x, int y)
		{
			if (!m_enabled) return false;

			if (!m_onTouch) return false;

			m_onTouch = false;
			// The full-size image is restored before the sound and the event.
			SetOnButton(false);

			if (Pick(x, y))
			{
				UI.PlaySound(m_sound);

				if (m_eventHandler != null && m_event != null)
				{
					m_eventHandler(m_event);
				}
			}

			// Any tracked touch is consumed, even one released outside that sends nothing.
			return true;
		}

		//------------------------------------------------------------------------------------------
		public override bool OnTouchAbort(int x, int y)
		{
			if (!m_enabled) return false;
			return AbortTouch();
		}

		//------------------------------------------------------------------------------------------
		private bool Pick(int x, int y)
		{
			return m_touchRect.Contains(new Vector2((float)x, (float)y));
		}

		//------------------------------------------------------------------------------------------
		private bool AbortTouch()
		{
			// Returns whether a touch was tracked, so callers can tell whether this button held
			// it.
			bool touch = m_onTouch;
			m_onTouch = false;
			SetOnButton(false);
			return touch;
		}

		//------------------------------------------------------------------------------------------
		private void SetOnButton(bool onButton)
		{
			// Skips the rect write when nothing changed, as on every move that stays inside or
			// stays outside.
			if (m_onButton == onButton) return;

			m_onButton = onButton;
			if (m_quad != null) m_quad.rect = m_onButton ? m_pressedRect : m_rect;
		}
	}
}
