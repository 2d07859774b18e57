/*
 * Shows the level-complete results once the winning character scene has loaded: reward and stat
 * widgets, plus share, more-games and continue buttons. Init triggers the rate prompt and offer
 * window, lowers the music volume, creates the layer and starts loading the character;
 * ManualUpdate builds the UI once loading finishes. Continue chains through the backpack window
 * and the location-unlocked dialog to GoToMap. GoToMap charges energy, may show a buy-or-die offer
 * for special levels, switches to the map and restores music volume. The Params object is handed
 * out as return params, so state written into it survives share and shop round trips.
 */
using UnityEngine;
using System.Collections.Generic;
using ui;
using Screen = ui.Screen;
using dr;
using pellavel.ads;

public class Screen_Results : Screen
{
// Type
    public class Params
    {
        public LevelDesc        level = null;
        public LevelStates      levelStates = null;
        public bool[]           openSlots = null;
        public bool             firstDisplay = true;
    }

/// PARAMS
    public Image.InspectorParams2   _Background;

    public TextButton.InspectorParams2  _ButtonContinue;

    public Widget_RewardButton          _ShareButton;
    public InspectorPos                 _ShareButtonPos;

    public Widget_LevelStat             _LevelStatWidget;
    public InspectorPos                 _LevelStatPos;

    public Widget_Rewards               _RewardsWidget;
    public InspectorPos                 _RewardsPos;

    public InspectorRect                _PlayerRotationRect;

    public UI_ImageGroup[]              _ImageGroups;

    public StaticText.InspectorParams[] _Texts;

    public Widget_Post_LevelResults[]   _ResultsPostWidgets;
    public string                       _ResultsPostText;
    
    public AudioClip            _Sound;

/// BACKPACK
    public Window_Backpack      _BackpackWindow;
    public ShopItem             _RandomBox;

/// MORE GAMES
    public TextButton.InspectorParams2  _ButtonMoreGames;
    public Widget_Badge                 _MoreGamesWidget;
    public InspectorPos                 _MoreGamesPos;

////
    private Layer                   m_layer;
    /// <summary>
    /// The more-games badge; it is hidden once the more-games button is pressed.
    /// </summary>
    private Widget_Badge            m_bages;
    private Params                  m_params;
    private bool                    m_uiCreated = false;
    private PlayerSceneLoader       m_player = null; 

    public override bool displayed
    {
        get
        {
            return m_uiCreated;
        }
    }

    public override void    Init(CreateLayer createLayer, DestroyLayer destroyLayer, object param)
    {
        // These run before the createLayer check, so they run on every Init call.
        Screen_Map.PromptRateUs();
        Screen_Map.ShowOfferWindow();

        if (createLayer == null)
            return;

        m_uiCreated = false;

        base.Init(createLayer, destroyLayer, param);

        // Null when param is not Params; CreateUI then builds only the generic parts and stops
        // before the backpack and sound steps.
        m_params = param as Params;

        // Level specific music volume multiplier. It will be 1 when exiting this screen
        Sound.SetMusicVolumeMultiplier(dr.Constants.musicVolume_Win);

        m_layer = m_createLayer("results_screen", Renderer2D.RenderLayer.Layer0);
        if (m_layer == null)
            return;

        // The character scene is loaded for this level, and CreateUI waits for ManualUpdate to
        // report it loaded.
        m_player = new PlayerSceneLoader();
        m_player.Init("character_win", m_params != null ? m_params.level : null, false);
        m_player.EnableManipulating(UI.CalcRect(_PlayerRotationRect), m_layer);
    }

    public override void    ManualDestroy()
    {
        if (m_player != null)
        {
            m_player.ManualDestroy();
            m_player = null;
        }

        // Destroys the player scene, then the layer by name, clearing references so that repeated
        // calls do nothing.
        if (m_destroyLayer != null && m_layer != null)
        {
            m_destroyLayer(m_layer.name);
            m_layer = null;
        }

        base.ManualDestroy();
    }

