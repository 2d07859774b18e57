/*
 * Builds and runs the world map screen, which has two layers: a scrollable map layer holding the
 * level buttons, location lock overlays and reveal effects, and a fixed overlay layer holding the
 * navigation buttons. Init reads the account's level states, the tournament and the shop
 * catalogue, and creates one map button per level. It also compares level states against a saved
 * list of already-revealed level UIDs to queue one-time reveal animations, then saves that list
 * back. ManualUpdate drives the scroller, timers, reveal effects, pending purchases and ads each
 * frame. Static flags set by other code before this screen is built pick which popup Init or
 * ManualUpdate shows next. OnEvent turns button and window events into windows, purchases or
 * screen changes.
 */
using UnityEngine;
using System.Collections.Generic;

using dr;

using InAppProcessor = dr.InAppProcessor;
using Account = dr.Account;
using LevelState = dr.Account.LevelState;
using Opponent = dr.Opponents.Opponent;
using Tournament = dr.Multiplayer.Tournament;

using ui;
using Screen = ui.Screen;
using Event = ui.Event;

/// <summary>
/// Map screen. The static Show* and PromptRateUs methods only set flags. Those flags are read and
/// cleared when the next instance runs Init or ManualUpdate, so they must be set before the screen
/// is built.
/// </summary>
public class Screen_Map : Screen
{
    //
    // LevelEffect
    //
    class LevelEffect
    {
        /// <summary>
        /// Reveal animation for one level. NewLevel makes a hidden level button appear.
        /// LevelComplete replaces a level button with its passed icon. The swap happens when the
        /// animation reaches _LevelEffectActionFrame.
        /// </summary>
        public enum Type
        {
            LevelComplete,
            NewLevel,
        }

        /// <summary>
        /// Moves only forward: Created until the shared effect clock reaches onTime, On while the
        /// animation runs up to the action frame, and Done while it plays out the rest of its
        /// frames.
        /// </summary>
        public enum State
        {
            Created,
            On,
            Done,
        }

        /// <summary>
        /// Animated image drawn over the level rect; it stays hidden until the effect turns On.
        /// </summary>
        public Image_Animated effect;
        /// <summary>
        /// Level button that is hidden or shown at the action frame.
        /// </summary>
        public ui.MapLevel level;
        /// <summary>
        /// Battery count label; for NewLevel effects it stays hidden until the level appears. It
        /// may be null.
        /// </summary>
        public StaticText battaries;
        /// <summary>
        /// Passed icon that a LevelComplete effect shows at the action frame; it may be null.
        /// </summary>
        public Image passedIcon;
        public Type type;
        public State state;
        /// <summary>
        /// Effect clock value, in seconds, at which this effect leaves Created; assigned in Init
        /// after all effects are collected.
        /// </summary>
        public float onTime;
    }

    //
    // Variables
    //
    public TextButton.InspectorParams2 _ButtonHome;
    /// <summary>
    /// Progress button on the overlay layer; pressing it fires "screen_progress".
    /// </summary>
    public TextButton.InspectorParams2 _ButtonProgress;
    public TextButton.InspectorParams2 _ButtonShop;

    /// <summary>
    /// Prefab for the social events button shown on the map when the player has not joined a
    /// tournament.
    /// </summary>
    public Widget_TimerButton _NotJoinedTourtamentTimerButtonWidget;
    public InspectorPos _NotJoinedTourtamentTimerButtonWidgetPos;

    /// <summary>
    /// Prefab for the item indicator. Its blink-charge animation pauses reveal effects and ads
    /// while it plays.
    /// </summary>
    public HasItemIndicator _HasItemIndicator;

    public ResourceTexture _MapTexture;
    /// <summary>
    /// Top and bottom map margins in inspector units, converted to screen pixels through
    /// UI.CalcRect before they are used.
    /// </summary>
    public int _MapTopBorder;
    public int _MapBottomBorder;

    /// <summary>
    /// Prefabs for the windows this screen opens: level details, location unlock and the bank-only
    /// shop.
    /// </summary>
    public Window_Level _LevelWindow;
    public Window_Location _LocationWindow;
    public Screen_Shop _ShopScreen;

    /// <summary>
    /// Status badges drawn on level buttons for the New, Completed and Dead states.
    /// </summary>
    public Image.InspectorParams2 _LevelNewIcon;
    public Image.InspectorParams2 _LevelCompleteIcon;
    public Image.InspectorParams2 _LevelDeathIcon;

    /// <summary>
    /// Cup images for survival levels; GetCupNumber returns 0 for bronze, 1 for silver and 2 for
    /// gold.
    /// </summary>
    public DRStyle_Image _BronzeCupImage;
    public DRStyle_Image _SilverCupImage;
    public DRStyle_Image _GoldCupImage;
    public InspectorPos _CupImagePos;

    /// <summary>
    /// Passed icon drawn over CompletedClosed levels; its half width and half height also shift the
    /// camera target for reveal effects.
    /// </summary>
    public Image.InspectorParams2 _LevelPassedIcon;
    /// <summary>
    /// Survival ranking badges for places 1, 2 and 3, plus one shared badge for any place below 3.
    /// </summary>
    public Image.InspectorParams2 _LevelMultiplayerPlace1Icon;
    public Image.InspectorParams2 _LevelMultiplayerPlace2Icon;
    public Image.InspectorParams2 _LevelMultiplayerPlace3Icon;
    public Image.InspectorParams2 _LevelMultiplayerPlaceBelow3Icon;

    /// <summary>
    /// Timer styles used for daily challenge or special level cooldowns, and for tournament time
    /// left.
    /// </summary>
    public TimeControl.InspectorParams _LevelTimer;
    public TimeControl.InspectorParams _TournamentTimer;

    /// <summary>
    /// Text template for the battery count. Its order and text are overwritten for each battery
    /// level before the label is created.
    /// </summary>
    public StaticText.InspectorParams _BatteryCount;

    public Image_Animated.InspectorParams _LevelEffect;
    /// <summary>
    /// Animation frame at which a reveal effect swaps the level's visibility.
    /// </summary>
    public int _LevelEffectActionFrame;
    /// <summary>
    /// Seconds between the starts of effects of the same type.
    /// </summary>
    public float _LevelEffectSequenceDeltaTime;
    /// <summary>
    /// Extra delay added once before the first NewLevel effect when any LevelComplete effects play
    /// first.
    /// </summary>
    public float _LevelEffectCompleteDeltaTime;
    public AudioClip _LevelEffectSound;

    /// <summary>
    /// Two looping highlight animations stacked on levels that are ready to play.
    /// </summary>
    public Image_Animated.InspectorParams _LevelLightingEffect;
    public Image_Animated.InspectorParams _LevelLightingEffect2;

    /// <summary>
    /// Timer button for an offer that was already shown, plus the reward-video button, each with
    /// its position.
    /// </summary>
    public Widget_TimerButton    _SpecialOfferButtonWidget;
    public InspectorPos          _SpecialOfferButtonPos;
    public Widget_WatchForRewardButton _WatchForRewardButtonWidget;
    public InspectorPos          _WatchForRewardButtonPos;
    public Window_SpecialOffer   _SpecialOfferWindow;
    public Window_CloudSync      _CloudSyncWindow;

