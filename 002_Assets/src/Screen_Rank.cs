/*
 * Shows the player's grid of mission ranks and, when opened for a newly reached rank, plays a
 * reveal sequence before letting the player continue. Init resets the state, finds the locked
 * backpack slot this rank unlocks, creates two layers and either starts loading a player scene or
 * builds the UI at once. ManualUpdate builds the UI once that scene is loaded. On a new rank,
 * ManualUpdate then spawns burst effects over the hidden current-rank icon and reveals it. Next it
 * opens either the backpack window or the location-unlocked dialog, and OnEvent restores the
 * progress button and the player view when those close.
 */
using UnityEngine;
using System.Collections.Generic;
using ui;
using Screen = ui.Screen;
using dr;
using pellavel.ads;

public class Screen_Rank : Screen
{
    /// <summary>
    /// Passed as Init's param. Only a Params with newRank true starts the new-rank sequence; null
    /// or any other object counts as no new rank.
    /// </summary>
    public class Params
    {
        public bool             newRank = false;
    }

    public Image.InspectorParams2   _Background;

    public TextButton.InspectorParams2 _ButtonProgress;

    public Widget_RewardButton      _ShareButton;
    public InspectorPos             _ShareButtonPos;

    /// <summary>
    /// The left and right anchors each start a 3x3 block of rank slots; a slot is offset by its
    /// column times _XRankStep and its row times _YRankStep.
    /// </summary>
    public InspectorPos             _LeftRankPos;
    public InspectorPos             _RightRankPos;
    public int                      _XRankStep;
    public int                      _YRankStep;

    public DRStyle_Image            _RankSilhouette;

    public StaticText.InspectorParams _RankNumber;

    public UI_ImageGroup[]          _ImageGroups;

    public StaticText.InspectorParams[] _Texts;

    public Widget_Post_Rank[]       _RankPostWidgets;
    public string                   _RankPostText;

/// NEW RANK
    public Image_Animated.InspectorParams   _NewRankEffect;
    /// <summary>
    /// The burst spawns this many effects, _NewRankEffectDeltaTime seconds apart, after waiting
    /// _NewRankEffectDelay; _NewRankEffectRange scales the random offset around the rank icon.
    /// </summary>
    public int                              _NewRankEffectCount;
    public float                            _NewRankEffectDeltaTime;
    public int                              _NewRankEffectRange;
    public float                            _NewRankEffectDelay;
    public AudioClip                        _NewRankEffectSound;
    /// <summary>
    /// Counted from the moment the burst is complete, or from UI creation if there is no hidden
    /// icon to burst over.
    /// </summary>
    public float                            _NewRankShowDelay;

/// PLAYER
    public string                       _PlayerSceneName;
    public InspectorRect                _PlayerRotatingRect;

/// BACKPACK
    public Window_Backpack  _BackpackWindow;
    public float            _BackpackWindowDelay;               // Delay after _NewRankShowDelay
    public float            _BackpackSlotOpenDelay;             // Delay after _NewRankShowDelay+_BackpackWindowDelay

    private TextButton          m_buttonProgress = null;
    /// <summary>
    /// Set only on a new rank: the hidden icon of the reached rank. It anchors the burst effects
    /// and is made visible at the reveal.
    /// </summary>
    private Image               m_currentRankIcon = null;
    private Image               m_currentRankSilhouette = null;
    /// <summary>
    /// Big icon of the current rank, sent to the share post widgets.
    /// </summary>
    private dr.ui.Style_Image   m_currentRankIconBig = null;
    private PlayerSceneLoader   m_player = null;
    private Layer               m_layer;
    private Layer               m_playerLayer;
    /// <summary>
    /// Guards CreateUI against running twice, and is what displayed reports.
    /// </summary>
    private bool                m_uiCreated = false;

/// NEW RANK
    private bool                    m_newRankReached = false;
    /// <summary>
    /// Updated every frame; its count is compared with _NewRankEffectCount to stop spawning and to
    /// start the reveal phase.
    /// </summary>
    private List<Image_Animated>    m_newRankEffects = null;
    /// <summary>
    /// Accumulates frame time; each spawned effect consumes one _NewRankEffectDeltaTime from it.
    /// </summary>
    private float                   m_newRankEffectTime = 0;
    private bool                    m_newRankEffectStarted = false;
    /// <summary>
    /// Grows every frame once the reveal phase has begun; compared against _NewRankShowDelay and
    /// then _NewRankShowDelay + _BackpackWindowDelay.
    /// </summary>
    private float                   m_newRankShowDelay = 0;

/// BACKPACK
    private int     m_newBackpackSlotIndex = -1;
    /// <summary>
    /// Ensures the backpack window is opened only once, even though the reveal block runs every
    /// frame.
    /// </summary>
    private bool    m_backpackShown = false;

