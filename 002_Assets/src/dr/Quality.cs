/*
 * Holds seven static draw switches that the rest of the game reads through read-only properties.
 * Init sets every switch to the opposite of its lowQuality argument, and no switch can be set on
 * its own.
 */
namespace dr
{
	//--------------------------------------------------------------------------------
	//Quality
	//what the device draws: low quality devices go without the costly effects
	//--------------------------------------------------------------------------------
	public static class Quality
	{
		/// <summary>
		/// Every switch starts true, so the device draws everything until Init is called.
		/// </summary>
		static bool m_decals = true;
		static bool m_dynamicLighting = true;
		static bool m_enemyShadowDecals = true;
		static bool m_highSkinQuality = true;
		static bool m_particles = true;
		static bool m_physicObjects = true;
		static bool m_zombieHats = true;

		//--------------------------------------------------------------------------------
		//Init
		//--------------------------------------------------------------------------------
		public static void Init(bool lowQuality)
		{
			// One flag drives all seven switches, so calling Init again with false turns them all
			// back on.
			bool high = !lowQuality;
			m_decals = high;
			m_dynamicLighting = high;
			m_enemyShadowDecals = high;
			m_highSkinQuality = high;
			m_particles = high;
			m_physicObjects = high;
			m_zombieHats = high;
		}

		public static bool decals { get { return m_decals; } }
		public static bool dynamicLighting { get { return m_dynamicLighting; } }
		public static bool enemyShadowDecals { get { return m_enemyShadowDecals; } }
		public static bool highSkinQuality { get { return m_highSkinQuality; } }
		public static bool particles { get { return m_particles; } }
		public static bool physicObjects { get { return m_physicObjects; } }
		public static bool zombieHats { get { return m_zombieHats; } }
	}
}
