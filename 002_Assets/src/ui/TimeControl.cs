using System;
using UnityEngine;
using dr.ui;

namespace ui
{
	//------------------------------------------------------------------------------------------
	// a count-down timer shown as text ("mm:ss", or "h:mm:ss" from one hour up); Update() runs
	// it down with the real time
	//------------------------------------------------------------------------------------------
	public class TimeControl : ControlBase
	{
		[Serializable]
		public class InspectorParams
		{
			public InspectorPos _Pos;
			public Fonts.FontStyle _Font;

			public InspectorParams()
			{
				_Pos = new InspectorPos();
			}
		}

		private StaticText m_text;
		private TimeSpan m_time = TimeSpan.Zero;
		/// <summary>
		/// -1 never equals a real second count, so the first Show always writes text.
		/// </summary>
		private int m_shownSeconds = -1;

		//------------------------------------------------------------------------------------------
		public TimeControl(InspectorParams param, Rect relative, Renderer2D renderer)
		{
			if (renderer == null || param == null) return;

			StaticText.InspectorParams p = new StaticText.InspectorParams();
			p._Pos = param._Pos;
			p._Font = param._Font;

			m_text = new StaticText(p, relative, renderer);

			Show();
		}

		//------------------------------------------------------------------------------------------
		public TimeSpan time
		{
			get { return m_time; }
			set
			{
				// Negative times clamp to zero.
				m_time = (value > TimeSpan.Zero) ? value : TimeSpan.Zero;
				Show();
			}
		}

		//------------------------------------------------------------------------------------------
		public override Rect rect
		{
			get { return (m_text != null) ? m_text.rect : new Rect(0, 0, 0, 0); }
		}

		//------------------------------------------------------------------------------------------
		public override bool visible
		{
			set
			{
				if (m_text != null) m_text.visible = value;
			}
		}

		//------------------------------------------------------------------------------------------
		public override void Update()
		{
			// At zero the timer stops and Show is no longer called from here.
			if (m_time <= TimeSpan.Zero) return;

			m_time -= TimeSpan.FromSeconds(dri.App.realDeltaTime);
			if (m_time < TimeSpan.Zero) m_time = TimeSpan.Zero;

			Show();
		}

		//------------------------------------------------------------------------------------------
		private void Show()
		{
			if (m_text == null) return;

			// Rounds up: 0.2 s left shows 00:01, and 00:00 appears only at exactly zero.
			int seconds = (int)Math.Ceiling(m_time.TotalSeconds);
			// Text is rebuilt only when the shown second changes, not every frame.
			if (seconds == m_shownSeconds) return;

			m_shownSeconds = seconds;

			// 3725 s gives 1:02:05; 125 s gives 02:05.
			int h = seconds / 3600;
			int m = (seconds / 60) % 60;
			int s = seconds % 60;

			if (h > 0)
				m_text.SetText(string.Format("{0}:{1:d2}:{2:d2}", h, m, s));
			else
				m_text.SetText(string.Format("{0:d2}:{1:d2}", m, s));
		}
	}
}
