// Stand-in for UnityEngine (Unity 4.x): Color, RGBA in 0..1.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's Color, this stub has only four named colours and no arithmetic or comparison
	/// operators.
	/// </summary>
	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public Color(float r, float g, float b)
			: this(r, g, b, 1f)
		{
		}

		public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color cyan { get { return new Color(0f, 1f, 1f, 1f); } }
		public static Color magenta { get { return new Color(1f, 0f, 1f, 1f); } }

		// the colour converted from gamma (sRGB) to linear space; alpha unchanged
		public Color linear
		{
			get { return new Color(GammaToLinear(r), GammaToLinear(g), GammaToLinear(b), a); }
		}

		static float GammaToLinear(float c)
		{
			if (c <= 0.04045f)
				return c / 12.92f;
			if (c < 1f)
				return (float)Math.Pow((c + 0.055) / 1.055, 2.4);
			return (float)Math.Pow(c, 2.2);
		}

		public static Color Lerp(Color a, Color b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
		}
	}
}
