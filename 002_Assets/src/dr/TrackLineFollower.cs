/*
 * Follows a single lane through the track graph. TrackSegment models the straight stretch toward
 * the next point with evenly spaced parallel lanes. RoundTurner produces a quarter-circle arc
 * joining one segment to the next at a branch. TrackLineFollower keeps its distance along the
 * current segment or arc. Move advances it, moves to the next segment built by LoadNextSegment at
 * the segment end or turn start, and sets a dead-end flag when no successor exists. UpdateTurnData
 * is rerun after each segment or selector change, because it fixes where the turn begins and which
 * lane it lands on.
 */
using System;
using System.Linq;
using UnityEngine;

namespace dr {
	/// <summary>
	/// A straight stretch between two points with lineCount lanes spread evenly on both sides of
	/// it; until Reset succeeds every getter returns a neutral default.
	/// </summary>
	class TrackSegment {

		private float distance;
		private int lineCount;
		private Vector3[] lineShifts = new Vector3[0];
		private bool valid;
		private Vector3 from = Vector3.zero;
		private Vector3 to = Vector3.zero;
		private Vector3 dir = Vector3.forward;

		public Vector3 From
		{
			get { return valid ? from : Vector3.zero; }
		}

		public Vector3 To
		{
			get { return valid ? to : Vector3.zero; }
		}

		public Vector3 Direction
		{
			get
			{
				if (!valid)
				{
					return Vector3.forward;
				}
				return dir;
			}
		}

		public float Distance
		{
			get
			{
				if (!valid)
				{
					return 0f;
				}
				return distance;
			}
		}

		public bool Reset(Vector3 _from, Vector3 _to, int _lineCount, float lineDistance)
		{
			valid = false;
			if (_lineCount <= 0)
			{
				return false;
			}
			from = _from;
			to = _to;
			lineCount = _lineCount;
			dir = to - from;
			distance = dir.magnitude;
			dir.Normalize();
			lineShifts = new Vector3[lineCount];

			// Lane offsets run across the travel direction, centred on the segment line. Example:
			// 3 lanes 2 apart give offsets -2, 0 and +2 along this vector, so lane 0 is leftmost
			// relative to travel.
			Vector3 shift = Vector3.Cross(Vector3.up, dir);
			shift.Normalize();
			shift *= lineDistance;
			Vector3 partShift = -shift * ((lineCount - 1) / 2f);
			for (int i = 0; i < lineCount; i++)
			{
				lineShifts[i] = partShift + i * shift;
			}
			valid = true;
			return true;
		}

		public Vector3 GetPos(float dist, int line)
		{
			if (!valid)
			{
				return Vector3.zero;
			}
			// Distance becomes a fraction of the segment and is clamped, so points before the
			// start or past the end stick to the endpoints.
			float phase = dist / distance;
			phase = Mathf.Clamp(phase, 0f, 1f);
			line = Mathf.Clamp(line, 0, lineCount);
			return Vector3.Lerp(from, to, phase) + lineShifts[line];
		}

	}

	/// <summary>
	/// Moves along a quarter-circle arc of radius turnDistance from the end of one segment onto a
	/// lane of the next.
	/// </summary>
	class RoundTurner {

		private float m_arcLength;
		private float m_radius;
		private float m_startAngle;
		private float m_angleDir;
		private bool m_onTurn;
		private Vector3 m_center = Vector3.zero;
		private Vector3 m_pos = Vector3.zero;
		private Vector3 m_dir = Vector3.forward;

		public float TurnLength
		{
			get { return m_arcLength; }
		}

		public Vector3 Dir
		{
			get { return m_dir; }
		}

		public Vector3 Pos
		{
			get { return m_pos; }
		}

		public static float GetTurnLength(float turnDistance)
		{
			// A quarter circumference; radius 2 gives about 3.14.
			return turnDistance * Mathf.PI * 2 / 4;
		}

