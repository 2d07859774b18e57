/*
 * Moves a rider along a graph of track points with a fixed number of parallel lanes and returns a
 * position for each step. The rider keeps its current segment, point, lane and chosen exit
 * (forward, left or right). Advance walks along the segment, and at the switch point it builds the
 * segment toward the next point and carries the leftover distance over; for turns it goes through
 * a RoundTurner blend first. Start must succeed first, since until then the queries return fixed
 * defaults such as zero or null. UpdateSegmentEnd fixes where the switch happens and which lane
 * the rider lands in.
 */
using UnityEngine;
using dr;

namespace Game.Track
{
	class TrackRider
	{
		public TrackRider()
		{
		}

		private TrackState state = new TrackState();
		private bool started;

		private bool blending;
		private RoundTurner blend = new RoundTurner();

		private int laneCount;
		private float laneSpacing;
		/// <summary>
		/// Distance along the current segment, or along the blend while blending.
		/// </summary>
		private float distance;
		/// <summary>
		/// Straight length reserved before a turn; Start sets it to 1 when given zero or less.
		/// </summary>
		private float turnLength;
		/// <summary>
		/// Half the span from the first to the last lane; each segment is extended this far past
		/// its point.
		/// </summary>
		private float halfWidth;
		/// <summary>
		/// Lane taken after the next switch, set by UpdateSegmentEnd.
		/// </summary>
		private int targetIndex;
		/// <summary>
		/// With an odd count, returns the middle lane (3 lanes give lane 1); with an even count,
		/// returns the midpoint of the outer lanes (lanes 0 and 3 of 4). During a blend it logs an
		/// error and returns zero.
		/// </summary>
		public Vector3 MidPosition()
		{
			if (!started)
			{
				return Vector3.zero;
			}
			if (blending)
			{
				GameLog.LogError(StringTable.GetString50());
				return Vector3.zero;
			}
			if ((laneCount & 1) != 0)
			{
				return state.Segment.GetPos(distance, laneCount >> 1);
			}
			Vector3 first = state.Segment.GetPos(distance, 0);
			Vector3 last = state.Segment.GetPos(distance, laneCount - 1);
			return (first + last) * 0.5f;
		}
		public Vector3 Position()
		{
			if (!started)
			{
				return Vector3.zero;
			}
			if (!blending)
			{
				return state.Segment.GetPos(distance, state.Index);
			}
			return blend.Pos;
		}
		public Vector3 Forward()
		{
			if (!started)
			{
				return Vector3.forward;
			}
			if (!blending)
			{
				return state.Segment.Direction;
			}
			return blend.Dir;
		}
		public float Distance()
		{
			if (!started)
			{
				return 0;
			}
			return distance;
		}
		public bool IsBlending()
		{
			if (!started)
			{
				return false;
			}
			return blending;
		}
		/// <summary>
		/// During a blend, distance counts from the blend start, so this is the covered share of
		/// the blend's own length, clamped to 0..1.
		/// </summary>
		public float BlendProgress()
		{
			if (!started)
			{
				return 0;
			}
			if (!blending)
			{
				return 0.0f;
			}
			return Mathf.Clamp01(distance / blend.TurnLength);
		}
		public int PointIndex()
		{
			if (!started)
			{
				return -1;
			}
			return state.Index;
		}
		public dr.LevelTrackPoint CurrentPoint()
		{
			if (!started)
			{
				return null;
			}
			return state.Point;
		}


		/// <summary>
		/// Places the rider at distance 0 in lane index on a segment from origin to point pushed
		/// halfWidth further along side: 3 lanes spaced 2 give halfWidth 2. CreateNeighbor passes
		/// the current segment direction as side. started is cleared first so a failed start leaves
		/// the rider inert, and UpdateSegmentEnd runs last because it does nothing before started
		/// is true.
		/// </summary>
		public bool Start(Vector3 origin, Vector3 side, LevelTrackPoint point, int index,
			int count, float spacing, dr.TrackFollower.NextPointSelector selector, float length)
		{
			started = false;
			if (index < 0 || index >= count)
			{
				return false;
			}
			halfWidth = (count - 1) / 2.0f * spacing;
			Vector3 end = point.position + side * halfWidth;
			state = new TrackState();
			if (!state.Segment.Reset(origin, end, count, spacing))
			{
				return false;
			}
			state.Point = point;
			state.Index = index;
			state.Selector = selector;
			previousState = null;
			laneCount = count;
			laneSpacing = spacing;
			distance = 0.0f;
			turnLength = length > 0 ? length : 1;
			blending = false;
			reachedEnd = false;
			started = true;
			UpdateSegmentEnd();
			return true;
		}

