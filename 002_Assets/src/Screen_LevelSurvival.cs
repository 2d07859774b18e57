/*
 * Builds and runs the screen shown before a survival level and after a run. Init lays out shared
 * parts: Facebook login or player info, energy display and buttons. When run results (levelStates)
 * are present it adds result and reward widgets; otherwise it adds level preview widgets. OnEvent
 * handles the buttons and only sets m_startLevel once batteries, energy and an optional
 * watch-for-reward window allow a start; ManualUpdate then starts the level after the energy
 * indicator has played its spend effect. The hud flag in Params selects App.LoadMainMenu or HUD
 * events for navigation instead of menu screen events posted on the layer.
 */
using UnityEngine;

public class Screen_LevelSurvival : ui.Screen
{
	public class Params
	{
		public LevelDesc level;
		public dr.LevelStates levelStates;
		/// <summary>
		/// When true, close, shop, picture post and restart go through App.LoadMainMenu or the
		/// "hud_survivalRestart" event instead of screen events on m_layer.
		/// </summary>
		public bool hud = false;
		/// <summary>
		/// Cleared on the first display with results, so the result sound plays once even when the
		/// same Params object is used to build the screen again (after Facebook login or on return
		/// from the picture post screen).
		/// </summary>
		public bool firstDisplay = true;
	}
	
	public ui.Image.InspectorParams2 _Background;
	public ui.TextButton.InspectorParams2 _ButtonPlay;
	public ui.TextButton.InspectorParams2 _ButtonTryAgain;
	public ui.TextButton.InspectorParams2 _ButtonClose;
	public ui.TextButton.InspectorParams2 _ButtonLoginFacebook;
	public ui.InspectorRect _PlayerPicture;
	public ui.StaticText.InspectorParams _PlayerName;
	public int    _MaxPlayerNameLength;
	public ui.TextButton.InspectorParams2 _ButtonInviteFriends;
	public Widget_RewardButton _ShareButton;
	public ui.InspectorPos        _ShareButtonPos;
	public Widget_EnergyIndicator _EnergyIndicatorWidget;
	public ui.InspectorPos        _EnergyIndicatorPos;
	public ui.TextButton.InspectorParams2 _ChargeEnergyButton;
	public ui.Image.InspectorParams2      _UnlimitedEnergy;
	public Widget_Level _LevelWidget;
	public ui.InspectorPos   _LevelPos;
	public Widget_LevelPicture _LevelPicture;
	public ui.InspectorPos     _LevelPicturePos;
	public Widget_RecordsSurvivalFB _RecordsFBWidget;
	public ui.InspectorPos    _RecordsPos;
	public Widget_LevelStat   _LevelStatWidget;
	public ui.InspectorPos    _LevelStatPos;
	public Widget_RewardsSurvivial  _RewardsWidget;
	public Widget_RewardsBonus   _RewardsBonusWidget;	
	public ui.InspectorPos    _RewardsPos;
	public UI_ImageGroup[] _ImageGroups;
	public ui.StaticText.InspectorParams[] _Texts;
	public Widget_Post_SurvivalResults[] _ResultsPostWidgets;
	public string                        _ResultsPostText;
	public AudioClip _Sound;

	private Widget_EnergyIndicator m_energyIndicator = null;
	private Widget_RecordsSurvivalFB m_recordsWidget = null;
	
	/// <summary>
	/// Set by OnEvent when every start check passes and polled by ManualUpdate, which lets the
	/// energy spend effect finish before the level loads.
	/// </summary>
	private bool m_startLevel = false;
	
	private Params m_params = null;
	
	private ui.Layer m_layer = null;
	/// <summary>
	/// Second layer on a higher render layer with a fade shader, holding only the records widget.
	/// </summary>
	private ui.Layer m_layerPlayers = null;

	/// <summary>
	/// Back uses the same close event as the close button; returns false when Init did not get far
	/// enough to create the layer or read its params.
	/// </summary>
	protected override bool OnBackButton()
	{
		if(m_layer == null || m_params == null)
			return false;

		m_layer.FireEvent(new ui.Event("close_levelSurvivalScreen"));
		return true;
	}
	
