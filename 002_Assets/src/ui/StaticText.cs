/*
 * Draws one line of text as one renderer quad per visible glyph and places it inside a parent
 * rect. The constructor copies the position, font and parent rect, then calls SetText, which runs
 * Build. Build measures the text, places m_rect with UI.CalcRelativeRect, and fills quads from a
 * pool that grows but never shrinks. Quads left over from a longer earlier text are hidden, and
 * m_usedQuads marks how many belong to the current text, so the visible setter touches only those.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using dr.ui;

namespace ui
{
	//------------------------------------------------------------------------------------------
	// one line of text drawn with a bitmap font of dr.ui.Fonts, one quad per letter
	//------------------------------------------------------------------------------------------
	public class StaticText : Control
	{
		[Serializable]
		public class InspectorParams
		{
			public string _Text;
			public InspectorPos _Pos;
			public Fonts.FontStyle _Font;

			public InspectorParams()
			{
				_Text = string.Empty;
				_Pos = new InspectorPos();
			}
		}

		[Serializable]
		public class InspectorParamsExt : InspectorParams
		{
			public InspectorPlatforms _Platforms;

			public InspectorParamsExt()
			{
				_Platforms = new InspectorPlatforms();
			}
		}

		private Renderer2D m_renderer;
		private InspectorPos m_pos;
		private Fonts.FontStyle m_font;
		private Rect m_relative;
		private string m_text = string.Empty;
		private Rect m_rect;
		private List<Renderer2D.Quad> m_quads = new List<Renderer2D.Quad>();
		private int m_usedQuads;
		private bool m_visible = true;

		//------------------------------------------------------------------------------------------
		public StaticText(InspectorParams param, Rect relative, Renderer2D renderer)
		{
			// On missing input m_renderer stays null, so Build returns at once and the text keeps
			// a zero rect and no quads.
			if (renderer == null || param == null || param._Pos == null) return;

			m_renderer = renderer;
			m_pos = param._Pos;
			m_font = param._Font;
			m_relative = relative;

			InspectorParamsExt ext = param as InspectorParamsExt;
			// A platform block that is present but disabled leaves the glyph quads built but
			// hidden.
			if (ext != null && ext._Platforms != null && !ext._Platforms.enabled)
			{
				m_visible = false;
			}

			SetText(param._Text);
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
				for (int i = 0; i < m_usedQuads; i++)
				{
					m_quads[i].visible = value;
				}
			}
		}

		//------------------------------------------------------------------------------------------
		public void SetText(string text)
		{
			// Null is treated as empty, so Build places a 0x0 rect and hides every pooled quad.
			m_text = (text != null) ? text : string.Empty;
			Build();
		}

		//------------------------------------------------------------------------------------------
		public void SetRelativeRect(Rect relative)
		{
			m_relative = relative;
			Build();
		}

		//------------------------------------------------------------------------------------------
		private void Build()
		{
			if (m_renderer == null) return;

			Fonts.Font font = Fonts.GetFont(m_font);

			// Without a font the text measures 0x0 but m_rect is still placed, and no quads are
			// drawn.
			Rect textRect = (font != null) ? font.CalcTextRect(m_text) : new Rect(0, 0, 0, 0);

			m_rect = UI.CalcRelativeRect(m_pos, (int)textRect.width, (int)textRect.height, m_relative);

			int used = 0;

			if (font != null && font.texture != null)
			{
				float scaleH = UI.GetScaleH(m_pos._Scale);
				float scaleV = UI.GetScaleV(m_pos._Scale);
				// x is the pen position in unscaled font units. Each glyph offset is added first,
				// then the sum is scaled and rounded, e.g. x=10, r.x=2, scaleH=1.5 gives
				// round(18)=18.
				float x = textRect.x;

				for (int i = 0; i < m_text.Length; i++)
				{
					int advance = 0;
					Rect r = font.GetCharRect(m_text[i], ref advance);
					Rect uv = font.GetCharUVRect(m_text[i]);

					// Glyphs with an empty rect take no quad but still move the pen by their
					// advance.
					if (r.width > 0 && r.height > 0)
					{
						Renderer2D.Quad q = GetQuad(used, font);
						// If the renderer cannot create a quad, the letters after it are not
						// drawn.
						if (q == null) break;

						q.rect = new Rect(
							m_rect.x + Mathf.Round((x + r.x) * scaleH),
							m_rect.y + Mathf.Round(r.y * scaleV),
							Mathf.Round(r.width * scaleH),
							Mathf.Round(r.height * scaleV));
						q.uv = UI.CalcUVRect(uv, font.texture);
						q.visible = m_visible;
						used++;
					}

					x += advance;
				}
			}

			// Quads from a longer earlier text stay in the pool, hidden, for reuse.
			for (int i = used; i < m_quads.Count; i++)
			{
				m_quads[i].visible = false;
			}

			m_usedQuads = used;
		}

		//------------------------------------------------------------------------------------------
		private Renderer2D.Quad GetQuad(int index, Fonts.Font font)
		{
			// A reused quad keeps the texture it was created with; Build sets only its rect, uv
			// and visibility.
			if (index < m_quads.Count) return m_quads[index];

			Renderer2D.Quad q = m_renderer.CreateQuad(font.texture, m_pos._Order);
			if (q != null) m_quads.Add(q);

			return q;
		}
	}
}
