/*
 * Runs the social screen: a main layer with navigation buttons, the player's login or profile
 * area, three tab buttons and a rotatable 3D character, plus two tab layers that are rebuilt on
 * every tab switch. Buttons and widgets fire named ui.Events that OnEvent dispatches to tab
 * builders, reward collection, login and tournament joining. Each frame, ManualUpdate ticks the
 * tab widgets and timers and the character loader. It also rebuilds the Events tab when the
 * tournament's alive state changes, and polls whichever wait (login or join request) is pending.
 * Tab content, widgets and ability icons all live on the tab layers and are discarded together by
 * RecreateTabLayer.
 */
using UnityEngine;
using System.Collections.Generic;

public class Screen_Social : ui.Screen 
{
	//---------------------
	[System.Serializable]
	public class Events
	{
		public ui.TextButton.InspectorParams2 _ButtonJoinCash;
		public ui.TextButton.InspectorParams2 _ButtonJoinCoins;
		public ui.TextButton.InspectorParams2 _ButtonRatings;
		public ui.MoneyControl.InspectorParams _JoinCashCost;
		public ui.MoneyControl.InspectorParams _JoinCoinsCost;	
		public Widget_TimerButton _TourtamentTimerButtonWidget;
		public ui.InspectorPos _TourtamentTimerButtonPos;
		public ui.InspectorPos[] _TournamentRewardsPos;
		public Widget_TournamentReward _TournamentRewardWidget;
		public ui.StaticText.InspectorParams _PlaceText;
		public ui.StaticText.InspectorParams _PlaceNumber;
		public ui.Image.InspectorParams2[] _PlaceImages;
		public ui.Image.InspectorParams2[] _NoTournamentImages;		
		public ui.StaticText.InspectorParams[] _NoTournamentTexts;
		public ui.StaticText.InspectorParams[] _JudgingTexts;
		public ui.Image.InspectorParams2[] _JudgingImages;
		public ui.TimeControl.InspectorParams _JudgingTimer;
		public UI_ImageGroup[] _ImageGroups;
		public ui.StaticText.InspectorParams[] _Texts;
	}
	
	//---------------------	
	public enum Tab
	{
		/// <summary>
		/// The order here must match the order tabs are added to m_tabs in Init, because SelectTab
		/// compares each tab's list index with the enum's integer value; None (3) matches no index,
		/// so it deselects every tab.
		/// </summary>
		Rank,
		Events,
		PvP,
		None,
	}

	/// <summary>
	/// Optional Init argument choosing the starting tab; a missing Params or None opens the Rank
	/// tab.
	/// </summary>
	public class Params
	{
		public Tab showTab = Tab.None;
	}
	
	//---------------------
	public ui.Image.InspectorParams2 _Background;
	public ui.TextButton.InspectorParams2 _ButtonShop;
	public ui.TextButton.InspectorParams2 _ButtonProgress;
	public ui.TextButton.InspectorParams2 _ButtonMap;
	
	public ui.TextButton.InspectorParams2 _ButtonLoginFacebook;
	public ui.InspectorRect _PlayerPicture;
	public ui.StaticText.InspectorParams _PlayerName;
	/// <summary>
	/// Passed to GetName to shorten the logged-in player's display name before it is written into
	/// _PlayerName.
	/// </summary>
	public int _MaxPlayerNameLength;
	
	public ui.TextButton.InspectorParams2 _ButtonInviteFriends;
	
	public UI_ImageGroup[] _ImageGroups;
	public ui.StaticText.InspectorParams[] _Texts;
	
	public ui.Tab.InspectorParams _TabRank;
	public ui.Tab.InspectorParams _TabEvents;
	public ui.Tab.InspectorParams _TabPvP;
	
	public ui.InspectorPos _WeaponAbilityIconPos;
	public ui.InspectorPos _SuitAbilityIconPos;
	public ui.InspectorPos _ItemAbilityIconPos;
	public ui.InspectorPos _RankIconPos;
	public ui.InspectorPos _PlayerPos;
	public ui.InspectorRect _PlayerRotationRect;
	
	public Widget_Ranks _RanksWidget;
	public ui.InspectorPos _RanksPos;
	public UI_ImageGroup[] _ImageGroupsRank;
    public ui.StaticText.InspectorParams[] _TextsRank;
	
