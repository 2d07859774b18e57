// Stand-in for UnityEngine (Unity 4.x): Input (touches and keys of the current frame), Touch, TouchPhase, KeyCode.
// The player loop (UnityPlayer.QueueTouch/Tap/Swipe/Key) fills them from its queue, one frame at a time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Input
	{
		static Touch[] s_touches = new Touch[0];
		static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();

		Input()
		{
		}

		public static Touch[] touches
		{
			get { return (Touch[])s_touches.Clone(); }
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_keysDown.Contains(key);
		}

		internal static void SetFrame(Touch[] touches, IEnumerable<KeyCode> keysDown)
		{
			s_touches = touches;
			s_keysDown.Clear();
			if (keysDown != null)
				s_keysDown.UnionWith(keysDown);
		}
	}

	public struct Touch
	{
		int m_fingerId;
		Vector2 m_position;
		float m_deltaTime;
		TouchPhase m_phase;

		internal Touch(int fingerId, Vector2 position, float deltaTime, TouchPhase phase)
		{
			m_fingerId = fingerId;
			m_position = position;
			m_deltaTime = deltaTime;
			m_phase = phase;
		}

		public int fingerId { get { return m_fingerId; } }
		public Vector2 position { get { return m_position; } }
		public float deltaTime { get { return m_deltaTime; } }
		public TouchPhase phase { get { return m_phase; } }
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	// the keys the game and the host use (Escape is Android's back button), with Unity's values
	public enum KeyCode
	{
		Escape = 27,
		Space = 32,
		A = 97,
		D = 100,
		E = 101,
		Q = 113,
		W = 119,
		RightControl = 305
	}
}
