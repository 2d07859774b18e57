/*
 * Array helpers that accept null: one compares string arrays, the other converts a string to ASCII
 * bytes.
 */
namespace dr.utils
{
	//--------------------------------------------------------------------------------
	//Array
	//--------------------------------------------------------------------------------
	public static class Array
	{
		//--------------------------------------------------------------------------------
		//Compare
		//true when both hold the same strings in the same order
		//--------------------------------------------------------------------------------
		public static bool Compare(string[] a, string[] b)
		{
			// Two nulls are equal; a single null is unequal.
			if (a == null || b == null) return a == b;
			if (a.Length != b.Length) return false;
			for (int i = 0; i < a.Length; ++i)
			{
				// The == operator on strings compares ordinally and is case-sensitive.
				if (a[i] != b[i]) return false;
			}
			return true;
		}

		//--------------------------------------------------------------------------------
		//StringToAscii
		//--------------------------------------------------------------------------------
		public static byte[] StringToAscii(string s)
		{
			// A null string gives an empty array, and characters outside ASCII become '?'.
			if (s == null) return new byte[0];
			return System.Text.Encoding.ASCII.GetBytes(s);
		}
	}
}
