using UnityEngine;
using dr;

//--------------------------------------------------------------------------------
//App
//the game half of the application: it starts the core (dri.App over DR_APP), keeps
//Main alive, loads the menu and the levels, and each frame ticks the services, the
//menu (DR_Menu) or the current level.
//The menu scene holds one object, DR_Menu: it is the prefab resource MENU_PREFAB,
//instantiated when the scene MENU_SCENE is loaded. A level is its scene (named after
//its GeneratedLevel.Scene) and its LevelDesc prefab, instantiated when that scene is
//loaded.
//--------------------------------------------------------------------------------
public class App : dri.App
{
	const string MENU_SCENE = "Menu";
	const string MENU_PREFAB = "Menu/DR_Menu";
	//the loading screen shown while a level loads (its params and tips)
	const string LEVEL_LOADING = "Common/LevelLoading";
	//the game server's custom API (GameServer_Azure: <server>/api/<name>)
	const string GAME_SERVER_API = "deadroute";
	//the billing key as the build carries it (see Startup)
	const string STORE_KEY = "ENCODED_LICENSE_KEY_PLACEHOLDER";
	//a wait timer counts at most this much of one frame
	const float MAX_WAIT_DELTA_TIME = 0.1f;

	/// <summary>
	/// What the next scene load is for. OnLevelWasLoaded acts on it once and then resets it to
	/// None.
	/// </summary>
	enum Loading
	{
		None,
		Menu,
		Level,
	}

	static bool m_started = false;
	static bool m_menuShown = false;

	static Loading m_loading = Loading.None;
	static DR_Menu.MenuScreen m_menuScreen = DR_Menu.MenuScreen.Main;
	static object m_menuParams = null;

	static DR_Menu m_menu = null;
	static bool m_onMenu = false;

	static LevelDesc m_currentLevelPrefab = null;
	static LevelDesc m_currentLevel = null;
	static LevelDesc m_levelToDestroy = null;
	static bool m_restartLevel = false;
	static LevelStates m_lstates = new LevelStates();
	static EnemyManager m_enemies = new EnemyManager();
	static GameObject m_sectorPrefabsObject = null;
	static Loading_Level m_levelLoading = null;

	static InAppPurchase_IAB m_inApp = new InAppPurchase_IAB();
	static Opponents m_opponents = new Opponents();
	static Scores m_scores = new Scores();
	static pellavel.stat.Facebook m_facebookStat = null;

	static bool m_backButtonPressed = false;
	static float m_waitDeltaTime = 0.0f;

	//news and Facebook posts known to the game (no feed reaches this build)
	static int m_newsCount = 0;
	static int m_facebookCount = 0;

	static int m_facebookPassport = -1;
	static bool m_requestPlayers = false;

	//================================================================================
	//Start
	//================================================================================
	public static void Start()
	{
		// Start runs once. A second call returns at once, so no service is initialised twice.
		if (m_started) return;
		m_started = true;

		InitializeCore(new InitData());
		ui.UI.Init();
		// a new account is built from Common/NewPlayerParams; keep it (and the session number)
		account.SaveLocalSettings();

		GameObject main = new GameObject("@main");
		// Main outlives scene loads, so the frame calls keep coming across menu and level changes.
		Object.DontDestroyOnLoad(main);
		main.AddComponent<Main>();

		Facebook.Init();
		GameServer_Azure.Init(GAME_SERVER_API);
		Multiplayer.Init();
		m_opponents.Init();
		m_inApp.Init(STORE_KEY);
		SaleManager.Init();
		NotificationCenter.Init();
		pellavel.ads.AdManager.Init();
		pellavel.ads.AdManager.LoadAppLaunch();
		Stat_SendCheckedInstall();

		// With no menu yet, the scene would be loaded even if loadScene were false.
		LoadMainMenu(DR_Menu.MenuScreen.Main, null, true);
	}

