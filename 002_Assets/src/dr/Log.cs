/*
 * Namespaced static helpers that pass messages to Unity's Debug console at log, warning or error
 * level.
 */
using UnityEngine;

namespace dr
{
	public class Log 
	{
		public static void LogMessage(string message)
		{
			Debug.Log(message);
		}

		public static void Warning(string warning)
		{
			Debug.LogWarning(warning);
		}
		
		public static void Error(string error)
		{
			Debug.LogError(error);
		}		
	}
}
