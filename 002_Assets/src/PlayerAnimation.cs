/*
 * Drives a player's legacy Animation component: Init registers clips as named states on fixed
 * layers, attaches reload and grenade event callbacks, and builds two AimSystem helpers for
 * horizontal and vertical aim. Callers then trigger actions such as Run, Jump, Shoot, Reload or
 * Die, which play or cross-fade those named states, and read state through properties like aimed
 * or onReloading. Aim poses are not played over time but sampled, so ManualUpdate must be called
 * every frame to move both aim helpers toward their targets and to fade jump clips out before they
 * end. Every public action does nothing until Init has succeeded.
 */
using UnityEngine;

public class PlayerAnimation : MonoBehaviour 
{
	//--------------------------------------------------------------
	//	PLAYER ANIMATION
	//--------------------------------------------------------------

	private const float	JUMP_SPEED			= 0.8f;
	/// <summary>
	/// Fade length in seconds used by most cross-fades here, not only jumps, and also the window
	/// before a jump's end in which it starts fading out.
	/// </summary>
	private const float	JUMP_FADE_OUT		= 0.1f;

	/// <summary>
	/// Object whose Animation component plays every clip; bone paths for mixing transforms are
	/// looked up under its transform.
	/// </summary>
	public 	GameObject	_Mesh;

	//------------	ANIMATION CLIPS --------------

	public	AnimationClip	_Run;
	public	AnimationClip	_RunNoTarget;

	public	AnimationClip	_Jump;
	public	AnimationClip	_JumpNoTarget;

	public	AnimationClip	_Hurt;

	public	AnimationClip	_ShootLeft;
	public	AnimationClip	_ShootRight;

	public	AnimationClip	_Aim;
	public	AnimationClip	_AimV;

	public	AnimationClip	_ReloadPistol;
	public	AnimationClip	_ReloadRevolver;

	public 	AnimationClip	_Grenade;

	public	AnimationClip	_Death;
	public	AnimationClip	_DeathWall;

	public	AnimationClip	_IdleProgress;
	public	AnimationClip	_IdleResults;

	private Animation		m_animation;

	//------------	ANIMATION INFO ---------------

	private readonly string[]	SHOOTS	= new string[] {	"shoot_left", "shoot_right" };

	//------------	ANIMATION STATE AND VARS -----

	private int		m_lastShoot;

	/// <summary>
	/// Which run loop was last started. None means no run has played yet, so the first run call
	/// uses Play instead of a cross-fade; the value also picks which jump clip Jump uses.
	/// </summary>
	private enum	RunType
	{
		None,
		Target,
		NoTarget,
	}

	/// <summary>
	/// Kept so Jump, EndJump and ManualUpdate can set weight, time and speed directly; null if the
	/// clip was not assigned.
	/// </summary>
	private AnimationState	m_jump;
	private AnimationState	m_jumpNoTarget;
	private AimSystem		m_aimSystem;
	private AimSystem		m_aimSystemV;
	private RunType			m_runType;

	private bool			m_initialized;

	//--------------------------------------------------------------
	//	AIM SYSTEM
	//--------------------------------------------------------------

	private class AimSystem
	{
		private AnimationState	m_aim;
		/// <summary>
		/// Target and current aim are normalized to -1..1, where ±1 means ±maxAngle.
		/// </summary>
		private float			m_aimTo;
		private float			m_currentAim;

		private float			m_aimSpeed;

		private	float			m_maxAngle;

		private	float			m_animStart	= 0f;
		private	float			m_animScale	= 0f;

		/// <summary>
		/// Tolerance on the normalized scale within which the aim counts as reached.
		/// </summary>
		private float			m_backlash;

		public AimSystem() 
		{}