    public override bool displayed
    {
        get
        {
            return m_uiCreated;
        }
    }

    /// <summary>
    /// Back behaves like the progress button by firing the same screen_progress event; it returns
    /// false when there is no layer.
    /// </summary>
    protected override bool OnBackButton()
    {
        if (m_layer == null)
            return false;

        m_layer.FireEvent(new Event("screen_progress"));
        return true;
    }

    public override void    Init(CreateLayer createLayer, DestroyLayer destroyLayer, object param)
    {
        if (createLayer == null)
            return;

        base.Init(createLayer, destroyLayer, param);
        m_uiCreated = false;
        m_newRankEffectTime = 0;
        m_newRankEffectStarted = false;
        m_newRankShowDelay = 0;
        m_newRankEffects = new List<Image_Animated>();
        // The as cast yields null for anything that is not Params, so such a param leaves
        // m_newRankReached false.
        m_newRankReached = (param as Params) != null && (param as Params).newRank;
        m_newBackpackSlotIndex = -1;
        m_backpackShown = false;
        if (m_newRankReached)
        {
            // Only the first slot whose unlock rank equals the current rank is considered, because
            // the loop breaks whether or not that slot was bought. For example, with slots
            // unlocking at ranks 3, 5, 5 and rank 5, only index 1 is checked; if it is bought, the
            // index stays -1.
            int rank = App.account.mission.rank;
            for (int i=0 ; i<App.globalParams._Backpack.Length ; ++i)
            {
                GlobalParams.BackpackSlot   slot = App.globalParams._Backpack[i];
                if (slot._UnlockRank != rank)
                    continue;
                // If backpack slot is locked
                List<int>   boughtIndices = new List<int>(App.account.backpackBoughtSlotIndices);
                if (!boughtIndices.Contains(i))
                    m_newBackpackSlotIndex = i;
                break;
            }
        }

        // Rank UI goes on Layer0 and the rotatable player on Layer1; if either layer is missing,
        // Init stops and no UI is ever built.
        m_layer = createLayer("rank_screen", Renderer2D.RenderLayer.Layer0);
        m_playerLayer = createLayer("rankPlayer_screen", Renderer2D.RenderLayer.Layer1);
        if (m_layer == null || m_playerLayer == null)
            return;

        // With a player scene, CreateUI waits until ManualUpdate sees the scene loaded; an empty
        // name builds the UI immediately.
        if (_PlayerSceneName.Length > 0)
        {
            m_player = new PlayerSceneLoader();
            m_player.Init(_PlayerSceneName, null, false);
            m_player.EnableManipulating(UI.CalcRect(_PlayerRotatingRect), m_playerLayer);
        }
        else
            CreateUI();
    }

