/*
 * Runs a player's attacks: two hand weapons, grenades and an optional shocker-bracelet item,
 * driven by one ManualUpdate call per frame. Awake caches sibling components and allocates state,
 * and Init must follow it to build weapons, effects, lights and the four aim-bracket quads from a
 * WeaponState. Public methods such as Shoot, Reload, ThrowGrenade and UseItem only queue an Action
 * or flag. ManualUpdate advances the State machine, performs the queued request, picks a target
 * with GetTarget and drives aiming, run animations, laser sights and the on-screen brackets.
 * Animation events set flags that the next ManualUpdate consumes, so effects they trigger happen
 * one update later.
 */
using UnityEngine;
using System.Collections.Generic;
using dr;
using dr.render;

[RequireComponent(typeof(PlayerAnimation))]
[RequireComponent(typeof(PlayerInventory))]
[RequireComponent(typeof(PlayerMotor))]
public class PlayerAttack : MonoBehaviour 
{
    /// <summary>
    /// One aim candidate collected by GetTarget; lists of these sort so the lowest invercePriority
    /// comes first.
    /// </summary>
    private class AimTarget : System.IComparable<AimTarget>
    {
        public Enemy
            target = null;
        
        public float
            invercePriority = 0f;
            
        /// <summary>
        /// Orders by invercePriority ascending, so List.Sort puts the best-scored (smallest)
        /// candidate at index zero; equal scores compare as 0 and keep no particular order.
        /// </summary>
        public int CompareTo( AimTarget other )
        {
            if( invercePriority < other.invercePriority ) return -1;
            if( invercePriority > other.invercePriority ) return 1;
            return 0;
        }
    }
    
    /// <summary>
    /// A node of the shocker's breadth-first chain in DoUseItem: enemy is the Transform the arc
    /// leaves from (the discharge point or a hit enemy's head), step is the chain depth starting at
    /// 1, and coeff scales the search radius.
    /// </summary>
    private class ShockerTarget
    {
        public Transform enemy;
        public int step;
        public float coeff;
        public ShockerTarget( Transform e, int s, float c )
        {
            enemy = e;
            step = s;
            coeff = c;
        }
    }

	/// <summary>
	/// Attach points: index 0 of m_weapons is built on the left point and index 1 on the right
	/// point; the grenade point holds a grenade between DoThrowGrenade and the throw event.
	/// </summary>
	public Transform
		_LeftWeaponPoint = null,
		_RightWeaponPoint = null,
		_GrenadePoint = null,
		_ShockerDischargePoint = null;
	
	/// <summary>
	/// Hand-choice tuning for DoShoot; _MinPreferHandAngle is in degrees and Awake turns it into a
	/// cosine threshold.
	/// </summary>
	public float
		_MinPreferHandDistance = 0f,
		_InvertPreferHandDistance = 0f,
		_MinPreferHandAngle = 0f;
		
	public ResourceTexture
		_AimTexture = null;
		
	/// <summary>
	/// Pixel regions of _AimTexture for one bracket corner; Init mirrors them into four UV rects,
	/// one per corner.
	/// </summary>
	public Rect
		_AimRectDefault,
		_AimRectFullAccurancy,
		_AimRectHeadShot;
    
    //------------------------------------------------------
    private enum State
    {
        /// <summary>
        /// What the player is busy with; only NoAction lets Shoot and Reload queue new requests.
        /// </summary>
        NoAction,
        Shooting,
        Reloading,
        Grenade,
    }
    
    //------------------------------------------------------
    private enum Action
    {
        /// <summary>
        /// A pending request set by the public methods and performed, when the State allows, by
        /// ManualUpdate.
        /// </summary>
        None,
        Shoot,
        Reload,
        ThrowGrenade,
    }
    
    //------------------------------------------------------
    public bool onReload
    {
        get 
        {
            // True from the reload action until the reload animation ends and ManualUpdate refills
            // the clip.
            return m_state == State.Reloading;
        }
    }
    //------------------------------------------------------
    public Enemy missedEnemy
    {
        get 
        {
            // Set only by GetTarget in sweep mode, to an alive enemy at or behind the player's
            // side; while set, ManualUpdate stops bursts and holds back queued actions and item
            // use.
            return m_missedEmeny;
        }
    }
    //------------------------------------------------------
    public FunItem item
    {
        // Null until CreateItem accepts a bracelet item.
        get { return m_item.item; }
    }
    //------------------------------------------------------
    public void Init( WeaponState weaponState, Weapon weapon, bool raycastTargets, FunItem item, Renderer2D renderer )
    {
        // Requires Awake to have run, because it reads m_playerMotor and m_transform and fills
        // m_weapons. The same weaponState builds both hands; CreateWeapon returns early when the
        // state, point or prefab is missing, leaving that hand empty.
        m_raycastTargets = raycastTargets;
        m_renderer = renderer;
        CreateWeapon( weaponState, 0, _LeftWeaponPoint );
        CreateWeapon( weaponState, 1, _RightWeaponPoint );
        
        if( weapon && weapon._ShootLineEffect )
        {
            Shotgun shotgun = weapon.GetComponent<Shotgun>();
            // Pre-sizes the shot-line pool: 8 lines per shot, times the pellet count for a
            // shotgun, e.g. 6 pellets gives 48.
            m_shootManager.Init( weapon._ShootLineEffect, 8 * ( shotgun ? shotgun._ShotgunShootLineCount : 1 ) );
        }
        
        if( weapon && weapon.GetComponent<Freezer>() && GetComponent<CharacterController>() )
        {
            CharacterController c = GetComponent<CharacterController>();
            GameObject go = new GameObject( "enemyTrigger" );
            go.layer = Layers.enemyTrigger;
            go.transform.parent = m_transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            CapsuleCollider collider = go.AddComponent<CapsuleCollider>();
            collider.radius = c.radius * 2.5f;
            collider.height = c.height;
            collider.center = c.center;
            collider.isTrigger = true;
            go.AddComponent<Rigidbody>();
            go.rigidbody.isKinematic = true;
        }
        
        if( weapon != null )
        {
            // Damage, range and accuracy are read once here; accuracy becomes the headshot chance
            // used in DoShoot and gates UpdateLaserSights.
            m_damage = weaponState.GetParamValueByType( WeaponState.ParamType.Damage );
            m_attackDistance = weaponState.GetParamValueByType( WeaponState.ParamType.Range );
            m_attackDistanceSq = m_attackDistance * m_attackDistance;
            m_headshotProbability = weaponState.GetParamValueByType( WeaponState.ParamType.Accuracy );
            
            // Run-mode thresholds are stored squared so ManualUpdate can compare them to
            // GetTarget's squared nearest distance. Example: range 10 and motor speed 5 give (10 +
            // 10)² = 400 for switching to the no-target run and (10 + 1.5)² = 132.25 for the
            // ready-to-aim run.
            m_noTargetRunDistanceSq = m_attackDistance + m_playerMotor.Speed * 2f;
            m_noTargetRunDistanceSq *= m_noTargetRunDistanceSq;
            m_prepareTargetRunDistanceSq = m_attackDistance + m_playerMotor.Speed * 0.3f;
            m_prepareTargetRunDistanceSq *= m_prepareTargetRunDistanceSq;
        }
        
        CreateItem( item );
        
        if( m_renderer != null && _AimTexture )
        {
            // m_aimRect keeps the corner size; ManualUpdate only moves its x and y.
            m_aimRect = new Rect( 0, 0, _AimRectDefault.width, _AimRectDefault.height );
            m_aimDefaultRects = new Rect[4];
            m_aimFullAccuracyRects = new Rect[4];
            
            for( int i = 0; i < 4; ++i )
            {
                Rect defaultRect = _AimRectDefault;
                Rect accuracyRect = _AimRectFullAccurancy;
                // Corners 1 and 2 are flipped horizontally by moving x one width right and
                // negating the width, e.g. x 10, width 20 becomes x 30, width -20; corners 2 and 3
                // are flipped vertically in the same way, so corner 2 is flipped both ways.
                if( i == 1 || i == 2 )
                {
                    defaultRect.x += defaultRect.width;
                    defaultRect.width = -defaultRect.width;
                    
                    accuracyRect.x += accuracyRect.width;
                    accuracyRect.width = -accuracyRect.width;
                }
                
                if( i > 1 )
                {
                    defaultRect.y += defaultRect.height;
                    defaultRect.height = -defaultRect.height;
                    
                    accuracyRect.y += accuracyRect.height;
                    accuracyRect.height = -accuracyRect.height;
                }
                
                m_aimDefaultRects[i] = ui.UI.CalcUVRect( defaultRect, _AimTexture );
                m_aimFullAccuracyRects[i] = ui.UI.CalcUVRect( accuracyRect, _AimTexture );
            }
            
            m_aimQuads = new Renderer2D.Quad[4];
            // If the renderer cannot supply all four quads, m_aimQuads is set to null, and every
            // aim-bracket path tests for null before use.
            for( int i = 0; i < 4; ++i )
            {
                Renderer2D.Quad q = m_renderer.CreateQuad( _AimTexture, 0 );
                if( q == null )
                {
                    m_aimQuads = null;
                    break;
                }
                q.visible = true;
                m_aimQuads[i] = q;
            }
            
            if( m_aimQuads != null )
            {
                // SetAimType indexes m_aimQuads, so it is called only once all four quads exist.
                SetAimType( AimType.Default );
            }
        }
    }