		/// <summary>
		/// Returns without setting anything if either argument is missing, which leaves m_aim null
		/// so ManualUpdate does nothing.
		/// </summary>
		public void	Init( AnimationState aim, float maxAngle, float fullAimTime, float backlash, Animation animation)
		{
			if (!aim) return;
			if (!animation) return;

			m_aim		= aim;
			m_maxAngle	= (maxAngle <= 0) ? 1 : maxAngle;
			// Converts degrees to the normalized scale, e.g. 10 of 90 gives 0.111.
			m_backlash	= backlash / maxAngle;

			//--------------------------------------------------------------------

			m_animStart	= 1f / m_aim.clip.frameRate;
			// One normalized unit per fullAimTime seconds: 0.6 s gives 1.667 per second, so
			// swinging from -1 to 1 takes 1.2 s.
			m_aimSpeed	= 1f / fullAimTime;
			// Start is one frame's duration; start and scale are turned into normalized time so
			// sampling skips the first frame. For a 1 s clip at 30 fps: scale 0.967, start 0.033.
			m_animScale	= (m_aim.clip.length - m_animStart) / m_aim.clip.length;
			m_animStart	/= m_aim.clip.length;
			m_aimTo		= 0;
			m_currentAim= 0;
			m_aim.blendMode = AnimationBlendMode.Additive;
			m_aim.weight= 1f;
			// Speed 0 keeps the clip from advancing on its own; Sample sets normalizedTime
			// directly, so the additive clip acts as a pose table over the lower layers.
			m_aim.speed = 0;
			m_aim.enabled = true;
			Sample(0);
		}

		public void	Aim( float angle)
		{
			// Angles beyond the limit are clamped, e.g. 120 with a 90 limit gives target 1.
			angle = Mathf.Clamp(angle, -m_maxAngle, m_maxAngle);
			m_aimTo = angle / m_maxAngle;
		}

		public bool	aimed
		{
			get 
			{ 
				// True once the remaining gap is within tolerance, even before the pose fully
				// arrives.
				return Mathf.Abs( m_aimTo - m_currentAim) <= m_backlash;
			}
		}

		public void	ManualUpdate( float dt)
		{
			if (!m_aim) return;
			// Nothing to sample once the target is reached.
			if (m_aimTo == m_currentAim) return;

			if (m_currentAim < m_aimTo)
			{
				// Moves at a constant rate and clamps so the value never overshoots the target.
				m_currentAim += dt * m_aimSpeed;
				if (m_currentAim > m_aimTo) m_currentAim = m_aimTo;
			}
			else
			{
				m_currentAim -= dt * m_aimSpeed;
				if (m_currentAim < m_aimTo) m_currentAim = m_aimTo;
			}

			Sample(m_currentAim);
		}

		private void	Sample(float aim)
		{
			// Both branches compute 0.5 - aim/2, mapping aim 1 to 0, 0 to 0.5 and -1 to 1, so
			// positive aim shows the clip's start and negative aim its end.
			float offAim = aim * 0.5f;
			if (offAim < 0)
			{
				offAim = -offAim + 0.5f;
			}
			else
			{
				offAim = 0.5f - offAim;
			}

			// Shifted past the first frame: with the 30 fps example, aim 0 gives 0.033 + 0.5 *
			// 0.967 = 0.517.
			offAim = m_animStart + offAim * m_animScale;

			offAim = Mathf.Clamp01(offAim);

			m_aim.normalizedTime = offAim;
		}
	}

	//--------------------------------------------------------------
	//	INIT/RELEASE
	//--------------------------------------------------------------

	private static bool m_animationEventsAdded = false;

	/// <summary>
	/// Public actions and properties check this flag, so they stay inert until Init finishes.
	/// </summary>
	void		Awake()
	{
		m_initialized = false;
	}

