using System;

namespace dr
{
	//--------------------------------------------------------------------------------
	//Time
	//the game's UTC clock: the device clock read at start and on resume, advanced by
	//the frames' real time in between. 'passport' changes whenever the clock is set
	//anew or the local day changes, so that day counters know to look again.
	//No time server is asked: the clock is the device's.
	//--------------------------------------------------------------------------------
	public class Time
	{
		DateTime m_baseUTC = new DateTime(0, DateTimeKind.Utc);
		float m_baseRealTime = 0.0f;
		DateTime m_timeUTC = new DateTime(0, DateTimeKind.Utc);
		DateTime m_localDay = DateTime.MinValue;
		int m_passport = 0;
		bool m_hasServerTime = false;
		bool m_onTimeSynk = false;

		//--------------------------------------------------------------------------------
		//Init
		//--------------------------------------------------------------------------------
		public void Init()
		{
			SetBase(DateTime.UtcNow);
		}

		//--------------------------------------------------------------------------------
		//ManualUpdate
		//--------------------------------------------------------------------------------
		public void ManualUpdate()
		{
			float realTime = UnityEngine.Time.realtimeSinceStartup;
			// The game clock is the base plus the real seconds since the base. For example, 30.5 s
			// of realtimeSinceStartup after SetBase moves timeUTC 30.5 s past m_baseUTC.
			m_timeUTC = m_baseUTC + TimeSpan.FromSeconds(realTime - m_baseRealTime);
			DateTime day = m_timeUTC.ToLocalTime().Date;
			// The passport goes up once for each change of local date, including one at midnight
			// during play.
			if (day != m_localDay)
			{
				m_localDay = day;
				++m_passport;
			}
		}

		//--------------------------------------------------------------------------------
		//OnPause
		//the device clock went on while the game was paused
		//--------------------------------------------------------------------------------
		public void OnPause(bool pause)
		{
			if (pause) return;
			DateTime now = DateTime.UtcNow;
			// The clock never moves backwards. If the device clock is behind the game clock, the
			// game clock is kept.
			SetBase(now > m_timeUTC ? now : m_timeUTC);
		}

		public DateTime timeUTC { get { return m_timeUTC; } }
		public bool hasServerTime { get { return m_hasServerTime; } }
		public bool onTimeSynk { get { return m_onTimeSynk; } }
		public int passport { get { return m_passport; } }

		void SetBase(DateTime utc)
		{
			m_baseUTC = utc;
			m_baseRealTime = UnityEngine.Time.realtimeSinceStartup;
			m_timeUTC = m_baseUTC;
			m_localDay = m_timeUTC.ToLocalTime().Date;
			// The passport always goes up here, even when the local date has not changed.
			++m_passport;
		}
	}
}