	//------------------------------------------------------
	void Awake() 
	{
		m_inventory = GetComponent<PlayerInventory>();
		m_playerAnimation = GetComponent<PlayerAnimation>();
		m_playerMotor = GetComponent<PlayerMotor>();
		m_thrownGrenades = new List<MonoBehaviour>( 8 );
		
		// Stores the cosine so DoShoot can compare a dot product directly; a larger angle gives a
		// smaller cosine, e.g. 30 degrees gives about 0.866.
		m_minPreferHandCosAngle = Mathf.Cos( _MinPreferHandAngle * Mathf.Deg2Rad );
		
		// Always two slots, left and right, allocated even if Init later leaves one empty, so
		// loops over m_weapons never meet null entries.
		m_weapons = new WeaponParams[2];
		for( int i = 0; i < m_weapons.Length; ++i )
		{
			m_weapons[i] = new WeaponParams();
		}
		
		m_aimTargets = new List<AimTarget>( 64 );
		
		m_currentAimAngle = 0f;
        m_currentAimAngleV = 0f;
        
		// Shift binds tighter than bitwise OR, so this is a mask with one bit per named layer; it
		// is used only by the shotgun sphere cast.
		m_enemyLayers = 1 << LayerMask.NameToLayer( "enemy" ) | 1 << LayerMask.NameToLayer( "enemy_fat" );
        
        m_noTargetRunDistanceSq = 0f; 
        m_prepareTargetRunDistanceSq = 0f; 
        
        m_attackDistance = 0f;
        m_attackDistanceSq = 0f;
        
        m_damage = 0f;
        m_headshotProbability = 0f;
		// Stays true unless CreateWeapon finds a grenade launcher or stake gun.
		m_noTargetRunAwailable = true;

		m_state = State.NoAction;
		m_doAction = Action.None;
		m_currentTarget = null;
		// Cached before Init, which parents created objects under it.
		m_transform = transform;
		
        m_currentAimType = AimType.None;
		m_grenadePullPin = false;
		m_trowGrenade = false;
		
		m_doDropClips = false;
		m_doShowClips = false;
        
        m_stubWeapon = false;
	}
    
    //------------------------------------------------------
    private class WeaponParams
    {
        /// <summary>
        /// A muzzle-flash object shown for duration seconds after a shot; ManualUpdate advances
        /// time and hides it.
        /// </summary>
        internal class Flash
        {
            public Transform
                obj = null,
                effectPoint = null;
                
            public Renderer
                renderer = null;
                
            public float
                time = 0f,
                duration = 0f;
            
            public bool
                onFlash = false;
        };
        
        /// <summary>
        /// Per-hand weapon data: the spawned Weapon plus whichever of the Shotgun, GrenadeLauncher,
        /// StakeGun, Freezer or MachineGun components it carries, which choose the branch DoShoot
        /// takes.
        /// </summary>
        public WeaponState weaponState = null;
        public dr.Weapon drweapon = null;
        public Weapon weapon = null;
        public Shotgun shotgun = null;
        public GrenadeLauncher grenadeLauncher = null;
        public StakeGun stakeGun = null;
        public Freezer freezer = null;
        public MachineGun machineGun = null;
        public Renderer renderer = null;
        
        public GameObject clip = null;
        public Renderer clipRenderer = null;
        
        public Flash flash = new Flash();
        public FlashLight light = new FlashLight();
        
        public LaserSight laserSight = null;
        /// <summary>
        /// Assigned nowhere else in the document.
        /// </summary>
        public bool onlyShowroomLaser = false;
        
        public void SetVisible( bool visible )
        {
            // Called with false while a grenade is in hand and with true when the grenade
            // animation ends.
            if( weapon ) weapon.gameObject.SetActive( visible );
            if( clipRenderer ) clipRenderer.enabled = visible;
            if( laserSight ) laserSight.enabled = visible;
        }
        
        public void CreateClip()
        {
            // Creates the clip shown inside the weapon only if none exists; the clip is parented
            // to the weapon and kept kinematic until DoDropClips releases it and clears the field,
            // after which the next call makes a new one.
            if( clip == null && weapon && weapon._ClipVisible && weapon._ClipObject && weapon._ClipDropPoint )
            {
                clip = (GameObject)Instantiate( weapon._ClipObject, weapon._ClipDropPoint.position, weapon._ClipDropPoint.rotation );
				if( ! clip ) return;
				clip.transform.parent = weapon.transform;
				clipRenderer = clip.GetComponentInChildren<Renderer>();
				Rigidbody rb = clip.GetComponentInChildren<Rigidbody>();
				if( rb ) rb.isKinematic = true;
            }
        }
    }
    
    //------------------------------------------------------
    private WeaponParams[] m_weapons;
    
    //------------------------------------------------------
    private class FlashLight
    {
        /// <summary>
        /// A timed light burst shared by weapons and the shocker; ManualUpdate turns it off once
        /// time reaches duration.
        /// </summary>
        public Light
            light = null;
            
        public Transform
            transform = null,
            lightPoint = null;
            
        public float
            time = 0f,
            duration = 0f;
            
        public bool
            flicker = false,
			onLight = false;
    }
    
    //------------------------------------------------------
    List<FlashLight> m_flashLights = new List<FlashLight>();
    
    //------------------------------------------------------
    private class ItemParams
    {
        /// <summary>
        /// Bracelet item data; shockerParams and shocker stay null if the item is not a shocker,
        /// which makes DoUseItem do nothing.
        /// </summary>
        public FunItem item = null;
        public dr.Shocker shockerParams = null;
        public Shocker shocker = null;
        public FlashLight light = new FlashLight();
    }
    
    //------------------------------------------------------
    private ItemParams m_item = new ItemParams();
    
    //------------------------------------------------------
    private Transform m_transform = null;
    /// <summary>
    /// Sibling components, guaranteed by the RequireComponent attributes and fetched in Awake.
    /// </summary>
    private PlayerInventory m_inventory = null;
    private PlayerAnimation m_playerAnimation = null;
    private PlayerMotor m_playerMotor = null;
    /// <summary>
    /// Passed to weapon renderers and grenades; SetLightProbesAnchor may run before or after Init
    /// because both CreateWeapon and it assign the anchor.
    /// </summary>
    private Transform m_lightProbeAnchor = null;
    /// <summary>
    /// Launcher rounds and thrown hand grenades, kept so ManualDestroy can remove them.
    /// </summary>
    private List<MonoBehaviour> m_thrownGrenades = null;
    
    //------------------------------------------------------
    private Renderer2D m_renderer = null;
    /// <summary>
    /// Four bracket corners in the order of the mirrored UV rects built in Init.
    /// </summary>
    private Renderer2D.Quad[] m_aimQuads = null;
    private Rect m_aimRect;
    private Rect[] m_aimDefaultRects;
    private Rect[] m_aimFullAccuracyRects;
	/// <summary>
	/// Signed horizontal and unsigned vertical aim angles in degrees from the last AimTo; DoShoot
	/// uses them to turn the muzzle flash.
	/// </summary>
	private float m_currentAimAngle = 0;
    private float m_currentAimAngleV = 0;
    
    //------------------------------------------------------
    private int m_enemyLayers = 1;
    /// <summary>
    /// Cosine of _MinPreferHandAngle; the default of 1 stands until Awake computes it.
    /// </summary>
    private float m_minPreferHandCosAngle = 1f;
    
    private ShootEffectManager m_shootManager = new ShootEffectManager();

	/// <summary>
	/// Refreshed by GetTarget late in each ManualUpdate, so DoShoot, which runs earlier in the same
	/// update, fires at the target picked on the previous update.
	/// </summary>
	private Enemy m_currentTarget = null;

	private List<AimTarget> m_aimTargets = null;
    
	private State m_state = State.NoAction;
	private Action m_doAction = Action.None;
	/// <summary>
	/// Time accumulated in State.Shooting toward the next burst shot.
	/// </summary>
	private float m_shootingTime = 0f;
	/// <summary>
	/// Seconds between burst shots, 1 / rate of fire for a machine gun, otherwise 1.
	/// </summary>
	private float m_shootDelta = 1f;
	/// <summary>
	/// A burst keeps firing without a target until at least this many shots have been fired.
	/// </summary>
	private int m_minBurstLenght = 1;
	