	public void	Init(bool pistol, float reloadSpeed, float aimSpeed)
	{	

		//-------- FIND ANIMATION ---------

		if (!_Mesh) return;
		// Without an Animation on the mesh, Init returns here and the component stays
		// uninitialized.
		if (!_Mesh.animation) return;

		if (!_Mesh.animation) _Mesh.AddComponent<Animation>();
		m_animation	= _Mesh.animation;
		// Default wrap for states not given their own mode.
		m_animation.wrapMode = WrapMode.Loop;

		SkinnedMeshRenderer skinQualityChange = _Mesh.GetComponentInChildren<SkinnedMeshRenderer>();
		if (skinQualityChange != null)
		{
			// The global quality flag picks four or two bone influences per vertex.
			skinQualityChange.quality = dr.Quality.highSkinQuality ? SkinQuality.Bone4 : SkinQuality.Bone2;
		}

		//------ ADD FUNCTION CALL EVENTS ---

		if (!m_animationEventsAdded)
		{
			// Events go onto the clip assets themselves, so a static flag limits this to the first
			// Init of any instance and avoids duplicate events. Times turn frame numbers into
			// seconds, e.g. frame 19 at 30 fps is 0.633 s.
			if (_ReloadPistol)
			{
				var	drop	= new AnimationEvent();
				
				// These function names must match methods on a component of the animated object,
				// such as the event receiver's.
				drop.functionName	= "AnimationEvent_DropClips";
				drop.time			= 19f/_ReloadPistol.frameRate;

				_ReloadPistol.AddEvent( drop);
				
				drop.functionName	= "AnimationEvent_Reload";
				drop.time			= 35f/_ReloadPistol.frameRate;
				_ReloadPistol.AddEvent( drop);
			}

			if (_ReloadRevolver)
			{
				var	drop	= new AnimationEvent();
				
				drop.functionName	= "AnimationEvent_DropClips";
				drop.time			= 19f/_ReloadRevolver.frameRate;
				
				_ReloadRevolver.AddEvent( drop);
				
				drop.functionName	= "AnimationEvent_Reload";
				drop.time			= 35f/_ReloadRevolver.frameRate;
				_ReloadRevolver.AddEvent( drop);
			}

			if (_Grenade)
			{
				var	pin	= new AnimationEvent();
				
				// Pin pull fires near the clip start, the throw later at frame 22.
				pin.functionName	= "AnimationEvent_PullPin";
				pin.time			= 3f/_Grenade.frameRate;

				_Grenade.AddEvent( pin);

				pin.functionName	= "AnimationEvent_ThrowGrenade";
				pin.time			= 22f/_Grenade.frameRate;
				_Grenade.AddEvent( pin);
			}

			m_animationEventsAdded = true;
		}
		

		//------- SETUP ANIMATION CLIPS -----

		m_lastShoot	= 0;
		// None makes the next run call start with Play rather than a cross-fade.
		m_runType	= RunType.None;

		float runSpeed = 1.1f;

		// Layers set priority: run 0, jump 1, shots 2 and 3, reload 4, hurt 5, aim 6 and 7,
		// grenade 8, death 100; higher layers override lower ones where both have weight.
		AddAnimation( _Run, 			"run",			WrapMode.Loop,	0, false, runSpeed);
		AddAnimation( _RunNoTarget, "runNoTarget",	WrapMode.Loop,	0, false, runSpeed);

		// Shots are additive one-shots on their own layers, added on top of the running pose.
		AddAnimation( _ShootLeft, 	SHOOTS[0],		WrapMode.Once,	2, true, 1.5f);
		AddAnimation( _ShootRight, 	SHOOTS[1],		WrapMode.Once,	3, true, 1.5f);
		
		AddAnimation( _Death,		"death",		WrapMode.ClampForever, 100, false);	// bigger than any layer
		AddAnimation( _DeathWall,	"death_wall",	WrapMode.ClampForever, 100, false);	// bigger than any layer

		m_jump			= AddAnimation( _Jump,			"jump",			WrapMode.Once, 1, false, JUMP_SPEED);
		m_jumpNoTarget	= AddAnimation( _JumpNoTarget,	"jumpNoTarget",	WrapMode.Once, 1, false, JUMP_SPEED);

		//---------

		AnimationClip reloadAnimation	= pistol ? _ReloadPistol : _ReloadRevolver;
		// Only one reload clip is registered, under a single name, chosen by weapon type; its
		// speed scales with reloadSpeed, e.g. 1.1 x 2 = 2.2.
		AnimationState reloadState = AddAnimation( reloadAnimation, "reload", WrapMode.Once, 4, false, runSpeed * reloadSpeed);
		if (reloadState)
		{
			// The mixing transform limits reload to this spine bone and its children, leaving the
			// legs to the run layer; hurt and grenade do the same with their own bones.
			Transform	t = _Mesh.transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Spine1/Bip01 Spine2");
			if (t)	reloadState.AddMixingTransform( t);
		}

		AnimationState hurtState = AddAnimation( _Hurt,	"hurt", WrapMode.Once, 5, true);
		if (hurtState)
		{
			Transform	t = _Mesh.transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine");
			if(t)	hurtState.AddMixingTransform( t);
		}

		//------- AIM SYSTEM -----

		AnimationState	aim  = AddAnimation(_Aim,  "aim",  WrapMode.Default, 6, true, aimSpeed);
		AnimationState	aimV = AddAnimation(_AimV, "aimV", WrapMode.Default, 7, true, aimSpeed);

		AnimationState grenadeState 		= AddAnimation( _Grenade, "grenade", WrapMode.Once, 8, false, 1.5f);
		if (grenadeState)
		{
			Transform	t = _Mesh.transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Spine1");
			if (t)	grenadeState.AddMixingTransform( t);
		}
		
		m_aimSystem	 = new AimSystem();
		// Horizontal: ±90 degrees, 0.6 s per unit, aimed within 10 degrees; vertical: ±45 degrees,
		// 0.3 s per unit, within 5 degrees.
		m_aimSystem.Init(aim,  90, 0.6f, 10f, m_animation);
		m_aimSystemV = new AimSystem();
		m_aimSystemV.Init(aimV, 45, 0.3f, 5f, m_animation);

		//------ FINISH INIT --------

		m_initialized	= true;
	}

