// Stand-in for UnityEngine (Unity 4.x): Screen, the size of the display in pixels (960x640 unless
// UnityPlayer.SetScreen says otherwise).
using System;

namespace UnityEngine
{
	public sealed class Screen
	{
		internal static int s_width = 960;
		internal static int s_height = 640;

		Screen()
		{
		}

		public static int width { get { return s_width; } }
		public static int height { get { return s_height; } }
	}
}
