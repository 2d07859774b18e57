/*
 * Runs the in-game HUD of a lane-based running game: it turns touches into UI events and gestures,
 * turns those into player actions, and draws counters, tips, mission toasts, the pause, death and
 * shop screens, and an optional scripted tutorial. Awake builds the touch processor, gesture
 * recognizer and layer manager. Init then creates every widget for the level; nothing else does
 * any work until Init has succeeded. Each frame the owner calls ManualUpdate, which gathers
 * touches, dispatches control events in ProcessHud, refreshes widgets in UpdateHud and applies
 * gestures in ProcessGestures. The nested Tip, Tutorial, Hand and LayerAnimator classes animate
 * layers that this HUD creates through its own layer manager.
 */
using UnityEngine;

using System.Collections.Generic;
using System;

using ui;

using dr;

using Object = UnityEngine.Object;
using Event = ui.Event;
using Screen = ui.Screen;
using Touch = ui.Touch;

/// <summary>
/// HUD subclass driven by its owner. Init must succeed before ManualUpdate, ResetPlayer or
/// OnAppPause do anything. ManualDestroy tears down the screen, dialog, tutorial and both layers
/// this class created.
/// </summary>
public class HUD_Swipe : HUD
{
    /// <summary>
    /// Swipe and tap thresholds. They are passed to the Gestures recognizer once in Awake, so later
    /// edits do not reach the recognizer that already exists.
    /// </summary>
    public float _SwipeLength;
    public float _MaxTapDist;
    public float _MaxTapTime;
    /// <summary>
    /// UpdateHud shows a turn button when its turn segment is ahead by more than 0 and at most this
    /// distance. At 0 or below, visibility falls back to the track follower's CanTurn flag for that
    /// side.
    /// </summary>
    public float _TurnButtonsBlinkDistance;
    public TurnButton.InspectorParams _ButtonTurnLeft;
    public TurnButton.InspectorParams _ButtonTurnRight;
    /// <summary>
    /// Seconds of game time a used turn button keeps its activated look. UpdateHud also waits for
    /// Motor.TurnBegun before it hides the buttons.
    /// </summary>
    public float _TurnButtonActivatedTime;
    public GameButton.InspectorParams _ButtonFirstAidKit;
    public GameButton.InspectorParams _ButtonGrenade;
    public GameButton.InspectorParams _ButtonShocker;
    public TextButton.InspectorParams2 _ButtonPause;
    public Image.InspectorParams _FirstAidKitCountBackground;
    public Image.InspectorParams _GrenadeCountBackground;
    public Image.InspectorParams _AmmoBackground;
    public Number.InspectorParams _AmmoCounter;
    public Number.InspectorParams _TotalAmmoCounter;
    public Number.InspectorParams _FirstAidKitCounter;
    public Number.InspectorParams _GrenadeCounter;
    public Number.InspectorParams _BatteryCounter;
    public Image.InspectorParams _BatteryCounterBackground;
    public Image.InspectorParams _BatteryCounterBackground2;
    public Image.InspectorParams _LivesIcon;
    public Image.InspectorParams _LivesIndicatorBackground; // default life background
    public Image.InspectorParams _LivesIndicatorBackgroundAdditional; // bonus life background
    public Image.InspectorParams _LivesIndicatorBackgroundLong; // mega health life background
    /// <summary>
    /// Template for one life cell. Init moves its X by _LiveCellStep after each cell it creates, so
    /// the cells form a row. For example, X 10 and step 20 give cells at 10, 30 and 50 for three
    /// health points.
    /// </summary>
    public Image.InspectorParams2 _LiveCell;
    public int _LiveCellStep;
    public Image.InspectorParams _LevelProgressBackground;
    public Image.InspectorParams _LevelProgressIndicator;
    public Image.InspectorParams _LevelProgressDistanceIcon;
    public Image.InspectorParams _SurvivalDistanceBackground;
    public Image.InspectorParams _SurvivalKillBackground;
    public Image.InspectorParams _SurvivalCollectBackground; // also used for Backpack_Survival level
    public Image.InspectorParams _SurvivalBonusBackground;
    public Number.InspectorParams _SurvivalCounter; // also used for Backpack_Survival level
    public Number.InspectorParams _SurvivalBonusCounter;
    public Image.InspectorParams2 _SurvivalNextPointBackground;
    public InspectorRect _SurvivalNextPointFriendRect;
    public StaticText.InspectorParams _SurvivalNextPointFriendName;
    public int _SurvivalNextPointFriendNameMaxLen;
    public InspectorPos _SurvivalNextPointCupPos;
    public Image.InspectorParams _SurvivalNextPointLeftBackground;
    public Number.InspectorParams _SurvivalNextPointLeftCounter;
    public DRStyle_Image _BronzeCup;
    public DRStyle_Image _SilverCup;
    public DRStyle_Image _GoldCup;
    public Image.InspectorParams _CollectProgressBackground;
    public Number.InspectorParams _CollectCounter;
    public Number.InspectorParams _CollectTargetCount;
    public Image.InspectorParams _KillProgressBackground;
    public Number.InspectorParams _KillCounter;
    public Number.InspectorParams _KillTargetCount;
    /// <summary>
    /// Frames of the reload animation. UpdateHud shows one at a time and loops through them while
    /// the weapon reloads.
    /// </summary>
    public Image.InspectorParams[] _Reload;
    public Image.InspectorParams _ReloadTitle;
    /// <summary>
    /// Set in the inspector as frames per second, but Awake turns it into seconds per frame. For
    /// example, 12 becomes about 0.083. A value of 0 stays 0, and then UpdateHud moves to a new
    /// frame on every update.
    /// </summary>
    public float _ReloadFPS;
    public float _ReloadTitleFPS;
    public Tip.InspectorParams _HeadShotTip;
    public Tip.InspectorParams _MassKillTip;
    public Tip.InspectorParams _SurvivialDistanceTip;
    public Tip.InspectorParams _SurvivialKillTip;
    public Tip.InspectorParams _SurvivialCollectTip;
    public Tip.InspectorParams _PickedItemTip;
    public Tip.InspectorParams _PickedCashTip;
    public Tip.InspectorParams _TournamentTip;
    public DRStyle_Image _Ammo2TipImage;
    public DRStyle_Image _Ammo3TipImage;
    public DRStyle_Image _GrenadeTipImage;
    public DRStyle_Image _MedKitTipImage;
    public DRStyle_Image _FoodTipImage;
    public DRStyle_Image _RandomTipImage;
    public DRStyle_Image _BackpackFullTipImage;
    public DRStyle_Image _Cash2TipImage;
    public DRStyle_Image _Cash3TipImage;
    public Pickable _Cash1Bonus;
    public Pickable _Cash2Bonus;
    public Pickable _Cash3Bonus;
    public Window_Dialog_YesNo _YesNoDialog;
    public Window_Dialog_Ok _OkDialog;
    public Widget_MissionTask _MissionTaskWidget;
    public InspectorPos _MissionTaskWidgetPos;
    /// <summary>
    /// Seconds a task toast waits in the queue head before its widget is built. The
    /// mission-complete toast skips this wait.
    /// </summary>
    public float _MissionTaskWidgetDelay;
    /// <summary>
    /// Slide time of a mission toast, used for both sliding in and sliding out.
    /// </summary>
    public float _MissionTaskWidgetAppearTime;
    public float _MissionTaskWidgetDisplayTime;
    public AudioClip _MissionTaskSound;
    public AudioClip _MissionCompleteSound;
    public Widget_MissionComplete _MissionCompleteWidget;
    public Screen_Shop _ShopScreen;
    public Tutorial.InspectorParams _Tutorial;

	
    private TurnButton m_turnLeftButton; // turn button
    private TurnButton m_turnRightButton; // turn button
    /// <summary>
    /// Counted down with game delta time in UpdateHud, and only while m_onKeepTurnButton is set.
    /// </summary>
    private float m_turnButtonTimer; // time to press buttons after turn is activated
    private bool m_onKeepTurnButton; // press buttons after turn is activated?
    /// <summary>
    /// Copied once in Init from the created turn button. A missing button leaves an empty rect, so
    /// no swipe or touch can start a turn on that side.
    /// </summary>
    private Rect m_leftTurnButtonRect; // touch rect to turn left
    private Rect m_rightTurnButtonRect; // touch rect to turn right
    /// <summary>
    /// Touch rects of the action buttons created in Init: first aid kit, grenade, and pause and
    /// shocker when present. Taps inside them never count as shots.
    /// </summary>
    private Rect[] m_buttonRects; // buttons
	
    private List<Image> m_livesCells = new List<Image>(); // "lives"
    private Image m_levelProgressIndicator; // "survivial"
    private Image m_levelProgressIcon; // "survivial"
    private Rect m_progressIndicatorRect; // "survivial"
    private Number m_firstAidKitCounter; // "first aid kit"
    private Number m_grenadeCounter; // "grenades"
    private Number m_batteryCounter; // "batteries"
    private Number m_ammoInClipCounter; // "ammo in clip"
    private Number m_totalAmmoCounter; // "total ammo"
    private Number m_survivalCounter; // "survivial"
    private Number m_levelCounter;
    /// <summary>
    /// Survival targets sorted by ascending value. m_nextPointIndex points at the target on display
    /// and only ever moves forward.
    /// </summary>
    private List<NextPoint> m_nextPoints = new List<NextPoint>();
    private int m_nextPointIndex;
    private Number m_survivalNextPointLeftCounter;
    private Image m_nextPointImage;
    private StaticText m_nextFriendName;
    private Image[] m_reload; // "reload"
    private Image m_reloadTitle; // "reload"
    private int m_reloadIndex; // "reload"
    private bool m_reloadTitleVisible; // "reload"
    private float m_reloadTime; // "reload"
    private float m_reloadTitleTime; // "reload"
    private bool m_onReload; // "reload"
    private Tip m_headShotTip; // "tip"
    private Tip m_massKillTip; // "tip"
    private Tip m_survivalTip; // "tip"
    private Tip m_pickedItemTip; // "tip"
    private Tip m_pickedCashTip; // "tip"
    /// <summary>
    /// Checkpoints whose _Distance values trigger the survival tip. In a tournament Init replaces
    /// them with one checkpoint per tournament player score.
    /// </summary>
    private dr.LevelProgress_Survivial.CheckPoint[] m_survivalCheckPoints; // "tip"
    /// <summary>
    /// Index of the first checkpoint that has not been announced yet. UpdateTips only moves it
    /// forward.
    /// </summary>
    private int m_survivialCheckPointIndex; // "tip"
    /// <summary>
    /// FIFO queue of picked items waiting for a pickup tip. Only one item is taken out whenever
    /// both pickup tips are hidden.
    /// </summary>
    private List<Player.PickedItem> m_pickedItems; // "tip"
    /// <summary>
    /// Remembers the last global kill totals seen, so the tips report only kills made since the
    /// previous check.
    /// </summary>
    private TipCounters m_tipCounters;
    private LayerManager m_layerManager; // "ui"
    private Layer m_hudLayer; // "ui"
    private Layer m_missionTaskLayer; // "ui"
    private bool m_paused; // "ui"
    private bool m_onDeath; // "ui"
    /// <summary>
    /// The inverse of the account's swipeToTurn setting. When true, a turn starts from a touch that
    /// begins on a turn button instead of a swipe that starts inside it.
    /// </summary>
    private bool m_touchTurnMode; // "ui"
    private Window m_dialog; // "dialog" on HUD
    private Screen m_screen; // "screen" on HUD
    private Player m_player;
    private LevelDesc m_level;
    private GeneratedLevel m_generatedLevel;
    private dr.LevelProgress m_levelProgress;
    private LevelProgress.LevelType m_levelType;
    /// <summary>
    /// Target passed to Init. UpdateHud caps the Collect and Kill counters at this value.
    /// </summary>
    private int m_levelTargetValue;
    /// <summary>
    /// Fraction of the level done. It only rises through SetLevelProgress and scales the progress
    /// bar width as a 0..1 factor.
    /// </summary>
    private float m_currentProgress;
    private bool m_survival;
    private bool m_tournament;
    private TouchProcessor m_touchProcessor;
    private Gestures m_gestures;
    /// <summary>
    /// Queue of mission toasts. UpdateMission animates only the head entry, and the others wait
    /// until it is removed.
    /// </summary>
    private List<MissionComplete> m_showMisstionComplete; // "tip"
    /// <summary>
    /// Init seeds it from the account mission state, and UpdateMission sets it when it queues the
    /// mission toast. The whole-mission toast is therefore queued at most once per HUD, and never
    /// for a mission that was complete before the level.
    /// </summary>
    private bool m_missionCompleteShown;
    private Tutorial m_tutorial;
    private bool m_initialized;