	//================================================================================
	//Frame (called by Main)
	//================================================================================
	public static new void OnBeginFrame()
	{
		dri.App.OnBeginFrame();

		m_backButtonPressed = Input.GetKeyDown(KeyCode.Escape);
		// Caps one long frame. A 2 s stall after a pause advances wait timers by only 0.1 s.
		m_waitDeltaTime = Mathf.Min(realDeltaTime, MAX_WAIT_DELTA_TIME);

		Facebook.ManualUpdate();
		// the Facebook statistics system, once Facebook is initialised
		if (m_facebookStat == null && Facebook.initialized)
		{
			m_facebookStat = new pellavel.stat.Facebook();
			m_facebookStat.Init();
			Stat_AddSystem(m_facebookStat);
		}
		UpdateGameServer();
		GameServer_Azure.ManualUpdate();
		Multiplayer.ManualUpdate();
		m_opponents.ManualUpdate();
		pellavel.ads.AdManager.ManualUpdate();
		NotificationCenter.ManualUpdate();

		// A restart waits until the start of a frame, before the level updates. States are renewed
		// before Restart, so the restarted level starts from fresh states.
		if (m_restartLevel)
		{
			m_restartLevel = false;
			if (m_currentLevel)
			{
				m_lstates = new LevelStates();
				m_currentLevel.Restart();
			}
		}

		if (m_levelLoading != null)
		{
			m_levelLoading.ManualUpdate();
		}

		// The menu and the level never both update. If a menu exists, the level is not ticked.
		if (m_menu)
		{
			m_menu.ManualUpdate();
		}
		else if (m_currentLevel)
		{
			m_currentLevel.ManualUpdate();
		}
	}

	public static new void OnEndFrame()
	{
		// a level that was left this frame goes before its scene does
		if (m_levelToDestroy)
		{
			m_levelToDestroy.ManualDestroy();
		}
		// Cleared even when the object is already gone, so no dead reference lingers into later
		// frames.
		m_levelToDestroy = null;

		dri.App.OnEndFrame();
	}

	//--------------------------------------------------------------------------------
	//OnLevelWasLoaded
	//--------------------------------------------------------------------------------
	public static void OnLevelWasLoaded(int level)
	{
		// The pending load is taken and reset first. A scene loaded by other means then does
		// nothing, and a failed load below still leaves None.
		Loading loading = m_loading;
		m_loading = Loading.None;

		switch (loading)
		{
		case Loading.Menu:
			{
				DR_Menu prefab = Resources.Load<DR_Menu>(MENU_PREFAB);
				if (prefab)
				{
					m_menu = Object.Instantiate(prefab) as DR_Menu;
				}
				// Null when the prefab is missing or could not be instantiated. The menu then
				// stays down, and m_onMenu is unchanged.
				if (!m_menu)
				{
					Error("unable to load the menu " + MENU_PREFAB);
					break;
				}
				m_onMenu = true;
				m_menu.Init(m_menuScreen, m_menuParams);
				// Social sign-in is attempted only for the first menu shown in a session.
				if (!m_menuShown)
				{
					m_menuShown = true;
					m_menu.AuthenticateSocial();
				}
			}
			break;

		case Loading.Level:
			{
				m_sectorPrefabsObject = PrepareSectorPrefabs();
				m_lstates = new LevelStates();
				m_enemies = new EnemyManager();
				// m_currentLevelPrefab comes from StartGameLevel, which never sets it to null.
				m_currentLevel = Object.Instantiate(m_currentLevelPrefab) as LevelDesc;
				if (!m_currentLevel)
				{
					Error("unable to create the level " + m_currentLevelPrefab.name);
					break;
				}
				m_currentLevel.Init();
				PlayGameMusic(Constants.musicCrossfadeDuration);
			}
			break;
		}
		// the level is up: its loading screen goes
		if (m_levelLoading != null)
		{
			m_levelLoading.ManualDestroy();
			m_levelLoading = null;
		}
		// Menu params are used once. They are dropped after every load, even a failed one.
		m_menuParams = null;
		CollectGarbage();
	}