    public override void    OnEvent(Event e)
    {
        switch (e.name)
        {
            case "continue_resultsScreen":
                // Each helper returns true if it opened a window. The map is shown only when
                // neither opened, and their closing events re-enter this chain.
                if (!OpenBackpackWindow() && !ShowLocationUnlockedDialog())
                    GoToMap();
                break;

            case "continue_backpackWindow":
                if (!ShowLocationUnlockedDialog())
                    GoToMap();
                break;

            case "locationUnlocked_resultsScreen":
                DestroyDialog();
                GoToMap();
                break;

            case "moreGames_resultsScreen":
                AdManager.ShowMoreApp(AdPlace.StageComplete);
                if (m_bages)
                {
                    m_bages.visible = false;
                }
                break;
            
            case "share_resultsScreen":
                // rp reads m_params directly; the share screen returns to screen_results with the
                // same m_params, keeping firstDisplay and openSlots.
                Screen_PicturePost.Params   pp = new Screen_PicturePost.Params();
                Widget_Post_LevelResults.Params rp = new Widget_Post_LevelResults.Params();
                rp.level = m_params.level;
                rp.states = m_params.levelStates;
                pp.shareType = Screen_PicturePost.Params.ShareType.IOS;
                pp.message = _ResultsPostText;
                foreach (Widget_Post_LevelResults w in _ResultsPostWidgets)
                {
                    if (!w)
                        continue;
                    Screen_PicturePost.Params.WidgetParams  wp = new Screen_PicturePost.Params.WidgetParams();
                    wp.widget = w;
                    wp.widgetParam = rp;
                    pp.widgets.Add(wp);
                }

                pp.returnScreen = "screen_results";
                pp.returnScreenParams = m_params;

                m_layer.AddEvent(new Event("screen_picturePost", pp));
                break;

            default:
                base.OnEvent(e);
                break;
        }
    }

    public override void    ManualUpdate()
    {
        base.ManualUpdate();

        if (m_player != null)
        {
            m_player.ManualUpdate();
            if (!m_uiCreated && m_player.loaded)
                CreateUI();
        }
    }

    private void    CreateUI()
    {
        if (m_uiCreated || m_layer == null || m_createLayer == null)
            return;

        // Set before building so that any re-entry during creation returns early.
        m_uiCreated = true;

        m_layer.CreateImage(_Background);

        CreateImageGroups(_ImageGroups, m_layer);
        CreateTexts(_Texts, m_layer);

        m_layer.CreateButton(_ButtonContinue, new Event("continue_resultsScreen"));
        
     /// MORE GAMES
        AdManager.ChooseMoreApp(AdPlace.StageComplete);
        m_layer.CreateButton(_ButtonMoreGames, new Event("moreGames_resultsScreen"));

        // The badge appears when more-apps are available at zero count for the Options place, or
        // when the StageComplete badge count is positive.
        if(AdManager.MoreAppAvailableWhenZero(AdPlace.Options)||AdManager.GetMoreAppBadges(AdPlace.StageComplete)>0)
        {
            // More games widget
            if(_MoreGamesWidget)
            {
                m_bages = InstantiateGui<Widget_Badge>(_MoreGamesWidget);
                if (m_bages)
                {
                    m_bages.Init(AdManager.GetMoreAppBadges(AdPlace.StageComplete), _MoreGamesPos, UI.screenRect, m_layer);
                }
            }
        }

        // Share button
        if (_ShareButton)
        {
            Widget_RewardButton widget = InstantiateGui<Widget_RewardButton>(_ShareButton);
            if (widget)
                widget.Init(new Event("share_resultsScreen"), 0, _ShareButtonPos, UI.screenRect, m_layer);
        }

        // Level Stat widgets
        if ((m_params != null) && (m_params.level != null) && (m_params.levelStates != null))
        {
            if (_LevelStatWidget)
            {
                Widget_LevelStat widget = InstantiateGui<Widget_LevelStat>(_LevelStatWidget);
                if (widget)
                    widget.Init(m_params.level, m_params.levelStates, _LevelStatPos, UI.screenRect, m_layer);
            }
            if (_RewardsWidget)
            {
                Widget_Rewards widget = InstantiateGui<Widget_Rewards>(_RewardsWidget);
                if (widget)
                {
                    InspectorReward     ireward = m_params.level._Reward;
                    // Display-only reward: when random boxes were picked, a copy keeps the level's
                    // money and adds the box count capped by the backpack slot count. For example,
                    // 5 boxes picked with 3 slots shows 3. The level's own _Reward is left
                    // unchanged.
                    if (m_params.levelStates.randomBoxPicked > 0)
                    {
                        // Add random box to rewards (for display only)
                        ireward = new InspectorReward();
                        ireward._Money = m_params.level._Reward._Money;

                        ireward._Item = new InspectorReward.InspectorRewardItem();
                        ireward._Item._Count = Mathf.Min(m_params.levelStates.randomBoxPicked, App.account.backpackSlotCount);
                        ireward._Item._Item = _RandomBox;
                    }

                    widget.Init(new Reward(ireward), _RewardsPos, UI.screenRect, m_layer);
                }
            }
        }

        if (m_params == null)
            return;

        // Backpack window
        if (m_params.openSlots != null)
            OpenBackpackWindow();

        // Clearing the flag in the shared Params keeps the sound from replaying on return.
        if (m_params.firstDisplay)
        {
            m_params.firstDisplay = false;
            Sound.PlaySound(_Sound);
        }
    }

//--------------------------------------------------------------
/// Utils

