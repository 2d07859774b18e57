/*
 * Turns touch input into slider positions on top of Progress and reports each value change as an
 * event. A touch must begin inside the touch rect while the slider is enabled and visible; moves
 * and the end then keep calling SetSlider until the touch ends or is aborted, and disabling the
 * slider aborts it.
 */
using System;
using UnityEngine;

namespace ui
{
	public class Slider : Progress {

		[Serializable]
		public class InspectorParams : Progress.InspectorParams
		{
		}

		private bool m_onTouch;
		private bool m_enabled = true;
		private Control.EventHandler m_eventHandler;
		private Event m_event;
		private Rect m_touchRect;

		public Slider(Slider.InspectorParams param, Rect relative, Renderer2D renderer, Control.EventHandler eventHandler, Event e)
			: base(param, relative, renderer)
		{
			// With a null renderer or param, the handler and event stay unset, so OnChangeValue
			// never sends anything.
			if (renderer == null || param == null) {
				return;
			}
			m_eventHandler = eventHandler;
			m_event = e;
			m_touchRect = UI.CalcTouchRect(sliderRect);
		}

		public override bool enabled {
			get {
				return m_enabled;
			}
			set {
				if (!value && m_onTouch) {
					AbortTouch();
				}
				m_enabled = value;
			}
		}

		public override bool OnTouchBegin(int x, int y) {
			if (!m_enabled) {
				return false;
			}
			// A new begin during an active touch drops the old touch before testing the new point.
			if (m_onTouch) {
				OnTouchAbort(x, y);
				m_onTouch = false;
			}
			if (!Pick(x, y)) {
				return false;
			}
			SetSlider(x);
			m_onTouch = true;
			return true;
		}

		public override bool OnTouchMove(int x, int y) {
			if (!m_enabled || !m_onTouch) {
				return false;
			}
			SetSlider(x);

			return true;
		}

		public override bool OnTouchEnd(int x, int y) {
			if (!m_enabled) {
				return false;
			}
			if (!m_onTouch) {
				return false;
			}
			SetSlider(x);
			m_onTouch = false;

			return true;
		}

		public override bool OnTouchAbort(int x, int y) {
			if (!m_enabled) {
				return false;
			}
			return AbortTouch();
		}

		protected override void OnChangeValue()
		{
			if (m_eventHandler != null && m_event != null) {
				// Each change sends a new Event with the configured name and the current value.
				m_eventHandler(new Event(m_event.name, value));
			}
		}

		private bool Pick(int x, int y) {
			if (!isVisible) {
				return false;
			}
			return m_touchRect.Contains(new Vector2(x, y));
		}

		private bool AbortTouch() {
			// Returns whether a touch was active, so OnTouchAbort reports true only when it
			// cancelled one.
			bool on = m_onTouch;
			m_onTouch = false;

			return on;
		}

	}

}