    private Camera m_camera = null;
    
    /// <summary>
    /// The hand that fired last; a running burst reuses it unless DoShoot prefers another.
    /// </summary>
    private PlayerAnimation.ShootHand m_currentHand = PlayerAnimation.ShootHand.None;
    
    //------------------------------------------------------
    private bool m_trowGrenade = false;
    /// <summary>
    /// Set by animation events and consumed in the Grenade state of ManualUpdate; m_grenade is the
    /// grenade currently held at _GrenadePoint.
    /// </summary>
    private bool m_grenadePullPin = false;
    private Grenade m_grenade = null;
    
    //------------------------------------------------------
    private float m_attackDistance = 0f;
    private float m_attackDistanceSq = 0f;
    
    private float m_damage = 0f;
	private float m_headshotProbability = 0f;
	/// <summary>
	/// Squared distances derived in Init; both stay 0 if Init gets no weapon.
	/// </summary>
	private float m_noTargetRunDistanceSq = 0f;
	private float m_prepareTargetRunDistanceSq = 0f;
	private bool m_noTargetRunAwailable = true;
    private AimType m_currentAimType = AimType.None;
    
    //------------------------------------------------------
    private bool m_doDropClips = false;
    /// <summary>
    /// Set by animation events and handled at the start of the next ManualUpdate, after the dead
    /// check.
    /// </summary>
    private bool m_doShowClips = false;
    
    //------------------------------------------------------
    private int m_burstLength = 0;
    
    //------------------------------------------------------
    private bool m_useItem = false;
    /// <summary>
    /// A separate pool of 16 arc effects for the shocker, filled in CreateItem.
    /// </summary>
    private ShootEffectManager m_shootManagerItem = new ShootEffectManager();
    
    //------------------------------------------------------
    private bool m_stubWeapon = false;
    /// <summary>
    /// When true, GetTarget requires a clear line of sight to the head before accepting a target.
    /// </summary>
    private bool m_raycastTargets = false;
    
    //------------------------------------------------------
    private bool m_sweep = false;
    private Enemy m_missedEmeny = null;
    
    //------------------------------------------------------
	void CreateItem( FunItem item )
	{
        // Accepts only items whose param is of type Bracelets; anything else leaves m_item empty.
        if( ! item ) return;
        dr.FunItem p = item.param;
        if( !p || p._Type != dr.FunItem.Type.Bracelets ) return;
        m_item.item = item;
        m_item.shockerParams = p as dr.Shocker;
        m_item.shocker = item as Shocker;
        
        if( m_item.shocker )
        {
            m_shootManagerItem.Init( m_item.shocker._ShootLineEffect, 16 );
            // The discharge light exists only with dynamic lighting and is kept only when the
            // instance has a Light and the item has at least one value; otherwise the instance is
            // destroyed. A kept light is registered in m_flashLights so ManualUpdate times it.
            if( m_item.shocker._DischargeLight && Quality.dynamicLighting )
            {
                Light l = ( Instantiate( m_item.shocker._DischargeLight ) as Light );
                if( l )
                {
                    if( ! l.light || m_item.item.items.Values.Count == 0 )
                    {
                        Destroy( l.gameObject );
                    }
                    else
                    {
                        l.transform.parent = m_transform;
                        FlashLight f = m_item.light;
                        f.light = l.light;
                        f.transform = l.transform;
                        f.lightPoint = _ShockerDischargePoint;
                        f.duration = m_item.shocker._DischargeLightTime;
                        f.light.enabled = false;
                        m_flashLights.Add( f );
                    }
                }
            }
        }
	}
	
	//------------------------------------------------------
	void CreateWeapon( WeaponState weaponState, int index, Transform weaponPoint )
	{
		// Each failed check returns before m_weapons[index] is touched, so that hand keeps its
		// empty WeaponParams and loops skip it through their null tests.
		if( ! weaponState ) return;
		if( ! weaponPoint ) return;
		if( index < 0 || index >= m_weapons.Length ) return;
		
        DR_Weapon drw = weaponState.weapon as DR_Weapon;
        if( ! drw ) return;

		Weapon weaponPrefab = drw.LoadWeapon();
		if( weaponPrefab == null ) return;
		
        Weapon weaponObject = Instantiate( weaponPrefab ) as Weapon;
        if( weaponObject == null ) return;
        
        // Any stub weapon makes Shoot and Reload ignore requests and keeps the player in the
        // no-target run.
        if( drw._Type == dr.Weapon.WeaponType.Stub ) m_stubWeapon = true;
        
        m_weapons[index].weaponState = weaponState;
		m_weapons[index].drweapon = drw;
		m_weapons[index].weapon = weaponObject;
		m_weapons[index].shotgun = weaponObject.GetComponent<Shotgun>();
		m_weapons[index].grenadeLauncher = weaponObject.GetComponent<GrenadeLauncher>();
	    m_weapons[index].stakeGun = weaponObject.GetComponent<StakeGun>();
		m_weapons[index].freezer = weaponObject.GetComponent<Freezer>();
		m_weapons[index].machineGun = weaponObject.GetComponent<MachineGun>();
		m_weapons[index].renderer = weaponObject.renderer;
        
        if( m_weapons[index].renderer )
        {
            m_weapons[index].renderer.lightProbeAnchor = m_lightProbeAnchor;
        }
		
        // The weapon sits exactly on the hand point with no offset or rotation.
        weaponObject.transform.parent = weaponPoint;
        weaponObject.transform.localPosition = Vector3.zero;
        weaponObject.transform.localRotation = Quaternion.identity;
		
		m_weapons[index].CreateClip();
        
        // The laser-sight upgrade is looked up by the UID stored on the weapon state and is
        // attached only if the weapon has a laser point; SetHand gets true for the left hand
        // (index 0).
        dr.WeaponUpgrade lsPrefab = dri.App.globalParams.GetWeaponUpgradeByUID( weaponState.GetUpgrade( WeaponUpgrade.Type.LaserSight ) );
        if( lsPrefab && weaponObject._LaserSightPoint )
        {
            WeaponUpgrade wup = Instantiate( lsPrefab ) as WeaponUpgrade;
            LaserSight ls = wup.GetComponent<LaserSight>();
            if( ls )
            {
                ls.transform.parent = weaponObject._LaserSightPoint;
                ls.transform.localPosition = Vector3.zero;
                ls.transform.localRotation = Quaternion.identity;
                ls.SetHand( index == 0 );
                m_weapons[index].laserSight = ls;
            }
        }
		
		if( weaponObject._ShootEffect && weaponObject._ShootEffectPoint )
		{
			// The flash object is parented to the player, not the weapon, and hidden; DoShoot
			// moves it to the effect point on every shot. An instance without a renderer is
			// destroyed.
			GameObject effectObject = (GameObject)Instantiate( weaponObject._ShootEffect );
			if( effectObject && effectObject.renderer )
			{
				Transform t = effectObject.transform;
                t.parent = m_transform;
				WeaponParams.Flash flash = m_weapons[index].flash;
				flash.obj = t;
				flash.renderer = effectObject.renderer;
				flash.renderer.enabled = false;
				flash.effectPoint = weaponObject._ShootEffectPoint;
				flash.duration = weaponObject._EffectTime;
			}
			else if( effectObject )
			{
				Destroy( effectObject.gameObject );
			}
		}
		
		// Same pattern for the shot light: parented to the player, disabled, and registered in
		// m_flashLights for timing.
		if( weaponObject._ShootLight && weaponObject._ShootLightPoint && Quality.dynamicLighting )
		{
			Light l = ( Instantiate( weaponObject._ShootLight ) as Light );
			if( l )
			{
				if( ! l.light )
				{
					Destroy( l.gameObject );
				}
				else
				{
					l.transform.parent = m_transform;
					FlashLight f = m_weapons[index].light;
					f.light = l.light;
					f.transform = l.transform;
					f.lightPoint = weaponObject._ShootLightPoint;
					f.duration = weaponObject._ShootLightTime;
					f.light.enabled = false;
					m_flashLights.Add( f );
				}
			}
		}
		
		// Projectile weapons always use the ready-to-aim run, never the no-target run.
		if( m_weapons[index].grenadeLauncher || m_weapons[index].stakeGun ) m_noTargetRunAwailable = false;
		
		if( m_weapons[index].machineGun )
		{
			// Shot interval from rate of fire, e.g. 10 shots per second gives 0.1 s; a rate of 0
			// or less falls back to 1 s to avoid dividing by zero.
			m_shootDelta = ( m_weapons[index].machineGun._RateOfFire > 0f ) ? ( 1f / m_weapons[index].machineGun._RateOfFire ) : 1f;
			m_minBurstLenght = m_weapons[index].machineGun._MinBurstLenght;
		}
	}
	