		/// <summary>
		/// Accepts only an adjacent lane. During a blend, the neighbor blends too after a right
		/// turn into a lower lane or a left turn into a higher lane; otherwise its distance is
		/// rescaled from the blend length to turnLength. Two zero-length steps then apply any
		/// pending switch at the copied distance.
		/// </summary>
		public TrackRider CreateNeighbor(int index)
		{
			if (!started)
			{
				return null;
			}
			if (index < 0 || index >= laneCount || Mathf.Abs(index - state.Index) != 1)
			{
				return null;
			}

			TrackRider neighbor = new TrackRider();
			TrackState current = state;
			if (!neighbor.Start(current.Segment.From, current.Segment.Direction,
				current.Point, index, laneCount, laneSpacing, dr.TrackFollower.NextPointSelector.forward, turnLength))
			{
				return null;
			}
			if (blending)
			{
				if ((current.PreviousSelector == dr.TrackFollower.NextPointSelector.right && index < current.Index)
					|| (current.PreviousSelector == dr.TrackFollower.NextPointSelector.left && index > current.Index))
				{
					neighbor.blending = true;
					neighbor.blend.Reset(previousState.Segment, current.Segment, index, turnLength);
					neighbor.distance = distance;
				}
				else
				{
					neighbor.distance = distance * (turnLength / blend.TurnLength);
				}
			}
			else
			{
				neighbor.distance = distance;
			}
			neighbor.previousState = previousState;
			neighbor.TrySelect(current.Selector);
			neighbor.Advance(0f);
			neighbor.Advance(0f);
			return neighbor;
		}

		/// <summary>
		/// Keeping the current exit is allowed whenever not blending; a different exit is refused
		/// within turnLength of the segment end or when the point has no link that way.
		/// </summary>
		public bool CanSelect(dr.TrackFollower.NextPointSelector selector)
		{
			if (!started)
			{
				return false;
			}
			if (blending)
			{
				return false;
			}
			if (selector == state.Selector)
			{
				return true;
			}
			if (distance >= state.Segment.Distance - turnLength)
			{
				return false;
			}
			switch (selector)
			{
				case dr.TrackFollower.NextPointSelector.forward:
					return state.Point.forwardPoint != null;
				case dr.TrackFollower.NextPointSelector.left:
					return state.Point.leftPoint != null;
				case dr.TrackFollower.NextPointSelector.right:
					return state.Point.rightPoint != null;
			}
			return false;
		}

		public float LeftDistance()
		{
			if (!started)
			{
				return 0.0f;
			}
			if (blending)
			{
				return 0.0f;
			}
			if (state.Point.leftPoint == null)
			{
				return 0.0f;
			}
			return RemainingDistance();
		}

		public float RightDistance()
		{
			if (!started)
			{
				return 0.0f;
			}
			if (blending)
			{
				return 0.0f;
			}
			if (state.Point.rightPoint == null)
			{
				return 0.0f;
			}
			return RemainingDistance();
		}

		/// <summary>
		/// Distance left before a limit set turnLength times laneCount short of the segment end: a
		/// segment of 50, turnLength 2 and 3 lanes give a limit of 44, so at distance 40 it returns
		/// 4; past the limit the result is negative.
		/// </summary>
		private float RemainingDistance()
		{
			if (!started)
			{
				return 0;
			}
			float limit = state.Segment.Distance - turnLength * laneCount;
			return limit - distance;
		}

		public bool CanGoLeft()
		{
			if (!started)
			{
				return false;
			}
			if (blending)
			{
				return false;
			}
			if (state.Point.leftPoint == null)
			{
				return false;
			}
			return state.Segment.Distance - distance >= turnLength;
		}

