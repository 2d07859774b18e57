/*
 * Keeps a user id, a per-session id, play-day counters and the last played level in one
 * preferences group, and passes each analytics event to the registered statistics systems.
 * Initialize loads the stored values, creates a user id on first run, opens a session and updates
 * the day counters. After that, the app root relays pause, resume and quit here. Each outgoing
 * event gets the session's common properties, the day counters, the last level and the
 * first-version date added. Until Initialize has run, events, system registration and counter
 * updates are ignored.
 */
using UnityEngine;
using dr;
using System.Collections.Generic;

namespace Game.Track
{
	using dr.stat;

	public static class Analytics
	{
		public static int ConsecutiveDays()
		{
			return consecutiveDays;
		}

		public static int TotalDays()
		{
			return totalDays;
		}


		/// <summary>
		/// initialized is set before LoadPrefs because SendEvent and UpdateDailyCounters, both
		/// reached from it, do nothing while it is false.
		/// </summary>
		public static void Initialize()
		{
			if (initialized)
			{
				return;
			}
			storedPrefs = AppRoot.Prefs().GetPrefs(StringTable.GetString111());
			initialized = true;
			LoadPrefs();
		}

		/// <summary>
		/// The flag is stored and saved before sending, and SendEvent drops events until Initialize
		/// has run, so calling this earlier marks the launch without sending the event.
		/// </summary>
		public static void TrackFirstLaunch()
		{
			dr.PlayerPreferences.Prefs prefs = AppRoot.Prefs().GetPrefs(StringTable.GetString111());
			if (prefs.GetBool(StringTable.GetString112()))
			{
				return;
			}
			prefs.SetBool(true, StringTable.GetString112());
			AppRoot.Prefs().Save();
			SendEvent(StringTable.GetString113(), null);
		}

		/// <summary>
		/// Also run by AppRoot.Reload; sessionId is already set then, so StartSession first sends
		/// the old session's end event.
		/// </summary>
		internal static void LoadPrefs()
		{
			userId = storedPrefs.GetString(StringTable.GetString114());
			consecutiveDays = storedPrefs.GetInt(StringTable.GetString115());
			totalDays = storedPrefs.GetInt(StringTable.GetString116());
			lastPlayedLevelID = storedPrefs.GetString(StringTable.GetString117());
			System.DateTime firstVersionTime = AppRoot.Prefs().firstVersionTime;
			firstVersionDate = firstVersionTime.Day + StringTable.GetString118() + firstVersionTime.Month + StringTable.GetString118()
				+ firstVersionTime.Year;
			// An empty id means none was stored; the generated one is written into the prefs group
			// at once.
			if (userId.Length == 0)
			{
				userId = GenerateId();
				SavePrefs();
			}
			StartSession();
			UpdateDailyCounters();
		}

		internal static void SetLastPlayedLevelID(string status)
		{
			lastPlayedLevelID = status;
		}

		/// <summary>
		/// On resume, day counters are refreshed first, then a new session starts when more than
		/// sessionTimeout seconds have passed since sessionStart. Only StartSession resets
		/// sessionStart, so the gap is measured from the session's start, not from the pause.
		/// </summary>
		internal static void OnPause(bool paused)
		{
			if (!initialized)
			{
				return;
			}
			if (paused)
			{
				foreach (IStatisticsSystem system in systems)
				{
					system.OnPause(paused);
				}
				SavePrefs();
				return;
			}
			UpdateDailyCounters();
			double elapsed = (System.DateTime.UtcNow - sessionStart).TotalSeconds;
			if (elapsed > sessionTimeout)
			{
				StartSession();
			}
			foreach (IStatisticsSystem system in systems)
			{
				system.OnPause(paused);
			}
			SavePrefs();
		}

		internal static void OnQuit()
		{
			if (!initialized)
			{
				return;
			}
			foreach (IStatisticsSystem system in systems)
			{
				system.OnQuit();
			}
		}

		/// <summary>
		/// Ignores null and calls made before Initialize; a duplicate is logged and refused, so
		/// each system receives each event once.
		/// </summary>
		public static void AddSystem(IStatisticsSystem system)
		{
			if (!initialized || system == null)
			{
				return;
			}
			if (systems.Contains(system))
			{
				DebugLog.LogError(StringTable.GetString119());
				return;
			}
			systems.Add(system);
		}

		/// <summary>
		/// The caller's collection is changed in place: the common properties go under one key and
		/// the counters are added before every system receives it.
		/// </summary>
		public static void SendEvent(string eventName, EventPropertyCollection properties)
		{
			if (!initialized)
			{
				return;
			}
			if (eventName.Length == 0)
			{
				GameLog.LogError(StringTable.GetString120());
				return;
			}
			if (properties == null)
			{
				properties = new EventPropertyCollection();
			}
			properties.AddSubproperties(StringTable.GetString121(), commonProperties);
			properties.AddProperty(StringTable.GetString117(), lastPlayedLevelID);
			properties.AddProperty(StringTable.GetString115(), consecutiveDays);
			properties.AddProperty(StringTable.GetString116(), totalDays);
			properties.AddProperty(StringTable.GetString122(), firstVersionDate);
			foreach (IStatisticsSystem system in systems)
			{
				system.SendEvent(eventName, properties);
			}
		}

