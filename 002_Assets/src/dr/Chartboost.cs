/*
 * Implements the statistics-system interface over the global Chartboost binding, forwarding
 * back-button, pause and quit events once Init has stored the app credentials. Before Init, each
 * call does nothing or returns false. Event sending and flushing never forward anything.
 */
using UnityEngine;

namespace dr
{
	public class Chartboost : dr.stat.IStatisticsSystem
	{
		/// <summary>
		/// These fields are static, so the once-only Init guard holds across every instance.
		/// </summary>
		private static string m_appID = string.Empty;
		private static string m_appSignature = string.Empty;
		private static bool m_initialized = false;

		public void Init(string appID, string appSignature)
		{
			if (m_initialized)
				return;
			m_appID = appID;
			m_appSignature = appSignature;
			CallInit();
			m_initialized = true;
		}

		public bool OnBackButtonPressed()
		{
			return m_initialized && global::Chartboost.CBBinding.onBackPressed();
		}

		private void CallInit()
		{
			global::Chartboost.CBBinding.init(m_appID, m_appSignature);
		}

		public void OnPause(bool pause)
		{
			if (!m_initialized)
				return;
			// On resume, the binding is initialised again with the stored credentials before it is
			// unpaused.
			if (!pause)
				CallInit();
			global::Chartboost.CBBinding.pause(pause);
		}

		public void OnQuit()
		{
			if (!m_initialized)
				return;
			global::Chartboost.CBBinding.destroy();
		}

		public void SendEvent(string eventName, dr.stat.EventPropertyCollection properties)
		{
			if (!m_initialized)
				return;
		}

		public void FlushEvents()
		{
		}
	}
}
