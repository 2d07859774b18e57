/*
 * Draws an int as a row of digit quads from one texture. Build is the only place that lays the
 * digits out. It formats the value, places the block from the InspectorPos and the relative rect
 * plus any shift SetPos added, then points one quad per digit at that digit's cell in the texture.
 * Quads come from a pool that only grows; the ones a shorter number leaves over are hidden, not
 * freed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ui
{
	//------------------------------------------------------------------------------------------
	// a whole number drawn with the digit images of a Style_Number: the digits 0..9 lie in a row
	// in its texture, the first one at _UV0, each _UV0.width wide
	//------------------------------------------------------------------------------------------
	public class Number : ControlBase
	{
		[Serializable]
		public class InspectorParams
		{
			public InspectorPos _Pos;
			public dr.ui.Style_Number _Style;

			public InspectorParams()
			{
				_Pos = new InspectorPos();
			}
		}

		private Renderer2D m_renderer;
		private InspectorPos m_pos;
		private dr.ui.Style_Number m_style;
		private Rect m_relative;
		private Rect m_rect;
		private int m_value;
		/// <summary>
		/// Offsets that SetPos adds on top of the aligned position; Build applies them again each
		/// time.
		/// </summary>
		private int m_shiftX;
		private int m_shiftY;
		private List<Renderer2D.Quad> m_quads = new List<Renderer2D.Quad>();
		private int m_usedQuads;
		private bool m_visible = true;

		//------------------------------------------------------------------------------------------
		public Number(InspectorParams param, Rect relative, Renderer2D renderer)
		{
			if (renderer == null || param == null || param._Pos == null) return;

			m_renderer = renderer;
			m_pos = param._Pos;
			m_style = param._Style;
			m_relative = relative;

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
				m_visible = value;
				// Only the quads in use are touched, so pool quads that Build hid stay hidden when
				// the number is shown.
				for (int i = 0; i < m_usedQuads; i++)
				{
					m_quads[i].visible = value;
				}
			}
		}

		//------------------------------------------------------------------------------------------
		// top left corner of the number on the screen
		//------------------------------------------------------------------------------------------
		public void SetPos(int x, int y)
		{
			// The shift grows by the distance from the current rect, so after Build the rect
			// starts at x, y. With an aligned x of 100 and no shift, SetPos(130, y) makes the
			// shift 30 and the rect x 130.
			m_shiftX += x - (int)m_rect.x;
			m_shiftY += y - (int)m_rect.y;
			Build();
		}

		//------------------------------------------------------------------------------------------
		public void GetPos(out int x, out int y)
		{
			x = (int)m_rect.x;
			y = (int)m_rect.y;
		}

		//------------------------------------------------------------------------------------------
		private void Build()
		{
			if (m_renderer == null || !m_style) return;

			string digits = m_value.ToString();
			Rect uv0 = m_style._UV0;

			int count = 0;
			foreach (char c in digits)
			{
				// Only digit characters count, so the minus of a negative value takes no cell and
				// -42 is drawn as 42.
				if (c >= '0' && c <= '9') count++;
			}

			m_rect = UI.CalcRelativeRect(m_pos, (int)uv0.width * count, (int)uv0.height, m_relative);
			m_rect.x += m_shiftX;
			m_rect.y += m_shiftY;

			float digitWidth = Mathf.Round(uv0.width * UI.GetScaleH(m_pos._Scale));

			int used = 0;
			foreach (char c in digits)
			{
				if (c < '0' || c > '9') continue;

				Renderer2D.Quad q = GetQuad(used);
				// If the renderer gives no quad, the remaining digits are left out.
				if (q == null) break;

				int d = c - '0';
				q.rect = new Rect(m_rect.x + digitWidth * used, m_rect.y, digitWidth, m_rect.height);
				// Digit d is read d cells to the right of _UV0. With _UV0.x 0 and a width of 20, a
				// 3 comes from x 60 to 80.
				q.uv = UI.CalcUVRect(new Rect(uv0.x + uv0.width * d, uv0.y, uv0.width, uv0.height), m_style._Texture);
				q.visible = m_visible;
				used++;
			}

			for (int i = used; i < m_quads.Count; i++)
			{
				m_quads[i].visible = false;
			}

			m_usedQuads = used;
		}

		//------------------------------------------------------------------------------------------
		private Renderer2D.Quad GetQuad(int index)
		{
			if (index < m_quads.Count) return m_quads[index];

			Renderer2D.Quad q = m_renderer.CreateQuad(m_style._Texture, m_pos._Order);
			if (q != null) m_quads.Add(q);

			return q;
		}
	}
}