	//--------------------------------------------------------------
	//	STATE INFO
	//--------------------------------------------------------------

	public bool 	aimed
	{
		get 
		{
			if (!m_initialized) return false;

			// Both axes must be within tolerance.
			return m_aimSystem.aimed && m_aimSystemV.aimed;
		}
	}

	public bool 	canShoot
	{
		get { return true; }
	}

	public bool 	onGrenade
	{
		get
		{
			if (!m_initialized) return false;

			return m_animation.IsPlaying("grenade");
		}
	}

	public bool 	onReloading
	{
		get
		{
			if (!m_initialized) return false;

			return m_animation.IsPlaying("reload");
		}
	}

	/// <summary>
	/// Seconds into whichever death clip is playing, checking the regular one first; 0 when neither
	/// plays.
	/// </summary>
	public float	deathTime
	{
		get 
		{
			if (!m_initialized) return 0f;

			if (m_animation.IsPlaying("death"))
			{
				return m_animation["death"].time;
			}
			else if (m_animation.IsPlaying("death_wall"))
			{
				return m_animation["death_wall"].time;
			}

			return 0f;
		}
	}

	//--------------------------------------------------------------
	//	ANIMATION ACTIONS
	//--------------------------------------------------------------

	public void	Jump( float speed)
	{
		if (!m_initialized) return;

		// The targeted jump is used only during a targeted run; otherwise, including before any
		// run, the no-target jump plays.
		if (m_runType == RunType.Target)
		{
			m_animation.CrossFade("jump",	JUMP_FADE_OUT);
			if (m_jump)
			{
				// Weight starts near zero and time resets, so the cross-fade restarts the jump
				// from its start and fades it in; speed scales with the caller's factor, e.g. 1.5
				// x 0.8 = 1.2.
				m_jump.speed 	= speed * JUMP_SPEED;
				m_jump.weight 	= 0.01f;
				m_jump.time		= 0f;
			}
		}
		else
		{
			m_animation.CrossFade("jumpNoTarget",	JUMP_FADE_OUT);
			if (m_jumpNoTarget)
			{
				m_jumpNoTarget.speed 	= speed * JUMP_SPEED;
				m_jumpNoTarget.weight 	= 0.01f;
				m_jumpNoTarget.time		= 0f;
			}
		}
	}

