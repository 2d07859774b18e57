// Stand-in for UnityEngine (Unity 4.x): the yield instructions of coroutines: YieldInstruction, WaitForSeconds (game
// time, scaled by Time.timeScale), WaitForEndOfFrame, and Coroutine (what StartCoroutine returns; a coroutine may yield it
// to wait for its end). UnityPlayer steps them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;

		public WaitForSeconds(float seconds)
		{
			m_seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();	// nested IEnumerators run inside
		internal object m_current;		// what it yielded last
		internal int m_yieldFrame;		// the frame it yielded in
		internal float m_waitUntil;		// for WaitForSeconds: the game time to go on at
		internal bool m_done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
			m_stack.Push(routine);
		}
	}
}