	//------------------------------------------------------
	public void EnableShowroomMode( bool enable )
	{
	    foreach( WeaponParams w in m_weapons )
	    {
	        if( w.laserSight )
	        {
	           // Only hands with a laser sight are affected.
	           w.laserSight.EnableShowroomMode( enable );
	        }
	    }
	}
	
	//------------------------------------------------------
	public void ManualDestroy()
	{
	    // Destroys thrown grenades immediately rather than at the end of the frame, then empties
	    // the list so a later call finds nothing.
	    m_shootManager.ManualDestroy();
	    m_shootManagerItem.ManualDestroy();
        foreach( MonoBehaviour mono in m_thrownGrenades )
        {
            if( mono ) DestroyImmediate( mono.gameObject );
        }
        m_thrownGrenades.Clear();
	}
	
	//------------------------------------------------------
	public void SetSweepMode()
	{
	    // From now on GetTarget records enemies at or behind the player's side into missedEnemy.
	    m_sweep = true;
	}
	
	//------------------------------------------------------
	public void SetCamera( Camera camera )
	{
		m_camera = camera;
	}
	
	//------------------------------------------------------
	public void SetLightProbesAnchor( Transform anchor )
	{
		// Updates renderers of weapons already built; weapons built later read the stored anchor
		// in CreateWeapon.
		m_lightProbeAnchor = anchor;
		foreach( WeaponParams w in m_weapons )
		{
			if( w.renderer ) w.renderer.lightProbeAnchor = m_lightProbeAnchor;
		}
	}
	
	//------------------------------------------------------
	public void Shoot()
	{
		// Only queues the request; it is dropped while any State is active, during the finish,
		// with a stub weapon, or while a grenade or reload is pending. ManualUpdate fires it.
		if( m_state != State.NoAction ) return;
        if( App.LStates.Player_OnFinish || m_stubWeapon ) return;
		if( m_doAction == Action.ThrowGrenade ||
			m_doAction == Action.Reload ) return;
		m_doAction = Action.Shoot;
	}
	
	//------------------------------------------------------
	public void Reload()
	{
		if( m_state != State.NoAction ) return;
        if( App.LStates.Player_OnFinish || m_stubWeapon ) return;
		// Skips when the clip is full, when the clip already holds as many rounds as totalAmmo, or
		// when no ammo is left; e.g. clip size 12, 5 in clip and total 5 does nothing.
		if( m_inventory.ammoInClip == m_inventory.clipSize || m_inventory.ammoInClip == m_inventory.totalAmmo || m_inventory.totalAmmo == 0 ) return;
		m_doAction = Action.Reload;
	}
	
	//------------------------------------------------------
	public void ThrowGrenade()
	{
		// Unlike Shoot and Reload, this may replace a pending Shoot or Reload and may be queued
		// during shooting or reloading.
		if( m_state == State.Grenade || App.LStates.Player_OnFinish ) return;
		m_doAction = Action.ThrowGrenade;
	}
	
	//------------------------------------------------------
	public void UseItem()
	{
        if( m_item == null ) return;
        // Only a flag; ManualUpdate runs DoUseItem once no missed enemy is set.
        m_useItem = true;
	}
	
	//------------------------------------------------------
	void DoThrowGrenade()
	{
		// Takes a grenade from the inventory first and does nothing if none is left.
		if( ! m_inventory.UseGrenade() ) return;
        m_playerAnimation.ThrowGrenade();
		
		foreach( WeaponParams w in m_weapons ) w.SetVisible( false );
		
		// The grenade rides the hand point until AnimationEvent_ThrowGrenade, and explosion
		// handling is routed to the motor.
		if( _GrenadePoint )
		{
			m_grenade = PlayerInventory.InstantiateGrenade( _GrenadePoint.position, _GrenadePoint.rotation );
			if( m_grenade )
			{
				m_grenade.transform.parent = _GrenadePoint;
                m_grenade.SetLightProbeAnchor( m_lightProbeAnchor );
                m_grenade.SetExplosionHandler( m_playerMotor.SetOnExplosion );
			}
		}
		
		// Clears any pin or throw flags left over from an earlier throw so the new grenade does
		// not react early.
		m_grenadePullPin = false;
		m_trowGrenade = false;
		
		m_state = State.Grenade;
	}
	
