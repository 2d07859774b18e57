// Stand-in for UnityEngine (Unity 4.x): GUI (immediate-mode GUI); nothing is drawn.
namespace UnityEngine
{
	public class GUI
	{
		public static void Label(Rect position, string text, GUIStyle style)
		{
		}
	}
}