    /// <summary>
    /// Decorative images and texts created on the overlay layer.
    /// </summary>
    public UI_ImageGroup[] _ImageGroups;
    public StaticText.InspectorParams[] _Texts;

    /// <summary>
    /// Widgets created in Init and updated every frame; currently only the tournament events
    /// button.
    /// </summary>
    private List<Widget> m_widgets = new List<Widget>();

    private HasItemIndicator m_hasItemIndicator;
    private Layer m_layer;
    private Layer m_mapLayer;
    /// <summary>
    /// Scroller that moves the map layer. Its position is saved as a fraction of the scrollable
    /// rect in ManualDestroy and restored in Init.
    /// </summary>
    private LayerScroller m_mapLayerScroller;
    /// <summary>
    /// Non-null while the bank shop is open. While it is open, ManualUpdate updates only the shop,
    /// and unknown events are forwarded to it.
    /// </summary>
    private Screen m_shopScreen;
    /// <summary>
    /// Location whose unlock window reopens when the shop closes; it is cleared after use.
    /// </summary>
    private dr.ShopItemBase m_locationToUnlock;
    /// <summary>
    /// Unpurchased all-locations bundle, passed to each location unlock window as the alternative
    /// purchase; null once any single location is owned.
    /// </summary>
    private dr.ShopItemBase m_locationUnlockAll;
    /// <summary>
    /// Handles store transactions. It is polled every frame while a purchase is pending, and
    /// otherwise only when nothing is on screen.
    /// </summary>
    private dr.InAppProcessor m_inAppProcessor;

    /// <summary>
    /// Reveal effects queued in Init, in the order their levels were iterated.
    /// </summary>
    private List<LevelEffect> m_levelEffects;
    /// <summary>
    /// Effect clock, in seconds, compared against each effect's onTime.
    /// </summary>
    private float m_levelEffectTime;

    /// <summary>
    /// Highlight animations, advanced with the game delta time each frame.
    /// </summary>
    private List<Image_Animated> m_animations;
    /// <summary>
    /// Level buttons that carry timers or highlights and need a ManualUpdate each frame.
    /// </summary>
    private List<ui.MapLevel> m_animatedLevels;

    /// <summary>
    /// Offer that the timer button represents. The button is destroyed when the account's current
    /// offer differs from it.
    /// </summary>
    private SpecialOfferShopItem m_offer;
    private Widget_TimerButton m_specialOfferButton;
    private Widget_WatchForRewardButton m_watchForRewardButton;

    /// <summary>
    /// Daily challenge completion as seen in Init. If it changes later, the map is rebuilt so the
    /// level's timer or highlight matches.
    /// </summary>
    private bool m_dailyChallengeComplete;
    /// <summary>
    /// True while reveal effects are running. It holds back ads and idle transaction processing.
    /// </summary>
    private bool m_onEffect;

    /// <summary>
    /// Purchase wait state; it is reset to None whenever the wait window is destroyed.
    /// </summary>
    private WaitFor m_waitFor;
    enum WaitFor
    {
        None,
        Purchase,
    }

    /// <summary>
    /// Pending request to open the buy-or-upgrade window on the next Init.
    /// </summary>
    static bool m_showBuyOrUpgrade;

    //
    // Public methods
    //
    static ShowBuyOrDieWindowParams m_showBuyOrDieParams = null;
    /// <summary>
    /// Stores items for a buy-or-die window. Init opens it if nothing earlier in its popup chain
    /// takes priority, and clears it when shown. A second call before that replaces the first pair.
    /// </summary>
    public static void ShowBuyOrDieWindow(dr.ShopItemBase weapon, dr.ShopItemBase suit)
    {
        m_showBuyOrDieParams = new ShowBuyOrDieWindowParams();
        m_showBuyOrDieParams.weapon = weapon;
        m_showBuyOrDieParams.suit = suit;
    }

    public class ShowBuyOrDieWindowParams
    {
        public dr.ShopItemBase weapon;
        public dr.ShopItemBase suit;
    }

    /// <summary>
    /// Queues the buy-or-upgrade window for the next map Init.
    /// </summary>
    public static void ShowBuyOrUpgradeWindow()
    {
        m_showBuyOrUpgrade = true;
    }

    static bool m_showOfferWindow;
    /// <summary>
    /// Queues a chance of a random special offer on the next Init. The flag is cleared in that Init
    /// even if another popup wins or no offer is shown.
    /// </summary>
    public static void ShowOfferWindow()
    {
        m_showOfferWindow = true;
    }

    /// <summary>
    /// Counts offer requests that passed the no-ads and rank checks; only every fourth one,
    /// starting with the first, opens an offer.
    /// </summary>
    static int m_offerWindowCounter;

    static bool m_promptRateUs;
    /// <summary>
    /// Queues the rate-us window, shown on the next Init only if the account allows prompting and
    /// the internet is reachable.
    /// </summary>
    public static void PromptRateUs()
    {
        m_promptRateUs = true;
    }

    static bool m_showBlinkCharging;
    static int m_oldBlinkEnergy;
    /// <summary>
    /// Records the energy level to animate from, keeping the lowest value across repeated calls
    /// until the animation is shown. For example, calls with 5 and then 3 keep 3, and calls with 3
    /// and then 5 also keep 3.
    /// </summary>
    public static void ShowBlinkCharging(int oldEnergy)
    {
        if (!m_showBlinkCharging)
        {
            m_oldBlinkEnergy = oldEnergy;
        }
        else if (oldEnergy < m_oldBlinkEnergy)
        {
            m_oldBlinkEnergy = oldEnergy;
        }
        m_showBlinkCharging = true;
    }

    /// <summary>
    /// True while the item indicator plays its blink-charge animation; false when no indicator
    /// exists.
    /// </summary>
    bool onBlinkCharging
    {
        get { return m_hasItemIndicator != null && m_hasItemIndicator.onBlinkCharging; }
    }

    //
    // Overridden methods
    //
    protected override bool OnBackButton()
    {
        if (m_layer == null)
        {
            return false;
        }

        m_layer.FireEvent(new Event("screen_main"));
        return true;
    }