	//------------------------------------------------------
	void DoShoot( bool aimed )
	{
		// Fires one shot from the hand the animation picks: consumes a round, plays effects, then
		// applies the weapon-specific hit (launcher round, stake, freeze or hitscan damage). With
		// an empty clip it queues a reload if ammo remains, otherwise plays the left weapon's
		// empty sound.
		if( ! m_playerAnimation.canShoot ) return;
		
		if( ! m_inventory.GetAmmoFromClip() )
		{
			if( m_inventory.totalAmmo > 0 )
			{
				// Reload applies its own checks, so during State.Shooting this has no effect and
				// the Shooting case handles the empty clip instead.
				Reload();
			}
			else if( m_weapons[0].weapon && m_weapons[0].weapon._EmptySound )
            {
                Sound.PlayGameSound( m_weapons[0].weapon._EmptySound );
			}
			return;
		}
		
		PlayerAnimation.ShootHand preferableHand = PlayerAnimation.ShootHand.None;
		
		// A preferred hand is chosen only for an aimed target nearer than _MinPreferHandDistance
		// and further off the facing direction than _MinPreferHandAngle.
		if( m_currentTarget && aimed )
		{
            Vector3 targetPos = m_currentTarget.position;
			Vector3 target = targetPos - m_transform.position;
			target.y = 0f;
            float targetDist = target.magnitude;
			if( targetDist < _MinPreferHandDistance )
			{
				target /= targetDist;
                float cosAngle = Vector3.Dot( target, App.LStates.Player_Direction );
				if( cosAngle < m_minPreferHandCosAngle )
				{
					cosAngle = Mathf.Acos( Mathf.Clamp( cosAngle, -1f, 1f ) ) * Mathf.Rad2Deg;
					// The sign of the cross product's y tells the side. Facing +z with the target
					// at +x gives cross y = +1, so the Right hand beyond
					// _InvertPreferHandDistance; nearer than that the choice is swapped to Left.
					Vector3 n = Vector3.Cross( App.LStates.Player_Direction, target );
                    if( targetDist > _InvertPreferHandDistance )
					{
						preferableHand = n.y < 0f ? PlayerAnimation.ShootHand.Left : PlayerAnimation.ShootHand.Right;
					}
					else
					{
						preferableHand = n.y < 0f ? PlayerAnimation.ShootHand.Right : PlayerAnimation.ShootHand.Left;
					}
				}
			}
		}
		
		// During a machine-gun burst with no side preference, the previous hand keeps firing.
		bool shootBurstWeapon = m_weapons[0].machineGun && m_burstLength > 0;
		if( shootBurstWeapon && preferableHand == PlayerAnimation.ShootHand.None )
		{
			preferableHand = m_currentHand;
		}
		
		// The animation may refuse and return None; the shot then stops here.
		PlayerAnimation.ShootHand hand = m_playerAnimation.Shoot( preferableHand, shootBurstWeapon );
		if( hand == PlayerAnimation.ShootHand.None ) return;
		m_currentHand = hand;
		
		++m_burstLength;
		
        // Left fires weapon slot 0; any other hand fires slot 1.
        WeaponParams weaponParams = m_weapons[(hand == PlayerAnimation.ShootHand.Left) ? 0 : 1];
        
		if( weaponParams.weapon )
		{
		    Weapon weapon = weaponParams.weapon;
            if( weaponParams.weapon._ShootSound )
            {
                Sound.PlayGameSound( weaponParams.weapon._ShootSound );
            }
		    
		    if( weapon._ShootLineEffect && weapon._ShootPoint )
		    {
		        ShootEffectManager.EffectParams effParams = new ShootEffectManager.EffectParams();
                effParams.point = weapon._ShootPoint.position;
			    // With an aimed target the line runs to its head; otherwise it runs 10 units along
			    // the shoot point's forward axis.
			    if( m_currentTarget && aimed )
			    {
				    effParams.target = m_currentTarget.headPosition;
				    effParams.direction = effParams.target - effParams.point;
			    }
			    else
			    {
				    effParams.direction = weapon._ShootPoint.rotation * Vector3.forward;
				    effParams.target = effParams.point + effParams.direction * 10f;
			    }
			    if( ! weaponParams.shotgun )
			    {
			        m_shootManager.CreateEffect( effParams );
			    }
			    else
			    {
			        Quaternion rot = Quaternion.LookRotation( effParams.direction );
			        float min = weaponParams.shotgun._ShotgunShootLineAngleMin;
			        float max = weaponParams.shotgun._ShotgunShootLineAngleMax;
			        // Each pellet line turns the aim direction by a random yaw between the
			        // shotgun's min and max angles, then rolls it by a random 0-360 degrees around
			        // the aim axis, spreading the lines in a cone.
			        for( int i = 0, cnt = weaponParams.shotgun._ShotgunShootLineCount; i < cnt; ++i )
			        {
			            Quaternion q = Quaternion.AngleAxis( Rand.Random(  min, max ), Vector3.up );
			            Quaternion q2 = Quaternion.AngleAxis( ( Rand.Value * 360f ), Vector3.forward );
			            q = rot * q2 * q;
			            effParams.direction = q * Vector3.forward;
				        effParams.target = effParams.point + effParams.direction * 10f;
			            m_shootManager.CreateEffect( effParams );
			        }
			    }
            }
			
			// Shells inherit the player's velocity without its upward part, e.g. (2, 3, 1) becomes
			// (2, 0, 1).
			Vector3 shellVelocity = App.LStates.Player_Velocity;
			if( shellVelocity.y > 0f ) shellVelocity.y = 0f;
			
			if( weaponParams.weapon._ShellObject && weaponParams.weapon._ShellDropPoint )
			{
				Transform t = weaponParams.weapon._ShellDropPoint.transform;
				GameObject o = ( Instantiate( weaponParams.weapon._ShellObject, t.position, t.rotation ) as GameObject );
				if( o )
				{
					Rigidbody rb = o.GetComponentInChildren<Rigidbody>();
					if( rb )
					{
						rb.velocity = shellVelocity;
						
						Vector3 impulse = weaponParams.weapon._ShellDropImpulse;
						// Mirrors the sideways impulse and the torque for the right hand so shells
						// fly out away from each weapon.
						if( hand == PlayerAnimation.ShootHand.Right ) impulse.y = -impulse.y;
						impulse = t.rotation * impulse;
						rb.AddForce( impulse, ForceMode.VelocityChange );
						
						Vector3 torque = t.rotation * weaponParams.weapon._ShellDropTorque;
						if( hand == PlayerAnimation.ShootHand.Right ) torque = -torque;
						rb.AddTorque( torque, ForceMode.VelocityChange );
					}
					
					App.currentLevel.AddLightProbeObject( o, true );
				}
			}
			
			WeaponParams.Flash flash = weaponParams.flash;
			if( flash.obj )
			{
				flash.time = 0f;

				flash.obj.position = flash.effectPoint.position;
				flash.obj.rotation = flash.effectPoint.rotation;
				
				// When the horizontal aim angle is below 30 degrees, including any negative angle,
				// the flash is turned about the up axis by 30 degrees plus the vertical aim angle.
				if( m_currentAimAngle < 30f )
				{
					flash.obj.rotation = flash.obj.rotation * Quaternion.AngleAxis( 30f + Mathf.Abs( m_currentAimAngleV ), Vector3.up );	
				}
			
				flash.renderer.enabled = true;
				flash.onFlash = true;
			}
			
			FlashLight light = weaponParams.light;
			if( light.light )
			{
				light.time = 0f;
				light.transform.position = light.lightPoint.position;
				light.transform.rotation = light.lightPoint.rotation;
					
				light.light.enabled = true;
				light.onLight = true;
			}
		}
		
		// GrenadeLauncher		
		if( weaponParams.grenadeLauncher )
		{
			
			// Launcher rounds are projectiles: they are tracked for ManualDestroy, get a constant
			// upward force, and head for the target's head whenever a target exists, even unaimed.
			// The return skips the hitscan damage below.
			if( ! weaponParams.grenadeLauncher._Grenade || ! weaponParams.grenadeLauncher._ShootPoint ) return;
			
			Transform t = weaponParams.grenadeLauncher._ShootPoint;
			LauncherGrenade lg = ( Instantiate( weaponParams.grenadeLauncher._Grenade, t.position, t.rotation ) as LauncherGrenade );
			if( ! lg ) return;
			
			m_thrownGrenades.Add( lg );
					
			if( lg.constantForce )
			{
				lg.constantForce.force = new Vector3( 0f, weaponParams.grenadeLauncher._UpForce, 0f );
			}
			
			if( ! m_currentTarget )
			{
				lg.Throw( t.rotation * Vector3.forward, weaponParams.grenadeLauncher._ShotImpulse );
			}
			else
			{
				Vector3 dir = m_currentTarget.headPosition - t.position;
				lg.Throw( dir.normalized, weaponParams.grenadeLauncher._ShotImpulse );
			}
			
			return;
		}
		
		// StakeGun
		if( weaponParams.stakeGun )
		{
		    // Hides the filled clip model when the clip count is one or fewer.
		    if( m_inventory.ammoInClip <= 1 && weaponParams.stakeGun._FilledClipObject ) weaponParams.stakeGun._FilledClipObject.SetActive( false );
		    
			if( ! weaponParams.stakeGun._Stake || ! weaponParams.stakeGun._ShootPoint ) return;
			
			Transform t = weaponParams.stakeGun._ShootPoint;
			Stake s = ( Instantiate( weaponParams.stakeGun._Stake, t.position, t.rotation ) as Stake );
			if( ! s ) return;
					
			// Stakes fly straight ahead unless there is an aimed target, and carry the weapon
			// damage themselves.
			if( ! m_currentTarget || ( ! aimed ) )
			{
				s.Launch( t.rotation * Vector3.forward, weaponParams.stakeGun._ShotImpulse, m_damage );
			}
			else
			{
				Vector3 dir = m_currentTarget.headPosition - t.position;
				s.Launch( dir.normalized, weaponParams.stakeGun._ShotImpulse, m_damage );
			}
			
			return;
		}
		
		// The branches below apply direct hits, so they need an aimed target.
		if( ! m_currentTarget || ( ! aimed ) ) return;
		
		Enemy.EnemyType enemyType = m_currentTarget.enemyType;

		// freezier
		if( weaponParams.freezer )
		{
			// Freezes the target and every alive enemy whose collider lies within the freeze
			// radius around its head, counting each as a weapon kill.
			m_currentTarget.Freeze();
			App.LStates.AddKilledZombie_Weapon( enemyType );
            
            Vector3 targetPos = m_currentTarget.headPosition;
            
            Collider[] colliders = Physics.OverlapSphere( targetPos, weaponParams.freezer._FreezeRadius, Layers.enemies );
            foreach( Collider collider in colliders )
            {
                Enemy e = collider.GetComponent<Enemy>();
                if( ! e || e.Alive == false ) continue;
                e.Freeze();
			    App.LStates.AddKilledZombie_Weapon( e.enemyType );
            }
                        
            Particles.EmitParticles( weaponParams.freezer._FreezeParticles, targetPos );
            return;
		}
		
		// handgun, smg, riffle
		Vector3 direction = m_currentTarget.position - m_transform.position;
		float dist = direction.magnitude;
		direction /= dist;
		
		// Range is read from this hand's weapon state and serves only the shotgun knockback check.
		float range = weaponParams.weaponState.GetParamValueByType( WeaponState.ParamType.Range );
		// Fat enemies never take headshots; others do when Rand.Value falls below the headshot
		// chance from accuracy.
		bool headshot = ( enemyType != Enemy.EnemyType.Fat ) && ( Rand.Value < m_headshotProbability );
		
		if( headshot )
		{
			m_currentTarget.HeadShot();
			App.LStates.AddKilledZombie_Headshot( enemyType );
		}
		else
		{
            // Knockback needs a shotgun, a non-fat enemy and a distance within 35% of range, e.g.
            // range 20 allows up to 7.
            bool shockBack = ( weaponParams.shotgun ) &&
                             ( dist <= ( range * 0.35f ) ) &&
                             ( enemyType != Enemy.EnemyType.Fat );
			if( m_currentTarget.Hurt( m_damage, direction, shockBack ) )
                {
			        App.LStates.AddKilledZombie_Weapon( enemyType );
			    }
		}
		
		// shotgun extra damage
		if( weaponParams.shotgun )
		{
		    float damage = m_damage * 0.5f;
		    // Shotgun spread: a sphere cast from 1.6 units above the target along the shot
		    // direction deals half damage to each enemy collider it hits.
		    RaycastHit[] hits = Physics.SphereCastAll( m_currentTarget.position + Vector3.up * 1.6f, weaponParams.shotgun._ShotgunRayRadius, direction, weaponParams.shotgun._ShotgunRayDistance, m_enemyLayers );
		    foreach( RaycastHit hit in hits )
		    {
                Enemy e = hit.collider.GetComponent<Enemy>();
                if( ! e ) continue;
                
                if( e.Hurt( damage, direction, false ) )
                {
			        App.LStates.AddKilledZombie_Weapon( enemyType );
			    }
            }
        }
	}
    