    private void    GoToMap()
    {
        // Energy is granted and saved for every level type except backpack survival.
        if (m_params != null)
        {
            // Charge energy
            dr.LevelProgress levelProgress = LevelProgressHelper.GetProgress(m_params.level);
            if (levelProgress && levelProgress.levelType != LevelProgress.LevelType.Backpack_Survival)
            {
                Screen_Map.ShowBlinkCharging(App.account.energy);
                App.account.ChargeEnergy(GlobalParams.levelEnergyReward);
                App.account.Save();
            }
        }


        // Special levels offer their override suit, weapon and item. Each is looked up by prefab
        // UID, and an in-app version is preferred when the account does not own it; only the first
        // two found are passed to the window.
        if (m_params != null && m_params.level.special)
        {
            // Buy or die
            List<ShopItemBase>  sitems = new List<ShopItemBase>();
            UID     uid;
            ShopItemBase    sitem;
            if (m_params.level._OverrideSuit)
            {
                uid = m_params.level._OverrideSuit.prefabUID;
                sitem = App.globalParams.GetShopItemByUID(uid);
                if (!App.account.HasSuit(uid))
                    sitem = GetIapItem(uid, sitem);
                if (sitem)
                    sitems.Add(sitem);
            }
            if (m_params.level._OverrideWeapon)
            {
                uid = m_params.level._OverrideWeapon.prefabUID;
                sitem = App.globalParams.GetShopItemByUID(uid);
                if (!App.account.HasWeapon(uid))
                    sitem = GetIapItem(uid, sitem);
                if (sitem)
                    sitems.Add(sitem);
            }
            if (m_params.level._OverrideItem)
            {
                uid = m_params.level._OverrideItem.prefabUID;
                sitem = App.globalParams.GetShopItemByUID(uid);
                if (!App.account.HasWeapon(uid))
                    sitem = GetIapItem(uid, sitem);
                if (sitem)
                    sitems.Add(sitem);
            }
            Screen_Map.ShowBuyOrDieWindow(sitems.Count>0 ? sitems[0] : null, sitems.Count>1 ? sitems[1] : null);
        }

        // The map switch is queued after any offer window is opened, and the music multiplier set
        // in Init is reset to 1.
        m_layer.AddEvent(new Event("screen_map"));

        // Reset music volume multiplier
        Sound.SetMusicVolumeMultiplier(1);
    }

    /// <summary>
    /// Among non-consumable shop items granting exactly one item with this UID, the first match
    /// replaces a null item. After that, an in-app match replaces a non-in-app item; once the item
    /// is in-app, it is kept.
    /// </summary>
    private ShopItemBase    GetIapItem(UID uid, ShopItemBase item)
    {
        foreach (ShopItemBase si in App.globalParams._ShopItems)
        {
            if (!si || !si.nonConsumable || si.itemCount != 1 || si.GetItemUID(0) != uid)
                continue;

            if (item == null || (!item.inApp && si.inApp))
                item = si;
        }
        return item;
    }

    private bool    ShowLocationUnlockedDialog()
    {
        // Returns false when no location is pending or its shop item is not found. Otherwise it
        // shows the dialog and clears the pending location.
        if (!App.account.lastUnlockedLocation)
            return false;

        ShopItemBase    location = ShopHelpers.GetItem(App.account.lastUnlockedLocation);
        if (!location)
            return false;

        CreateUnlockedLocationDialog(location.title, new Event("locationUnlocked_resultsScreen"));
        App.account.ClearLastUnlockedLocation();
        return true;
    }

    private bool    OpenBackpackWindow()
    {
        // Backpack window
        if (customWindowPresent || m_params == null || m_params.levelStates.randomItems == null || App.globalParams._Backpacks == null)
            return false;

        Window_Backpack bw = InstantiateGui<Window_Backpack>(_BackpackWindow);
        if (!bw)
            return false;

        if (m_params.openSlots == null)
        {
            // Initialize openSlots array if needed
            bool[]  oslots = new bool[App.globalParams._Backpack.Length];
            for (int i=0 ; i<oslots.Length ; ++i)
                oslots[i] = false;
            m_params.openSlots = oslots;
        }

        bw.Init(m_params.openSlots, m_params.levelStates.randomItems, m_createLayer, m_destroyLayer);
        bw.SetShopReturnScreen(DR_Menu.MenuScreen.Results, m_params);
        // The player is hidden while the window is shown.
        if (m_player != null)
            m_player.visible = false;
        SetCustomWindow(bw);

        return true;
    }
}