	public void	EndJump()
	{
		if (!m_initialized) return;

		// Only a fully faded-in jump is faded out; one still fading in is left alone.
		if (m_jump && m_jump.enabled && m_jump.weight == 1f)
		{
			m_animation.Blend("jump",0, JUMP_FADE_OUT);
		}
		else if (m_jumpNoTarget && m_jumpNoTarget.enabled && m_jumpNoTarget.weight == 1f)
		{
			m_animation.Blend("jumpNoTarget",0, JUMP_FADE_OUT);
		}
	}

	public void	Run()
	{
		if (!m_initialized) return;

		// Repeated calls while this loop is already active do nothing.
		if (m_runType == RunType.Target) return;

		if (m_runType == RunType.None)
		{
			m_animation.Play("run");
		}
		else
		{
			m_animation.CrossFade("run", JUMP_FADE_OUT);
		}

		m_runType = RunType.Target;
		// Syncs playback of layer 0 states so the two run loops stay in step.
		m_animation.SyncLayer(0);
	}
	
	public void	Run_NoTarget()
	{
		if (!m_initialized) return;

		if (m_runType == RunType.NoTarget) return;

		if (m_runType == RunType.None)
		{
			m_animation.Play("runNoTarget");
		}
		else
		{
			// Slower 0.7 s fade into the no-target loop.
			m_animation.CrossFade("runNoTarget", 0.7f);
		}

		m_runType = RunType.NoTarget;
		m_animation.SyncLayer(0);
	}

	public void	Hurt()
	{
		if (!m_initialized) return;

		m_animation.Play("hurt");
	}

	public void	Aim( float angle, float angleV)
	{
		if (!m_initialized) return;

		m_aimSystem.Aim(angle);
		m_aimSystemV.Aim(angleV);
	}

	public void	Reload()
	{
		if (!m_initialized) return;

		m_animation.CrossFade("reload", JUMP_FADE_OUT);
	}

	public void	ThrowGrenade()
	{
		if (!m_initialized) return;

		m_animation.CrossFade("grenade", JUMP_FADE_OUT);
	}

	public void	Die()
	{
		if (!m_initialized) return;

		// StopAll fades out every other state while death fades in; ClampForever holds the last
		// pose.
		m_animation.CrossFade("death", JUMP_FADE_OUT, PlayMode.StopAll);
	}

	public void	Die_Wall()
	{
		if (!m_initialized) return;

		m_animation.CrossFade("death_wall", JUMP_FADE_OUT, PlayMode.StopAll);
	}

	public void	Die_Pit()
	{
		if (!m_initialized) return;
	}

	public enum	ShootHand
	{
		Left,
		Right,
		None,
	}

	public ShootHand	Shoot( ShootHand preferred, bool keepCurrent)
	{
		if (!m_initialized) return ShootHand.None;

		// keepCurrent reuses the last hand and ignores preferred.
		if (!keepCurrent)
		{
			switch (preferred)
			{
				case ShootHand.None:
					if (!keepCurrent)
					{
						// Alternates hands: 0 to 1, 1 back to 0.
						m_lastShoot++;
						if (m_lastShoot > 1) m_lastShoot = 0;
					}
					break;

				case ShootHand.Right:
					// Right and Left map to SHOOTS indices 1 and 0, the same values as the enum
					// used in the cast below.
					m_lastShoot = 1;
					break;

				case ShootHand.Left:
					m_lastShoot = 0;
					break;
			}
		}

		AnimationState	s = m_animation[SHOOTS[m_lastShoot]];
		// Returns None when that shoot clip was never registered.
		if (s == null) return ShootHand.None;

		s.enabled		= true;
		// Restarts the clip just past its start at full weight, and Sample applies the pose at
		// once instead of on the next animation update.
		s.normalizedTime= 0.01f;
		s.weight		= 1f;
		m_animation.Sample();

		return (ShootHand)m_lastShoot;
	}

