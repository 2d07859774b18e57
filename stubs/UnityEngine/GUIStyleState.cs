// Stand-in for UnityEngine (Unity 4.x): GUIStyleState, the look of a GUIStyle in one state (held only).
namespace UnityEngine
{
	public sealed class GUIStyleState
	{
		public Color textColor { get; set; }
	}
}
