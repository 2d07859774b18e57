/*
 * Keeps analytics state and forwards named events to every registered statistics system, adding
 * shared properties such as user, session and platform. Init must run first; it loads persisted
 * counters, creates a user ID on first run, opens a session and updates the day counters. Pause
 * and resume keep the session and counters current and write them to the stat preferences.
 */
using System;
using System.Collections.Generic;

namespace dr
{
	static public class StatSystem
	{
		static List<dr.stat.IStatisticsSystem>		m_systems					= new List<dr.stat.IStatisticsSystem>();
		
		static dr.stat.EventPropertyCollection		m_defaultProperties			= new dr.stat.EventPropertyCollection();
		static string m_userID			= string.Empty;
		static string m_sesstionID		= string.Empty;
		static DateTime m_sessionStartTime = DateTime.UtcNow;
		/// <summary>
		/// Seconds after session start beyond which a resume opens a new session.
		/// </summary>
		static readonly int MAX_SESSION_TIMEOUT		= 60;
		
		static string m_lastPlayedLevelID			= "none";


		/// <summary>
		/// Streak of consecutive days; it resets to 0 when a day is skipped.
		/// </summary>
		static int m_cumulativeDay			= 0;
		static public int cumulativeDay
		{
			get { return m_cumulativeDay; }
		}
		/// <summary>
		/// Number of distinct calendar days on which UpdateDate counted a new day.
		/// </summary>
		static int m_totalDays				= 0;
		static public int totalDays
		{
			get { return m_totalDays; }
		}

		static string m_sinceDate			= string.Empty;
		
		const string
			idKey							= "userID",
			sessionIdKey					= "sessionID",
			cumulativeDayKey				= "cumulativeDay",
			totalDaysKey					= "totalDays",
			sinceDateKey					= "sinceDate",
			levelIdKey						= "lastPlayedLevelID";

		static private PlayerPreferences.Prefs	m_prefs		= null;
		static private bool			m_initialized		= false;

		static public void Init()
		{
			if( m_initialized )
				return;

			m_prefs = DR_APP.prefs.GetPrefs( "stat" );
				
			// Set before Load because Load sends sessionStart and updates dates, and both return
			// early while uninitialized.
			m_initialized = true;

			Load();
		}

		/// <summary>
		/// Sends 'install' once per preference store; the flag is saved before sending, so a send
		/// that fails is not retried. Only systems already added receive the event.
		/// </summary>
		static public void SendCheckedInstall()
		{
			PlayerPreferences.Prefs statPrefs = DR_APP.prefs.GetPrefs( "stat" );
			if( statPrefs.GetBool( new string[]{ "installSend" } ) )
				return;

			statPrefs.SetBool( true, new string[]{ "installSend" } );
			DR_APP.prefs.Save();

			SendEvent( "install", null );
		}

		static internal void Load()
		{
			m_userID			= m_prefs.GetString( idKey );
			m_cumulativeDay		= m_prefs.GetInt( cumulativeDayKey );
			m_totalDays			= m_prefs.GetInt( totalDaysKey );
			m_lastPlayedLevelID	= m_prefs.GetString( levelIdKey );
			
			System.DateTime stamp = DR_APP.prefs.firstVersionTime;
			// Day/month/year without zero padding.
			m_sinceDate = stamp.Day.ToString() + "/" +  stamp.Month + "/" + stamp.Year;

			// On first run a user ID is generated and persisted.
			if( m_userID.Length == 0 )
			{
				m_userID = GetUUID();
				Save();
			}
			
			RestartSession();

			UpdateDate();
		}
		
		static internal void SetLastPlayedLevelID( string lastPlayedLevelID )
		{
			m_lastPlayedLevelID = lastPlayedLevelID;
		}
		
		static internal void OnApplicationPause( bool pause )
		{
			if( !m_initialized	)
				return;

			if( pause )
			{
				foreach( dr.stat.IStatisticsSystem s in m_systems )
				{
					s.OnPause( pause );
				}

				Save();
			}
			else
			{
				UpdateDate();

				// Measured from session start, not from the pause, so any resume more than 60 s
				// after the session began opens a new one; sessionEnd and sessionStart go out
				// before the systems are told of the resume.
				if( ( dri.App.timeUTC - m_sessionStartTime ).TotalSeconds > MAX_SESSION_TIMEOUT )
					RestartSession();

				foreach( dr.stat.IStatisticsSystem s in m_systems )
				{
					s.OnPause( pause );
				}

				Save();
			}
		}
		
		static internal void OnApplicationQuit()
		{
			if( !m_initialized )
				return;

			foreach( dr.stat.IStatisticsSystem s in m_systems )
			{
				s.OnQuit();
			}
		}
		
		/// <summary>
		/// Accepted only after Init, so systems added later miss the sessionStart sent during Init;
		/// duplicates are logged and ignored.
		/// </summary>
		static public void AddSystem( dr.stat.IStatisticsSystem statSystem )
		{
			if( !m_initialized || statSystem == null )
				return;
				
			if( m_systems.Contains( statSystem ) )
			{
				DR_LOG.Error( "stat system already exist" );
				return;
			}
			m_systems.Add( statSystem );
		}
		