		public bool Reset(TrackSegment from, TrackSegment to, int toLine, float turnDistance)
		{
			if (from == null || to == null || turnDistance <= 0f)
			{
				Log.Error("invalid round turn params");
				return false;
			}
			m_radius = turnDistance;
			m_arcLength = GetTurnLength(m_radius);
			Vector3 toSegstart = to.GetPos(0f, toLine);
			// The centre lies one radius back along the old direction and one radius along the new
			// one from the target lane's start. The arc therefore begins one radius before that
			// lane start on the old line and ends one radius into the new segment.
			m_center = toSegstart + to.Direction * m_radius - from.Direction * m_radius;
			// Start angle is the heading of the old direction in the x-z plane, measured from +x
			// and mapped to 0..2π, since acos alone covers only 0..π.
			m_startAngle = Mathf.Acos(Vector3.Dot(from.Direction, Vector3.right));
			if (from.Direction.z < 0f)
			{
				m_startAngle = Mathf.PI * 2 - m_startAngle;
			}
			// Example: heading +z and turning to +x gives a positive cross product, so angleDir is
			// -1 and the start angle moves from π/2 to π, the angle of the arc's first point seen
			// from the centre.
			m_angleDir = (Vector3.Cross(from.Direction, to.Direction).y < 0f) ? 1 : -1;
			m_startAngle -= Mathf.PI / 2 * m_angleDir;
			m_onTurn = true;
			return true;
		}

		public bool Update(float distance)
		{
			if (!m_onTurn)
			{
				return false;
			}
			// Clamping to the arc means distances past its end hold the final point.
			distance = Mathf.Clamp(distance, 0f, m_arcLength);
			float angle = distance / m_radius;
			angle *= m_angleDir;
			angle += m_startAngle;
			// The heading is the tangent, a quarter turn from the radius angle in the turning
			// sense; at the start it equals the old segment direction.
			m_dir = Quaternion.AngleAxis(-(angle + Mathf.PI / 2 * m_angleDir) * Mathf.Rad2Deg, Vector3.up) * Vector3.right;
			m_pos = m_center;
			m_pos.x += Mathf.Cos(angle) * m_radius;
			m_pos.z += Mathf.Sin(angle) * m_radius;
			return true;
		}

	}

	class TrackLineFollower {

		/// <summary>
		/// Per-segment bookkeeping: target point, branch chosen at the end, branch used to enter,
		/// lane, and the effective length at which this follower leaves the segment.
		/// </summary>
		private class SegmentState {
			public LevelTrackPoint toPoint;
			public TrackFollower.NextPointSelector nextPointSelector = TrackFollower.NextPointSelector.forward;
			public TrackFollower.NextPointSelector fromTurn = TrackFollower.NextPointSelector.forward;
			public int line;
			public TrackSegment segment = new TrackSegment();
			public float segmentLength;
		}

		private int m_lineCount;
		private float m_lineDistance;
		private float m_currentPos;
		private float m_turnDistance;
		/// <summary>
		/// Half the width spanned by all lanes; each segment runs this far past its target point.
		/// </summary>
		private float m_halfWidth;
		/// <summary>
		/// Lane the follower lands on after the pending branch, set by UpdateTurnData.
		/// </summary>
		private int m_turnLine;

		private bool m_onTurn;
		private bool m_onLine;
		/// <summary>
		/// Set at a dead end; once true, Move stops advancing and keeps returning the last
		/// straight-segment position.
		/// </summary>
		private bool m_noWay;

		private RoundTurner m_roundTurner = new RoundTurner();
		private SegmentState m_currentSegment = new SegmentState();
		private SegmentState m_prevSegment;

		public Vector3 MiddlePosition
		{
			get
			{
				if (!m_onLine)
				{
					return Vector3.zero;
				}
				if (m_onTurn)
				{
					Log.Error("unable get pos on turn");
					return Vector3.zero;
				}
				// An odd lane count has a real centre lane (lane 1 of 3); an even count uses the
				// midpoint of the two outer lanes.
				if ((m_lineCount & 1) != 0)
				{
					return m_currentSegment.segment.GetPos(m_currentPos, m_lineCount >> 1);
				}
				Vector3 left = m_currentSegment.segment.GetPos(m_currentPos, 0);
				Vector3 right = m_currentSegment.segment.GetPos(m_currentPos, m_lineCount - 1);
				return (left + right) * 0.5f;
			}
		}

