/*
 * Builds the mission-complete screen on its own layer from a Params object, settles the account's
 * completed mission, and turns its two buttons into events for the rank and picture-post screens.
 * Init refills energy once the parameters are accepted. It then creates the background and
 * continue button, and goes on to the rank text, icon and widgets only when a mission state with a
 * mission is present. ManualDestroy removes the layer, and OnEvent reads the stored params to
 * build the follow-up screen parameters.
 */
using UnityEngine;
using ui;
using Screen = ui.Screen;

public class Screen_MissionComplete: Screen
{
    public Image.InspectorParams2  _Background         = new Image.InspectorParams2();
    public TextButton.InspectorParams2  _ButtonContinue = new TextButton.InspectorParams2();
    
    public InspectorPos _RankIconPos;
    public StaticText.InspectorParams  _RankNumber;
    
    public Widget_Mission  _MissionWidget;
    public InspectorPos  _MissionPos;
    
    public Widget_Rewards  _RewardsWidget;
    public InspectorPos  _RewardsPos;
    
    public Widget_RewardButton  _ShareButton;
    public InspectorPos  _ShareButtonPos;
    
    public UI_ImageGroup[]  _ImageGroups;
    public StaticText.InspectorParams[]  _Texts;
    public Widget_Post_Rank[]  _RankPostWidgets;
    
    public AudioClip  _Sound;
    
    
    /// <summary>
    /// Kept after Init so the share event can rebuild the rank post from the same mission state and
    /// hand it back as the return parameters.
    /// </summary>
    private Params  m_params;
    private Layer  m_layer;
    public class Params
    {
        public dr.MissionState  missionState;
        public DR_Menu.MenuScreen  menuScreen;
        public object  screenParams;
    }
    
    public override void Init(CreateLayer createLayer, DestroyLayer destroyLayer, object param)
    {
        // Returns before base.Init, so with a wrong param type or no layer callback the screen
        // stays uninitialised and energy is left untouched.
        if(!(param is Params) || createLayer==null)
        { return; }
        
        // Receives the energy value read before the refill below, so this call must stay ahead of
        // ChargeEnergy.
        Screen_Map.ShowBlinkCharging(dri.App.account.energy);
        dri.App.account.ChargeEnergy(dri.App.account.maxEnergy);
        // Saved at once, so the refill is kept even if layer creation fails and Init returns early
        // below.
        dri.App.account.Save();
        
        base.Init(createLayer, destroyLayer, param);
        
        m_params = (Params)param;
        
        m_layer = createLayer("missionComplete_screen");
        if(m_layer==null)
        { return; }
        
        m_layer.CreateImage(_Background);
        m_layer.CreateButton(_ButtonContinue, new Event("continue"));
        
        // The background and continue button already exist here, so the player can still leave the
        // screen when no mission state was passed.
        if(m_params.missionState==null)
        { return; }
        
        dr.MissionState  missionState = m_params.missionState;
        dr.Mission  mission = missionState.mission;
        
        if(!mission)
        { return; }
        
        StaticText  text = m_layer.CreateText(_RankNumber);
        if(text!=null)
        {
            text.SetText(missionState.rank.ToString());
        }
        
        if(mission._RankIconBig)
        {
            m_layer.CreateImage(Image.InspectorParams2.Create(mission._RankIconBig, _RankIconPos));
        }

        // Completion steps run only when this state's uid equals the account's current mission
        // uid. The share flow passes m_params back as return parameters, so Init can run again
        // with the same state, and this check alone decides whether these steps repeat.
        if (dri.App.account.mission.uid == missionState.uid)
        {
            dri.App.account.mission.SetMissionCompleteShown();
            dri.App.account.CompleteMission();
            dri.App.social.OnRankReached(m_params.missionState.rank);
            dri.App.social.Save();
            dri.App.account.Save();
            pellavel.ads.AdManager.OnRankReached();
        }
        
        if(_MissionWidget)
        {
            Widget_Mission  widget = InstantiateGui<Widget_Mission>(_MissionWidget);
            if(widget)
            { widget.Init(missionState, _MissionPos, UI.screenRect, m_layer); }
        }
        
        if(_RewardsWidget)
        {
            Widget_Rewards  widget = InstantiateGui<Widget_Rewards>(_RewardsWidget);
            if(widget)
            { widget.Init(new dr.Reward(mission._Reward), _RewardsPos, UI.screenRect, m_layer); }
        }
        
        if(_ShareButton)
        {
            Widget_RewardButton  widget = InstantiateGui<Widget_RewardButton>(_ShareButton);
            if(widget)
            { widget.Init(new Event("share_missionCompleteScreen"), 0, _ShareButtonPos, UI.screenRect, m_layer); }
        }
        
        CreateImageGroups(_ImageGroups, m_layer);
        CreateTexts(_Texts, m_layer);
        
        dr.Sound.PlaySound(_Sound);
    }
    
    public override void ManualDestroy()
    {
        if(m_destroyLayer!=null && m_layer!=null)
        {
            m_destroyLayer(m_layer.name);
            m_layer = null;
        }
        
        base.ManualDestroy();
    }
    
    
    public override void OnEvent(Event e)
    {
        switch(e.name)
        {
        case "continue":
            {
                Screen_Rank.Params  screenParams = new Screen_Rank.Params();
                screenParams.newRank = true;
                m_layer.AddEvent(new Event("screen_rank", screenParams));
            }
            break;
        case "share_missionCompleteScreen":
            {
                if(m_params!=null && m_params.missionState!=null)
                {
                    Screen_PicturePost.Params  screenParams = new Screen_PicturePost.Params();
                    screenParams.shareType = Screen_PicturePost.Params.ShareType.IOS;
                    // The message takes the rank from the account's current mission, while the
                    // post widget below uses missionState.rank.
                    screenParams.message = "Rank " + dri.App.account.mission.rank + " reached!";
                    screenParams.returnScreen = "screen_missionComplete";
                    screenParams.returnScreenParams = m_params;
                    Widget_Post_Rank.Params  widgetParam = new Widget_Post_Rank.Params();
                    widgetParam.rankIcon = m_params.missionState.mission._RankIconBig;
                    widgetParam.rankNumber = m_params.missionState.rank;

                    // Every non-null rank post widget receives the same widgetParam instance,
                    // carrying the big rank icon and rank number.
                    foreach(Widget_Post_Rank  widget in _RankPostWidgets)
                    {
                        if(!widget)
						{ continue; }
						
						Screen_PicturePost.Params.WidgetParams  wparams = new Screen_PicturePost.Params.WidgetParams();
						wparams.widget = widget;
						wparams.widgetParam = widgetParam;
						
						screenParams.widgets.Add(wparams);
                    }
                    
                    m_layer.AddEvent(new Event("screen_picturePost", screenParams));
                }
            }
            break;
        default:
            // Unhandled event names go to the base screen.
            base.OnEvent(e);
            break;
        }
    }
}