	public void	Idle_Progress()
	{
		if (!m_initialized) return;

		// Stops all states first so combat clips don't blend into the idle loop; with no idle clip
		// the model is left stopped.
		m_animation.Stop();

		if (!_IdleProgress) return;

		m_animation.Stop();
		AddAnimation(_IdleProgress,  "idle_progress",  WrapMode.Loop, 0, false);
		m_animation.Play("idle_progress");
	}

	public void	Idle_Results()
	{
		if (!m_initialized) return;

		m_animation.Stop();

		if (!_IdleResults) return;

		m_animation.Stop();
		AddAnimation(_IdleResults,  "idle_results",  WrapMode.Loop, 0, false);
		m_animation.Play("idle_results");
	}

	//--------------------------------------------------------------
	//	UPDATE SYSTEM
	//--------------------------------------------------------------

	public void ManualUpdate(float dt)
	{
		// Must run every frame: advances both aim samplers, then services jump fade-out, for only
		// one jump clip per call, the targeted one first.
		if (!m_initialized) return;

		m_aimSystem.ManualUpdate(dt);
		m_aimSystemV.ManualUpdate(dt);

		if (m_jump && m_jump.enabled)
		{
			if (m_jump.weight == 1f &&  m_jump.length - m_jump.time <= JUMP_FADE_OUT)
			{
				// Fades out over exactly the time left so weight reaches 0 as the clip ends, after
				// which the state is disabled; e.g. length 1.0 and time 0.93 give a 0.07 s blend.
				m_animation.Blend("jump",0, m_jump.length - m_jump.time);
			}
			else if (m_jump.weight == 0f)
			{
				m_jump.enabled = false;
			}
		}
		else if (m_jumpNoTarget && m_jumpNoTarget.enabled)
		{
			if (m_jumpNoTarget.weight == 1f &&  m_jumpNoTarget.length - m_jumpNoTarget.time <= JUMP_FADE_OUT)
			{
				m_animation.Blend("jumpNoTarget",0, m_jumpNoTarget.length - m_jumpNoTarget.time);
			}
			else if (m_jumpNoTarget.weight == 0f)
			{
				m_jumpNoTarget.enabled = false;
			}
		}
	}

	//--------------------------------------------------------------
	//	AUX
	//--------------------------------------------------------------

	private AnimationState	AddAnimation( AnimationClip clip, string name, WrapMode wrapMode, int layer, bool additive)
	{
		// Default speed of 1.
		return AddAnimation(clip, name, wrapMode, layer, additive, 1f);
	}
	
	private AnimationState	AddAnimation( AnimationClip clip, string name, WrapMode wrapMode, int layer, bool additive, float speed)
	{
		// Returns null when there is no Animation, no clip, or no state under the name; callers
		// check the result.
		if (m_animation == null || !clip) return null;

		m_animation.AddClip(clip, name);
		AnimationState	state = m_animation[name];
		if (state == null) return null;

		state.wrapMode	= wrapMode;
		state.layer		= layer;
		state.blendMode	= additive ? AnimationBlendMode.Additive : AnimationBlendMode.Blend;
		state.speed		= speed;

		return state;
	}


	private AnimationState	AddAnimation( AnimationClip clip, string name, WrapMode wrapMode, int layer, bool additive, int startFrame, int endFrame, float speed)
	{
		if (m_animation == null || !clip) return null;

		// Same as above, but registers only frames startFrame to endFrame of the clip.
		m_animation.AddClip(clip, name, startFrame, endFrame);
		AnimationState	state = m_animation[name];
		if (state == null) return null;

		state.wrapMode	= wrapMode;
		state.layer		= layer;
		state.blendMode	= additive ? AnimationBlendMode.Additive : AnimationBlendMode.Blend;
		state.speed		= speed;

		return state;
	}
}
