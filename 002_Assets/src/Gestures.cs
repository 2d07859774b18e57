/*
 * Turns touches, fed one at a time through AddTouch, into swipe and tap records. A TouchState is
 * kept per touch id from Begin until End or Abort. Move and End add the touch's deltaTime to that
 * state and test it for a swipe through CheckSwipe. End also tests for a tap. Recognised gestures
 * build up in two lists until ClearGestures or Reset empties them. A touch whose Begin never
 * arrived is ignored.
 */
using System.Collections.Generic;
using UnityEngine;
using Touch = ui.Touch;

//------------------------------------------------------------------------------------------
// Gestures: swipes and taps recognised from the HUD's touches (screen pixels, y goes down).
// A touch that moves farther than the swipe length from where it began is one swipe;
// a touch that ends near where it began, soon enough, is a tap.
//------------------------------------------------------------------------------------------
public class Gestures
{
	public class Swipe
	{
		public enum Type
		{
			Left,
			Right,
			Up,
			Down,
		}

		public Type type;
		public int originX;
		public int originY;
	}

	public class Tap
	{
		public int x;
		public int y;
	}

	class TouchState
	{
		public int beginX;
		public int beginY;
		public float time;
		public bool swiped;
	}

	float m_swipeLength;
	float m_maxTapDist;
	float m_maxTapTime;

	Dictionary<int, TouchState> m_touches = new Dictionary<int, TouchState>();
	List<Swipe> m_swipes = new List<Swipe>();
	List<Tap> m_taps = new List<Tap>();

	//--------------------------------------------------------------------------------
	//Constructor
	//--------------------------------------------------------------------------------
	public Gestures(float swipeLength, float maxTapDist, float maxTapTime)
	{
		m_swipeLength = swipeLength;
		m_maxTapDist = maxTapDist;
		m_maxTapTime = maxTapTime;
	}

	//--------------------------------------------------------------------------------
	//recognised gestures (kept until ClearGestures)
	//--------------------------------------------------------------------------------
	public Swipe[] Swipes { get { return m_swipes.ToArray(); } }
	public Tap[] Taps { get { return m_taps.ToArray(); } }

	//--------------------------------------------------------------------------------
	//ClearGestures: forget the recognised gestures, keep following the touches
	//--------------------------------------------------------------------------------
	public void ClearGestures()
	{
		m_swipes.Clear();
		m_taps.Clear();
	}

	//--------------------------------------------------------------------------------
	//Reset: forget the gestures and the touches on the screen
	//--------------------------------------------------------------------------------
	public void Reset()
	{
		ClearGestures();
		m_touches.Clear();
	}

	//--------------------------------------------------------------------------------
	//AddTouch
	//--------------------------------------------------------------------------------
	public void AddTouch(Touch touch)
	{
		TouchState ts;

		switch (touch.phase)
		{
			case Touch.Phase.Begin:
				ts = new TouchState();
				ts.beginX = touch.x;
				ts.beginY = touch.y;
				ts.time = 0f;
				ts.swiped = false;
				// A second Begin under the same id replaces the old state, so the unfinished touch
				// is forgotten.
				m_touches[touch.id] = ts;
				break;

			case Touch.Phase.Move:
				// Move or End for an id with no state (never begun, ended or aborted) does
				// nothing.
				if (!m_touches.TryGetValue(touch.id, out ts))
					break;
				// Elapsed time counts only Move and End deltas, never the Begin frame's own.
				ts.time += touch.deltaTime;
				CheckSwipe(ts, touch);
				break;

			case Touch.Phase.End:
				if (!m_touches.TryGetValue(touch.id, out ts))
					break;
				m_touches.Remove(touch.id);
				ts.time += touch.deltaTime;
				// A touch that first crosses the swipe length on its final position is reported as
				// a swipe, not a tap.
				if (CheckSwipe(ts, touch))
					break;
				// A touch that already swiped during a Move is never a tap, even if it ends back
				// near its start.
				if (ts.swiped)
					break;
				// Example: maxTapDist 20, begin (100,100), end (112,116): 12²+16² = 400 ≤ 400, so
				// it is a tap if time allows; the tap is reported at the begin point.
				if (ts.time <= m_maxTapTime && DistanceSq(ts, touch) <= m_maxTapDist * m_maxTapDist)
				{
					Tap tap = new Tap();
					tap.x = ts.beginX;
					tap.y = ts.beginY;
					m_taps.Add(tap);
				}
				break;

			case Touch.Phase.Abort:
				m_touches.Remove(touch.id);
				break;
		}
	}

	//--------------------------------------------------------------------------------
	//CheckSwipe: one swipe per touch, along the longer axis
	//--------------------------------------------------------------------------------
	bool CheckSwipe(TouchState ts, Touch touch)
	{
		if (ts.swiped)
			return false;

		// Squared distances avoid a square root; a move of exactly swipeLength already counts as a
		// swipe.
		if (DistanceSq(ts, touch) < m_swipeLength * m_swipeLength)
			return false;

		int dx = touch.x - ts.beginX;
		int dy = touch.y - ts.beginY;

		Swipe swipe = new Swipe();
		// Ties go horizontal. Example: begin (100,100), now (70,140): dx = -30, dy = 40, so |dy|
		// wins and positive dy gives Down, because y grows downward.
		if (Mathf.Abs(dx) >= Mathf.Abs(dy))
			swipe.type = dx < 0 ? Swipe.Type.Left : Swipe.Type.Right;
		else
			swipe.type = dy < 0 ? Swipe.Type.Up : Swipe.Type.Down;
		swipe.originX = ts.beginX;
		swipe.originY = ts.beginY;
		m_swipes.Add(swipe);

		// Marks the touch so that later moves add no second swipe.
		ts.swiped = true;
		return true;
	}

	float DistanceSq(TouchState ts, Touch touch)
	{
		float dx = touch.x - ts.beginX;
		float dy = touch.y - ts.beginY;
		return dx * dx + dy * dy;
	}
}
