// Stand-in for UnityEngine (Unity 4.x): Random, seeded with a fixed value so every run repeats.
using System;

namespace UnityEngine
{
	public sealed class Random
	{
		const int Seed = 12345;
		static System.Random s_random = new System.Random(Seed);

		// starts the sequence over (UnityPlayer.Reset)
		internal static void Reset()
		{
			s_random = new System.Random(Seed);
		}

		// min and max inclusive
		public static float Range(float min, float max)
		{
			return min + (float)s_random.NextDouble() * (max - min);
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				// uniform point on the sphere: z uniform in [-1,1], longitude uniform
				double z = s_random.NextDouble() * 2.0 - 1.0;
				double phi = s_random.NextDouble() * Math.PI * 2.0;
				double r = Math.Sqrt(1.0 - z * z);
				return new Vector3((float)(r * Math.Cos(phi)), (float)(r * Math.Sin(phi)), (float)z);
			}
		}
	}
}