    /// <summary>
    /// Static, so the count outlives each HUD instance. Every defeat exit to the map raises it, and
    /// it chooses which window the map shows next.
    /// </summary>
    private static int m_buyOrUpgradeCount = 0;
    /// <summary>
    /// Runs before Init. It builds the input processors and the main HUD layer, and computes the
    /// progress fill rect relative to its background rect. UpdateHud later scales the width of that
    /// rect by m_currentProgress.
    /// </summary>
    private void Awake()
    {
        m_touchProcessor = new TouchProcessor();
        m_gestures = new Gestures(_SwipeLength, _MaxTapDist, _MaxTapTime);
		
        m_layerManager = new LayerManager();
        m_hudLayer = m_layerManager.CreateLayer("hud", Renderer2D.RenderLayer.Layer0);
        UnityEngine.Rect nr = UI.CalcRect(_LevelProgressBackground.rect);
	
        m_progressIndicatorRect = UI.CalcRelativeRect(_LevelProgressIndicator.rect, nr);
        m_showMisstionComplete = new List<MissionComplete>();
        m_missionCompleteShown = false;
        m_turnButtonTimer = 0;
        m_onKeepTurnButton = false;
        m_reloadIndex = 0;
        m_reloadTitleVisible = false;
        m_onReload = false;
        m_reloadTime = 0;
        m_reloadTitleTime = 0;
        m_pickedItems = new List<Player.PickedItem>(8);
        // Turns both frame rates into frame intervals in seconds. Zero or negative values are left
        // unchanged.
        if (_ReloadFPS > 0)
            _ReloadFPS = 1f / _ReloadFPS;
        if (_ReloadTitleFPS > 0)
            _ReloadTitleFPS = 1f / _ReloadTitleFPS;
    }
    /// <summary>
    /// Unpauses first so game time and music come back, then closes any screen and dialog, destroys
    /// the tutorial and removes the HUD and mission layers by name. On a second call every
    /// reference is already null, so nothing more happens.
    /// </summary>
    public override void ManualDestroy()
    {   
        SetPause(false);
        DestroyScreen();
        DestroyDialog();
        if (m_tutorial != null)
        {
            m_tutorial.ManualDestroy();
            m_tutorial = null;
        }
        if (m_hudLayer != null)
        {
            DestroyLayer(m_hudLayer.name);
            m_hudLayer = null;
        }   
        if (m_missionTaskLayer != null)
        {
            DestroyLayer(m_missionTaskLayer.name);
            m_missionTaskLayer = null;
        }
    }
    /// <summary>
    /// True while SetPause or ShowDeathScreen holds the game paused behind a HUD screen.
    /// </summary>
    public override bool paused
    {
        get { return m_paused; }
    }
    /// <summary>
    /// Creates every HUD control for this level from the inspector params and stores the player and
    /// level objects. It returns without doing anything if already initialized, if player,
    /// levelProgress or generatedLevel is null, or if Awake did not create the HUD layer. It ends
    /// with one ManualUpdate so the counters show real values at once.
    /// </summary>
    public override void Init(Player player, LevelDesc level, GeneratedLevel generatedLevel, dr.LevelProgress levelProgress, int levelTargetValue)
    {
        if (m_initialized || player == null || levelProgress == null || generatedLevel == null || m_hudLayer == null)
            return;
        m_player = player;
        m_level = level;
        m_generatedLevel = generatedLevel;
        m_levelProgress = levelProgress;
        m_levelType = m_levelProgress.levelType;
        m_levelTargetValue = levelTargetValue;
        m_currentProgress = 0;
        m_survival = LevelProgressHelper.IsSurvival(levelProgress);
        m_tournament = LevelProgressHelper.IsTournament(levelProgress);
        // Touch-turn mode is pushed into both turn button params before the buttons are created,
        // so they are built in the matching mode.
        m_touchTurnMode = !App.account.settings.swipeToTurn;

        bool tutorial = (m_levelType == LevelProgress.LevelType.Tutorial);

        _ButtonTurnLeft.touchMode = m_touchTurnMode;
        _ButtonTurnRight.touchMode = m_touchTurnMode;

        // Both turn buttons start hidden. Later, UpdateHud or the tutorial's returned actions
        // decide when they appear.
        m_turnLeftButton = m_hudLayer.CreateButton(_ButtonTurnLeft, null);
        m_turnRightButton = m_hudLayer.CreateButton(_ButtonTurnRight, null);
		
        if (m_turnLeftButton != null)
        {
            m_turnLeftButton.SetVisible(false);
            m_leftTurnButtonRect = m_turnLeftButton.touchRect;
            // The tutorial changes Time.timeScale while hints play, so its turn buttons animate on
            // real time instead.
            if (tutorial)
                m_turnLeftButton.UseRealTime();
        }
        else
        {
            m_leftTurnButtonRect = new Rect(0, 0, 0, 0); // for empty rect: Contains() = false
        }   
        if (m_turnRightButton != null)
        {
            m_turnRightButton.SetVisible(false);
            m_rightTurnButtonRect = m_turnRightButton.touchRect;
            if (tutorial)
                m_turnRightButton.UseRealTime();
        }
        else
        {
            m_rightTurnButtonRect = new Rect(0, 0, 0, 0); // for empty rect: Contains() = false
        }   

        // Collects the action button rects for IsInButton. The turn buttons are kept out of this
        // list, so taps on a turn rect can still shoot.
        List<Control> buttons = new List<Control>();

        Control button;
        button = m_hudLayer.CreateButton(_ButtonFirstAidKit, new Event("firstAidKit"));
        if (button != null)
        {
            buttons.Add(button);
        }
        Control grenadeButton = m_hudLayer.CreateButton(_ButtonGrenade, new Event("grenade"));
        if (grenadeButton != null)
        {
            buttons.Add(grenadeButton);
        }   

        m_hudLayer.CreateImage(_FirstAidKitCountBackground); 
        m_hudLayer.CreateImage(_GrenadeCountBackground); 
        m_hudLayer.CreateImage(_AmmoBackground);
        m_firstAidKitCounter = m_hudLayer.CreateNumber(_FirstAidKitCounter);
        m_grenadeCounter = m_hudLayer.CreateNumber(_GrenadeCounter);
        m_ammoInClipCounter = m_hudLayer.CreateNumber(_AmmoCounter);
        m_totalAmmoCounter = m_hudLayer.CreateNumber(_TotalAmmoCounter);

        // The tutorial has its own skip button, so it gets no pause button.
        if (!tutorial)
        {
            button = m_hudLayer.CreateButton(_ButtonPause, new Event("pause"));
            if (button != null)
            {
                buttons.Add(button);
            }
        }

        m_hudLayer.CreateImage(_LivesIcon);

        // The lives frame depends on the equipped suit. MegaHealth and AdditionalHealth get their
        // own backgrounds, and every other suit gets the default one.
        switch (player.suitType)
        {
            case Suit.SuitType.MegaHealth:
                m_hudLayer.CreateImage(_LivesIndicatorBackgroundLong);
                break;
            case Suit.SuitType.AdditionalHealth:
                m_hudLayer.CreateImage(_LivesIndicatorBackgroundAdditional);
                break;
            default:
                m_hudLayer.CreateImage(_LivesIndicatorBackground);
                break;
        }

        // The battery counter and the use-item button exist only when the attack item is a
        // Shocker. Otherwise m_batteryCounter stays null, and UpdateHud checks for that.
        if (player.Attack.item is Shocker)
        {
            m_hudLayer.CreateImage(_BatteryCounterBackground);
            m_hudLayer.CreateImage(_BatteryCounterBackground2);	
            m_batteryCounter = m_hudLayer.CreateNumber(_BatteryCounter);
            button = m_hudLayer.CreateButton(_ButtonShocker, new Event("useItem"));
            if (button != null)
            {
                buttons.Add(button);
            }
        }

        // Creates one cell per health point. A cell that fails to be created does not move the
        // position, so the created cells still sit one step apart.
        for (int i = 0; i < m_player.Health.maxHealth; i++)
        {
            Image image = m_hudLayer.CreateImage(_LiveCell);
            if (image != null)
            {
                m_livesCells.Add(image);
                _LiveCell._Position._X += _LiveCellStep;
            }
        }

        // Creates the progress widgets for the level type. Distance and Sweep share the progress
        // bar, and most survival types share a counter and a checkpoint tip. Collect and Kill show
        // a live counter next to a fixed target.
        switch (m_levelType)
        {
            case LevelProgress.LevelType.Distance:
                {
                    m_hudLayer.CreateImage(_LevelProgressBackground);
                    m_levelProgressIndicator = m_hudLayer.CreateImage(_LevelProgressIndicator);
                    m_levelProgressIcon = m_hudLayer.CreateImage(_LevelProgressDistanceIcon);
                    break;
                }
            case LevelProgress.LevelType.Sweep:
                {
                    m_hudLayer.CreateImage(_LevelProgressBackground);
                    m_levelProgressIndicator = m_hudLayer.CreateImage(_LevelProgressIndicator);
                    m_levelProgressIcon = m_hudLayer.CreateImage(_LevelProgressDistanceIcon);
                    break;
                }
            case LevelProgress.LevelType.Distance_Survival:
                {
                    m_hudLayer.CreateImage(_SurvivalDistanceBackground);
                    m_survivalCounter = m_hudLayer.CreateNumber(_SurvivalCounter);
                    // For these types the level progress is cast to LevelProgress_Survivial, and
                    // its _Rewards become the checkpoints that UpdateTips announces. The
                    // checkpoint index restarts at 0.
                    m_survivalCheckPoints = ((LevelProgress_Survivial)m_levelProgress)._Rewards;
                    m_survivialCheckPointIndex = 0;
                    m_survivalTip = new Tip(_SurvivialDistanceTip, m_hudLayer);
                    break;
                }
            case LevelProgress.LevelType.NoWeapon_Survival:
                {
                    m_hudLayer.CreateImage(_SurvivalDistanceBackground);
                    m_survivalCounter = m_hudLayer.CreateNumber(_SurvivalCounter);
                    m_survivalCheckPoints = ((LevelProgress_Survivial)m_levelProgress)._Rewards;
                    m_survivialCheckPointIndex = 0;
                    m_survivalTip = new Tip(_SurvivialDistanceTip, m_hudLayer);
                    break;
                }
            case LevelProgress.LevelType.Kill_Survival:
                {
                    m_hudLayer.CreateImage(_SurvivalKillBackground);
                    m_survivalCounter = m_hudLayer.CreateNumber(_SurvivalCounter);
                    m_survivalCheckPoints = ((LevelProgress_Survivial)m_levelProgress)._Rewards;
                    m_survivialCheckPointIndex = 0;
                    m_survivalTip = new Tip(_SurvivialKillTip, m_hudLayer);
                    break;
                }
            case LevelProgress.LevelType.Collect_Survival:
                {
                    m_hudLayer.CreateImage(_SurvivalCollectBackground);
                    m_survivalCounter = m_hudLayer.CreateNumber(_SurvivalCounter);
                    m_survivalCheckPoints = ((LevelProgress_Survivial)m_levelProgress)._Rewards;
                    m_survivialCheckPointIndex = 0;
                    m_survivalTip = new Tip(_SurvivialCollectTip, m_hudLayer);
                    break;
                }
            // Backpack and cash survival get a counter but no checkpoints. m_survivalTip stays
            // null, so UpdateTips skips the checkpoint tip unless a tournament creates one below.
            case LevelProgress.LevelType.Backpack_Survival:
                {
                    m_hudLayer.CreateImage(_SurvivalCollectBackground);
                    m_survivalCounter = m_hudLayer.CreateNumber(_SurvivalCounter);
                    break;
                }
            case LevelProgress.LevelType.Cash_Survival:
                {
                    m_hudLayer.CreateImage(_SurvivalBonusBackground);
                    m_survivalCounter = m_hudLayer.CreateNumber(_SurvivalBonusCounter);
                    break;
                }
            case LevelProgress.LevelType.Collect:
                {
                    m_hudLayer.CreateImage(_CollectProgressBackground);
                    m_levelCounter = m_hudLayer.CreateNumber(_CollectCounter);
                    Number target = m_hudLayer.CreateNumber(_CollectTargetCount);
                    // Reads the target next to the counter from the level progress component once;
                    // it does not change during the level.
                    target.Value = m_levelProgress.GetComponent<LevelProgress_Collect>()._CollectCount;
                    break;
                }
            case LevelProgress.LevelType.Kill:
                {
                    m_hudLayer.CreateImage(_KillProgressBackground);
                    m_levelCounter = m_hudLayer.CreateNumber(_KillCounter);
                    Number target = m_hudLayer.CreateNumber(_KillTargetCount);
                    target.Value = m_levelProgress.GetComponent<LevelProgress_Kill>()._KillCount;
                    break;
                }
            // The tutorial gets callbacks into this HUD for creating and destroying layers and for
            // IsInButton, plus copies of the turn and grenade touch rects. A missing grenade
            // button gives it an empty rect.
            case LevelProgress.LevelType.Tutorial:
                {
                    m_tutorial = new Tutorial();
					
                    Tutorial.Params tp = new Tutorial.Params();
                    tp.param = _Tutorial;
                    tp.player = m_player;
                    tp.layer = m_hudLayer;
                    tp.createLayer = CreateLayer;
                    tp.destroyLayer = DestroyLayer;
                    tp.leftTurnButtonRect = m_leftTurnButtonRect;
                    tp.rightTurnButtonRect = m_rightTurnButtonRect;
                    tp.grenadeButtonRect = (grenadeButton != null) ? grenadeButton.touchRect : new Rect(0, 0, 0, 0);
                    tp.touchTurnMode = m_touchTurnMode;
                    tp.isInButton = IsInButton;
                    m_tutorial.Init(tp);
                    break;
                }
        }

        // In a tournament the checkpoints come from the current tournament's players. The loop
        // reverses the GetSortedPlayers order into the array, so players [A, B, C] become
        // checkpoints [C, B, A], each holding that player's score.
        if (m_tournament)
        {
            dr.Multiplayer.Tournament tournament = dr.Multiplayer.GetCurrentTournament();
            if (tournament)
            {
                List<dr.Multiplayer.Player> cp = tournament.GetSortedPlayers();
                m_survivalCheckPoints = new dr.LevelProgress_Survivial.CheckPoint[cp.Count];
                for (int i = cp.Count - 1; i >= 0; i--)
                {
                    dr.LevelProgress_Survivial.CheckPoint point = new dr.LevelProgress_Survivial.CheckPoint();
                    point._Distance = cp[i].score;
                    m_survivalCheckPoints[cp.Count - i - 1] = point;
                }
                // The tournament tip shows its counter for every value, including 0 and 1, which
                // other tips hide.
                m_survivalTip = new Tip(_TournamentTip, m_hudLayer);
                if (m_survivalTip != null)
                {
                    m_survivalTip.ShowAnyValue();
                }
            }
        }

        // In survival levels, shows the next target to beat as a cup or a named rival, with a
        // counter of what is left. UpdateNextPoint draws the first target at once.
        if (m_survival)
        {
            m_hudLayer.CreateImage(_SurvivalNextPointBackground);
            m_hudLayer.CreateImage(_SurvivalNextPointLeftBackground);
            m_survivalNextPointLeftCounter = m_hudLayer.CreateNumber(_SurvivalNextPointLeftCounter);
            if (m_tournament)
            {
                CreateTournamentNextPoints();
            }
            else
            {
                CreateSurvivalNextPoints();
            }
            UpdateNextPoint();
        }

        // Reload frames and the reload title are created hidden. UpdateHud shows them only while
        // the player's attack reports onReload.
        m_reload = new Image[_Reload.Length];
        for (int i = 0; i < m_reload.Length; i++)
        {
            m_reload[i] = m_hudLayer.CreateImage(_Reload[i]);
            if (m_reload[i] != null)
            {
                m_reload[i].visible = false;
            }
        }
        m_reloadTitle = m_hudLayer.CreateImage(_ReloadTitle);
        if (m_reloadTitle != null)
        {
            m_reloadTitle.visible = false;
        }

        m_headShotTip = new Tip(_HeadShotTip, m_hudLayer);
        m_massKillTip = new Tip(_MassKillTip, m_hudLayer);
        m_pickedItemTip = new Tip(_PickedItemTip, m_hudLayer);
        m_pickedCashTip = new Tip(_PickedCashTip, m_hudLayer);

        // Tip counters start at the current global totals, so kills made before this HUD existed
        // never produce a tip.
        m_tipCounters.headShot.count = App.LStates.zombieKilled_Headshot;
        m_tipCounters.headShot.tipCount = m_tipCounters.headShot.count;
        m_tipCounters.massKill.count = App.LStates.zombieKilled_Grenade;
        m_tipCounters.massKill.tipCount = m_tipCounters.massKill.count;
        m_tipCounters.survivial.count = 0;
        m_tipCounters.survivial.tipCount = 0;

        m_buttonRects = new Rect[buttons.Count];
        for (int i = 0; i < buttons.Count; i++)
        {
            m_buttonRects[i] = buttons[i].touchRect;
        }   

        m_paused = false;
        m_onDeath = false;
        // Seeding this flag from the account means UpdateMission never announces a mission that
        // was already complete when the level started.
        m_missionCompleteShown = App.account.mission.complete;
        m_initialized = true;

        ManualUpdate();
    }
    /// <summary>
    /// Swaps in a new player object after Init. The tutorial, if running, also attaches its trigger
    /// collider to the new player. It is ignored before Init or for a null player.
    /// </summary>
    public override void ResetPlayer(Player player)
    {
        if (!m_initialized || player == null)
            return;
        m_player = player;
        if (m_tutorial != null)
        {
            m_tutorial.ResetPlayer(player);
        }
    }   
    /// <summary>
    /// Keeps progress from going down. Values not above the current one are dropped, so 0.4
    /// followed by 0.3 leaves 0.4. Progress starts at 0, so zero or negative input never changes
    /// it.
    /// </summary>
    public override void SetLevelProgress(float progress)
    {
        if (progress <= m_currentProgress)
        {
            return;
        }
        m_currentProgress = progress;
    }
    /// <summary>
    /// When the app is sent to the background, an unpaused game gets paused. Outside the tutorial
    /// this happens through the pause screen. Inside it, a PAUSED dialog appears, which also pauses
    /// the tutorial.
    /// </summary>
    public override void OnAppPause()
    {
        if (!m_initialized)
            return;
        if (!m_paused)
        {
            if (m_tutorial != null)
            {
                ShowTutorialPauseDialog();
            }
            else
            {
                SetPause(true);
            }
        }
    }
    /// <summary>
    /// Per-frame entry point; it does nothing before Init. Touches are collected first so
    /// ProcessHud can feed them to the UI layers and to the gesture recognizer. UpdateHud then
    /// refreshes the widgets, and ProcessGestures turns the recognized swipes and taps into player
    /// actions before clearing them.
    /// </summary>
    public override void ManualUpdate()
    {
        if (!m_initialized)
            return;
        
        m_touchProcessor.ProcessTouches();
	
        // The account energy keeps updating while the game sits paused.
        if (m_paused)
            App.account.UpdateEnergy();
		
        ProcessHud();
        UpdateHud();
        ProcessGestures();

        // The back button is ignored while any screen is open. Outside the tutorial it toggles
        // pause. Inside it, it opens the exit dialog, or closes an open dialog and resumes the
        // tutorial.
        if (App.backButtonPressed && m_screen == null)
        {
            if (m_tutorial == null)
            {
                SetPause(!m_paused);
            }
            else if (m_dialog == null)
            {
                ShowExitDialog();
            }
            else
            {
                m_tutorial.Pause(false);
                DestroyDialog();
            }
        }
    }
	
    /// <summary>
    /// Applies this frame's gestures. In the tutorial the Tutorial class uses them and returns an
    /// Action that controls turn button visibility. Otherwise swipes change lane, turn, jump or
    /// reload, and taps shoot. While paused or dead, all gestures are discarded.
    /// </summary>
    private void ProcessGestures()
    {
        if (m_tutorial != null)
        {
            Tutorial.Action action = m_tutorial.ManualUpdate(m_gestures);
            switch (action)
            {
                case Tutorial.Action.OnTurnLeft:
                    if (m_turnLeftButton != null)
                    {
                        m_turnLeftButton.SetVisible(true);
                        m_turnLeftButton.ManualUpdate();
                    }
                    break;
                // A turn finished in the tutorial gets the same button handling as TurnLeft. The
                // used button stays activated for _TurnButtonActivatedTime and the other button is
                // hidden.
                case Tutorial.Action.TurnLeftDone:
                    m_turnButtonTimer = _TurnButtonActivatedTime;
                    m_onKeepTurnButton = true;
                    m_turnLeftButton.SetActivated();
                    m_turnRightButton.SetVisible(false);
                    break;
                case Tutorial.Action.OnTurnRight:
                    if (m_turnRightButton != null)
                    {
                        m_turnRightButton.SetVisible(true);
                        m_turnRightButton.ManualUpdate();
                    }
                    break;
                case Tutorial.Action.TurnRightDone:
                    m_turnButtonTimer = _TurnButtonActivatedTime;
                    m_onKeepTurnButton = true;
                    m_turnRightButton.SetActivated();
                    m_turnLeftButton.SetVisible(false);
                    break;
            }
            m_gestures.ClearGestures();
        }
        else
        {
            if (m_paused || App.LStates.Player_Dead)
            {
                m_gestures.Reset();
                return;
            }
            Gestures.Swipe[] swipes = m_gestures.Swipes;
            foreach (Gestures.Swipe swipe in swipes)
            {
                switch (swipe.type)
                {
                    // A left swipe turns only when all of these hold: swipe mode is on, no turn is
                    // running, no button is held activated, and the swipe began inside the left
                    // turn rect. If any condition fails, or the motor refuses the turn, the swipe
                    // changes lane instead.
                    case Gestures.Swipe.Type.Left:
                        if (!m_touchTurnMode &&
                            !m_player.Motor.OnTurn &&
                            !m_onKeepTurnButton &&
                            m_leftTurnButtonRect.Contains(new Vector2(swipe.originX, swipe.originY)))
                        {
                            if (TurnLeft())
                            {
                                // empty
                            }
                            else
                            {
                                m_player.Motor.MoveToLeftLine();
                            }
                        }
                        else
                        {
                            m_player.Motor.MoveToLeftLine();
                        }
                        break;
                    case Gestures.Swipe.Type.Right:
                        if (!m_touchTurnMode &&
                            !m_player.Motor.OnTurn &&
                            !m_onKeepTurnButton &&
                            m_rightTurnButtonRect.Contains(new Vector2(swipe.originX, swipe.originY)))
                        {
                            if (TurnRight())
                            {
                                // empty
                            }
                            else
                            {
                                m_player.Motor.MoveToRightLine();
                            }
                        }
                        else
                        {
                            m_player.Motor.MoveToRightLine();
                        }
                        break;
                    // An up swipe jumps and a down swipe starts a reload, with no position checks.
                    case Gestures.Swipe.Type.Up:
                        m_player.Motor.Jump();
                        break;
                    case Gestures.Swipe.Type.Down:
                        m_player.Attack.Reload();
                        break;
                }
            }
            // Each tap outside the action button rects fires one shot. Taps on the buttons are
            // left to their controls, which get the touch through the layer manager.
            Gestures.Tap[] taps = m_gestures.Taps;
            foreach (Gestures.Tap tap in taps)
            {
                if (!IsInButton(tap.x, tap.y))
                {
                    m_player.Shoot();
                }
            }
        }

        m_gestures.ClearGestures();
    }	
   