	public Events _EventsTab;
	
	public UI_ImageGroup[] _ImageGroupsPvP;
	public ui.StaticText.InspectorParams[] _TextsPvP;
		
	//---------------------
	ui.Layer m_layer;
	/// <summary>
	/// Rebuilt by RecreateTabLayer on each tab switch; holds the tab's static art, buttons, timers
	/// and the ability and rank icons.
	/// </summary>
	ui.Layer m_tabLayer;
	/// <summary>
	/// Second tab layer drawn above m_tabLayer (order 11 vs 10) with a fade shader; only the ranks
	/// widget is placed on it.
	/// </summary>
	ui.Layer m_tabLayer2;
	List<ui.Tab> m_tabs;
	/// <summary>
	/// Widgets and controls of the current tab; ManualUpdate ticks them every frame, and
	/// RecreateTabLayer destroys or drops them when the tab changes.
	/// </summary>
	List<Widget> m_tabWidgets = new List<Widget>();
	List<ui.ControlBase> m_tabControls = new List<ui.ControlBase>();
	/// <summary>
	/// Guards each Show method from rebuilding the tab already shown; code sets it to None to force
	/// a rebuild of the same tab.
	/// </summary>
	Tab m_currentTab;
	ui.Image m_rankIcon;	
	ui.Image m_weaponAbilityIcon;	
	ui.Image m_suitAbilityIcon;	
	ui.Image m_itemAbilityIcon;	
	
	enum WaitFor
	{
		None,
		Facebook,
		JoinTournament,
	}
	
	WaitFor m_waitFor;
	ui.PlayerSceneLoader m_player;
	/// <summary>
	/// Set when the Rank tab is built; the first ManualUpdate after the character finishes loading
	/// selects m_meIndex and clears it, since the loader cannot be dressed earlier.
	/// </summary>
	bool m_setPlayer;
	Vector2 m_playerPos;
	int m_meIndex;
	
	/// <summary>
	/// Non-null while a join request is outstanding; OnEvent ignores further join presses until the
	/// request completes, fails or times out.
	/// </summary>
	dr.GameServer_Azure.IRequest m_joinTournamentRequest;
	/// <summary>
	/// Cost chosen at join time, spent only after the server reports the tournament as joined.
	/// </summary>
	dr.Money m_joinCost;
	dr.Multiplayer.Tournament m_tournament;
	/// <summary>
	/// The alive value seen when the Events tab was last built; ManualUpdate compares it with the
	/// live value to spot a state change.
	/// </summary>
	bool m_tournamentAlive;
	
	//---------------------	
	protected override bool OnBackButton()
	{
		// Returning false when the main layer was never created leaves the back button to default
		// handling.
		if(m_layer == null)
		{
			return false;
		}
		
		m_layer.FireEvent(new ui.Event("screen_main"));
		return true;
	}	
	
	public override void Init(CreateLayer createLayer, DestroyLayer destroyLayer, object param)
	{
		// Without a layer factory nothing can be drawn, so Init stops before base.Init and the
		// screen stays empty.
		if(createLayer == null)
		{
			return;			
		}
		
		base.Init(createLayer, destroyLayer, param);
		m_currentTab = Tab.None;
		
		m_layer = m_createLayer("social_screen");
		if(m_layer == null)
		{
			return;
		}
		
		m_layer.CreateImage(_Background);
		m_layer.CreateButton(_ButtonShop, new ui.Event("screen_shop"));
		m_layer.CreateButton(_ButtonProgress, new ui.Event("screen_progress"));
		m_layer.CreateButton(_ButtonMap, new ui.Event("screen_map"));
		
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);
		
		m_layer.CreateButton(_ButtonInviteFriends, new ui.Event("inviteFriends_socialScreen"));
				
