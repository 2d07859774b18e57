/*
 * Turns the player's trigger contacts and controller collisions into health and motor calls.
 * Triggers start fire damage, pit deaths, jump overrides, ground levels and the finish request.
 * ManualUpdate, driven by its owner with a time step, repeats the fire damage and starts the
 * finish once camera data has been set. Controller hits are sorted three ways: climbable steps are
 * ignored, head-on hits kill, and side hits are reported to the motor as wall touches. Init must
 * run before the first hit, since the hit test reads the cached track direction.
 */
using UnityEngine;

[RequireComponent(typeof(PlayerMotor))]
[RequireComponent(typeof(PlayerHealth))]
[RequireComponent(typeof(CharacterController))]
public class PlayerBehaviour : MonoBehaviour
{
	/// <summary>
	/// Minimum accumulated hit time before another side wall touch is reported; the timer grows
	/// only inside collision callbacks, not every frame.
	/// </summary>
	public float WallTouchToleranceTime;

	// ###########################################################################
	// Cached.
	private CharacterController m_characterController;
	private PlayerHealth m_playerHealth;
	private Transform m_transform;
	// ###########################################################################
	// Data.
	private dr.TrackFollower m_pathFollower;
	private PlayerMotor m_playerMotor;
	private Vector3 m_finishCameraPosition;
	private dr.TrackPoint m_finishStartCharPoint;
	private int m_fatEnemyLayer;
	private bool m_immortal;
	private float m_stepOffset;
	private bool m_doFinish;
	private bool m_finishCameraSet;
	private bool m_onWallTouch;
	private float m_timeSinceLastWallTouch;
	private bool m_onFire;
	private float m_onFireTime;
	
	// ###########################################################################
	// ###########################################################################

	private void Awake()
	{
		m_characterController = GetComponent<CharacterController>();
		m_playerMotor = GetComponent<PlayerMotor>();
		m_playerHealth = GetComponent<PlayerHealth>();
		m_transform = transform;
		
		m_fatEnemyLayer = LayerMask.NameToLayer("enemy_fat");
		m_immortal = false;
		m_stepOffset = m_characterController.stepOffset;
		m_finishCameraPosition = Vector3.zero;
		m_doFinish = false;
		m_finishCameraSet = false;
		m_onWallTouch = false;
		m_timeSinceLastWallTouch = 0f;
		m_onFire = false;
		m_onFireTime = 0f;
	}

	public void Init()
	{
		m_pathFollower = m_playerMotor.TrackFollower;
	}

	public bool Finished
	{
		get
		{
			return m_playerMotor.Finished;
		}
	}
	
	public void SetFinishParams(Vector3 pos, dr.TrackPoint point)
	{
		m_finishCameraPosition = pos;
		m_finishStartCharPoint = point;
		m_finishCameraSet = true;
	}

	public void SetImmortal(bool immortal)
	{
		if (m_immortal == immortal)
			return;

		m_immortal = immortal;
		if (m_characterController)
		{
			// While immortal the controller can climb obstacles up to 3 units high; the step
			// offset captured in Awake is put back afterwards.
			if (m_immortal)
				m_characterController.stepOffset = 3f;
			else
				m_characterController.stepOffset = m_stepOffset;
		}
	}

	public void ManualUpdate(float dt)
	{
		if (App.LStates.Player_OnFinish)
			return;
		if (App.LStates.Player_Dead)
			return;

		// Both the finish trigger and SetFinishParams are needed, in either order. Setting
		// Player_OnFinish makes later calls return at the top, so Finish runs once.
		if (m_doFinish && m_finishCameraSet)
		{
			m_playerMotor.Finish(m_finishCameraPosition, m_finishStartCharPoint);
			App.LStates.Player_OnFinish = true;
		}

		if (m_onFire)
		{
			m_onFireTime += dt;
			// Subtracting instead of zeroing keeps the overshoot: with an immune time of 0.5 and
			// 0.52 accumulated, damage is applied and 0.02 carries into the next interval.
			if (m_onFireTime >= dri.App.globalParams._Fire._ImmuneTime)
			{
				m_onFireTime -= dri.App.globalParams._Fire._ImmuneTime;
				m_playerHealth.Hurt_Fire(dri.App.globalParams._Fire._Damage);
			}
		}
	}
	