		public Vector3 Position
		{
			get
			{
				if (!m_onLine)
				{
					return Vector3.zero;
				}
				return (m_onTurn ? m_roundTurner.Pos : m_currentSegment.segment.GetPos(m_currentPos, m_currentSegment.line)); 
			}
		}

		public Vector3 Direction
		{
			get
			{
				if (!m_onLine)
				{
					return Vector3.forward;
				}
				return (m_onTurn ? m_roundTurner.Dir : m_currentSegment.segment.Direction);
			}
		}

		public float Distance
		{
			get
			{
				if (!m_onLine)
				{
					return 0f;
				}
				return m_currentPos;
			}
		}

		public bool OnTurn
		{
			get { return m_onLine ? m_onTurn : false; }
		}

		public float TurnPhase
		{
			get
			{
				if (!m_onLine)
				{
					return 0f;
				}
				// Arc progress as a fraction of the quarter circle.
				return (m_onTurn ? Mathf.Clamp01(m_currentPos / m_roundTurner.TurnLength) : 0f);
			}
		}

		public int Line
		{
			get { return (m_onLine ? m_currentSegment.line : -1); }
		}

		public LevelTrackPoint CurrentToPoint
		{
			get { return (m_onLine ? m_currentSegment.toPoint : null); }
		}

		public bool Reset(Vector3 fromPos, Vector3 dir, LevelTrackPoint to, int line, int lineCount, float lineDistance, TrackFollower.NextPointSelector nextPointSelector, float turnDistance)
		{
			m_onLine = false;
			if (line < 0 || line >= lineCount)
			{
				return false;
			}
			// Example: 3 lanes 2 apart give a half width of 2, so the first segment ends 2 past
			// the target point.
			m_halfWidth = (lineCount - 1) / 2f * lineDistance;
			Vector3 toWall = to.position + dir * m_halfWidth;
			m_currentSegment = new SegmentState();
			if (!m_currentSegment.segment.Reset(fromPos, toWall, lineCount, lineDistance))
			{
				return false;
			}
			m_currentSegment.toPoint = to;
			m_currentSegment.line = line;
			m_currentSegment.nextPointSelector = nextPointSelector;
			m_prevSegment = null;
			m_lineCount = lineCount;
			m_lineDistance = lineDistance;
			m_currentPos = 0f;
			m_turnDistance = (turnDistance > 0f ? turnDistance : 1f);
			m_onTurn = false;
			m_noWay = false;
			m_onLine = true;
			UpdateTurnData();
			return true;
		}

		public TrackLineFollower CloneWithNewLine(int newLine)
		{
			if (!m_onLine)
			{
				return null;
			}
			// Only an adjacent lane of a line-bound follower can be cloned.
			if (newLine < 0 || newLine >= m_lineCount || Mathf.Abs(newLine - m_currentSegment.line) != 1)
			{
				return null;
			}
			var follower = new TrackLineFollower();
			// The clone's first segment starts where this follower's current segment starts; its
			// progress is copied below.
			if (!follower.Reset(m_currentSegment.segment.From, m_currentSegment.segment.Direction, m_currentSegment.toPoint, newLine, m_lineCount, m_lineDistance, TrackFollower.NextPointSelector.forward, m_turnDistance))
			{
				return null;
			}
			if (m_onTurn)
			{
				// During a turn the current segment is already the one after the branch. A lane
				// left of a right turn or right of a left turn gets its own arc at the same arc
				// distance; otherwise arc progress is rescaled to straight progress, mapping the
				// full arc length to turnDistance.
				if ((m_currentSegment.fromTurn == TrackFollower.NextPointSelector.right && newLine < m_currentSegment.line) || (m_currentSegment.fromTurn == TrackFollower.NextPointSelector.left && newLine > m_currentSegment.line))
				{
					follower.m_onTurn = true;
					follower.m_roundTurner.Reset(m_prevSegment.segment, m_currentSegment.segment, newLine, m_turnDistance);
					follower.m_currentPos = m_currentPos;
				}
				else
				{
					// Example: radius 2 has an arc of about 3.14, so 1.57 along the arc becomes
					// 1.0 on the straight.
					follower.m_currentPos = m_currentPos * (m_turnDistance / m_roundTurner.TurnLength);
				}
			}
			else
			{
				follower.m_currentPos = m_currentPos;
			}
			follower.m_prevSegment = m_prevSegment;
			follower.SetNextPointSelector(m_currentSegment.nextPointSelector);
			// Zero-length moves refresh the clone's arc, segment and dead-end state from the
			// copied progress without advancing it.
			follower.Move(0f);
			follower.Move(0f);
			return follower;
		}