    /// <summary>
    /// Asks the motor to turn. Only if the motor accepts does the left button take its activated
    /// look and the right one hide. The bool result lets callers fall back to a lane change.
    /// </summary>
    private bool TurnLeft()
    {
        if (!m_player.Motor.TurnLeft())
        {
            return false;
        }

        m_turnButtonTimer = _TurnButtonActivatedTime;
        m_onKeepTurnButton = true;
        m_turnLeftButton.SetActivated();
        m_turnRightButton.SetVisible(false);

        return true;
    }
	
    /// <summary>
    /// Mirror of TurnLeft for the right side.
    /// </summary>
    private bool TurnRight()
    {
        if (!m_player.Motor.TurnRight())
        {
            return false;
        }
		
        m_turnButtonTimer = _TurnButtonActivatedTime;
        m_onKeepTurnButton = true;
        m_turnRightButton.SetActivated();
        m_turnLeftButton.SetVisible(false);
		
        return true;
    }
	
    /// <summary>
    /// Uses a kit only while the player is alive and below maxHealth, then heals by maxHealth.
    /// Healing depends on UseFirstAidKit's result, so nothing is healed when the inventory has no
    /// kit.
    /// </summary>
    private void UseMedkit()
    {
        if (!App.LStates.Player_Dead && m_player.Health.health < m_player.Health.maxHealth)
        {
            if (m_player.Inventory.UseFirstAidKit())
            {
                m_player.Health.Heal(m_player.Health.maxHealth);
            }
        }
    }

