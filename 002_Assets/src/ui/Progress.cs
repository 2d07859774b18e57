/*
 * Draws a bar that fills from its left edge in proportion to a value in 0..1, with an optional
 * knob at the end of the fill. The constructor fixes the layout once. With a background, the bar
 * rect is placed inside the background rect; without one, the bar takes the whole control rect.
 * Every value change runs Show, which crops the bar quad and its UV to the same fraction and moves
 * the knob. Derived controls can turn a screen x into a value through SetSlider and react to it in
 * OnChangeValue.
 */
using System;
using UnityEngine;

namespace ui
{
	//------------------------------------------------------------------------------------------
	// a progress bar: _Background at _Position, the _Bar at _BarPosition inside it, drawn as
	// far as value (0..1) goes, and an optional _Slider knob at the end of the bar
	//------------------------------------------------------------------------------------------
	public class Progress : Control
	{
		[Serializable]
		public class InspectorParams
		{
			public dr.ui.Style_Image _Background;
			public InspectorPos _Position;
			public dr.ui.Style_Image _Bar;
			public InspectorPos _BarPosition;
			public dr.ui.Style_Image _Slider;

			public InspectorParams()
			{
				_Position = new InspectorPos();
				_BarPosition = new InspectorPos();
			}
		}

		private Rect m_rect;
		private Rect m_barRect;
		private Rect m_barUV;
		private Rect m_knobSize;
		private Renderer2D.Quad m_background;
		private Renderer2D.Quad m_bar;
		private Renderer2D.Quad m_knob;
		private dr.ui.Style_Image m_barStyle;
		private float m_value;
		private bool m_visible = true;

		//------------------------------------------------------------------------------------------
		public Progress(InspectorParams param, Rect relative, Renderer2D renderer)
		{
			if (renderer == null || param == null || param._Position == null) return;

			// A missing bar style gives a zero size, so the rects are still computed.
			Rect barSize = StyleSize(param._Bar);

			if (param._Background)
			{
				Rect size = StyleSize(param._Background);
				m_rect = UI.CalcRelativeRect(param._Position, (int)size.width, (int)size.height, relative);
				m_barRect = UI.CalcRelativeRect(param._BarPosition, (int)barSize.width, (int)barSize.height, m_rect);
			}
			else
			{
				m_rect = UI.CalcRelativeRect(param._Position, (int)barSize.width, (int)barSize.height, relative);
				m_barRect = m_rect;
			}

			// Background, bar and knob get the orders order, order + 1 and order + 2.
			int order = param._Position._Order;

			if (param._Background)
			{
				m_background = renderer.CreateQuad(param._Background._Texture, order);
				if (m_background != null)
				{
					m_background.rect = m_rect;
					m_background.uv = UI.CalcUVRect(param._Background._UV, param._Background._Texture);
				}
			}

			m_barStyle = param._Bar;
			if (m_barStyle)
			{
				m_barUV = m_barStyle._UV;
				m_bar = renderer.CreateQuad(m_barStyle._Texture, order + 1);
			}

			if (param._Slider)
			{
				Rect size = StyleSize(param._Slider);
				// The knob's size is scaled here by hand, because Show places the knob itself
				// rather than through CalcRelativeRect.
				m_knobSize = new Rect(0, 0,
					Mathf.Round(size.width * UI.GetScaleH(param._Position._Scale)),
					Mathf.Round(size.height * UI.GetScaleV(param._Position._Scale)));

				m_knob = renderer.CreateQuad(param._Slider._Texture, order + 2);
				if (m_knob != null)
				{
					m_knob.uv = UI.CalcUVRect(param._Slider._UV, param._Slider._Texture);
				}
			}

			Show();
		}

		//------------------------------------------------------------------------------------------
		public float value
		{
			get { return m_value; }
			set
			{
				// Values outside 0..1 are clamped before the bar is drawn again.
				m_value = Mathf.Clamp01(value);
				Show();
			}
		}

		//------------------------------------------------------------------------------------------
		public override Rect rect
		{
			get { return m_rect; }
		}

		//------------------------------------------------------------------------------------------
		public override bool visible
		{
			set
			{
				m_visible = value;
				if (m_background != null) m_background.visible = value;
				if (m_bar != null) m_bar.visible = value;
				if (m_knob != null) m_knob.visible = value;
			}
		}

		//------------------------------------------------------------------------------------------
		protected bool isVisible
		{
			get { return m_visible; }
		}

		//------------------------------------------------------------------------------------------
		// the rect the bar runs along (the whole bar)
		//------------------------------------------------------------------------------------------
		protected Rect sliderRect
		{
			get { return m_barRect; }
		}

		//------------------------------------------------------------------------------------------
		// called when the value is moved by SetSlider
		//------------------------------------------------------------------------------------------
		protected virtual void OnChangeValue()
		{
		}

		//------------------------------------------------------------------------------------------
		// sets the value from a screen x along the slider rect
		//------------------------------------------------------------------------------------------
		protected void SetSlider(int x)
		{
			// With the bar at x 100 and width 200, x 175 gives 0.375 and x 50 clamps to 0. A zero
			// width gives 0. An unchanged value returns without calling OnChangeValue.
			float v = (m_barRect.width > 0) ? Mathf.Clamp01((x - m_barRect.x) / m_barRect.width) : 0;
			if (v == m_value) return;

			value = v;
			OnChangeValue();
		}

		//------------------------------------------------------------------------------------------
		private static Rect StyleSize(dr.ui.Style_Image style)
		{
			if (!style) return new Rect(0, 0, 0, 0);

			Rect size = new Rect(0, 0, style._Width, style._Height);
			UI.SizeFromUV(ref size, style._UV);
			return size;
		}

		//------------------------------------------------------------------------------------------
		private void Show()
		{
			// With the bar at x 100, width 200 and value 0.25, end is 150. The bar quad is then 50
			// wide and shows the left quarter of its UV, so the texture is cut, not squeezed.
			float end = m_barRect.x + Mathf.Round(m_barRect.width * m_value);

			if (m_bar != null)
			{
				Rect r = m_barRect;
				r.width = end - m_barRect.x;

				Rect uv = m_barUV;
				uv.width = m_barUV.width * m_value;

				m_bar.rect = r;
				m_bar.uv = UI.CalcUVRect(uv, m_barStyle._Texture);
			}

			if (m_knob != null)
			{
				// The knob is centred on the end of the fill and on the bar's vertical centre. A
				// 20 × 20 knob at end 150 starts at x 140.
				m_knob.rect = new Rect(
					end - Mathf.Round(m_knobSize.width * 0.5f),
					m_barRect.center.y - Mathf.Round(m_knobSize.height * 0.5f),
					m_knobSize.width,
					m_knobSize.height);
			}
		}
	}
}
