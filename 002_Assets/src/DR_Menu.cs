/*
 * Runs the front-end menu: it keeps one live UI screen at a time, built from the prefab fields,
 * and drives it from ManualUpdate, which the owner calls each frame after Init. Each frame,
 * touches go to the layer manager, and the events the layers raise are either turned into screen
 * changes or passed to the current screen. A request queued by ShowScreen is then applied.
 * DoShowScreen is the single path for switching, and it may divert a request to a daily bonus or
 * mission complete screen that carries the original target along. The outgoing screen is kept as
 * the previous screen until the new one reports it is displayed.
 */
using dr;
using UnityEngine;
using dri;
using ui;
using Screen = ui.Screen;
using Touch = ui.Touch;
using Event = ui.Event;


public class DR_Menu : MonoBehaviour
{
	/// <summary>
	/// None is also the default of m_newScreen, so it means that no ShowScreen request is pending.
	/// </summary>
	public enum MenuScreen
	{
		None,
		Main,
		Map,
		Progress,
		Rank,
		Shop,
		Options,
		Results,
		ResultsSurvival,
		MissionComplete,
		Complete,
		LevelSurvival,
		LevelTournament,
		Credits,
		Statistics,
		DailyBonus,
		PicturePost,
		Reward,
		SpecialOffer,
		Social
	}
	
	/// <summary>
	/// Prefabs cloned by DoShowScreen; one left unassigned makes its screen type produce no new
	/// instance.
	/// </summary>
	public Screen _MainScreen;
	public Screen _MapScreen;
	public Screen _LevelSurvivalScreen;
	public Screen _ShopScreen;
	public Screen _ResultsScreen;
	public Screen _ProgressScreen;
	public Screen _RankScreen;
	public Screen _MissionComplete;
	public Screen _Complete;
	public Screen _OptionsScreen;
	public Screen _CreditsScreen;
	public Screen _StatisticsScreen;
	public Screen _DailyBonusScreen;
	public Screen _PicturePostScreen;
	public Screen _RewardScreen;
	public Screen _SpecialOffer;
	public Screen _SocialScreen;
	public Screen _LevelTournamentScreen;
   
   
    public AudioClip _Music;

    private ui.TouchProcessor m_touchProcessor;
	private ui.LayerManager m_layerManager;
	
	/// <summary>
	/// The previous screen stays alive until the current one is displayed or missing, and is
	/// destroyed then, so the two can overlap during a transition.
	/// </summary>
	private Screen m_currentScreen;
	private Screen m_prevScreen;
	/// <summary>
	/// The type of the screen last shown; it starts as Main and is only updated after a new screen
	/// was instantiated.
	/// </summary>
	private MenuScreen m_screenType;
		
	private MenuScreen m_newScreen;
	private object m_newScreenParams;
	
	/// <summary>
	/// Set by AuthenticateSocial and consumed once in the next ManualUpdate.
	/// </summary>
	private bool m_authenticateSocial;
	
	private void Awake()
	{
		m_touchProcessor = new ui.TouchProcessor();
		m_layerManager = new ui.LayerManager();
		m_screenType = MenuScreen.Main;
		
		m_authenticateSocial = false;
	}
	
	/// <summary>
	/// Unlike ShowScreen, this switches at once instead of waiting for the next update.
	/// </summary>
	public void Init(MenuScreen screen, object param)
	{
        // start music
        if (_Music)
        { 
            Sound.PlayMusic(_Music, true, Constants.musicCrossfadeDuration);
        }
		
        // show screen
		DoShowScreen(screen, param);
	}
	
    public void AuthenticateSocial()
    {
		m_authenticateSocial = true;
    }
	
	/// <summary>
	/// Both screens are torn down before the layer manager, since they own layers created through
	/// it.
	/// </summary>
	private void OnDestroy()
	{
		DestroyScreen(m_prevScreen);
		DestroyScreen(m_currentScreen);
		m_layerManager.Destroy();
	}
	
