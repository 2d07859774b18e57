// Stand-in for UnityEngine (Unity 4.x): AnimationCurve, a curve of keys evaluated by Hermite
// interpolation between them and clamped outside them (data comes from Resources JSON: "keys").
using System;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] m_keys = new Keyframe[0];

		public AnimationCurve()
		{
		}

		// keys in time order
		public Keyframe[] keys
		{
			get { return (Keyframe[])m_keys.Clone(); }
			set
			{
				m_keys = value != null ? (Keyframe[])value.Clone() : new Keyframe[0];
				Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public float Evaluate(float time)
		{
			int count = m_keys.Length;
			if (count == 0)
				return 0f;
			if (count == 1 || time <= m_keys[0].time)
				return m_keys[0].value;
			if (time >= m_keys[count - 1].time)
				return m_keys[count - 1].value;
			int i = 1;
			while (m_keys[i].time < time)
				i++;
			Keyframe k0 = m_keys[i - 1];
			Keyframe k1 = m_keys[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f)
				return k1.value;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
				return k0.value;	// a stepped key holds its value
			float t = (time - k0.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}
	}
}
