// Stand-in for UnityEngine (Unity 4.x): AudioClip, a sound asset: only its length (seconds) is held, nothing is
// heard. Resources JSON: {"asset":"AudioClip","length":1.5}.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		float m_length;

		internal AudioClip()
		{
		}

		public float length { get { return m_length; } internal set { m_length = value; } }
	}
}
