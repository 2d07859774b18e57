/*
 * Builds and runs the entry screen for a multiplayer tournament. Init adds the background,
 * Facebook login or player info, the energy display and a close button. If Params holds a
 * tournament, it also adds a play button for a live tournament or a results button that opens the
 * social screen's Events tab, plus level, tournament info and records widgets. Starting takes two
 * steps: OnEvent checks batteries, spends energy and sets m_startLevel. ManualUpdate then waits
 * for the energy indicator's spend effect, uses a battery when needed, saves, stores the
 * tournament id on LevelDesc and starts the level.
 */
using UnityEngine;

public class Screen_LevelTournament : ui.Screen
{
	public class Params
	{
		public dr.Multiplayer.Tournament tournament;
	}
	
	public ui.Image.InspectorParams2 _Background;
	public ui.TextButton.InspectorParams2 _ButtonPlay;
	public ui.TextButton.InspectorParams2 _ButtonResults;
	public ui.TextButton.InspectorParams2 _ButtonClose;
	public ui.TextButton.InspectorParams2 _ButtonLoginFacebook;
	public ui.InspectorRect _PlayerPicture;
	public ui.StaticText.InspectorParams _PlayerName;
	public int    _MaxPlayerNameLength;
	public Widget_EnergyIndicator _EnergyIndicatorWidget;
	public ui.InspectorPos        _EnergyIndicatorPos;
	public ui.TextButton.InspectorParams2 _ChargeEnergyButton;
	public ui.Image.InspectorParams2      _UnlimitedEnergy;
	public Widget_Level _LevelWidget;
	public ui.InspectorPos   _LevelPos;
	public Widget_TournamentInfo  _TournamentInfoWidget;
	public ui.InspectorPos    _TournamentInfoPos;
	public Widget_RecordsTournament _RecordsTournamentWidget;
	public ui.InspectorPos    _RecordsPos;
	public UI_ImageGroup[] _ImageGroups;
	public ui.StaticText.InspectorParams[] _Texts;
	/// <summary>
	/// Widgets kept in fields are the ones ManualUpdate refreshes every frame.
	/// </summary>
	private Widget_EnergyIndicator m_energyIndicator = null;
	private Widget_RecordsTournament m_recordsWidget = null;
	private Widget_TournamentInfo m_tournamentInfoWidget = null;
	
	private bool m_startLevel = false;
	
	private Params m_params = null;
	
	private ui.Layer m_layer = null;
	/// <summary>
	/// Higher render layer with a fade shader, used only by the records widget.
	/// </summary>
	private ui.Layer m_layerPlayers = null;

	/// <summary>
	/// Back raises the close event; returns false if Init did not create the layer or get params.
	/// </summary>
	protected override bool OnBackButton()
	{
		if(m_layer == null || m_params == null)
			return false;

		m_layer.FireEvent(new ui.Event("close_levelTournamentScreen"));
		return true;
	}