		public bool CanChangeNextPointSelector(TrackFollower.NextPointSelector newSelector)
		{
			if (!m_onLine)
			{
				return false;
			}
			if (m_onTurn)
			{
				return false;
			}
			if (newSelector == m_currentSegment.nextPointSelector)
			{
				return true;
			}
			// Changing branch is refused within turnDistance of the segment end, and the chosen
			// branch must exist on the target point.
			if (m_currentPos >= m_currentSegment.segment.Distance - m_turnDistance)
			{
				return false;
			}
			switch (newSelector)
			{
				case TrackFollower.NextPointSelector.forward:
					return !(m_currentSegment.toPoint.forwardPoint == null);
				case TrackFollower.NextPointSelector.left:
					return !(m_currentSegment.toPoint.leftPoint == null);
				case TrackFollower.NextPointSelector.right:
					return !(m_currentSegment.toPoint.rightPoint == null);
			}
			return false;
		}

		private float DistanceToTurn
		{
			get
			{
				if (!m_onLine)
				{
					return 0f;
				}
				// Example: a 50-long segment, turnDistance 2 and 3 lanes put the mark at 44, so
				// position 10 reports 34; the value goes negative once the mark is passed.
				float dt = m_currentSegment.segment.Distance - m_turnDistance * m_lineCount;
				return dt - m_currentPos;
			}
		}

		public float TurnLeftDistance
		{
			get { return ((!m_onLine || m_onTurn || m_currentSegment.toPoint.leftPoint == null) ? 0f : DistanceToTurn); }
		}

		public float TurnRightDistance
		{
			get { return ((!m_onLine || m_onTurn || m_currentSegment.toPoint.rightPoint == null) ? 0f : DistanceToTurn); }
		}

		public bool CanTurn_Left
		{
			// Needs the branch to exist and at least turnDistance left before the end of the
			// segment.
			get { return (m_onLine && !m_onTurn && m_currentSegment.toPoint.leftPoint != null && m_currentSegment.segment.Distance - m_currentPos >= m_turnDistance); }
		}

		public bool CanTurn_Right
		{
			get { return (m_onLine && !m_onTurn && m_currentSegment.toPoint.rightPoint != null && m_currentSegment.segment.Distance - m_currentPos >= m_turnDistance); }
		}

		public bool NoWay
		{
			get { return m_noWay; }
		}

		private static LevelTrackPoint GetNextPoint(SegmentState ss)
		{
			return GetNextPoint(ss.toPoint, ss.nextPointSelector);
		}

		public static LevelTrackPoint GetNextPoint(LevelTrackPoint point, TrackFollower.NextPointSelector selector)
		{
			switch (selector)
			{
				case TrackFollower.NextPointSelector.left:
					return point.leftPoint;
				case TrackFollower.NextPointSelector.forward:
					return point.forwardPoint;
				case TrackFollower.NextPointSelector.right:
					return point.rightPoint;
			}
			// Reached only for a value outside the three selectors.
			Debug.LogWarning("invalid next point");
			return null;
		}

