/*
 * Wraps one shared System.Random behind static helpers for ints, floats, signed floats and
 * letter-digit strings. The float and signed helpers all go through Value, and the int and string
 * helpers call the generator directly. Empty or reversed ranges return a fixed value instead of
 * throwing.
 */
using System;

namespace dr
{
	//--------------------------------------------------------------------------------
	//Rand
	//the game's random numbers: one generator, seeded anew at each launch as Unity's Random is
	//--------------------------------------------------------------------------------
	public static class Rand
	{
		/// <summary>
		/// RandomString picks from these 62 characters, each with equal chance per position.
		/// </summary>
		const string CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

		/// <summary>
		/// Every helper draws from this one generator, so all calls share one sequence.
		/// </summary>
		static System.Random m_random = new System.Random();

		//--------------------------------------------------------------------------------
		//Random
		//0 <= result < n
		//--------------------------------------------------------------------------------
		public static int Random(int n)
		{
			// A zero or negative n returns 0 without drawing a number.
			if (n <= 0) return 0;
			return m_random.Next(n);
		}

		//--------------------------------------------------------------------------------
		//min <= result < max
		//--------------------------------------------------------------------------------
		public static int Random(int min, int max)
		{
			// An empty or reversed range returns min, so Random(5, 5) gives 5.
			if (max <= min) return min;
			return m_random.Next(min, max);
		}

		//--------------------------------------------------------------------------------
		//min <= result <= max
		//--------------------------------------------------------------------------------
		public static float Random(float min, float max)
		{
			// Value scales into the range: with min 2, max 6 and Value 0.25 the result is 2 + 4 *
			// 0.25 = 3.
			return min + (max - min) * Value;
		}

		//--------------------------------------------------------------------------------
		//Random_2S
		//-v <= result <= v
		//--------------------------------------------------------------------------------
		public static float Random_2S(float v)
		{
			// Value_2S scales by v: with v 3 and Value_2S 0.5 the result is 1.5.
			return v * Value_2S;
		}

		//--------------------------------------------------------------------------------
		//RandomString
		//--------------------------------------------------------------------------------
		public static string RandomString(int length)
		{
			// A negative length is clamped to zero and gives an empty string.
			char[] s = new char[length > 0 ? length : 0];
			for (int i = 0; i < s.Length; ++i)
				s[i] = CHARS[m_random.Next(CHARS.Length)];
			return new string(s);
		}

		//--------------------------------------------------------------------------------
		//Value
		//0 <= result <= 1
		//--------------------------------------------------------------------------------
		public static float Value { get { return (float)m_random.NextDouble(); } }
		/// <summary>
		/// Lower-case alias that returns the same draw as Value.
		/// </summary>
		public static float value { get { return Value; } }

		//--------------------------------------------------------------------------------
		//Value_2S
		//-1 <= result <= 1
		//--------------------------------------------------------------------------------
		public static float Value_2S { get { return Value * 2.0f - 1.0f; } }
	}
}