		public bool CanGoRight()
		{
			if (!started)
			{
				return false;
			}
			if (blending)
			{
				return false;
			}
			if (state.Point.rightPoint == null)
			{
				return false;
			}
			return state.Segment.Distance - distance >= turnLength;
		}

		public bool HasReachedEnd()
		{
			return reachedEnd;
		}

		private static LevelTrackPoint NextPoint(TrackState trackState)
		{
			return GetPointAt(trackState.Point, trackState.Selector);
		}

		public static LevelTrackPoint GetPointAt(LevelTrackPoint point,
			dr.TrackFollower.NextPointSelector selector)
		{
			switch (selector)
			{
				case dr.TrackFollower.NextPointSelector.left:
					return point.leftPoint;
				case dr.TrackFollower.NextPointSelector.forward:
					return point.forwardPoint;
				case dr.TrackFollower.NextPointSelector.right:
					return point.rightPoint;
			}
			Debug.LogWarning(StringTable.GetString51());
			return null;
		}

		public bool TrySelect(dr.TrackFollower.NextPointSelector selector)
		{
			if (!started)
			{
				return false;
			}
			if (!this.CanSelect(selector))
			{
				return false;
			}
			state.Selector = selector;
			UpdateSegmentEnd();
			return true;
		}

		public Vector3 Advance(float step)
		{
			if (!started)
			{
				return Vector3.zero;
			}
			if (reachedEnd)
			{
				return state.Segment.GetPos(distance, state.Index);
			}

			distance += step;
			if (blending)
			{
				if (distance < blend.TurnLength)
				{
					blend.Update(distance);
					return blend.Pos;
				}
				blending = false;
				// Moves the blend leftover onto the new segment, whose first turnLength the blend
				// stood in for: blend length 3, turnLength 2 and distance 3.5 give 2.5.
				distance = distance - blend.TurnLength + turnLength;
			}

			// A left or right exit switches segments turnLength before SegmentEnd; a forward exit
			// switches at SegmentEnd itself.
			if (state.Selector != dr.TrackFollower.NextPointSelector.forward)
			{
				if (distance < state.SegmentEnd - turnLength)
				{
					return state.Segment.GetPos(distance, state.Index);
				}
				float overshoot = distance - (state.SegmentEnd - turnLength);
				TrackSegment turnSegment = BuildNextSegment(state, laneCount, laneSpacing, halfWidth);
				if (turnSegment == null)
				{
					reachedEnd = true;
					return state.Segment.GetPos(distance, state.Index);
				}
				// A step that lands inside the turn starts a blend from the old segment to the new
				// one in the target lane; a longer step skips the blend and lands further along
				// the new segment, mapped the same way as a finished blend.
				if (overshoot < RoundTurner.GetTurnLength(turnLength))
				{
					if (!blend.Reset(state.Segment, turnSegment, targetIndex, turnLength))
					{
						reachedEnd = true;
						return state.Segment.GetPos(distance, targetIndex);
					}
					distance = overshoot;
					blend.Update(distance);
					blending = true;
				}

				LevelTrackPoint nextPoint = NextPoint(state);
				if (nextPoint == null)
				{
					reachedEnd = true;
					return state.Segment.GetPos(distance, state.Index);
				}
				// The state moves to the new segment and the target lane whether or not a blend
				// started; while blending, the blend position is returned until Advance ends the
				// blend.
				previousState = state;
				state = new TrackState();
				state.Segment = turnSegment;
				state.Point = nextPoint;
				state.PreviousSelector = previousState.Selector;
				state.Selector = dr.TrackFollower.NextPointSelector.forward;
				state.Index = targetIndex;

				UpdateSegmentEnd();
				if (blending)
				{
					return blend.Pos;
				}
				distance = overshoot - RoundTurner.GetTurnLength(turnLength) + turnLength;
				return state.Segment.GetPos(distance, state.Index);
			}

			if (distance < state.SegmentEnd)
			{
				return state.Segment.GetPos(distance, state.Index);
			}

			TrackSegment forwardSegment = BuildNextSegment(state, laneCount, laneSpacing, halfWidth);
			if (forwardSegment == null)
			{
				reachedEnd = true;
				return state.Segment.GetPos(distance, state.Index);
			}
			LevelTrackPoint forwardPoint = NextPoint(state);
			if (forwardPoint == null)
			{
				reachedEnd = true;
				return state.Segment.GetPos(distance, state.Index);
			}
			distance -= state.SegmentEnd;
			previousState = state;
			state = new TrackState();
			state.Segment = forwardSegment;
			state.Point = forwardPoint;
			state.Selector = dr.TrackFollower.NextPointSelector.forward;
			state.Index = previousState.Index;

			UpdateSegmentEnd();
			return state.Segment.GetPos(distance, state.Index);
		}