		/// <summary>
		/// Counts local calendar days. The same day gives 0 and no change; the previous day adds
		/// one to both totalDays and consecutiveDays; a gap of 3 days adds one to totalDays and
		/// resets consecutiveDays to 0. With no stored day, today is stored and nothing is counted.
		/// </summary>
		internal static void UpdateDailyCounters()
		{
			if (!initialized)
			{
				return;
			}

			System.DateTime today = AppRoot.TimeUTC().ToLocalTime();
			today = new System.DateTime(today.Year, today.Month, today.Day);

			System.DateTime lastSessionDay;
			if (storedPrefs.HasKey(StringTable.GetString123()))
			{
				lastSessionDay = storedPrefs.GetTime(StringTable.GetString123());
			}
			else
			{
				lastSessionDay = today;
				storedPrefs.SetTime(today, StringTable.GetString123());
			}
			lastSessionDay -= new System.TimeSpan(lastSessionDay.Hour, lastSessionDay.Minute, lastSessionDay.Second);

			System.TimeSpan dt = today - lastSessionDay;
			double days = dt.TotalDays;
			if (days < 1)
			{
				return;
			}
			// The stored day moves only once a day has passed, so later calls on the same day
			// return early.
			storedPrefs.SetTime(today, StringTable.GetString123());
			totalDays = totalDays + 1;
			if (days < 2)
			{
				consecutiveDays = consecutiveDays + 1;
			}
			else
			{
				consecutiveDays = 0;
			}
			SavePrefs();
		}

		/// <summary>
		/// Reads userId and sessionId, so it runs inside StartSession after the new session id
		/// exists; platforms not listed get the default value.
		/// </summary>
		private static void BuildCommonProperties()
		{
			commonProperties = new EventPropertyCollection();
			switch (Application.platform)
			{
				case RuntimePlatform.IPhonePlayer:
					commonProperties.AddProperty(StringTable.GetString124(), StringTable.GetString125());
					break;
				case RuntimePlatform.WindowsPlayer:
					commonProperties.AddProperty(StringTable.GetString124(), StringTable.GetString126());
					break;
				case RuntimePlatform.Android:
					commonProperties.AddProperty(StringTable.GetString124(), StringTable.GetString127());
					break;
				case RuntimePlatform.WindowsEditor:
					commonProperties.AddProperty(StringTable.GetString124(), StringTable.GetString128());
					break;
				case RuntimePlatform.OSXEditor:
					commonProperties.AddProperty(StringTable.GetString124(), StringTable.GetString129());
					break;
				default:
					commonProperties.AddProperty(StringTable.GetString124(), StringTable.GetString130());
					break;
			}
			commonProperties.AddProperty(StringTable.GetString114(), userId);
			commonProperties.AddProperty(StringTable.GetString131(), sessionId);
			commonProperties.AddProperty(StringTable.GetString132(), AppRoot.DeviceId());
			commonProperties.AddProperty(StringTable.GetString133(), AppRoot.BundleVersion());
		}

		/// <summary>
		/// The first call finds sessionId empty and sends only the start event; later calls send
		/// the end event with the old common properties before these are replaced.
		/// </summary>
		private static void StartSession()
		{
			if (sessionId.Length > 0)
			{
				SendEvent(StringTable.GetString134(), null);
			}
			sessionId = GenerateId();
			sessionStart = System.DateTime.UtcNow;
			BuildCommonProperties();
			SendEvent(StringTable.GetString135(), null);
		}

		private static void SavePrefs()
		{
			storedPrefs.SetString(userId, StringTable.GetString114());
			storedPrefs.SetInt(consecutiveDays, StringTable.GetString115());
			storedPrefs.SetInt(totalDays, StringTable.GetString116());
			storedPrefs.SetString(lastPlayedLevelID, StringTable.GetString117());
		}

		/// <summary>
		/// Joins, with one separator, the system language and platform as integers and three
		/// formatted numbers: the rounded seconds since a fixed UTC instant, the current
		/// millisecond times 1000000, and a dr.Rand.Random(1000000000) value.
		/// </summary>
		private static string GenerateId()
		{
			System.DateTime time = new System.DateTime(1970, 1, 1, 8, 0, 0, System.DateTimeKind.Utc);
			System.TimeSpan dt = System.DateTime.UtcNow - time;
			double sec = dt.TotalSeconds;
			string res = (int) Application.systemLanguage + StringTable.GetString136()
				 + (int) Application.platform + StringTable.GetString136()
				 + string.Format(StringTable.GetString137(), System.Convert.ToInt32(sec)) + StringTable.GetString136()
				 + string.Format(StringTable.GetString137(),
				System.DateTime.UtcNow.Millisecond * 1000000) + StringTable.GetString136()
				 + string.Format(StringTable.GetString137(), dr.Rand.Random(1000000000));
			return res;
		}

		private static bool initialized = false;

		private static dr.PlayerPreferences.Prefs storedPrefs = null;

		private static int totalDays = 0;

		private static int consecutiveDays = 0;

		private static string firstVersionDate = "";

		private static System.DateTime sessionStart = System.DateTime.UtcNow;

		private static EventPropertyCollection commonProperties = new EventPropertyCollection();

		private static readonly int sessionTimeout = 60;

		private static string userId = "";

		private static string lastPlayedLevelID = "none";

		private static List<IStatisticsSystem> systems = new List<IStatisticsSystem>();

		private static string sessionId = "";
	}
}
