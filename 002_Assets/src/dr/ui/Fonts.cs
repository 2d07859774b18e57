/*
 * Builds bitmap fonts from text glyph tables and serves glyph rectangles for drawing text. Init
 * turns each Inspector-assigned InspectorFont into a Font and stores it in a static array indexed
 * by FontStyle. GetFont reads from that array. Each Font parses its table once in the constructor
 * into a dense per-character grid. Lookups fold ASCII lowercase to uppercase before indexing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using dr.render;
using UnityEngine;

namespace dr.ui
{
	public class Fonts : MonoBehaviour
	{
		public enum FontStyle
		{
			Default, Default_Green, Default_Yellow, Buttons, Buttons_Gray, BigText_Yellow, Head
		}

		/// <summary>
		/// Per-style settings set in the Inspector: the glyph texture, the glyph table text, the
		/// letters used to measure the visible height, and extra pixels added to every advance.
		/// </summary>
		[Serializable]
		public class InspectorFont
		{
			public ResourceTexture _Texture;
			public TextAsset _FontParams;
			public string _HeightAlignLetters;
			public int _ExtraAdvance = 0;
		}

		public InspectorFont _DefaultFont;
		public InspectorFont _DefaultFont_Green;
		public InspectorFont _DefaultFont_Yellow;
		public InspectorFont _ButtonsFont;
		public InspectorFont _ButtonsFont_Gray;
		public InspectorFont _BigText_Yellow;
		public InspectorFont _Head;

		public class Font
		{
			/// <summary>
			/// One row per character code from m_minChar to m_maxChar, indexed by code minus
			/// m_minChar; the columns follow the index fields below. Codes absent from the table
			/// get all-zero rows.
			/// </summary>
			private short[,] m_chars;

			private int m_minChar;
			private int m_maxChar;
			private int m_height;
			private int m_yShift;
			private int m_extraAdvance;
			
			private ResourceTexture m_texture;

			/// <summary>
			/// Column indices into m_chars rows; _id is 0. Column k is read from token k+1 of a
			/// glyph line, since token 0 is the line's keyword.
			/// </summary>
			private readonly int _id;
			private readonly int _x = 1;
			private readonly int _y = 2;
			private readonly int _width = 3;
			private readonly int _height = 4;
			private readonly int _xoffset = 5;
			private readonly int _yoffset = 6;
			private readonly int _xadvance = 7;

			public Font(InspectorFont f)
			{
				m_texture = f._Texture;
				m_extraAdvance = f._ExtraAdvance;
				LoadFont(f._FontParams, f._HeightAlignLetters);
			}

			private static readonly Rect EMPTY = new Rect(0, 0, 0, 0);

			/// <summary>
			/// Returns with m_chars still null when fontData is missing. Every lookup then yields
			/// an empty Rect. The loop body runs once: each break jumps to the error log, and
			/// success returns.
			/// </summary>
			private void LoadFont(TextAsset fontData, string heightAlignLetters)
			{
				if (!fontData)
					return;

				List<int> ids = new List<int>(256);
				Dictionary<int, short[]> rawChars = new Dictionary<int, short[]>(256);

				int lineHeight = 0;
				while (true)
				{
					TextReader reader = new StringReader(fontData.text);

					// Noting the format of lines
					reader.ReadLine();

					// Getting line height
					string line = reader.ReadLine();
					if (line == null)
						break;

					string[] pr = line.Split(' ');
					if (pr.Length < 2)
						break;

					lineHeight = GetValue(pr[1]);

					// Common line
					reader.ReadLine();

					// Characters count
					line = reader.ReadLine();
					if (line == null)
						break;

					pr = line.Split('=');
					if (pr.Length != 2)
						break;

					int count;
					if (!int.TryParse(pr[1], out count))
						break;
					// At most 256 glyph lines are read; extra entries are ignored.
					if (count > 256)
						count = 256;

					for (int i = 0; i < count; ++i)
					{
						line = reader.ReadLine();
						if (line == null)
							break;
						
						pr = line.Split(' ');
						// A glyph line must have exactly 11 space-separated tokens. A shorter line
						// or a repeated id stops reading but keeps the glyphs already read.
						if (pr.Length != 11)
							break;
						short[] cdata = new short[8];
						cdata[_id] = GetValue(pr[_id + 1]);
						cdata[_x] = GetValue(pr[_x + 1]);
						cdata[_y] = GetValue(pr[_y + 1]);
						cdata[_width] = GetValue(pr[_width + 1]);
						cdata[_height] = GetValue(pr[_height + 1]);
						cdata[_xoffset] = GetValue(pr[_xoffset + 1]);
						cdata[_yoffset] = GetValue(pr[_yoffset + 1]);
						cdata[_xadvance] = GetValue(pr[_xadvance + 1]);
						if (rawChars.ContainsKey(cdata[0]))
							break;
						rawChars.Add(cdata[0], cdata);
						ids.Add(cdata[0]);
					}

					if (ids.Count == 0)
						break;

					ids.Sort();
					m_minChar = ids[0];
					m_maxChar = ids[ids.Count - 1];

					// Example: ids 32, 33 and 35 give a 4-row grid; row 2 (code 34) is zero-filled
					// because the id at j does not match, so j only advances on a match.
					int _count = m_maxChar - m_minChar + 1;
					m_chars = new short[_count, 8];
					for (int i = 0, j = 0; i < _count; ++i)
					{
						int d = ids[j] - m_minChar;
						if (d != i)
						{
							for (int _j = 0; _j < 8; ++_j)
								m_chars[i, _j] = 0;
						}
						else
						{
							short[] cData = rawChars[ids[j]];
							for (int _j = 0; _j < 8; ++_j)
								m_chars[i, _j] = cData[_j];

							++j;
						}
					}

					// Aligning by height

					int minYOffset = 0;
					int maxHeight = 0;
					int height = int.MaxValue;
					int maxBottom = int.MinValue;

					// Takes the smallest yoffset and the largest yoffset+height among the listed
					// letters. Letters outside the table are skipped; with none found, both stay
					// 0.
					if (heightAlignLetters != null)
					{
						foreach (char c in heightAlignLetters)
						{
							if (c < m_minChar || c > m_maxChar)
								continue;
							int h = m_chars[c - m_minChar, _yoffset];
							if (h < height)
								height = h;
							int b = m_chars[c - m_minChar, _height];
							if (maxBottom < h + b)
								maxBottom = h + b;
						}

						if (height != int.MaxValue)
							minYOffset = height;
						if (maxBottom != int.MinValue)
							maxHeight = maxBottom;
					}

					m_height = maxHeight - minYOffset;
					// Example: A (yoffset 5, height 20) and B (yoffset 4, height 21) give
					// minYOffset 4 and m_height 21. With lineHeight 32, m_yShift = ceil(11/2) - 4
					// - 4 = -2.
					m_yShift = Mathf.CeilToInt((lineHeight - m_height) / 2.0f) - minYOffset - minYOffset;

					// Done
					return;
				}

				DR_LOG.Error("invalid font data");
			}

			/// <summary>
			/// Parses "key=value" tokens, returning 0 when there is not exactly one '=' or the
			/// value is not an integer. Parsed values are narrowed to short.
			/// </summary>
			private short GetValue(string s)
			{
				String[] parts = s.Split('=');
				if (parts.Length != 2)
					return 0;
				int len;
				return int.TryParse(parts[1], out len) ? (short)len : (short)0;
			}

			public ResourceTexture texture
			{
				get { return m_texture; }
			}

			/// <summary>
			/// Rect holds the glyph's offset (y shifted by m_yShift) and size. Out-of-range
			/// characters set advance to 0, but with no table loaded advance is left unchanged.
			/// </summary>
			public Rect GetCharRect(int c, ref int advance)
			{
				if (m_chars == null)
					return EMPTY;

				c = ToUpper(c);

				if (!Valid(c))
				{
					advance = 0;
					return EMPTY;
				}
				c -= m_minChar;
				advance = m_chars[c, _xadvance] + m_extraAdvance;
				return new Rect(m_chars[c, _xoffset], m_chars[c, _yoffset] + m_yShift, m_chars[c, _width], m_chars[c, _height]);
			}

			public Rect GetCharRect(int c)
			{
				if (m_chars == null)
					return EMPTY;

				c = ToUpper(c);

				if (!Valid(c))
					return EMPTY;
				c -= m_minChar;
				return new Rect(m_chars[c, _xoffset], m_chars[c, _yoffset] + m_yShift, m_chars[c, _width], m_chars[c, _height]);
			}

			/// <summary>
			/// Pixel position and size of the glyph in the texture, not normalized coordinates.
			/// </summary>
			public Rect GetCharUVRect(int c)
			{
				if (m_chars == null)
					return EMPTY;

				c = ToUpper(c);

				if (!Valid(c))
					return EMPTY;
				c -= m_minChar;
				return new Rect(m_chars[c, _x], m_chars[c, _y], m_chars[c, _width], m_chars[c, _height]);
			}

			/// <summary>
			/// Width is the sum of xadvance plus m_extraAdvance over characters in range; others
			/// are skipped. x is the negated xoffset of the first character, and only if that
			/// character is in range.
			/// </summary>
			public Rect CalcTextRect(string text)
			{
				if (m_chars == null)
					return EMPTY;

				if (text.Length == 0)
					return EMPTY;

				Rect rect = new Rect(0, 0, 0, 0);

				for (int i = 0; i<text.Length; ++i)
				{
					int c = ToUpper(text[i]);
					if (!Valid(c))
						continue;
					c -= m_minChar;
					if (i == 0)
						rect.x = -m_chars[c, _xoffset];
					rect.width += m_chars[c, _xadvance] + m_extraAdvance;
				}
				rect.height = m_height;
				return rect;
			}

			private bool Valid(int c)
			{
				return m_chars != null && c >= m_minChar && c <= m_maxChar;
			}

			/// <summary>
			/// Only ASCII a–z are folded, so lowercase text draws with the uppercase glyphs.
			/// </summary>
			private int ToUpper(int c)
			{
				if (c >= 'A' && c <= 'Z')
					return c;
				if (c >= 'a' && c <= 'z')
					return c + ('A' - 'a');
				return c;
			}
		}

		/// <summary>
		/// Shared by every Fonts component; each Init call replaces it.
		/// </summary>
		private static Font[] m_fonts;

		public void Init()
		{
			m_fonts = new Font[7];

			m_fonts[(int)FontStyle.Default] = new Font(_DefaultFont);
			m_fonts[(int)FontStyle.Default_Green] = new Font(_DefaultFont_Green);
			m_fonts[(int)FontStyle.Default_Yellow] = new Font(_DefaultFont_Yellow);
			m_fonts[(int)FontStyle.Buttons] = new Font(_ButtonsFont);
			m_fonts[(int)FontStyle.Buttons_Gray] = new Font(_ButtonsFont_Gray);
			m_fonts[(int)FontStyle.BigText_Yellow] = new Font(_BigText_Yellow);
			m_fonts[(int)FontStyle.Head] = new Font(_Head);
		}

		/// <summary>
		/// Returns null until Init has run.
		/// </summary>
		public static Font GetFont(FontStyle style)
		{
			if (m_fonts == null || m_fonts.Length <= (int)style)
				return null;

			return m_fonts[(int)style];
		}
	}
}