	public override void Init(ui.Screen.CreateLayer createLayer, ui.Screen.DestroyLayer destroyLayer, System.Object param)
	{
		if(createLayer == null)
			return;

		base.Init(createLayer, destroyLayer, param);
	
		m_params = param as Params;
		
		m_startLevel = false;
		
		// If either layer cannot be created, Init stops and the screen stays empty.
		m_layer = createLayer("levelSurvivial_screen", Renderer2D.RenderLayer.Layer0);
		m_layerPlayers = createLayer("levelSurvivial_screen_players", Renderer2D.RenderLayer.Layer1);
		if(m_layer == null || m_layerPlayers == null)
			return;
			
		m_layerPlayers.SetShader("Deathrun/gui_fade");
		
		m_layer.CreateImage(_Background);
		
		CreateImageGroups(_ImageGroups, m_layer);
		
		CreateTexts(_Texts, m_layer);
		
		m_layer.CreateButton(_ButtonInviteFriends, new ui.Event("inviteFriends_levelSurvivalScreen"));
		
		// Not connected: shows a login button and the default name text. Connected with a player:
		// shows the picture and the name shortened to _MaxPlayerNameLength. Connected without a
		// player: shows neither.
		if(!dr.Facebook.connected)
		{
			m_layer.CreateButton(_ButtonLoginFacebook, new ui.Event("facebook_login"));
			
			m_layer.CreateText(_PlayerName);
		}
		else if(dr.Facebook.hasPlayer)
		{
			Texture player_picture = dr.Facebook.player.picture;
			if(player_picture)
				m_layer.CreateImage(player_picture, _PlayerPicture, new Rect(0.0f, 0.0f, player_picture.width, player_picture.height), ui.UI.screenRect);
			
			_PlayerName._Text = dr.Facebook.player.name.GetName(_MaxPlayerNameLength);
			m_layer.CreateText(_PlayerName);
		}
		
		// Accounts with unlimited energy see a static image. Others get a live indicator,
		// refreshed in ManualUpdate, and a charge button.
		if(dri.App.account.unlimitedEnergy)
		{
			m_layer.CreateImage(_UnlimitedEnergy);
		}
		else
		{
			// Assigning inside the condition leaves m_energyIndicator null if instantiation fails,
			// and ManualUpdate then starts the level without waiting for a spend effect.
			if((m_energyIndicator = InstantiateGui<Widget_EnergyIndicator>(_EnergyIndicatorWidget)))
				m_energyIndicator.Init(_EnergyIndicatorPos, ui.UI.screenRect, m_layer);
			
			m_layer.CreateButton(_ChargeEnergyButton, new ui.Event("chargeEnergy_survivalScreen"));
		}     

        Params screenParams = m_params;
        // Without a level nothing below is built, including the close and play buttons.
        if(screenParams.level == null)
            return;
        
        dr.LevelProgress progress = dr.LevelProgressHelper.GetProgress(screenParams.level);
        bool isBattery = dr.LevelProgressHelper.IsBattery(progress);

        if(_ShareButton)
        {
            Widget_RewardButton shareButton = InstantiateGui<Widget_RewardButton>(_ShareButton);
            if(shareButton)
            {
                // The event carries the level as payload, and the reward passed is whatever
                // GetFacebookShareReward returns (0).
                shareButton.Init(new ui.Event("share_levelSurvivalScreen", screenParams.level),
                                 GetFacebookShareReward(), _ShareButtonPos, ui.UI.screenRect, m_layer);
            }   
        }        
	
		m_layer.CreateButton(_ButtonClose, new ui.Event("close_levelSurvivalScreen"));
		
		// No results yet shows Play; after a run it shows Try Again. Both raise the same start
		// event.
		if(screenParams.levelStates == null)
		{
		    m_layer.CreateButton(_ButtonPlay, new ui.Event("startLevel_levelSurvivalScreen"));
		}
		else
		{
		    m_layer.CreateButton(_ButtonTryAgain, new ui.Event("startLevel_levelSurvivalScreen"));
		}	
		
		if(screenParams.levelStates != null)
		{
			if(_LevelStatWidget)
			{
				Widget_LevelStat widget = InstantiateGui<Widget_LevelStat>(_LevelStatWidget);
				if(widget)
					widget.Init(screenParams.level, screenParams.levelStates, _LevelStatPos, ui.UI.screenRect, m_layer);
			}
			// Battery levels show the bonus reward widget and other survival levels the regular
			// one, both at _RewardsPos.
			if(isBattery)
			{
				if(_RewardsBonusWidget)
				{
					Widget_RewardsBonus widget = InstantiateGui<Widget_RewardsBonus>(_RewardsBonusWidget);
					if(widget)
						widget.Init(screenParams.level, screenParams.levelStates, _RewardsPos, ui.UI.screenRect, m_layer);
				}
			}
		    else
		    {
				if(_RewardsWidget)
				{
					Widget_RewardsSurvivial widget = InstantiateGui<Widget_RewardsSurvivial>(_RewardsWidget);
					if(widget)
						widget.Init(screenParams.level, screenParams.levelStates, _RewardsPos, ui.UI.screenRect, m_layer);
				}				
			}		
		}
		else
		{
			if(_LevelWidget)
			{
				Widget_Level widget = InstantiateGui<Widget_Level>(_LevelWidget);
				widget.Init(screenParams.level, false, _LevelPos, ui.UI.screenRect, m_layer);
			}	
			
			if(_LevelPicture)
			{
				Widget_LevelPicture widget = InstantiateGui<Widget_LevelPicture>(_LevelPicture);
				widget.Init(screenParams.level, _LevelPicturePos, ui.UI.screenRect, m_layer);
			}		
		}
	
	    if(_RecordsFBWidget)
	    {
	        if((m_recordsWidget = InstantiateGui<Widget_RecordsSurvivalFB>(_RecordsFBWidget)))
	        {
	            // Gets both the account's saved state for this level and the current run's states
	            // (null before a run), and draws on the players layer.
	            m_recordsWidget.Init(dri.App.account.GetLevelState(screenParams.level.prefabUID), screenParams.levelStates, _RecordsPos, ui.UI.screenRect, m_layerPlayers);
	        }
    	
	    }
		
		if(m_params.firstDisplay && m_params.levelStates != null)
		{
			m_params.firstDisplay = false;
		    dr.Sound.PlaySound(_Sound);
		}
	}
	