	//------------------------------------------------------
	void DoUseItem()
	{
        // Fires the shocker as a chain: a breadth-first search from the discharge point, where
        // each hit enemy's head becomes a new source with 0.7 times the radius. Needs a battery
        // from the inventory.
        if( m_item == null ) return;
        
        if( m_item.shocker && m_item.shockerParams && _ShockerDischargePoint )
        {
            if( ! m_inventory.UseBattery() ) return;
            
            Queue<ShockerTarget> queue = new Queue<ShockerTarget>( 64 );
            List<Transform> targets = new List<Transform>( 64 );
            
            queue.Enqueue( new ShockerTarget( _ShockerDischargePoint, 1, 1f ) );
            
            int targetsCount = 0;
            while( queue.Count > 0 )
            {
                ShockerTarget eTarg = queue.Dequeue();
                // The chain stops past step 4 or below a 0.5 radius. Example with shock radius 5:
                // radii 5, 3.5, 2.45 and 1.715 for steps 1 to 4. With radius 0.6, step 2 would be
                // 0.42 and is skipped.
                if( eTarg.step > 4 ) continue;
                float radius = m_item.shockerParams._ShockRadius * eTarg.coeff;
                if( radius < 0.5f ) continue;

                Collider[] colliders = Physics.OverlapSphere( eTarg.enemy.position, radius, Layers.enemies );
                foreach( Collider collider in colliders )
                {
                    Enemy e = collider.GetComponent<Enemy>();
                    if( ! e || e.Alive == false ) continue;
                    Transform head = e.head;
                    // Each head is hit only once per discharge, which also keeps the queue from
                    // cycling between nearby enemies.
                    if( !head || targets.Contains( head ) == true ) continue;
                    
                    e.Hurt( 100f, Vector3.one, false );
			        App.LStates.AddKilledZombie_Weapon( e.enemyType );
                    
                    Particles.EmitParticles( m_item.shocker._ShockParticles, e.headPosition );
                    
                    queue.Enqueue( new ShockerTarget( head, eTarg.step + 1, eTarg.coeff * 0.7f ) );
                    targets.Add( head );
                    
                    ShootEffectManager.EffectParams2 p = new ShootEffectManager.EffectParams2();
                    p.emiter = eTarg.enemy;
                    p.target = e.head;
                    m_shootManagerItem.CreateEffect( p );
                    ++targetsCount;
                }
            }
            
            // With nothing hit, Rand.Random(1, 3) decoy endpoints are made so arcs still show.
            if( targetsCount == 0 )
            {
                targetsCount = Rand.Random( 1, 3 );
                Vector3 pos = _ShockerDischargePoint.position;
                Quaternion forward = Quaternion.FromToRotation( Vector3.forward, App.LStates.Player_Direction );
                
                for( int i = 0; i < targetsCount; ++i )
                {
                    GameObject go = new GameObject( "@shockerFackeTarget" );
                    // Each decoy is destroyed 0.1 s before the arc effect's lifetime ends.
                    Destroy( go, m_item.shocker._ShootLineEffect._LifeTime - 0.1f );
                    // A random unit offset is forced to the forward half (z made positive),
                    // flattened vertically by 0.3, pushed toward forward when z is under 0.6, then
                    // rotated to the player's facing and placed 5 units out.
                    Vector3 offs =  Random.onUnitSphere;
                    offs.z = Mathf.Abs( offs.z );
                    offs.y *= 0.3f;
                    offs.Normalize();
                    if( offs.z < 0.6f ) offs.z = 0.6f;
                    offs.Normalize();
                    go.transform.position = pos + ( forward * offs * 5f );
                    ShootEffectManager.EffectParams2 p = new ShootEffectManager.EffectParams2();
                    p.emiter = _ShockerDischargePoint;
                    p.target = go.transform;
                    m_shootManagerItem.CreateEffect( p );
                }
            }

            Sound.PlayGameSound( m_item.shocker._DischargeSound );
            
            FlashLight light = m_item.light;
			if( light.light )
			{
				light.time = 0f;
				light.transform.position = light.lightPoint.position;
				light.transform.rotation = light.lightPoint.rotation;
				// The shocker light flickers, unlike weapon lights.
				light.flicker = true;
				light.light.enabled = true;
				light.onLight = true;
			}
        }
    }
    
	//------------------------------------------------------
	Enemy GetTarget( ref float targetDist, ref float nearestDistSq )
	{
		// Picks the best alive enemy within attack range in front of the player and reports the
		// horizontal squared distance to the nearest alive enemy regardless of range or facing;
		// nearestDistSq stays 1e13 if none is alive.
		Vector3 playerDirection = App.LStates.Player_Direction;
		Vector3 playerPosition = App.LStates.Player_Position;
		
		float currentAimPiority = 1e15f;
		nearestDistSq = 1e13f;
		
		Enemy currentTarget = null;
        
		m_aimTargets.Clear();

        List<Enemy>.Enumerator enumerator = App.enemies.Enemies.GetEnumerator();
        while( enumerator.MoveNext() )
        {
            Enemy e = enumerator.Current;
			if( ! e.Alive ) continue;
			Vector3 enemyPosistion = e.Pos;
			Vector3 target = enemyPosistion - playerPosition;
			target.y = 0;
			float distSq = target.sqrMagnitude;
			if( distSq < nearestDistSq ) nearestDistSq = distSq;
			// Range and the squared distance are horizontal only, because y is zeroed.
			if( distSq > m_attackDistanceSq ) continue;
			// The 0.01 keeps the division safe when an enemy stands exactly on the player.
			float dist = target.magnitude + 0.01f;
			target /= dist;
			float cosAngle = Vector3.Dot( target, playerDirection );
            // Enemies whose direction has a cosine of 0.259 or less with the facing are skipped;
            // in sweep mode one with a cosine of 0 or less is stored as the missed enemy.
            if( cosAngle <= 0.259f )
            {
                if( m_sweep && cosAngle <= 0f )
                {
                    // can't kill this one
                    m_missedEmeny = e;
                }
                continue;
            }
			// Lower is better, favouring enemies straight ahead: at distance 4 with cosine 1 the
			// score is 4 × 0.15 = 0.6, while at distance 2 with cosine 0.5 it is 2 × 0.65 = 1.3,
			// so the farther enemy wins.
			float priority = dist * ( 1f - cosAngle + 0.15f );
			AimTarget t = new AimTarget();
			t.target = e;
			t.invercePriority = priority;
			m_aimTargets.Add( t );
			if( priority >= currentAimPiority ) continue;
			currentTarget = e;
			currentAimPiority = priority;
        }
        
        if( !currentTarget ) return null;

		// Line-of-sight rays start 1.6 units above the player's position and end at the enemy's
		// head.
		playerPosition += new Vector3( 0, 1.6f, 0);
        Vector3 headDir = currentTarget.headPosition - playerPosition;
		float headDist = headDir.magnitude;
		headDir /= headDist;
		if( ! m_raycastTargets || ( ! Physics.Raycast( playerPosition, headDir, headDist, 1 ) ) )
		{
			targetDist = headDist;
			return currentTarget;
		}
		
		// The best candidate is blocked, so candidates are tried in score order (the blocked one
		// again first) and the first with a clear ray wins; null if all are blocked.
		m_aimTargets.Sort();
        
        List<AimTarget>.Enumerator enumerator2 = m_aimTargets.GetEnumerator();
        while( enumerator2.MoveNext() )
        {
            AimTarget t = enumerator2.Current;
			headDir = t.target.headPosition - playerPosition;
			headDist = headDir.magnitude;
			headDir /= headDist;
			if( Physics.Raycast( playerPosition, headDir, headDist, 1 ) ) continue;
			targetDist = headDist;
			return t.target;
		}
		return null;
	}
    