    /// <summary>
    /// Ignored while dead. In the tutorial the Tutorial decides, and it throws only at its grenade
    /// step.
    /// </summary>
    private void ThrowGrenade()
    {
        if (App.LStates.Player_Dead)
            return;
        if (m_tutorial == null)
        {
            m_player.Attack.ThrowGrenade();
        }
        else
        {
            m_tutorial.ThrowGrenade();
        }
    }
    /// <summary>
    /// Action of the shocker button. It is ignored while dead and does nothing during the tutorial.
    /// </summary>
    private	void UseItem()
    {
        if (App.LStates.Player_Dead)
            return;
        if (m_tutorial == null)
        {
            m_player.Attack.UseItem();
        }
    }
    /// <summary>
    /// Checks a point against each action button rect from Init in turn. It is used to keep button
    /// taps from shooting, both here and in the tutorial.
    /// </summary>
    private bool IsInButton(int x, int y)
    {
        Vector2 pos = new Vector2(x, y);
        for (int i = 0; i < m_buttonRects.Length; i++)
        {
            if (m_buttonRects[i].Contains(pos))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Feeds raw touches to the layer manager, so controls register presses, and to the gesture
    /// recognizer. It then dispatches, by name, the events the controls raised.
    /// </summary>
    private void ProcessHud()
    {   
        Touch[] touches = m_touchProcessor.touches;
        foreach (Touch touch in touches)
        {
            switch (touch.phase)
            {
                case Touch.Phase.Begin:
                    m_layerManager.OnTouchBegin(touch.id, touch.x, touch.y, touch.deltaTime);
                    // In touch-turn mode, a touch that begins on a turn rect starts the turn at
                    // once. When the turn succeeds, break leaves the switch before AddTouch, so
                    // the same touch cannot also become a tap that shoots. If the left turn fails,
                    // the right rect is still tried.
                    if (m_touchTurnMode && m_tutorial == null &&
                        !m_player.Motor.OnTurn && !m_onKeepTurnButton)
                    {
                        if (m_leftTurnButtonRect.Contains(new Vector2(touch.x, touch.y)))
                        {
                            if (TurnLeft())
                                break;
                        }
                        if (m_rightTurnButtonRect.Contains(new Vector2(touch.x, touch.y)))
                        {
                            if (TurnRight())
                                break;
                        }
                    }
                    m_gestures.AddTouch(touch);
                    break;
                case Touch.Phase.Move:
                    m_layerManager.OnTouchMove(touch.id, touch.x, touch.y, touch.deltaTime);
                    m_gestures.AddTouch(touch);
                    break;
                case Touch.Phase.End:
                    m_layerManager.OnTouchEnd(touch.id, touch.x, touch.y, touch.deltaTime);
                    m_gestures.AddTouch(touch);
                    break;
                case Touch.Phase.Abort:
                    m_layerManager.OnTouchAbort(touch.id, touch.x, touch.y, touch.deltaTime);
                    m_gestures.AddTouch(touch);
                    break;
            }
        }

        // Takes the events the controls raised and clears the manager's queue before dispatching
        // them.
        Event[] events = m_layerManager.events;
        m_layerManager.ClearEvents();
        foreach (Event ev in events)
        {
            switch (ev.name)
            {
                case "firstAidKit":
                    {
                        UseMedkit();
                        break;
                    }
                case "grenade":
                    {
                        ThrowGrenade();
                        break;
                    }
                case "useItem":
                    {
                        UseItem();
                        break;
                    }
                case "pause":
                    {
                        SetPause(true);
                        break;
                    }

                // Sent by the pause screen. Unpauses, closes the screen and resumes the 3D sounds
                // that SetPause(true) paused.
                case "resume":
                    {
                        SetPause(false);
                        DestroyScreen();
                        Sound.UnpauseAllGame3DSounds();
                        break;
                    }
                // Restart from the pause screen records the restart with the account, using the
                // inventory and level stats, and saves before reloading. The survival and defeat
                // restarts below skip this record, and the defeat restart ends the level first.
                case "do_restart":
                    {
                        App.account.OnRestartLevel(m_player.Inventory, m_level, App.LStates);
                        App.account.Save();
                        SetPause(false);
                        App.RestartCurrentGameLevel();
                        break;
                    }
                case "hud_survivalRestart":
                    {
                        SetPause(false);
                        App.RestartCurrentGameLevel();
                        break;
                    }
                case "do_defeatRestart":
                    {
                        SetPause(false);
                        m_generatedLevel.EndLevel();
                        App.RestartCurrentGameLevel();
                        break;
                    }
                // Defeat exit to the map. When the static counter is 2, 5, 8 and so on, the map
                // shows the buy-or-upgrade window; otherwise it shows the offer window and an ad
                // is preloaded. For example, the third defeat exit counted here shows
                // buy-or-upgrade.
                case "do_defeatGoMap":
                    {
                        m_generatedLevel.EndLevel();
                        if (m_buyOrUpgradeCount % 3 == 2)
                            Screen_Map.ShowBuyOrUpgradeWindow();
                        else {
                            Screen_Map.ShowOfferWindow();
                            pellavel.ads.AdManager.LoadReturnToMap();
                        }
                        m_buyOrUpgradeCount++;
                        App.LoadMainMenu(DR_Menu.MenuScreen.Map, null, true);
                        break;
                    }
                
                // Leaving from the pause screen records the leave with the account, using the
                // inventory and level stats, before the map loads.
                case "go_map":
                    {
                        App.account.OnLeaveLevel(m_player.Inventory, m_level, App.LStates);
                        pellavel.ads.AdManager.LoadReturnToMap();
                        App.LoadMainMenu(DR_Menu.MenuScreen.Map, null, true);
                        break;
                    }
                // Resurrect purchase. The price is recomputed from App.LStates.Player_Resurrect,
                // and a mismatch with the shop item's price is passed to DR_STAT.OnCHD. The
                // recomputed price is the one checked and charged. Nothing is spent if money is
                // short or the level refuses to resurrect. On success the money is spent and
                // saved, then the pause, death flag and screen are cleared.
                case "buy_item":
                    {
                        if (ev.param is Screen_Shop.ItemToBuy)
                        {
                            Screen_Shop.ItemToBuy itemToBuy = ev.param as Screen_Shop.ItemToBuy;
                            if (itemToBuy.shopItem == null)
                            {
                                break;
                            }
                            Money price = App.account.CalcResurrectCost(App.LStates.Player_Resurrect);
                            if (price != itemToBuy.shopItem.price)
                                DR_STAT.OnCHD("resurrect", price, itemToBuy.shopItem.price);
                            if (App.account.money.Insufficient(price))
                            {
                                break;
                            }
                            if (!m_generatedLevel.Resurrect(price.coins))
                            {
                                break;
                            }
                            App.account.SpendMoney(price);
                            App.account.Save();
                            SetPause(false);
                            m_onDeath = false;
                            DestroyScreen();
                        }
                        break;
                    }
                case "cancel":
                    {
                        DestroyDialog();
                        break;
                    }
                case "screen_shop":
                    {
                        OpenShopScreen();
                        break;
                    }
                case "close_shop":
                    {
                        DestroyShopScreen();
                        break;
                    }
                case "skip_tutorial":
                    {
                        ShowTutorialSkipDialog();
                        break;
                    }
                // Skipping ends the level. The tutorial is unpaused first, so its pause does not
                // outlive it.
                case "do_skip_tutorial":
                    {
                        if (m_tutorial != null)
                        {
                            m_tutorial.Pause(false);
                        }
                        m_generatedLevel.EndLevel();
                        break;
                    }
                case "exitGame_hud":
                    {
                        Application.Quit();
                        break;
                    }
                case "cancelDialog_hud":
                    {
                        if (m_tutorial != null)
                        {
                            m_tutorial.Pause(false);
                        }
                        DestroyDialog();
                        break;
                    }
                case "tutorial_continue":
                    {
                        if (m_tutorial != null)
                        {
                            m_tutorial.Pause(false);
                        }
                        DestroyDialog();
                        break;
                    }
                // Any other event goes to the open screen. With no screen open, only
                // closeThisWindow is handled: it closes the Window passed as the event param.
                default:
                    {
                        if (m_screen != null)
                        {
                            m_screen.OnEvent(ev);
                        }
                        else if (ev.name == "closeThisWindow")
                        {
                            Window window = ev.param as Window;
                            if (window != null)
                            {
                                window.CloseWindow();
                            }
                        }
                        break;
                    }
            }
        }
    }
    /// <summary>
    /// While paused, only the layers and the open screen update, so counters, tips, reload and
    /// mission toasts freeze. Otherwise it updates turn buttons, lives, level progress, inventory
    /// counters, the reload animation, missions and tips, and finally the layer manager.
    /// </summary>
    private void UpdateHud()
    {
        if (m_paused)
        {
            m_layerManager.ManualUpdate();
            if (m_screen != null)
            {
                m_screen.ManualUpdate();
            }
            return;
        }

        // Death hides both turn buttons and ends any activated hold.
        if (App.LStates.Player_Dead)
        {
            m_onKeepTurnButton = false;
            m_turnLeftButton.SetVisible(false);
            m_turnRightButton.SetVisible(false);
        }
        else if (m_onKeepTurnButton)
        {
            // The hold ends only when the timer has run out and the motor reports the turn has
            // begun. With a 0.5 s hold and a turn that begins at 0.7 s, the buttons hide at 0.7 s.
            m_turnButtonTimer -= App.gameDeltaTime;
            if (m_turnButtonTimer <= 0 && m_player.Motor.TurnBegun)
            {
                m_onKeepTurnButton = false;
                m_turnLeftButton.Reset();
                m_turnLeftButton.SetVisible(false);
                m_turnRightButton.Reset();
                m_turnRightButton.SetVisible(false);
            }
        }
        else if (!m_player.Motor.OnTurn && m_tutorial == null)
        {
            // show turn buttons some distance before the turn
            if (m_turnLeftButton != null)
            {
                // This visibility rule applies only outside the tutorial and while no turn is
                // running. A button shows when its turn segment lies within (0,
                // _TurnButtonsBlinkDistance] ahead, or else while the track allows that turn. With
                // blink distance 20, a distance of 15 shows it, while 0 shows it only if
                // CanTurn_Left holds. A button gets its own update only while shown.
                float distance = m_player.Motor.TrackFollower.DistanceToTurnSegment_Left;
                bool show = false;
                if (distance > 0 && distance <= _TurnButtonsBlinkDistance)
                    show = true;
                else
                    show = m_player.Motor.TrackFollower.CanTurn_Left;
                m_turnLeftButton.SetVisible(show);
                if (show)
                {
                    m_turnLeftButton.ManualUpdate();
                }
            }
            if (m_turnRightButton != null)
            {
                float distance = m_player.Motor.TrackFollower.DistanceToTurnSegment_Right;
                bool show = false;
                if (distance > 0 && distance <= _TurnButtonsBlinkDistance)
                    show = true;
                else
                    show = m_player.Motor.TrackFollower.CanTurn_Right;
                m_turnRightButton.SetVisible(show);
                if (show)
                {
                    m_turnRightButton.ManualUpdate();
                }
            }
        }
	
        // Cell j shows when j is below the rounded health. For example, health 2.6 rounds to 3 and
        // lights cells 0 to 2. The loop also stops at the number of cells actually created.
        int currentHealth = Mathf.RoundToInt(m_player.Health.health);
        for (int i = Mathf.Min(m_player.Health.maxHealth, m_livesCells.Count), j = 0; j < i; j++)
        {
            Image image = m_livesCells[j];
            image.visible = (j < currentHealth);
        }
        if (m_levelProgress != null)
        {
            int currentLocalProgress = 0;
            switch (m_levelType)
            {
                // The fill width is the full rect width times m_currentProgress, truncated to an
                // int; 200 × 0.35 gives 70. The icon is centred horizontally on the fill's right
                // end and vertically on the bar.
                case LevelProgress.LevelType.Distance:
                    {
                        Rect r = m_progressIndicatorRect;
                        r.width = (int)(m_progressIndicatorRect.width * m_currentProgress);
                        m_levelProgressIndicator.SetRect(r);
                        Rect ir = _LevelProgressDistanceIcon.rect.rect;
                        ir.x = r.x + r.width - ir.width * 0.5f;
                        ir.y = r.y + r.height * 0.5f - ir.height * 0.5f;
                        m_levelProgressIcon.SetRect(ir);
                        break;
                    }
                case LevelProgress.LevelType.Sweep:
                    {
                        Rect r = m_progressIndicatorRect;
                        r.width = (int)(m_progressIndicatorRect.width * m_currentProgress);
                        m_levelProgressIndicator.SetRect(r);
                        Rect ir = _LevelProgressDistanceIcon.rect.rect;
                        ir.x = r.x + r.width - ir.width * 0.5f;
                        ir.y = r.y + r.height * 0.5f - ir.height * 0.5f;
                        m_levelProgressIcon.SetRect(ir);
                        break;
                    }
                case LevelProgress.LevelType.Collect:
                    {
                        // The shown value is capped at the target, so 23 food with target 20 shows
                        // 20.
                        int progress = m_player.Inventory.food;
                        if (progress > m_levelTargetValue)
                            progress = m_levelTargetValue;
                        m_levelCounter.Value = progress;
                        break;
                    }
                case LevelProgress.LevelType.Kill:
                    {
                        int progress = App.LStates.totalZombieKilled;
                        if (progress > m_levelTargetValue)
                            progress = m_levelTargetValue;
                        m_levelCounter.Value = progress;
                        break;
                    }
                // Each survival type picks the statistic it is measured by into
                // currentLocalProgress. That value feeds the survival counter and the next-point
                // logic below.
                case LevelProgress.LevelType.Distance_Survival:
                    currentLocalProgress = App.LStates.metersRunned;
                    break;
                case LevelProgress.LevelType.NoWeapon_Survival:
                    currentLocalProgress = App.LStates.metersRunned;
                    break;
                case LevelProgress.LevelType.Kill_Survival:
                    currentLocalProgress = App.LStates.totalZombieKilled;
                    break;
                case LevelProgress.LevelType.Collect_Survival:
                    currentLocalProgress = App.LStates.foodCollected;
                    break;
                case LevelProgress.LevelType.Backpack_Survival:
                    // The counter is capped at the backpack slot count, so 7 boxes with 5 slots
                    // shows 5. This type writes the counter directly instead of going through
                    // currentLocalProgress.
                    m_survivalCounter.Value = Mathf.Min(App.LStates.randomBoxPicked, App.account.backpackSlotCount);
                    break;
                case LevelProgress.LevelType.Cash_Survival:
                    currentLocalProgress = App.LStates.cashPicked;
                    break;
            }
            if (m_survival)
            {
                m_survivalCounter.Value = currentLocalProgress;

                // The next point moves on by at most one per update, and only when a later point
                // exists. The left counter shows what remains, or the point's own value once it is
                // reached or passed. With points 100 and 250 and progress 120, the index moves to
                // 250 and 130 shows. At 300 on the last point, 250 shows.
                if (m_nextPointIndex >= 0 && m_nextPointIndex < m_nextPoints.Count)
                {
                    NextPoint nextPoint = m_nextPoints[m_nextPointIndex];
                    if (nextPoint.value <= currentLocalProgress && m_nextPointIndex + 1 < m_nextPoints.Count)
                    {
                        m_nextPointIndex++;
                        nextPoint = m_nextPoints[m_nextPointIndex];
                        UpdateNextPoint();
                    }
                    m_survivalNextPointLeftCounter.Value = (nextPoint.value - currentLocalProgress) > 0 ? (nextPoint.value - currentLocalProgress) : nextPoint.value;
                }
            }
        }
        PlayerInventory inventory = m_player.Inventory;
        m_firstAidKitCounter.Value = inventory.firstAidKit;
        m_grenadeCounter.Value = inventory.grenades;
        m_ammoInClipCounter.Value = inventory.ammoInClip;
        // The total counter shows ammo outside the clip: 40 total with 10 in the clip shows 30.
        m_totalAmmoCounter.Value = inventory.totalAmmo - inventory.ammoInClip;

        if (m_batteryCounter != null)
        {
            m_batteryCounter.Value = inventory.batteries;
        }
	
        // The reload display follows the attack's onReload flag, and m_onReload remembers what is
        // on screen. When a reload starts, frame 0 and the title appear and both timers reset.
        // When it ends, or the player dies, the current frame and the title are hidden.
        if (!m_player.Attack.onReload || App.LStates.Player_Dead)
        {
            if (m_onReload)
            {
                ShowReload(m_reloadIndex, false);
                ShowReloadTitle(false);
                m_onReload = false;
            }
        }
        else
        {
            if (!m_onReload)
            {
                ShowReload(0, true);
                ShowReloadTitle(true);
                m_reloadTime = 0;
                m_reloadIndex = 0;
                m_reloadTitleTime = 0;
                m_reloadTitleVisible = true;
                m_onReload = true;
            }
            else
            {
                float dt = App.gameDeltaTime;
				
                // Both timers subtract one interval instead of resetting, so leftover time carries
                // over. With a 0.1 s interval and dt 0.13, one frame advances and 0.03 remains. At
                // most one frame step happens per update, and the index wraps to 0 after the last
                // image.
                m_reloadTime += dt; 
                if (m_reloadTime >= _ReloadFPS)
                {	
                    m_reloadTime -= _ReloadFPS;
                    ShowReload(m_reloadIndex, false);
                    m_reloadIndex++;
                    if (m_reloadIndex >= m_reload.Length)
                    {
                        m_reloadIndex = 0;
                    }
                    ShowReload(m_reloadIndex, true);
                }
				
                m_reloadTitleTime += dt;
                if (m_reloadTitleTime >= _ReloadTitleFPS)
                {
                    m_reloadTitleTime -= _ReloadTitleFPS;
                    m_reloadTitleVisible = !m_reloadTitleVisible;
                    ShowReloadTitle(m_reloadTitleVisible);
                }
            }
        }
	
        UpdateMission();
        UpdateTips();
	
        m_layerManager.ManualUpdate();
    }
	
    /// <summary>
    /// Picks which achievement tip to show and feeds the pickup tips. Priority runs survival
    /// checkpoint, then mass kill, then headshot, and a lower tip starts only when the higher ones
    /// are hidden. Pickup tips run on their own, one item at a time. At the end every tip advances
    /// by game delta time.
    /// </summary>
    private void UpdateTips()
    {
        bool massKillTipHidden = m_massKillTip.isHidden;
        bool headShotTipHidden = m_headShotTip.isHidden;
        bool survivalTipHidden = (m_survivalTip == null || m_survivalTip.isHidden);

        if (headShotTipHidden && massKillTipHidden && survivalTipHidden)
        {
            // Checkpoints are checked only while all three achievement tips are hidden. If several
            // are reached at once, only the last is announced. With [100, 200, 500] at index 0 and
            // distance 250, the loop stops at index 2, steps back to 1, shows 200, then moves on
            // to 2.
            if (m_survivalTip != null && m_survivialCheckPointIndex < m_survivalCheckPoints.Length)
            {
                int currentDistance = 0;
                // Only these level types map to a statistic here; any other type keeps 0.
                switch (m_levelType)
                {
                    case LevelProgress.LevelType.Distance_Survival:
                        currentDistance = App.LStates.metersRunned;
                        break;
                    case LevelProgress.LevelType.NoWeapon_Survival:
                        currentDistance = App.LStates.metersRunned;
                        break;
                    case LevelProgress.LevelType.Kill_Survival:
                        currentDistance = App.LStates.totalZombieKilled;
                        break;
                    case LevelProgress.LevelType.Collect_Survival:
                        currentDistance = App.LStates.foodCollected;
                        break;
                }
                if (m_survivalCheckPoints[m_survivialCheckPointIndex]._Distance <= currentDistance)
                {
                    while (m_survivialCheckPointIndex < m_survivalCheckPoints.Length &&
                           m_survivalCheckPoints[m_survivialCheckPointIndex]._Distance <= currentDistance)
                    {
                        m_survivialCheckPointIndex++;
                    }
                    m_survivialCheckPointIndex--;
                    // In a tournament the tip shows the number of checkpoints from this one to the
                    // end instead of a distance. For example, three checkpoints at index 1 shows
                    // 2.
                    m_survivalTip.SetValue(m_tournament ?
                        (m_survivalCheckPoints.Length - m_survivialCheckPointIndex) :
                        m_survivalCheckPoints[m_survivialCheckPointIndex]._Distance);
                    m_survivalTip.Show();
                    m_survivialCheckPointIndex++;
                    survivalTipHidden = false;
                }
            }
            if (survivalTipHidden)
            {
                int killed = App.LStates.zombieKilled_Grenade;
                // The mass-kill tip needs at least 3 grenade kills since the last check. The
                // stored count updates every time this block runs, so smaller gains are absorbed.
                // With count 10, a total of 13 shows 3, while a total of 12 shows nothing and
                // moves the count to 12.
                if (killed - m_tipCounters.massKill.count > 2)
                {
                    m_tipCounters.massKill.tipCount = killed - m_tipCounters.massKill.count;
                    m_massKillTip.SetValue(m_tipCounters.massKill.tipCount);
                    m_massKillTip.Show();
                    massKillTipHidden = false;
                }
                m_tipCounters.massKill.count = killed;
            }
        }
        if (massKillTipHidden && survivalTipHidden)
        {
            // While the headshot tip is visible, new headshots add to its value and call Show
            // again, which keeps it on screen. While it slides out, new kills wait. Once it is
            // hidden, the value restarts from all kills since the last shown count, including
            // those made during the slide-out.
            int killed = App.LStates.zombieKilled_Headshot;

            if ((m_tipCounters.headShot.count != killed) && !m_headShotTip.onHide)
            {
                if (m_headShotTip.isHidden)
                {
                    m_tipCounters.headShot.tipCount = 0;
                }
                m_tipCounters.headShot.tipCount += (killed - m_tipCounters.headShot.count);
                m_tipCounters.headShot.count = killed;
                m_headShotTip.SetValue(m_tipCounters.headShot.tipCount);
                m_headShotTip.Show();
            }
        }
	
        // New pickups are taken from the player every update and queued. One is taken out only
        // when both pickup tips are hidden.
        Player.PickedItem[] lastPickedItems = m_player.GetAndClearLastPickedItems();
        if (lastPickedItems != null)
        {
            m_pickedItems.AddRange(lastPickedItems);
        }
        if (m_pickedItems.Count > 0 && m_pickedItemTip.isHidden && m_pickedCashTip.isHidden)
        {
            Player.PickedItem item = m_pickedItems[0];
            m_pickedItems.RemoveAt(0);
            dr.ui.Style_Image dataStyleImage = null;
            int count = item.count;
            string tipText = null;

            bool cash = false;
            switch (item.type)
            {
                case Pickable.Type.Ammo:
                    {
                        // Ammo pickups count clips. The tip value is clips × clipSize, and the
                        // image is chosen by a clip count of 1, 2 or 3.
                        count *= m_player.Inventory.clipSize;
                        switch (item.count)
                        {
                            case 1:
                                dataStyleImage = _PickedItemTip._Image != null ? _PickedItemTip._Image._Image : null;
                                break;
                            case 2:
                                dataStyleImage = _Ammo2TipImage;
                                break;
                            case 3:
                                dataStyleImage = _Ammo3TipImage;
                                break;
                            default:
                                App.Error("invalid pickable ammo count " + item.count);
                                break;
                        }
                        break;
                    }
                case Pickable.Type.Grenade:
                    {
                        dataStyleImage = _GrenadeTipImage;
                        break;
                    }
                case Pickable.Type.FirstAidKit:
                    {
                        dataStyleImage = _MedKitTipImage;
                        break;
                    }
                case Pickable.Type.Food:
                    {
                        // Food in Collect_Survival gets no image, so no tip appears for it there.
                        if (m_levelType != LevelProgress.LevelType.Collect_Survival)
                        {
                            dataStyleImage = _FoodTipImage;
                        }
                        break;
                    }
                case Pickable.Type.Random:
                    {
                        // Backpack pickups show no number, only text of picked boxes over slots,
                        // such as 3/5. Past the slot count the text is capped and the
                        // full-backpack image is used, so 6 boxes with 5 slots shows 5/5.
                        count = 0;
                        int randomCount = App.LStates.randomBoxPicked;
                        if (randomCount <= App.account.backpackSlotCount)
                        {
                            dataStyleImage = _RandomTipImage;
                        }
                        else
                        {
                            randomCount = App.account.backpackSlotCount;
                            dataStyleImage = _BackpackFullTipImage;
                        }
                        tipText = randomCount.ToString() + '/' + App.account.backpackSlotCount;
                        break;
                    }
                case Pickable.Type.Cash:
                    {
                        cash = true;
                        // The cash image is chosen by matching the amount against the three cash
                        // bonus prefabs in order. An unmatched amount is reported and gets no
                        // image, so no tip.
                        if (_Cash1Bonus && _Cash1Bonus.amount == item.count && _PickedCashTip._Image != null)
                        {
                            dataStyleImage = _PickedCashTip._Image._Image;
                        }
                        else if (_Cash2Bonus && _Cash2Bonus.amount == item.count)
                        {
                            dataStyleImage = _Cash2TipImage;
                        }
                        else if (_Cash3Bonus && _Cash3Bonus.amount == item.count)
                        {
                            dataStyleImage = _Cash3TipImage;
                        }
                        else
                            App.Error("invalid cash amount " + item.count);
                        break;
                    }
            }

            // A tip appears only for an image style that has a texture. Otherwise the item has
            // already been taken from the queue and is dropped.
            if (dataStyleImage != null && dataStyleImage._Texture)
            {
                if (!cash)
                {
                    m_pickedItemTip.SetImageUV(UI.CalcUVRect(dataStyleImage._UV, dataStyleImage._Texture));
                    m_pickedItemTip.SetValue(count);
                    m_pickedItemTip.SetText(tipText);
                    m_pickedItemTip.Show();
                }
                else
                {
                    m_pickedCashTip.SetImageUV(UI.CalcUVRect(dataStyleImage._UV, dataStyleImage._Texture));
                    m_pickedCashTip.SetValue(count);
                    m_pickedCashTip.Show();
                }
            }
        }

        // All tips advance on game delta time, so they stop moving while the game runs slowed or
        // paused.
        float dt = App.gameDeltaTime;
        m_headShotTip.ManualUpdate(dt);
        m_massKillTip.ManualUpdate(dt);

        if(m_survivalTip != null)
        {
            m_survivalTip.ManualUpdate(dt); 
        }
        m_pickedItemTip.ManualUpdate(dt);
        m_pickedCashTip.ManualUpdate(dt);
    }
    /// <summary>
    /// Spots newly completed mission tasks by saving their three flags, running
    /// App.account.UpdateMission, and comparing the results. Each changed task, and a newly
    /// complete mission, queues a toast. The queue head then runs a state machine: wait, build the
    /// widget on a fresh layer, slide in, display, slide out, destroy.
    /// </summary>
    private void UpdateMission()
    {
        if (m_paused)
            return;

        MissionState cm = App.account.mission;
        bool[] completed = new bool[3];
        for (int i = 0; i < 3; i++)
        {
            completed[i] = cm.IsTaskComplete(i);
        }

        App.account.UpdateMission(App.LStates);

        // Task toasts are queued only when a task widget prefab is set.
        if (_MissionTaskWidget)
        {
            for (int i = 0; i < 3; i++)
            {
                if (completed[i] != cm.IsTaskComplete(i))
                {
                    MissionComplete mc = new MissionComplete();
                    mc.missionIndex = i;
                    mc.state = MissionComplete.State.Created_Task;
                    mc.displayTime = 0;
                    m_showMisstionComplete.Add(mc);
                }	
            }
        }

        // Queued once, when the whole mission becomes complete during this level and a completion
        // widget prefab is set.
        if (!m_missionCompleteShown &&
             _MissionCompleteWidget &&
            cm.complete)
        {
            m_missionCompleteShown = true;
            MissionComplete mc = new MissionComplete();
            mc.state = MissionComplete.State.Created_Mission;
            m_showMisstionComplete.Add(mc);
        }

        if (m_showMisstionComplete.Count > 0)
        {
            // show mission complete info
            MissionComplete mc = m_showMisstionComplete[0];
            float dt = App.gameDeltaTime;
            switch (mc.state)
            {
                // displayTime first counts the wait before the toast appears. It is reset to 0
                // when the slide-in ends and then counts display time.
                case MissionComplete.State.Created_Task:
                    {
                        mc.displayTime += dt;
                        if (mc.displayTime < _MissionTaskWidgetDelay)
                        {
                            break;
                        }
                        Widget_MissionTask w = Instantiate(_MissionTaskWidget) as Widget_MissionTask;
                        if (w && CreateMissionTaskLayer())
                        {
                            mc.widget = w;
                            w.Init(cm, mc.missionIndex, _MissionTaskWidgetPos, UI.screenRect, m_missionTaskLayer);
                            Rect wr = new Rect(_MissionTaskWidgetPos._X, _MissionTaskWidgetPos._Y, w._Width, w._Height);
                            wr = UI.CalcRelativeRect(wr, _MissionTaskWidgetPos._HAlign, _MissionTaskWidgetPos._VAlign, _MissionTaskWidgetPos._Scale, UI.screenRect);
                            // height is the widget's bottom edge on screen: rect y plus height,
                            // rounded up, so y 10 and height 60 give 70. The layer starts at -70
                            // and slides to 0, and moving it back to -70 hides it again.
                            mc.height = Mathf.CeilToInt(wr.height + wr.y);
                            mc.movePos = new LerpFloat();
                            mc.movePos.Reset(-mc.height, 0, _MissionTaskWidgetAppearTime);
                            m_missionTaskLayer.SetXY(0, -mc.height, false);
                            mc.state = MissionComplete.State.Appear;
                            UI.PlaySound(_MissionTaskSound);
                        }
                        else
                        {
                            // If the widget or its layer cannot be created, the entry is dropped
                            // and the next one gets its turn on a later update.
                            m_showMisstionComplete.RemoveAt(0);
                        }
                        break;
                    }
                // The whole-mission toast has no start delay and plays its own sound.
                case MissionComplete.State.Created_Mission:
                    {
                        Widget_MissionComplete w = Instantiate(_MissionCompleteWidget) as Widget_MissionComplete;
                        if (w && CreateMissionTaskLayer())
                        {
                            mc.widget = w;
                            w.Init(cm, _MissionTaskWidgetPos, UI.screenRect, m_missionTaskLayer);
                            Rect wr = new Rect(_MissionTaskWidgetPos._X, _MissionTaskWidgetPos._Y, w._Width, w._Height);
                            wr = UI.CalcRelativeRect(wr, _MissionTaskWidgetPos._HAlign, _MissionTaskWidgetPos._VAlign, _MissionTaskWidgetPos._Scale, UI.screenRect);
                            mc.height = Mathf.CeilToInt(wr.height + wr.y);
                            mc.movePos = new LerpFloat();
                            mc.movePos.Reset(-mc.height, 0, _MissionTaskWidgetAppearTime);
                            m_missionTaskLayer.SetXY(0, -mc.height, false);
                            mc.state = MissionComplete.State.Appear;
                            UI.PlaySound(_MissionCompleteSound);
                        }
                        else
                        {
                            m_showMisstionComplete.RemoveAt(0);
                        }
                        break;
                    }
                // The layer y follows the rounded lerp value until the lerp reports its end.
                case MissionComplete.State.Appear:
                    {
                        mc.movePos.Update(dt);
                        m_missionTaskLayer.SetXY(0, Mathf.RoundToInt(mc.movePos.Value), false);
                        if (mc.movePos.OnEnd)
                        {
                            mc.displayTime = 0;
                            mc.state = MissionComplete.State.Display;
                        }
                        break;
                    }
                // The toast stays for _MissionTaskWidgetDisplayTime, then the same lerp is reset
                // to run from 0 back to -height.
                case MissionComplete.State.Display:
                    {
                        mc.displayTime += dt;
                        if (mc.displayTime >= _MissionTaskWidgetDisplayTime)
                        {
                            mc.movePos.Reset(0, -mc.height, _MissionTaskWidgetAppearTime);
                            mc.state = MissionComplete.State.Disappear;
                        }
                        break;
                    }
                // After the slide-out, the widget object and the mission layer are destroyed,
                // which frees the queue for the next toast.
                case MissionComplete.State.Disappear:
                    {
                        mc.movePos.Update(dt);
                        m_missionTaskLayer.SetXY(0, Mathf.RoundToInt(mc.movePos.Value), false);
                        if (mc.movePos.OnEnd)
                        {
                            GameObject.DestroyImmediate(mc.widget.gameObject);
                            m_showMisstionComplete.RemoveAt(0);
                            m_layerManager.DestroyLayer(m_missionTaskLayer.name);
                            m_missionTaskLayer = null;
                        }
                        break;
                    }
            }
        }
    }
	
    /// <summary>
    /// Keeps at most one mission layer: any old layer is destroyed before a new one is created on
    /// the upper render layer. Returns whether creation worked.
    /// </summary>
    private bool CreateMissionTaskLayer()
    {
        if (m_missionTaskLayer != null)
        {
            m_layerManager.DestroyLayer(m_missionTaskLayer.name);
            m_missionTaskLayer = null;
        }
        m_missionTaskLayer = m_layerManager.CreateLayer("hud_mission", Renderer2D.RenderLayer.Layer1);
        return (m_missionTaskLayer != null);
    }

#region screen
    /// <summary>
    /// Pausing lowers the music, opens the pause or death HUD screen, pauses the game and pauses 3D
    /// sounds. Unpausing closes the screen, resumes the game and restores full music volume. A call
    /// with the current state does nothing.
    /// </summary>
    private void SetPause(bool pause)
    {
        if (m_paused == pause)
        {
            return;
        }
        if (!pause)
        {
            DestroyScreen();
            m_paused = false;
            App.PauseGame(false);
            Sound.SetMusicVolumeMultiplier(1);
        }
        else
        {
            Sound.SetMusicVolumeMultiplier(Constants.musicVolume_Pause);
            // If a screen is already open, only the music is lowered and m_paused is left as it
            // was.
            if (m_screen != null)
            {
                return;
            }
            CreateHUDScreen(true);
            m_paused = true;
            App.PauseGame(true);
            Sound.PauseAllGame3DSounds();
        }
    }
	
    /// <summary>
    /// Loads the HUD screen prefab from Resources and instantiates it. Its type follows m_onDeath,
    /// so the same call builds either the death or the pause screen. first turns on its opening
    /// animation. It returns quietly if loading or instantiation fails.
    /// </summary>
    private void CreateHUDScreen(bool first)
    {
        Screen_HUD sourceHUDScreen = Resources.Load("Screens/HUD", typeof(Screen_HUD)) as Screen_HUD;
        if (!sourceHUDScreen)
        {
            return;
        }

        Screen_HUD hudScreen = Instantiate(sourceHUDScreen) as Screen_HUD;
        if (!hudScreen)
        {
            return;
        }

        Screen_HUD.Params sp = new Screen_HUD.Params();
        sp.type = m_onDeath ?
            Screen_HUD.Params.Type.Death :
            Screen_HUD.Params.Type.Pause;
        sp.level = m_level;
        sp.animated = first;

        hudScreen.Init(CreateLayer, DestroyLayer, sp);

        m_screen = hudScreen;
    }
#endregion	
    
#region dialog
    /// <summary>
    /// Pauses the tutorial before asking. The yes event ends the level, and the no event resumes
    /// the tutorial and closes the dialog.
    /// </summary>
    private void ShowTutorialSkipDialog()
    {
        if (m_tutorial != null)
        {
            m_tutorial.Pause(true);
        }
        CreateYesNoDialog("ARE YOU SURE TO SKIP TUTORIAL", "AND MISS INTERESTING THINGS?", new Event("do_skip_tutorial"), new Event("cancelDialog_hud"));
    }
    private void ShowExitDialog()
    {
        if (m_tutorial != null)
        {
            m_tutorial.Pause(true);
        }

        CreateYesNoDialog("Do you sure you want to", "quit the game?", new Event("exitGame_hud"), new Event("cancelDialog_hud"));
    }

    /// <summary>
    /// Used when the app is sent to the background during the tutorial. Continue sends
    /// tutorial_continue, which resumes the tutorial and closes the dialog.
    /// </summary>
    private void ShowTutorialPauseDialog()
    {
        if (m_tutorial != null)
        {
            m_tutorial.Pause(true);
        }
        CreateOkDialog("PAUSED", string.Empty, new Event("tutorial_continue"));
    }

    /// <summary>
    /// Replaces any open dialog. The answer arrives later through ProcessHud as one of the two
    /// events.
    /// </summary>
    private void CreateYesNoDialog(string text1, string text2, Event yesEvent, Event noEvent)
    {
        DestroyDialog();
        if (!_YesNoDialog)
        {
            return;
        }
        Window_Dialog_YesNo dialog = Instantiate(_YesNoDialog) as Window_Dialog_YesNo;
        if (!dialog)
        {
            return;
        }
        dialog.Init(text1, text2, yesEvent, noEvent, CreateLayer, DestroyLayer);
        m_dialog = dialog;
    }

    private void CreateOkDialog(string text1, string text2, Event okEvent)
    {
        DestroyDialog();
        if (!_OkDialog)
        {
            return;
        }
        Window_Dialog_Ok dialog = Instantiate(_OkDialog) as Window_Dialog_Ok;
        if (!dialog)
        {
            return;
        }
        dialog.Init(text1, text2, okEvent, CreateLayer, DestroyLayer);
        m_dialog = dialog;
    }

    /// <summary>
    /// Also clears pending gestures, so touches made on the dialog are not replayed as swipes or
    /// shots.
    /// </summary>
    private void DestroyDialog()
    {
        if (!m_dialog)
        {
            return;
        }
        Destroy(m_dialog.gameObject);
        m_dialog = null;
        m_gestures.ClearGestures();
    }
	
    /// <summary>
    /// In the tutorial, death never opens a screen; the tutorial resurrects the player at its last
    /// track point. Otherwise it runs once until a resurrect clears m_onDeath. Any pause is lifted
    /// first so its screen closes, and m_onDeath is set before CreateHUDScreen so the death version
    /// is built.
    /// </summary>
    public override void ShowDeathScreen()
    {
        if (m_tutorial != null)
        {
            m_tutorial.Resurrect(m_generatedLevel);
            return;
        }

        if (m_onDeath)
        {
            return;
        }   
        if (m_paused)
        {
            SetPause(false);
        }
        Sound.SetMusicVolumeMultiplier(Constants.musicVolume_Pause);
        m_onDeath = true;
        CreateHUDScreen(true);
        m_paused = true;
        App.PauseGame(true);
        Sound.PauseAllGame3DSounds();
    }
#endregion
#region shop
    /// <summary>
    /// Replaces the current screen with a bank-only shop, then hides and disables the HUD and
    /// mission layers. DestroyScreen turns them back on.
    /// </summary>
    private void OpenShopScreen()
    {
        DestroyScreen();
        if (!_ShopScreen)
        {
            return;
        }
        m_screen = Instantiate(_ShopScreen) as Screen;
        if (!m_screen)
        {
            return;
        }

        Screen_Shop.Params sp = new Screen_Shop.Params();
        sp.onlyBank = true;

        m_screen.Init(CreateLayer, DestroyLayer, sp);
        m_hudLayer.visible = false;
        m_hudLayer.enabled = false;
        if (m_missionTaskLayer != null)
        {
            m_missionTaskLayer.visible = false;
            m_missionTaskLayer.enabled = false;
        }
    }
	
    /// <summary>
    /// Tears down the open screen and shows and enables the HUD and mission layers again. It does
    /// nothing when no screen is open.
    /// </summary>
    private void DestroyScreen()
    {
        if (!m_screen)
        {
            return;
        }
        m_screen.ManualDestroy();
        DestroyImmediate(m_screen.gameObject);
        m_screen = null;
        m_hudLayer.visible = true;
        m_hudLayer.enabled = true;
        if (m_missionTaskLayer != null)
        {
            m_missionTaskLayer.visible = true;
            m_missionTaskLayer.enabled = true;
        }
    }
	
    /// <summary>
    /// Closing the shop returns to a pause or death HUD screen, built without the opening
    /// animation.
    /// </summary>
    private void DestroyShopScreen()
    {
        DestroyScreen();
        CreateHUDScreen(false);
    }
#endregion
    /// <summary>
    /// Index checks make a stale or out-of-range frame index a no-op.
    /// </summary>
    private void ShowReload(int reloadIndex, bool visible)
    {
        if (reloadIndex < 0 || reloadIndex >= m_reload.Length)
        {
            return;
        }
        Image image = m_reload[reloadIndex];
        if (image != null)
        {
            image.visible = visible;
        }
    }
	
    private void ShowReloadTitle(bool visible)
    {
        if (m_reloadTitle != null)
        {
            m_reloadTitle.visible = visible;
        }
    }

	
    /// <summary>
    /// Builds the survival targets: up to three cups from the reward indices (out-of-range indices
    /// are skipped), the player's own best score for this level, and every opponent with a positive
    /// score. It then sorts them by value. It does nothing when the level progress is not a
    /// LevelProgress_Survivial or has no stages.
    /// </summary>
    private void CreateSurvivalNextPoints()
    {
        LevelProgress_Survivial survivalLevelProgress = m_levelProgress as LevelProgress_Survivial;
        if (!survivalLevelProgress || survivalLevelProgress._SurvivialStages == null)
        {
            return;
        }

        if (survivalLevelProgress._BronzeCupIndex >= 0 && survivalLevelProgress._BronzeCupIndex < survivalLevelProgress._Rewards.Length)
            m_nextPoints.Add(new NextPoint(_BronzeCup, survivalLevelProgress._Rewards[survivalLevelProgress._BronzeCupIndex]._Distance));

        if (survivalLevelProgress._SilverCupIndex >= 0 && survivalLevelProgress._SilverCupIndex < survivalLevelProgress._Rewards.Length)
            m_nextPoints.Add(new NextPoint(_SilverCup, survivalLevelProgress._Rewards[survivalLevelProgress._SilverCupIndex]._Distance));

        if (survivalLevelProgress._GoldCupIndex >= 0 && survivalLevelProgress._GoldCupIndex < survivalLevelProgress._Rewards.Length)
            m_nextPoints.Add(new NextPoint(_GoldCup, survivalLevelProgress._Rewards[survivalLevelProgress._GoldCupIndex]._Distance));

        string levelName = m_level._LevelID;
        int score = App.scores.GetLevelScore(levelName);
        // The player's own entry uses the player name cut to the configured length and the social
        // profile picture, if one has been loaded.
        if (score > 0)
            m_nextPoints.Add(new NextPoint(App.scores.playerName.GetName(_SurvivalNextPointFriendNameMaxLen), dr.Facebook.hasPlayer && dr.Facebook.player.gotPicture ? dr.Facebook.player.picture : null, score));

        // Opponents with no score on this level are left out.
        Dictionary<string, Opponents.Opponent> opponents = App.opponents.opponents;
        foreach (KeyValuePair<string, Opponents.Opponent> it in opponents)
        {
            Opponents.Opponent opponent = it.Value;
            score = opponent.GetLevelScore(levelName);
            if (score <= 0)
                continue;
            m_nextPoints.Add(new NextPoint(opponent.name.GetName(_SurvivalNextPointFriendNameMaxLen), opponent.picture, score));
        }
        // List.Sort is not stable, so targets with equal values can end up in any order.
        m_nextPoints.Sort(new Comparison<NextPoint>(NextPointSorter));
    }

    /// <summary>
    /// Adds one target per tournament player, with name, picture and score. The order they are
    /// added in does not matter after the sort.
    /// </summary>
    private void CreateTournamentNextPoints()
    {
        dr.Multiplayer.Tournament tournament = dr.Multiplayer.GetCurrentTournament();
        if (!tournament)
        {
            return;
        }
        List<dr.Multiplayer.Player> lp = tournament.GetSortedPlayers();
        for (int i = lp.Count - 1; i >= 0; i--)
        {
            dr.Multiplayer.Player p = lp[i];
            m_nextPoints.Add(new NextPoint(p.name.GetName(_SurvivalNextPointFriendNameMaxLen), p.picture, p.score));
        }
        m_nextPoints.Sort(new Comparison<NextPoint>(NextPointSorter));
    }

    /// <summary>
    /// Redraws the target at m_nextPointIndex. The previous image is only hidden, not destroyed. A
    /// named target shows the name and, if it has one, its picture in the friend rect. A cup target
    /// shows the cup image and blanks the name text.
    /// </summary>
    private void UpdateNextPoint()
    {
        if (m_nextPointIndex < 0 || m_nextPointIndex >= m_nextPoints.Count)
        {
            return;
        }
        if (m_nextPointImage != null)
        {
            m_nextPointImage.visible = false;
            m_nextPointImage = null;
        }
        NextPoint nextPoint = m_nextPoints[m_nextPointIndex];
        if (!string.IsNullOrEmpty(nextPoint.name))
        {
            if (m_nextFriendName == null)
            {
                m_nextFriendName = m_hudLayer.CreateText(_SurvivalNextPointFriendName);
            }
            m_nextFriendName.SetText(nextPoint.name);
            if (nextPoint.texture)
            {
                m_nextPointImage = m_hudLayer.CreateImage(nextPoint.texture, _SurvivalNextPointFriendRect, new Rect(0, 0, nextPoint.texture.width, nextPoint.texture.height), UI.screenRect);
            }
        }
		else if (nextPoint.style)
        {
            Image.InspectorParams2 cup = new Image.InspectorParams2();
            cup._Image = nextPoint.style;
            cup._Position = _SurvivalNextPointCupPos;
            m_nextPointImage = m_hudLayer.CreateImage(cup);
            if (m_nextFriendName != null)
            {
                m_nextFriendName.SetText(string.Empty);
            }
        }
    }

    /// <summary>
    /// Orders targets by ascending value and returns 0 for ties.
    /// </summary>
    private static int NextPointSorter(NextPoint p1, NextPoint p2)
    {
        if (p1.value < p2.value)
            return -1;
        else if (p1.value > p2.value)
            return 1;
        return 0;
    }

    private Layer CreateLayer(string name, Renderer2D.RenderLayer renderLayer)
    {
        return m_layerManager.CreateLayer(name, renderLayer);
    }

    private void DestroyLayer(string name)
    {
        m_layerManager.DestroyLayer(name);
    }

    /// <summary>
    /// One survival target. It is either a cup style with a value, or a name with an optional
    /// picture and a score. An empty name marks the cup kind.
    /// </summary>
    private class NextPoint
    {
        public Texture texture;
        public DRStyle_Image style;
        public int value;
        public string name = string.Empty;

        public NextPoint(DRStyle_Image s, int v)
        {
            style = s;
            value = v;
        }

        public NextPoint(string n, Texture t, int v)
        {
            name = n;
            texture = t;
            value = v;
        }
    }
	
#region tip

    /// <summary>
    /// For each tip, count is the last global total seen and tipCount is the value the tip shows.
    /// </summary>
    private struct TipCounters
    {
        public Counter headShot;
        public Counter massKill;
        public Counter survivial;
        public struct Counter
        {
            public int count;
            public int tipCount;
        }
    }
    /// <summary>
    /// A sliding notice. It starts invisible, slides in over the appear time, stays for the display
    /// time, slides out and becomes invisible again. Image, counter and optional text move
    /// together, and the side it enters from depends on where the image sits on screen.
    /// </summary>
    public class Tip
    {
        private enum State
        {
            None,
            Show, // sliding from side
            Display, // display
            Hide, // hide on side
            Invisible, // invisible initial state
        }

        private State m_state;

        private Image m_image;
        private Number m_counter;
        private StaticText m_uiText;
        private Rect m_rect; // base rect
        /// <summary>
        /// Stored relative to the image rect x so SetPos can move the counter with the image.
        /// </summary>
        private int m_counterX;
        private int m_counterY;
        private int m_counterValue; // to see when appear
        private string m_text; // to see when appear
        private float m_appearTime; // when slide from side to center and from center to side
        private float m_displayTime; // when in center stopped
        private float m_stateTime;
        private float m_pos; // [0..1] 0 - on side, 1 - in center
        private bool m_left; // from left to right or from right to left
        private AudioClip m_showSound;
        private AudioClip m_hideSound;
        private bool m_showAnyValue;

        [System.Serializable]
        public class InspectorParams
        {
            public Image.InspectorParams2 _Image;
            public Number.InspectorParams _Counter;
            public StaticText.InspectorParams _Text;
            public float _AppearTime;
            public float _DisplayTime;
        }

        /// <summary>
        /// Times of zero or less fall back to 1 second. An image left of the screen centre slides
        /// in from the left edge, and any other from the right. Everything starts hidden.
        /// </summary>
        public Tip(InspectorParams param, Layer layer)
        {
            if (param == null || layer == null)
            {
                return;
            }

            m_appearTime = param._AppearTime > 0 ? param._AppearTime : 1;
            m_displayTime = param._DisplayTime > 0 ? param._DisplayTime : 1;
            m_counterX = 0;
            m_counterY = 0;
            m_counterValue = 0;
            m_text = string.Empty;
            m_pos = 0;

            m_image = layer.CreateImage(param._Image);
            if (m_image != null)
            {
                m_rect = m_image.rect;
                m_counter = layer.CreateNumber(param._Counter, m_image.rect);
                if (m_counter != null)
                {
                    m_counter.GetPos(out m_counterX, out m_counterY);
                }
            }
            // A text widget is created only when the params hold non-empty text.
            if (param._Text._Text.Length > 0)
            {
                m_uiText = layer.CreateText(param._Text);
            }

            m_counterX -= (int)m_rect.x;
            m_left = (m_rect.x < UI.screenWidth / 2);
            m_state = State.Invisible;

            m_showSound = App.globalParams._GUI._TipShowSound;
            m_hideSound = App.globalParams._GUI._TipHideSound;

            SetVisible(false);
        }

        public bool isHidden
        {
            get { return (m_state == State.Invisible); }
        }

        public bool onHide
        {
            get { return (m_state == State.Hide); }
        }

        public void ShowAnyValue()
        {
            m_showAnyValue = true;
        }

        /// <summary>
        /// Calling Show while displayed returns to Show with m_pos already at 1, so the next update
        /// enters Display with its timer reset and the display time restarts. Calling it during
        /// Hide slides the tip back in from where it is.
        /// </summary>
        public void Show()
        {
            if (m_state == State.Show)
            {
                return;
            }
            SetVisible(true);
            m_state = State.Show;
            m_stateTime = 0;
            if (m_showSound)
            {
                UI.PlaySound(m_showSound);
            }
        }

        /// <summary>
        /// Starts the slide-out and plays the hide sound. Calling it again while hiding does
        /// nothing.
        /// </summary>
        public void Hide()
        {
            if (m_state == State.Hide)
            {
                return;
            }
            m_state = State.Hide;
            m_stateTime = 0;
            if (m_hideSound)
            {
                UI.PlaySound(m_hideSound);
            }
        }

        /// <summary>
        /// Values of 1 or less hide the counter unless ShowAnyValue was called, so a single pickup
        /// shows only the image.
        /// </summary>
        public void SetValue(int value)
        {
            m_counterValue = value;
            if (m_counter == null)
            {
                return;
            }
            if (value <= 1 && !m_showAnyValue)
            {
                m_counter.visible = false;
            }
            else
            {
                m_counter.Value = value;
                m_counter.visible = true;
            }
        }

        public void SetText(string text)
        {
            m_text = (text != null) ? text : string.Empty;
            if (m_uiText == null)
            {
                return;
            }
            if (m_text.Length == 0)
            {
                m_uiText.visible = false;
            }
            else
            {
                m_uiText.SetText(m_text);
                m_uiText.visible = true;
            }
        }

        public void SetImageUV(Rect uv)
        {
            if (m_image == null)
            {
                return;
            }
            m_image.SetUV(uv);
        }

        /// <summary>
        /// Advances the state machine. m_pos moves by dt / appearTime, so with appearTime 0.5 and
        /// dt 0.1 it gains 0.2 per update and reaches 1 after five updates.
        /// </summary>
        public void ManualUpdate(float dt)
        {
            switch (m_state)
            {
                case State.Show:
                    {
                        m_pos += dt / m_appearTime;
                        if (m_pos >= 1)
                        {
                            m_state = State.Display;
                            m_stateTime = 0;
                        }
                        SetPos();
                        break;
                    }
                case State.Display:
                    {
                        m_stateTime += dt;
                        if (m_stateTime >= m_displayTime)
                        {
                            Hide();
                        }
                        break;
                    }
                case State.Hide:
                    {
                        m_pos -= dt / m_appearTime;
                        if (m_pos <= 0)
                        {
                            SetVisible(false);
                            m_state = State.Invisible;
                            m_stateTime = 0;
                        }
                        SetPos();
                        break;
                    }
            }

        }

        /// <summary>
        /// Places the image between its off-screen start and its base x. The start is -width on the
        /// left side and the screen width on the right. With base x 20, width 100 and m_pos 0.5 on
        /// the left, x is -40. The counter and text follow the image.
        /// </summary>
        private void SetPos()
        {
            m_pos = Mathf.Clamp01(m_pos);
            Rect r = m_rect;
            float width = UI.screenWidth;
            if (m_left)
            {
                r.x = Mathf.Lerp(-m_rect.width, m_rect.x, m_pos);
            }
            else
            {
                r.x = Mathf.Lerp(width, m_rect.x, m_pos);
            }

            if (m_image != null)
            {
                m_image.SetRect(r);
            }

            if (m_counter != null)
            {
                m_counter.SetPos((int)(m_counterX + r.x), m_counterY);
            }

            if (m_uiText != null)
            {
                m_uiText.SetRelativeRect(r);
            }
        }

        /// <summary>
        /// The counter is shown only when the value is above 1 or any-value mode is on. The text is
        /// shown only when non-empty.
        /// </summary>
        private void SetVisible(bool visible)
        {
            if (m_image != null)
            {
                m_image.visible = visible;
            }
            if (m_counter != null)
            {
                m_counter.visible = (((m_counterValue > 1) || m_showAnyValue) ? visible : false);
            }
            if (m_uiText != null)
            {
                m_uiText.visible = (m_text.Length > 0) ? visible : false;
            }
        }
    }
#endregion
#region "mission complete"
    /// <summary>
    /// One queued mission toast. missionIndex matters only for task toasts. widget, height and
    /// movePos are set when the widget is built.
    /// </summary>
    class MissionComplete
    {
        public int missionIndex;
        public Widget widget;
        public LerpFloat movePos;
        public int height;
        public State state;
        public float displayTime;
		
        public enum State
        {
            Created_Task,
            Created_Mission,
            Appear,
            Display,
            Disappear,
        }
    }
#endregion  
#region tutorial
    /// <summary>
    /// Scripted tutorial. ApplyTutorialState walks a fixed list of steps. An action step waits for
    /// a trigger collider on the track, slows time to a stop while a hint slides in, pauses the
    /// game and waits for the taught gesture. Continue then slides the hint out while time speeds
    /// back up, and the next step begins. It also queues short tips and reports turn button actions
    /// to the HUD.
    /// </summary>
    public class Tutorial
    {
        [System.Serializable]
        public class InspectorParams
        {
            public TextButton.InspectorParams2 _ButtonSkip;
			
            /// <summary>
            /// Duration of every hint and tip slide, which is also how long time takes to slow down
            /// or speed back up.
            /// </summary>
            public float _SlowdownTime;

            public Image.InspectorParams2[] _LineLeft;
            public Image.InspectorParams2[] _LineRight;
            public Image.InspectorParams2[] _TurnLeft;
            public Image.InspectorParams2[] _TurnRight;
            public Image.InspectorParams2[] _Jump;
            public Image.InspectorParams2[] _Fire;
            public Image.InspectorParams2[] _Reload;
            public Image.InspectorParams2[] _Grenade;

            public Image.InspectorParams2[] _FreeRunHint;
            public Image.InspectorParams2[] _BeforeZombiesHint;
            public Image.InspectorParams2[] _FreeFireHint;
            public Image.InspectorParams2[] _AfterGrenadeHint;

            public Image.InspectorParams2[] _Die1;
            public Image.InspectorParams2[] _Die2;
            public Image.InspectorParams2[] _Die3;
			
            public Image.InspectorParams2 _HandSwipeHorizontal;
            public Image.InspectorParams2 _HandSwipeVertical;
            public Image.InspectorParams2 _HandTap;
            public Image.InspectorParams2 _HandButton;
            public Image.InspectorParams2 _HandTurnButton;

            public AudioClip _ShowHintSound;
            public AudioClip _HideHintSound;
        }

        /// <summary>
        /// Returned to the HUD each update. OnTurnLeft and OnTurnRight ask it to show a turn
        /// button; TurnLeftDone and TurnRightDone mark that button as used.
        /// </summary>
        public enum Action
        {
            None,
            OnTurnLeft,
            TurnLeftDone,
            OnTurnRight,
            TurnRightDone,
        }


        public delegate Layer CreateLayer(string name, Renderer2D.RenderLayer renderLayer);
        public delegate void DestroyLayer(string name);

        /// <summary>
        /// Everything the tutorial needs from the HUD: layers, callbacks, touch rects and the turn
        /// mode.
        /// </summary>
        public struct Params
        {
            public Tutorial.InspectorParams param;
            public Player player;
            public Layer layer;
            public CreateLayer createLayer;
            public DestroyLayer destroyLayer;
            public Rect leftTurnButtonRect;
            public Rect rightTurnButtonRect;
            public Rect grenadeButtonRect;
            public bool touchTurnMode;
            public delegate  bool IsInButton(int x, int y);
            public IsInButton isInButton;
        }

        private class TutorialParams
        {
            public int currentStateIndex;
            public bool lineSwitchAllowed;
            public bool jumpAllowed;
            public bool turnAllowed;
            public bool fireAllowed;
            public bool reloadAllowed;
            public bool grenadeAllowed;

            /// <summary>
            /// Order of the steps. Allow entries unlock a control for the rest of the tutorial and
            /// take effect without waiting; the other entries wait for the player. Turn appears
            /// twice, so two turns are taught.
            /// </summary>
            public TutorialState[] states = new TutorialState[]{
            TutorialState.SwitchLine_Left,
            TutorialState.SwitchLine_Right,
            TutorialState.Jump,
            TutorialState.AllowLineSwitch,
            TutorialState.AllowJump,
            TutorialState.Turn,
            TutorialState.Turn,
            TutorialState.AllowTurn,
            TutorialState.Fire,
            TutorialState.Reload,
            TutorialState.AllowFire,
            TutorialState.AllowReload,
            TutorialState.Grenade,
            TutorialState.Finish,
        };
        }

        /// <summary>
        /// SetState(m_state + 1) relies on each WaitForTrigger state being directly followed by its
        /// OnTrigger state.
        /// </summary>
        private enum State
        {
            NotInitialized,
            Initialized,
            WaitForTrigger_SwitchLineLeft,
            OnTrigger_SwitchLineLeft,
            WaitForTrigger_SwitchLineRight,
            OnTrigger_SwitchLineRight,
            WaitForTrigger_Jump,
            OnTrigger_Jump,
            WaitForTurn,
            OnTurn_Left,
            OnTurn_Right,
            WaitForTrigger_Fire,
            OnTrigger_Fire,
            WaitForTrigger_Reload,
            OnTrigger_Reload,
            WaitForTrigger_Grenade,
            OnTrigger_Grenade,
            Finish,
        }

        /// <summary>
        /// Allow values start above AllowBegin, so they never clash with the step values.
        /// </summary>
        private enum TutorialState
        {
            SwitchLine_Left = 0,
            SwitchLine_Right = 1,
            Jump = 2,
            Turn = 3,
            Fire = 4,
            Reload = 5,
            Grenade = 6,
            Finish = 7,

            AllowBegin = 1000,
            AllowLineSwitch,
            AllowJump,
            AllowTurn,
            AllowFire,
            AllowReload,
            AllowGrenade,
        }

        private State m_state;
        private ui.Layer m_tipLayer1;
        private ui.Layer m_tipLayer2;
        private Tip m_tip;
        private LayerAnimator m_tipLayerAnimator;
        private float m_tipDisplayDuration;
        private float m_tipDisplayTime;
        private List<TipData> m_newTips = new List<TipData>();
        private class TipData
        {
            public float pauseTime;
            public float displayTime;
            public Image.InspectorParams2[] tips;
        }

        private TutorialParams m_tutorial = new TutorialParams();
        /// <summary>
        /// Instance IDs of tutorial triggers already passed, so each trigger fires only once.
        /// </summary>
        private List<int> m_passedTirggers = new List<int>();
        private Params m_params;
        private LevelTrackPoint m_currentFromTrackPoint;
        private LevelTrackPoint m_currentToTrackPoint;
        /// <summary>
        /// Set by the trigger callback and consumed on the next ManualUpdate, so state changes
        /// happen inside the update.
        /// </summary>
        private bool m_setNextState;
        /// <summary>
        /// True while the tutorial holds the game paused for a hint. Pause(false) then keeps the
        /// game paused.
        /// </summary>
        private bool m_onTutorialPause;
        private bool m_tutorialPaused;
        /// <summary>
        /// Seconds each queued tip stays fully shown.
        /// </summary>
        private const float TIP_DISPLAY_TIME = 2.5f;
        private Hand m_hand;
        private ui.Layer m_handLayer;
        private ui.Layer m_hintLayer1;
        private ui.Layer m_hintLayer2;
        private LayerAnimator m_hintLayerAnimator;
        bool m_deathMessageShown;
        /// <summary>
        /// Starts at -1 so the first death shows _Die1.
        /// </summary>
        private int m_currentDeathMessage = -1;
		
        /// <summary>
        /// Runs only once, and needs params, player and layer. Both track points start at the
        /// follower's current target, so the first change gives a real from-point. It adds the skip
        /// button, attaches the trigger collider to the player, applies the first step and notifies
        /// the ad manager.
        /// </summary>
        public void Init(Params param)
        {
            if (m_state != State.NotInitialized)
            {
                return;
            }
            if (param.param == null || (param.player == null) || param.layer == null)
            {
                return;
            }

            m_params = param;

            m_currentFromTrackPoint = m_params.player.Motor.TrackFollower.CurrentToPoint;
            m_currentToTrackPoint = m_params.player.Motor.TrackFollower.CurrentToPoint;

            m_params.layer.CreateButton(m_params.param._ButtonSkip, new Event("skip_tutorial"));

            AddTriggerIndicator();

            ApplyTutorialState();

            pellavel.ads.AdManager.ShowTutorialStart();
        }

        public void ManualDestroy()
        {
            if (m_state == State.NotInitialized)
            {
                return;
            }
            // If the tutorial left the game paused, it is unpaused so teardown does not leave it
            // frozen.
            if (m_onTutorialPause || m_tutorialPaused)
            {
                App.PauseGame(false);
            }
            DestroyTip();
            DestroyHintLayers();
        }

        /// <summary>
        /// Pausing always pauses the game. Unpausing does so only when no hint pause is active, so
        /// closing a dialog during a hint keeps the game stopped.
        /// </summary>
        public void Pause(bool pause)
        {
            if (m_state == State.NotInitialized)
            {
                return;
            }
            if (m_tutorialPaused == pause)
            {
                return;
            }
            if (pause || !m_onTutorialPause)
            {
                App.PauseGame(pause);
            }
            m_tutorialPaused = pause;
        }

        /// <summary>
        /// Per-update step of the tutorial; it does nothing before Init or while paused by a
        /// dialog. Order: hint animation, which may return early while it runs; then a pending
        /// trigger step, track point tracking and the tip queue; then swipes, taps and the waiting
        /// state. Returns the Action for the HUD.
        /// </summary>
        public Action ManualUpdate(Gestures gestures)
        {
            Action action = Action.None;
            if (m_state == State.NotInitialized)
            {
                return action;
            }
            if (m_tutorialPaused)
            {
                return action;
            }

            // Real delta time, because this code itself changes Time.timeScale.
            float dt = App.realDeltaTime;
            if (m_hintLayerAnimator != null)
            {
                m_hintLayerAnimator.ManualUpdate(dt);

                switch (m_hintLayerAnimator.animState)
                {
                    case LayerAnimator.AnimState.Appear:
                        {
                            if (!m_hintLayerAnimator.done)
                            {
                                // As the hint slides in, time scale falls to 1 - phase, so phase
                                // 0.7 gives 0.3. When the slide-in is done, the hand appears and
                                // the game pauses.
                                UnityEngine.Time.timeScale = 1f - m_hintLayerAnimator.phase;
                                return action;
                            }
                            else
                            {
                                m_hintLayerAnimator = null;
                                if (m_handLayer != null)
                                    m_handLayer.visible = true;
                                App.PauseGame(true);
                            }
                            break;
                        }
                    case LayerAnimator.AnimState.Disappear:
                        {
                            if (!m_hintLayerAnimator.done)
                            {
                                // As the hint slides out, time scale rises with the phase back to
                                // 1. When done, the hint layers are removed and the next step in
                                // the list is applied.
                                UnityEngine.Time.timeScale = m_hintLayerAnimator.phase;
                                return action;
                            }
                            else
                            {
                                m_hintLayerAnimator = null;
                                UnityEngine.Time.timeScale = 1;
                                DestroyHintLayers();
                                m_tutorial.currentStateIndex++;
                                ApplyTutorialState();
                            }
                            break;
                        }
                }
            }

            // A pending trigger moves a WaitForTrigger state to its OnTrigger state and drops
            // gestures gathered before it.
            if (m_setNextState)
            {
                m_setNextState = false;
                SetState(m_state + 1);
                gestures.ClearGestures();
            }

            // When the follower targets a new point, the old target becomes the from-point that
            // Resurrect uses.
            if (m_currentToTrackPoint != m_params.player.Motor.TrackFollower.CurrentToPoint)
            {
                m_currentFromTrackPoint = m_currentToTrackPoint;
                m_currentToTrackPoint = m_params.player.Motor.TrackFollower.CurrentToPoint;
            }

            // One tip at a time: it slides in after its pause, stays for m_tipDisplayDuration of
            // real time, slides out and is destroyed. The next queued tip is created only once no
            // tip layers remain.
            if (m_tipLayerAnimator != null)
            {
                m_tipLayerAnimator.ManualUpdate(dt);

                if (m_tipLayerAnimator.done)
                {
                    if (m_tipLayerAnimator.animState == LayerAnimator.AnimState.Disappear)
                    {
                        DestroyTip();
                    }
                    else
                    {
                        m_tipLayerAnimator = null;
                        m_tipDisplayTime = 0;
                    }
                }
            }
            else if (m_tipLayer1 != null || m_tipLayer2 != null)
            {
                m_tipDisplayTime += dt;
                if (m_tipDisplayTime > m_tipDisplayDuration)
                {
                    m_tipLayerAnimator = new LayerAnimator(
                        m_params.param._SlowdownTime, LayerAnimator.AnimType.Horizontal, LayerAnimator.AnimState.Disappear,  // fade out
                        m_tipLayer1, m_tipLayer2, m_params.param._HideHintSound);
                }
            }
            else if (m_newTips.Count > 0)
            {
                TipData td = m_newTips[0];
                CreateTip(td.pauseTime, td.displayTime, td.tips);
                m_newTips.RemoveAt(0);
            }

            if (!m_deathMessageShown && App.LStates.Player_Dead)
            {
                m_deathMessageShown = true;
            }

            if (gestures == null)
            {
                return action;
            }

            Gestures.Swipe[] swipes = gestures.Swipes;
            foreach (Gestures.Swipe swipe in swipes)
            {
                bool swipeLeft = false;
                bool swipeRight = false;
                bool swipeUp = false;
                bool swipeDown = false;
                switch (swipe.type)
                {
                    // An allowed swipe while the game runs acts at once and skips the step check.
                    // A left swipe first tries a turn when it begins in the left turn rect.
                    // Otherwise the swipe is flagged for the current step, which is how the taught
                    // gesture is accepted while the game is paused.
                    case Gestures.Swipe.Type.Left:
                        if (!App.gamePaused)
                        {
                            if (m_tutorial.turnAllowed &&
                                 !m_params.touchTurnMode &&
                                !m_params.player.Motor.OnTurn &&
                                m_params.leftTurnButtonRect.Contains(new Vector2(swipe.originX, swipe.originY)) &&
                                m_params.player.Motor.TurnLeft())
                            {
                                action = Action.TurnLeftDone;
                                continue;
                            }
                            if (m_tutorial.lineSwitchAllowed)
                            {
                                m_params.player.Motor.MoveToLeftLine();
                                continue;
                            }
                        }
                        swipeLeft = true;
                        break;
                    case Gestures.Swipe.Type.Right:
                        if (!App.gamePaused)
                        {
                            if (m_tutorial.turnAllowed &&
                                !m_params.touchTurnMode &&
                                !m_params.player.Motor.OnTurn &&
                                m_params.rightTurnButtonRect.Contains(new Vector2(swipe.originX, swipe.originY)) &&
                                m_params.player.Motor.TurnRight())
                            {
                                action = Action.TurnRightDone;
                                continue;
                            }
                            if (m_tutorial.lineSwitchAllowed)
                            {
                                m_params.player.Motor.MoveToRightLine();
                                continue;
                            }
                        }
                        swipeRight = true;
                        break;
                    case Gestures.Swipe.Type.Up:
                        if (!App.gamePaused && m_tutorial.jumpAllowed)
                        {
                            m_params.player.Motor.Jump();
                        }
                        else
                        {
                            swipeUp = true;
                        }
                        break;
                    case Gestures.Swipe.Type.Down:
                        if (!App.gamePaused && m_tutorial.reloadAllowed)
                        {
                            m_params.player.Attack.Reload();
                        }
                        else
                        {
                            swipeDown = true;
                        }
                        break;
                }
                // Each OnTrigger step accepts only its own gesture, performs it and calls
                // Continue. Some steps also queue a follow-up tip with a delay in seconds.
                switch (m_state)
                {
                    case State.OnTrigger_SwitchLineLeft:
                        if (swipeLeft)
                        {
                            m_params.player.Motor.MoveToLeftLine();
                            Continue();
                        }
                        break;
                    case State.OnTrigger_SwitchLineRight:
                        if (swipeRight)
                        {
                            m_params.player.Motor.MoveToRightLine();
                            Continue();
                        }
                        break;
                    case State.OnTrigger_Jump:
                        if (swipeUp)
                        {
                            m_params.player.Motor.Jump();
                            ShowTip(1, m_params.param._FreeRunHint);
                            Continue();
                        }
                        break;
                    // The turn step accepts a left swipe only if it begins inside the left turn
                    // rect and no turn is running.
                    case State.OnTurn_Left:
                        if (swipeLeft && !m_params.player.Motor.OnTurn)
                        {
                            if (m_params.leftTurnButtonRect.Contains(new Vector2(swipe.originX, swipe.originY)))
                            {
                                m_params.player.Motor.TurnLeft();
                                Continue();
                                action = Action.TurnLeftDone;
                            }
                        }
                        break;
                    case State.OnTurn_Right:
                        if (swipeRight && !m_params.player.Motor.OnTurn)
                        {
                            if (m_params.rightTurnButtonRect.Contains(new Vector2(swipe.originX, swipe.originY)))
                            {
                                m_params.player.Motor.TurnRight();
                                Continue();
                                ShowTip(1.5f, m_params.param._BeforeZombiesHint);
                                action = Action.TurnRightDone;
                            }
                        }
                        break;
                    case State.OnTrigger_Reload:
                        if (swipeDown)
                        {
                            m_params.player.Attack.Reload();
                            ShowTip(2, m_params.param._FreeFireHint);
                            Continue();
                        }
                        break;
                }
            }
        
            // In touch-turn mode, a tap on a turn rect turns when turning is allowed. The turn
            // steps accept a tap there as well.
            if (m_params.touchTurnMode)
            {
                Gestures.Tap[] taps = gestures.Taps;
                foreach (Gestures.Tap tap in taps)
                {
                    if (!App.gamePaused && m_tutorial.turnAllowed)
                    {
                        if (!m_params.player.Motor.OnTurn)
                        {
                            if (m_params.leftTurnButtonRect.Contains(new Vector2(tap.x, tap.y)))
                            {
                                if (m_params.player.Motor.TurnLeft())
                                {
                                    action = Action.TurnLeftDone;
                                }
                                continue;
                            }
                            else if (m_params.rightTurnButtonRect.Contains(new Vector2(tap.x, tap.y)))
                            {
                                if (m_params.player.Motor.TurnRight())
                                {
                                    action = Action.TurnRightDone;
                                }
                                continue;
                            }
                        }
                    }
                    switch (m_state)
                    {
                        case State.OnTurn_Left:
                            if (!m_params.player.Motor.OnTurn && m_params.leftTurnButtonRect.Contains(new Vector2(tap.x, tap.y)))
                            {
                                m_params.player.Motor.TurnLeft();
                                Continue();
                                action = Action.TurnLeftDone;
                            }
                            break;
                        case State.OnTurn_Right:
                            if (!m_params.player.Motor.OnTurn && m_params.rightTurnButtonRect.Contains(new Vector2(tap.x, tap.y)))
                            {
                                m_params.player.Motor.TurnRight();
                                Continue();
                                ShowTip(1.5f, m_params.param._BeforeZombiesHint);
                                action = Action.TurnRightDone;
                            }
                            break;
                    }
                }
            }

            // Taps outside the action buttons shoot. At the fire step, the shot also completes the
            // step. At other steps a tap shoots only when firing is allowed and the game runs.
            if (m_params.isInButton != null)
            {
                Gestures.Tap[] taps = gestures.Taps;
                foreach (Gestures.Tap tap in taps)
                {
                    if (m_params.isInButton(tap.x, tap.y))
                    {
                        continue;
                    }
                    switch (m_state)
                    {
                        case State.OnTrigger_Fire:
                            m_params.player.Shoot();
                            Continue();
                            break;
                        default:
                            if (m_tutorial.fireAllowed && !App.gamePaused)
                            {
                                m_params.player.Shoot();
                            }
                            break;
                    }
                }
            }

            switch (m_state)
            {
                // WaitForTurn moves to a turn step once either turn segment distance goes
                // negative. It picks left if CanTurn_Left holds, else right.
                case State.WaitForTurn:
                    {
                        if (!m_params.player.Motor.OnTurn)
                        {
                            if (m_params.player.Motor.TrackFollower.DistanceToTurnSegment_Left < 0 ||
                                 m_params.player.Motor.TrackFollower.DistanceToTurnSegment_Right < 0)
                            {
                                SetState(m_params.player.Motor.TrackFollower.CanTurn_Left ? State.OnTurn_Left : State.OnTurn_Right);
                            }
                        }
                        break;
                    }
                // While a turn step waits, OnTurnLeft is reported each update unless a turn action
                // was already set this update.
                case State.OnTurn_Left:
                    {
                        if (action == Action.None)
                        {
                            action = Action.OnTurnLeft;
                        }
                        break;
                    }
                case State.OnTurn_Right:
                    {
                        if (action == Action.None)
                        {
                            action = Action.OnTurnRight;
                        }
                        break;
                    }
			
            }
            if (m_hand != null)
            {
                m_hand.ManualUpdate(dt);
            }

            return action;
        }
        /// <summary>
        /// Only the grenade step throws; at any other step the grenade button does nothing. After
        /// the throw, the after-grenade tip is queued with a 3.5 s delay and the step continues.
        /// </summary>
        public void ThrowGrenade()
        {
            if (m_state == State.NotInitialized)
            {
                return;
            }
            if (m_state != State.OnTrigger_Grenade)
            {
                return;
            }
            m_params.player.Attack.ThrowGrenade();
            ShowTip(3.5f, m_params.param._AfterGrenadeHint);
            Continue();
        }

        /// <summary>
        /// Respawns the player at the last passed track point. If that point has no forward point,
        /// a new point is built at the same position with ResetLevelTrackPoint, passing its left
        /// point, or the right one when there is no left point. A death tip is then queued.
        /// </summary>
        public void Resurrect(GeneratedLevel level)
        {
            if (level == null)
            {
                return;
            }
            LevelTrackPoint ltp;
            if (m_currentFromTrackPoint.forwardPoint != null)
            {
                ltp = m_currentFromTrackPoint;
            }
            else
            {
                ltp = new LevelTrackPoint(string.Empty, string.Empty);
                ltp.ResetLevelTrackPoint(m_currentFromTrackPoint.position, null, (m_currentFromTrackPoint.leftPoint != null) ? m_currentFromTrackPoint.leftPoint : m_currentFromTrackPoint.rightPoint, null, m_currentFromTrackPoint.pointName, m_currentFromTrackPoint.sectorName);
            }
            level.Resurrect(ltp, m_params.player.Motor.TrackFollower.CurrentDistance, 0);
            ShowDeathTip();
            m_deathMessageShown = false;
        }

        public void ResetPlayer(Player player)
        {
            if (player == null)
                return;
            m_params.player = player;
            AddTriggerIndicator();
        }

        /// <summary>
        /// Ends the current hint. It starts the hint slide-out, clears the hint pause and the hand,
        /// and unpauses the game with time scale 0, so time speeds up only as the slide-out's phase
        /// rises.
        /// </summary>
        private void Continue()
        {
            m_hintLayerAnimator = new LayerAnimator(m_params.param._SlowdownTime, LayerAnimator.AnimType.Horizontal, LayerAnimator.AnimState.Disappear,  // fade out
                    m_hintLayer1, m_hintLayer2, m_params.param._HideHintSound);
            m_onTutorialPause = false;
            DestroyHandLayer();
            App.PauseGame(false);
            UnityEngine.Time.timeScale = 0;
        }
		
        /// <summary>
        /// Walks the steps from currentStateIndex. Allow entries set their flag and advance. The
        /// first action step sets its waiting state and stops, with the index still on it, so the
        /// later Disappear increment moves past it. At index 3 it applies AllowLineSwitch and
        /// AllowJump, then stops on Turn at index 5.
        /// </summary>
        private void ApplyTutorialState()
        {
            while (m_tutorial.currentStateIndex < m_tutorial.states.Length)
            {
                TutorialState oldState = m_tutorial.states[m_tutorial.currentStateIndex];
                switch (oldState)
                {
                    case TutorialState.SwitchLine_Left:
                        SetState(State.WaitForTrigger_SwitchLineLeft);
                        return;
                    case TutorialState.SwitchLine_Right:
                        SetState(State.WaitForTrigger_SwitchLineRight);
                        return;
                    case TutorialState.Jump:
                        SetState(State.WaitForTrigger_Jump);
                        return;
                    case TutorialState.Turn:
                        SetState(State.WaitForTurn);
                        return;
                    case TutorialState.Fire:
                        SetState(State.WaitForTrigger_Fire);
                        return;
                    case TutorialState.Reload:
                        SetState(State.WaitForTrigger_Reload);
                        return;
                    case TutorialState.Grenade:
                        SetState(State.WaitForTrigger_Grenade);
                        return;
                    case TutorialState.Finish:
                        SetState(State.Finish);
                        return;

                    case TutorialState.AllowLineSwitch:
                        m_tutorial.lineSwitchAllowed = true;
                        break;
                    case TutorialState.AllowJump:
                        m_tutorial.jumpAllowed = true;
                        break;
                    case TutorialState.AllowTurn:
                        m_tutorial.turnAllowed = true;
                        break;
                    case TutorialState.AllowFire:
                        m_tutorial.fireAllowed = true;
                        break;
                    case TutorialState.AllowReload:
                        m_tutorial.reloadAllowed = true;
                        break;
                    case TutorialState.AllowGrenade:
                        m_tutorial.grenadeAllowed = true;
                        break;
                    default:
                        App.Error("invalid tutorial state " + oldState);
                        return;
                }
                m_tutorial.currentStateIndex++;
            }
        }

        /// <summary>
        /// Builds a fresh hand layer and two hint layers and builds the hand animation for the
        /// gesture. The hand stays hidden until the slide-in ends, then the slide-in starts.
        /// Returns early if any layer is missing.
        /// </summary>
        private void ShowHint(Image.InspectorParams2[] group, Hand.HandMove handMove)
        {
            DestroyHintLayers();
            if (m_params.createLayer == null)
            {
                return;
            }
            m_handLayer = m_params.createLayer("@tutorial_hand", Renderer2D.RenderLayer.Layer1);
            m_hintLayer1 = m_params.createLayer("@tutorial_hint1", Renderer2D.RenderLayer.Layer1);
            m_hintLayer2 = m_params.createLayer("@tutorial_hint2", Renderer2D.RenderLayer.Layer1);

            if (m_handLayer == null || m_hintLayer1 == null || m_hintLayer2 == null)
            {
                return;
            }
            if (group != null)
            {
                for (int i = 0; i < group.Length; i++)
                {
                    // Even-indexed images go on the first layer and odd ones on the second, so
                    // they slide in from opposite sides.
                    ui.Layer l = (i & 1) == 0 ? m_hintLayer1 : m_hintLayer2;
                    l.CreateImage(group[i]);
                }
            }

            ui.Image.InspectorParams2 handImageParams = null;
            switch (handMove)
            {
                case Hand.HandMove.Tap:
                    handImageParams = m_params.param._HandTap;
                    break;
                case Hand.HandMove.Button:
                    handImageParams = m_params.param._HandButton;
                    break;
                case Hand.HandMove.TurnButton:
                    handImageParams = m_params.param._HandTurnButton;
                    break;
                case Hand.HandMove.Swipe_Left:
                    handImageParams = m_params.param._HandSwipeHorizontal;
                    break;
                case Hand.HandMove.Swipe_Right:
                    handImageParams = m_params.param._HandSwipeHorizontal;
                    break;
                case Hand.HandMove.Swipe_Up:
                    handImageParams = m_params.param._HandSwipeVertical;
                    break;
                case Hand.HandMove.Swipe_Down:
                    handImageParams = m_params.param._HandSwipeVertical;
                    break;
                default:
                    handImageParams = m_params.param._HandSwipeHorizontal;
                    break;
            }
            ui.Image hand = m_handLayer.CreateImage(handImageParams);
            if (hand != null)
            {
                InspectorRect handRect = new InspectorRect();
                // Keeps the hand's configured offset, size, alignment and scale, so Hand can place
                // it relative to the moving point.
                handRect.rect = new Rect(handImageParams._Position._X, handImageParams._Position._Y, hand.rect.width, hand.rect.height);
                handRect.HAlign = handImageParams._Position._HAlign;
                handRect.VAlign = handImageParams._Position._VAlign;
                handRect._Scale = handImageParams._Position._Scale;
                m_hand = new Hand(handMove, hand, handRect);
            }
            m_handLayer.visible = false;

            m_hintLayerAnimator = new LayerAnimator(m_params.param._SlowdownTime, LayerAnimator.AnimType.Horizontal, LayerAnimator.AnimState.Appear,  // fade in
                m_hintLayer1, m_hintLayer2, m_params.param._ShowHintSound);
        }

        /// <summary>
        /// Entering an OnTrigger or OnTurn state marks a hint pause and shows the matching hint.
        /// Turn and grenade hints move the hand onto the matching button rect. Other states are
        /// only recorded, and setting the current state again does nothing.
        /// </summary>
        private void SetState(State state)
        {
            if (state == m_state)
            {
                return;
            }
            switch (state)
            {
                case State.OnTrigger_SwitchLineLeft:
                    m_onTutorialPause = true;
                    ShowHint(m_params.param._LineLeft, Hand.HandMove.Swipe_Left);
                    break;
                case State.OnTrigger_SwitchLineRight:
                    m_onTutorialPause = true;
                    ShowHint(m_params.param._LineRight, Hand.HandMove.Swipe_Right);
                    break;
                case State.OnTrigger_Jump:
                    m_onTutorialPause = true;
                    ShowHint(m_params.param._Jump, Hand.HandMove.Swipe_Up);
                    break;
                case State.OnTurn_Left:
                    m_onTutorialPause = true;
                    ShowHint(m_params.param._TurnLeft, Hand.HandMove.TurnButton);
                    if (m_hand != null)
                    {
                        m_hand.SetRect(m_params.leftTurnButtonRect);
                    }
                    break;
                case State.OnTurn_Right:
                    m_onTutorialPause = true;
                    ShowHint(m_params.param._TurnRight, Hand.HandMove.TurnButton);
                    if (m_hand != null)
                    {
                        m_hand.SetRect(m_params.rightTurnButtonRect);
                    }
                    break;
                case State.OnTrigger_Fire:
                    m_onTutorialPause = true;
                    ShowHint(m_params.param._Fire, Hand.HandMove.Tap);
                    break;
                case State.OnTrigger_Reload:
                    m_onTutorialPause = true;
                    ShowHint(m_params.param._Reload, Hand.HandMove.Swipe_Down);
                    break;
                case State.OnTrigger_Grenade:
                    m_onTutorialPause = true;
                    ShowHint(m_params.param._Grenade, Hand.HandMove.Button);
                    if (m_hand != null)
                    {
                        m_hand.SetRect(m_params.grenadeButtonRect);
                    }
                    break;
            }
            m_state = state;
        }

        /// <summary>
        /// Only colliders on the tutorial layer count, each once by instance ID. The callback only
        /// sets a flag.
        /// </summary>
        private void OnTrigger(Collider collider)
        {
            if (Layers.IsTutorial(collider.gameObject))
            {
                if (m_passedTirggers.Contains(collider.GetInstanceID()))
                {
                    return;
                }
                m_passedTirggers.Add(collider.GetInstanceID());
                m_setNextState = true;
            }
        }

        /// <summary>
        /// Adds a child object on the player layer with a trigger capsule sized like the player's
        /// CharacterController, plus a kinematic Rigidbody so Unity reports trigger contacts. Its
        /// Tutorial_TriggerIndicator forwards them to OnTrigger.
        /// </summary>
        private void AddTriggerIndicator()
        {
            GameObject indicator = new GameObject("@tutorial");
            indicator.layer = Layers.player;
            CharacterController controller = m_params.player.GetComponent<CharacterController>();
            if (controller)
            {
                CapsuleCollider capsule = indicator.AddComponent<CapsuleCollider>();
                capsule.height = controller.height;
                capsule.radius = controller.radius;
                capsule.center = controller.center;
                capsule.isTrigger = true;
            }
            Rigidbody body = indicator.AddComponent<Rigidbody>();
            if (body)
            {
                body.isKinematic = true;
            }
            Tutorial_TriggerIndicator triggerIndicator = indicator.AddComponent<Tutorial_TriggerIndicator>();
            if (triggerIndicator)
            {
                triggerIndicator.SetDelegate(new Tutorial_TriggerIndicator.OnTrigger(OnTrigger));
            }
            indicator.transform.parent = m_params.player.transform;
            indicator.transform.localPosition = Vector3.zero;
            indicator.transform.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Drops the hand animation and destroys its layer. It does nothing without a destroy
        /// callback.
        /// </summary>
        private void DestroyHandLayer()
        {
            if (m_params.destroyLayer == null)
            {
                return;
            }
            m_hand = null;
            if (m_handLayer != null)
            {
                m_params.destroyLayer(m_handLayer.name);
                m_handLayer = null;
            }
        }

        /// <summary>
        /// Removes the hand layer and both hint layers by name.
        /// </summary>
        private void DestroyHintLayers()
        {
            DestroyHandLayer();
            if (m_params.destroyLayer == null)
            {
                return;
            }
            if (m_hintLayer1 != null)
            {
                m_params.destroyLayer(m_hintLayer1.name);
                m_hintLayer1 = null;
            }
            if (m_hintLayer2 != null)
            {
                m_params.destroyLayer(m_hintLayer2.name);
                m_hintLayer2 = null;
            }
        }

        /// <summary>
        /// Only queues the tip. ManualUpdate creates it later, once no tip is showing, and pause is
        /// the delay before it slides in.
        /// </summary>
        private void ShowTip(float pause, Image.InspectorParams2[] tips)
        {
            TipData td = new TipData();
            td.pauseTime = pause;
            td.displayTime = TIP_DISPLAY_TIME;
            td.tips = tips;
            m_newTips.Add(td);
        }

        /// <summary>
        /// An empty list does nothing. Otherwise it replaces any tip, spreads the images across two
        /// layers by index parity and starts a slide-in that waits pause seconds first.
        /// </summary>
        private void CreateTip(float pause, float displayTime, Image.InspectorParams2[] tips)
        {
            if (tips == null || tips.Length == 0)
            {
                return;
            }
            DestroyTip();
            if (m_params.createLayer == null)
            {
                return;
            }
            m_tipLayer1 = m_params.createLayer("@tutorial_tip1", Renderer2D.RenderLayer.Layer1);
            m_tipLayer2 = m_params.createLayer("@tutorial_tip2", Renderer2D.RenderLayer.Layer1);
            if (m_tipLayer1 == null || m_tipLayer2 == null)
            {
                return;
            }
            for (int i = 0; i < tips.Length; i++)
            {
                ui.Layer l = (i & 1) == 0 ? m_tipLayer1 : m_tipLayer2;
                l.CreateImage(tips[i]);
            }
            m_tipLayerAnimator = new LayerAnimator(m_params.param._SlowdownTime, LayerAnimator.AnimType.Horizontal, LayerAnimator.AnimState.Appear,  // fade in
                m_tipLayer1, m_tipLayer2, m_params.param._ShowHintSound);
            m_tipLayerAnimator.SetPause(pause);
            m_tipDisplayDuration = displayTime;
        }

        private void DestroyTip()
        {
            if (m_params.destroyLayer == null)
            {
                return;
            }
            m_tipLayerAnimator = null;
            if (m_tipLayer1 != null)
            {
                m_params.destroyLayer(m_tipLayer1.name);
                m_tipLayer1 = null;
            }
            if (m_tipLayer2 != null)
            {
                m_params.destroyLayer(m_tipLayer2.name);
                m_tipLayer2 = null;
            }
        }

        /// <summary>
        /// Cycles through three messages: _Die1, _Die2, _Die3, then _Die1 again.
        /// </summary>
        private void ShowDeathTip()
        {
            m_currentDeathMessage++;
            if (m_currentDeathMessage >= 3)
            {
                m_currentDeathMessage = 0;
            }
            switch (m_currentDeathMessage)
            {
                case 0:
                    ShowTip(0, m_params.param._Die1);
                    break;
                case 1:
                    ShowTip(0, m_params.param._Die2);
                    break;
                case 2:
                    ShowTip(0, m_params.param._Die3);
                    break;
            }
        }

        /// <summary>
        /// Moves the hand image between two points inside a rect. Swipes travel one way and
        /// restart; taps and button presses bounce out and back.
        /// </summary>
        private class Hand
        {
            public enum HandMove
            {
                Swipe_Left,
                Swipe_Right,
                Swipe_Up,
                Swipe_Down,
                Tap,
                Button,
                TurnButton,
            }

            private HandMove m_move;
            private ui.Image m_hand;
            private InspectorRect m_handRect;
            private Rect m_moveRect;
            private float m_t;
            private Vector2 m_p1 = Vector2.zero;
            private Vector2 m_p2 = Vector2.zero;

            /// <summary>
            /// The default area is a square in the screen centre with a side of 40% of screen
            /// width, so a screen 1280 wide gives 512.
            /// </summary>
            public Hand(HandMove move, ui.Image hand, InspectorRect handRect)
            {
                m_move = move;
                m_hand = hand;
                m_handRect = handRect;
                Vector2 center = new Vector2(Mathf.Round(UI.screenWidth * 0.5f), Mathf.Round(UI.screenHeight * 0.5f));
                float halfWidth = UI.screenWidth * 0.2f;
                Rect rect = new Rect(center.x - halfWidth, center.y - halfWidth, halfWidth * 2, halfWidth * 2);
                SetRect(rect);
                m_t = 0;
                ManualUpdate(0);
            }

            /// <summary>
            /// Computes start and end points around the rect centre for the gesture, then their
            /// bounding rect, and stores the points relative to it. For Swipe_Left on a rect 200
            /// wide centred at (640, 360): p1 is (740, 360) and p2 is (540, 360), the move rect
            /// sits at (540, 360) with size 200×0, and the points become (200, 0) and (0, 0).
            /// </summary>
            public void SetRect(Rect rect)
            {
                Vector2 center = new Vector2(Mathf.Round(rect.x + rect.width * 0.5f), Mathf.Round(rect.y + rect.height * 0.5f));
                float halfWidth = Mathf.Round(rect.width * 0.5f);
                float halfHeight = Mathf.Round(rect.height * 0.5f);
                m_p1 = m_p2 = center;
                switch (m_move)
                {
                    case HandMove.Swipe_Left:
                        m_p1.x += halfWidth;
                        m_p2.x -= halfWidth;
                        break;
                    case HandMove.Swipe_Right:
                        m_p1.x -= halfWidth;
                        m_p2.x += halfWidth;
                        break;
                    case HandMove.Swipe_Up:
                        m_p1.y += halfHeight;
                        m_p2.y -= Mathf.Round(halfHeight * 0.5f);
                        break;
                    case HandMove.Swipe_Down:
                        m_p1.y -= Mathf.Round(halfHeight * 0.5f);
                        m_p2.y += halfHeight;
                        break;
                    case HandMove.Tap:
                        {
                            // A tap moves diagonally by about 0.7% of screen height each way, so
                            // round(720 × 0.007) gives 5 pixels.
                            float d = Mathf.Round(UI.screenHeight * 0.007f);
                            m_p1.x -= d;
                            m_p1.y -= d;
                            m_p2.x += d;
                            m_p2.y += d;
                        }
                        break;
                    case HandMove.Button:
                        {
                            // The button hand sits on the rect's top edge rather than its centre.
                            center.y = rect.y;
                            m_p1 = m_p2 = center;
                            float d = Mathf.Round(UI.screenHeight * 0.007f);
                            m_p1.y -= d;
                            m_p2.y += d;
                        }
                        break;
                    case HandMove.TurnButton:
                        {
                            float d = Mathf.Round(UI.screenHeight * 0.007f);
                            m_p1.y -= d;
                            m_p2.y += d;
                        }
                        break;
                }
                m_moveRect = new Rect(Mathf.Min(m_p1.x, m_p2.x), Mathf.Min(m_p1.y, m_p2.y), Mathf.Abs(m_p1.x - m_p2.x), Mathf.Abs(m_p1.y - m_p2.y));
                m_p1.x -= m_moveRect.x;
                m_p1.y -= m_moveRect.y;
                m_p2.x -= m_moveRect.x;
                m_p2.y -= m_moveRect.y;
            }

            /// <summary>
            /// m_t runs from 0 to 1 once per second for swipes and twice as fast for bounces.
            /// Bounces fold t so the hand goes out and back: m_t 0.7 gives 1.4, which folds to 0.6.
            /// </summary>
            public void ManualUpdate(float dt)
            {
                if (m_hand == null || m_handRect == null)
                {
                    return;
                }

                bool bounce = (m_move == HandMove.Tap || m_move == HandMove.Button || m_move == HandMove.TurnButton);
                float speed = bounce ? 2.0f : 1.0f;
                m_t += speed * dt;
                if (m_t > 1)
                {
                    m_t = 0;
                }
                float t = m_t;
                if (bounce)
                {
                    t *= 2;
                    if (t > 1)
                    {
                        t = 2 - t;
                    }
                }

                // Places the hand rect relative to the move rect, then offsets it by the
                // interpolated point.
                Rect r = UI.CalcRelativeRect(m_handRect, m_moveRect);
                Vector2 mp = Vector2.Lerp(m_p1, m_p2, t);
                r.x += mp.x;
                r.y += mp.y;
                m_hand.SetRect(r);
            }
        }

        /// <summary>
        /// Slides two layers in from opposite screen sides, or out to them, with eased motion. It
        /// exposes phase and done so callers can drive time scale and cleanup.
        /// </summary>
        private class LayerAnimator
        {
            public enum AnimState
            {
                Appear,
                Disappear,
            }

            public enum AnimType
            {
                Horizontal,
                Vertical,
            }

            private ui.Layer m_layer1;
            private ui.Layer m_layer2;
            private AnimState m_animState;
            private AnimType m_animType;
            private float m_speed;
            private float m_t;
            private float m_phase;
            private bool m_done;
            private float m_pauseTime;
            private AudioClip m_sound;
            private bool m_soundPlayed;

            /// <summary>
            /// A duration of 0 or below gives a speed of 1, so the slide takes one second. The
            /// layers are placed at their start positions at once.
            /// </summary>
            public LayerAnimator(float duration, AnimType animType, AnimState animState, ui.Layer layer1, ui.Layer layer2, AudioClip sound)
            {
                m_animType = animType;
                m_animState = animState;
                m_layer1 = layer1;
                m_layer2 = layer2;
                m_phase = 0;
                m_t = 0;
                m_speed = (duration > 0) ? (1 / duration) : 1;
                m_done = false;
                m_sound = sound;
                m_soundPlayed = false;
                UpdateLayers();
            }

            public bool done
            {
                get { return m_done; }
            }

            public float phase
            {
                get { return m_phase; }
            }

            public AnimState animState
            {
                get { return m_animState; }
            }

            /// <summary>
            /// Delay before the slide starts, counted down by ManualUpdate.
            /// </summary>
            public void SetPause(float time)
            {
                m_pauseTime = time;
            }

            /// <summary>
            /// Negative dt is ignored. A pending pause counts down first, and that update uses up
            /// its whole dt. The sound plays on the first moving update. Appear eases out with a
            /// sine and Disappear eases in with 1 - cosine, so m_t 0.5 gives about 0.71 and 0.29.
            /// </summary>
            public void ManualUpdate(float dt)
            {
                if (dt < 0 || m_done)
                {
                    return;
                }

                if (m_pauseTime > 0)
                {
                    m_pauseTime -= dt;
                    return;
                }

                m_t += dt * m_speed;
                if (m_t >= 1)
                {
                    m_t = 1;
                    m_phase = 1;
                    m_done = true;
                    UpdateLayers();
                }
                else
                {
                    if (!m_soundPlayed)
                    {
                        if (m_sound)
                        {
                            UI.PlaySound(m_sound);
                        }
                        m_soundPlayed = true;
                    }
                    switch (m_animState)
                    {
                        case AnimState.Appear:
                            m_phase = Mathf.Sin(m_t * Mathf.PI * 0.5f);
                            break;
                        case AnimState.Disappear:
                            m_phase = 1 - Mathf.Cos(m_t * Mathf.PI * 0.5f);
                            break;
                    }
                    UpdateLayers();
                }
            }

            /// <summary>
            /// Turns the phase into a position: Appear uses it directly and Disappear uses 1 -
            /// phase, ending at 1 and 0 respectively.
            /// </summary>
            private void UpdateLayers()
            {
                switch (m_animState)
                {
                    case AnimState.Appear:
                        if (m_phase < 1)
                        {
                            SetLayersPos(m_phase);
                        }
                        else
                        {
                            SetLayersPos(1);
                        }
                        break;
                    case AnimState.Disappear:
                        if (m_phase < 1)
                        {
                            float t = 1 - m_phase;
                            SetLayersPos(t);
                        }
                        else
                        {
                            SetLayersPos(0);
                        }
                        break;
                }
            }

            /// <summary>
            /// For Appear, layer1 comes from the left and layer2 from the right. Disappear swaps
            /// the roles, so layer2 leaves to the left and layer1 to the right. With width 1280 and
            /// t 0.25, the centre is 320, the foreground sits at -960 and the background at 960. At
            /// t 1 both sit at 0.
            /// </summary>
            private void SetLayersPos(float t)
            {
                t = Mathf.Clamp01(t);
                ui.Layer fg = (m_animState == AnimState.Appear) ? m_layer1 : m_layer2;
                ui.Layer bg = (m_animState == AnimState.Appear) ? m_layer2 : m_layer1;
                switch (m_animType)
                {
                    case AnimType.Horizontal:
                        {
                            int width = UI.screenWidth;
                            int center = Mathf.RoundToInt(width * t);
                            if (fg != null)
                            {
                                fg.SetXY(-width + center, 0, true);
                            }
                            if (bg != null)
                            {
                                bg.SetXY(width - center, 0, true);
                            }
                        }
                        break;
                }
            }
        }
    }
#endregion
}
