/*
 * Static wrappers passing log, warning and error messages to Unity's Debug console.
 */
using UnityEngine;

public class DR_LOG
{
	public static void Log(string message)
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
