/*
 * Shows a money amount as a sign quad followed by a Number, laid out as one block. The constructor
 * looks up the style, builds the Number with the same position and creates the sign quad from the
 * numbers texture. Build runs once at the end of construction and again on each Value change. It
 * sizes the whole block from the digit count and moves the sign and the Number inside it. Without
 * a matching style no Number is created and Build does nothing.
 */
using System;
using UnityEngine;
using dr;

namespace ui
{
	//------------------------------------------------------------------------------------------
	// an amount of cash or coins: the money sign followed by the digits, in the style
	// dr.GlobalParams._MoneyStyles gives for _Style (the "insufficient" look when asked)
	//------------------------------------------------------------------------------------------
	public class MoneyControl : ControlBase
	{
		[Serializable]
		public class InspectorParams
		{
			public enum Type
			{
				Cash,
				Coins
			}

			public InspectorPos _Pos;
			public Type _Type;
			public bool _Insufficient;
			public dr.GlobalParams.MoneyStyles.Style _Style;

			public InspectorParams()
			{
				_Pos = new InspectorPos();
			}
		}

		private InspectorPos m_pos;
		private Rect m_relative;
		private dr.GlobalParams.MoneyStyle m_style;
		private Renderer2D.Quad m_sign;
		private Number m_number;
		private Rect m_rect;
		private int m_value;

		//------------------------------------------------------------------------------------------
		public MoneyControl(InspectorParams param, Rect relative, Renderer2D renderer)
		{
			if (renderer == null || param == null || param._Pos == null) return;

			m_pos = param._Pos;
			m_relative = relative;
			m_style = FindStyle(param);
			if (m_style == null || !m_style._NumbersStyle) return;

			Number.InspectorParams np = new Number.InspectorParams();
			np._Pos = m_pos;
			np._Style = m_style._NumbersStyle;
			m_number = new Number(np, relative, renderer);

			m_sign = renderer.CreateQuad(m_style._NumbersStyle._Texture, m_pos._Order);
			if (m_sign != null)
			{
				m_sign.uv = UI.CalcUVRect(m_style._SignUV, m_style._NumbersStyle._Texture);
			}

			Build();
		}

		//------------------------------------------------------------------------------------------
		public int Value
		{
			get { return m_value; }
			set
			{
				m_value = value;
				Build();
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
				if (m_sign != null) m_sign.visible = value;
				if (m_number != null) m_number.visible = value;
			}
		}

		//------------------------------------------------------------------------------------------
		private static dr.GlobalParams.MoneyStyle FindStyle(InspectorParams param)
		{
			dr.GlobalParams gp = dri.App.globalParams;
			if (!gp || gp._MoneyStyles == null) return null;

			// The first entry whose _Style matches wins. Within it, _Type picks coins or cash and
			// _Insufficient picks the variant.
			foreach (dr.GlobalParams.MoneyStyles ms in gp._MoneyStyles)
			{
				if (ms == null || ms._Style != param._Style) continue;

				if (param._Type == InspectorParams.Type.Coins)
					return param._Insufficient ? ms._InsufficientCoins : ms._Coins;

				return param._Insufficient ? ms._InsufficientCash : ms._Cash;
			}
			return null;
		}

		//------------------------------------------------------------------------------------------
		private void Build()
		{
			if (m_number == null) return;

			m_number.Value = m_value;

			Rect uv0 = m_style._NumbersStyle._UV0;
			Rect sign = m_style._SignUV;

			// The width is in unscaled texture pixels. A sign 30 wide, padding 4 and digits 20
			// wide give 30 + 4 + 4 × 20 = 114 for 1250. A minus sign gets no room, as Number draws
			// none.
			int digits = Mathf.Abs(m_value).ToString().Length;
			int width = (int)sign.width + m_style._SignPadding + (int)uv0.width * digits;
			int height = (int)Mathf.Max(sign.height, uv0.height);

			m_rect = UI.CalcRelativeRect(m_pos, width, height, m_relative);

			float scaleH = UI.GetScaleH(m_pos._Scale);
			float scaleV = UI.GetScaleV(m_pos._Scale);

			float signWidth = Mathf.Round(sign.width * scaleH);
			float signHeight = Mathf.Round(sign.height * scaleV);
			float numberHeight = Mathf.Round(uv0.height * scaleV);

			if (m_sign != null)
			{
				// The sign sits at the block's left edge, centred vertically. The sizes here are
				// scaled and rounded, while width and height above are not.
				m_sign.rect = new Rect(m_rect.x, m_rect.y + Mathf.Round((m_rect.height - signHeight) * 0.5f), signWidth, signHeight);
			}

			// Number places itself from the same InspectorPos, so it is moved here to just right
			// of the sign and the scaled padding, centred vertically.
			m_number.SetPos(
				(int)(m_rect.x + signWidth + Mathf.Round(m_style._SignPadding * scaleH)),
				(int)(m_rect.y + Mathf.Round((m_rect.height - numberHeight) * 0.5f)));
		}
	}
}