		/// <summary>
		/// Builds the segment from the current point toward the next point for the chosen exit,
		/// extended by width past that point. Its start is the rider's lane position at SegmentEnd
		/// projected onto the new direction through the current point, so the new segment begins
		/// level with where the old one is left. Returns null when there is no next point or the
		/// reset fails.
		/// </summary>
		private static TrackSegment BuildNextSegment(TrackState trackState, int count,
			float spacing, float width)
		{
			if (trackState == null)
			{
				return null;
			}
			LevelTrackPoint nextPoint = NextPoint(trackState);
			if (nextPoint == null)
			{
				return null;
			}

			TrackSegment segment = new TrackSegment();
			Vector3 origin = trackState.Point.position;
			Vector3 direction = nextPoint.position - origin;
			direction.Normalize();
			Vector3 end = nextPoint.position + direction * width;
			Vector3 lastPosition = trackState.Segment.GetPos(trackState.SegmentEnd, trackState.Index);
			Vector3 offset = lastPosition - origin;
			offset = Vector3.Project(offset, direction);
			Vector3 start = origin + offset;
			if (!segment.Reset(start, end, count, spacing))
			{
				return null;
			}
			return segment;
		}

		/// <summary>
		/// A forward exit uses the whole segment and keeps the lane. For a turn, lanes are tried
		/// from the last down, each ending lane times spacing short of the segment length, and the
		/// first end still turnLength ahead is taken. Example: with length 20, 3 lanes spaced 2 and
		/// turnLength 1, distance 15 gives end 16 and target lane 2 for right or 0 for left;
		/// distance 15.5 gives end 18 and target 1. If nothing fits, an error is logged and
		/// SegmentEnd stays unchanged.
		/// </summary>
		private bool UpdateSegmentEnd()
		{
			if (!started)
			{
				return false;
			}
			switch (state.Selector)
			{
				case dr.TrackFollower.NextPointSelector.forward:
					state.SegmentEnd = state.Segment.Distance;
					targetIndex = state.Index;
					return true;

				case dr.TrackFollower.NextPointSelector.right:
				case dr.TrackFollower.NextPointSelector.left:
				{
					float length = state.Segment.Distance;
					for (int lane = laneCount - 1; lane >= 0; lane--)
					{
						float end = length - lane * laneSpacing;
						if (distance > end - turnLength)
						{
							continue;
						}
						state.SegmentEnd = end;
						if (state.Selector == dr.TrackFollower.NextPointSelector.left)
						{
							targetIndex = laneCount - lane - 1;
						}
						else
						{
							targetIndex = lane;
						}
						return true;
					}
					Debug.LogError(StringTable.GetString52());
					return false;
				}
				default:
					Debug.LogError(StringTable.GetString53());
					return false;
			}
		}
		/// <summary>
		/// State before the last segment switch; CreateNeighbor uses it to rebuild a blend.
		/// </summary>
		private TrackState previousState;
		private bool reachedEnd;

		/// <summary>
		/// Holds one segment's data: the point reached, the lane, the switch distance, the segment
		/// geometry, the chosen exit and the exit used to arrive.
		/// </summary>
		private class TrackState
		{
			public dr.LevelTrackPoint Point;
			public int Index;
			public float SegmentEnd;
			public TrackSegment Segment = new TrackSegment();
			public dr.TrackFollower.NextPointSelector Selector = dr.TrackFollower.NextPointSelector.forward;
			public dr.TrackFollower.NextPointSelector PreviousSelector = dr.TrackFollower.NextPointSelector.forward;
		}
	}
}
