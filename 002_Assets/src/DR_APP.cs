/*
 * Holds the application's shared static state and drives its startup, per-frame and lifecycle
 * hooks, which are protected so a subclass can call them. InitializeCore reads device info, then
 * sets up preferences, clock, global parameters, stats, quality, sound, fonts, the account, its
 * session-time record and social, in that order. OnBeginFrame advances the clock, the game and
 * real timers and fires session-length milestones, and OnEndFrame then ticks social and sound with
 * the deltas just computed. Reload rebuilds preferences, clock and account from server data, and
 * the pause and quit hooks write progress out. InitializeCore must run first, as the account and
 * global parameters stay null until it does.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class DR_APP
{
	/// <summary>
	/// Set only by PauseGame; while true, OnBeginFrame makes the game delta zero, so gameTime stops
	/// advancing.
	/// </summary>
	static bool m_paused = false;
	static float m_gameTime = 0.0f;
	static float m_gameDeltaTime = 0.0f;
	/// <summary>
	/// Real timers come from differences of Time.realtimeSinceStartup and keep running while
	/// paused; since m_lastRealTime starts at zero, the first frame's delta equals the whole time
	/// since startup.
	/// </summary>
	static float m_realTime = 0.0f;
	static float m_realDeltaTime = 0.0f; 
	static float m_lastRealTime = 0.0f;
	/// <summary>
	/// Whole seconds of play from earlier sessions, read from the account's local settings;
	/// OnBeginFrame adds it to this session's m_realTime to test the milestones.
	/// </summary>
	static int m_cumulativeSessionTime = 0;
	static string m_deviceID = string.Empty;
	static string m_deviceName = string.Empty;
	static string m_deviceModel = string.Empty;
	static string m_bundleVersion = string.Empty;
	static dr.PlayerPreferences m_prefs = dr.PlayerPreferences.instance;
	static dr.Time m_time = new dr.Time();
	static dr.Account m_account = null;
	static dr.GlobalParams m_globalParams = null;
	static dr.Social m_social = new dr.Social();
	/// <summary>
	/// Index into _GameMusic of the track last chosen by PlayGameMusic; -1 before any pick, so
	/// nothing is excluded the first time.
	/// </summary>
	static int m_lastMusicIndex = -1;
	/// <summary>
	/// Last value of m_time.passport seen by OnBeginFrame, where a change triggers
	/// StatSystem.UpdateDate; Reload sets it back to -1 so the new clock is compared afresh.
	/// </summary>
	static int m_timePassport = -1;
	/// <summary>
	/// Highest session-length milestone already reported; it only moves forward, None to 15 to 30
	/// to 60, and is stored with the account.
	/// </summary>
	static dr.Account.LocalSettings.TimeEvent m_timeEvent = dr.Account.LocalSettings.TimeEvent.Sent_None;
	
	//--------------------------------------------------------------------------------
	//InitializeCore
	//--------------------------------------------------------------------------------	
	protected static void InitializeCore(dri.App.InitData data)
	{
		m_deviceID = SystemInfo.deviceUniqueIdentifier;
		m_deviceName = SystemInfo.deviceName;
		m_deviceModel = SystemInfo.deviceModel;
		m_bundleVersion = data.bundleVersion;
		dr.Layers.Init();
		// When loading stored preferences fails, they are saved immediately in their current
		// state.
		if (!m_prefs.Load()) m_prefs.Save();
		m_time.Init();		
		// If the asset at this Resources path is missing, the else branch builds a GlobalParams on
		// a new GameObject and Reset fills it with empty arrays, so later lookups and
		// PlayGameMusic see empty lists rather than a null object.
		m_globalParams = Resources.Load<dr.GlobalParams>("Common/GlobalParams");
		if (m_globalParams)
		{
			m_globalParams.Init();
		}
		else
		{
			GameObject dummy = new GameObject("@dummyGlobalParams");			
			m_globalParams = dummy.AddComponent<dr.GlobalParams>();
			m_globalParams.Reset();
		}
		dr.StatSystem.Init();
		dr.Quality.Init(data.lowQuality);
		dr.Sound.Init();
		// Reset does not assign _Fonts, so with the fallback object this stays unassigned and font
		// setup is skipped.
		if (m_globalParams._Fonts) m_globalParams._Fonts.Init();
		// The account must exist before LoadTimeEvents, which reads and writes its local settings.
		m_account = new dr.Account(true);
		LoadTimeEvents();
		m_social.Init();
	}

	//------------------------------------------------------------------------------
	//AuthenticateSocial
	//------------------------------------------------------------------------------
	protected static void AuthenticateSocial() 
	{
		m_social.Authenticate();
	}

	//================================================================================
	//Public: General
	//================================================================================
	public static string deviceID { get { return m_deviceID; } }
	public static string deviceName { get { return m_deviceName; } }
	public static string deviceModel { get { return m_deviceModel; } }
	public static string bundleVersion { get { return m_bundleVersion; } }
	public static dr.GlobalParams globalParams { get { return m_globalParams; } }
	public static dr.PlayerPreferences prefs { get { return m_prefs; } }
	public static dr.Account account { get { return m_account; } }
	public static dr.Social social { get { return m_social; } }

	//------------------------------------------------------------------------------
	//gameDeltaTime
	//------------------------------------------------------------------------------
	public static float gameDeltaTime { get { return m_gameDeltaTime; } }

	//------------------------------------------------------------------------------
	//gameTime
	//game/episode time
	//------------------------------------------------------------------------------
	public static float gameTime { get { return m_gameTime; } }

	//------------------------------------------------------------------------------
	//levelTime
	//------------------------------------------------------------------------------
	public static float levelTime { get { return Time.timeSinceLevelLoad; } }

	//------------------------------------------------------------------------------
	//realDeltaTime
	//------------------------------------------------------------------------------
	public static float realDeltaTime { get { return m_realDeltaTime; } }

	//------------------------------------------------------------------------------
	//realTime
	//clean time without any modifications
	//------------------------------------------------------------------------------
	public static float realTime { get { return m_realTime; } }

	//------------------------------------------------------------------------------
	//timeUTC
	//------------------------------------------------------------------------------
	public static DateTime timeUTC { get { return m_time.timeUTC; } }

	//------------------------------------------------------------------------------
	//hasServerTime
	//------------------------------------------------------------------------------
	public static bool hasServerTime { get { return m_time.hasServerTime; } }

	//------------------------------------------------------------------------------
	//onTimeSynk
	//------------------------------------------------------------------------------
	public static bool onTimeSynk { get { return m_time.onTimeSynk; } }

	//------------------------------------------------------------------------------
	//gamePaused
	//------------------------------------------------------------------------------
	public static bool gamePaused { get { return m_paused; } }

	//=============================================================================
	//Public: Account
	//=============================================================================
	public static void Account_ResetToInitial()
	{
		// Only the account object is replaced; the session-time total and milestone already held
		// in the static fields are kept.
		m_account = new dr.Account(false);
	}

	//------------------------------------------------------------------------------
	//Reload
	//------------------------------------------------------------------------------
	public static bool Reload(string data)
	{
		// If the server data cannot be loaded, false is returned and nothing else is changed;
		// otherwise stats, clock and account are rebuilt from it.
		if (!m_prefs.LoadFromServer(data)) return false;
		dr.StatSystem.Load();		
		
		m_time = new dr.Time();
		m_time.Init();

		m_timePassport = -1;
		m_account = new dr.Account(true);
		
		// The new account is saved before LoadTimeEvents reads its local settings back, which also
		// counts one more session.
		m_account.Save();
		LoadTimeEvents();
		m_social.Load();
		return true;
	}

	//================================================================================
	//Internal
	//================================================================================

	//--------------------------------------------------------------------------------
	//OnBeginFrame
	//--------------------------------------------------------------------------------
	protected static void OnBeginFrame()
	{
		// The clock is updated first so the passport compared below belongs to this frame.
		m_time.ManualUpdate();		
		int passport = m_time.passport;
		if (passport != m_timePassport)
		{
			m_timePassport = passport;
			dr.StatSystem.UpdateDate();
		}
        
		// Time.deltaTime is used only when unpaused; the real delta below is computed either way.
		m_gameDeltaTime = m_paused ? 0 : (Time.deltaTime);
		m_gameTime += m_gameDeltaTime;
		float realTime = Time.realtimeSinceStartup;
		m_realDeltaTime = realTime - m_lastRealTime;
		m_lastRealTime = realTime;
		m_realTime += m_realDeltaTime;

		// At most one milestone fires per frame, each only after the previous one. Example: 800
		// seconds from earlier sessions plus 100 seconds now gives 900, which reaches 15*60 and
		// reports the 15-minute event; the state then waits for 1800 and then 3600. Sent_60 has no
		// case, so nothing further happens after it. Each step is saved at once so it is not
		// reported again in a later session.
		switch(m_timeEvent)
		{
			case dr.Account.LocalSettings.TimeEvent.Sent_None:
			{
				if ((m_cumulativeSessionTime + m_realTime) >= 15*60)
				{
					DR_STAT.OnTimeEvent_15();
					m_timeEvent = dr.Account.LocalSettings.TimeEvent.Sent_15;
					SaveTimeEvents();
				}
				break;
			}
			case dr.Account.LocalSettings.TimeEvent.Sent_15:
			{
				if ((m_cumulativeSessionTime + m_realTime) >= 30*60)
				{
					DR_STAT.OnTimeEvent_30();
					m_timeEvent = dr.Account.LocalSettings.TimeEvent.Sent_30;
					SaveTimeEvents();
				}
				break;
			}
			case dr.Account.LocalSettings.TimeEvent.Sent_30:
			{
				if ((m_cumulativeSessionTime + m_realTime) >= 60*60)
				{
					DR_STAT.OnTimeEvent_60();
					m_timeEvent = dr.Account.LocalSettings.TimeEvent.Sent_60;
					SaveTimeEvents();
				}
				break;
			}
		}
	}
	static void LoadTimeEvents()
	{
		// Reads the stored totals into the static fields and increments the session count; the
		// settings are assigned back so the change reaches the account.
		dr.Account.LocalSettings ls = m_account.localSettings;
		m_cumulativeSessionTime = ls.cumulativeSessionTime;
		m_timeEvent = ls.timeEvent;
		ls.sessionNumber++;
		m_account.localSettings = ls;
	}
	static void SaveTimeEvents()
	{
		// Without an account there is nowhere to store the totals, so nothing is saved.
		if (m_account == null) return;
		dr.Account.LocalSettings ls = m_account.localSettings;
		// Stores the running total in whole seconds, rounding down: 800 earlier plus 123.7 now is
		// saved as 923.
		ls.cumulativeSessionTime = Mathf.FloorToInt(m_cumulativeSessionTime + m_realTime);
		ls.timeEvent = m_timeEvent;
		m_account.localSettings = ls;
		m_account.SaveLocalSettings();
	}
	
	//--------------------------------------------------------------------------------
	//OnEndFrame
	//--------------------------------------------------------------------------------
	protected static void OnEndFrame()
	{
		// Sound gets both deltas computed in OnBeginFrame, so this must run after it in the same
		// frame.
		m_social.ManualUpdate();
		dr.Sound.ManualUpdate(m_gameDeltaTime, m_realDeltaTime);
	}

	//--------------------------------------------------------------------------------
	//OnApplicationPause
	//--------------------------------------------------------------------------------
	protected static void OnApplicationPause(bool pause)
	{
		// On pause the time totals are saved through SaveLocalSettings first and the whole account
		// is saved last; on resume only the clock, stats and sound are notified.
		m_time.OnPause(pause);
		if (pause) SaveTimeEvents();
		dr.StatSystem.OnApplicationPause(pause);		
		dr.Sound.Pause(pause);
		if (pause)
		if (account != null) account.Save();
	}

	//--------------------------------------------------------------------------------
	//OnApplicationQuit
	//--------------------------------------------------------------------------------
	protected static void OnApplicationQuit()
	{
		dr.StatSystem.OnApplicationQuit();
	}

	//--------------------------------------------------------------------------------
	//PauseGame
	//--------------------------------------------------------------------------------
	public static void PauseGame(bool pause)
	{
		// Resuming resets m_lastRealTime so the next real delta counts from this moment; Unity's
		// timeScale is set to 0 or 1 to match.
		m_paused = pause;
		if (!pause)
		{
			m_lastRealTime = Time.realtimeSinceStartup;
		}
		Time.timeScale = pause ? 0 : 1;
	}

	//--------------------------------------------------------------------------------
	//PrepareSectorPrefabs
	//--------------------------------------------------------------------------------
	protected static GameObject PrepareSectorPrefabs()
	{
		// Only the first object with this tag is kept and extra ones are destroyed at the end;
		// finding none logs an error and returns null.
		GameObject[] sec = GameObject.FindGameObjectsWithTag("sector_prefabs");
		if (sec.Length == 0)
		{
			DR_LOG.Error("unable to find sector prefabs object");
			return null;
		}
		else
		if (sec.Length > 1)
		{
			DR_LOG.Warning("more then one sector prefabs object found. using the first");
		}
		GameObject ret = sec[0];
		// The container is deactivated before its children are checked.
		ret.SetActive(false);		
		List<GameObject> destroy_objs = new List<GameObject>();
		foreach (Transform t in ret.transform)
		{
			if (!t) continue;
			GameObject obj = t.gameObject;
			dr.SectorPrepared sp = obj.GetComponent<dr.SectorPrepared>();
			// Children that already carry SectorPrepared are marked not in use and kept without
			// further checks.
			if (sp) 
			{
				sp.inUse = false;
				continue;
			}
			// Any other child must be tagged sector and be inactive; failing either check, it is
			// logged and queued for removal.
			bool is_valid = true;
			if (obj.tag != "sector")
			{
				DR_LOG.Error("sector prefab " + obj.name + " has invalid tag " + obj.tag + " and will be destroyed");
				is_valid = false;
			}
			if (obj.activeSelf == true)
			{
				DR_LOG.Error("sector prefab " + obj.name + " is active and will be destroyed");
				is_valid = false;
			}
			if (is_valid == false) destroy_objs.Add(obj);
		}
		// Destruction happens only after the loop over the container's transform has finished.
		foreach (GameObject r in destroy_objs)
		{
			GameObject.Destroy(r);
		}

		//remove rest of sector prefab objects
		for (int t = 1; t < sec.Length; ++t)
		{
			GameObject.DestroyObject(sec[t]);
		}
		return ret;
	}

	//--------------------------------------------------------------------------------
	//CollectGarbage
	//--------------------------------------------------------------------------------
	protected static void CollectGarbage()
	{
		// A managed collection runs both before and after unused assets are unloaded.
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}

	//--------------------------------------------------------------------------------
	//PlayGameMusic
	//--------------------------------------------------------------------------------
	protected static void PlayGameMusic(float crossfadeTime)
	{
		// Collects the indexes of assigned clips. With more than one, the last-played index is
		// removed so the same track is not chosen twice in a row. Example: clips A, none, C with C
		// played last gives indexes 0 and 2, then only 0, so A is picked. With none assigned,
		// nothing plays.
		List<int> available_indexes = new List<int>(m_globalParams._GameMusic.Length);
		for (int t = 0; t < m_globalParams._GameMusic.Length; ++t)
		{
			if (!m_globalParams._GameMusic[t]) continue;
			available_indexes.Add(t);
		}
		if (available_indexes.Count == 0) return;
		if (available_indexes.Count > 1)
		{
			for (int t = 0; t < available_indexes.Count; ++t)
			{
				if (available_indexes[t] != m_lastMusicIndex) continue;
				available_indexes.RemoveAt(t);
				break;
			}
		}
		// dr.Rand.Random over the remaining count gives a position in the list; the clip index
		// found there is remembered for the next call.
		m_lastMusicIndex = available_indexes[dr.Rand.Random(available_indexes.Count)];
		AudioClip music = m_globalParams._GameMusic[m_lastMusicIndex];
        
		dr.Sound.PlayMusic(music, false, crossfadeTime);
	}

	//--------------------------------------------------------------------------------
	//FadeMusic
	//--------------------------------------------------------------------------------
	protected static void FadeMusic(float fadeTime)
	{
		dr.Sound.FadeMusic(fadeTime);
	}

	//--------------------------------------------------------------------------------
	//StopMusic
	//--------------------------------------------------------------------------------
	protected static void StopMusic()
	{
		dr.Sound.StopMusic();
	}
}