	public static new void OnApplicationPause(bool pause)
	{
		dri.App.OnApplicationPause(pause);
		GameServer_Azure.OnPause(pause);
		pellavel.ads.AdManager.OnPause(pause);
		if (!pause)
		{
			pellavel.ads.AdManager.ShowAppResume();
		}
		NotificationCenter.OnPause(pause);
		// The level is told only of the pause, not of the resume.
		if (pause && m_currentLevel)
		{
			m_currentLevel.OnAppPause();
		}
	}

	public static new void OnApplicationQuit()
	{
		dri.App.OnApplicationQuit();
		m_inApp.OnApplicationQuit();
	}

	//================================================================================
	//Flow
	//================================================================================

	//--------------------------------------------------------------------------------
	//LoadMainMenu
	//loadScene: load the menu scene anew (always so from a level); else the menu
	//that is up shows the screen
	//--------------------------------------------------------------------------------
	public static void LoadMainMenu(DR_Menu.MenuScreen screen, object param, bool loadScene)
	{
		// The current menu is reused only when one exists. Otherwise the scene loads even with
		// loadScene false.
		if (!loadScene && m_menu)
		{
			m_menu.ShowScreen(screen, param);
			return;
		}

		// The old level is queued here and destroyed at the end of this frame, before the new
		// scene is up.
		LeaveLevel();
		m_menu = null;
		m_menuScreen = screen;
		m_menuParams = param;
		m_loading = Loading.Menu;
		Application.LoadLevel(MENU_SCENE);
	}

	//--------------------------------------------------------------------------------
	//StartGameLevel
	//--------------------------------------------------------------------------------
	public static void StartGameLevel(LevelDesc level)
	{
		if (!level) return;

		LeaveLevel();
		m_menu = null;
		m_onMenu = false;
		m_currentLevelPrefab = level;
		// A loading screen still showing is kept as it is. It is not re-initialised for the new
		// level.
		if (m_levelLoading == null)
		{
			Inspector_LevelLoading loadingParams = Resources.Load<Inspector_LevelLoading>(LEVEL_LOADING);
			m_levelLoading = new Loading_Level();
			m_levelLoading.Init(loadingParams ? loadingParams._LevelLoading : null, level);
		}
		m_loading = Loading.Level;
		// The scene is named by the GeneratedLevel's Scene when there is one, and otherwise by the
		// prefab's own name.
		Application.LoadLevel(level._GeneratedLevel ? level._GeneratedLevel._Scene.ToString() : level.name);
	}

	//--------------------------------------------------------------------------------
	//RestartCurrentGameLevel
	//the level restarts at the start of the next frame
	//--------------------------------------------------------------------------------
	public static void RestartCurrentGameLevel()
	{
		if (!m_currentLevel) return;
		// Only a flag is set here. OnBeginFrame does the restart, and LeaveLevel clears the flag
		// so it cannot hit the next level.
		m_restartLevel = true;
	}

	//--------------------------------------------------------------------------------
	//StartTutorial
	//--------------------------------------------------------------------------------
	public static void StartTutorial(bool fromMenu)
	{
		LevelDesc level = globalParams._Tutorial._Level as LevelDesc;
		if (!level)
		{
			Error("no tutorial level");
			return;
		}
		pellavel.ads.AdManager.LoadTutorialStart();
		StartGameLevel(level);
	}

	//--------------------------------------------------------------------------------
	//StartIntro
	//the intro is a full screen movie that this build does not carry: it is over at once
	//--------------------------------------------------------------------------------
	public static void StartIntro(bool fromMenu)
	{
		DR_STAT.OnIntroStart();
		DR_STAT.OnIntroComplete();

		Account.Settings settings = account.settings;
		settings.introShown = true;
		account.settings = settings;
		account.SaveSettings();
	}

