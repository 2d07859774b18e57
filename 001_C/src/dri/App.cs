/*
 * Re-exposes DR_APP's static members under App by forwarding each method and property to the
 * DR_APP member of the same name, adding no state or logic of its own. Logging helpers forward to
 * DebugLog and the statistics helpers to dr.StatSystem. The protected members, such as
 * initialization, frame hooks, pause, quit, sector prefabs, garbage collection and music, are
 * reachable only from App and its subclasses, while the public ones cover social login, account
 * reset, reload, time values and shared components.
 */
using UnityEngine;
using System;
using dr;
using Game.Track;

////////////////////////////////////////////////////////////////////////////////
namespace dri
{
////////////////////////////////////////////////////////////////////////////////
public class App : DR_APP
{
// Data
  public class InitData
  {
    /// <summary>
    /// Passed to DR_APP.InitializeCore; bundleVersion stays "none" unless the caller sets it.
    /// </summary>
    public bool lowQuality;
    public string bundleVersion = "none";
  }

// Init
  protected static void InitializeCore( InitData data )
  {
    // The DR_APP qualifier is required here and throughout: App declares static members with the
    // same names, so an unqualified call would bind to App's own member and recurse.
    DR_APP.InitializeCore( data );
  }

// ***
  public static void AuthenticateSocial()
  {
    DR_APP.AuthenticateSocial();
  }

  public static void Account_ResetToInitial()
  {
    DR_APP.Account_ResetToInitial();
  }

  public static bool Reload( string data )
  {
    // Returns whatever DR_APP.Reload reports for the given data.
    return DR_APP.Reload( data );
  }

// ***
  protected static void OnBeginFrame()
  {
    DR_APP.OnBeginFrame();
  }

  protected static void OnEndFrame()
  {
    DR_APP.OnEndFrame();
  }

  protected static void OnApplicationPause( bool pause )
  {
    DR_APP.OnApplicationPause( pause );
  }

  protected static void OnApplicationQuit()
  {
    DR_APP.OnApplicationQuit();
  }

// ***
  public static void PauseGame( bool pause )
  {
    DR_APP.PauseGame( pause );
  }

  protected static GameObject PrepareSectorPrefabs()
  {
    return DR_APP.PrepareSectorPrefabs();
  }

  protected static void CollectGarbage()
  {
    DR_APP.CollectGarbage();
  }

  protected static void PlayGameMusic( float crossfadeTime )
  {
    DR_APP.PlayGameMusic( crossfadeTime );
  }

  protected static void StopMusic()
  {
    DR_APP.StopMusic();
  }

// ***

// constants
  public static string deviceID
  {
    get { return DR_APP.deviceID; }
  }

  public static string bundleVersion
  {
    get { return DR_APP.bundleVersion; }
  }

  public static dr.GlobalParams globalParams
  {
    get { return DR_APP.globalParams; }
  }


// components
  public static Account account
  {
    get { return DR_APP.account; }
  }
  public static dr.Social social
  {
    get { return DR_APP.social; }
  }
  public static PlayerPreferences prefs
  {
    get { return DR_APP.prefs; }
  }

// time
  public static float gameDeltaTime
  {
    get { return DR_APP.gameDeltaTime; }
  }

  public static float gameTime
  {
    get { return DR_APP.gameTime; }
  }

  public static float levelTime
  {
    get { return DR_APP.levelTime; }
  }

  public static float realDeltaTime
  {
    get { return DR_APP.realDeltaTime; }
  }

  public static float realTime
  {
    get { return DR_APP.realTime; }
  }

  public static DateTime timeUTC
  {
    get { return DR_APP.timeUTC; }
  }

  public static bool onTimeSynk
  {
    get { return DR_APP.onTimeSynk; }
  }

// ***
  public static bool gamePaused
  {
    get { return DR_APP.gamePaused; }
  }

// Debug
  public static void Log( string message )
  {
    DebugLog.Log( message );
  }

  public static void Warning( string warning )
  {
    DebugLog.LogWarning( warning );
  }

  public static void Error( string error )
  {
    DebugLog.LogError( error );
  }

// statistics
  public static void Stat_AddSystem( dr.stat.IStatisticsSystem statSystem ) { dr.StatSystem.AddSystem( statSystem ); }
  public static void Stat_SendCheckedInstall() { dr.StatSystem.SendCheckedInstall(); }
}
}