    /// <summary>
    /// Builds the whole screen. It returns early without a layer factory or when either layer
    /// cannot be created, leaving the screen empty. Level buttons raise "level_&lt;index&gt;"
    /// events carrying their LevelDesc.
    /// </summary>
    public override void Init(CreateLayer createLayer, DestroyLayer destroyLayer, System.Object param)
    {
        if (createLayer == null) return;

		base.Init(createLayer, destroyLayer, param);




        // Effect and animation lists are created before the layer checks, so ManualUpdate can walk
        // them even after an early return.
        m_levelEffects = new List<LevelEffect>();
        m_animations = new List<Image_Animated>();
        m_animatedLevels = new List<ui.MapLevel>();
        m_levelEffectTime = 0.0f;

        m_waitFor = WaitFor.None;

        // The map layer renders on Layer0 under the overlay layer on Layer1.
        m_mapLayer = createLayer("map_screen_map", Renderer2D.RenderLayer.Layer0);
        m_layer = createLayer("map_screen", Renderer2D.RenderLayer.Layer1);

        if(m_mapLayer == null || m_layer == null) return;

        var account = App.account;

        // Daily challenge and special level state are refreshed before level icons, highlights and
        // timers are chosen from them.
        account.DailyChallenge_Update();
        m_dailyChallengeComplete = account.isDailyChallengeComplete;

        account.SpecialLevel_Update();

        //
        // Init params
        //
        int mapTopBorder = (int)UI.CalcRect(new Rect(0, _MapTopBorder, 0, 0), HAlign.Left, VAlign.Top).y;
        int mapBottomBorder = (int)UI.CalcRect(new Rect(0, _MapBottomBorder, 0, 0), HAlign.Left, VAlign.Top).y;

        Rect screenMapRect = new Rect(0.0f, mapTopBorder, UI.screenWidth, UI.screenHeight - mapTopBorder - mapBottomBorder);
        // Falls back to a 1024 by 1024 rect when no map texture is set. The y position and height
        // below are then fixed to -276 and 1300 whatever the texture size.
        Rect mapRect = new Rect(0, 0, _MapTexture ? _MapTexture.width : 1024, _MapTexture ? _MapTexture.height : 1024);

		//Fixed map location and size in the screen map
		mapRect.y = -276;
		mapRect.height = 1300;

		//Fix the map in mesh
		float scale = UI.smallScreen ? 1.2f : 1.0f;
		m_mapLayer.SetScale(scale);

        if(_MapTexture)
        {
            var inspectorParams = new Image.InspectorParams();
            inspectorParams.texture = _MapTexture;
            inspectorParams.rect.rect = mapRect;
            inspectorParams.rect._Scale = SizeScale.Max;
            inspectorParams.uv = new Rect(0.0f, 0.0f, _MapTexture.width, _MapTexture.height);
            inspectorParams._Order = 0;
            var image = m_mapLayer.CreateImage(inspectorParams);
            if(image != null)
            {
                // With a texture, the map rect becomes the image's scaled rect, which sets the
                // scroll bounds.
                mapRect = image.rect;
            }
        }

        CreateImageGroups(_ImageGroups, m_layer);
        CreateTexts(_Texts, m_layer);

        m_layer.CreateButton(_ButtonHome, new Event("screen_main"));
        m_layer.CreateButton(_ButtonProgress, new Event("screen_progress"));
        m_layer.CreateButton(_ButtonShop, new Event("screen_shop"));

        // Working copy of the saved list of revealed level UIDs. It is edited while levels are
        // built and written back after the loop.
        var levels = new List<dr.UID>(account.settings.map.levels.Length);
        levels.AddRange(account.settings.map.levels);
        var levelStates = new List<LevelState>(account.levels);
        // The current special level and an active tournament level are not in account.levels, so
        // they are appended as Played entries to get buttons too.
        if(account.currentSpecialLevel)
        {
            var levelState = new LevelState(LevelState.State.Played, account.currentSpecialLevel, 0);
            levelStates.Add(levelState);
        }

        var tournament = Multiplayer.GetCurrentTournament();
        if (tournament && tournament.joined)
        {
            // A joined tournament's level shows on the map until its final prize exists.
            if (tournament.level && !tournament.finalPrize)
            {
                var levelState = new LevelState(LevelState.State.Played, tournament.level, 0);
                levelStates.Add(levelState);
            }
        }
        else
        {
            // Without a joined tournament, ranked players get a button to the social events tab.
            // It shows only when the social login is not connected or when a tournament exists,
            // and it hides its timer when no tournament exists.
            if (account.mission.rank > 0)
            {
                if (!dr.Facebook.connected || tournament)
                {
                    Screen_Social.Params sp                      = new Screen_Social.Params();
                    sp.showTab                                   = Screen_Social.Tab.Events;
                    Widget_TimerButton tournamentTimerButtonWidget = InstantiateGui<Widget_TimerButton>(_NotJoinedTourtamentTimerButtonWidget);
                    if (tournamentTimerButtonWidget)
                    {
                        tournamentTimerButtonWidget.Init(tournament ? tournament.timeLeft : new System.TimeSpan(),
                                                         new Event("screen_social", sp),
                                                         _NotJoinedTourtamentTimerButtonWidgetPos,
                                                         UI.screenRect,
                                                         m_mapLayer);
                        if (!tournament)
                        {
                            tournamentTimerButtonWidget.HideTimer();
                        }
                        m_widgets.Add(tournamentTimerButtonWidget);
                    }
                }
            }
        }

        // One button per level state. The index i sets the draw order (500 + i), the passed icon
        // order (10 + i) and the event name "level_" + i.
        for(int i = 0; i < levelStates.Count; i++)
        {
            var levelState = levelStates[i];
            var levelDesc = levelState.level.GetComponent<LevelDesc>();
            // States whose level prefab has no LevelDesc get no button.
            if (!levelDesc)
            {
                continue;
            }
            var p_level = dr.LevelProgressHelper.GetProgress(levelDesc);
            var levelParams = new ui.MapLevel.InspectorParams();
            levelParams.style = levelDesc._Icon;
            levelParams.pos._X = Mathf.RoundToInt(levelDesc._MapX);
            levelParams.pos._Y = Mathf.RoundToInt(levelDesc._MapY);
            levelParams.pos._HAlign = HAlign.Left_C;
            levelParams.pos._VAlign = VAlign.Top_B;
            levelParams.pos._Scale = SizeScale.Max;
            // Buttons draw above location overlays, whose orders start at 100 per location.
            levelParams.pos._Order = 500 + i;
            levelParams.sound = App.globalParams._GUI._ButtonSound;

            levelParams.timer = null;

            Image passedIcon = null;
            switch(levelState.state)
            {
            case LevelState.State.New:
                levelParams.icon = _LevelNewIcon;
                break;
            // Survival levels get no death badge or completion badge.
            case LevelState.State.Dead:
                if(!dr.LevelProgressHelper.IsSurvival(dr.LevelProgressHelper.GetProgress(levelDesc)))
                {
                    levelParams.icon = _LevelDeathIcon;
                }
                break;
            case LevelState.State.Completed:
                if(!p_level || !dr.LevelProgressHelper.IsSurvival(p_level))
                {
                    levelParams.icon = _LevelCompleteIcon;
                }
                break;
            // CompletedClosed draws the passed icon at the level rect. A level not in the revealed
            // list skips the button entirely and shows only the icon; one still in the list gets a
            // button that a LevelComplete effect will hide.
            case LevelState.State.CompletedClosed:
                if(levelParams.style)
                {
                    var rect = UI.CalcRect(new Rect(levelParams.pos._X, levelParams.pos._Y, levelParams.style._Width, levelParams.style._Height), levelParams.pos._HAlign, levelParams.pos._VAlign, levelParams.pos._Scale);
                    _LevelPassedIcon._Position._Order = 10 + i;       // set ordering
                    passedIcon = m_mapLayer.CreateImage(_LevelPassedIcon, rect);
                    if(!levels.Contains(levelDesc.prefabUID)) continue;
                }
                break;
            }

            // Battery levels drop their badge and switch to the inactive icon style when the
            // account has zero batteries.
            if(dr.LevelProgressHelper.IsBattery(p_level))
            {
                levelParams.icon = null;
                if (account.batteries == 0)
                {
                    levelParams.style = levelDesc._IconInactive;
                }
            }

            // An open daily challenge gets the highlight. A finished one shows as inactive with a
            // cooldown timer style, and its countdown is set after the button exists.
            if(dr.LevelProgressHelper.IsDailyChallenge(p_level))
            {
                levelParams.icon = null;
                if(!m_dailyChallengeComplete)
                {
                    CreateLevelHighlight(levelParams);
                }
                else
                {
                    levelParams.style = levelDesc._IconInactive;
                    levelParams.timer = _LevelTimer;
                }
            }
            else if (dr.LevelProgressHelper.IsTournament(p_level) && tournament)
            {
                // Tournament levels show a timer while the tournament runs or while results are
                // awaited.
                if (tournament.alive || tournament.waitResults)
                {
                    levelParams.timer = _TournamentTimer;
                }
            }

            // Special levels override the earlier choices: highlighted when ready, otherwise
            // inactive with a timer, and disabled below.
            if (levelDesc.special)
            {
                levelParams.icon = null;
                if(account.isSpecialLevelReady)
                {
                    CreateLevelHighlight(levelParams);
                }
                else
                {
                    levelParams.style = levelDesc._IconInactive;
                    levelParams.timer = _LevelTimer;
                }
            }

            // Survival levels with a recorded score, where -1 or lower means none, get a ranking
            // badge from GetPlayerPlace and a cup icon from GetCupNumber.
            if (dr.LevelProgressHelper.IsSurvival(p_level))
            {
                // get score
                var score = App.scores.GetLevelScore(levelDesc._LevelID);
                if (score >= 0)
                {
                    // get place
                    var place = GetPlayerPlace(levelDesc._LevelID, score);

                    // A place of -1, meaning no opponent scores, leaves the ranking badge unset.
                    switch(place)
                    {
                    case 1:
                        levelParams.multiplayerIcon = _LevelMultiplayerPlace1Icon;
                        break;
                    case 2:
                        levelParams.multiplayerIcon = _LevelMultiplayerPlace2Icon;
                        break;
                    case 3:
                        levelParams.multiplayerIcon = _LevelMultiplayerPlace3Icon;
                        break;
                    default:
                        if (place > 3)
                        {
                            levelParams.multiplayerIcon = _LevelMultiplayerPlaceBelow3Icon;
                        }
                        break;
                    }

                    if (place != -1)
                    {
                        levelParams.icon = null;
                    }

                    // cup
                    var cup = dr.LevelProgressHelper.GetCupNumber(p_level, score);
                    // The cup icon replaces any earlier badge. A cup number other than 0, 1 or 2
                    // leaves the new icon with no image.
                    levelParams.icon = new ui.Image.InspectorParams2();
                    levelParams.icon._Position = _CupImagePos;
                    switch(cup)
                    {
                    case 0:
                        levelParams.icon._Image = _BronzeCupImage;
                        break;
                    case 1:
                        levelParams.icon._Image = _SilverCupImage;
                        break;
                    case 2:
                        levelParams.icon._Image = _GoldCupImage;
                        break;
                    }
                }
            }

            // A failed button creation skips every later step for this level, including its reveal
            // effect and the revealed-list update.
            var level = m_mapLayer.CreateMapLevel(levelParams, new Event("level_" + i, levelDesc));
            if(level == null) continue;

            StaticText battaries = null;
            if(dr.LevelProgressHelper.IsBattery(p_level))
            {
                // The battery count draws one order above its button, inside the button rect.
                _BatteryCount._Pos._Order = levelParams.pos._Order + 1;
                _BatteryCount._Text = account.batteries.ToString();
                battaries = m_mapLayer.CreateText(_BatteryCount, level.rect);
            }

            // The daily challenge level is always updated each frame, and it gets a countdown to
            // the next daily bonus once completed.
            if(dr.LevelProgressHelper.IsDailyChallenge(p_level))
            {
                m_animatedLevels.Add(level);
                if(m_dailyChallengeComplete)
                {
                    level.SetTimer(account.nextDailyBonusTimeLeft);
                }
            }
            else if(tournament && dr.LevelProgressHelper.IsTournament(p_level))
            {
                if (tournament.alive)
                {
                    level.SetTimer(tournament.timeLeft);
                    m_animatedLevels.Add(level);
                }
                else if (tournament.waitResults)
                {
                    level.SetTimer(tournament.resultsTimeLeft);
                    m_animatedLevels.Add(level);
                }
            }

            if(levelDesc.special)
            {
                m_animatedLevels.Add(level);
                // An unready special level counts down to availability and ignores taps.
                if (!account.isSpecialLevelReady)
                {
                    level.SetTimer(account.nextSpecialLevelTimeLeft);
                    level.enabled = false;
                }
            }

            // The revealed list decides one-time effects. A New level missing from it fades in and
            // is added to it; a CompletedClosed level present in it fades out and is removed. A
            // level without a style, or whose effect image fails, is left out of the list change.
            switch(levelState.state)
            {
            case LevelState.State.New:
                if(!levels.Contains(levelDesc.prefabUID) && levelParams.style)
                {
                    var levelEffect = new LevelEffect();
                    levelEffect.type = LevelEffect.Type.NewLevel;
                    levelEffect.level = level;
                    // The button starts hidden and becomes visible at the effect's action frame.
                    level.visible = false;
                    var rect = UI.CalcRect(new Rect(levelParams.pos._X, levelParams.pos._Y, levelParams.style._Width, levelParams.style._Height), levelParams.pos._HAlign, levelParams.pos._VAlign, levelParams.pos._Scale);
                    levelEffect.effect = m_mapLayer.CreateAnimatedImage(_LevelEffect, rect);
                    if(levelEffect.effect == null) break;
                    levelEffect.effect.visible = false;
                    levelEffect.battaries = battaries;
                    if(levelEffect.battaries != null)
                    {
                        levelEffect.battaries.visible = false;
                    }
                    m_levelEffects.Add(levelEffect);
                    levels.Add(levelDesc.prefabUID);
                }
                break;
            case LevelState.State.CompletedClosed:
                if(levels.Contains(levelDesc.prefabUID) && levelParams.style)
                {
                    var levelEffect = new LevelEffect();
                    levelEffect.type = LevelEffect.Type.LevelComplete;
                    levelEffect.level = level;
                    levelEffect.passedIcon = passedIcon;
                    if(levelEffect.passedIcon != null)
                    {
                        levelEffect.passedIcon.visible = false;
                    }
                    var rect = UI.CalcRect(new Rect(levelParams.pos._X, levelParams.pos._Y, levelParams.style._Width, levelParams.style._Height), levelParams.pos._HAlign, levelParams.pos._VAlign, levelParams.pos._Scale);
                    levelEffect.effect = m_mapLayer.CreateAnimatedImage(_LevelEffect, rect);
                    if(levelEffect.effect == null) break;
                    levelEffect.effect.visible = false;
                    m_levelEffects.Add(levelEffect);
                    levels.Remove(levelDesc.prefabUID);
                }
                break;
            }

            // New levels are shown but cannot be tapped.
            if(levelState.state == LevelState.State.New)
            {
                level.enabled = false;
            }
        }

        // Saving the edited list right away keeps each reveal effect from replaying on the next
        // visit.
        var settings = account.settings;
        settings.map.levels = levels.ToArray();
        account.settings = settings;
        account.SaveSettings();

        // Dialogs from transaction processing raise "closeInAppProcessorDialog_MapScreen".
        m_inAppProcessor = new dr.InAppProcessor();
        m_inAppProcessor.Init(CreateOkDialog, "closeInAppProcessorDialog_MapScreen");

        if(App.globalParams._ShopItems != null)
        {
            // search locationBundleItem
            bool unlockAll = false;
            // Looks for a location bundle: an in-app item with at least 2 entries in which all
            // non-empty entries are locations, at least 3 of them. The first match ends the
            // search; if it was bought, no lock overlays are drawn.
            foreach(var shopItem in App.globalParams._ShopItems)
            {
                if(!shopItem || !shopItem.inApp || shopItem.itemCount < 2)
                {
                    continue;
                }
                int locationItemCount = 0;
                bool allLocations = true;
                for(int i = 0; i < shopItem.itemCount; i++)
                {
                    var itemUID = shopItem.GetItemUID(i);
                    if(!itemUID) continue;
                    if(ShopHelpers.GetType(itemUID) != ShopHelpers.ItemType.Location)
                    {
                        allLocations = false;
                        break;
                    }
                    locationItemCount++;
                }
                if(locationItemCount < 3 || !allLocations)
                {
                    continue;
                }
                unlockAll = account.IsProductPurchased(shopItem.inApp_productID);
                if(!unlockAll)
                {
                    m_locationUnlockAll = shopItem;
                }
                break;
            }

        // For each single-item in-app location not yet owned, draws the map image, lock, two rank
        // texts, title and an unlock button. Item n uses orders from 100 * n to 100 * n + 3, for
        // example 200 to 203 for the second one.
        if(!unlockAll)
        {
            // show locations
            int n = 1;
            foreach(var shopItem in App.globalParams._ShopItems)
            {
                if(!shopItem || !shopItem.inApp || !ShopHelpers.IsSingleItem(shopItem)) continue;
                var location = ShopHelpers.GetLocation(shopItem.GetItemUID(0));
                if(!location) continue;
                if(account.HasLocation(location.prefabUID))
                {
                    // Owning any single location clears the bundle alternative passed to unlock
                    // buttons created after this point.
                    m_locationUnlockAll = null;
                    continue;
                }
                var unlockLocation = location as Location;
                int order = 100 * n;
                unlockLocation._MapImage._Position._Order = order;
                m_mapLayer.CreateImage(unlockLocation._MapImage);
                unlockLocation._MapLock._Position._Order = order + 1;
                m_mapLayer.CreateImage(unlockLocation._MapLock);
                unlockLocation._MapUnlockRank._Pos._Order = order + 1;
                m_mapLayer.CreateText(unlockLocation._MapUnlockRank);
                unlockLocation._MapUnlockRank2._Pos._Order = order + 1;
                m_mapLayer.CreateText(unlockLocation._MapUnlockRank2);
                unlockLocation._MapTitle._Pos._Order = order + 2;
                m_mapLayer.CreateText(unlockLocation._MapTitle);
                unlockLocation._MapUnlockButton._Position._Order = order + 3;
                m_mapLayer.CreateButton(unlockLocation._MapUnlockButton, new Event("show_location_unlock_window", new Window_Location.Params(shopItem, m_locationUnlockAll)));
                n++;
            }
        }
        }

        m_mapLayerScroller = new LayerScroller();
        var scrollerRect = screenMapRect;

		//Fix the map scroller with scale mesh on ipad
		scrollerRect.x /= scale;
		scrollerRect.y /= scale;
		scrollerRect.width /= scale;
		scrollerRect.height /= scale;
		m_mapLayerScroller.Init(mapRect, scrollerRect, 0.4f, m_mapLayer);
        // Without saved data, the start offset is the visible height minus the map height.
        int scrollX = 0, scrollY = (int)(screenMapRect.height - mapRect.height);

		// Restores the saved position. Fractions of the scrollable rect keep it valid if that
		// rect's size changes, for example 0.25 of a 1200 wide rect gives 300.
		if(account.settings.map.hasData)
		{
			var r = m_mapLayerScroller.scrollableRect;
            scrollX = Mathf.FloorToInt(App.account.settings.map.x * r.width);
			scrollY = Mathf.FloorToInt(App.account.settings.map.y * r.height);
		}

        // Reveal effects override the saved position. The camera centers on the bounding box of
        // all effect levels, shifted by half the passed icon size. For example, level rects
        // spanning x 100 to 360 give x 230; with a 64 wide icon this becomes 198, and scrollX is
        // 198 * scale minus half the view width.
        if(m_levelEffects.Count > 0)
        {
            m_onEffect = true;
            float svx = float.MaxValue, mvx = float.MinValue;
            float svy = float.MaxValue, mvy = float.MinValue;
            int levelCount = 0, passedCount = 0;
            foreach(var levelEffect in m_levelEffects)
            {
                switch(levelEffect.type)
                {
                case LevelEffect.Type.NewLevel:      ++levelCount; break;
                case LevelEffect.Type.LevelComplete: ++passedCount; break;
                }
                svx = Mathf.Min(levelEffect.level.rect.xMin, svx);
                mvx = Mathf.Max(levelEffect.level.rect.xMax, mvx);
                svy = Mathf.Min(levelEffect.level.rect.yMin, svy);
                mvy = Mathf.Max(levelEffect.level.rect.yMax, mvy);
            }

            float x = (mvx + svx) * 0.5f, y = (mvy + svy) * 0.5f;
            if(_LevelPassedIcon._Image)
            {
                x -= _LevelPassedIcon._Image._Width * 0.5f;
                y -= _LevelPassedIcon._Image._Height * 0.5f;
            }
            scrollX = Mathf.RoundToInt(x * scale - screenMapRect.width / 2);
            scrollY = Mathf.RoundToInt(y * scale - screenMapRect.height / 2);

            // LevelComplete effects start at 0.8 seconds and are spaced by the sequence delta.
            // NewLevel effects follow after all of them plus the complete delta. For example, with
            // 2 completes, a 0.3 second delta and a 0.5 second complete delta, completes start at
            // 0.8 and 1.1 and new levels at 1.9 and 2.2.
            float onTimeDelta = 0.8f;
            float onTime = onTimeDelta + passedCount * _LevelEffectSequenceDeltaTime;
            if(passedCount > 0)
            {
                onTime += _LevelEffectCompleteDeltaTime;
            }
            float onTimePassed = onTimeDelta;
            foreach(var levelEffect in m_levelEffects)
            {
                switch(levelEffect.type)
                {
                case LevelEffect.Type.NewLevel:
                    levelEffect.onTime = onTime;
                    onTime += _LevelEffectSequenceDeltaTime;
                    break;
                case LevelEffect.Type.LevelComplete:
                    levelEffect.onTime = onTimePassed;
                    onTimePassed += _LevelEffectSequenceDeltaTime;
                    break;
                }
            }
        }

        m_mapLayerScroller.SetXY(scrollX, scrollY);

        // The indicator is parented under this screen and attached to the overlay layer.
        if(_HasItemIndicator)
        {
            m_hasItemIndicator = InstantiateGui<HasItemIndicator>(_HasItemIndicator);
            if(m_hasItemIndicator)
            {
                m_hasItemIndicator.Init(m_layer);
                m_hasItemIndicator.transform.parent = transform;
            }
        }

        if (m_promptRateUs)
        {
            // The rate-us flag is cleared even when the window is not shown.
            m_promptRateUs = false;
            if (account.promptRateUs && App.hasInternetConnection)
            {
                CreateRateUsWindow();
            }
        }

        // Only one popup opens per Init, in priority order: tap-to-turn info, an unseen current
        // special offer, buy-or-die, buy-or-upgrade, then a random offer. Lower pending flags,
        // except the offer flag, wait for a later Init.
        if(!customWindowPresent)
        {
            if (CheckedCreateTapToTurnInfoWindow())
            {
                // show tap to turn info window
            }
            else if (App.account.currentOffer is SpecialOfferShopItem && !App.account.currentOfferShown)
            {
                // Starts the offer's timer and marks it shown, so later visits show the timer
                // button instead of the window.
                App.account.StartCurrentOfferTimer();
                App.account.SetCurrentOfferShown();

                CreateSpecialOfferWindow(App.account.currentOffer as SpecialOfferShopItem);
            }
            else if (m_showBuyOrDieParams != null)
            {
                CreateBuyOrDieWindow(m_showBuyOrDieParams.weapon, m_showBuyOrDieParams.suit);
                m_showBuyOrDieParams = null;
            }
            else if (m_showBuyOrUpgrade)
            {
                CreateBuyOrUpgradeWindow();
                m_showBuyOrUpgrade = false;
            }
            else if (m_showOfferWindow)
            {
                // A random offer is drawn only without the no-ads item, at mission rank 1 or
                // above, and on every fourth such request. It is picked from visible, unpurchased
                // special offers; with none available, nothing opens.
                if (!App.account.HasNoAdsItem())
                {
                    if (account.mission.rank >= 1)
                    {
                        if (m_offerWindowCounter%4 == 0)
                        {
                            var offers = new List<SpecialOfferShopItem>();
                            foreach (var shopItem in App.globalParams._ShopItems)
                            {
                                var offer = shopItem as SpecialOfferShopItem;
                                if (offer && !offer.hidden && !App.account.IsProductPurchased(offer.inApp_productID))
                                {
                                    offers.Add(offer);
                                }
                            }
                            if (offers.Count > 0)
                            {
                                var offer = offers[dr.Rand.Random(offers.Count)];
                                CreateSpecialOfferWindow(offer);
                            }
                        }
                        m_offerWindowCounter++;
                    }

                }
            }
        }

        m_showOfferWindow = false;

        // An offer that was already shown gets a timer button that reopens it through
        // "specialOffer_mapScreen".
        if(_SpecialOfferButtonWidget && App.account.currentOffer is SpecialOfferShopItem && App.account.currentOfferShown)
        {
            m_offer = App.account.currentOffer as SpecialOfferShopItem;
            m_specialOfferButton = InstantiateGui<Widget_TimerButton>(_SpecialOfferButtonWidget);
            if(m_specialOfferButton)
            {
                m_specialOfferButton.Init(App.account.currentOfferTime, new Event("specialOffer_mapScreen", m_offer), _SpecialOfferButtonPos, UI.screenRect, m_layer);
            }
        }

        CheckedCreateWatchForRewardButton();
    }

