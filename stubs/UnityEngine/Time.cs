// Stand-in for UnityEngine (Unity 4.x): Time, simulated: each frame advances by a fixed step (1/30 s) times timeScale,
// realtimeSinceStartup by the fixed step, so every run repeats exactly.
using System;

namespace UnityEngine
{
	public sealed class Time
	{
		static float s_deltaTime;
		static float s_time;
		static float s_timeSinceLevelLoad;
		static float s_realtimeSinceStartup;
		static float s_timeScale = 1f;

		Time()
		{
		}

		public static float deltaTime { get { return s_deltaTime; } }
		public static float time { get { return s_time; } }
		public static float timeSinceLevelLoad { get { return s_timeSinceLevelLoad; } }
		public static float realtimeSinceStartup { get { return s_realtimeSinceStartup; } }

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value < 0f ? 0f : value; }
		}

		internal static void Advance(float step)
		{
			s_deltaTime = step * s_timeScale;
			s_time += s_deltaTime;
			s_timeSinceLevelLoad += s_deltaTime;
			s_realtimeSinceStartup += step;
		}

		internal static void LevelLoaded()
		{
			s_timeSinceLevelLoad = 0f;
		}

		internal static void Reset()
		{
			s_deltaTime = s_time = s_timeSinceLevelLoad = s_realtimeSinceStartup = 0f;
			s_timeScale = 1f;
		}
	}
}