	/// <summary>
	/// Destroys both layers by name before base cleanup. Nulling them stops a second call from
	/// destroying them again.
	/// </summary>
	public override void ManualDestroy()
	{
		if(m_destroyLayer != null)
		{
			if(m_layer != null)
			{
				m_destroyLayer(m_layer.name);
				m_layer = null;
			}
			if(m_layerPlayers != null)
			{
				m_destroyLayer(m_layerPlayers.name);
				m_layerPlayers = null;
			}			
		}
		
		base.ManualDestroy();
	}
	
	public override void OnEvent(ui.Event e)
	{
		switch(e.name)
		{
			// Checks run in order: batteries (battery levels only), then energy. Either failure
			// opens a dialog and leaves the screen visible. Once both pass, the screen is hidden.
			// The start is deferred behind a watch-for-reward window if the player has completed
			// at least one level, lacks NoAds and a reward is available.
			case "startLevel_levelSurvivalScreen":
			{

                // Example: a battery level with 0 batteries opens a yes/no dialog whose yes raises
                // buyBatteries; no energy is spent.
                if(dr.LevelProgressHelper.IsBattery(dr.LevelProgressHelper.GetProgress(m_params.level)) && dri.App.account.batteries <= 0)
                {
                    CreateYesNoDialog("You have no batteries.", "Would you like to buy some?", new ui.Event("buyBatteries_levelSurvivalScreen"), new ui.Event("closeDialog_levelSurvivalScreen"));
                    break;
                }

				if(!dri.App.account.unlimitedEnergy && dri.App.account.energy <= 0)
				{
					CreateNoEnergyDialog();
					break;
				}
				
				// The layers stay disabled from here on; neither this handler nor the
				// reward-window path turns them back on.
				m_layer.enabled = false;
				m_layerPlayers.enabled = false;
				
				if(dri.App.account.CalculateCompletedLevels() > 0 && !dri.App.account.HasSpecialItem(dr.SpecialItem.Type.NoAds) && Widget_WatchForRewardButton.IsAvailable())
				{
					CreateWatchForRewardWindow(Widget_WatchForRewardButton.reward, Widget_WatchForRewardButton.rewardType, "closeWatchForRewardWindow_levelSurvivalScreen"); 
					break;
				}				
				
				if(!dri.App.account.unlimitedEnergy)
		            dri.App.account.SpendEnergy();
		        
		        m_startLevel = true;
					
			}
			break;	
			
			// Finishes a start deferred by the previous case: energy is spent only once the reward
			// window closes.
			case "closeWatchForRewardWindow_levelSurvivalScreen":
			{
				DestroyCustomWindow();
				
				if(!dri.App.account.unlimitedEnergy)
		            dri.App.account.SpendEnergy();
		        
		        m_startLevel = true;				
			}
			break;			
			
			case "close_levelSurvivalScreen":
			{
				// Inside the HUD flow it returns to the map through App.LoadMainMenu after calling
				// AdManager.LoadReturnToMap. Otherwise it shows the map offer window and posts a
				// map screen event.
				if(m_params != null && m_params.hud)
				{
					pellavel.ads.AdManager.LoadReturnToMap();
					App.LoadMainMenu(DR_Menu.MenuScreen.Map, null, true);
				}
				else
				{
					if(m_params != null)
						Screen_Map.ShowOfferWindow();
					
					m_layer.AddEvent(new ui.Event("screen_map"));
				}
			}
			break;
			
			case "facebook_login":
			{
				CreateWaitWindow();
				m_facebookStatus = dr.Facebook.Login();				
			}
			break;
			
			case "share_levelSurvivalScreen":
			{
				if(m_params != null)
					OpenPicturePostScreen(Screen_PicturePost.Params.ShareType.IOS);
			}
			break;
			
			case "inviteFriends_levelSurvivalScreen":
			{
				CreateInviteFriendsWindow(null);
			}
			break;					

            case "buyBatteries_levelSurvivalScreen":
            {
                if(m_layer != null)
                {
                    Screen_Shop.Params param = new Screen_Shop.Params();
                    param.tab = Screen_Shop.Tab.Inventory;
                    // Opens the shop on the inventory tab with batteries shown, by loading the
                    // menu in HUD mode or by posting a screen event.
                    param.inventoryShowBatteries = true;

                    if(m_params != null && m_params.hud)
                        App.LoadMainMenu(DR_Menu.MenuScreen.Shop, param, true);
                    else
                        m_layer.AddEvent(new ui.Event("screen_shop", param));
                }
            }
            break;

            case "closeDialog_levelSurvivalScreen":
                DestroyDialog();
                break;

			case "facebookLogged_levelSurvivalScreen":
			{
			    // After login the screen is rebuilt with the same Params so the Facebook parts
			    // appear; the event name depends on the hud flag.
			    ui.Event e_levelSurvivalScreen = new ui.Event(m_params != null && m_params.hud ? "hud_recreateLevelSurvivalScreen" : "screen_levelSurvival", m_params);
			    m_layer.AddEvent(e_levelSurvivalScreen);

				break;
			}
			
		    case "chargeEnergy_survivalScreen":
		        CreateEnergyChargeWindow();
		    break;
		    
		    case "close_chargeEnergyWindow":
		        DestroyCustomWindow();
		    break;
			
			default:
				base.OnEvent(e);
			break;
		}
	}
	