    /// <summary>
    /// Closes windows and the shop, stores the scroll position as fractions of the scrollable rect,
    /// with 0 for an empty axis, then destroys both layers by name before the base cleanup.
    /// </summary>
    public override void ManualDestroy()
    {
        DestroyCustomWindow();
        DestroyDialog();
        DestroyShopScreen();

        if(m_mapLayerScroller != null)
        {
            var account = App.account;
            int sx, sy;
            m_mapLayerScroller.GetXY(out sx, out sy);
            var r = m_mapLayerScroller.scrollableRect;

            var settings = account.settings;
            settings.map.hasData = true;
            settings.map.x = r.width > 0 ? sx / r.width : 0.0f;
            settings.map.y = r.height > 0 ? sy / r.height : 0.0f;
            account.settings = settings;
        }

        // destroy layers
        if(m_destroyLayer != null)
        {
            if(m_layer != null)
            {
                m_destroyLayer(m_layer.name);
                m_layer = null;
            }
            if(m_mapLayer != null)
            {
                m_destroyLayer(m_mapLayer.name);
                m_mapLayer = null;
            }
        }

        base.ManualDestroy();
    }

    public override void OnEvent(Event e)
    {
        switch(e.name)
        {
        // The unlock button's params carry the single location and the bundle alternative shown in
        // the window.
        case "show_location_unlock_window":
            DestroyCustomWindow();
            {
                if(e.param is Window_Location.Params)
                {
                    var param = e.param as Window_Location.Params;
                    CreateLocationWindow(param.location, param.locationAlternative);
                }
            }
            break;

        // Starts a store purchase. If in-app purchase is unavailable, a dialog explains this. If
        // BuyProduct returns false, nothing more happens. Otherwise a wait window stays up until
        // ManualUpdate sees the transaction or times out.
        case "purchaseLocation_locationWindow":
            DestroyCustomWindow();
            if(e.param is dr.ShopItemBase)
            {
                if(!App.InApp.isInAppPurchaseAvailable)
                {
                    CreateInAppDisabledDialog();
                }
                else
                {
                    var shopItem = e.param as dr.ShopItemBase;
                    if(shopItem && App.InApp.BuyProduct(shopItem.inApp_productID))
                    {
                        CreateWaitWindow(WaitFor.Purchase);
                    }
                }
            }
            break;

        case "open_shop":
            DestroyDialog();
            OpenShopScreen();
            break;

        // Closing the shop reopens the unlock window for the stored location, if any, together
        // with the bundle alternative.
        case "close_shop":
            DestroyShopScreen();
            if(m_locationToUnlock)
            {
                CreateLocationWindow(m_locationToUnlock, m_locationUnlockAll);
                m_locationToUnlock = null;
            }
            break;

        // Closing the level window of a level still marked New clears that mark, saves the account
        // and queues "screen_map", so the map is rebuilt with the level enabled.
        case "close_level_window":
            DestroyCustomWindow();
            if(e.param is LevelDesc)
            {
                var levelDesc = e.param as LevelDesc;
                var levelState = App.account.GetLevelState(levelDesc.prefabUID);
                if (levelState != null && levelState.state == LevelState.State.New)
                {
                    App.account.DropNewLevelState(levelDesc.prefabUID);
                    App.account.Save();
                    m_layer.AddEvent(new Event("screen_map"));
                }
            }
            break;

        case "closeWindow_locationWindow":
            DestroyCustomWindow();
            break;

        // Purchased and restored results rebuild the map so bought locations and items show; other
        // results only close the dialog.
        case "closeInAppProcessorDialog_MapScreen":
            DestroyDialog();
            if(e.param is InAppProcessor.EventParams)
            {
                var eventParams = e.param as InAppProcessor.EventParams;
                switch(eventParams.state)
                {
                case InAppProcessor.State.Purchased:
                    m_layer.AddEvent(new Event("screen_map"));
                    break;
                case InAppProcessor.State.Restored:
                    m_layer.AddEvent(new Event("screen_map"));
                    break;
                }
            }
            break;

        case "close_rateUsWindow":
            DestroyCustomWindow();
            break;

        case "specialOffer_mapScreen":
            if (e.param is SpecialOfferShopItem)
            {
                CreateSpecialOfferWindow(e.param as SpecialOfferShopItem);
            }
            break;

        case "close_specialOfferWindow":
            DestroyCustomWindow();
            break;

        // The reward and its type are read from static state on the reward widget.
        case "watchForRewardButton_mapScreen":
            CreateWatchForRewardWindow(Widget_WatchForRewardButton.reward, Widget_WatchForRewardButton.rewardType, "closeWatchForRewardWindow_mapScreen");
            break;

        // A true parameter means the reward was granted; the reward is then cleared and the map
        // rebuilt, so the button is recreated or removed.
        case "closeWatchForRewardWindow_mapScreen":
            DestroyCustomWindow();
            if(e.param is bool && (bool)e.param)
            {
                Widget_WatchForRewardButton.ClearCurrentReward();
                m_layer.AddEvent(new Event("screen_map"));
            }
            break;

        case "chargeEnergy":
            CreateEnergyChargeWindow();
            break;

        case "close_chargeEnergyWindow":
            DestroyCustomWindow();
            break;

        case "close_buyOrDieWindow":
            DestroyCustomWindow();
            break;

        case "close_buyOrUpgradeWindow":
            DestroyCustomWindow();
            break;

        default:
            // Level buttons are recognised by the "level_" prefix plus a LevelDesc parameter.
            // Tournament and survival levels open their own screens; other levels open the level
            // window when its prefab exists. Any other event goes to the open shop and to the base
            // screen.
            if(e.name.Length > "level_".Length && e.name.Substring(0, "level_".Length) == "level_" && (e.param is LevelDesc))
            {
                var levelDesc = e.param as LevelDesc;
                var p_level = dr.LevelProgressHelper.GetProgress(levelDesc);
                if (dr.LevelProgressHelper.IsTournament(p_level))
                {
                    Screen_LevelTournament.Params p  = new Screen_LevelTournament.Params();
                    p.tournament                     = dr.Multiplayer.GetCurrentTournament();
                    m_layer.AddEvent(new Event("screen_levelTournament", p));
                    break;
                }
                else if (dr.LevelProgressHelper.IsSurvival(p_level))
                {
                    Screen_LevelSurvival.Params p    = new Screen_LevelSurvival.Params();
                    p.level                          = levelDesc;
                    m_layer.AddEvent(new Event("screen_levelSurvival", p));
                    break;
                }

                if(!_LevelWindow) break;

                var levelWindow = InstantiateGui<Window_Level>(_LevelWindow);
                if(!levelWindow) break;

                levelWindow.Init(m_createLayer, m_destroyLayer, levelDesc);
                SetCustomWindow(levelWindow);
            }
            else
            {
                if(m_shopScreen)
                {
                    m_shopScreen.OnEvent(e);
                }
                base.OnEvent(e);
            }
            break;
        }
    }

