namespace dr
{
	/// <summary>
	/// State of a bought suit
	/// </summary>
	public class SuitState
	{
		/// <summary>
		/// Set only by the constructor. There is no setter.
		/// </summary>
		private UID m_uid;

		public SuitState(UID uid)
		{
			m_uid = uid;
		}

		public UID uid { get { return m_uid; } }
	}
}
