/*
 * A tab control that keeps a normal and a selected image quad on the same rect, plus an optional
 * centred label. Show picks which image is visible from the visible flag and the selected flag,
 * and the label follows only the visible flag. A touch counts only if it begins on the tab.
 * Releasing it inside the touch rect plays the sound and calls the handler. Selection changes only
 * through SetSelected from the caller.
 */
using System;
using UnityEngine;
using dr.ui;

namespace ui
{
	//------------------------------------------------------------------------------------------
	// a tab of a screen: shows _Image, or _SelectedImage once selected; a tap on it plays its
	// sound and sends its event (the screen then selects it)
	//------------------------------------------------------------------------------------------
	public class Tab : Control
	{
		[Serializable]
		public class InspectorParams
		{
			public dr.ui.Style_Image _Image;
			public dr.ui.Style_Image _SelectedImage;
			public InspectorPos _Position;
			public string _Text;
			public Fonts.FontStyle _Font = Fonts.FontStyle.Buttons;
			public AudioClip _Sound;

			public InspectorParams()
			{
				_Position = new InspectorPos();
				_Text = string.Empty;
			}
		}

		private Rect m_rect;
		private Rect m_touchRect;
		private Renderer2D.Quad m_quad;
		private Renderer2D.Quad m_selectedQuad;
		private StaticText m_text;
		private AudioClip m_sound;
		private EventHandler m_eventHandler;
		private Event m_event;
		private bool m_onTouch;
		private bool m_selected;
		private bool m_visible = true;
		private bool m_enabled = true;

		//------------------------------------------------------------------------------------------
		public Tab(InspectorParams param, Rect relative, Renderer2D renderer, EventHandler eventHandler, Event e)
		{
			if (renderer == null || param == null || param._Position == null) return;

			m_eventHandler = eventHandler;
			m_event = e;
			m_sound = param._Sound;

			// The size comes from _Image, or from _SelectedImage when there is none, and both
			// quads are placed on this one rect.
			dr.ui.Style_Image style = param._Image ? param._Image : param._SelectedImage;

			Rect size = new Rect(0, 0, 0, 0);
			if (style)
			{
				size = new Rect(0, 0, style._Width, style._Height);
				UI.SizeFromUV(ref size, style._UV);
			}

			m_rect = UI.CalcRelativeRect(param._Position, (int)size.width, (int)size.height, relative);
			// Hit tests use this touch rect, derived from the drawn rect, not m_rect itself.
			m_touchRect = UI.CalcTouchRect(m_rect);

			m_quad = Image.CreateQuad(param._Image, m_rect, param._Position._Order, renderer);
			m_selectedQuad = Image.CreateQuad(param._SelectedImage, m_rect, param._Position._Order, renderer);

			if (!string.IsNullOrEmpty(param._Text))
			{
				StaticText.InspectorParams tp = new StaticText.InspectorParams();
				tp._Text = param._Text;
				tp._Font = param._Font;
				tp._Pos._HAlign = HAlign.Center_C;
				tp._Pos._VAlign = VAlign.Center_C;
				tp._Pos._Scale = param._Position._Scale;
				// The label is centred in the tab rect with the tab's scale and an order one above
				// the images.
				tp._Pos._Order = param._Position._Order + 1;
				m_text = new StaticText(tp, m_rect, renderer);
			}

			// Applies the starting state: not selected, so the normal image is shown if it exists.
			Show();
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
				// Turning the tab off drops a touch in progress, so a later end sends no event.
				if (!value) m_onTouch = false;
				m_enabled = value;
			}
		}

		//------------------------------------------------------------------------------------------
		public override bool visible
		{
			set
			{
				// Hiding drops a tracked touch too, and Pick refuses hits while hidden.
				if (!value) m_onTouch = false;
				m_visible = value;
				Show();
			}
		}

		//------------------------------------------------------------------------------------------
		public void SetSelected(bool selected)
		{
			m_selected = selected;
			Show();
		}

		//------------------------------------------------------------------------------------------
		public override bool OnTouchBegin(int x, int y)
		{
			if (!m_enabled) return false;

			// A begin outside the rect clears any earlier tracked touch.
			m_onTouch = Pick(x, y);

			return m_onTouch;
		}

		//------------------------------------------------------------------------------------------
		public override bool OnTouchMove(int x, int y)
		{
			if (!m_enabled) return false;

			// Move keeps claiming a tracked touch but changes nothing on screen.
			return m_onTouch;
		}

		//------------------------------------------------------------------------------------------
		public override bool OnTouchEnd(int x, int y)
		{
			if (!m_enabled) return false;

			if (!m_onTouch) return false;

			m_onTouch = false;

			// The touch is consumed even when released outside, but then no sound or event
			// follows.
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
			if (!m_enabled) return false;

			// Reports whether a touch was being tracked, so the caller knows it was this tab's.
			bool touch = m_onTouch;
			m_onTouch = false;
			return touch;
		}

		//------------------------------------------------------------------------------------------
		private bool Pick(int x, int y)
		{
			if (!m_visible) return false;

			return m_touchRect.Contains(new Vector2((float)x, (float)y));
		}

		//------------------------------------------------------------------------------------------
		private void Show()
		{
			// Selection counts only if a selected quad exists. With m_selected true and no
			// selected quad, the normal image stays shown.
			bool selected = m_selected && m_selectedQuad != null;

			if (m_quad != null) m_quad.visible = m_visible && !selected;
			if (m_selectedQuad != null) m_selectedQuad.visible = m_visible && selected;
			if (m_text != null) m_text.visible = m_visible;
		}
	}
}