    /// <summary>
    /// Per-frame work. While the shop is open, only the shop is updated, so the map, effects,
    /// purchases and ads pause.
    /// </summary>
    public override void ManualUpdate()
    {
        base.ManualUpdate();

        if(m_shopScreen)
        {
            m_shopScreen.ManualUpdate();
            return;
        }

        if(m_hasItemIndicator) m_hasItemIndicator.ManualUpdate();
        if(m_mapLayerScroller != null) m_mapLayerScroller.ManualUpdate();

        // update widgets
        foreach(var widget in m_widgets)
        {
            widget.ManualUpdate();
        }

        if(m_specialOfferButton)
        {
            m_specialOfferButton.ManualUpdate();
            // Drops the offer button once the account's current offer has changed or ended.
            if(App.account.currentOffer != m_offer)
            {
                GameObject.Destroy(m_specialOfferButton.gameObject);
                m_specialOfferButton = null;
                m_offer = null;
            }
        }

        // animated levels
        foreach(var animatedLevel in m_animatedLevels)
        {
            animatedLevel.ManualUpdate();
        }

        float deltaTime = App.gameDeltaTime;

        // Reveal effects and the blink-charge animation advance only while no window or dialog is
        // open, so they play once the player can see them.
        if(!customWindowPresent && !dialogPresent)
        {
            // The blink-charge animation starts from the lowest recorded old energy, and the
            // request is then cleared.
            if (m_showBlinkCharging && m_hasItemIndicator)
            {
                m_hasItemIndicator.ShowBlinkChargeAnimation(m_oldBlinkEnergy);
                m_showBlinkCharging = false;
            }

            // Effects wait while the blink-charge animation runs.
            if (!onBlinkCharging)
            {
                m_onEffect = false;
                foreach (var levelEffect in m_levelEffects)
                {
                    m_levelEffectTime += deltaTime;
                    switch (levelEffect.state)
                    {
                        case LevelEffect.State.Created:
                            // An effect stays in Created until the clock reaches its onTime; it
                            // then becomes visible and plays the sound.
                            if (levelEffect.onTime > m_levelEffectTime) break;
                            levelEffect.state = LevelEffect.State.On;
                            levelEffect.effect.visible = true;
                            if (_LevelEffectSound)
                            {
                                UI.PlaySound(_LevelEffectSound);
                            }
                            m_onEffect = true;
                            break;
                        case LevelEffect.State.On:
                            m_onEffect = true;
                            levelEffect.effect.ManualUpdate(deltaTime);
                            // At the action frame, LevelComplete hides the button and shows the
                            // passed icon, and NewLevel shows the button and its battery label.
                            // The effect then moves to Done.
                            if (levelEffect.effect.currentFrame < _LevelEffectActionFrame) break;
                            switch (levelEffect.type)
                            {
                                case LevelEffect.Type.LevelComplete:
                                    if (levelEffect.passedIcon != null)
                                    {
                                        levelEffect.passedIcon.visible = true;
                                    }
                                    levelEffect.level.visible = false;
                                    break;
                                case LevelEffect.Type.NewLevel:
                                    levelEffect.level.visible = true;
                                    if (levelEffect.battaries != null)
                                    {
                                        levelEffect.battaries.visible = true;
                                    }
                                    break;
                            }
                            levelEffect.state = LevelEffect.State.Done;
                            break;
                        // Done effects keep animating but no longer count as running.
                        case LevelEffect.State.Done:
                            levelEffect.effect.ManualUpdate(deltaTime);
                            break;
                    }
                }
            }
        }

        // animations
        foreach(var animation in m_animations)
        {
            animation.ManualUpdate(deltaTime);
        }

        // purchase
        switch(m_waitFor)
        { 
        // ProcessTransactions returning true ends the wait. Otherwise, after
        // dr.Constants.waitPurchaseTime, the wait window closes with a timeout dialog.
        case WaitFor.Purchase:
            if(m_inAppProcessor.ProcessTransactions())
            {
                DestroyWaitWindow();
            }
            else if(waitTime >= dr.Constants.waitPurchaseTime)
            {
                DestroyWaitWindow();
                CreateOkDialog("Timeout expired", "Check your internet connection");
            }
            break;
        default:
            // Without a pending purchase, transactions are processed only when nothing covers the
            // map, so any resulting dialog is not stacked on another window.
            if (!m_onEffect && !dialogPresent && !customWindowPresent)
            {
                m_inAppProcessor.ProcessTransactions();
            }
           break;
        }

        // show ads
        if(!m_onEffect && !onBlinkCharging && !customWindowPresent && !dialogPresent)
        {
            if (showAds)
            {
                if (pellavel.ads.AdManager.ShowStageComplete() ||
                    pellavel.ads.AdManager.ShowReturnToMap() ||
                    pellavel.ads.AdManager.ShowTutorialEnd() ||
                    pellavel.ads.AdManager.ShowTutorialSkip())
                {
                    DropShowAds();
                    return;
                }
            }
            // When nothing else takes over, finished weapon upgrades are checked. Then, if no
            // window is open, a change in daily challenge completion rebuilds the map.
            if (!CheckAndShowBreakingScreenAndWindows())
            {
                CheckFinishedWeaponUpgrade();
                if (!customWindowPresent)
                {
                    App.account.DailyChallenge_Update();
                    if (m_dailyChallengeComplete != App.account.isDailyChallengeComplete)
                    {
                        m_layer.FireEvent(new Event("screen_map"));
                    }
                }
            }
        }
    }

