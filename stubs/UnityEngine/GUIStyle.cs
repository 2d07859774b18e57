// Stand-in for UnityEngine (Unity 4.x): GUIStyle, how GUI text is laid out (held only).
namespace UnityEngine
{
	public sealed class GUIStyle
	{
		GUIStyleState m_normal = new GUIStyleState();

		public TextAnchor alignment { get; set; }
		public GUIStyleState normal { get { return m_normal; } set { m_normal = value; } }
	}
}
