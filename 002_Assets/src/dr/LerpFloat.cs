/*
 * Tracks a float that moves linearly between two values over a set duration; the caller advances
 * it by passing the elapsed time to Update each frame. Reset starts a run, SetValue and SetTo are
 * shortcuts that call Reset, and OnEnd and Value report the state.
 */
using UnityEngine;

namespace dr
{
	//--------------------------------------------------------------------------------
	//LerpFloat
	//a float that goes linearly from one value to another in a given time
	//--------------------------------------------------------------------------------
	public class LerpFloat
	{
		float m_from;
		float m_to;
		float m_time;
		float m_duration;
		float m_value;

		//--------------------------------------------------------------------------------
		//Reset
		//--------------------------------------------------------------------------------
		public void Reset(float from, float to, float time)
		{
			m_from = from;
			m_to = to;
			m_duration = time > 0.0f ? time : 0.0f;
			m_time = 0.0f;
			// A zero or negative time finishes at once: the value is already 'to' and OnEnd is
			// true.
			m_value = m_duration > 0.0f ? m_from : m_to;
		}

		//--------------------------------------------------------------------------------
		//SetValue
		//--------------------------------------------------------------------------------
		public void SetValue(float v)
		{
			Reset(v, v, 0.0f);
		}

		//--------------------------------------------------------------------------------
		//SetTo
		//from the current value to 'to' with the speed 'speed' (units per second)
		//--------------------------------------------------------------------------------
		public void SetTo(float to, float speed)
		{
			// The duration is the distance divided by the speed, measured from wherever the value
			// is now. Going from 2 to 8 at speed 3 takes 2 seconds, and a speed of 0 or less jumps
			// straight to 8.
			float time = speed > 0.0f ? Mathf.Abs(to - m_value) / speed : 0.0f;
			Reset(m_value, to, time);
		}

		//--------------------------------------------------------------------------------
		//Update
		//--------------------------------------------------------------------------------
		public void Update(float dt)
		{
			if (OnEnd) return;
			m_time += dt;
			if (m_time >= m_duration)
			{
				m_time = m_duration;
				m_value = m_to;
				return;
			}
			// For example, going from 0 to 10 over 2 seconds, the value after 0.5 seconds is 2.5.
			m_value = Mathf.Lerp(m_from, m_to, m_time / m_duration);
		}

		public bool OnEnd { get { return m_time >= m_duration; } }
		public float Value { get { return m_value; } }
		public float value { get { return m_value; } }
	}
}