    //
    // Private methods
    //
    void OpenShopScreen()
    {
        // Opens at most one shop, in bank-only mode. Both map layers are hidden and disabled so
        // they neither draw nor take input under it.
        if(m_shopScreen || !_ShopScreen) return;

        m_shopScreen = Object.Instantiate(_ShopScreen) as Screen;
        if(!m_shopScreen) return;

        var createLayer = m_createLayer;
        var shopParams = new Screen_Shop.Params();
        shopParams.onlyBank = true;
        m_shopScreen.Init(createLayer, m_destroyLayer, shopParams);

        m_layer.visible = false;
        m_layer.enabled = false;
        m_mapLayer.visible = false;
        m_mapLayer.enabled = false;
    }

    /// <summary>
    /// Tears down the shop and shows both map layers again; it does nothing when no shop is open.
    /// </summary>
    void DestroyShopScreen()
    {
        if(!m_shopScreen) return;

        m_shopScreen.ManualDestroy();
        Object.DestroyImmediate(m_shopScreen.gameObject);
        m_shopScreen = null;

        m_layer.visible = true;
        m_layer.enabled = true;
        m_mapLayer.visible = true;
        m_mapLayer.enabled = true;
    }

    void CreateLocationWindow(ShopItemBase l, ShopItemBase alternative)
    {
        // Opens the unlock window for location l, with an alternative purchase that may be null.
        if (!l || !_LocationWindow) return;

        Window_Location window = InstantiateGui<Window_Location>(_LocationWindow);
        if (!window) return;

        window.Init(l, alternative, m_createLayer, m_destroyLayer);
        SetCustomWindow(window);
    }

