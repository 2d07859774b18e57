// Stand-in for UnityEngine (Unity 4.x): TrailRenderer, a trail behind a moving object (nothing is drawn).
namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's, this one has no time, startWidth, endWidth or autodestruct.
	/// </summary>
	public sealed class TrailRenderer : Renderer
	{
	}
}
