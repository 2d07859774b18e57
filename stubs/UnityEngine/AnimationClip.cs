// Stand-in for UnityEngine (Unity 4.x): AnimationClip, an animation asset: its length, frame rate, wrap mode and
// events (no curves: nothing is posed). Resources JSON sets length/frameRate/wrapMode, e.g.
// {"asset":"AnimationClip","length":1.2,"frameRate":30}.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		float m_length;
		float m_frameRate = 60f;
		WrapMode m_wrapMode;
		List<AnimationEvent> m_events = new List<AnimationEvent>();

		internal AnimationClip()
		{
		}

		public float length { get { return m_length; } internal set { m_length = value; } }
		public float frameRate { get { return m_frameRate; } internal set { m_frameRate = value; } }
		public WrapMode wrapMode { get { return m_wrapMode; } set { m_wrapMode = value; } }

		// the clip keeps its own copy of the event (the caller may reuse its object)
		public void AddEvent(AnimationEvent evt)
		{
			m_events.Add(evt.Copy());
			m_events.Sort((a, b) => a.time.CompareTo(b.time));
		}

		internal List<AnimationEvent> events { get { return m_events; } }

		internal override Object CloneAsset()
		{
			AnimationClip copy = (AnimationClip)base.CloneAsset();
			copy.m_events = new List<AnimationEvent>();
			foreach (AnimationEvent e in m_events)
				copy.m_events.Add(e.Copy());
			return copy;
		}
	}
}