    private void    CreateUI()
    {
        // Returning when m_uiCreated is set keeps the per-frame call in ManualUpdate from
        // duplicating the UI.
        if (m_layer == null || m_uiCreated)
            return;

        m_layer.CreateImage(_Background);
        CreateImageGroups(_ImageGroups, m_layer);
        CreateTexts(_Texts, m_layer);

        m_buttonProgress = m_layer.CreateButton(_ButtonProgress, new Event("screen_progress"));
        // During a new-rank sequence the player cannot leave until the reveal or the backpack
        // window re-enables this button.
        if (m_newRankReached && m_buttonProgress != null)
        {
            m_buttonProgress.visible = false;
            m_buttonProgress.enabled = false;
        }

        // Walks the mission chain from the account's initial mission, advancing to _NextMission
        // for each filled slot.
        dr.Mission currentMission = (App.account.initialParams != null ? App.account.initialParams._Mission : null);
        int mrank = App.account.mission.rank;

        StaticText  rankText = m_layer.CreateText(_RankNumber);
        if (rankText != null)
            rankText.SetText(mrank.ToString());

        // Share button
        if (_ShareButton)
        {
            Widget_RewardButton widget = InstantiateGui<Widget_RewardButton>(_ShareButton);
            if (widget)
                widget.Init(new Event("share_rankScreen"), 0, _ShareButtonPos, UI.screenRect, m_layer);
        }

        // Mission icons
        for (int i=0 ; i<18 ; ++i)
        {
            InspectorPos    pos;

            // There are 18 slots: 0-8 fill the left block and 9-17 the right. For example, i=13
            // gives idx=4, which is column 1 and row 1, so _RightRankPos plus one _XRankStep and
            // one _YRankStep. Cloning keeps the inspector positions unchanged while offsets are
            // added.
            int idx = i;
            if (i < 9)
                pos = _LeftRankPos.Clone();
            else
            {
                pos = _RightRankPos.Clone();
                idx = i - 9;
            }
            pos._X += _XRankStep * (idx % 3);
            pos._Y += _YRankStep * (idx / 3);

            bool        isCurrentRank = false;

            // Active mission
            if (currentMission && i <= mrank - 1)
            {
                // Slots below mrank get their mission's icon, and slot mrank-1 is the current
                // rank. For example, mrank=4 fills slots 0-3, with slot 3 current.
                Image       img = null;
                if (currentMission._RankIcon)
                    img = m_layer.CreateImage(Image.InspectorParams2.Create(currentMission._RankIcon, pos));

                if (i == mrank - 1)
                {
                    isCurrentRank = true;
                    m_currentRankIconBig = currentMission._RankIconBig;
                    // The icon is hidden so that ManualUpdate can reveal it after the burst
                    // effects.
                    if (m_newRankReached && img != null)
                    {
                        m_currentRankIcon = img;
                        img.visible = false;
                    }
                }
                currentMission = currentMission._NextMission;
                // Reached ranks skip the silhouette, except the current rank on a new-rank visit,
                // whose silhouette stays visible until the reveal. Unreached slots, and slots past
                // the end of the mission chain, get silhouettes.
                if (!m_newRankReached || !isCurrentRank)
                    continue;
            }

            // Silhouette
            if (_RankSilhouette)
            {
                Image   img = m_layer.CreateImage(Image.InspectorParams2.Create(_RankSilhouette, pos));
                if (isCurrentRank && img != null)
                    m_currentRankSilhouette = img;
            }
        }

        m_uiCreated = true;
    }

    /// <summary>
    /// Destroys the player scene, then both layers by name, clearing each reference so that a
    /// repeated call does nothing.
    /// </summary>
    public override void    ManualDestroy()
    {
        if (m_player != null)
        {
            m_player.ManualDestroy();
            m_player = null;
        }

        if (m_destroyLayer != null)
        {
            if (m_layer != null)
            {
                m_destroyLayer(m_layer.name);
                m_layer = null;
            }
            if (m_playerLayer != null)
            {
                m_destroyLayer(m_playerLayer.name);
                m_playerLayer = null;
            }
        }

        base.ManualDestroy();
    }

