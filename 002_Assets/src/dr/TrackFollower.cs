/*
 * Moves an object along a multi-lane track graph built from LevelTrackPoint nodes and reports its
 * position, direction and turn state. Reset must succeed first. Until then m_onTrack is false,
 * every query returns a neutral default, and Move returns zero. Normally one TrackLineFollower
 * does the work. A lane change creates a second follower on the neighbouring lane, and both are
 * moved by the same distance each step. Their outputs are blended by how far the sideways shift
 * has got, until the new follower takes over or the switch is rolled back. Turn requests go to
 * both followers so they pick the same branch.
 */
using UnityEngine;

namespace dr {

	public class TrackFollower {

		private int m_lineCount;
		private float m_lineDistance;
		private float m_turnDistance;

		public enum NextPointSelector

		{

			left = 0,

			forward = 1,

			right = 2

		}

		private TrackLineFollower m_lineFollower;
		/// <summary>
		/// m_lineFollower is the lane being followed; m_newLineFollower is the follower on the
		/// target lane during a lane change and null whenever no switch is in progress.
		/// </summary>
		private TrackLineFollower m_newLineFollower;

		/// <summary>
		/// Sideways progress of the current switch, from 0 up to m_lineDistance, at which point the
		/// target lane takes over.
		/// </summary>
		private float m_lineSwitchPos;
		/// <summary>
		/// Scales only LineSwitchPhase; RollbackLineSwitch sets it so the reported phase does not
		/// jump when m_lineSwitchPos is recomputed.
		/// </summary>
		private float m_lineSwitchPhaseMultiplier;
		/// <summary>
		/// When true, Move shrinks m_lineSwitchPos back toward the original lane instead of growing
		/// it.
		/// </summary>
		private bool m_rollbackLineSwitch;

		private bool m_onTrack;

		public TrackFollower()
		{
			Clear();
		}

		public Vector3 CurrentPosition
		{
			get
			{
				if (!m_onTrack)
				{
					return Vector3.zero;
				}
				if (m_newLineFollower == null)
				{
					return m_lineFollower.Position;
				}
				Vector3 lp = m_lineFollower.Position;
				Vector3 np = m_newLineFollower.Position;
				// The blend weight uses the raw switch position rather than LineSwitchPhase, so
				// the phase multiplier has no effect on position.
				return Vector3.Lerp(lp, np, m_lineSwitchPos / m_lineDistance);
			}
		}

		public Vector3 CurrentDirection
		{
			get
			{
				if (!m_onTrack)
				{
					return Vector3.forward;
				}
				if (m_newLineFollower == null)
				{
					return m_lineFollower.Direction;
				}
				Vector3 ld = m_lineFollower.Direction;
				Vector3 nd = m_newLineFollower.Direction;
				return Vector3.Slerp(ld, nd, m_lineSwitchPos / m_lineDistance);
			}
		}

		public float CurrentDistance
		{
			get
			{
				if (!m_onTrack)
				{
					return 0f;
				}
				return m_lineFollower.Distance;
			}
		}

		public LevelTrackPoint CurrentToPoint
		{
			get
			{
				if (!m_onTrack)
				{
					return null;
				}
				return m_lineFollower.CurrentToPoint;
			}
		}

		public Vector3 currentMiddlePoint
		{
			get
			{
				return (m_onTrack ? m_lineFollower.MiddlePosition : Vector3.zero);
			}
		}

		public bool NoWay
		{
			get
			{
				return (m_onTrack && m_lineFollower.NoWay);
			}
		}

		public int CurrentLine
		{
			get
			{
				if (!m_onTrack)
				{
					return 0;
				}
				return m_lineFollower.Line;
			}
		}

		public bool OnLineSwitch
		{
			get
			{
				if (!m_onTrack)
				{
					return false;
				}
				return !(m_newLineFollower == null);
			}
		}

		public float LineSwitchPhase
		{
			get
			{
				if (!m_onTrack || m_newLineFollower == null)
				{
					return 0f;
				}
				// Example: switch position 1.5, lane spacing 3 and multiplier 1 give phase 0.5.
				return Mathf.Clamp01(m_lineSwitchPos * m_lineSwitchPhaseMultiplier / m_lineDistance);
			}
		}

