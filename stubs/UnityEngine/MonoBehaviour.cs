// Stand-in for UnityEngine (Unity 4.x): MonoBehaviour, the base of the game's scripts. Its messages (Awake, Start,
// Update...) are found by reflection and called by the player loop (UnityPlayer); coroutines step with the frames.
using System;
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return UnityPlayer.StartCoroutine(this, routine);
		}

		public void StopAllCoroutines()
		{
			UnityPlayer.StopCoroutines(this);
		}
	}
}