	public void ManualUpdate()
	{
		m_touchProcessor.ProcessTouches();
		
        // Energy is refreshed on every screen except Main and DailyBonus.
        if (this.m_screenType != MenuScreen.Main && this.m_screenType != MenuScreen.DailyBonus)
        {
            dri.App.account.UpdateEnergy();
        }
		
		if (this.m_authenticateSocial)
		{
			App.AuthenticateSocial();
			this.m_authenticateSocial = false;
		}
		
		Touch[] touches = m_touchProcessor.touches;
		foreach (Touch touch in touches) {
			switch (touch.phase) {
			case Touch.Phase.Begin:
				m_layerManager.OnTouchBegin(touch.id, touch.x, touch.y, touch.deltaTime);
				break;
			case Touch.Phase.Move:
				m_layerManager.OnTouchMove(touch.id, touch.x, touch.y, touch.deltaTime);
				break;
			case Touch.Phase.End:
				m_layerManager.OnTouchEnd(touch.id, touch.x, touch.y, touch.deltaTime);
				break;
			case Touch.Phase.Abort:
				m_layerManager.OnTouchAbort(touch.id, touch.x, touch.y, touch.deltaTime);
				break;
			}
		}
		
		// The event list is taken and cleared before any handler runs.
		Event[] events = m_layerManager.events;
		m_layerManager.ClearEvents();
		foreach (Event evt in events) {
			switch (evt.name) {
			case "screen_main":
				DoShowScreen(MenuScreen.Main, evt.param);
				break;
			case "screen_map":
				DoShowScreen(MenuScreen.Map, evt.param);
				break;
			case "screen_levelSurvival":
				DoShowScreen(MenuScreen.LevelSurvival, evt.param);
				break;
			case "screen_levelTournament":
				DoShowScreen(MenuScreen.LevelTournament, evt.param);
				break;
			case "screen_shop":
				DoShowScreen(MenuScreen.Shop, evt.param);
				break;
			case "screen_progress":
				DoShowScreen(MenuScreen.Progress, evt.param);
				break;
			case "screen_rank":
				DoShowScreen(MenuScreen.Rank, evt.param);
				break;
			case "screen_social":
				DoShowScreen(MenuScreen.Social, evt.param);
				break;
			case "screen_options":
				DoShowScreen(MenuScreen.Options, evt.param);
				break;
			case "screen_results":
				DoShowScreen(MenuScreen.Results, evt.param);
				break;
			case "screen_resultsSurvival":
				DoShowScreen(MenuScreen.ResultsSurvival, evt.param);
				break;
			case "screen_complete":
				DoShowScreen(MenuScreen.Complete, evt.param);
				break;
			case "screen_missionComplete":
				DoShowScreen(MenuScreen.MissionComplete, evt.param);
				break;
			case "screen_credits":
				DoShowScreen(MenuScreen.Credits, evt.param);
				break;
			case "screen_statistics":
				DoShowScreen(MenuScreen.Statistics, evt.param);
				break;
			case "screen_picturePost":
				DoShowScreen(MenuScreen.PicturePost, evt.param);
				break;
			case "screen_reward":
				DoShowScreen(MenuScreen.Reward, evt.param);
				break;
			case "screen_specialOffer":
				DoShowScreen(MenuScreen.SpecialOffer, evt.param);
				break;
			// Event names with no screen mapping belong to the current screen, if there is one.
			default:
				if (m_currentScreen) {
					m_currentScreen.OnEvent(evt);
				}
			break;
			}
		}
		
		// Queued requests are applied after the frame's events, so a request queued before this
		// update replaces a screen that an event just switched to. Only the last ShowScreen call
		// before the update is kept.
		if (m_newScreen != MenuScreen.None)
		{
			DoShowScreen(m_newScreen, m_newScreenParams);
			m_newScreen = MenuScreen.None;
			m_newScreenParams = null;
		}
		
        CheckDailyBonus();

		if (m_currentScreen) {
			m_currentScreen.ManualUpdate();
		}
		// The old screen is destroyed only once the new one is displayed, or when there is no
		// current screen.
		if (m_prevScreen) {
			if (!m_currentScreen || m_currentScreen.displayed) {
				DestroyScreen(m_prevScreen);
			}
		}
		
		m_layerManager.ManualUpdate();
	}
	
