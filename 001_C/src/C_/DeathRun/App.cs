using UnityEngine;
using System;
using dr;
using Game.Track;

////////////////////////////////////////////////////////////////////////////////
namespace dri
{
////////////////////////////////////////////////////////////////////////////////
public class App : AppRoot
{
// Data
  public class InitData
  {
    public bool lowQuality;
    public string bundleVersion = "none";
  }

// Init
  protected static void InitializeCore( InitData data )
  {
    AppRoot.Initialize( data );
  }

// ***
  protected static void AuthenticateSocial()
  {
    AppRoot.AuthenticateSocial2();
  }

  public static void Account_ResetToInitial()
  {
    AppRoot.ResetAccount();
  }

  public static bool Reload( string data )
  {
    return AppRoot.LoadAccount( data );
  }

// ***
  protected static void OnBeginFrame()
  {
    AppRoot.UpdateTimers();
  }

  protected static void OnEndFrame()
  {
    AppRoot.UpdateSocialAndSound();
  }

  protected static void OnApplicationPause( bool pause )
  {
    AppRoot.OnApplicationPause2( pause );
  }

  protected static void OnApplicationQuit()
  {
    AppRoot.OnApplicationQuit2();
  }

// ***
  public static void PauseGame( bool pause )
  {
    AppRoot.SetPaused( pause );
  }

  protected static GameObject PrepareSectorPrefabs()
  {
    return AppRoot.FindSectorRoot();
  }

  protected static void CollectGarbage()
  {
    AppRoot.CollectGarbage2();
  }

  protected static void PlayGameMusic( float crossfadeTime )
  {
    AppRoot.PlayNextMusic( crossfadeTime );
  }

  protected static void StopMusic()
  {
    AppRoot.StopMusic2();
  }

// ***

// constants
  public static string deviceID
  {
    get { return AppRoot.DeviceId(); }
  }

  public static string bundleVersion
  {
    get { return AppRoot.BundleVersion(); }
  }

  public static GlobalParams globalParams
  {
    get { return AppRoot.GlobalParameters(); }
  }


// components
  public static Account account
  {
    get { return AppRoot.CurrentAccount(); }
  }
  public static dr.Social social
  {
    get { return AppRoot.SocialService(); }
  }
  public static PlayerPreferences prefs
  {
    get { return AppRoot.PlayerPrefs(); }
  }

// time
  public static float gameDeltaTime
  {
    get { return AppRoot.DeltaTime(); }
  }

  public static float gameTime
  {
    get { return AppRoot.TotalPlayTime(); }
  }

  public static float levelTime
  {
    get { return AppRoot.TimeSinceLevelLoad(); }
  }

  public static float realDeltaTime
  {
    get { return AppRoot.FrameDelta(); }
  }

  public static float realTime
  {
    get { return AppRoot.SessionTime(); }
  }

  public static DateTime timeUTC
  {
    get { return AppRoot.ServerTime(); }
  }

  public static bool onTimeSynk
  {
    get { return AppRoot.IsClockReady(); }
  }

// ***
  public static bool gamePaused
  {
    get { return AppRoot.IsPaused(); }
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
  public static void Stat_AddSystem( dr.stat.IStatisticsSystem statSystem ) { Analytics.AddSystem( statSystem ); }
  public static void Stat_SendCheckedInstall() { Analytics.TrackFirstLaunch(); }
}
}