    void CreateSpecialOfferWindow(SpecialOfferShopItem offer)
    {
        if(!_SpecialOfferWindow || !offer) return;

        var window = InstantiateGui<Window_SpecialOffer>(_SpecialOfferWindow);
        if(!window) return;

        // For the account's current offer, the window receives the remaining time so it continues
        // the running countdown; other offers open without it.
        if(App.account.currentOffer != offer)
        {
            window.Init(offer, m_createLayer, m_destroyLayer);
        }
        else
        {
            System.TimeSpan timeLeft = App.account.currentOfferTime;
            window.Init(offer, timeLeft, m_createLayer, m_destroyLayer);
        }

        SetCustomWindow(window);
    }

    void CreateWaitWindow(WaitFor waitFor)
    {
        // Ignored while a wait is already active, so one purchase owns the wait window.
        if(m_waitFor != WaitFor.None) return;
        CreateWaitWindow();
        m_waitFor = waitFor;
    }

    /// <summary>
    /// Clears the wait state before the base closes the window, so ManualUpdate stops polling for
    /// the purchase.
    /// </summary>
    protected override void DestroyWaitWindow()
    {
        m_waitFor = WaitFor.None;
        base.DestroyWaitWindow();
    }

    /// <summary>
    /// Returns a 1-based rank of playerScore among opponent scores, taken from friends when a
    /// friend list exists and otherwise from stored opponents. It returns -1 for an empty level ID,
    /// no players or no scores. Ties rank behind the opponent. For example, scores 50, 120 and 80
    /// with a player score of 90 sort to 120, 80, 50 and give place 2; a score of 40 gives place 4.
    /// </summary>
    int GetPlayerPlace(string levelID, int playerScore)
    {
        var place = -1;
        if(levelID == null || levelID.Length == 0) return place;

        var oppScores = new List<int>();
        if(dr.Facebook.hasFriendList)
        {
            var players = dr.Facebook.friendsArray;
            if(players.Length == 0) return -1;
            oppScores.Capacity = players.Length; // optimization
            foreach(var player in players)
            {
                int n;
                // Negative values mean the player has no score on this level and are left out.
                if ((n = App.opponents.GetLevelScore(player.id, levelID)) >= 0) oppScores.Add(n);
            }
        }
        else
        {
            var opponents = App.opponents.opponents;
            if(opponents.Count == 0) return -1;

            oppScores.Capacity = opponents.Count;
            foreach(var keyValuePair in opponents)
            {
                int n;
                if((n = keyValuePair.Value.GetLevelScore(levelID)) >= 0) oppScores.Add(n);
            }
        }

        if(oppScores.Count == 0) return -1;

        // Sorts descending, so the index of the first lower score is the player's place minus one.
        oppScores.Sort((int a, int b) => { return -1 * a.CompareTo(b); });

        for(int i = 0, cnt = oppScores.Count; i < cnt; i++)
        {
            if(oppScores[i] < playerScore) return i + 1;
        }

        return oppScores.Count + 1;
    }

