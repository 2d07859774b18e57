/*
 * Moves a point along a chain of TrackPoint nodes linked by forwardPoint, starting from an
 * arbitrary position toward a first node. Init must succeed with a non-null node before Move
 * returns anything but the zero vector. Init also records, as the finish position, the node at
 * most eight links ahead. Each Move advances by speed times dt and steps onto the next segment
 * when it overruns, stopping at the chain's last node.
 */
using System;
using UnityEngine;

namespace dr
{
	public class TrackFinisher
	{
		private Vector3 m_fromPoint = Vector3.zero;
		private Vector3 m_toPoint = Vector3.zero;
		private Vector3 m_direction = Vector3.forward;

		private Vector3 m_finishTrackPoint = Vector3.zero;

		private float m_currentPos;
		private float m_distance;

		private TrackPoint m_toTrackPont;

		private bool m_onFinish;
		private bool m_initialized;

		public TrackFinisher()
		{ }

		public bool FinishPointReached { get { return m_onFinish; } }
		public Vector3 FinishPointPosition { get { return m_finishTrackPoint; } }
		public Vector3 CurrentDirection { get { return m_direction; } }

		public void Init(Vector3 startPos, TrackPoint toPoint)
		{
			if (toPoint == null)
				return;

			m_fromPoint = startPos;
			m_toTrackPont = toPoint;
			m_toPoint = toPoint.position;

			m_direction = m_toPoint - m_fromPoint;
			m_distance = m_direction.magnitude;
			m_direction.Normalize();

			m_currentPos = 0.0f;
			m_onFinish = false;

			TrackPoint endPoint = toPoint;
			for (int i = 0; i < 8; ++i)
			{
				if (endPoint.forwardPoint == null)
					break;

				endPoint = endPoint.forwardPoint;
			}
			m_finishTrackPoint = endPoint.position;

			m_initialized = true;
		}

		public Vector3 Move(float dt, float speed)
		{
			if (!m_initialized)
				return Vector3.zero;

			if (m_onFinish)
				return m_toPoint;

			float distToMove = speed * dt;
			// Negative speed or time is clamped to zero, so the point never moves backward.
			if (distToMove < 0.0f)
				distToMove = 0.0f;
			m_currentPos += distToMove;

			if (m_currentPos >= m_distance)
			{
				if (m_toTrackPont.forwardPoint == null)
				{
					m_onFinish = true;
					return m_toPoint;
				}

				m_toTrackPont = m_toTrackPont.forwardPoint;
				m_fromPoint = m_toPoint;
				m_toPoint = m_toTrackPont.position;

				m_direction = m_toPoint - m_fromPoint;
				// Carries the overshoot into the new segment; for example, 12 travelled on a
				// 10-long segment leaves 2 on the next one.
				m_currentPos -= m_distance;
				m_distance = m_direction.magnitude;
				m_direction.Normalize();
			}

			// Only one segment change happens per call, so a longer overshoot clamps to the new
			// segment's end. This check also keeps a zero-length segment from dividing by zero
			// below.
			if (m_currentPos >= m_distance)
				return m_toPoint;

			float t = m_currentPos / m_distance;
			return Vector3.Lerp(m_fromPoint, m_toPoint, t);
		}
	}
}