	public override void ManualUpdate()
	{
		base.ManualUpdate();
		
	    if(m_recordsWidget)
	        m_recordsWidget.ManualUpdate();
	    
	    if(m_energyIndicator)
	        m_energyIndicator.ManualUpdate();
        
		// The login result is polled every frame while the wait window is up; the window closes
		// once ProcessFacebookLogin reports completion.
		if(waitWindowPresent && ProcessFacebookLogin(new ui.Event("facebookLogged_levelSurvivalScreen")))
		{					
			DestroyWaitWindow();
		}
		
		// With no energy indicator (unlimited energy or failed instantiation) the start happens on
		// the first update after the flag is set. Otherwise it waits for spendEffectShown. The
		// battery is used here, not in OnEvent, and the account is saved before the level or the
		// HUD restart begins.
		if(m_startLevel && (!m_energyIndicator || (m_energyIndicator && m_energyIndicator.spendEffectShown)))
		{					
		    if(dr.LevelProgressHelper.IsBattery(dr.LevelProgressHelper.GetProgress(m_params.level)))
		        dri.App.account.UseBattery();
		        
		    dri.App.account.Save();
		        
		    if(m_params != null && m_params.hud)
                m_layer.AddEvent(new ui.Event("hud_survivalRestart"));
			else
                App.StartGameLevel(m_params.level);
		}
	}
	