	//--------------------------------------------------------------------------------
	//Reload
	//the game's data from the server: the tournament state is read anew too
	//--------------------------------------------------------------------------------
	public static new bool Reload(string data)
	{
		if (!dri.App.Reload(data)) return false;
		Multiplayer.Reset();
		return true;
	}

	//================================================================================
	//State
	//================================================================================
	public static LevelDesc currentLevel { get { return m_currentLevel; } }
	public static LevelDesc currentLevelPrefab { get { return m_currentLevelPrefab; } }
	public static LevelStates LStates { get { return m_lstates; } }
	public static EnemyManager enemies { get { return m_enemies; } }
	public static GameObject sectorPrefabsObject { get { return m_sectorPrefabsObject; } }

	public static InAppPurchase InApp { get { return m_inApp; } }
	public static Scores scores { get { return m_scores; } }
	public static Opponents opponents { get { return m_opponents; } }

	public static bool onMenu { get { return m_onMenu; } }
	public static bool backButtonPressed { get { return m_backButtonPressed; } }
	public static bool devBuild { get { return Debug.isDebugBuild; } }
	//the game server's tournaments came: the network answers
	public static bool hasInternetConnection { get { return GameServer_Azure.multiplayerData != null; } }
	public static float waitDeltaTime { get { return m_waitDeltaTime; } }

	/// <summary>
	/// Never negative. With 3 news known and 5 read, the count is 0.
	/// </summary>
	public static int unreadNewsCount { get { return Mathf.Max(0, m_newsCount - account.settings.readNewsCount); } }
	public static int unreadFacebookCount { get { return Mathf.Max(0, m_facebookCount - account.settings.readFacebookCount); } }

	public static void ResetUnreadNews()
	{
		Account.Settings settings = account.settings;
		// All current news count as read. Only news beyond this count will show as unread.
		settings.readNewsCount = m_newsCount;
		account.settings = settings;
		account.SaveSettings();
	}

	public static void ResetUnreadFacebook()
	{
		Account.Settings settings = account.settings;
		settings.readFacebookCount = m_facebookCount;
		account.settings = settings;
		account.SaveSettings();
	}

	//================================================================================
	//Internal
	//================================================================================

	//--------------------------------------------------------------------------------
	//LeaveLevel
	//the current level stops now and is destroyed at the end of the frame
	//--------------------------------------------------------------------------------
	static void LeaveLevel()
	{
		m_restartLevel = false;
		// The restart flag is cleared even when there is no level to leave.
		if (!m_currentLevel) return;
		m_levelToDestroy = m_currentLevel;
		m_currentLevel = null;
		m_sectorPrefabsObject = null;
		PauseGame(false);
		StopMusic();
	}

	//--------------------------------------------------------------------------------
	//UpdateGameServer
	//the game server knows the player by Facebook: it gets the player's friends and
	//each new version of the game's data
	//--------------------------------------------------------------------------------
	static void UpdateGameServer()
	{
		if (!Facebook.connected) return;

		// The token is set every frame while connected, so a renewed token is always the one in
		// use.
		GameServer_Azure.SetAuth("facebook", Facebook.accessToken);

		// -1 makes the first friend list be sent. A later passport change sends the friends again.
		if (m_facebookPassport != Facebook.passport && Facebook.hasFriendList)
		{
			m_facebookPassport = Facebook.passport;
			GameServer_Azure.SetOpponents(Facebook.friendIDs);
			m_requestPlayers = true;
		}

		// Only one batch is in flight at a time. New data waits for pending requests to finish.
		if (GameServer_Azure.HasPendingRequests()) return;
		// There is nothing to send when no player request is due and the server already has this
		// data version.
		if (!m_requestPlayers && GameServerHelper.lastSentVersion == prefs.versionCounter) return;

		if (GameServerHelper.SendGameData(m_requestPlayers))
		{
			// The request flag stays set when the send fails, so it is tried again next frame.
			m_requestPlayers = false;
		}
	}
}
