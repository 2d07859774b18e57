namespace dr
{
	/// <summary>
	/// Grenades of one kind the player owns
	/// </summary>
	public class GrenadeState
	{
		/// <summary>
		/// A shared placeholder for "no grenade". Its count stays 0 because SetGrenadeCount ignores
		/// empty UIDs.
		/// </summary>
		public static readonly GrenadeState EMPTY = new GrenadeState(UID.EMPTY, 0);

		private UID m_uid;
		private int m_count;

		public GrenadeState(UID uid, int count)
		{
			m_uid = uid != null ? uid : UID.EMPTY;
			m_count = count;
		}

		public UID uid { get { return m_uid; } }
		public int count { get { return m_count; } }

		public void SetGrenadeCount(int count)
		{
			// EMPTY is shared: it keeps no grenades
			if (m_uid.empty) return;
			m_count = count;
		}

		/// <summary>
		/// False for null and for an empty UID, so EMPTY tests as false.
		/// </summary>
		public static implicit operator bool(GrenadeState gs)
		{
			return gs != null && !gs.m_uid.empty;
		}
	}
}
