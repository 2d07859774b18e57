/*
 * Runs a reusable, physics-driven zombie enemy as a state machine. Awake caches components and
 * bones, and spawns the optional audio source, hat, fire effect and shadow decal once.
 * Reset(healthMultiplier) restores the body and enters Idle. An owner calls ManualUpdate(dt) to
 * advance the idle, turn, walk, attack and knock-down states and to place decals. Damage arrives
 * through the Hurt overloads, Explode, HeadShot and Freeze; these lower m_health and pick a death
 * state. The entry actions in SetState play animations and sounds and call OnDie once per life.
 * Pieces and decals are spawned only after SetSectorManager has been called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace dr
{
	/// <summary>
	/// A Rigidbody is required because Awake reads it and every movement, rotation, knockback and
	/// velocity change goes through m_rigidBody without a null check.
	/// </summary>
	[RequireComponent(typeof(Rigidbody))]
	public class Zombie_Animated : Enemy
	{
		/// <summary>
		/// Each value selects a clip array in PlaySound and a priority in GetSoundPriority. None
		/// has no clips, so playing it stops whatever sound is registered.
		/// </summary>
		private enum SoundType
		{
			None,
			Idle,
			Attack,
			Death,
			Headshot,
			FrozenBreak,
			Burst
		}

		/// <summary>
		/// SetState runs entry actions only when the state changes. ManualUpdate does per-frame
		/// work only for Idle through AttackFinished and for Dead_KnockDown; the other states
		/// change only through events, collisions or the blood step.
		/// </summary>
		private enum State
		{
			None,
			Idle,
			TurnToTarget,
			WalkToTarget,
			Attack,
			AttackFinished,
			Die,
			Die_HeadShot,
			Dead_KnockDown,
			Dead_Expode,
			Dead,
			Frozen,
			FrozenBroken
		}

		/// <summary>
		/// Lift above the ground level applied to the shadow decal and to every blood decal so they
		/// sit just over the surface.
		/// </summary>
		private const float SHADOW_DECAL_HEIGHT = 0.02f;
		private const float MAX_DELTA_SHADOW_DECAL_HEIGHT = 0.5f;

		// type
		public EnemyType _EnemyType;

		// mesh
		public GameObject _Mesh;

		// animations
		public ZombieAnimations _Animations;

		// sounds
		public ZombieSounds _Sounds;

		// hats
		public GameObject _Hat;
		/// <summary>
		/// Clamped to 0..1 in Awake and compared with Rand.Value; for example 0.3 spawns the hat
		/// when the roll is at most 0.3.
		/// </summary>
		public float _HatProbability;
		/// <summary>
		/// Base hat launch strength. Headshots and frozen shattering use ten times this as force
		/// and this as torque; other deaths use this as force and a tenth of it as torque.
		/// </summary>
		public float _HatImpulse;

		// zombie no head
		public Mesh _NoHeadMesh;
		public GameObject _NoHeadPrefab;

		// zombie frozen
		public Material _FrozenMaterial;

		// health
		public int _Health;
		/// <summary>
		/// Scales only the damage passed to Explode; the Hurt overloads subtract their amount
		/// unscaled.
		/// </summary>
		public float _ExplosionDamageMultiplier;
		public GameObject _HurtParticles;
		/// <summary>
		/// Hurt particles are placed 1.4 units above the root and moved this far back against the
		/// hit direction, toward the attacker.
		/// </summary>
		public float _HurtParticlesApartDistance;
		public GameObject _HeadShotParticles;
		public GameObject[] _HeadShotPieces;
		public float _HeadShotPiecesImpulse;
		public GameObject _FireEffect;
		public GameObject _BloodDecal;
		public GameObject _HeadShotBloodDecal;
		public GameObject[] _ExplodePieces;
		public float _ExplodePiecesImpulse;
		public GameObject _ExplodeParticles;
		/// <summary>
		/// Impulse for pieces when a frozen body shatters on contact with another enemy or an enemy
		/// trigger.
		/// </summary>
		public float _FrozenPiecesImpulse;

		// attack
		public float _Damage;
		/// <summary>
		/// Horizontal speed set each frame in WalkToTarget. For Fat enemies it also feeds the
		/// animation setup, divided by 1.3.
		/// </summary>
		public float _WalkSpeed;
		public float _AttackDistance;
		/// <summary>
		/// Height added to the root position before measuring to the target, so walk, attack and
		/// hit ranges are measured from that point.
		/// </summary>
		public float _AttackFromHeight;
		/// <summary>
		/// Squared in Awake for the Idle check, and also used as the audio source's max distance.
		/// </summary>
		public float _ActivationDistance;
		/// <summary>
		/// Degrees per second used in TurnToTarget, matching the degree values returned by
		/// Mathf.DeltaAngle.
		/// </summary>
		public float _TurnSpeed;

		// shadow decals
		public GameObject _ShadowDecal;
		public Transform _ShadowBone;
		public Material _FrozenShadowMaterial;

		// interactive objects
		public float _KickImpulse;

		// components
		private Rigidbody m_rigidBody;
		private CapsuleCollider m_capsuleCollider;
		/// <summary>
		/// Initial collider shape, captured so Reset can undo the shrinking that OnDie applies to
		/// dead bodies.
		/// </summary>
		private Vector3 m_initialCapsuleColliderCenter;
		/// <summary>
		/// Center used for a dead body's collider. It defaults to the initial center and is
		/// recomputed from the Spine bone when that bone exists.
		/// </summary>
		private Vector3 m_deadCapsuleColliderCenter;
		private float m_initialCapsuleColliderHeight;
		private Transform m_hat;
		private Renderer m_hatRenderer;
		private AudioSource m_audioSource;
		/// <summary>
		/// True while the audio source is registered with Sound, so each removal path unregisters
		/// it only once.
		/// </summary>
		private bool m_audioSourceAdded;

		// mesh
		private ZombieAnimation m_zombieAnimation;
		private Transform m_head;
		private Transform m_chest;
		/// <summary>
		/// Yaw in degrees tracked during TurnToTarget. Entering that state seeds it from the
		/// current rotation.
		/// </summary>
		private float m_yaw;

		// materials
		private SkinnedMeshRenderer m_skinnedRenderer;
		/// <summary>
		/// Body material read in Awake. Reset restores it after Freeze swaps in the frozen
		/// material, and ResetHat also applies it to the hat.
		/// </summary>
		private Material m_originalMaterial;

		// no head
		private Mesh m_originalMesh;
		private Transform[] m_originalBones;
		/// <summary>
		/// Stays null unless every bone name of the no-head mesh matched a renderer bone. HeadShot
		/// swaps meshes only when it is set.
		/// </summary>
		private Transform[] m_noHeadBones;

		// attack
		private float m_activationDistanceSq;
		/// <summary>
		/// Squared ranges, so they can be compared with sqrMagnitude without square roots.
		/// </summary>
		private float m_attackDistanceSq;

		// health
		private float m_health;

		// fire effect and shadow decals
		private Transform m_fireEffect;
		private Transform m_shadowDecal;
		private Renderer m_shadowDecalRenderer;
		private Material m_originalShadowDecalMaterial;

		// "floor" raycast
		private float m_groundLevel;
		/// <summary>
		/// The bounds are read only when a different environment collider is touched. Reset clears
		/// this so the first contact after respawn counts.
		/// </summary>
		private Collider m_lastCollider;

		// corpse
		private ISectorManager_Spawn m_sectorManager;
		/// <summary>
		/// Set by the show-blood animation event and consumed exactly once by the next
		/// ManualUpdate.
		/// </summary>
		private bool m_showBlood;

		// frozen
		private List<GameObject> m_objectsToDestroy;

		// layers
		private int m_environmentLayer;

		// state
		private State m_state;

		/// <summary>
		/// Prepares everything that survives reuse. m_alive starts false, so the Hurt overloads and
		/// HeadShot do nothing until Reset runs. Missing bones or assets are logged and the related
		/// feature is skipped, not aborted.
		/// </summary>
		private void Awake()
		{
			m_enemyType = _EnemyType;
			m_transform = base.transform;
			m_alive = false;

			m_rigidBody = rigidbody;
			m_capsuleCollider = GetComponent<CapsuleCollider>();
			if (m_capsuleCollider)
			{
				m_initialCapsuleColliderCenter = m_capsuleCollider.center;
				m_initialCapsuleColliderHeight = m_capsuleCollider.height;

				// Stays equal to the live center if the Spine bone is not found below.
				m_deadCapsuleColliderCenter = m_initialCapsuleColliderCenter;
			}

			m_yaw = 0f;
			m_showBlood = false;

			m_health = _Health;

			m_activationDistanceSq = _ActivationDistance * _ActivationDistance;
			m_attackDistanceSq = _AttackDistance * _AttackDistance;

			m_audioSourceAdded = false;

			m_groundLevel = 0;

			m_objectsToDestroy = new List<GameObject>();

			m_environmentLayer = Layers.environment;

			// react to animation
			m_zombieAnimation = new ZombieAnimation();
			// The third argument is _WalkSpeed / 1.3 for Fat enemies (2.6 gives 2.0) and 1 for all
			// others.
			if (_Mesh && _Mesh.animation && _Animations)
				m_zombieAnimation.Init(_Mesh.animation, _Animations, (m_enemyType == EnemyType.Fat) ? (_WalkSpeed/ 1.3f) : 1f);

			m_skinnedRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
			// Bones per vertex follow the quality flag: Fat enemies get 4 or 2, others 2 or 1.
			if (m_skinnedRenderer)
			{
				if (m_enemyType == EnemyType.Fat)
					m_skinnedRenderer.quality = Quality.highSkinQuality ? SkinQuality.Bone4 : SkinQuality.Bone2;
				else
					m_skinnedRenderer.quality = Quality.highSkinQuality ? SkinQuality.Bone2 : SkinQuality.Bone1;

				m_originalMaterial = m_skinnedRenderer.material;

				m_originalMesh = m_skinnedRenderer.sharedMesh;
				m_originalBones = m_skinnedRenderer.bones;

				// Missing no-head assets are reported only for non-Fat types; for Fat enemies
				// HeadShot then keeps the full mesh.
				if (!_NoHeadMesh || !_NoHeadPrefab)
				{
					if (m_enemyType != EnemyType.Fat)
						Log.Error("no head mesh or no head prefab has not been set for enemy " + name);
				}
				else
				{
					// Bone names come from the no-head prefab through the cache, and are then
					// mapped onto this renderer's own bone transforms.
					Game.Track.MeshBoneCache.CacheBoneNames(_NoHeadPrefab, _NoHeadMesh);

					string[] names = Game.Track.MeshBoneCache.GetBoneNames(_NoHeadMesh);
					if (names == null)
					{
						Log.Error("unable to get bones for mesh " + _NoHeadMesh.name);
					}
					else if (names.Length != m_skinnedRenderer.bones.Length)
					{
						Log.Error("bones count mismatch. enemy " + name + " no head mesh " + _NoHeadMesh.name);
					}
					else
					{
						// Rebuilds the bone array in the no-head mesh's name order by matching
						// Transform names, taking the first match. For example, names [Hips,
						// Spine] give those two transforms in that order whatever their order in
						// renderer.bones. The first name with no match aborts the loop.
						List<Transform> bonesList = new List<Transform>(names.Length);
						bool boneMissing = false;
						foreach (string name in names)
						{
							bool found = false;
							foreach (Transform t in m_skinnedRenderer.bones)
							{
								if (name != t.name)
									continue;

								bonesList.Add(t);
								found = true;
								break;
							}

							if (!found)
							{
								boneMissing = true;
								Log.Error("unable to find bone " + name + " in enemy " + this.name);
								break;
							}
						}
						if (!boneMissing)
						{
							m_noHeadBones = bonesList.ToArray();
						}
					}
				}
			}
			// The bone named Neck is stored as the chest, and chestPosition reports it.
			GameObject head = ComponentAccessor.GetChildByName("Head", gameObject);
			if (!head)
			{
				Log.Error("zombie " + gameObject.name + " head not found");
			}
			else
			{
				m_head = head.transform;
			}

			GameObject chest = ComponentAccessor.GetChildByName("Neck", gameObject);
			if (!chest)
			{
				Log.Error("zombie " + gameObject.name + " chest not found");
			}
			else
			{
				m_chest = chest.transform;
			}

			GameObject spine = ComponentAccessor.GetChildByName("Spine", gameObject);
			if (!spine)
			{
				Log.Error("zombie " + gameObject.name + " spine not found");
			}
			else
			{
				// The dead pose is applied before the spine is read, so the dead center follows
				// where the spine lies when posed dead. Its Y is then forced to half the live
				// center, for example 0.9 becomes 0.45.
				m_zombieAnimation.SetDeadPose();

				m_deadCapsuleColliderCenter = m_transform.worldToLocalMatrix.MultiplyPoint(spine.transform.position);
				m_deadCapsuleColliderCenter.y = m_initialCapsuleColliderCenter.y * 0.5f;
			}

			// Hips is only checked and logged; nothing keeps it.
			GameObject bone = ComponentAccessor.GetChildByName("Hips", gameObject);
			if (!bone)
			{
				Log.Error("zombie " + gameObject.name + " root bone not found");
			}

			if (_Sounds && _Sounds._AudioSource)
			{
				// create the source
				m_audioSource = Instantiate(_Sounds._AudioSource) as AudioSource;
				if (m_audioSource)
				{
					// Sound follows the head when it exists, otherwise the root.
					m_audioSource.transform.parent = m_head ? m_head : m_transform;
					m_audioSource.transform.localPosition = Vector3.zero;
					m_audioSource.transform.localRotation = Quaternion.identity;
					m_audioSource.playOnAwake = false;
					m_audioSource.maxDistance = _ActivationDistance;
				}
			}

			// A hat needs a head to attach to and a prefab on the "hat" layer. When spawned it is
			// unparented, so ResetHat attaches it to the head.
			if (_Hat && Quality.zombieHats && m_head)
			{
				if (LayerMask.NameToLayer("hat") != _Hat.layer)
				{
					Log.Error("hat " + _Hat.name + "has invalid layer");
				}
				else
				{
					float probability = Mathf.Clamp01(_HatProbability);
					if (Rand.Value <= probability)
					{
						GameObject go = Instantiate(_Hat) as GameObject;
						if (go)
						{
							m_hat = go.transform;
							m_hatRenderer = go.GetComponentInChildren<Renderer>();
							ResetHat();
						}
					}
				}
			}

			// The fire effect rides on the spine; ManualUpdate re-zeroes its world rotation every
			// frame.
			if (_FireEffect && Quality.particles && spine)
			{
				GameObject go = Instantiate(_FireEffect) as GameObject;
				if (go)
				{
					m_fireEffect = go.transform;
					m_fireEffect.parent = spine.transform;
					m_fireEffect.localPosition = Vector3.zero;
					m_fireEffect.localRotation = Quaternion.identity;
				}
			}

			// The shadow is a child of the root at a fixed height. Its material is stored so Reset
			// can undo the frozen material.
			if (Quality.enemyShadowDecals && _ShadowDecal && _ShadowBone)
			{
				GameObject go = Instantiate(_ShadowDecal) as GameObject;
				if (go)
				{
					m_shadowDecal = go.transform;
					m_shadowDecal.parent = m_transform;
					m_shadowDecal.localPosition = new Vector3(0, SHADOW_DECAL_HEIGHT, 0f);
					m_shadowDecal.localRotation = Quaternion.identity;

					m_shadowDecalRenderer = go.GetComponentInChildren<Renderer>();
					if (m_shadowDecalRenderer)
						m_originalShadowDecalMaterial = m_shadowDecalRenderer.material;
				}
			}

			// None makes sure the first SetState(Idle) in Reset is not skipped by the same-state
			// check.
			m_state = State.None;
		}

		/// <summary>
		/// Without a sector manager, headshot pieces, blood decals and Fragmentate do nothing;
		/// Fragmentate returns before it even hides the body.
		/// </summary>
		public void SetSectorManager(ISectorManager_Spawn sectorManager)
		{
			m_sectorManager = sectorManager;
		}

		/// <summary>
		/// Brings a reused body back to life. Health is scaled per spawn, for example _Health 100
		/// times 1.5 gives 150. The mesh, bones, material, collider, hat, fire effect, physics and
		/// shadow are restored, and the body enters Idle.
		/// </summary>
		public override void Reset(float healthMultiplier)
		{
			m_health = _Health * healthMultiplier;
			m_alive = true;

			m_target = null;
			m_showBlood = false;
			m_lastCollider = null;

			// Frozen Fat enemies are moved to Layers.enemy by OnDie, so their own layer is put
			// back here.
			if (m_enemyType == EnemyType.Fat)
				gameObject.layer = Layers.enemyFat;

			if (m_skinnedRenderer)
			{
				// Undoes the no-head mesh swap from HeadShot; bones must change together with the
				// mesh.
				if (m_skinnedRenderer.sharedMesh != m_originalMesh)
				{
					m_skinnedRenderer.sharedMesh = m_originalMesh;
					m_skinnedRenderer.bones = m_originalBones;
				}

				if (m_skinnedRenderer.material != m_originalMaterial)
					m_skinnedRenderer.material = m_originalMaterial;

				m_skinnedRenderer.enabled = true;
			}

			if (m_capsuleCollider)
			{
				m_capsuleCollider.center = m_initialCapsuleColliderCenter;
				m_capsuleCollider.height = m_initialCapsuleColliderHeight;

				m_capsuleCollider.enabled = true;
				// Undoes the kinematic setting that OnDie applies to exploded or Fat bodies.
				m_rigidBody.isKinematic = false;
			}

			ResetHat();

			if (m_fireEffect)
			{
				m_fireEffect.rotation = Quaternion.identity;
				m_fireEffect.gameObject.SetActive(true);
			}

			SetState(State.Idle);

			m_transform.position += new Vector3(0, 0.01f, 0);

			m_rigidBody.velocity = Vector3.zero;
			m_rigidBody.angularVelocity = Vector3.zero;

			if (m_shadowDecal)
			{
				m_shadowDecal.gameObject.SetActive(true);

				// The shadow goes under the shadow bone at root height plus the lift, because no
				// ground contact has been recorded yet after respawn.
				Vector3 shadowPosition = _ShadowBone.position;
				shadowPosition.y = m_transform.position.y + SHADOW_DECAL_HEIGHT; 
				m_shadowDecal.position = shadowPosition;

				if (m_shadowDecalRenderer)
					m_shadowDecalRenderer.material = m_originalShadowDecalMaterial;
			}
		}

		/// <summary>
		/// Detaches the hat, unregisters sound and destroys attached objects. It leaves m_state and
		/// m_alive untouched.
		/// </summary>
		public override void Deactivate()
		{
			ResetHat();

			if (m_fireEffect)
				m_fireEffect.rotation = Quaternion.identity;

			m_lastCollider = null;

			if (m_audioSource)
			{
				if (m_audioSourceAdded)
				{
					Sound.RemoveGame3DSound(m_audioSource);
					m_audioSourceAdded = false;
				}

				m_audioSource.enabled = false;
			}

			// Objects registered through AttachGameObject are destroyed here; Fragmentate only
			// hides them.
			foreach (GameObject go in m_objectsToDestroy)
			{
				if (go)
					Destroy(go);
			}
			m_objectsToDestroy.Clear();
		}

		public override void CacheAll()
		{
			m_zombieAnimation.CacheAllAnimations();
		}

		/// <summary>
		/// Only stores the target. The Idle state starts the approach once the target comes within
		/// activation distance.
		/// </summary>
		public override void Attack(IAttackTarget target)
		{
			m_target = target;
		}

		public override void SetRandomWalkMode(bool enable)
		{
		}

		public override Transform head
		{
			get { return m_head; }
		}

		public override Vector3 headPosition
		{
			// Falls back to the root position when no Head bone was found.
			get { return m_head ? m_head.position : m_transform.position; }
		}

		public override Vector3 chestPosition
		{
			get { return m_chest ? m_chest.position : m_transform.position; }
		}

		public override float health
		{
			get { return m_health; }
		}

		/// <summary>
		/// Applies the damage.
		/// </summary>
		/// <returns><c>true</c>, if damage was applied correctly, <c>false</c> otherwise.</returns>
		/// <param name="amount">Amount.</param>
		/// <param name="direction">Direction.</param>
		/// <param name="fragmentOnDeath">If set to <c>true</c> fragment on death.</param>
		public override bool Hurt(float amount, Vector3 direction, bool fragmentOnDeath)
		{
			// Same as the four-argument overload with blood shown.
			return Hurt(amount, direction, fragmentOnDeath, true);
		}

		/// <summary>
		/// Applies the damage.
		/// </summary>
		/// <returns><c>true</c>, if damage was applied correctly, <c>false</c> otherwise.</returns>
		/// <param name="amount">Amount.</param>
		/// <param name="direction">Direction.</param>
		/// <param name="fragmentOnDeath">If set to <c>true</c> fragment on death.</param>
		/// <param name="showBlood">If set to <c>true</c> show blood.</param>
		public override bool Hurt(float amount, Vector3 direction, bool fragmentOnDeath, bool showBlood)
		{
			if (!m_alive || amount <= 0f)
				return false;

			m_health -= amount;

			if (showBlood)
				Particles.EmitParticles(_HurtParticles, m_transform.position + new Vector3(0, 1.4f, 0) + direction * -_HurtParticlesApartDistance);

			if (m_health > 0f)
			{
				// cannot die, just play hurt animation
				m_zombieAnimation.Hurt();
				return false;
			}

			if (!fragmentOnDeath)
			{
				SetState(State.Die);
			}
			else
			{
				// fragmentate zombie
				Fragmentate();

				SetState(State.Dead_Expode);

				PlaySound(SoundType.Burst);
			}

			return true;
		}

		/// <summary>
		/// Applies the damage.
		/// </summary>
		/// <returns><c>true</c>, if damage was applied correctly, <c>false</c> otherwise.</returns>
		/// <param name="amount">Amount.</param>
		/// <param name="direction">Direction.</param>
		/// <param name="impulse">Impulse.</param>
		/// <param name="knockDown">If set to <c>true</c> knock down.</param>
		public override bool Hurt(float amount, Vector3 direction, float impulse, bool knockDown)
		{
			if (!m_alive || amount <= 0f)
				return false;

			m_health -= amount;

			Particles.EmitParticles(_HurtParticles, m_transform.position + new Vector3(0, 1.4f, 0) + direction * -_HurtParticlesApartDistance);

			m_rigidBody.AddForce(direction * impulse, ForceMode.Impulse);

			if (m_health > 0f)
			{
				// cannot die, just play hurt animation
				m_zombieAnimation.Hurt();
				return false;
			}
			else
			{
				SetState(knockDown ? State.Dead_KnockDown : State.Die);
			}

			return true;
		}

		/// <summary>
		/// Hurts by explosion.
		/// </summary>
		/// <returns><c>true</c>, if damage was applied correctly, <c>false</c> otherwise.</returns>
		/// <param name="amount">Amount.</param>
		/// <param name="fromDirection">From direction.</param>
		public override bool Explode(float amount, Vector3 fromDirection)
		{
			if (amount <= 0f || m_state == State.Dead_Expode)
				return false;

			m_health -= amount * _ExplosionDamageMultiplier;
			if (m_health > 0f)
			{
				// cannot die, just play hurt animation
				Particles.EmitParticles(_HurtParticles, m_transform.position + new Vector3(0, 1.4f, 0) + fromDirection * -_HurtParticlesApartDistance);
				m_zombieAnimation.Hurt();
				return false;
			}

			// The overkill threshold uses the unscaled _Health, not the multiplied spawn health. A
			// frozen zombie always takes the fragment branch.
			if (m_health > -_Health && m_state != State.Frozen)
			{
				// play die animation
				Particles.EmitParticles(_HurtParticles, m_transform.position + new Vector3(0, 1.4f, 0) + fromDirection * -_HurtParticlesApartDistance);
				// Turns the body to face where the blast came from before the die animation
				// starts.
				HitFromDirection(fromDirection);
				SetState(State.Die);
			}
			else
			{
				// fragmentate zombie
				if (m_state != State.Frozen)
					Particles.EmitParticles(_ExplodeParticles, m_transform.position + new Vector3(0, 1.4f, 0));
				Fragmentate();

				SetState(State.Dead_Expode);
			}
			return true;
		}

		/// <summary>
		/// Applies damage from head shot.
		/// </summary>
		public override void HeadShot()
		{
			if (!m_alive)
				return;

			if (_NoHeadMesh && m_skinnedRenderer && m_noHeadBones != null)
			{
				m_skinnedRenderer.sharedMesh = _NoHeadMesh;
				m_skinnedRenderer.bones = m_noHeadBones;
			}

			if (m_head)
			{
				Vector3 position = m_head.position;

				Particles.EmitParticles(_HeadShotParticles, m_head.position);

				if (m_sectorManager != null)
				{
					foreach (GameObject go in _HeadShotPieces)
					{
						if (!go)
							continue;

						GameObject piece = m_sectorManager.Spawn(go, position, Quaternion.identity);
						if (!piece || !piece.rigidbody)
							continue;

						// The vertical part is Rand.Value * 0.5 + 1, so the pieces always rise.
						// The same vector is used as force and as torque.
						Vector3 dir = new Vector3(Rand.Value - 0.5f, Rand.Value * 0.5f + 1f, Rand.Value - 0.5f);
						piece.rigidbody.AddForce(dir * _HeadShotPiecesImpulse, ForceMode.Impulse);
						piece.rigidbody.AddTorque(dir * _HeadShotPiecesImpulse, ForceMode.Impulse);
					}
				}
			}

			m_health = 0f;

			SetState(State.Die_HeadShot);
		}

		/// <summary>
		/// Freezes the enemy mesh.
		/// </summary>
		public override void Freeze()
		{
			m_health = 0f;

			if (_FrozenMaterial)
			{
				if (m_skinnedRenderer)
					m_skinnedRenderer.material = _FrozenMaterial;

				if (m_hatRenderer)
					m_hatRenderer.material = _FrozenMaterial;
			}

			if (_FrozenShadowMaterial && m_shadowDecalRenderer)
				m_shadowDecalRenderer.material = _FrozenShadowMaterial;

			if (m_fireEffect)
				m_fireEffect.gameObject.SetActive(false);

			SetState(State.Frozen);
		}

		/// <summary>
		/// Registered objects are hidden when the body fragments and destroyed in Deactivate.
		/// </summary>
		public override void AttachGameObject(GameObject go)
		{
			if (go)
				m_objectsToDestroy.Add(go);
		}

		/// <summary>
		/// Unregisters the sound with a fade time; it does nothing if no sound is registered.
		/// </summary>
		public override void FadeOut(float time)
		{
			if (m_audioSourceAdded)
			{
				m_audioSourceAdded = false;
				Sound.RemoveGame3DSound(m_audioSource, time);
			}
		}

		/// <summary>
		/// Advances the state machine by dt, then consumes any pending blood event, then keeps the
		/// fire effect and shadow decal in place.
		/// </summary>
		public override void ManualUpdate(float dt)
		{
			switch (m_state)
			{
				case State.Idle:
					if (!hasTarget)
					{
						// Zeroing the spin keeps an idle body from rotating after bumps.
						m_rigidBody.angularVelocity = Vector3.zero;
					}
					else
					{
						float distanceSq = (m_transform.position - m_target.position).sqrMagnitude;
						if (distanceSq <= m_activationDistanceSq)
							SetState(State.TurnToTarget);
					}
					break;
				// Turns at most _TurnSpeed * dt per frame along the shortest arc. For example, yaw
				// 350, target 10, speed 90 and dt 0.1 give a delta of 20 and a step of 9, so yaw
				// becomes 359. When the remaining delta fits in one step, yaw snaps to the target
				// and walking begins.
				case State.TurnToTarget:
					{
						float targetYaw = GetTargetYaw();
						float turnAngle = _TurnSpeed * dt;
						float deltaYaw = Mathf.DeltaAngle(m_yaw, targetYaw);
						if (Mathf.Abs(deltaYaw) <= turnAngle)
						{
							m_yaw = targetYaw;
							SetState(State.WalkToTarget);
						}
						else
						{
							m_yaw += (Mathf.Sign(deltaYaw) * turnAngle);
						}

						Quaternion rotation = Quaternion.AngleAxis(m_yaw, Vector3.up);
						m_rigidBody.MoveRotation(rotation);
					}
					break;
				case State.WalkToTarget:
					if (!hasTarget)
					{
						SetState(State.Idle);
					}
					else
					{
						Vector3 diff = GetTargetVector();
						float distanceSq = diff.sqrMagnitude;

						// The distance is measured from _AttackFromHeight above the root, so a
						// target below or above changes when the attack starts.
						if (distanceSq < m_attackDistanceSq)
						{
							SetState(State.Attack);
						}
						else
						{
							// Facing is flattened to the horizontal plane. The vertical velocity
							// is kept, so gravity and falls still act while walking.
							diff.y = 0;
							Quaternion rotation = Quaternion.LookRotation(diff.normalized);

							m_rigidBody.MoveRotation(rotation);

							Vector3 velocity = rotation * new Vector3(0, 0, _WalkSpeed);
							velocity.y = m_rigidBody.velocity.y;
							m_rigidBody.velocity = velocity;
						}
					}
					break;
				case State.Attack:
					if (!hasTarget)
					{
						SetState(State.Idle);
					}
					else
					{
						Vector3 diff = GetTargetVector();
						diff.y = 0;
						// rotate for hit animation
						m_transform.rotation = Quaternion.LookRotation(diff.normalized);
					}
					break;
				case State.AttackFinished:
					// After each swing this re-checks the range from the root, without the attack
					// height, and either repeats the attack or resumes walking.
					if ((m_target.position - m_transform.position).sqrMagnitude > m_attackDistanceSq)
					{
						SetState(State.WalkToTarget); // walk to target
					}
					else
					{
						SetState(State.Attack); // attack again
					}
					break;
				case State.Die:
					break;
				case State.Die_HeadShot:
					break;
				case State.Dead_KnockDown:
					// A sqrMagnitude of 0.25 means a speed of 0.5.
					if (m_rigidBody.velocity.sqrMagnitude < 0.25f)
						SetState(State.Dead);
					break;
			}

			// Runs once per show-blood event, whatever the state. Die waits here until the event
			// arrives before it becomes Dead.
			if (m_showBlood)
			{
				// only once
				m_showBlood = false;

				switch (m_state)
				{
					default:
						if (_BloodDecal && m_head && m_sectorManager != null)
						{
							// The decal is placed at the midpoint of root and head, only when that
							// point is within 0.5 of the ground. For example, root 0 and head 1.6
							// give 0.8, so no decal is spawned; a lying body with its head at 0.3
							// gives 0.15, and the decal is placed at 0.02.
							Vector3 position = (m_transform.position + m_head.position) * 0.5f;
							if (Mathf.Abs(position.y - m_groundLevel) < 0.5f)
							{
								position.y = m_groundLevel + SHADOW_DECAL_HEIGHT;
								m_sectorManager.Spawn(_BloodDecal, position, Quaternion.Euler(0, Rand.Value * 360f, 0));
							}
						}
						if (m_state == State.Die)
							SetState(State.Dead);
						break;
					case State.Die_HeadShot:
						if (_HeadShotBloodDecal && m_head && m_sectorManager != null)
						{
							// The headshot decal uses the head position with the same 0.5 ground
							// tolerance; this branch always ends in Dead.
							Vector3 position = m_head.position;
							if (Mathf.Abs(position.y - m_groundLevel) < 0.5f)
							{
								position.y = m_groundLevel + SHADOW_DECAL_HEIGHT;
								m_sectorManager.Spawn(_HeadShotBloodDecal, position, Quaternion.Euler(0, Rand.Value * 360f, 0));
							}
						}
						SetState(State.Dead);
						break;
				}
			}

			if (m_fireEffect)
				m_fireEffect.rotation = Quaternion.identity; // the particle system is already oriented

			if (m_shadowDecal)
			{
				// The shadow is hidden once the root is more than 0.1 below the recorded ground
				// level. The next new environment contact or Reset shows it again.
				if (m_transform.position.y + 0.1f < m_groundLevel)
				{
					// hide the shadow if the enemy body is not near the ground (falling, jumping...)
					m_shadowDecal.gameObject.SetActive(false);
				}
				else
				{
					Vector3 shadowPosition = _ShadowBone.position;
					shadowPosition.y = m_groundLevel + SHADOW_DECAL_HEIGHT; 
					m_shadowDecal.position = shadowPosition;
				}
			}
		}

		/// <summary>
		/// Contact with a new environment collider updates the ground level. Kickable bodies are
		/// pushed away. Enemy contacts shatter a frozen zombie, or let a knocked-down corpse kill
		/// the enemy it strikes.
		/// </summary>
		private void OnCollisionEnter(Collision c)
		{
			int layer = c.gameObject.layer;
			if (m_lastCollider != c.collider && layer == m_environmentLayer)
			{
				m_lastCollider = c.collider;
				m_groundLevel = c.collider.bounds.max.y;

				if (m_shadowDecal)
					m_shadowDecal.gameObject.SetActive(true);

				return;
			}

			if (layer == Layers.kickable && c.rigidbody)
			{
				// Pushes along the reverse of the first contact normal, at that contact point.
				c.rigidbody.AddForceAtPosition(-c.contacts[0].normal * _KickImpulse, c.contacts[0].point, ForceMode.Impulse);
				return;
			}

			if (layer == Layers.enemy)
			{
				if (m_state == State.Frozen)
				{
					Vector3 direction = (m_transform.position - c.transform.position).normalized;
					DropHat(direction, _HatImpulse * 10, _HatImpulse);
					Fragmentate(direction, _FrozenPiecesImpulse, false);
					SetState(State.FrozenBroken);

					return;
				}

				if (m_state == State.Dead_KnockDown)
				{
					Enemy enemy = c.gameObject.GetComponent<Enemy>();
					if (enemy)
					{
						Vector3 direction = (c.transform.position - m_transform.position).normalized;
						// A knocked-down corpse deals 10000 damage without fragmenting and without
						// blood, using the four-argument Hurt overload.
						enemy.Hurt(10000f, direction, false, false);
						return;
					}
				}
			}
		}

		/// <summary>
		/// A frozen zombie also shatters when it enters an enemy trigger, pushed away from the
		/// trigger's position.
		/// </summary>
		private void OnTriggerEnter(Collider c)
		{
			if (m_state == State.Frozen)
			{
				if (c.gameObject.layer == Layers.enemyTrigger)
				{
					Vector3 direction = (m_transform.position - c.transform.position).normalized;
					DropHat(direction, _HatImpulse * 10, _HatImpulse);
					Fragmentate(direction, _FrozenPiecesImpulse, false);
					SetState(State.FrozenBroken);

					return;
				}
			}
		}

		/// <summary>
		/// Returns yaw in degrees measured from +Z toward +X, as for a Y-axis rotation. Acos gives
		/// 0..180 and the sign comes from X. For example, an offset of (1, 0, 1) gives 45 and (-1,
		/// 0, 1) gives -45.
		/// </summary>
		private float GetTargetYaw()
		{
			Vector3 dir = m_target.position - m_transform.position;
			Vector2 dirV2 = new Vector2(dir.x, dir.z);

			float cosAngle = dirV2.normalized.y;
			float yaw = Mathf.Acos(cosAngle) * Mathf.Rad2Deg;
			if (dirV2.x < 0)
				yaw = -yaw;

			return yaw;
		}

		/// <summary>
		/// Behaviours and colliders are toggled only on the object itself, while renderers are
		/// toggled on it and all its children.
		/// </summary>
		private void SetEnabled(GameObject go, bool enabled)
		{
			Behaviour[] behaviours = go.GetComponents<Behaviour>();
			foreach(Behaviour behaviour in behaviours)
				behaviour.enabled = enabled;

			Collider[] colliders = go.GetComponents<Collider>();
			foreach(Collider collider in colliders)
				collider.enabled = enabled;

			Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
			foreach(Renderer renderer in renderers)
				renderer.enabled = enabled;
		}

		/// <summary>
		/// The direction is flattened and the body is turned to face against it, toward the blast
		/// origin.
		/// </summary>
		private void HitFromDirection(Vector3 direction)
		{
			direction.y = 0;
			direction.Normalize();

			Quaternion rotation = Quaternion.LookRotation(-direction, Vector3.up);
			m_rigidBody.MoveRotation(rotation);
		}

		/// <summary>
		/// The entry actions run before m_state is assigned, and repeating the current state does
		/// nothing. Entering Dead only clears m_alive, because the death states already did the
		/// rest.
		/// </summary>
		private void SetState(State state)
		{
			if (state == m_state)
				return;

			switch (state)
			{
				case State.Idle:
					m_zombieAnimation.SetIdlePose();
					break;
				case State.TurnToTarget:
					m_yaw = m_transform.rotation.eulerAngles.y;
					PlaySound(SoundType.Idle);
					break;
				case State.WalkToTarget:
					m_zombieAnimation.Walk();
					break;
				case State.Attack:
					m_zombieAnimation.Attack();
					PlaySound(SoundType.Attack);
					break;
				case State.AttackFinished:
					break;
				case State.Die:
					m_zombieAnimation.Die();
					OnDie(state);
					PlaySound(SoundType.Death);
					break;
				case State.Die_HeadShot:
					m_zombieAnimation.Die_HeadShot();
					OnDie(state);
					PlaySound(SoundType.Headshot);
					break;
				case State.Dead_Expode:
					OnDie(state);
					PlaySound(SoundType.None);
					break;
				case State.Dead_KnockDown:
					m_zombieAnimation.Die();
					OnDie(state);
					PlaySound(SoundType.Death);
					break;
				case State.Dead:
					m_alive = false;
					break;
				case State.Frozen:
					OnDie(state);
					PlaySound(SoundType.None);
					m_zombieAnimation.Freeze();
					break;
				case State.FrozenBroken:
					PlaySound(SoundType.FrozenBreak);
					break;
			}

			m_state = state;
		}

		/// <summary>
		/// Runs once per life, guarded by m_alive. Frozen bodies keep their collider, and Fat ones
		/// move to the enemy layer. Exploded and Fat bodies become kinematic with the collider off.
		/// Other corpses get half the height, for example 1.8 becomes 0.9, centered on the dead
		/// center. The hat is then dropped in a way that depends on the kind of death.
		/// </summary>
		private void OnDie(State dieState)
		{
			if (!m_alive)
				return;

			m_alive = false;

			m_rigidBody.angularVelocity = Vector3.zero;

			if (m_capsuleCollider)
			{
				if (dieState == State.Frozen)
				{
					if (m_enemyType == EnemyType.Fat)
						gameObject.layer = Layers.enemy;
				}
				else if (dieState == State.Dead_Expode || m_enemyType == EnemyType.Fat)
				{
					m_rigidBody.isKinematic = true;
					m_capsuleCollider.enabled = false;
				}
				else
				{
					m_capsuleCollider.height = m_initialCapsuleColliderHeight * 0.5f;
					m_capsuleCollider.center = m_deadCapsuleColliderCenter;
				}
			}

			switch (dieState)
			{
				case State.Die_HeadShot:
					Vector3 rndDir = new Vector3(Rand.Value - 0.5f, 0.4f, Rand.Value - 0.5f);
					rndDir.Normalize();
					DropHat(rndDir, _HatImpulse * 10, _HatImpulse);
					break;
				// A frozen body keeps its hat, which Freeze has already given the frozen material.
				case State.Frozen:
					break;
				default:
					Vector3 rndDir2 = new Vector3(Rand.Value - 0.5f, 0.1f, Rand.Value - 0.5f);
					rndDir2.Normalize();
					DropHat(rndDir2, _HatImpulse, _HatImpulse * 0.1f);
					break;
			}
		}

		/// <summary>
		/// Detaches the hat even when it has no rigidbody. With one, it enables physics and applies
		/// the force plus a torque on a random axis.
		/// </summary>
		private void DropHat(Vector3 dir, float impulse, float torque)
		{
			if (!m_hat)
				return;

			m_hat.parent = null;
			if (!m_hat.rigidbody)
				return;

			m_hat.rigidbody.isKinematic = false;
			if (m_hat.collider)
				m_hat.collider.enabled = true;

			m_hat.rigidbody.AddForce(dir * impulse, ForceMode.Impulse);

			Vector3 rndDir = new Vector3(Rand.Value_2S, Rand.Value_2S, Rand.Value_2S);
			m_hat.rigidbody.AddTorque(rndDir * torque, ForceMode.Impulse);
		}

		/// <summary>
		/// The vector from a point _AttackFromHeight above the root to the target; walking,
		/// attacking and the hit event all use it.
		/// </summary>
		private Vector3 GetTargetVector()
		{
			Vector3 enemyPosition = m_transform.position;
			enemyPosition.y += _AttackFromHeight;

			return m_target.position - enemyPosition;
		}

		private int GetSoundPriority(SoundType soundType)
		{
			// Fat enemies add 2 to every level, so a Fat attack is 6 and a normal idle is 1. None
			// and unlisted types return Int32.MinValue.
			int priority = m_enemyType == EnemyType.Fat ? 2 : 0;
			switch (soundType)
			{
				case SoundType.Idle:
					return 1 + priority;
				case SoundType.Death:
					return 2 + priority;
				case SoundType.Headshot:
					return 3 + priority;
				case SoundType.FrozenBreak:
					return 4 + priority;
				case SoundType.Burst:
					return 4 + priority;
				case SoundType.Attack:
					return 4 + priority;
				default:
					return Int32.MinValue;
			}
		}

		/// <summary>
		/// Picks a random clip for the type; Idle is the only looping type. With no clip, for
		/// example for None or an empty list, it unregisters the current sound instead, which is
		/// how death states silence the idle loop.
		/// </summary>
		private void PlaySound(SoundType soundType)
		{
			if (!_Sounds || !m_audioSource)
				return;

			// get sound list
			AudioClip[] clips = null;
			bool loop = false;

			switch (soundType)
			{
				case SoundType.Idle:
					clips = _Sounds._Idle;
					loop = true;
					break;
				case SoundType.Attack:
					clips = _Sounds._Attack;
					break;
				case SoundType.Death:
					clips = _Sounds._Death;
					break;
				case SoundType.Headshot:
					clips = _Sounds._Headshot;
					break;
				case SoundType.FrozenBreak:
					clips = _Sounds._FrozenBreak;
					break;
				case SoundType.Burst:
					clips = _Sounds._Burst;
					break;
			}

			// select random sound
			AudioClip clip = (clips != null && clips.Length > 0) ? clips[Rand.Random(clips.Length)] : null;

			// no sound to play: stop the current one
			if (clip == null)
			{
				if (m_audioSourceAdded)
				{
					m_audioSourceAdded = false;
					Sound.RemoveGame3DSound(m_audioSource);
				}
				return;
			}

			// play the sound
			int priority = GetSoundPriority(soundType);
			m_audioSource.enabled = true;
			Sound.PlayGame3DSoundClip(m_audioSource, clip, loop, priority);
			m_audioSourceAdded = true;
		}

		/// <summary>
		/// An explosion sends pieces in a random upward spread and leaves a blood decal.
		/// </summary>
		private void Fragmentate()
		{
			Fragmentate(Vector3.zero, _ExplodePiecesImpulse, true);
		}

		/// <summary>
		/// Replaces the body with pieces that reuse its current material, so frozen pieces look
		/// frozen. With a direction, each piece flies along it turned by a random angle scaled by
		/// 15 per axis; otherwise upward with random spread. Torque is 5% of the impulse, for
		/// example 0.5 for an impulse of 10. Then the hat is dropped if still attached, blood is
		/// placed, and attached objects and fire are hidden.
		/// </summary>
		private void Fragmentate(Vector3 direction, float impulse, bool bloodDecal)
		{
			if (m_sectorManager == null)
				return;

			Material material = null;
			if (m_skinnedRenderer)
			{
				m_skinnedRenderer.enabled = false;
				material = m_skinnedRenderer.material;
			}

			bool haveHorizontalDirection = direction != Vector3.zero;

			Vector3 position = m_transform.position + new Vector3(0, 1.4f, 0);
			foreach (GameObject go in _ExplodePieces)
			{
				if (!go)
					continue;

				GameObject piece = m_sectorManager.Spawn(go, position, Quaternion.Euler(Rand.Value * 360f, Rand.Value * 360f, Rand.Value * 360f));
				if (!piece)
					continue;

				if (piece.renderer)
					piece.renderer.material = material;

				if (!piece.rigidbody)
					continue;

				Vector3 dir = haveHorizontalDirection ?
					Quaternion.Euler(new Vector3(Rand.Value_2S * 15f, Rand.Value_2S * 15f, Rand.Value_2S * 15f)) * direction :
					new Vector3(Rand.Value - 0.5f, Rand.Value + 0.5f, Rand.Value - 0.5f);

				piece.rigidbody.AddForce(dir * impulse, ForceMode.Impulse);
				piece.rigidbody.AddTorque(dir * (impulse * 0.05f), ForceMode.Impulse);
			}

			// Drops the hat only if it is still attached.
			if (m_hat && m_hat.parent)
			{
				Vector3 dir = new Vector3(Rand.Value - 0.5f, 0.1f, Rand.Value - 0.5f);
				dir.Normalize();
				DropHat(dir, _HatImpulse, _HatImpulse * 0.1f);
			}

			if (bloodDecal && _BloodDecal)
			{
				Vector3 floorPos = m_transform.position;
				// The floor decal is placed only when the root is within 0.5 of the recorded
				// ground level.
				if (Mathf.Abs(floorPos.y - m_groundLevel) < 0.5f)
				{
					floorPos.y = m_groundLevel + SHADOW_DECAL_HEIGHT;
					m_sectorManager.Spawn(_BloodDecal, floorPos, Quaternion.Euler(0, Rand.Value * 360f, 0));
				}
			}

			foreach(GameObject go in m_objectsToDestroy)
			{
				if (go)
					go.SetActive(false);
			}

			if (m_fireEffect)
				m_fireEffect.gameObject.SetActive(false);
		}

		/// <summary>
		/// Returns the hat to a passive, attached state: kinematic, collider off, body material. It
		/// reparents to the head only when the hat is loose, so an attached hat keeps its local
		/// pose.
		/// </summary>
		private void ResetHat()
		{
			if (!m_hat)
				return;

			if (m_hat.rigidbody)
				m_hat.rigidbody.isKinematic = true;

			if (m_hat.collider)
				m_hat.collider.enabled = false;

			if (m_hatRenderer)
				m_hatRenderer.material = m_originalMaterial;

			if (m_hat.parent == null && m_head)
			{
				m_hat.parent = m_head;
				m_hat.localPosition = Vector3.zero;
				m_hat.localRotation = Quaternion.identity;
			}
		}

		/// <summary>
		/// Damage lands only if the target is still in range at the moment of the hit.
		/// </summary>
		private void AnimationEvent_Hit()
		{
			if (!hasTarget)
				return;

			Vector3 targetVector = GetTargetVector();
			float distanceSq = targetVector.sqrMagnitude;
			if (distanceSq <= m_attackDistanceSq)
				m_target.Hurt(_Damage, targetVector.normalized, false);
		}

		/// <summary>
		/// ManualUpdate then decides between another swing and walking.
		/// </summary>
		private void AnimationEvent_AttackFinished()
		{
			SetState(State.AttackFinished);
		}

		/// <summary>
		/// Blood is deferred to the next ManualUpdate, which spawns the decal and finishes the
		/// death.
		/// </summary>
		private void AnimationEvent_ShowBlood()
		{
			m_showBlood = true;
		}
	}
}