		public bool SetNextPointSelector(TrackFollower.NextPointSelector newSelector)
		{
			if (!m_onLine)
			{
				return false;
			}
			if (!CanChangeNextPointSelector(newSelector))
			{
				return false;
			}
			m_currentSegment.nextPointSelector = newSelector;
			UpdateTurnData();
			return true;
		}

		public Vector3 Move(float distance)
		{
			if (!m_onLine)
			{
				return Vector3.zero;
			}

			// After a dead end the follower stays put whatever distance is passed.
			if (m_noWay)
			{
				return m_currentSegment.segment.GetPos(m_currentPos, m_currentSegment.line);
			}

			m_currentPos += distance;
			if (m_onTurn)
			{
				if (m_currentPos < m_roundTurner.TurnLength)
				{
					m_roundTurner.Update(m_currentPos);
					return m_roundTurner.Pos;
				}
				// The arc is finished; leftover distance continues on the new segment, which the
				// arc joins one turnDistance past its start.
				m_onTurn = false;
				m_currentPos = m_currentPos - m_roundTurner.TurnLength + m_turnDistance;
			}

			if (m_currentSegment.nextPointSelector != TrackFollower.NextPointSelector.forward)
			{
				// Straight travel lasts until turnDistance before the effective segment end, where
				// the arc begins.
				if (m_currentPos < m_currentSegment.segmentLength - m_turnDistance)
				{
					return m_currentSegment.segment.GetPos(m_currentPos, m_currentSegment.line);
				}
				// Example: effective length 20 and turnDistance 2 put the turn start at 18;
				// reaching 19 gives 1 into the arc, below its length of about 3.14, so the turn
				// starts there.
				float segmentDist = m_currentPos - (m_currentSegment.segmentLength - m_turnDistance);
				var nextSegment = LoadNextSegment(m_currentSegment, m_lineCount, m_lineDistance, m_halfWidth);
				if (nextSegment == null)
				{
					m_noWay = true;
					return m_currentSegment.segment.GetPos(m_currentPos, m_currentSegment.line);
				}
				// If one step overshoots the whole arc, no turn is started and the follower lands
				// directly on the next segment below.
				if (segmentDist < RoundTurner.GetTurnLength(m_turnDistance))
				{
					if (!m_roundTurner.Reset(m_currentSegment.segment, nextSegment, m_turnLine, m_turnDistance))
					{
						m_noWay = true;
						return m_currentSegment.segment.GetPos(m_currentPos, m_turnLine);
					}
					m_currentPos = segmentDist;
					m_roundTurner.Update(m_currentPos);
					m_onTurn = true;
				}
				LevelTrackPoint nextToPoint = GetNextPoint(m_currentSegment);
				if (nextToPoint == null)
				{
					m_noWay = true;
					return m_currentSegment.segment.GetPos(m_currentPos, m_currentSegment.line);
				}
				m_prevSegment = m_currentSegment;
				m_currentSegment = new SegmentState();
				m_currentSegment.segment = nextSegment;
				m_currentSegment.toPoint = nextToPoint;
				// The entering branch lets CloneWithNewLine decide which neighbouring lanes must
				// also be on the arc.
				m_currentSegment.fromTurn = m_prevSegment.nextPointSelector;
				m_currentSegment.nextPointSelector = TrackFollower.NextPointSelector.forward;
				m_currentSegment.line = m_turnLine;
				UpdateTurnData();
				if (m_onTurn)
				{
					return m_roundTurner.Pos;
				}
				// Same mapping as at the end of an arc: overshoot past the arc plus turnDistance.
				m_currentPos = segmentDist - RoundTurner.GetTurnLength(m_turnDistance) + m_turnDistance;
				return m_currentSegment.segment.GetPos(m_currentPos, m_currentSegment.line);
			}
			// Forward travel uses the full segment length and keeps the same lane across the
			// joint.
			if (m_currentPos < m_currentSegment.segmentLength)
			{
				return m_currentSegment.segment.GetPos(m_currentPos, m_currentSegment.line);
			}
			var next = LoadNextSegment(m_currentSegment, m_lineCount, m_lineDistance, m_halfWidth);
			if (next == null)
			{
				m_noWay = true;
				return m_currentSegment.segment.GetPos(m_currentPos, m_currentSegment.line);
			}
			LevelTrackPoint next_to_point = GetNextPoint(m_currentSegment);
			if (next_to_point == null)
			{
				m_noWay = true;
				return m_currentSegment.segment.GetPos(m_currentPos, m_currentSegment.line);
			}
			// Overflow past the end carries into the next segment.
			m_currentPos = m_currentPos - m_currentSegment.segmentLength;
			m_prevSegment = m_currentSegment;
			m_currentSegment = new SegmentState();
			m_currentSegment.segment = next;
			m_currentSegment.toPoint = next_to_point;
			m_currentSegment.nextPointSelector = TrackFollower.NextPointSelector.forward;
			m_currentSegment.line = m_prevSegment.line;
			UpdateTurnData();
			return m_currentSegment.segment.GetPos(m_currentPos, m_currentSegment.line);
		}

