/*
 * Works like LerpFloat for a Vector3 but has no SetValue or SetTo: Reset sets the endpoints and
 * the duration, and each Update(dt) moves Value along the straight line until OnEnd.
 */
using UnityEngine;

namespace dr
{
	//--------------------------------------------------------------------------------
	//LerpVector3
	//a point that goes linearly from one position to another in a given time
	//--------------------------------------------------------------------------------
	public class LerpVector3
	{
		Vector3 m_from = Vector3.zero;
		Vector3 m_to = Vector3.zero;
		float m_time;
		float m_duration;
		Vector3 m_value = Vector3.zero;

		//--------------------------------------------------------------------------------
		//Reset
		//--------------------------------------------------------------------------------
		public void Reset(Vector3 from, Vector3 to, float time)
		{
			m_from = from;
			m_to = to;
			m_duration = time > 0.0f ? time : 0.0f;
			m_time = 0.0f;
			// With a time of 0 or less, the point is placed at 'to' immediately and OnEnd is
			// already true.
			m_value = m_duration > 0.0f ? m_from : m_to;
		}

		//--------------------------------------------------------------------------------
		//Update
		//--------------------------------------------------------------------------------
		public void Update(float dt)
		{
			if (OnEnd) return;
			m_time += dt;
			// Going past the duration clamps to 'to' exactly, so the last frame lands on the
			// endpoint and not beyond it.
			if (m_time >= m_duration)
			{
				m_time = m_duration;
				m_value = m_to;
				return;
			}
			m_value = Vector3.Lerp(m_from, m_to, m_time / m_duration);
		}

		public bool OnEnd { get { return m_time >= m_duration; } }
		public Vector3 Value { get { return m_value; } }
	}
}
