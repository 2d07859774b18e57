/*
 * A two-image toggle: two quads share one rect, and Show makes the checked or unchecked one
 * visible, or neither when hidden. A touch goes begin, then move, then end or abort. A begin
 * inside the touch rect captures the touch, and the state flips only if the end is inside as well.
 * An end outside still consumes the touch without flipping. Disabling or hiding the box drops a
 * touch in progress. Setting isChecked from code redraws the box but plays no sound and sends no
 * event.
 */
using System;
using UnityEngine;

namespace ui
{
	//------------------------------------------------------------------------------------------
	// a check box: a tap on it turns it over, plays its sound and sends its event with the new
	// state (bool) as the parameter
	//------------------------------------------------------------------------------------------
	public class CheckBox : Control
	{
		[Serializable]
		public class InspectorParams
		{
			public dr.ui.Style_Image _Unchecked;
			public dr.ui.Style_Image _Checked;
			public InspectorPos _Position;
			public AudioClip _Sound;

			public InspectorParams()
			{
				_Position = new InspectorPos();
			}
		}

		private Rect m_rect;
		private Rect m_touchRect;
		private Renderer2D.Quad m_uncheckedQuad;
		private Renderer2D.Quad m_checkedQuad;
		private AudioClip m_sound;
		private EventHandler m_eventHandler;
		private Event m_event;
		private bool m_onTouch;
		private bool m_checked;
		private bool m_visible = true;
		private bool m_enabled = true;

		//------------------------------------------------------------------------------------------
		public CheckBox(InspectorParams param, Rect relative, Renderer2D renderer, EventHandler eventHandler, Event e)
		{
			// With missing arguments the box keeps its defaults: no quads, zero rects, no handler,
			// so nothing is drawn and no event is sent.
			if (renderer == null || param == null || param._Position == null) return;

			m_eventHandler = eventHandler;
			m_event = e;
			m_sound = param._Sound;

			// The size comes from the unchecked image, or from the checked one if that is missing;
			// with neither it stays zero.
			dr.ui.Style_Image style = param._Unchecked ? param._Unchecked : param._Checked;

			Rect size = new Rect(0, 0, 0, 0);
			if (style)
			{
				size = new Rect(0, 0, style._Width, style._Height);
				UI.SizeFromUV(ref size, style._UV);
			}

			m_rect = UI.CalcRelativeRect(param._Position, (int)size.width, (int)size.height, relative);
			// Touches are tested against this rect, not against the drawn rect.
			m_touchRect = UI.CalcTouchRect(m_rect);

			m_uncheckedQuad = Image.CreateQuad(param._Unchecked, m_rect, param._Position._Order, renderer);
			m_checkedQuad = Image.CreateQuad(param._Checked, m_rect, param._Position._Order, renderer);

			// The box starts unchecked, so the unchecked quad is the one shown.
			Show();
		}

		//------------------------------------------------------------------------------------------
		public bool isChecked
		{
			get { return m_checked; }
			set
			{
				m_checked = value;
				Show();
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
				// Dropping the capture means a touch begun before disabling cannot flip the box
				// after it is re-enabled.
				if (!value) m_onTouch = false;
				m_enabled = value;
			}
		}

		//------------------------------------------------------------------------------------------
		public override bool visible
		{
			set
			{
				if (!value) m_onTouch = false;
				m_visible = value;
				Show();
			}
		}

		//------------------------------------------------------------------------------------------
		public override bool OnTouchBegin(int x, int y)
		{
			if (!m_enabled) return false;

			// A begin claims the touch only when it lands inside a visible box.
			m_onTouch = Pick(x, y);

			return m_onTouch;
		}

		//------------------------------------------------------------------------------------------
		public override bool OnTouchMove(int x, int y)
		{
			if (!m_enabled) return false;

			// A captured touch stays claimed wherever it moves.
			return m_onTouch;
		}

		//------------------------------------------------------------------------------------------
		public override bool OnTouchEnd(int x, int y)
		{
			if (!m_enabled) return false;

			if (!m_onTouch) return false;

			m_onTouch = false;

			// Press inside, drag out and release outside: nothing flips, but true is still
			// returned, so the end counts as handled.
			if (Pick(x, y))
			{
				// Going through the property redraws the quads before the sound and the event.
				isChecked = !m_checked;

				UI.PlaySound(m_sound);

				if (m_eventHandler != null && m_event != null)
				{
					// The event carries the configured name and the new state; flipping from
					// unchecked sends true.
					m_eventHandler(new Event(m_event.name, m_checked));
				}
			}

			return true;
		}

		//------------------------------------------------------------------------------------------
		public override bool OnTouchAbort(int x, int y)
		{
			if (!m_enabled) return false;

			// Returns whether this box held the touch, and clears the capture.
			bool touch = m_onTouch;
			m_onTouch = false;
			return touch;
		}

		//------------------------------------------------------------------------------------------
		private bool Pick(int x, int y)
		{
			// A hidden box can never be picked.
			if (!m_visible) return false;

			return m_touchRect.Contains(new Vector2((float)x, (float)y));
		}

		//------------------------------------------------------------------------------------------
		private void Show()
		{
			// When hidden, both quads are off whatever the state.
			if (m_uncheckedQuad != null) m_uncheckedQuad.visible = m_visible && !m_checked;
			if (m_checkedQuad != null) m_checkedQuad.visible = m_visible && m_checked;
		}
	}
}