	//------------------------------------------------------
    public void ManualUpdate( float dt )
    {
		// Runs once per frame in a fixed order: timers and effects, death handling, clip flags
		// from animation events, the State machine, the queued Action, item use, targeting and run
		// mode, and finally the aim brackets.
		foreach( WeaponParams w in m_weapons )
		{
			WeaponParams.Flash flash = w.flash;
			if( flash.onFlash )
			{
				flash.time += dt;
				// Hides the flash once its time reaches its duration, e.g. a 0.05 s flash at dt
				// 0.016 turns off on the fourth update.
				if( flash.time >= flash.duration )
				{
					flash.renderer.enabled = false;
					flash.onFlash = false;
				}
			}
		}
		
		foreach( FlashLight l in m_flashLights )
		{
			if( ! l.onLight ) continue;
			l.time += dt;
			if( l.flicker ) l.light.enabled = Mathf.Sin( l.time * 100f ) > 0f;
			if( l.time >= l.duration )
			{
				l.light.enabled = false;
				l.onLight = false;
			}
		}
        m_shootManager.ManualUpdate( dt );
        m_shootManagerItem.ManualUpdate( dt );
    
        // When dead, aiming and sights are cleared and a grenade still in hand is detached and
        // dropped; nothing else runs.
        if( App.LStates.Player_Dead )
        {
			m_playerAnimation.Aim( 0f, 0f );
			HideAimTarget();
            UpdateLaserSights( false, true );
            
            if( m_grenade )
            {
				m_grenade.transform.parent = null;
                m_grenade.Drop();
                m_grenade = null;
            }
            
            return;
        }
        
        if( m_doDropClips )
        {
            m_doDropClips = false;
            DoDropClips();
        }
        
        if( m_doShowClips )
        {
            m_doShowClips = false;
            foreach( WeaponParams w in m_weapons )
            {
                w.CreateClip();
                if( w.stakeGun && w.stakeGun._FilledClipObject ) w.stakeGun._FilledClipObject.SetActive( true );
            }
        }
		
		bool aimed = m_playerAnimation.aimed;
		switch( m_state )
		{
		case State.Shooting:
			// A burst ends on an empty clip (queuing a reload if ammo remains and nothing else is
			// pending), when the target is gone after the minimum burst, or when a missed enemy is
			// set.
			if( m_inventory.ammoInClip <= 0 )
			{
				if( m_inventory.totalAmmo > 0 && m_doAction == Action.None ) m_doAction = Action.Reload;
				m_state = State.NoAction;
				break;
			}

			if( !m_currentTarget && m_burstLength >= m_minBurstLenght )
			{
				m_state = State.NoAction;
				break;
			}
			
			if( m_missedEmeny )
			{
			    m_state = State.NoAction;
			    break;
			}
			
			// Fires at most once per update and keeps the remainder: with a 0.1 s interval and dt
			// 0.016, the seventh update reaches 0.112, fires, and carries 0.012.
			m_shootingTime += dt;
			if( m_shootingTime > m_shootDelta )
			{
				m_shootingTime -= m_shootDelta;
				DoShoot( aimed );
			}
			break;
		case State.Grenade:
			if( m_grenade )
			{
				// Pin and throw follow the animation events; a thrown grenade moves to
				// m_thrownGrenades so ManualDestroy can remove it.
				if( m_grenadePullPin )
				{
					m_grenadePullPin = false;
					m_grenade.PullPin();
				}
				if( m_trowGrenade )
				{
					m_trowGrenade = false;
					m_grenade.transform.parent = null;
					m_grenade.Throw();
					m_thrownGrenades.Add( m_grenade );
					m_grenade = null;
				}
			}
			// When the grenade animation ends, the weapons reappear and an empty clip is reloaded
			// if ammo remains.
			if( ! m_playerAnimation.onGrenade )
			{
				foreach( WeaponParams w in m_weapons ) w.SetVisible( true );
				m_state = State.NoAction;
				if( m_inventory.ammoInClip == 0 && m_inventory.totalAmmo > 0 )
                {
					Reload();
                }
			}
			break;
		case State.Reloading:
			if( ! m_playerAnimation.onReloading )
			{
				// The inventory is refilled only once the reload animation has finished.
				m_inventory.Reload();
				m_state = State.NoAction;
			}
			break;
		}
		
		switch( m_doAction )
		{
		case Action.Shoot:
			if( m_state == State.NoAction && ! m_missedEmeny )
			{
				// With a target present but not yet aimed, the Shoot action stays queued and is
				// retried on the next update.
				if( ! m_currentTarget || ( m_currentTarget && aimed ) )
				{
					m_burstLength = 0;
					DoShoot( aimed );
					if( m_inventory.ammoInClip <= 0 && m_inventory.totalAmmo > 0 )
					{
						m_doAction = Action.Reload;
					}
					else
					{
						m_doAction = Action.None;
					}
					// A machine gun continues in State.Shooting after the first shot, with burst
					// timing reset.
					if( m_weapons[0].machineGun )
					{
						m_state = State.Shooting;
						m_shootingTime = 0f;
					}
				}
			}
			break;
		case Action.Reload:
			if( m_state == State.NoAction && ! m_missedEmeny )
			{
				m_playerAnimation.Reload();
				m_state = State.Reloading;
				m_doAction = Action.None;
			}
			break;
		case Action.ThrowGrenade:
			if( m_state != State.Grenade && ! m_missedEmeny )
			{
				DoThrowGrenade();
				m_doAction = Action.None;
			}
			break;
		}
		
        // While a missed enemy is set, the item flag stays raised, so the item fires once the
        // block clears.
        if( m_useItem && ! m_missedEmeny )
        {
            m_useItem = false;
            DoUseItem();
        }

		if( App.LStates.Player_OnFinish || m_stubWeapon )
		{
			m_playerAnimation.Aim( 0f, 0f );
			m_playerAnimation.Run_NoTarget();
		}
		else
		{
            float targetDist = 0f;
            float nearestDistSq = 0f;
			m_currentTarget = GetTarget( ref targetDist, ref nearestDistSq );
			
			if( m_currentTarget && m_state != State.Grenade && m_state != State.Reloading )
			{
				m_playerAnimation.Run();
				AimTo( m_currentTarget );
			}
			else
			{
				m_playerAnimation.Aim( 0f, 0f );
				// Between the two thresholds neither run is called, so the animation keeps its
				// previous run mode. With the Init example (132.25 and 400): nearest enemy at 11
				// (121) runs ready, at 15 (225) changes nothing, at 21 (441) switches to the
				// no-target run.
				if( nearestDistSq <= m_prepareTargetRunDistanceSq || m_state == State.Reloading || ( ! m_noTargetRunAwailable ) )
				{
					m_playerAnimation.Run();
				}
				else if( nearestDistSq >= m_noTargetRunDistanceSq )
				{
					m_playerAnimation.Run_NoTarget();
				}
			}
            
            UpdateLaserSights( aimed, false );
		}
        
        if( m_aimQuads != null )
        {
            if( m_currentTarget == null || ( ! aimed ) || ( ! m_camera ) )
            {
                HideAimTarget();
            }
            else
            {
                // The bracket spans a 0.6-wide box around the enemy, from its feet to 0.1 above
                // head height, with the side offset perpendicular to the line from the player so
                // it faces the camera horizontally.
                Vector3 pos = m_currentTarget.headPosition;
                Vector3 posEnemy = m_currentTarget.position;
                float enemyWidth = 0.6f;
                float delta = ( pos.y - posEnemy.y + 0.1f );
                pos = posEnemy;
                pos.y += delta;
			    Vector3 dir = Vector3.Cross( pos - m_transform.position, Vector3.up ).normalized * ( enemyWidth * 0.5f );

			    Vector3 bottomLeft = dir + pos;
			    Vector3 topRight = -dir + posEnemy;

			    // calculate 2D position on screen
			    Vector3 screenBottomLeft = m_camera.WorldToScreenPoint( bottomLeft );
                Vector3 screenTopRight = m_camera.WorldToScreenPoint( topRight );
                float h = ui.UI.screenHeight;
				screenBottomLeft.x = Mathf.Floor( screenBottomLeft.x - m_aimRect.width * 0.5f );
				screenBottomLeft.y = Mathf.Floor( h - screenBottomLeft.y - m_aimRect.height * 0.5f );
                screenTopRight.x = Mathf.Floor( screenTopRight.x - m_aimRect.width * 0.5f );
                screenTopRight.y = Mathf.Floor( h - screenTopRight.y - m_aimRect.height * 0.5f );

                Renderer2D.Quad q = null;
                // Each quad takes the x and y of the corner its mirrored UV rect from Init was
                // built for.
                q = m_aimQuads[0];
				m_aimRect.x = screenBottomLeft.x;
				m_aimRect.y = screenBottomLeft.y;
                q.rect = m_aimRect;
                q.visible = true;
                
                q = m_aimQuads[1];
                m_aimRect.x = screenTopRight.x;
				m_aimRect.y = screenBottomLeft.y;
                q.rect = m_aimRect;
                q.visible = true;

                q = m_aimQuads[2];
                m_aimRect.x = screenTopRight.x;
                m_aimRect.y = screenTopRight.y;
                q.rect = m_aimRect;
                q.visible = true;
                
                q = m_aimQuads[3];
				m_aimRect.x = screenBottomLeft.x;
                m_aimRect.y = screenTopRight.y;
                q.rect = m_aimRect;
                q.visible = true;
            }
        }
    }
    
    //------------------------------------------------------
    void HideAimTarget()
    {
        // Safe to call when the quads were never created.
        if( m_aimQuads == null ) return;
        foreach( Renderer2D.Quad q in m_aimQuads )
        {
            q.visible = false;
        }
    }
    