    /// <summary>
    /// Adds both highlight animations over the level rect. It reads p.style for the size, so the
    /// style must be set.
    /// </summary>
    void CreateLevelHighlight(ui.MapLevel.InspectorParams p)
    {
        var rect = UI.CalcRect(new Rect(p.pos._X, p.pos._Y, p.style._Width, p.style._Height), p.pos._HAlign, p.pos._VAlign, p.pos._Scale);
        var animation = m_mapLayer.CreateAnimatedImage(_LevelLightingEffect, rect);
        if(animation != null)
        {
            m_animations.Add(animation);
        }
        animation = m_mapLayer.CreateAnimatedImage(_LevelLightingEffect2, rect);
        if(animation != null)
        {
            m_animations.Add(animation);
        }
    }

    /// <summary>
    /// Removes any existing reward button first, so repeated calls never stack buttons. A new one
    /// needs the prefab, an available reward and mission rank 1 or above.
    /// </summary>
    private void CheckedCreateWatchForRewardButton()
    {
        DestroyWatchForRewardButton();

        if (!_WatchForRewardButtonWidget || Widget_WatchForRewardButton.IsAvailable() == false || App.account.mission.rank < 1) return;

        m_watchForRewardButton = InstantiateGui<Widget_WatchForRewardButton>(_WatchForRewardButtonWidget);
        if (m_watchForRewardButton)
        {
            m_watchForRewardButton.Init(new Event("watchForRewardButton_mapScreen"), _WatchForRewardButtonPos, UI.screenRect, m_layer);
        }
    }

    /// <summary>
    /// Destroys the reward button's object and clears the reference; it does nothing when no button
    /// exists.
    /// </summary>
    private void DestroyWatchForRewardButton()
    {
        if (m_watchForRewardButton == null) return;

        Destroy(m_watchForRewardButton.gameObject);
        m_watchForRewardButton = null;
    }
}
