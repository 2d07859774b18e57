/*
 * Keeps the player's health and applies heals, damage and death. Attack damage and fire damage go
 * through Hurt and Hurt_Fire, which log the loss to the level state and call Die once health
 * reaches zero. Die records the cause and picks a matching animation, motor reaction and sound.
 * Heals start or extend a heal effect whose timer ManualUpdate counts down. Immortality and the
 * level's finish state block both damage and death.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(PlayerMotor))]
[RequireComponent(typeof(PlayerAnimation))]
public class PlayerHealth : MonoBehaviour, dr.IAttackTarget
{
	public int _MaxHealth;
	public GameObject _HealEffect;
	public float _HealEffectTime;
	public AudioClip _HealSound;
	public AudioClip _ResurrectSound;
	public AudioClip HurtSound;
	public GameObject _HurtParticles;
	public AudioClip _DeathSound;
	public AudioClip _PitDeathSound;
	// ###########################################################################
	// Data.
	private float m_health;
	private int m_maxHealth;
	private bool m_immortal;
	private GameObject m_healEffect;
	private float m_healEffectTime;
	private bool m_onHealEffect;
	// ###########################################################################
	// Cached.
	private Transform m_transform;
	private Transform m_attackPoint;
	private PlayerAnimation m_playerAnimation;
	private PlayerMotor m_playerMotor;
	
	// ###########################################################################
	// ###########################################################################
	// ###########################################################################

	private void Awake()
	{
		// Health is a float, so fractional damage accumulates; the inspector maximum also seeds
		// m_maxHealth, which ResetHealth can replace.
		m_health = _MaxHealth;
		m_maxHealth = _MaxHealth;
		m_transform = transform;
		m_playerAnimation = GetComponent<PlayerAnimation>();
		m_playerMotor = GetComponent<PlayerMotor>();

		if (_HealEffect)
		{
			// The heal effect is instantiated once, parented to the player and kept hidden until a
			// heal shows it.
			m_healEffect = UnityEngine.Object.Instantiate(_HealEffect) as GameObject;
			if (m_healEffect)
			{
				m_healEffect.SetActive(false);
				m_healEffect.transform.parent = m_transform;
			}
		}

		PlayerAnimation_EventReceiver evRcv = GetComponentInChildren<PlayerAnimation_EventReceiver>();
		// Attack target point: a spine bone under the animation event receiver if one is found,
		// else the player's root transform.
		if (evRcv)
			m_attackPoint = evRcv.transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Spine1/Bip01 Spine2");
		if (!m_attackPoint)
			m_attackPoint = transform;
		
		m_healEffectTime = 0f;
		m_onHealEffect = false;
		m_immortal = false;

		// Layer collision settings are global in Unity physics. Die turns on ignoring between
		// player and fat enemy layers, and this line turns it back off for a freshly woken player.
		Physics.IgnoreLayerCollision(dr.Layers.player, dr.Layers.enemyFat, false);
	}

	// ###########################################################################
	// dr.AttackTarget
	
	public float health
	{
		get
		{
			return m_health;
		}
	}
	
	public int maxHealth
	{
		get
		{
			return m_maxHealth;
		}
	}
	
	public bool alive
	{
		get
		{
			return (m_health > 0f);
		}
	}

	// ###########################################################################
	// ###########################################################################

	public void ResetHealth(int maxHealth)
	{
		m_health = maxHealth;
		m_maxHealth = maxHealth;
	}

	public void SetResurrected()
	{
		if (_ResurrectSound)
			dr.Sound.PlayGameSound(_ResurrectSound);
	}

	public void SetImmortal(bool immortal)
	{
		if (m_immortal == immortal)
			return;
		// A dead player who is immortal keeps immortality; the request is ignored until health is
		// above zero again, for example after ResetHealth.
		if (m_immortal && (!alive)) // resurrection !!!
			return;
		
		m_immortal = immortal;
	}

	public void Heal(int value)
	{
		if (value <= 0)
			return;

		m_health += value;
		m_health = Mathf.Clamp(m_health, 0f, m_maxHealth);

		if (m_healEffect)
		{
			if (m_onHealEffect)
			{
				// A heal while the effect is showing lengthens it: with an effect time of 2 and
				// 0.5 left, it becomes 2.5.
				m_healEffectTime += _HealEffectTime;
			}
			else
			{
				m_healEffect.SetActive(true);
				m_healEffectTime = _HealEffectTime;
				m_onHealEffect = true;
			}
		}

		if (_HealSound)
			dr.Sound.PlayGameSound(_HealSound);
	}

	public void Die(string death)
	{
		if (m_immortal)
		{
			dri.App.Error("attemp to die when immortal. death=" + death);
			return;
		}

		if (App.LStates.Player_OnFinish)
		{
			dri.App.Error("attemp to die when on finish. death=" + death);
			return;
		}

		Physics.IgnoreLayerCollision(dr.Layers.player, dr.Layers.enemyFat, true);
		
		m_health = 0f;
		App.LStates.Player_Dead = true;
		App.LStates.Player_Death = death;

		// The wall, noWay and zombie_fat causes share the wall death, and pit has its own. Any
		// other cause, such as zombie or fire, dies forward.
		if ((death == "wall") || (death == "noWay") || (death ==  "zombie_fat"))
		{
			m_playerAnimation.Die_Wall();
			m_playerMotor.OnDie_Wall();
		}
		else if (death == "pit")
		{
			m_playerAnimation.Die_Pit();
			m_playerMotor.OnDie_Pit();
		}
		else
		{
			m_playerAnimation.Die();
			m_playerMotor.OnDie_Forward();
		}

		if (death == "pit")
			dr.Sound.PlayGameSound(_PitDeathSound);
		else
			dr.Sound.PlayGameSound(_DeathSound);
	}

	// ###########################################################################
	//##########################################################################
	// dr.AttackTarget
	
	public bool valid
	{
		get
		{
			// Unity's object-to-bool conversion: false once this component has been destroyed.
			return this;
		}
	}
	
	public Vector3 position
	{
		get
		{
			return m_attackPoint.position;
		}
	}
	
	public Vector3 headPosition
	{
		get
		{
			return m_transform.position;
		}
	}
	
	public Vector3 chestPosition
	{
		get
		{
			return m_transform.position;
		}
	}
	
	public bool Hurt(float amount, Vector3 fromDirection, bool fragmentOnDeath, bool showBlood)
	{
		dri.App.Error("NOT IMPLEMENTED");
		return false;
	}
	
	public bool Hurt(float amount, Vector3 fromDirection, bool fragmentOnDeath)
	{
		if (m_immortal || App.LStates.Player_OnFinish)
			return false;

		if (amount <= 0f)
			return false;

		// Already dead counts as killed, so true is returned without further damage.
		if (m_health <= 0f)
			return true;
		
		App.LStates.AddPlayer_Hurt(amount);
		m_health -= amount;

		if (HurtSound)
			dr.Sound.PlayGameSound(HurtSound);

		if (_HurtParticles)
			dr.Particles.EmitParticles(_HurtParticles, m_transform.position + new Vector3(0f, 1.4f, 0f));

		// Returns true only for the hit that brings health to zero or below; a surviving hit plays
		// the hurt animation and returns false.
		if (m_health <= 0f)
		{
			Die("zombie");
			return true;
		}
		
		m_playerAnimation.Hurt();
		return false;
	}
	
	public bool Explode(float amount, Vector3 fromDirection)
	{
		return false;
	}
	
	public void HeadShot()
	{
	}

	// ###########################################################################
	
	public bool Hurt_Fire(float amount)
	{
		if (m_immortal || App.LStates.Player_OnFinish)
			return false;
		
		if (amount <= 0f)
			return false;
		
		if (m_health <= 0f)
			return true;
		
		App.LStates.AddPlayer_Hurt(amount);
		m_health -= amount;
		
		if (HurtSound)
			dr.Sound.PlayGameSound(HurtSound);
		
		if (m_health <= 0f)
		{
			Die("fire");
			return true;
		}
		
		m_playerAnimation.Hurt();
		return false;
	}
	
	// ###########################################################################
	// ###########################################################################

	public void ManualUpdate(float dt)
	{
		// The effect is hidden once the remaining time reaches zero.
		if (m_onHealEffect)
		{
			m_healEffectTime -= dt;
			if (m_healEffectTime <= 0f)
			{
				m_healEffect.SetActive(false);
				m_onHealEffect = false;
			}
		}
	}
}