	// ###########################################################################
	// ###########################################################################
	// ###########################################################################
	// ###########################################################################

	private void OnTriggerEnter(Collider c)
	{
		GameObject triggerObj = c.gameObject;
		switch (dr.Layers.GetPlayerTriggerType(triggerObj))
		{
		case dr.Layers.PlayerTriggerType.Fire:
			if (m_onFire)
				return;
			m_onFire = true;
			m_onFireTime = 0f;
			m_playerHealth.Hurt_Fire(dri.App.globalParams._Fire._Damage);
			break;

		case dr.Layers.PlayerTriggerType.Pit:
			m_playerHealth.Die("pit");
			break;

		case dr.Layers.PlayerTriggerType.Jump:
			Player_JumpOverride pjo = triggerObj.GetComponent<Player_JumpOverride>();
			if (pjo)
				m_playerMotor.OverrideJump(pjo._JumpVelocity, pjo._Gravity);
			break;

		case dr.Layers.PlayerTriggerType.Finish:
			m_doFinish = true;
			break;

		case dr.Layers.PlayerTriggerType.GroundLevel:
			// ... we need only minimal Y value of collider bounds
			m_playerMotor.SetGroundLevel(c.bounds.min.y);
			break;

		default:
			// Do nothing
			break;
		}
	}

	private void OnTriggerExit(Collider c)
	{
		switch (dr.Layers.GetPlayerTriggerType(c.gameObject))
		{
		case dr.Layers.PlayerTriggerType.Fire:
			m_onFire = false;
			break;

		case dr.Layers.PlayerTriggerType.Jump:
			// Leaving a jump volume restores the motor's own jump velocity and gravity.
			m_playerMotor.OverrideJump(m_playerMotor.JumpVelocity, m_playerMotor.Gravity);
			break;

		default:
			// Do nothing
			break;
		}
	}
	
	private void OnControllerColliderHit(ControllerColliderHit hit)
	{
		if (App.LStates.Player_OnFinish || m_immortal)
			return;

		if (m_onWallTouch)
		{
			// The tolerance timer advances by the game delta once per hit callback, so it only
			// runs out while contacts keep being reported.
			m_timeSinceLastWallTouch += dri.App.gameDeltaTime;
			if (m_timeSinceLastWallTouch >= WallTouchToleranceTime)
				m_onWallTouch = false;
		}
		
		float characterBottom = m_transform.position.y + m_characterController.center.y - m_characterController.height / 2f;
		// Contacts no higher than the step offset above the capsule bottom count as climbable and
		// are ignored.
		if ((characterBottom + m_characterController.stepOffset) >= hit.point.y)
		{
			return;
		}
		
		Vector3 charDir = m_pathFollower.CurrentDirection;
		// Angle between the travel direction and the reversed hit normal: a wall straight ahead
		// gives 0°, and a wall running alongside gives 90°. Under 80° counts as head-on.
		float hitCharBackAngleDeg = Mathf.Acos(Vector3.Dot(-hit.normal, charDir)) * Mathf.Rad2Deg;
		if (hitCharBackAngleDeg < 80f)
		{
			// A body already dead only has its death slide stopped. Otherwise the cause is a fat
			// zombie by layer, then no way when the motor reports it, else wall.
			if (App.LStates.Player_Dead)
			{
				m_playerMotor.StopDeathMove();
			}
			else
			{
				m_playerHealth.Die((hit.collider.gameObject.layer == m_fatEnemyLayer) ?
				                   "zombie_fat" :
				                   m_playerMotor.noWay ? "noWay" : "wall");
			}
			return;
		}

		// Check if on wall touch
		if (m_onWallTouch)
			return;

		// Crossing up with the travel direction gives the character's right. A wall on the right
		// has its normal pointing left, so the angle exceeds 90° and the touch is reported as
		// Right.
		Vector3 charRightVector = Vector3.Cross(Vector3.up, charDir);
		float hitCharRightAngleRad = Mathf.Acos(Vector3.Dot(charRightVector, hit.normal));
		if (hitCharRightAngleRad > (Mathf.PI / 2f))
			m_playerMotor.OnTouchWall(WallTouch.Right);
		else
			m_playerMotor.OnTouchWall(WallTouch.Left);
		m_onWallTouch = true;
		m_timeSinceLastWallTouch = 0f;
	}
}