		public float DistanceToTurnSegment_Left
		{
			get
			{
				if (!m_onTrack)
				{
					return 0f;
				}
				return m_lineFollower.TurnLeftDistance;
			}
		}

		public float DistanceToTurnSegment_Right
		{
			get
			{
				if (!m_onTrack)
				{
					return 0f;
				}
				return m_lineFollower.TurnRightDistance;
			}
		}

		public bool CanTurn_Left
		{
			get
			{
				if (!m_onTrack)
				{
					return false;
				}
				return m_lineFollower.CanTurn_Left;
			}
		}

		public bool CanTurn_Right
		{
			get
			{
				if (!m_onTrack)
				{
					return false;
				}
				return m_lineFollower.CanTurn_Right;
			}
		}

		public bool OnTurnSegment
		{
			get
			{
				if (!m_onTrack)
				{
					return false;
				}
				if (m_newLineFollower == null)
				{
					return m_lineFollower.OnTurn;
				}
				return m_lineFollower.OnTurn || m_newLineFollower.OnTurn;
			}
		}

		public float TurnPhase
		{
			get
			{
				if (!m_onTrack)
				{
					return 0f;
				}
				if (m_newLineFollower == null)
				{
					return m_lineFollower.TurnPhase;
				}
				float lsw = LineSwitchPhase;
				float l = m_lineFollower.TurnPhase;
				float r = m_newLineFollower.TurnPhase;
				// Weights each follower's turn phase by switch progress, e.g. switch phase 0.25
				// with turn phases 0.4 and 0.8 gives 0.3 + 0.2 = 0.5.
				return Mathf.Clamp01(l * (1f - lsw) + r * lsw);
			}
		}

		public void Reset(LevelTrackPoint startPoint, int startLine, int lineCount, float lineDistance, float turnDistance)
		{
			Clear();
			// Any invalid argument leaves the follower cleared and off the track; valid lanes run
			// from 0 to lineCount minus 1.
			if (startPoint == null || startLine < 0 || startLine >= lineCount || lineCount <= 0 || lineDistance <= 0f || turnDistance <= 0f)
			{
				return;
			}
			m_lineCount = lineCount;
			m_lineDistance = lineDistance;
			m_turnDistance = turnDistance;
			LevelTrackPoint next = TrackLineFollower.GetNextPoint(startPoint, NextPointSelector.forward);
			if (next == null)
			{
				return;
			}
			// The start point needs a forward successor, because the first segment's direction
			// runs from the start point toward it.
			Vector3 trackDirection = next.position - startPoint.position;
			trackDirection.Normalize();
			if (!m_lineFollower.Reset(startPoint.position, trackDirection, next, startLine, m_lineCount, m_lineDistance, NextPointSelector.forward, m_turnDistance))
			{
				return;
			}
			m_onTrack = true;
		}

		public Vector3 Move(float dt, float lineSpeed, float switchLineSpeed)
		{
			if (!m_onTrack)
			{
				return Vector3.zero;
			}
			float distance = lineSpeed * dt;
			if (m_newLineFollower == null)
			{
				return m_lineFollower.Move(distance);
			}
			// Sideways speed follows the forward speed while either follower is on a turn,
			// otherwise switchLineSpeed. Example: dt 0.1, lineSpeed 10 and switchLineSpeed 5 move
			// both followers by 1 and the switch by 0.5 when off a turn.
			float switchDistance = dt * ((m_lineFollower.OnTurn || m_newLineFollower.OnTurn) ? lineSpeed : switchLineSpeed);
			if (!m_rollbackLineSwitch)
			{
				m_lineSwitchPos += switchDistance;
				// Once the full lane spacing is covered, the target follower becomes the only one
				// and moves alone this step.
				if (m_lineSwitchPos >= m_lineDistance)
				{
					m_lineFollower = m_newLineFollower;
					m_newLineFollower = null;
					return m_lineFollower.Move(distance);
				}
			}
			else
			{
				m_lineSwitchPos -= switchDistance;
				// A rollback that reaches zero drops the target follower and leaves the original
				// lane in control.
				if (m_lineSwitchPos <= 0f)
				{
					m_newLineFollower = null;
					return m_lineFollower.Move(distance);
				}
			}
			// Both followers advance the same distance so they stay level along the track; the
			// returned point is blended between them.
			Vector3 l = m_lineFollower.Move(distance);
			Vector3 r = m_newLineFollower.Move(distance);
			return Vector3.Lerp(l, r, m_lineSwitchPos / m_lineDistance);
		}