		// Three cases: not connected shows the login button and the default name text; connected
		// with a player shows the picture and shortened name; connected without player data shows
		// neither.
		if(!dr.Facebook.connected)
		{
			m_layer.CreateButton(_ButtonLoginFacebook, new ui.Event("loginIntoFacebook_socialScreen"));
			m_layer.CreateText(_PlayerName);
		}
		else if(dr.Facebook.hasPlayer)
		{
			Texture picture = dr.Facebook.player.picture;
			if(picture)
			{
				m_layer.CreateImage(picture, _PlayerPicture, new Rect(0.0f, 0.0f, picture.width, picture.height), ui.UI.screenRect);
			}
			
			// Overwrites the inspector params' text so that CreateText draws the player's name
			// instead of the default.
			_PlayerName._Text = dr.Facebook.player.name.GetName(_MaxPlayerNameLength);
			m_layer.CreateText(_PlayerName);
		}
		
		//tabs
		m_tabs = new List<ui.Tab>(3);
		
		//rank
		m_tabs.Add(m_layer.CreateTab(_TabRank, new ui.Event("showRankTab_socialScreen")));
		
		//Events
		m_tabs.Add(m_layer.CreateTab(_TabEvents, new ui.Event("showEventsTab_socialScreen")));
		
		//pvp
		m_tabs.Add(m_layer.CreateTab(_TabPvP, new ui.Event("showPvPTab_socialScreen")));
		
		//create player
		m_playerPos = ui.UI.CalcPos(_PlayerPos);
		m_player = new ui.PlayerSceneLoader();
		m_player.Init("character_social", null, true);
		
		// The rotation rect lets drags inside it turn the character on the main layer, independent
		// of which tab is shown.
		m_player.EnableManipulating(ui.UI.CalcRect(_PlayerRotationRect), m_layer);
		
		// Any non-Params argument, including null, falls back to the Rank tab.
		Params p = param as Params;
		if(p == null)
		{
			ShowRank();
			return;
		}
		