		/// <summary>
		/// The given collection is modified, so sending the same instance twice logs duplicate-name
		/// errors and keeps the first values. AddProperty skips an empty level ID.
		/// </summary>
		static public void SendEvent( string eventName, dr.stat.EventPropertyCollection collection )
		{
			if( !m_initialized )
				return;
					
			if( eventName.Length == 0 )
			{
				Log.Error( "STAT: empty event name" );
				return;
			}
			if( collection == null )
				collection = new dr.stat.EventPropertyCollection();

			collection.AddSubproperties( "dr", m_defaultProperties );

			collection.AddProperty( levelIdKey,				m_lastPlayedLevelID );

			collection.AddProperty( cumulativeDayKey,		m_cumulativeDay );
			collection.AddProperty( totalDaysKey,			m_totalDays );
			collection.AddProperty( sinceDateKey,			m_sinceDate );
			
			foreach( dr.stat.IStatisticsSystem s in m_systems )
			{
				s.SendEvent( eventName, collection );
			}
		}
		
		static internal void UpdateDate()
		{
			if( !m_initialized )
				return;

			// Compares local calendar days: both times are cut back to midnight.
			System.DateTime now = DR_APP.timeUTC.ToLocalTime();
			now = new DateTime( now.Year, now.Month, now.Day );
			DateTime prev;
			if( m_prefs.HasKey( "lastTime" ) )
			{
				prev = m_prefs.GetTime( "lastTime" );
			}
			else
			{	
				prev = now;
				m_prefs.SetTime( now, "lastTime" );
			}
			prev -= new System.TimeSpan( prev.Hour, prev.Minute, prev.Second );

			TimeSpan curr	= (now - prev);
			double dt		= curr.TotalDays;
            
			// Same day, or first run where lastTime was just set to today: nothing is counted.
			if( dt < 1 ) return;
			
			m_prefs.SetTime( now, "lastTime" );
			
			++m_totalDays;
			
			// Example: last play on Monday and now Tuesday gives dt 1, so the streak grows; now
			// Thursday gives dt 3, so the streak resets, while totalDays still rises by one.
			if( dt < 2 )
			{
				++m_cumulativeDay;
			}
			else
			{
				m_cumulativeDay = 0;
			}
   
			Save();
		}
		
		/// <summary>
		/// Rebuilt on each session restart so the session ID is current; SendEvent attaches this
		/// collection under the name 'dr' by reference.
		/// </summary>
		static private void SetDefaultProperties()
		{
			m_defaultProperties = new dr.stat.EventPropertyCollection();

			switch( UnityEngine.Application.platform )
			{
				case UnityEngine.RuntimePlatform.IPhonePlayer:
					m_defaultProperties.AddProperty( "platform", "ios" );
					break;
				case UnityEngine.RuntimePlatform.WindowsPlayer:
					m_defaultProperties.AddProperty( "platform", "win" );
					break;
				case UnityEngine.RuntimePlatform.Android:
					m_defaultProperties.AddProperty( "platform", "android" );
					break;
				case UnityEngine.RuntimePlatform.WindowsEditor:
					m_defaultProperties.AddProperty( "platform", "win_editor" );
					break;
				case UnityEngine.RuntimePlatform.OSXEditor:
					m_defaultProperties.AddProperty( "platform", "osx_editor" );
					break;
				default:
					m_defaultProperties.AddProperty( "platform", "unknown" );
					break;
			}

			m_defaultProperties.AddProperty( idKey, m_userID );
			m_defaultProperties.AddProperty( sessionIdKey, m_sesstionID );
			m_defaultProperties.AddProperty( "deviceID", DR_APP.deviceID );
			m_defaultProperties.AddProperty( "bundleVersion", DR_APP.bundleVersion );
		}
		
		static void RestartSession()
		{
			// The first session sends no sessionEnd; the end event carries the old session ID
			// because the defaults are rebuilt only afterwards.
			if( m_sesstionID.Length != 0 )
			{
				SendEvent( "sessionEnd", null );				
			}
			m_sesstionID = GetUUID();
			m_sessionStartTime = dri.App.timeUTC;

			SetDefaultProperties();

			SendEvent( "sessionStart", null );
		}
		
		/// <summary>
		/// Writes into the stat preferences only; it does not call DR_APP.prefs.Save.
		/// </summary>
		static private void Save()
		{
			m_prefs.SetString( m_userID,					idKey );
			m_prefs.SetInt( m_cumulativeDay,				cumulativeDayKey );
			m_prefs.SetInt( m_totalDays,					totalDaysKey );
			m_prefs.SetString( m_lastPlayedLevelID,			levelIdKey );
		}
		

		/// <summary>
		/// Joins the language and platform numbers with hex fields for seconds since the base time,
		/// the current millisecond times 1000000, and a random number below 1000000000. Example:
		/// millisecond 250 gives 250000000, which is hex EE6B280.
		/// </summary>
		static private string GetUUID()
		{
			System.DateTime cTime	= new System.DateTime( 1970,1,1,8,0,0,DateTimeKind.Utc );
			double timestamp		= (System.DateTime.UtcNow - cTime).TotalSeconds;

			return	( ( int )UnityEngine.Application.systemLanguage ).ToString() + "-" +
				( ( int )UnityEngine.Application.platform ).ToString() + "-" +
				String.Format( "{0:X}", System.Convert.ToInt32( timestamp ) ) + "-" +
				String.Format( "{0:X}", System.Convert.ToInt32( System.DateTime.UtcNow.Millisecond * 1000000 ) ) + "-" +
				String.Format( "{0:X}", Rand.Random( 1000000000 ) );
		}
	}
}
