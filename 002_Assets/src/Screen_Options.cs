/*
 * Runs the options screen, which has three tabs (social, game, sound) whose contents are rebuilt
 * on a separate tab layer above the main layer each time the tab changes. Init builds the main
 * layer, shows the social tab first and sets up an in-app processor whose dialogs go through
 * CreateOkDialog_. OnEvent applies setting changes, opens links and dialogs, and starts a Facebook
 * login that ManualUpdate then polls through m_waitFor. The Twitter follow reward moves through
 * shared RewardManager state: WaitAction when the link opens, ActionDone on resume or on the next
 * Init, and Given in ManualUpdate, which then shows the cash dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using ui;
using Screen = ui.Screen;
using pellavel;

public class Screen_Options: Screen
{    
	private class  Params
	{
		public bool  showSocial;
	}
	
	private enum WaitFor
	{
		None,
		Facebook,
		RestorePurchases
	}
	
	public Image.InspectorParams2  _Background         = new Image.InspectorParams2();

	public Tab.InspectorParams  _TabSocial;
	public Tab.InspectorParams  _TabGame;
	public Tab.InspectorParams  _TabSound;
	
	public UI_ImageGroup[]  _ImageGroupsSocial;
	public StaticText.InspectorParams[]  _TextsSocial;

	public UI_ImageGroup[]  _ImageGroupsGame;
	public StaticText.InspectorParams[]  _TextsGame;

	public UI_ImageGroup[]  _ImageGroupsSound;
	public StaticText.InspectorParams[]  _TextsSound;

	
	public TextButton.InspectorParams2  _ButtonLoginFacebook;
	public InspectorRect  _PlayerPicture;
	public StaticText.InspectorParams  _PlayerName;
	public int _MaxPlayerNameLength = 20;

	public TextButton.InspectorParams2  _ButtonInviteFriends;
	public Image.InspectorParams2  _RewardInvite;
	
	public TextButton.InspectorParams2  _ButtonShareAndroid;
	public Image.InspectorParams2  _RewardShare;

	public TextButton.InspectorParams2  _ButtonFollowUsFacebook;
	public TextButton.InspectorParams2  _ButtonFollowUsTwitter;
    public Image.InspectorParams2 _RewardFollow;

	public Slider.InspectorParams  _SoundVolume;
	public Slider.InspectorParams  _MusicVolume;
	public CheckBox.InspectorParams  _SoundCheckbox;
	public CheckBox.InspectorParams  _MusicCheckbox;
	
	public TextButton.InspectorParams2  _ButtonHome;
	public TextButton.InspectorParams2  _ButtonStats;
	public TextButton.InspectorParams2  _ButtonCredits;

	
	public TextButton.InspectorParams2  _ButtonIntro;
	public TextButton.InspectorParams2  _ButtonTutorial;
	public TextButton.InspectorParams2  _ButtonResetProgress;
	public TextButton.InspectorParams2  _ButtonRestorePurchases;
    public TextButton.InspectorParams2  _ButtonPrivacy;
    public TextButton.InspectorParams2  _ButtonSupport;
    public CheckBox.InspectorParams  _SwipeToTurn;

    public TextButton.InspectorParams2  _ButtonMoreGames;
    public Widget_Badge  _MoreGamesWidget;
    public InspectorPos  _MoreGamesPos;

    public Widget_Post_Image[]  _GamePostWidgets;
	public string  _GamePostText;
	
    public UI_ImageGroup[]  _ImageGroups;
    public StaticText.InspectorParams[]  _Texts;

    public TextButton.InspectorParams2 _DebugButton_FullReset = new TextButton.InspectorParams2();
    public TextButton.InspectorParams2 _DebugButton_AddMoney = new TextButton.InspectorParams2();
    
    
    
	/// <summary>
	/// Names the pending operation that ManualUpdate polls; None means nothing is awaited, and the
	/// DestroyWaitWindow override resets it.
	/// </summary>
	private WaitFor  m_waitFor;
	private Layer  m_layer;
    /// <summary>
    /// Holds only the visible tab's widgets; it is destroyed and created again on every tab switch.
    /// </summary>
    private Layer  m_tabLayer;
    /// <summary>
    /// Indices 0, 1 and 2 follow the order of creation in Init and match the values of m_currentTab
    /// used by ShowSocial, ShowGame and ShowSound.
    /// </summary>
    private List<Tab>  m_tabs;
    /// <summary>
    /// -1 means no tab is built, which lets the next Show call rebuild instead of returning early.
    /// </summary>
    private int  m_currentTab;
    private dr.InAppProcessor  m_inAppProcessor;
	
    
    
    protected override bool OnBackButton()
    {
        // Returning false leaves the back press unhandled when the main layer was never created.
        if(m_layer == null)
        { return false; }
        
        m_layer.FireEvent(new Event("screen_main"));
        return true;
    }
    
	// Screen
	public override void Init(CreateLayer createLayer, DestroyLayer destroyLayer, object param)
	{
        // Returns before base.Init when there is no layer callback, so m_createLayer is never set.
        if(createLayer==null)
        { return; }
        
        pellavel.ads.AdManager.ChooseMoreApp(pellavel.ads.AdPlace.Options);
        pellavel.ads.AdManager.LoadMoreApp(pellavel.ads.AdPlace.Options);
        
		base.Init(createLayer, destroyLayer, param);

        // Without this reset, a leftover value of 0 would make ShowSocial below return before it
        // builds the tab layer.
        m_currentTab = -1;
        
		m_waitFor = WaitFor.None;
		
        // Uses m_createLayer, which base.Init sets, so base.Init must come first.
        m_layer = m_createLayer("options_screen");
		if(m_layer == null)
		{ return; }
        
        m_layer.CreateImage(_Background);
        
        m_tabs = new List<Tab>(3);
        m_tabs.Add(m_layer.CreateTab(_TabSocial, new Event("social_tab")));
        m_tabs.Add(m_layer.CreateTab(_TabGame, new Event("game_tab")));
        m_tabs.Add(m_layer.CreateTab(_TabSound, new Event("sound_tab")));

        m_layer.CreateButton(_ButtonHome, new Event("screen_main"));
        m_layer.CreateButton(_ButtonStats, new Event("screen_statistics"));
        m_layer.CreateButton(_ButtonCredits, new Event("screen_credits"));
        
        CreateImageGroups(_ImageGroups, m_layer);
        CreateTexts(_Texts, m_layer);

        // The social tab is always the first tab shown, whatever param holds.
        ShowSocial();
        
        m_inAppProcessor = new dr.InAppProcessor();
        // The processor's OK dialogs go through CreateOkDialog_, and their OK event is handled in
        // OnEvent by closing the dialog.
        m_inAppProcessor.Init(new dr.InAppProcessor.CreateOkDialogDelegate(CreateOkDialog_), "closeOkDialog_optionsScreen");
        m_inAppProcessor.SetSilent();
        
        
        
		// A follow that is still pending becomes ActionDone here, so the next ManualUpdate with no
		// open window gives the reward.
		if (dr.RewardManager.followTwitterState == dr.RewardManager.RewardState.WaitAction)
        {
            dr.RewardManager.followTwitterState = dr.RewardManager.RewardState.ActionDone;
        }        
	}

    
	public override void ManualDestroy()
	{
        if(m_destroyLayer != null)
		{
            // The tab layer is destroyed before the main layer; neither is destroyed when there is
            // no destroy callback.
            if(m_tabLayer != null)
            {
                m_destroyLayer(m_tabLayer.name);
                m_tabLayer = null;
            }
            
			if(m_layer != null)
			{
				m_destroyLayer(m_layer.name);
				m_layer = null;
			}
		}
		
		base.ManualDestroy();
	}
	
	
	public override void OnEvent(Event e) 
	{
        switch(e.name)
		{
            case "social_tab":
            ShowSocial();
            break;
            
            case "game_tab":
            ShowGame();
            break;
            
            case "sound_tab":
            ShowSound();
            break;
            
            case "run_intro":
            App.StartIntro(true);
            break;
            
            case "run_tutorial":
            App.StartTutorial(true);
            break;
            
            case "resetProgress_optionsScreen":
            CreateYesNoDialog("Do you really want", "to reset game progress?",
                                new Event("doResetProgress_optionsScreen"),
                                new Event("destroyDialog_optionsScreen"));
            break;
            
            // Progress is reset and saved first, then the map levels are cleared through a local
            // settings copy that is assigned back before SaveSettings writes it.
            case "doResetProgress_optionsScreen":
            {
                dri.App.account.ResetProgress();
                dri.App.account.Save();
                
                dr.Account.Settings  settings = dri.App.account.settings;
                settings.map.levels = new dr.UID[0];
                dri.App.account.settings = settings;
                dri.App.account.SaveSettings();
            
                // Closes the yes/no dialog that asked for this reset.
                DestroyDialog();
            }
            break;
            
            case "privacy_optionsScreen":
            Url.Open(dr.Constants.privacyUrl);
            break;

            case "support_optionsScreen":
            Url.Open(dr.Constants.supportUrl);
            break;
            
            case "swipeToTurn_optionsScreen":
            {
                // Events whose param is not a bool are ignored, and the setting stays unchanged.
                if(e.param is bool)
                {
                    bool checkbox = (bool)e.param;
                    dr.Account.Settings  settings = dri.App.account.settings;
                    settings.swipeToTurn = checkbox;
                    dri.App.account.settings = settings;
                    dri.App.account.SaveSettings();
                }
            }
            break;

            case "moreGames_optionsScreen":
            {
                pellavel.ads.AdManager.ShowMoreApp(pellavel.ads.AdPlace.Options);
                // Clearing the current tab forces ShowGame to rebuild the game tab, so the
                // more-games badge is created again from the new state.
                m_currentTab = -1;
                ShowGame();
            }
            break;
            
            case "switch_sound":
            {
                // The sound and music handlers below work the same way: each checks the param
                // type, sets the dr.Sound value and saves settings right away.
                if(e.param is bool)
                {
                    bool  finished = (bool)e.param;
                    dr.Sound.soundEnabled = finished;
                    dri.App.account.SaveSettings();
                }
            }
            break;
            case "set_sound_volume":
            {
                if(e.param is float)
                {
                    float  volume = (float)e.param;
                    dr.Sound.soundVolume = volume;
                    dri.App.account.SaveSettings();
                }
            }
            break;
            
            
            case "switch_music":
            {
                if(e.param is bool)
                {
                    bool  finished = (bool)e.param;
                    dr.Sound.musicEnabled = finished;
                    dri.App.account.SaveSettings();
                }
            }
            break;
            case "set_music_volume":
            {
                if(e.param is float)
                {
                    float  volume = (float)e.param;
                    dr.Sound.musicVolume = volume;
                    dri.App.account.SaveSettings();
                }
            }
            break;
            
            
            case "show_game_center_achievements":
            {
                dri.App.social.ShowAchievementsUI();
            }
            break;
            
            case "show_game_center_leaderboards":
            {
                dri.App.social.ShowLeaderboardUI();
            }
            break;
            
            
            case "debug_reset_to_initial":
            {
                dri.App.Account_ResetToInitial();
                App.InApp.ResetProducts();
                App.InApp.RequestProducts();
                dri.App.account.Save();
            }
            break;

            case "debug_add_money":
            {
                dri.App.account.DBG_AM(new dr.Money(100000, 10000));
                dri.App.account.Save();
            }
            break;
            
            
            
            case "facebookLogin_optionsScreen":
            {
                // Shows the wait window and sets m_waitFor; ManualUpdate then polls the login
                // every frame until ProcessFacebookLogin reports completion.
                Wait(WaitFor.Facebook);
                m_facebookStatus = dr.Facebook.Login();
            }
            break;
            case "facebookFollowUs_optionsScreen":
            OpenjalroDexFacebookPage();
            break;
            
            
            case "share_optionsScreen":
            {
                Screen_PicturePost.Params  screenParams = new Screen_PicturePost.Params();
                screenParams.shareType = Screen_PicturePost.Params.ShareType.IOS;
                screenParams.message = _GamePostText;

                // Only non-null widgets are added, each without its own parameter object.
                foreach(Widget_Post_Image  widget in _GamePostWidgets)
                {
                    if(!widget)
                    { continue; }
    
                    Screen_PicturePost.Params.WidgetParams  wparams = new Screen_PicturePost.Params.WidgetParams();
                    wparams.widget = widget;
                    wparams.widgetParam = null;
                    
                    screenParams.widgets.Add(wparams);
                }
                
                screenParams.returnScreen = "screen_options";
                // Returning with null params means Init runs with no param when the picture-post
                // screen comes back here.
                screenParams.returnScreenParams = null;
                m_layer.AddEvent(new Event("screen_picturePost", screenParams));
            }
            break;
            
            
            
            case "twitterFollowUs_optionsScreen":
            {
                // Set before the link opens, so when the app resumes from the browser
                // OnApplicationPause(false) can move the state to ActionDone.
                dr.RewardManager.followTwitterState = dr.RewardManager.RewardState.WaitAction;
                Url.Open(dr.Constants.galreNex_TwitterUrl);
            }
            break;
            
            case "inviteFriends_optionsScreen":
            CreateInviteFriendsWindow(new Event("closeIntiveFriendWindow_optionsScreen"));
            break;
            
            case "closeIntiveFriendWindow_optionsScreen":
            {
                DestroyCustomWindow();
                // Reloads the options screen after the invite window closes.
                m_layer.FireEvent(new Event("screen_options"));
            }
            break;
            
            
            
            case "destroyDialog_optionsScreen":
            DestroyDialog();
            break;
            
            case "closeOkDialog_optionsScreen":
            DestroyDialog();
            break;

            case "facebookLogged_optionsScreen":
            {
                // Reloads the options screen after a login, so the social tab is rebuilt with the
                // player's picture and name.
                Params  screenParams = new Params();
                screenParams.showSocial = true;
                m_layer.AddEvent(new Event("screen_options", screenParams));
            }
            break;
            
			default:
			base.OnEvent(e);
			break;
		}
	}
	
    
	public override void ManualUpdate()
	{
		base.ManualUpdate();
		
        // Transactions are processed every frame while the screen is active.
        if(m_inAppProcessor != null)
        { m_inAppProcessor.ProcessTransactions(); }
        
        switch(m_waitFor)
		{
		case WaitFor.Facebook:
			// DestroyWaitWindow also resets m_waitFor to None through the override, which stops
			// this polling after the login completes.
			if(ProcessFacebookLogin(new Event("facebookLogged_optionsScreen")))
			{ DestroyWaitWindow(); }
			break;
		default:
			break;
		}
        
        // The reward is given only when no custom window or dialog is open, so the reward dialog
        // never opens on top of another one.
        if(!customWindowPresent && !dialogPresent)
        {
            // follow twitter
            if(dr.RewardManager.followTwitterState == dr.RewardManager.RewardState.ActionDone)
            {
                // complete
                dr.RewardManager.followTwitterState = dr.RewardManager.RewardState.Given;
                
                if(dr.RewardManager.followTwitterState == dr.RewardManager.RewardState.Given)
				{ CreateRewardCashDialog(); }
                
            }
        }
        
        // Runs every frame after the reward check.
        CheckAndShowBreakingScreenAndWindows();
	}
    
    
    /// <summary>
    /// Only a resume (pause false) moves a pending Twitter follow forward; a pause is ignored.
    /// </summary>
    private void  OnApplicationPause(bool pause)
	{
		if(pause)
		{ return; }
		
        // follow twitter
        if(dr.RewardManager.followTwitterState == dr.RewardManager.RewardState.WaitAction)
        {
            // complete
            dr.RewardManager.followTwitterState = dr.RewardManager.RewardState.ActionDone;
        }        
	}
    
    
    private void  ShowSocial()
    {
        // Returns when the social tab is already shown, so pressing the active tab does not
        // rebuild it.
        if( m_currentTab == 0)
        { return; }
        
        m_currentTab = 0;
        // The tab highlight changes before the layer is rebuilt, so it stays on this tab even if
        // RecreateTabLayer fails.
        SelectTab(m_currentTab);
        if(!RecreateTabLayer())
        { return; }
        
        CreateImageGroups(_ImageGroupsSocial, m_tabLayer);
        CreateTexts(_TextsSocial, m_tabLayer);
        
        // The login button appears only when not connected; a connected account with no player
        // shows neither the button nor a profile.
        if( !dr.Facebook.connected)
        {
            m_tabLayer.CreateButton(_ButtonLoginFacebook, new Event("facebookLogin_optionsScreen"));
        }
        else
        {
            if(dr.Facebook.hasPlayer)
            {
                Texture  playerPic = dr.Facebook.player.picture;
                if(playerPic)
                { m_tabLayer.CreateImage(playerPic, _PlayerPicture, new Rect(0, 0, playerPic.width, playerPic.height), UI.screenRect); }

                // Writes the name into the shared _PlayerName parameters before the text is
                // created, so the assignment must come first.
                _PlayerName._Text = dr.Facebook.player.name.fullName;
                m_tabLayer.CreateText(_PlayerName);
            }
        }
        
        m_tabLayer.CreateButton(_ButtonInviteFriends, new Event("inviteFriends_optionsScreen"));
        m_tabLayer.CreateButton(_ButtonShareAndroid, new Event("share_optionsScreen"));
        m_tabLayer.CreateButton(_ButtonFollowUsFacebook, new Event("facebookFollowUs_optionsScreen"));
        m_tabLayer.CreateButton(_ButtonFollowUsTwitter, new Event("twitterFollowUs_optionsScreen"));
        
        // Each reward image stays visible until that reward reaches Given.
        if(dr.RewardManager.inviteState != dr.RewardManager.RewardState.Given)
        { m_tabLayer.CreateImage(_RewardInvite); }
       
        if(dr.RewardManager.shareState != dr.RewardManager.RewardState.Given)
        { m_tabLayer.CreateImage(_RewardShare); }
        
        if(dr.RewardManager.followTwitterState != dr.RewardManager.RewardState.Given)
        { m_tabLayer.CreateImage(_RewardFollow); }
    }
    
    
    private void  ShowGame()
    {
        if( m_currentTab == 1)
        { return; }
        
        m_currentTab = 1;
        SelectTab(m_currentTab);
        if(!RecreateTabLayer())
        { return; }
        
        m_tabLayer.CreateButton(_ButtonIntro, new Event("run_intro"));
        m_tabLayer.CreateButton(_ButtonTutorial, new Event("run_tutorial"));
        m_tabLayer.CreateButton(_ButtonResetProgress, new Event("resetProgress_optionsScreen"));
        m_tabLayer.CreateButton(_ButtonPrivacy, new Event("privacy_optionsScreen"));
        m_tabLayer.CreateButton(_ButtonSupport, new Event("support_optionsScreen"));
        
        CheckBox  swipeToTurn = m_tabLayer.CreateCheckBox(_SwipeToTurn, new Event("swipeToTurn_optionsScreen"));
        // The checkbox starts from the stored swipeToTurn setting; later changes come back as
        // swipeToTurn_optionsScreen events.
        if(swipeToTurn != null)
        { swipeToTurn.isChecked = dri.App.account.settings.swipeToTurn; }

        m_tabLayer.CreateButton(_ButtonMoreGames, new Event("moreGames_optionsScreen"));
        // The badge is shown when more apps count as available at zero badges, or when the badge
        // count is above zero; the widget receives the count, which may be 0.
        if(pellavel.ads.AdManager.MoreAppAvailableWhenZero(pellavel.ads.AdPlace.Options) || pellavel.ads.AdManager.GetMoreAppBadges(pellavel.ads.AdPlace.Options) > 0)
        {
            // badge
            if(_MoreGamesWidget)
            {
                Widget_Badge  widget = InstantiateGui<Widget_Badge>(_MoreGamesWidget);
                if(widget)
                { widget.Init(pellavel.ads.AdManager.GetMoreAppBadges(pellavel.ads.AdPlace.Options), _MoreGamesPos, UI.screenRect, m_tabLayer); }
            }
        }
        
        
        CreateImageGroups(_ImageGroupsGame, m_tabLayer);
        CreateTexts(_TextsGame, m_tabLayer);
    }
    
    
    private void  ShowSound()
    {
        if( m_currentTab == 2)
        { return; }
        
        m_currentTab = 2;
        SelectTab(m_currentTab);
        if(!RecreateTabLayer())
        { return; }
        
        // Each slider and checkbox is set from the current dr.Sound value after it is created; a
        // null result skips only that control.
        Slider  slider = m_tabLayer.CreateSlider(_SoundVolume, new Event("set_sound_volume"));
        if(slider != null)
        { slider.value = dr.Sound.soundVolume; }
        
        slider = m_tabLayer.CreateSlider(_MusicVolume, new Event("set_music_volume"));
        if(slider != null)
        { slider.value = dr.Sound.musicVolume; }
        
        CheckBox checkbox = m_tabLayer.CreateCheckBox(_SoundCheckbox, new Event("switch_sound"));
        if(checkbox != null)
        { checkbox.isChecked = dr.Sound.soundEnabled; }
        
        checkbox = m_tabLayer.CreateCheckBox(_MusicCheckbox, new Event("switch_music"));
        if(checkbox != null)
        { checkbox.isChecked = dr.Sound.musicEnabled; }
        
        CreateImageGroups(_ImageGroupsSound, m_tabLayer);
        CreateTexts(_TextsSound, m_tabLayer);
    }
    
    
    /// <summary>
    /// Returns false when there is no layer callback or the new layer is null; the Show methods
    /// then stop before adding widgets.
    /// </summary>
    private bool  RecreateTabLayer()
    {
        if(m_createLayer == null)
        { return false; }
        
        // destroy the previous layer
        if(m_tabLayer != null && m_destroyLayer != null)
        {
            // The tab layer always uses the same name, so the old one is destroyed before the next
            // one is created.
            m_destroyLayer(m_tabLayer.name);
            m_tabLayer = null;
        }
        
        // create the new layer
        m_tabLayer = m_createLayer("options_screen_tab", Renderer2D.RenderLayer.Layer1);
        return m_tabLayer != null;
    }
    
    
    private void  SelectTab(int index)
    {
        // Exactly one tab is selected when index is 0 to 2; any other index, such as -1, deselects
        // them all.
        for(int i=0; i<m_tabs.Count; i++)
        { m_tabs[i].SetSelected(i == index); }
    }
    
    
    // callbacks
    private void  CreateOkDialog_(string text1, string text2, Event okEvent)
    {
        // Closes any custom window first, so the dialog from the processor or a timeout is not
        // shown behind it.
        DestroyCustomWindow();
        CreateOkDialog(text1, text2, okEvent);
    }
    
    
    private void  CreateShareOkDialog(string text1, string text2, Event okEvent)
    {
        // Closes the wait window, which also clears m_waitFor, before showing the dialog.
        DestroyWaitWindow();
        CreateOkDialog(text1, text2, okEvent);
        
    }
    
    
    private void  CreateRewardCoinsDialog()
    {
        // Confirming a reward dialog reloads the options screen, so the social tab's reward images
        // reflect the new state.
        Event  okEvent = new Event("screen_options");
        CreateRewardCoinsDialog(okEvent);
    }
    
    
    private void CreateRewardCashDialog()
	{
        Event  okEvent = new Event("screen_options");
		CreateRewardCashDialog(okEvent);
		
	}
	
	
	// common tasks
	private void  Wait(WaitFor waitFor)
	{
		// WaitFor.None opens no window and leaves m_waitFor unchanged.
		if(waitFor == WaitFor.None)
		{ return; }
		
		CreateWaitWindow();
		m_waitFor = waitFor;
	}
	
	
	private bool  CheckWaitTime(float time)
	{
		// Returns false while waitTime is below the limit; with a limit of 30 and waitTime 12 it
		// keeps waiting, and at 30 or more it closes the wait window and shows the timeout dialog.
		if( waitTime < time )
		{ return false; }
		
		DestroyWaitWindow();
        CreateOkDialog_("Timeout expired", string.Empty, new Event("closeOkDialog_optionsScreen"));
		return true;
	}
	
	protected override void  DestroyWaitWindow()
	{
		base.DestroyWaitWindow();
		
		// Clearing the state after the base window is closed stops ManualUpdate from polling
		// whichever operation was awaited.
		m_waitFor = WaitFor.None;
	}
}