		public Vector3 GetPosWithLineSwitchPhase(float phase)
		{
			if (!m_onTrack)
			{
				return Vector3.zero;
			}
			if (m_newLineFollower == null)
			{
				return m_lineFollower.Position;
			}
			Vector3 l = m_lineFollower.Position;
			Vector3 r = m_newLineFollower.Position;
			return Vector3.Lerp(l, r, phase);
		}

		public bool SwitchLine(bool left)
		{
			if (!m_onTrack)
			{
				return false;
			}
			if (m_newLineFollower != null)
			{
				return false;
			}
			int line = m_lineFollower.Line;
			if (left)
			{
				--line;
			}
			else
			{
				++line;
			}
			// Left lowers the lane index and right raises it. A switch past an edge lane (e.g.
			// left from lane 0) is refused, as is a second switch while one is running.
			if (line < 0 || line >= m_lineCount)
			{
				return false;
			}
			m_newLineFollower = m_lineFollower.CloneWithNewLine(line);
			if (m_newLineFollower == null)
			{
				return false;
			}
			m_lineSwitchPos = 0f;
			m_lineSwitchPhaseMultiplier = 1f;
			m_rollbackLineSwitch = false;
			return true;
		}

		public bool RollbackLineSwitch(Vector3 fromPos)
		{
			if (!m_onTrack)
			{
				return false;
			}
			if (m_newLineFollower == null)
			{
				return false;
			}
			Vector3 dir = CurrentDirection;
			// A horizontal vector across the travel direction; projecting the offset of fromPos
			// from the original lane onto it measures how far across the gap fromPos already is.
			Vector3 ndir = Vector3.Cross(Vector3.up, dir);
			ndir.Normalize();
			Vector3 currentLinePos = m_lineFollower.Position;
			Vector3 toPos = fromPos - currentLinePos;
			Vector3 projected = Vector3.Project(toPos, ndir);
			projected.y = 0f;
			float prevPhase = LineSwitchPhase;
			m_lineSwitchPhaseMultiplier = 1f;
			// The switch position restarts from that lateral distance, capped at one lane spacing;
			// the magnitude carries no side.
			m_lineSwitchPos = Mathf.Clamp(projected.magnitude, 0f, m_lineDistance);
			float newPhase = LineSwitchPhase;
			// Keeps the reported phase continuous: previous phase 0.6 and new raw phase 0.8 give a
			// multiplier of 0.75, so LineSwitchPhase still reads 0.6.
			m_lineSwitchPhaseMultiplier = (newPhase > 0f ? prevPhase / newPhase : 1f);
			// Toggling means a second call sends the switch toward the target lane again.
			m_rollbackLineSwitch = !m_rollbackLineSwitch;
			return true;
		}

		public bool Turn(NextPointSelector selector)
		{
			if (!m_onTrack)
			{
				return false;
			}
			if (!m_lineFollower.CanChangeNextPointSelector(selector))
			{
				return false;
			}
			// Both followers must accept the selector before either is changed, so they never
			// disagree on the next branch.
			if (m_newLineFollower != null && !m_newLineFollower.CanChangeNextPointSelector(selector))
			{
				return false;
			}
			m_lineFollower.SetNextPointSelector(selector);
			if (m_newLineFollower != null)
			{
				m_newLineFollower.SetNextPointSelector(selector);
			}
			return true;
		}

		private void Clear()
		{
			m_onTrack = false;
			m_lineCount = 0;
			m_lineDistance = 0f;
			m_turnDistance = 0f;
			m_lineSwitchPos = 0f;
			m_lineSwitchPhaseMultiplier = 1f;
			m_rollbackLineSwitch = false;
			// A fresh follower that has not been reset; its queries answer as off-line until Reset
			// succeeds.
			m_lineFollower = new TrackLineFollower();
			m_newLineFollower = null;
		}

	}

}