    /// <summary>
    /// Checked every frame; it fires only when the current screen type passes
    /// CanShowOutOfOrderScreen. After DailyBonus is shown, m_screenType becomes DailyBonus, which
    /// fails that check, so it does not fire again.
    /// </summary>
    private void CheckDailyBonus()
    {
        dri.App.account.UpdateDailyBonus();

		if (!(dri.App.account.newDailyBonus && _DailyBonusScreen && CanShowOutOfOrderScreen(m_screenType)))
            return;

		Screen_DailyBonus.Params dailyBonusParams = new Screen_DailyBonus.Params();
        dailyBonusParams.menuScreen = this.m_screenType;
        dailyBonusParams.screenParams = null;

        // The bonus screen returns to Main, Map, Options or Progress as they are; any other screen
        // is replaced by Map, for example leaving the Shop with a new bonus ends back on the Map.
        // The return params are always null here.
        switch (this.m_screenType)
        {
            case MenuScreen.Main:
            case MenuScreen.Map:
            case MenuScreen.Options:
            case MenuScreen.Progress:
                break;
            default:
                dailyBonusParams.menuScreen = MenuScreen.Map;
                break;
        }
        DoShowScreen(MenuScreen.DailyBonus, dailyBonusParams);
    }
	
	/// <summary>
	/// Only queues the request; ManualUpdate applies it after the current frame's events.
	/// </summary>
	public void ShowScreen(MenuScreen screen, object param)
	{
		m_newScreen = screen;
		m_newScreenParams = param;
	}
	private void DoShowScreen(MenuScreen screen, object param)
	{		
		// A screen still waiting from an earlier switch is dropped, so at most two screens exist
		// at once.
		DestroyScreen(m_prevScreen);
		
		m_prevScreen = m_currentScreen;
		
		// Diversion only happens for targets that pass this check. DailyBonus and MissionComplete
		// fail it, so a diverted request is not diverted a second time.
		if (CanShowOutOfOrderScreen(screen)) 
		{
			// The daily bonus wins over mission complete when both apply; the wrapper keeps the
			// original screen and params.
			if (dri.App.account.newDailyBonus && _DailyBonusScreen) 
			{

				Screen_DailyBonus.Params dailyBonusParams = new Screen_DailyBonus.Params();	
				dailyBonusParams.menuScreen = screen;
				dailyBonusParams.screenParams = param;
	
				screen = MenuScreen.DailyBonus;
				param = dailyBonusParams;
			}
			else if (dri.App.account.mission.complete && !dri.App.account.mission.missionCompleteShown) 
			{
				Screen_MissionComplete.Params missionCompleteParams = new Screen_MissionComplete.Params();
				missionCompleteParams.missionState = dri.App.account.mission;
				missionCompleteParams.menuScreen = screen;
				missionCompleteParams.screenParams = param;
	
				screen = MenuScreen.MissionComplete;
				param = missionCompleteParams;
			}
		}	
		
		// The recorded name is the screen actually shown after any diversion.
		DR_STAT.OnMenuEnter(screen.ToString());

		switch (screen) {
		case MenuScreen.Main:
            if (!_MainScreen) break;
            m_currentScreen = Instantiate(_MainScreen) as Screen;
			break;
		case MenuScreen.Map:
			if (!_MapScreen) break;
			m_currentScreen = Instantiate(_MapScreen) as Screen;
			break;
        case MenuScreen.LevelSurvival:
            if (!_LevelSurvivalScreen) break;
            m_currentScreen = Instantiate(_LevelSurvivalScreen) as Screen;
            break;
        case MenuScreen.LevelTournament:
            if (!_LevelTournamentScreen) break;
            m_currentScreen = Instantiate(_LevelTournamentScreen) as Screen;
            break;
        case MenuScreen.Shop:
	        if (!_ShopScreen) break;
            m_currentScreen = Instantiate(_ShopScreen) as Screen;
			break;
		case MenuScreen.Options:
			if (!_OptionsScreen) break;
			m_currentScreen = Instantiate(_OptionsScreen) as Screen;
	        break;
        case MenuScreen.Results:
            if (!_ResultsScreen) break;
            m_currentScreen = Instantiate(_ResultsScreen) as Screen;
			break;
        case MenuScreen.ResultsSurvival:
	        if (!_LevelSurvivalScreen) break;
	        m_currentScreen = Instantiate(_LevelSurvivalScreen) as Screen;
			break;
		case MenuScreen.Progress:
			if (!_ProgressScreen) break;
			m_currentScreen = Instantiate(_ProgressScreen) as Screen;
	        break;
		case MenuScreen.Rank:
			if (!_RankScreen) break;
			m_currentScreen = Instantiate(_RankScreen) as Screen;
	        break;
		case MenuScreen.Social:
			if (!_SocialScreen) break;
			m_currentScreen = Instantiate(_SocialScreen) as Screen;
			break;
        case MenuScreen.Complete:
            if (!_Complete) break;
            m_currentScreen = Instantiate(_Complete) as Screen;
			break;
        case MenuScreen.MissionComplete:
            if (!_MissionComplete) break;
            m_currentScreen = Instantiate(_MissionComplete) as Screen;
            break;
        case MenuScreen.Credits:
            if (!_CreditsScreen) break;
            m_currentScreen = Instantiate(_CreditsScreen) as Screen;
			break;
        case MenuScreen.Statistics:
            if (!_StatisticsScreen) break;
            m_currentScreen = Instantiate(_StatisticsScreen) as Screen;
			break;
        case MenuScreen.DailyBonus:
            if (!_DailyBonusScreen) break;
            m_currentScreen = Instantiate(_DailyBonusScreen) as Screen;
			break;
        case MenuScreen.PicturePost:
            if (!_PicturePostScreen) break;
            m_currentScreen = Instantiate(_PicturePostScreen) as Screen;
			break;
        case MenuScreen.Reward:
            if (!_RewardScreen) break;
            m_currentScreen = Instantiate(_RewardScreen) as Screen;

            break;
		case MenuScreen.SpecialOffer:
	    if(!_SpecialOffer) break;
	    m_currentScreen = Instantiate(_SpecialOffer) as Screen;
            break;
      
      
		}
        if (!m_currentScreen) return;
        // Showing the same screen type again drops the previous instance at once instead of
        // waiting for the new one to display.
        if (m_screenType == screen) {
            DestroyScreen(m_prevScreen);
        }
        
        // change music
        if (m_screenType == MenuScreen.Reward)
        {
            Sound.PlayMusic(_Music, true, Constants.musicCrossfadeDuration);
        }
        m_screenType = screen;

		// The screen gets callbacks into this menu's layer manager, so all its layers are created
		// and removed there.
		m_currentScreen.Init(new Screen.CreateLayer(CreateLayer), new Screen.DestroyLayer(DestroyLayer), param);
        // A screen that is displayed right after Init replaces the previous one at once; otherwise
        // ManualUpdate destroys the previous one later.
        if (m_currentScreen.displayed) {
			DestroyScreen(m_prevScreen);
		}
	}

	/// <summary>
	/// Returns false for the seven result and reward style screens listed, which neither get
	/// diverted in DoShowScreen nor interrupted by CheckDailyBonus; every other type returns true.
	/// </summary>
	private bool CanShowOutOfOrderScreen(MenuScreen screen) 
	{
		switch (screen) 
		{
		case MenuScreen.DailyBonus:
		case MenuScreen.Complete:
		case MenuScreen.MissionComplete:
		case MenuScreen.Results:
		case MenuScreen.ResultsSurvival:
		case MenuScreen.PicturePost:
		case MenuScreen.Reward:
			return false;
		}
		return true;
	}

	private ui.Layer CreateLayer(string name, Renderer2D.RenderLayer renderLayer) {
		return m_layerManager.CreateLayer(name, renderLayer);
	}
	private void DestroyLayer(string name) {
		m_layerManager.DestroyLayer(name);
	}
	/// <summary>
	/// Unity's null check skips screens that are unassigned or already destroyed. ManualDestroy
	/// runs before the GameObject is destroyed immediately.
	/// </summary>
	private void DestroyScreen(ui.Screen screen) {
        if (!screen) {
            return;
        }
		screen.ManualDestroy();
		DestroyImmediate(screen.gameObject);
	}
}