	/// <summary>
	/// Builds "&lt;value&gt; &lt;unit phrase&gt; in &lt;level name&gt;". The value is the stored
	/// level score before a run, or the survival value for the run's states; negative values become
	/// 0. Example: Kill_Survival with value 42 gives "42 zombies killed in " plus the level name;
	/// other level types or no progress give "42 in " plus the name.
	/// </summary>
	private string GenerageShareMessage()
	{
	    if(m_params == null)
			return string.Empty;
	    
	    int value = 0;
	    
	    dr.LevelProgress progress = dr.LevelProgressHelper.GetProgress(m_params.level);
	    
	    if(m_params.levelStates == null)
	        value = App.scores.GetLevelScore(m_params.level._LevelID);
	    else
	        value = dr.LevelProgressHelper.GetSurvivalValue(progress, m_params.levelStates);
	    
	    if(value < 0)
	        value = 0;
	    
	    string message = value.ToString() + " ";
	    
	    if(progress)
	    {
	        switch(progress.levelType)
	        {
	            case dr.LevelProgress.LevelType.Distance_Survival: message += "meters survived "; break;
	            case dr.LevelProgress.LevelType.NoWeapon_Survival: message += "meters survived "; break;
	            case dr.LevelProgress.LevelType.Kill_Survival: message += "zombies killed "; break;
	            case dr.LevelProgress.LevelType.Collect_Survival: message += "food boxes picked "; break;
	            case dr.LevelProgress.LevelType.Cash_Survival: message += "cash picked "; break;
	        }
	    }
    	
	    message += "in " + m_params.level._Name;    	
	    
	    return message;
	}	

	/// <summary>
	/// Every non-null entry in _ResultsPostWidgets shares one widgetParam holding the level and run
	/// states. The post screen returns to this screen with the same Params. In HUD mode the hud
	/// flag is cleared first, so the screen rebuilt on return behaves as a menu screen.
	/// </summary>
	private void OpenPicturePostScreen(Screen_PicturePost.Params.ShareType shareType)
	{
		if(m_params == null)
			return;
		
		Screen_PicturePost.Params param = new Screen_PicturePost.Params();
		
		Widget_Post_SurvivalResults.Params widgetParam = new Widget_Post_SurvivalResults.Params();
		widgetParam.level = m_params.level;
		widgetParam.lstates = m_params.levelStates;
					
		param.shareType = shareType;
		param.message = _ResultsPostText;			
					
		foreach(Widget_Post_SurvivalResults widget in _ResultsPostWidgets)
		{
			if(!widget)
				continue;
				
			Screen_PicturePost.Params.WidgetParams widgetParams = new Screen_PicturePost.Params.WidgetParams();
					
			widgetParams.widget = widget;
			widgetParams.widgetParam = widgetParam;
						
			param.widgets.Add(widgetParams);
		}
		
		param.returnScreen = "screen_levelSurvival";
		param.returnScreenParams = m_params;
		
		if(m_params.hud)
		{
			m_params.hud = false;
			App.LoadMainMenu(DR_Menu.MenuScreen.PicturePost, param, true);
		}
		else
			m_layer.AddEvent(new ui.Event("screen_picturePost", param));
	}		
	
	/// <summary>
	/// Always returns 0, which becomes the share button's reward value.
	/// </summary>
	private int GetFacebookShareReward()
	{
		return 0;
	}	
}