    //------------------------------------------------------
    void AimTo( Enemy target )
    {
		// Works out two aim angles for the animation: the signed horizontal angle between facing
		// and target, negative when the cross product's y is below zero, and the vertical angle
		// between the full direction and its flattened form, which is never negative. Example:
		// facing +z with a level target at 45 degrees to +x gives +45 and 0.
		if( ! target ) return;
		
		Vector3 dir = ( target.position - m_transform.position ).normalized;
		Vector3 n = App.LStates.Player_Direction;
		Vector3 tg = dir;
		tg.y = 0f;
		tg.Normalize();
		
		float aimAngle = Vector3.Dot( tg, n );
		aimAngle = Mathf.Acos( Mathf.Clamp( aimAngle, -1f, 1f ) ) * Mathf.Rad2Deg;
		
        Vector3 cross = Vector3.Cross( n, tg );
        if( cross.y < 0f ) aimAngle = -aimAngle;
        
        float aimAngle2 = Vector3.Dot( dir, tg );
        aimAngle2 = Mathf.Acos( Mathf.Clamp( aimAngle2, -1f, 1f ) ) * Mathf.Rad2Deg;
        
        m_currentAimAngle = aimAngle;
        m_currentAimAngleV = aimAngle2;
		m_playerAnimation.Aim( aimAngle, aimAngle2 );
    }
    
    //------------------------------------------------------
    void SetAimType( AimType type )
    {
        // Skips when the type is unchanged; Default and FullAccuracy swap all four quad UVs, other
        // values only record the type.
        if( m_currentAimType == type ) return;
        switch( type )
        {
        case AimType.Default:
            for( int i = 0; i < 4; ++i )
            {
                m_aimQuads[i].uv = m_aimDefaultRects[i];
            }
            break;
        case AimType.FullAccuracy:
            for( int i = 0; i < 4; ++i )
            {
                m_aimQuads[i].uv = m_aimFullAccuracyRects[i];
            }
            break;
        case AimType.Headshot:
            break;
        default:
            break;
        }
        
        m_currentAimType = type;
    }
    
    //------------------------------------------------------
    void UpdateLaserSights( bool aimed, bool dead )
    {
        // A headshot chance of 0, as before Init, turns laser updates off entirely.
        if( m_headshotProbability == 0f ) return;
        
        // Sights receive the current target only while aimed, alive and idle or shooting;
        // otherwise they receive null.
        Enemy t = ( aimed && ! dead && ( ( m_state == State.NoAction ) || ( m_state == State.Shooting ) ) ) ? m_currentTarget : null;
        
        foreach( WeaponParams w in m_weapons )
        {
            if( w.laserSight ) w.laserSight.UpdateSight( t );
        }
    }
    
    //------------------------------------------------------
    void DoDropClips()
    {
        // Releases magazines with physics on reload: every non-revolver hand drops its held clip
        // (or a fresh copy), and a revolver scatters a ring of rounds.
        if( m_weapons[0].weapon && m_weapons[0].weapon._ClipDropSound )
        {
            Sound.PlayGameSound( m_weapons[0].weapon._ClipDropSound );
        }
        
		// The drop velocity starts from the player's velocity with its upward part removed, then
		// is projected onto the facing direction.
		Vector3 dropVelocity = App.LStates.Player_Velocity;
		Vector3 dropDirection = App.LStates.Player_Direction;
		if( dropVelocity.y > 0f ) dropVelocity.y = 0f;
		Vector3 dropVelocityResult =
			Vector3.Project( dropVelocity, dropDirection ) +
			Vector3.Project( dropVelocity, Vector3.Cross( dropVelocity, Vector3.up ) ) * 0.5f;
            
        foreach( WeaponParams w in m_weapons )
        {
            if( ! w.weapon ) continue;
            if( ! w.weapon._ClipObject || ! w.weapon._ClipDropPoint ) continue;
            
            Transform t = w.weapon._ClipDropPoint.transform;
            
            if( w.drweapon._Type != dr.Weapon.WeaponType.Revolver )
            {
                // A stake gun hides its filled clip and also throws a second clip from its extra
                // drop point, with its own impulse and torque.
                if( w.stakeGun )
                {
                    if( w.stakeGun._FilledClipObject ) w.stakeGun._FilledClipObject.SetActive( false );
                    
                    if( w.stakeGun._ClipDropPoint2 )
                    {
                        Transform t2 = w.stakeGun._ClipDropPoint2.transform;
                        GameObject go = (GameObject)Instantiate( w.weapon._ClipObject, t2.position, t2.rotation );
                        if( go )
                        {
                            Rigidbody rb1 = go.GetComponentInChildren<Rigidbody>();
                            if( rb1 )
                            {
                                rb1.isKinematic = false;
                                rb1.velocity = dropVelocityResult;
                                rb1.AddForce( t2.rotation * w.stakeGun._ClipDropImpulse2, ForceMode.VelocityChange );
                                rb1.AddTorque( t2.rotation * w.stakeGun._ClipDropTorque2, ForceMode.VelocityChange );
                            }
                            
                            App.currentLevel.AddLightProbeObject( go, true );
                        }
                    }
                }
                
                GameObject o;
                
                // A held clip is detached and reused, and the field is cleared so CreateClip makes
                // a new one on the next reload; stake guns and hands without a clip always spawn a
                // fresh copy.
                if( w.clip == null || w.stakeGun )
                {
    			    o = ( Instantiate( w.weapon._ClipObject, t.position, t.rotation ) as GameObject );
                }
                else
                {
                    o = w.clip;
                    w.clip = null;
                    o.transform.parent = null;
                }
			    
			    if( ! o ) continue;
			    Rigidbody rb = o.GetComponentInChildren<Rigidbody>();
			    if( rb )
			    {
				    rb.isKinematic = false;
				    rb.velocity = dropVelocityResult;
				    rb.AddForce( t.rotation * w.weapon._ClipDropImpulse, ForceMode.VelocityChange );
				    rb.AddTorque( t.rotation * w.weapon._ClipDropTorque, ForceMode.VelocityChange );
			    }
			    
                App.currentLevel.AddLightProbeObject( o, true );
            }
            else 
            {
                // A revolver drops half its clip size as rounds spaced evenly on a circle with
                // radius impulse.x: a clip of 6 gives 3 rounds at 0, 120 and 240 degrees. A clip
                // of 1 gives 0 rounds, and the loop does not run.
                int cnt = (int)( w.weaponState.GetParamValueByType( WeaponState.ParamType.Clip ) * 0.5f );
                float delta = Mathf.PI * 2f / cnt;
                float impulseRadius = w.weapon._ClipDropImpulse.x;
                float ang = 0f;
                for( int i = 0; i < cnt; ++i, ang += delta )
                {
                    Vector3 offsdir = t.rotation * new Vector3( Mathf.Cos( ang ) * impulseRadius, 0f, Mathf.Sin( ang ) * impulseRadius );
                    
    			    GameObject o = ( Instantiate( w.weapon._ClipObject, t.position + offsdir, t.rotation ) as GameObject );
    			    if( ! o ) continue;
    			    Rigidbody rb = o.GetComponentInChildren<Rigidbody>();
    			    if( rb )
    			    {
    				    rb.velocity = dropVelocity;
    				    // Each round moves outward by its offset times impulse.z, gets a random
    				    // upward boost up to impulse.y, and spins on each axis within the torque
    				    // limits.
    				    Vector3 dv = offsdir * w.weapon._ClipDropImpulse.z;
    				    dv.y += w.weapon._ClipDropImpulse.y * Rand.Value;
    				    rb.AddForce( dv, ForceMode.VelocityChange );
    				    Vector3 torque = new Vector3( Rand.Random_2S( w.weapon._ClipDropTorque.x ), Rand.Random_2S( w.weapon._ClipDropTorque.y ), Rand.Random_2S( w.weapon._ClipDropTorque.z ) );
    				    rb.AddTorque( t.rotation * torque, ForceMode.VelocityChange );
    			    }
                    
                    App.currentLevel.AddLightProbeObject( o, true );
                }
            }
        }
    }
    
    //------------------------------------------------------
    public void AnimationEvent_DropClips()
    {
        // Deferred so the drop happens inside the next ManualUpdate, and is skipped while the
        // player is dead.
        m_doDropClips = true;
    }

    //------------------------------------------------------
    public void AnimationEvent_Reload()
    {
        // The left weapon's reload sound plays now; clips reappear and the stake gun's filled clip
        // shows on the next ManualUpdate.
        if( m_weapons[0].weapon && m_weapons[0].weapon._ReloadSound )
        {
            Sound.PlayGameSound( m_weapons[0].weapon._ReloadSound );
        }
        
        m_doShowClips = true;
    }
    
    //------------------------------------------------------
    public void AnimationEvent_PullPin()
    {
        // Read only while in State.Grenade with a grenade in hand.
        m_grenadePullPin = true;
    }
    
    //------------------------------------------------------
    public void AnimationEvent_ThrowGrenade()
    {
        m_trowGrenade = true;
    }
    
    //------------------------------------------------------
    private enum AimType
    {
        /// <summary>
        /// Which set of UV rects the aim-bracket quads show.
        /// </summary>
        None,
        Default,
        FullAccuracy,
        Headshot,
    }
};