    public override void    OnEvent(Event e)
    {
        switch (e.name)
        {
            case "share_rankScreen":
                // The share screen returns to screen_rank with null params, so the new-rank
                // sequence does not replay on return.
                Screen_PicturePost.Params   pp = new Screen_PicturePost.Params();
                pp.shareType = Screen_PicturePost.Params.ShareType.IOS;
                pp.message = _RankPostText;
                pp.returnScreen = "screen_rank";
                pp.returnScreenParams = null;

                Widget_Post_Rank.Params     rp = new Widget_Post_Rank.Params();
                rp.rankIcon = m_currentRankIconBig;
                rp.rankNumber = App.account.mission.rank;

                foreach (Widget_Post_Rank w in _RankPostWidgets)
                {
                    if (!w)
                        continue;
                    Screen_PicturePost.Params.WidgetParams  wp = new Screen_PicturePost.Params.WidgetParams();
                    wp.widget = w;
                    wp.widgetParam = rp;
                    pp.widgets.Add(wp);
                }

                m_layer.AddEvent(new Event("screen_picturePost", pp));
                break;

            case "continue_backpackWindow":
                // After the backpack window closes, a pending location dialog takes precedence
                // over showing the player. The progress button is re-enabled in either case.
                DestroyCustomWindow();
                if (!ShowLocationUnlockedDialog() && m_player != null)
                    m_player.visible = true;
                if (m_buttonProgress != null)
                {
                    m_buttonProgress.visible = true;
                    m_buttonProgress.enabled = true;
                }
                break;

            case "locationUnlocked_rankScreen":
                DestroyDialog();
                if (m_player != null)
                    m_player.visible = true;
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

        if (m_newRankReached)
        {
            // Frame time in seconds, used both to update the effects and to advance the timers
            // below.
            float cur_time = dri.App.gameDeltaTime;

            // Update animated images
            foreach (Image_Animated ia in m_newRankEffects)
                ia.ManualUpdate(cur_time);

            // Add new rank animated images
            if (m_uiCreated && m_newRankEffects.Count < _NewRankEffectCount)
            {
                m_newRankEffectTime += cur_time;

                // Start with the delay
                if (!m_newRankEffectStarted && m_newRankEffectTime >= _NewRankEffectDelay)
                {
                    // On start the timer is set to one full interval, so the first effect spawns
                    // in the same frame. For example, with a delay of 0.5 and an interval of 0.2,
                    // effects appear at 0.5 s, 0.7 s, 0.9 s and so on.
                    m_newRankEffectTime = _NewRankEffectDeltaTime;
                    m_newRankEffectStarted = true;
                }
                
                if (m_newRankEffectStarted)
                {
                    bool    first = true;
                    // Catches up when one frame spans several intervals; only the first effect of
                    // a frame plays the sound.
                    while (m_newRankEffectTime >= _NewRankEffectDeltaTime && m_newRankEffects.Count < _NewRankEffectCount)
                    {
                        m_newRankEffectTime -= _NewRankEffectDeltaTime;
                        CreateNewRankEffect(first);
                        first = false;
                    }
                }
            }

            // The reveal phase starts once every effect has spawned, or as soon as the UI exists
            // if there is no hidden icon to burst over.
            if (m_newRankEffects.Count >= _NewRankEffectCount || (m_uiCreated && m_currentRankIcon == null))
            {
                // This block runs every frame after the delay. The location dialog still appears
                // once, because ShowLocationUnlockedDialog clears the stored location.
                if (m_newRankShowDelay >= _NewRankShowDelay)
                {
                    // Show new rank
                    if (m_currentRankIcon != null)
                        m_currentRankIcon.visible = true;
                    if (m_currentRankSilhouette != null)
                        m_currentRankSilhouette.visible = false;
                    if (m_newBackpackSlotIndex == -1)
                    {
                        ShowLocationUnlockedDialog();
                        if (m_buttonProgress != null)
                        {
                            m_buttonProgress.visible = true;
                            m_buttonProgress.enabled = true;
                        }
                    }
                    else if (!m_backpackShown && m_newRankShowDelay >= _NewRankShowDelay + _BackpackWindowDelay)
                    {
                        m_backpackShown = true;
                        if (_BackpackWindow)
                        {
                            Window_Backpack bw = InstantiateGui<Window_Backpack>(_BackpackWindow);
                            if (bw)
                            {
                                bw.Init(null, null, m_createLayer, m_destroyLayer);
                                bw.ShowSlotOpening(m_newBackpackSlotIndex, _BackpackSlotOpenDelay);
                                bw.SetShopReturnScreen(DR_Menu.MenuScreen.Rank, null);
                                SetCustomWindow(bw);
                                if (m_player != null)
                                    m_player.visible = false;
                            }
                        }
                    }
                }
                // The delay is added after the checks, so the first check in this phase sees 0.
                m_newRankShowDelay += cur_time;
            }
        }
    }

//--------------------------------------------------------------
///Utils
    private void    CreateNewRankEffect(bool sound)
    {
        // Does nothing without a hidden icon; in that case the effect count stays 0 and
        // ManualUpdate reaches the reveal through its null-icon branch.
        if (m_currentRankIcon == null)
            return;

        Rect    rect = m_currentRankIcon.rect;
        // The offset range follows the effect's height scale, and random x and y offsets move the
        // rect around the icon.
        float   range = _NewRankEffectRange * UI.GetScaleH(_NewRankEffect._Position._Scale);
        rect.x += Rand.Value_2S * range;
        rect.y += Rand.Value_2S * range;

        Image_Animated  ia = m_layer.CreateAnimatedImage(_NewRankEffect, rect);
        m_newRankEffects.Add(ia);

        if (sound)
            UI.PlaySound(_NewRankEffectSound);
    }

    private bool    ShowLocationUnlockedDialog()
    {
        // Returns false when no location is pending or its shop item is not found. Otherwise it
        // shows the dialog and clears the pending location, so later calls return false.
        if (!App.account.lastUnlockedLocation)
            return false;

        ShopItemBase    location = ShopHelpers.GetItem(App.account.lastUnlockedLocation);
        if (!location)
            return false;

        CreateUnlockedLocationDialog(location.title, new Event("locationUnlocked_rankScreen"));
        App.account.ClearLastUnlockedLocation();
        return true;
    }
    
    private void    CreateShareOkDialog(string text1, string text2, Event okEvent)
    {
        // Replaces any open custom window with an OK dialog.
        DestroyCustomWindow();
        CreateOkDialog(text1, text2, okEvent);
    }

}
