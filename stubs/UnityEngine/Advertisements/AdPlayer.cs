// Stand-in for UnityEngine.Advertisements (Unity Ads asset-store SDK 1.x): the SDK's object that plays an ad;
// the video ends on the frame after Show and its result callback gets ShowResult.Finished.
using System;

namespace UnityEngine.Advertisements
{
	internal class AdPlayer : Behaviour
	{
		bool m_showing;
		Action<ShowResult> m_callback;

		internal bool showing { get { return m_showing; } }

		internal void Begin(Action<ShowResult> callback)
		{
			m_showing = true;
			m_callback = callback;
		}

		internal override void EngineUpdate()
		{
			if (!m_showing)
				return;
			m_showing = false;
			Action<ShowResult> callback = m_callback;
			m_callback = null;
			Console.WriteLine("[UnityAds] ad finished");
			if (callback != null)
				callback(ShowResult.Finished);
		}
	}
}