	public override void Init(ui.Screen.CreateLayer createLayer, ui.Screen.DestroyLayer destroyLayer, System.Object param)
	{		
		if(createLayer == null)
			return;
		
		base.Init(createLayer, destroyLayer, param);
	
		m_params = param as Params;
		
		m_startLevel = false;
		
		m_layer = createLayer("levelTournament_screen", Renderer2D.RenderLayer.Layer0); 			
		m_layerPlayers = createLayer("levelTournament_screen_players", Renderer2D.RenderLayer.Layer1);	
		// Init stops, with nothing drawn, if either layer could not be created.
		if(m_layer == null || m_layerPlayers == null)
			return;
			
		m_layerPlayers.SetShader("Deathrun/gui_fade");		
			
		m_layer.CreateImage(_Background);
		
		CreateImageGroups(_ImageGroups, m_layer);
		
		CreateTexts(_Texts, m_layer);
		
		// The login button raises this screen's own login event; after login, ManualUpdate's
		// polling rebuilds the screen.
		if(!dr.Facebook.connected)
		{
			m_layer.CreateButton(_ButtonLoginFacebook, new ui.Event("loginIntoFacebook_levelTournamentScreen"));
			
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
		
		if(dri.App.account.unlimitedEnergy)
		{
			m_layer.CreateImage(_UnlimitedEnergy);
		}
		else
		{
			if((m_energyIndicator = InstantiateGui<Widget_EnergyIndicator>(_EnergyIndicatorWidget)))
				m_energyIndicator.Init(_EnergyIndicatorPos, ui.UI.screenRect, m_layer);
			
			m_layer.CreateButton(_ChargeEnergyButton, new ui.Event("chargeEnergy_levelTournamentScreen"));
		}
		
		m_layer.CreateButton(_ButtonClose, new ui.Event("close_levelTournamentScreen"));
		
		Params screenParams = m_params;
		
		// Without a tournament only the shared elements and the close button are shown, so the
		// level cannot be started.
		if(screenParams == null || screenParams.tournament == null)
			return;
		
		dr.Multiplayer.Tournament tournament = screenParams.tournament;
		
		// A finished tournament replaces Play with a button that carries Social params selecting
		// the Events tab.
		if(tournament.alive)
			m_layer.CreateButton(_ButtonPlay, new ui.Event("startLevel_levelTournamentScreen"));
		else
		{
			Screen_Social.Params p = new Screen_Social.Params();
			p.showTab = Screen_Social.Tab.Events;
			
			m_layer.CreateButton(_ButtonResults, new ui.Event("screen_social", p));
		}
		
		if(_LevelWidget)
		{
			Widget_Level widget = InstantiateGui<Widget_Level>(_LevelWidget);
			widget.Init(tournament.level, false, _LevelPos, ui.UI.screenRect, m_layer);
		}	
		
		if(_TournamentInfoWidget)
        {
            m_tournamentInfoWidget = InstantiateGui<Widget_TournamentInfo>(_TournamentInfoWidget);
            m_tournamentInfoWidget.Init(tournament, true, _TournamentInfoPos, ui.UI.screenRect, m_layer);
        }
	
	    if(_RecordsTournamentWidget)
	    {
	        if((m_recordsWidget = InstantiateGui<Widget_RecordsTournament>(_RecordsTournamentWidget)))
	        {
	            m_recordsWidget.Init(tournament, _RecordsPos, ui.UI.screenRect, m_layerPlayers);
	        }
	    }		
	}
	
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
			case "startLevel_levelTournamentScreen":
			{
                if(dr.LevelProgressHelper.IsBattery(dr.LevelProgressHelper.GetProgress(m_params.tournament.level)) && dri.App.account.batteries <= 0)
                {
                    CreateYesNoDialog("You have no batteries.", "Would you like to buy some?", new ui.Event("buyBatteries_levelSurvivalScreen"), new ui.Event("closeDialog_levelSurvivalScreen"));
                    break;
                }

				// SpendEnergy's result serves as the energy check, so energy is taken here at
				// once; if spending fails, the no-energy dialog opens instead.
				if(!dri.App.account.unlimitedEnergy && !dri.App.account.SpendEnergy())
				{
					CreateNoEnergyDialog();
				    break;
				}			
				
				// Layers are hidden only after every check passes, so the dialogs above appear
				// over the visible screen.
				m_startLevel = true;
				
				m_layer.enabled = false;
				m_layerPlayers.enabled = false;				
			}
			break;	
			
			case "close_levelTournamentScreen":
			{
				// Navigation is fired through the incoming event rather than queued on the layer.
				e.FireEvent(new ui.Event("screen_map"));
			}
			break;
			
			case "loginIntoFacebook_levelTournamentScreen":
			{
				CreateWaitWindow();
				m_facebookStatus = dr.Facebook.Login();				
			}
			break;		
			
			case "loggedIntoFacebook_levelTournamentScreen":
			{
			    // Rebuilds the screen with the same Params so Facebook-dependent parts reflect the
			    // new login.
			    ui.Event e_levelTournamentScreen = new ui.Event("screen_levelTournament", m_params);
			    e.FireEvent(e_levelTournamentScreen);

				break;
			}
			
		    case "chargeEnergy_levelTournamentScreen":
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
	    
	    if(m_tournamentInfoWidget)
	        m_tournamentInfoWidget.ManualUpdate();
	    
	    if(m_energyIndicator)
	        m_energyIndicator.ManualUpdate();
        
		if(waitWindowPresent && ProcessFacebookLogin(new ui.Event("loggedIntoFacebook_levelTournamentScreen")))
		{					
			DestroyWaitWindow();
		}
		
		// Starts on the first update if there is no energy indicator; otherwise it waits for the
		// spend effect.
		if(m_startLevel && (!m_energyIndicator || (m_energyIndicator && m_energyIndicator.spendEffectShown)))
		{
            if(dr.LevelProgressHelper.IsBattery(dr.LevelProgressHelper.GetProgress(m_params.tournament.level)))
                dri.App.account.UseBattery();

            dri.App.account.Save();
		
		    // Static LevelDesc.tournamentID is set before the start, since StartGameLevel receives
		    // only the level.
		    LevelDesc.tournamentID = m_params.tournament.id;
		    
		    App.StartGameLevel(m_params.tournament.level);
		}
	}
}