		switch(p.showTab)
		{
        case Tab.Rank: ShowRank(); break;
        case Tab.Events: ShowEvents(); break;
        case Tab.PvP: ShowPvP(); break;
		default: ShowRank(); break;
		}		
	}
	
	public override void ManualDestroy()
	{
		// The lists are only cleared here; the tab layers are destroyed before the main layer, and
		// the character loader is shut down last before base cleanup.
		m_tabWidgets.Clear();
		m_tabControls.Clear();
		if(m_destroyLayer != null)
		{
			if(m_tabLayer != null)
			{
				m_destroyLayer(m_tabLayer.name);
				m_tabLayer = null;
			}
			
			if(m_tabLayer2 != null)
			{
				m_destroyLayer(m_tabLayer2.name);
				m_tabLayer2 = null;
			}
			
			if(m_layer != null)
			{
				m_destroyLayer(m_layer.name);
				m_layer = null;
			}				
		}
		
		if(m_player != null)
		{
			m_player.ManualDestroy();
			m_player = null;
		}		
		
        base.ManualDestroy();
	}
	
	//---------------------
	public override void OnEvent(ui.Event e)
	{
		switch(e.name)
		{
        case "selectPlayer_ranksWidget":
			// Rows send their index as the param; a non-int param is ignored instead of throwing
			// on the cast.
			if(e.param is int)
			{
				int index = (int)e.param;
				SelectPlayer(index);
			}
        break;
        case "collectReward_ranksWidget":
			if(e.param != null)
			{
				Widget_Ranks w = GetRanksWidget();
				// Coins are granted only if the ranks widget accepts the claim, so a repeat claim
				// for the same param that CollectReward rejects awards nothing; the account is
				// saved right away so the reward persists.
				if(w && w.CollectReward(e.param))
				{
					dri.App.account.AddMoney(new dr.Money(0, dr.GlobalParams.SOCIAL_REWARD_COINS));
					dri.App.account.Save();
					CreateRewardCoinsDialog(new ui.Event("rewardCollected_socialScreen"));					
				}
			}
        break;
        case "rewardCollected_socialScreen":
			DestroyDialog();
			// Resetting to None defeats ShowRank's same-tab guard, so the tab is rebuilt with the
			// reward's new state.
			m_currentTab = Tab.None;
			ShowRank();
        break;
        case "showRankTab_socialScreen":
			ShowRank();
		break;
        case "showEventsTab_socialScreen":
			ShowEvents();
		break;
        case "showPvPTab_socialScreen":
			ShowPvP();
		break;
		case "inviteFriends_socialScreen":
			CreateInviteFriendsWindow(null);
		break;

        case "loginIntoFacebook_socialScreen":
			DestroyDialog();
			// Login runs asynchronously; the wait window stays up and ManualUpdate polls
			// ProcessFacebookLogin until it finishes.
			m_facebookStatus = dr.Facebook.Login();
			Wait(WaitFor.Facebook);
		break;
		
        case "loggedIntoFacebook_socialScreen":
			// After a successful login the screen is rebuilt so Init can pick the connected branch
			// and show the player's picture and name.
			e.FireEvent(GetRecreateScreenEvent());
		break;
        
        case "joinTournament_socialScreen":
			if(m_joinTournamentRequest != null)
			{
				return;
			}
			
			if(m_tournament == null)
			{
				break;
			}
			
			if(!dr.Facebook.connected)
			{
				// Saying yes fires the login event handled above, so the join must be pressed
				// again after login.
				CreateYesNoDialog("You need login into Facebook to play", " tournament. Would you like to login?", new ui.Event("loginIntoFacebook_socialScreen"));
			}
			else if(!dr.Multiplayer.CanJoinTournament(m_tournament.id))
			{
				break;
			}
			else
			{
				// The param is true from the coins button and false from the cash button (see
				// ShowEvents); with joinCost cash 5 and coins 200, coin = true gives Money(0, 200)
				// and coin = false gives Money(5, 0).
				bool coin = (bool)e.param;
				dr.Money cost = new dr.Money(coin?0:m_tournament.joinCost.cash, coin?m_tournament.joinCost.coins:0);
				if(!dri.App.account.money.Enough(cost))
				{
					if(coin)
					{
						CreateNoEnoughCoinsDialog();
					}
					else
					{
						CreateNoEnoughCashDialog();
					}
				}
				else
				{
					//drop timer if server is inactive
					dr.GameServerHelper.DropConnectionTimer();
					
					m_joinTournamentRequest = dr.GameServerHelper.JoinTournament(m_tournament.id);
					// Only when a request object was created is the cost remembered, the account
					// told about the join and the wait started; otherwise the press does nothing
					// visible.
					if(m_joinTournamentRequest)
					{
						m_joinCost = cost;
						dri.App.account.OnJoinTournament(m_tournament.id, cost);
						Wait(WaitFor.JoinTournament);
					}					
				}
			}
		break;
		
		case "ratings_socialScreen":
			Screen_LevelTournament.Params levelParams = new Screen_LevelTournament.Params();
			levelParams.tournament = m_tournament;
			e.FireEvent(new ui.Event("screen_levelTournament", levelParams));
		break;
		
		case "recreate_socialScreen":
			DestroyDialog();
			// The screen is reopened on the same tab unless a new cloud version screen is shown
			// instead.
			if(!CheckAndShowNewCloudVersion())
			{			
				Params p = new Params();
				p.showTab = m_currentTab;
				e.FireEvent(new ui.Event("screen_social", p));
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

		// Timers and widgets of the current tab need explicit ticks; they are not driven by the
		// layer.
		foreach(ui.ControlBase c in m_tabControls)
		{
			c.Update();
		}

		foreach(Widget wdg in m_tabWidgets)
		{
			wdg.ManualUpdate();
		}
				
		if(m_player != null)
		{
			m_player.ManualUpdate();
			// Deferred selection from ShowRank: once the model is loaded it is dressed as the
			// local player's row.
			if(m_setPlayer && m_player.loaded)
			{
				SelectPlayer(m_meIndex);
				m_setPlayer = false;
			}
			
			// Position is reapplied every frame rather than once at load.
			m_player.SetPlayerPos(m_playerPos);
		}
		
		if(m_currentTab == Tab.Events)
		{
			if(m_tournament)
			{
				// Forcing None lets ShowEvents rebuild, so for example join buttons turn into the
				// judging view when the tournament stops being alive while this tab is open.
				if(m_tournament.alive != m_tournamentAlive)//refresh control
				{
					m_currentTab = Tab.None;
					ShowEvents();
				}
			}
		}
		
		switch(m_waitFor)
        {
        case WaitFor.Facebook:
			// ProcessFacebookLogin reports completion; it is given the event to fire on success,
			// and the wait window closes either way.
			if(ProcessFacebookLogin(new ui.Event("loggedIntoFacebook_socialScreen")))
			{
				DestroyWaitWindow();
			}
		break;
        case WaitFor.JoinTournament:
			// If the request or tournament disappeared there is nothing left to poll, so the wait
			// just closes.
			if( !m_joinTournamentRequest || !m_tournament )
			{
				DestroyWaitWindow();				
			}
			else
			{
				switch(m_joinTournamentRequest.status)
				{
				case dr.GameServer_Azure.RequestStatus.Done:
					// A Done request whose tournament is not yet marked joined keeps waiting;
					// money is spent, the joined tournament recorded and saved, and the level
					// started only once joined becomes true.
					if(m_tournament.joined)
					{
						dri.App.account.SpendMoney(m_joinCost);
						dr.Multiplayer.SetJoinedTournament(m_tournament.id);
						dri.App.account.Save();
						m_joinTournamentRequest = null;					
						DestroyWaitWindow();
						LevelDesc.tournamentID = m_tournament.id;
						App.StartGameLevel(m_tournament.level);
					}
				break;
				case dr.GameServer_Azure.RequestStatus.Error:
					m_joinTournamentRequest = null;
					CreateOkDialog("An error occurred");
					DestroyWaitWindow();
				break;
				}
			
				// Covers requests that stay pending, or Done without joined, for longer than the
				// allowed join time; the request is dropped and a timeout dialog shown.
				if(waitTime > dr.Constants.waitMultiplayerJoinTime)
				{
					m_joinTournamentRequest = null;
					DestroyWaitWindow();
					CreateTimeoutDialog();
				}
			}
		break;		
        }
		
		CheckAndShowBreakingScreenAndWindows();		
	}

	//---------------------
	void SelectPlayer(int index)
	{
		// Only the first ranks widget is used; it highlights the row and dresses the character
		// with that row's opponent data.
		foreach(Widget wdg in m_tabWidgets)
		{
			Widget_Ranks w = wdg as Widget_Ranks;
			if(!w)
			{
				continue;
			}
			
			w.HightlightLine(index);
			ResetPlayer(w.GetPlayerData(index));
			break;
		}
	}
	
	Widget_Ranks GetRanksWidget()
	{
		foreach(Widget wdg in m_tabWidgets)
		{
			Widget_Ranks w = wdg as Widget_Ranks;
			if(w)
			{
				return  w;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Maps the opponent's stored IDs to game assets, with fallbacks for unknown suit and weapon
	/// IDs, rebuilds the character, then recreates ability and rank icons on the tab layer.
	/// </summary>
	void ResetPlayer(dr.Opponents.Opponent player)
	{
		if(player == null)
		{
			return;
		}
		
		// The first configured grenade is always used, or none if the list is empty.
		dr.Grenade grenade = (dri.App.globalParams._Grenades.Length>0)?dri.App.globalParams._Grenades[0]:null;
		dr.Suit suit = dri.App.globalParams.GetSuitByID(player.suit);
		if(!suit)
		{
			suit = dri.App.globalParams.GetSuitByID("default");
		}

		dr.Weapon weapon = dri.App.globalParams.GetWeaponByID(player.weapon);
		if(!weapon)
		{
			weapon = dri.App.globalParams.GetWeaponByID("oldMag");
		}
				
		// Keyed by upgrade type, so if two upgrade IDs share a type the later one wins; IDs that
		// resolve to nothing are skipped.
		Dictionary<dr.WeaponUpgrade.Type, dr.UID> weaponUpgradesIDs = new Dictionary<dr.WeaponUpgrade.Type, dr.UID>(player.weaponUpgrades.Length);
		foreach(string uid in player.weaponUpgrades)
		{
			dr.WeaponUpgrade wu = dri.App.globalParams.GetWeaponUpgradeByID(uid);
			if(wu)
			{
				weaponUpgradesIDs[wu._Type] = wu.prefabUID;
			}
		}
				
		// Unknown fun item IDs are skipped; item1 ends up as the last Bracelets item found, whose
		// ability icon is shown below.
		List<dr.FunItem> funItems = new List<dr.FunItem>(player.funItems.Length);
		dr.FunItem item1 = null;
		foreach(string uid in player.funItems)
		{
			dr.FunItem funItem = dri.App.globalParams.GetFunItemByID(uid);
			if(!funItem)
			{
				continue;
			}
			
			funItems.Add(funItem);
			if(funItem._Type == dr.FunItem.Type.Bracelets)
			{
				item1 = funItem;
			}
		}
		
		m_player.ResetPlayer(suit, new dr.WeaponState(weapon, weaponUpgradesIDs), funItems, grenade, 2, 1);

		//clear ability icons
		if(m_rankIcon != null)
		{
			m_rankIcon.visible = false;
		}
		
		if(m_weaponAbilityIcon != null)
		{
			m_weaponAbilityIcon.visible = false;
		}
		
		if(m_suitAbilityIcon != null)
		{
			m_suitAbilityIcon.visible = false;
		}
		
		if(m_itemAbilityIcon != null)
		{
			m_itemAbilityIcon.visible = false;
		}

		//weapon
		if(weapon)
		{
			// Ability icons come from the shop entry matching the item's prefab UID; items without
			// a shop entry or icon show none.
			dr.ShopItemBase wsi = dri.App.globalParams.GetShopItemByUID(weapon.prefabUID);
			if(wsi && wsi.shopAbilityIcon)
			{
				ui.Image.InspectorParams2 p = new ui.Image.InspectorParams2();
				p._Image = wsi.shopAbilityIcon;				
				p._Position = _WeaponAbilityIconPos;									
				m_weaponAbilityIcon = m_tabLayer.CreateImage(p);				
			}
		}
		
		//suit
		if(suit)
		{
			dr.ShopItemBase wsi = dri.App.globalParams.GetShopItemByUID(suit.prefabUID);
			if(wsi && wsi.shopAbilityIcon)
			{
				ui.Image.InspectorParams2 p = new ui.Image.InspectorParams2();
				p._Image = wsi.shopAbilityIcon;				
				p._Position = _SuitAbilityIconPos;									
				m_suitAbilityIcon = m_tabLayer.CreateImage(p);				
			}		
		}
				
		//item
		if(item1)
		{
			dr.ShopItemBase wsi = dri.App.globalParams.GetShopItemByUID(item1.prefabUID);
			if(wsi && wsi.shopAbilityIcon)
			{
				ui.Image.InspectorParams2 p = new ui.Image.InspectorParams2();
				p._Image = wsi.shopAbilityIcon;				
				p._Position = _ItemAbilityIconPos;									
				m_itemAbilityIcon = m_tabLayer.CreateImage(p);				
			}				
		}
		
			//rank
		dr.Mission mission = (dri.App.account.initialParams != null)?dri.App.account.initialParams._Mission:null;
		if(mission && player.rank > 0)
		{
			int num = player.rank - 1;
			for(int i = 0; i < num; ++i)
			{
				mission = mission._NextMission;
				if(!mission)
				{
					break;
				}
			}
			
			if(mission && mission._RankIcon)
			{
				m_rankIcon = m_tabLayer.CreateImage(ui.Image.InspectorParams2.Create(mission._RankIcon, _RankIconPos));				
			}
		}
	}
	
	//---------------------
	void ShowRank()
	{
		if(m_currentTab == Tab.Rank)
		{
			return;
		}
		
		m_currentTab = Tab.Rank;
		SelectTab(m_currentTab);
		
		if(!RecreateTabLayer())
		{
			return;
		}		
		
		// The character cannot be dressed until the loader finishes, so selection of the local
		// player's row is handed to ManualUpdate.
		m_setPlayer = true;
		
		CreateImageGroups(_ImageGroupsRank, m_tabLayer);
        CreateTexts(_TextsRank, m_tabLayer);
		
		//ranks
		if(_RanksWidget)
		{
			Widget_Ranks wr = InstantiateGui<Widget_Ranks>(_RanksWidget);
			if(wr)
			{
				// The ranks list goes on the upper faded layer; meIndex is kept so ManualUpdate
				// can select the local player's row.
				wr.Init(_RanksPos, ui.UI.screenRect, m_tabLayer2);
				m_tabWidgets.Add(wr);			
				m_meIndex = wr.meIndex;
			}		
		}
	
		// The character is shown only on the Rank tab; RecreateTabLayer hides it for every tab
		// switch.
		if (m_player!=null) m_player.visible=true;
	}
	
	//---------------------
	void ShowEvents()
	{
		if(m_currentTab == Tab.Events)
		{
			return;
		}
		
		m_currentTab = Tab.Events;
		SelectTab(m_currentTab);
		
		if(!RecreateTabLayer())
		{
			return;
		}		
		
		CreateImageGroups(_EventsTab._ImageGroups, m_tabLayer);
		CreateTexts(_EventsTab._Texts, m_tabLayer);
				
		//check tournament
		m_tournament = dr.Multiplayer.GetCurrentTournament();
		if(!m_tournament)
		{			
			m_tournamentAlive = false;
			CreateImages(_EventsTab._NoTournamentImages, m_tabLayer);
			CreateTexts(_EventsTab._NoTournamentTexts, m_tabLayer);
			return;
		}
		
		m_tournamentAlive = m_tournament.alive;
		
		//timer
		if(_EventsTab._TourtamentTimerButtonWidget)
		{
			Widget_TimerButton wl = InstantiateGui<Widget_TimerButton>(_EventsTab._TourtamentTimerButtonWidget);
			if(wl)
			{
				wl.Init(m_tournament.timeLeft, null, _EventsTab._TourtamentTimerButtonPos, ui.UI.screenRect, m_tabLayer);
				m_tabWidgets.Add(wl);			
			}
		}
		
		//prizes
		if(_EventsTab._TournamentRewardWidget && _EventsTab._TournamentRewardsPos != null)
		{
			dr.Multiplayer.Prize[] prizes = m_tournament.prizes;
			// One reward widget per prize that has a slot: 3 positions and 5 prizes give 3
			// widgets; widgets that fail to instantiate leave their slot empty.
			for(int i = 0; i < Mathf.Min(_EventsTab._TournamentRewardsPos.Length, prizes.Length); ++i)
			{
				Widget_TournamentReward wl = InstantiateGui<Widget_TournamentReward>(_EventsTab._TournamentRewardWidget);
				if(!wl)
				{
					continue;
				}
				
				wl.Init(prizes[i], _EventsTab._TournamentRewardsPos[i], ui.UI.screenRect, m_tabLayer);
				m_tabWidgets.Add(wl);			
			}
		}
		
		// Not joined: a finished tournament shows the judging view with the results timer, a not
		// yet started one shows only the judging timer counting to the start, and a live one shows
		// the join buttons with both costs. Joined: finished shows judging, live shows the
		// player's place and ratings button.
		if(!m_tournament.joined)
		{
			if(!m_tournament.alive)
			{
				if(m_tournament.waitResults)
				{
					CreateTexts(_EventsTab._JudgingTexts, m_tabLayer);
					CreateImages(_EventsTab._JudgingImages, m_tabLayer);
						
					ui.TimeControl tc = m_tabLayer.CreateTimer(_EventsTab._JudgingTimer);
					if(tc != null)
					{
						tc.time = m_tournament.resultsTimeLeft;
						m_tabControls.Add(tc);
					}					
				}
				else if(m_tournament.waitForStart)
				{
					ui.TimeControl tc = m_tabLayer.CreateTimer(_EventsTab._JudgingTimer);
					if(tc != null)
					{
						tc.time = m_tournament.timeToStartLeft;
						m_tabControls.Add(tc);
					}					
				}
				
			}
			else
			{			
				//Join tournament
				m_tabLayer.CreateButton(_EventsTab._ButtonJoinCash, new ui.Event("joinTournament_socialScreen", false));
				m_tabLayer.CreateButton(_EventsTab._ButtonJoinCoins, new ui.Event("joinTournament_socialScreen", true));

				ui.MoneyControl mc = m_tabLayer.CreateMoney(_EventsTab._JoinCashCost);
				mc.Value = m_tournament.joinCost.cash;

				mc = m_tabLayer.CreateMoney(_EventsTab._JoinCoinsCost);
				mc.Value = m_tournament.joinCost.coins;
			}		
		}
		else 
		{
			if(!m_tournament.alive)
			{
				CreateTexts(_EventsTab._JudgingTexts, m_tabLayer);
				CreateImages(_EventsTab._JudgingImages, m_tabLayer);

				ui.TimeControl tc = m_tabLayer.CreateTimer(_EventsTab._JudgingTimer);
				if(tc != null)
				{
					tc.time = m_tournament.resultsTimeLeft;
					m_tabControls.Add(tc);
				}				
			}
			else
			{
				m_tabLayer.CreateText(_EventsTab._PlaceText);
				// The place is written into the inspector params just before the text is created
				// from them.
				_EventsTab._PlaceNumber._Text = m_tournament.GetMyPlace().ToString();
				m_tabLayer.CreateText(_EventsTab._PlaceNumber);

				m_tabLayer.CreateButton(_EventsTab._ButtonRatings, new ui.Event("ratings_socialScreen"));

				CreateImages(_EventsTab._PlaceImages, m_tabLayer);
			}						
		}
	}


	//---------------------
	void ShowPvP()
	{
		if(m_currentTab == Tab.PvP)
		{
			return;
		}
		
		m_currentTab = Tab.PvP;
		SelectTab(m_currentTab);

		if(!RecreateTabLayer())
		{
			return;
		}		
		
		CreateImageGroups(_ImageGroupsPvP, m_tabLayer);
		CreateTexts(_TextsPvP, m_tabLayer);
	}

	//---------------------
	bool RecreateTabLayer()
	{
		// Returns false when no layer factory exists; callers then leave the tab empty but still
		// selected.
		if(m_createLayer == null)
		{
			return false;
		}
		
		if(m_player != null)
		{
			m_player.visible = false;
		}
	
		// The controls belong to the tab layer destroyed below, so they stop being ticked first.
		m_tabControls.Clear();
		
		foreach(Widget wdg in m_tabWidgets)
		{
			wdg.ManualDestroy();
			DestroyImmediate(wdg);
		}
		
		m_tabWidgets.Clear();
		
		// Icons live on the old tab layer, so the references are dropped before it goes away;
		// ResetPlayer then creates new ones.
		m_rankIcon = null;
		m_weaponAbilityIcon = null;
		m_suitAbilityIcon = null;
		m_itemAbilityIcon = null;
		
		if(m_tabLayer != null)
		{
			m_destroyLayer(m_tabLayer.name);
			m_tabLayer = null;
		}
		
		if(m_tabLayer2 != null)
		{
			m_destroyLayer(m_tabLayer2.name);
			m_tabLayer2 = null;
		}
		
		// Both layers are recreated under fixed names and ordered so the second draws above the
		// first.
		m_tabLayer = m_createLayer("tab_social_screen");
		m_tabLayer2 = m_createLayer("tab_social_screen2");				
		if(m_tabLayer != null)
		{
			m_tabLayer.SetOrder(10);
		}
		
		if(m_tabLayer2 != null)
		{
			m_tabLayer2.SetOrder(11);
			m_tabLayer2.SetShader("Deathrun/gui_fade");
		}
		
		// True only when both layers exist, since the tab builders write to m_tabLayer and the
		// ranks widget to m_tabLayer2.
		return (m_tabLayer != null) && (m_tabLayer2 != null);
	}
	
	//---------------------
	void SelectTab(Tab tab)
	{
		// Relies on m_tabs holding Rank, Events, PvP in enum order; Tab.None selects none of them.
		for(int i = 0; i < m_tabs.Count; ++i)
		{
			m_tabs[i].SetSelected(i == (int)tab);
		}
	}	
	
	//---------------------
	void Wait(WaitFor waitFor)
	{
    	// None is ignored so no wait window opens without something to poll.
    	if(waitFor == WaitFor.None)
    	{
            return;
        }
		
		CreateWaitWindow();
		m_waitFor = waitFor;
	}
	
	protected override void DestroyWaitWindow()
	{
		base.DestroyWaitWindow();
        // Clearing the wait state here stops ManualUpdate from polling login or join once the
        // window is closed by any path.
        m_waitFor = WaitFor.None;
    }
	
	//---------------------	
	ui.Event GetRecreateScreenEvent()
	{
        // Handled in OnEvent, which reopens this screen on the current tab.
        return new ui.Event("recreate_socialScreen");
	}
}
