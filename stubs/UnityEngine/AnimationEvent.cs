// Stand-in for UnityEngine (Unity 4.x): AnimationEvent, a function called by name (SendMessage) when an animation
// state's time passes `time` (seconds into the clip).
namespace UnityEngine
{
	public sealed class AnimationEvent
	{
		string m_functionName = "";
		float m_time;

		public AnimationEvent()
		{
		}

		public string functionName { get { return m_functionName; } set { m_functionName = value; } }
		public float time { get { return m_time; } set { m_time = value; } }

		internal AnimationEvent Copy()
		{
			AnimationEvent copy = new AnimationEvent();
			copy.m_functionName = m_functionName;
			copy.m_time = m_time;
			return copy;
		}
	}
}
