// Stand-in for UnityEngine (Unity 4.x): Behaviour, a component that can be enabled or disabled (OnEnable/OnDisable).
using System;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
					return;
				m_enabled = value;
				UnityPlayer.OnEnabledChanged(this);
			}
		}
	}
}
