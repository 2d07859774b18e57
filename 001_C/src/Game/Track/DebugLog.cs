/*
 * Static pass-throughs sending messages unchanged to Unity's Debug.Log, LogWarning and LogError.
 */
using UnityEngine;

namespace Game.Track
{
	public class DebugLog
	{
		public static void Log(string message)
		{
			Debug.Log(message);
		}

		public static void LogWarning(string message)
		{
			Debug.LogWarning(message);
		}

		public static void LogError(string message)
		{
			Debug.LogError(message);
		}
	}
}