		private static TrackSegment LoadNextSegment(SegmentState sstate, int lineCount, float lineDistance, float halfWidth)
		{
			if (sstate == null)
			{
				return null;
			}
			LevelTrackPoint next_p = GetNextPoint(sstate);
			if (next_p == null)
			{
				return null;
			}
			var ts = new TrackSegment();
			// The next segment starts on the line through the target point in the new direction,
			// level with where the current lane ended along that direction, and ends halfWidth
			// past the next point.
			Vector3 target = sstate.toPoint.position;
			Vector3 nextDir = next_p.position - target;
			nextDir.Normalize();
			Vector3 nextTarget = next_p.position + nextDir * halfWidth;
			Vector3 nextSource = sstate.segment.GetPos(sstate.segmentLength, sstate.line);
			Vector3 dirToSource = nextSource - target;
			dirToSource = Vector3.Project(dirToSource, nextDir);
			Vector3 nextStart = target + dirToSource;
			if (!ts.Reset(nextStart, nextTarget, lineCount, lineDistance))
			{
				return null;
			}
			return ts;
		}

		private bool UpdateTurnData()
		{
			if (!m_onLine)
			{
				return false;
			}
			switch (m_currentSegment.nextPointSelector)
			{
				case TrackFollower.NextPointSelector.forward:
					m_currentSegment.segmentLength = m_currentSegment.segment.Distance;
					m_turnLine = m_currentSegment.line;
					return true;
				case TrackFollower.NextPointSelector.left:
				case TrackFollower.NextPointSelector.right:
				{
					float segmentLen = m_currentSegment.segment.Distance;
					// Scans lanes from the highest index down and takes the first whose shortened
					// length (segment distance minus curLine spacings) still leaves turnDistance
					// ahead. Example: length 20, 3 lanes 2 apart, turnDistance 2: position 5 picks
					// curLine 2, length 16; position 15 is too close for that, so curLine 1 and
					// length 18 are used.
					for (int curLine = m_lineCount - 1; curLine >= 0; --curLine)
					{
						float len = segmentLen - curLine * m_lineDistance;
						if (m_currentPos > len - m_turnDistance)
						{
							continue;
						}
						m_currentSegment.segmentLength = len;
						if (m_currentSegment.nextPointSelector == TrackFollower.NextPointSelector.left)
						{
							// Left turns mirror the index: curLine 2 of 3 lands on lane 0 after a
							// left turn and on lane 2 after a right one.
							m_turnLine = m_lineCount - curLine - 1;
						}
						else
						{
							m_turnLine = curLine;
						}
						return true;
					}
					// No lane leaves enough room; segmentLength and m_turnLine keep their previous
					// values.
					Debug.LogError("TURN ERROR: unable to turn");
					return false;
				}
			}
			Debug.LogError("TURN ERROR: invalid turn");
			return false;
		}

	}

}
