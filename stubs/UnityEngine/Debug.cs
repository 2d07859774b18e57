// Stand-in for UnityEngine (Unity 4.x): Debug, the log, printed to standard output.
using System;

namespace UnityEngine
{
	public sealed class Debug
	{
		Debug()
		{
		}

		// a release build
		public static bool isDebugBuild { get { return false; } }

		public static void Log(object message)
		{
			Console.WriteLine(message ?? "Null");
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + (message ?? "Null"));
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + (message ?? "Null"));
		}

		internal static void LogException(Exception exception)
		{
			Console.WriteLine("Exception: " + exception);
		}
	}
}
