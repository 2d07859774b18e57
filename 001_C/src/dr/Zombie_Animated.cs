/*
 * Runs one zombie enemy. A state machine, advanced once per frame, takes it from idle through
 * turning, chasing and attacking a target. The damage entry points Hurt, Explode, HeadShot and
 * Freeze push it into one of several death states. Awake caches components, bones, the
 * headless-mesh bone order, an optional hat, a fire effect, a shadow decal and an audio source,
 * then leaves the zombie inert in Spawning. Reset readies it for each life, undoing what the last
 * death changed, and Deactivate tears down what was attached. Callers hand over a target through
 * Attack and a spawner through SetSectorManager, then drive ManualUpdate, while animation events
 * deal hits, end attacks and trigger blood.
 */
using UnityEngine;
using System.Collections.Generic;
using Game.Track;

namespace dr
{
    [RequireComponent(typeof(Rigidbody))]
    public class Zombie_Animated : Enemy
    {
        /// <summary>
        /// States read by ManualUpdate and entered only through SwitchState, which runs each
        /// state's entry actions once. Hurt2, HeadShotDeath, Dying, Stunned and Frozen are death
        /// states. Finished marks the body as done, and Exploding follows a frozen body shattering.
        /// </summary>
        private enum ZombieState : int
        {
            Spawning = 0,
            Idle = 1,
            Turning = 2,
            Chasing = 3,
            Aiming = 4,
            /// <summary>
            /// Transient: set when the attack clip ends, and left on the next ManualUpdate for
            /// Chasing or Aiming.
            /// </summary>
            Attacking = 5,
            Hurt2 = 6,
            HeadShotDeath = 7,
            Stunned = 8,
            Dying = 9,
            Finished = 10,
            Frozen = 11,
            Exploding = 12,
        }

        /// <summary>
        /// Picks a clip list in PlaySound and a priority in GetSoundPriority. None has no clips, so
        /// playing it stops whatever this zombie is playing.
        /// </summary>
        private enum ZombieSoundType : int
        {
            None = 0,
            IdleSound = 1,
            AttackSound = 2,
            DeathSound = 3,
            HeadshotSound = 4,
            FrozenBreakSound = 5,
            BurstSound = 6,
        }

        public EnemyType _EnemyType;
        public GameObject _Mesh;
        public ZombieAnimations _Animations;
        public ZombieSounds _Sounds;
        public GameObject HatPrefab;
        /// <summary>
        /// Chance of a hat, clamped to 0..1 in Awake.
        /// </summary>
        public float _HatProbability;
        public float _HatImpulse;
        public Mesh _NoHeadMesh;
        public GameObject _NoHeadPrefab;
        public Material _FrozenMaterial;
        /// <summary>
        /// Base health. Reset scales it by its multiplier, and Explode uses its negative as the
        /// overkill threshold for bursting.
        /// </summary>
        public int _Health;
        /// <summary>
        /// Scales only damage taken through Explode.
        /// </summary>
        public float _ExplosionDamageMultiplier;
        public GameObject _HurtParticles;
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
        public float _FrozenPiecesImpulse;
        public float _Damage;
        public float _WalkSpeed;
        public float _AttackDistance;
        public float _AttackFromHeight;
        /// <summary>
        /// Distance to the target that wakes an idle zombie; also the audio source's max distance.
        /// </summary>
        public float _ActivationDistance;
        public float _TurnSpeed;
        public GameObject _ShadowDecal;
        public Transform _ShadowBone;
        public Material _FrozenShadowMaterial;
        public float _KickImpulse;
        private Rigidbody _rigidBody;
        private CapsuleCollider _capsuleCollider;
        private Vector3 _capsuleCenter;
        /// <summary>
        /// Collider center for a body lying dead, computed in Awake from the sampled death pose.
        /// </summary>
        private Vector3 _capsuleCenterDead;
        private float _capsuleHeight;
        private const float ShadowOffset = 0.02f;
        private const float _BoneMass = 0.5f;
        private Transform _hat;
        private Renderer _hatRenderer;
        private AudioSource _sound;
        /// <summary>
        /// True while this zombie's source plays a sound it started through Sound.Play3D, so
        /// Deactivate and FadeOut stop only its own sound.
        /// </summary>
        private bool _soundLocal;
        private ZombieAnimation _animation;
        private Transform _headBone;
        private Transform _chestBone;
        /// <summary>
        /// Holds the current yaw in degrees while turning, seeded from the transform on entering
        /// Turning and stepped toward the target each frame.
        /// </summary>
        private float _yVelocity;
        private SkinnedMeshRenderer _meshRenderer;
        private Material _sharedMaterial;
        private Mesh _sharedMesh;
        private Transform[] _sharedBones;
        /// <summary>
        /// Renderer bones reordered to match the headless mesh's bone names. Stays null if Awake
        /// could not match every name, in which case HeadShot keeps the full mesh.
        /// </summary>
        private Transform[] _noHeadBones;
        private float _activationDistanceSquared;
        private float _attackDistanceSquared;
        /// <summary>
        /// Current health as a float, so scaled damage keeps fractions. At or below zero the zombie
        /// counts as dead.
        /// </summary>
        private float _health;
        private Transform _particleEmitterTransform;
        private Transform _shadowTransform;
        private Renderer _shadowRenderer;
        private Material _sharedShadowMaterial;
        /// <summary>
        /// Top of the last environment collider touched; shadow and blood decals are placed just
        /// above it.
        /// </summary>
        private float _floorY;
        /// <summary>
        /// Remembered so that repeated contacts with the same floor don't re-read its bounds.
        /// </summary>
        private Collider _floorCollider;
        private ISectorManager_Spawn _sectorManager;
        /// <summary>
        /// Set by the ShowBlood animation event and consumed by the next ManualUpdate.
        /// </summary>
        private bool _showBlood;
        /// <summary>
        /// Objects handed over by AttachGameObject. They are hidden when the body bursts and
        /// destroyed on Deactivate.
        /// </summary>
        private List<GameObject> _attachedGameObjects;
        private int _environmentLayer;
        private ZombieState _state;

        /// <summary>
        /// Falls back to the root position when the head bone was not found in Awake; chestPosition
        /// below does the same with the chest bone.
        /// </summary>
        public override Vector3 headPosition
        {
            get
            {
                if (_headBone)
                {
                    return _headBone.position;
                }
                return _transform.position;
            }
        }

        public override Vector3 chestPosition
        {
            get
            {
                if (_chestBone)
                {
                    return _chestBone.position;
                }
                return _transform.position;
            }
        }

        public override float health
        {
            get
            {
                return _health;
            }
        }

        /// <summary>
        /// Runs once per instance and caches everything the per-life code needs. Missing children
        /// are logged and left null, and the rest of the class checks them before use. _disposed
        /// starts false, so Hurt and HeadShot ignore the zombie until Reset sets it.
        /// </summary>
        private void Awake()
        {
            _type = _EnemyType;
            _transform = transform;
            _disposed = false;
            _rigidBody = rigidbody;
            _capsuleCollider = GetComponent<CapsuleCollider>();
            if (_capsuleCollider)
            {
                _capsuleCenter = _capsuleCollider.center;
                _capsuleHeight = _capsuleCollider.height;
                // Starts equal to the live center, so the dead capsule still has a valid center if
                // the center child is missing.
                _capsuleCenterDead = _capsuleCenter;
            }
            _yVelocity = 0;
            _showBlood = false;
            _health = _Health;
            // Squared once so range checks can compare against sqrMagnitude without a square root;
            // an activation distance of 20 becomes 400.
            _activationDistanceSquared = _ActivationDistance * _ActivationDistance;
            _attackDistanceSquared = _AttackDistance * _AttackDistance;
            _soundLocal = false;
            _floorY = 0;
            _attachedGameObjects = new List<GameObject>();
            _environmentLayer = Layers.environment;
            _animation = new ZombieAnimation();
            if (_Mesh && _Mesh.animation && _Animations)
            {
                // Normal zombies pass _WalkSpeed/1.3, so a walk speed of 2.6 gives 2.0. Every
                // other type passes 1.0.
                _animation.Initialize(_Mesh.animation, _Animations, (_type == EnemyType.Normal) ? _WalkSpeed/1.3f : 1.0f);
            }
            _meshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
            if (_meshRenderer)
            {
                // At each quality setting, fat zombies get one step more bone influences than
                // other types.
                if (_type == EnemyType.Fat)
                {
                    _meshRenderer.quality = Quality.highSkinQuality ? SkinQuality.Bone4 : SkinQuality.Bone2;
                }
                else
                {
                    _meshRenderer.quality = Quality.highSkinQuality ? SkinQuality.Bone2 : SkinQuality.Bone1;
                }
                // Kept so Reset and AttachHat can restore the material after Freeze swaps in the
                // frozen one. Mesh and bones are kept so Reset can undo a head shot.
                _sharedMaterial = _meshRenderer.material;
                _sharedMesh = _meshRenderer.sharedMesh;
                _sharedBones = _meshRenderer.bones;
                // The headless mesh can only be swapped in with a bone array rebuilt from this
                // renderer's bones in the mesh's own name order. The name count has to equal the
                // renderer's bone count.
                if (_NoHeadMesh && _NoHeadPrefab)
                {
                    MeshBoneCache.CacheBoneNames(_NoHeadPrefab, _NoHeadMesh);
                    string[] headlessMeshBoneNames = MeshBoneCache.GetBoneNames(_NoHeadMesh);
                    if (headlessMeshBoneNames == null)
                    {
                        GameLog.LogError(StringTable.GetString55() + _NoHeadMesh.name);
                    }
                    else if (headlessMeshBoneNames.Length != _meshRenderer.bones.Length)
                    {
                        GameLog.LogError(StringTable.GetString56() + name + StringTable.GetString57() + _NoHeadMesh.name);
                    }
                    else
                    {
                        List<Transform> bonesForMesh = new List<Transform>(headlessMeshBoneNames.Length);
                        bool failed = false;
                        // Linear search per name. The first unmatched name aborts the rebuild and
                        // leaves _noHeadBones null.
                        foreach (string boneString in headlessMeshBoneNames)
                        {
                            bool found = false;
                            foreach (Transform boneTransform in _meshRenderer.bones)
                            {
                                if (boneString == boneTransform.name)
                                {
                                    bonesForMesh.Add(boneTransform);
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                failed = true;
                                GameLog.LogError(StringTable.GetString58() + boneString + StringTable.GetString59() + name);
                                break;
                            }
                        }
                        if (!failed)
                        {
                            _noHeadBones = bonesForMesh.ToArray();
                        }
                    }
                }
                else if (_type != EnemyType.Fat)
                {
                    // Only non-fat types report a missing headless setup.
                    GameLog.LogError(StringTable.GetString54() + name);
                }
            }
            {
                // The head bone found here anchors headPosition, the sound source, the hat and the
                // head-shot effects.
                GameObject findObject = ComponentAccessor.GetChildByName(StringTable.GetString60(), gameObject);
                if (!findObject)
                {
                    GameLog.LogError(StringTable.GetString61() + gameObject.name + StringTable.GetString62());
                }
                else
                {
                    _headBone = findObject.transform;
                }
            }
            {
                GameObject findObject = ComponentAccessor.GetChildByName(StringTable.GetString63(), gameObject);
                if (!findObject)
                {
                    GameLog.LogError(StringTable.GetString61() + gameObject.name + StringTable.GetString64());
                }
                else
                {
                    _chestBone = findObject.transform;
                }
            }
            GameObject centerObject = ComponentAccessor.GetChildByName(StringTable.GetString65(), gameObject);
            if (!centerObject)
            {
                GameLog.LogError(StringTable.GetString61() + gameObject.name + StringTable.GetString66());
            }
            else
            {
                // The death pose is sampled first, so the center child's position is read where it
                // lies in that pose. Converted to local space, it becomes the center of the
                // shortened dead capsule.
                _animation.SampleDeathPose();
                _capsuleCenterDead = _transform.worldToLocalMatrix.MultiplyPoint3x4(centerObject.transform.position);
                // Height is pinned to half the live center's height, so a live center at 0.9 gives
                // 0.45, matching the half-height capsule that SetIsDead applies.
                _capsuleCenterDead.y = _capsuleCenter.y * 0.5f;
            }
            {
                // This child is only checked for and logged; nothing is stored.
                GameObject findObject = ComponentAccessor.GetChildByName(StringTable.GetString67(), gameObject);
                if (!findObject)
                {
                    GameLog.LogError(StringTable.GetString61() + gameObject.name + StringTable.GetString68());
                }
            }
            if (_Sounds && _Sounds._AudioSource)
            {
                // Each zombie gets its own audio source instance, parented to the head (or the
                // root if no head was found) so its 3D sound follows the body.
                _sound = Instantiate(_Sounds._AudioSource) as AudioSource;
                if (_sound)
                {
                    _sound.transform.parent = _headBone ? _headBone : _transform;
                    _sound.transform.localPosition = Vector3.zero;
                    _sound.transform.localRotation = Quaternion.identity;
                    _sound.playOnAwake = false;
                    _sound.maxDistance = _ActivationDistance;
                }
            }
            {
                if (HatPrefab && Quality.zombieHats && _headBone)
                {
                    // A hat prefab on the wrong layer is logged and not spawned.
                    if (LayerMask.NameToLayer(StringTable.GetString69()) != HatPrefab.layer)
                    {
                        GameLog.LogError(StringTable.GetString70() + HatPrefab.name + StringTable.GetString71());
                    }
                    else
                    {
                        float hatProb = Mathf.Clamp01(_HatProbability);
                        // With a probability of 0.3, a roll of Rand.Value at or below 0.3 spawns
                        // the hat. The roll happens only here, so the hat, or its absence, lasts
                        // for every life of this instance.
                        if (Rand.Value <= hatProb)
                        {
                            GameObject newHat = Instantiate(HatPrefab) as GameObject;
                            if (newHat)
                            {
                                _hat = newHat.transform;
                                _hatRenderer = newHat.GetComponentInChildren<Renderer>();
                                AttachHat();
                            }
                        }
                    }
                }
            }
            {
                // The fire effect sits on the center child. ManualUpdate resets its world rotation
                // every frame so it doesn't turn with the body.
                if (_FireEffect && Quality.particles && centerObject)
                {
                    GameObject newParticles = Instantiate(_FireEffect) as GameObject;
                    if (newParticles)
                    {
                        _particleEmitterTransform = newParticles.transform;
                        _particleEmitterTransform.parent = centerObject.transform;
                        _particleEmitterTransform.localPosition = Vector3.zero;
                        _particleEmitterTransform.localRotation = Quaternion.identity;
                    }
                }
            }
            {
                // The shadow decal is parented to the root, but Reset and ManualUpdate move it
                // under _ShadowBone at floor height.
                if (Quality.enemyShadowDecals && _ShadowDecal && _ShadowBone)
                {
                    GameObject newShadow = Instantiate(_ShadowDecal) as GameObject;
                    if (newShadow)
                    {
                        _shadowTransform = newShadow.transform;
                        _shadowTransform.parent = _transform;
                        _shadowTransform.localPosition = new Vector3(0, ShadowOffset, 0);
                        _shadowTransform.localRotation = Quaternion.identity;
                        _shadowRenderer = newShadow.GetComponentInChildren<Renderer>();
                        if (_shadowRenderer)
                        {
                            _sharedShadowMaterial = _shadowRenderer.material;
                        }
                    }
                }
            }
            // No ManualUpdate case handles Spawning, so the zombie stays inert until Reset
            // switches it to Idle.
            _state = ZombieState.Spawning;
        }

        /// <summary>
        /// Needed before death effects work: head-shot pieces, burst pieces and blood decals are
        /// only spawned through it, and each of those paths skips or returns when it is null.
        /// </summary>
        public void SetSectorManager(ISectorManager_Spawn sectorManager)
        {
            _sectorManager = sectorManager;
        }

        /// <summary>
        /// Prepares the zombie for a new life and undoes what the previous death changed. Setting
        /// _disposed to true is what lets Hurt, HeadShot and SetIsDead act again.
        /// </summary>
        public override void Reset(float healthMultiplier)
        {
            // With _Health 100 and a multiplier of 1.5, the zombie starts at 150.
            _health = _Health * healthMultiplier;
            _disposed = true;
            _attackTarget = null;
            _showBlood = false;
            _floorCollider = null;
            if (_type == EnemyType.Fat)
            {
                // Restores the fat layer, which a frozen death swaps for the plain enemy layer.
                gameObject.layer = Layers.enemyFat;
            }
            if (_meshRenderer)
            {
                // A head shot swaps both the mesh and the bone array; they are restored together
                // because the bone order must match the mesh.
                if (_meshRenderer.sharedMesh != _sharedMesh)
                {
                    _meshRenderer.sharedMesh = _sharedMesh;
                    _meshRenderer.bones = _sharedBones;
                }
                if (_meshRenderer.material != _sharedMaterial)
                {
                    _meshRenderer.material = _sharedMaterial;
                }
                _meshRenderer.enabled = true;
            }
            if (_capsuleCollider)
            {
                _capsuleCollider.center = _capsuleCenter;
                _capsuleCollider.height = _capsuleHeight;
                _capsuleCollider.enabled = true;
                // SetIsDead may have made the body kinematic and shrunk or disabled the capsule.
                _rigidBody.isKinematic = false;
            }
            AttachHat();
            if (_particleEmitterTransform)
            {
                _particleEmitterTransform.rotation = Quaternion.identity;
                _particleEmitterTransform.gameObject.SetActive(true);
            }
            // SwitchState ignores a switch to the current state, so Idle's pose sampling only runs
            // when the previous life ended in another state.
            SwitchState(ZombieState.Idle);
            _transform.position += new Vector3(0, 0.01f, 0);
            _rigidBody.velocity = Vector3.zero;
            _rigidBody.angularVelocity = Vector3.zero;
            if (_shadowTransform)
            {
                _shadowTransform.gameObject.SetActive(true);
                // Snaps the shadow under the shadow bone at the current root height, since _floorY
                // may still hold the previous life's floor.
                Vector3 shadowPosition = _ShadowBone.position;
                shadowPosition.y = _transform.position.y + ShadowOffset;
                _shadowTransform.position = shadowPosition;
                if (_shadowRenderer)
                {
                    _shadowRenderer.material = _sharedShadowMaterial;
                }
            }
        }

        /// <summary>
        /// Puts the hat back on the head, stops only a sound this zombie started, and destroys
        /// every attached object. The list is cleared so the next life starts empty.
        /// </summary>
        public override void Deactivate()
        {
            AttachHat();
            if (_particleEmitterTransform)
            {
                _particleEmitterTransform.rotation = Quaternion.identity;
            }
            _floorCollider = null;
            if (_sound)
            {
                if (_soundLocal)
                {
                    Sound.Stop3D(_sound);
                    _soundLocal = false;
                }
                _sound.enabled = false;
            }
            foreach (GameObject go in _attachedGameObjects)
            {
                if (go)
                {
                    Destroy(go);
                }
            }
            _attachedGameObjects.Clear();
        }

        public override void CacheAll()
        {
            // Only the idle animation is reset here; the rest of the per-life state is handled by
            // Reset.
            _animation.ResetIdle();
        }

        public override void Attack(IAttackTarget target)
        {
            // The target is read by the state machine and by AnimationEvent_Hit.
            _attackTarget = target;
        }

        /// <summary>
        /// Has no effect for this enemy.
        /// </summary>
        public override void SetRandomWalkMode(bool enable)
        {
        }

        public override bool Hurt(float amount, Vector3 direction, bool fragmentOnDeath)
        {
            // Blood is shown by default.
            return Hurt(amount, direction, fragmentOnDeath, true);
        }

        /// <summary>
        /// Returns true only for the hit that kills. Hits on a zombie that is not alive, or with
        /// zero or negative damage, do nothing and return false. A kill without fragmenting falls
        /// into Hurt2; a fragmenting kill bursts the body into pieces and enters Dying.
        /// </summary>
        public override bool Hurt(float amount, Vector3 direction, bool fragmentOnDeath, bool showBlood)
        {
            if (!_disposed || amount <= 0)
            {
                return false;
            }
            _health -= amount;
            if (showBlood)
            {
                // Particles appear 1.4 above the root, moved against the hit direction by
                // _HurtParticlesApartDistance.
                Particles.EmitParticles(_HurtParticles, _transform.position + new Vector3(0, 1.4f, 0) + direction * -_HurtParticlesApartDistance);
            }
            if (_health > 0)
            {
                _animation.PlayHurt();
                return false;
            }
            if (!fragmentOnDeath)
            {
                SwitchState(ZombieState.Hurt2);
            }
            else
            {
                // TearOffHat hides the mesh, spawns burst pieces in random upward directions and
                // drops a blood decal.
                TearOffHat();
                SwitchState(ZombieState.Dying);
                PlaySound(ZombieSoundType.BurstSound);
            }
            return true;
        }

        /// <summary>
        /// Knock-back variant: the impulse is applied on every accepted hit, not only the killing
        /// one. A kill with knockDown enters Stunned, so the body slides until it slows down and
        /// then finishes.
        /// </summary>
        public override bool Hurt(float amount, Vector3 direction, float impulse, bool knockDown)
        {
            if (!_disposed || amount <= 0)
            {
                return false;
            }
            _health -= amount;
            Particles.EmitParticles(_HurtParticles, _transform.position + new Vector3(0, 1.4f, 0) + direction * -_HurtParticlesApartDistance);
            _rigidBody.AddForce(direction * impulse, ForceMode.Impulse);
            if (_health > 0)
            {
                _animation.PlayHurt();
                return false;
            }
            SwitchState(knockDown ? ZombieState.Stunned : ZombieState.Hurt2);
            return true;
        }

        /// <summary>
        /// Explosions skip the alive check, so a frozen zombie can still be burst; only a Dying
        /// zombie or zero damage is ignored. Overkill decides the outcome. With _Health 100 and a
        /// multiplier of 2, 60 damage leaves -20, and the zombie dies in place turned against the
        /// blast. 120 damage leaves -140, at or below -100, and the body bursts.
        /// </summary>
        public override bool Explode(float amount, Vector3 fromDirection)
        {
            if (amount <= 0 || _state == ZombieState.Dying)
            {
                return false;
            }
            _health -= amount * _ExplosionDamageMultiplier;
            if (_health > 0)
            {
                Particles.EmitParticles(_HurtParticles, _transform.position + new Vector3(0, 1.4f, 0) + fromDirection * -_HurtParticlesApartDistance);
                _animation.PlayHurt();
                return false;
            }
            // A frozen zombie always skips this branch and bursts, without the explode particles.
            if (_health > -_Health && _state != ZombieState.Frozen)
            {
                Particles.EmitParticles(_HurtParticles, _transform.position + new Vector3(0, 1.4f, 0) + fromDirection * -_HurtParticlesApartDistance);
                AlignToDirection(fromDirection);
                SwitchState(ZombieState.Hurt2);
                return true;
            }
            if (_state != ZombieState.Frozen)
            {
                Particles.EmitParticles(_ExplodeParticles, _transform.position + new Vector3(0, 1.4f, 0));
            }
            // For a frozen zombie SetIsDead has already run, so entering Dying changes no
            // collider.
            TearOffHat();
            SwitchState(ZombieState.Dying);
            return true;
        }

        /// <summary>
        /// Ignored unless alive. The headless mesh is swapped in only if its bone list was rebuilt
        /// in Awake, and pieces need both the head bone and the sector manager.
        /// </summary>
        public override void HeadShot()
        {
            if (!_disposed)
            {
                return;
            }
            if (_NoHeadMesh && _meshRenderer && _noHeadBones != null)
            {
                _meshRenderer.sharedMesh = _NoHeadMesh;
                _meshRenderer.bones = _noHeadBones;
            }
            if (_headBone)
            {
                Vector3 headPosition = _headBone.position;
                Particles.EmitParticles(_HeadShotParticles, _headBone.position);
                if (_sectorManager != null)
                {
                    foreach (GameObject go in _HeadShotPieces)
                    {
                        if (go)
                        {
                            GameObject newPart = _sectorManager.Spawn(go, headPosition, Quaternion.identity);
                            if (newPart && newPart.rigidbody)
                            {
                                // Each piece gets its own random direction, with horizontal parts
                                // centered on zero and an upward part of Rand.Value * 0.5 + 1. The
                                // same vector drives both force and torque.
                                Vector3 direction = new Vector3(Rand.Value - 0.5f, Rand.Value * 0.5f + 1f, Rand.Value - 0.5f);
                                newPart.rigidbody.AddForce(direction * _HeadShotPiecesImpulse, ForceMode.Impulse);
                                newPart.rigidbody.AddTorque(direction * _HeadShotPiecesImpulse, ForceMode.Impulse);
                            }
                        }
                    }
                }
            }
            // Forced to zero so health reads dead however much was left.
            _health = 0;
            SwitchState(ZombieState.HeadShotDeath);
        }

        /// <summary>
        /// Unlike the other damage paths, this does not check the alive flag. The frozen material
        /// goes on body and hat, the frozen shadow material on the shadow, and the fire effect is
        /// hidden. The body then waits in Frozen until an enemy contact shatters it or Explode
        /// bursts it.
        /// </summary>
        public override void Freeze()
        {
            _health = 0;
            if (_FrozenMaterial)
            {
                if (_meshRenderer)
                {
                    _meshRenderer.material = _FrozenMaterial;
                }
                if (_hatRenderer)
                {
                    _hatRenderer.material = _FrozenMaterial;
                }
            }
            if (_FrozenShadowMaterial && _shadowRenderer)
            {
                _shadowRenderer.material = _FrozenShadowMaterial;
            }
            if (_particleEmitterTransform)
            {
                _particleEmitterTransform.gameObject.SetActive(false);
            }
            SwitchState(ZombieState.Frozen);
        }

        public override void AttachGameObject(GameObject go)
        {
            // Null objects are ignored.
            if (go)
            {
                _attachedGameObjects.Add(go);
            }
        }

        public override void FadeOut(float time)
        {
            // Fades only a sound this zombie started, and clears the flag so Deactivate won't stop
            // it again.
            if (_soundLocal)
            {
                _soundLocal = false;
                Sound.FadeOut3D(_sound, time);
            }
        }

        /// <summary>
        /// Advances the state machine by dt, then handles a pending ShowBlood event and keeps the
        /// fire effect and shadow in place. States with no case here, such as the death states,
        /// Frozen and Finished, only get the bookkeeping after the switch.
        /// </summary>
        public override void ManualUpdate(float dt)
        {
            switch (_state)
            {
                case ZombieState.Idle:
                    // With no target, angular velocity is zeroed so the body does not spin.
                    if (!hasTarget)
                    {
                        _rigidBody.angularVelocity = Vector3.zero;
                    }
                    else
                    {
                        // Uses the plain root-to-target distance, unlike Chasing, which measures
                        // from _AttackFromHeight above the root.
                        Vector3 toPlayer = _transform.position - _attackTarget.position;
                        if (toPlayer.sqrMagnitude <= _activationDistanceSquared)
                        {
                            SwitchState(ZombieState.Turning);
                        }
                    }
                    break;
                // With _TurnSpeed 180 and dt 0.02, the step is 3.6 degrees. Turning from 350
                // toward a target yaw of 10, DeltaAngle gives 20, so the yaw moves to 353.6 this
                // frame. Once the remaining gap is 3.6 or less, the yaw snaps to the target and
                // Chasing begins.
                case ZombieState.Turning:
                    {
                        float playerYAngle = DirectionToPlayerYAngle();
                        float step = _TurnSpeed * dt;
                        float playerDeltaAngle = Mathf.DeltaAngle(_yVelocity, playerYAngle);
                        if (Mathf.Abs(playerDeltaAngle) <= step)
                        {
                            _yVelocity = playerYAngle;
                            SwitchState(ZombieState.Chasing);
                        }
                        else
                        {
                            _yVelocity += Mathf.Sign(playerDeltaAngle) * step;
                        }
                        Quaternion newRotation = Quaternion.AngleAxis(_yVelocity, Vector3.up);
                        _rigidBody.MoveRotation(newRotation);
                    }
                    break;
                case ZombieState.Chasing:
                    if (!hasTarget)
                    {
                        SwitchState(ZombieState.Idle);
                        break;
                    }
                    {
                        // Measured from _AttackFromHeight above the root, so the target's height
                        // counts toward the attack range.
                        Vector3 toPlayer = DirectionToPlayer();
                        if (toPlayer.sqrMagnitude < _attackDistanceSquared)
                        {
                            SwitchState(ZombieState.Aiming);
                        }
                        else
                        {
                            // Flattened so the body turns only about the vertical axis.
                            toPlayer.y = 0;
                            Quaternion toPlayerRotation = Quaternion.LookRotation(toPlayer.normalized);
                            _rigidBody.MoveRotation(toPlayerRotation);
                            Vector3 velocity = toPlayerRotation * new Vector3(0, 0, _WalkSpeed);
                            // The current vertical velocity is kept, so walking does not cancel
                            // gravity or a fall.
                            velocity.y = _rigidBody.velocity.y;
                            _rigidBody.velocity = velocity;
                        }
                    }
                    break;
                case ZombieState.Aiming:
                    if (!hasTarget)
                    {
                        SwitchState(ZombieState.Idle);
                        break;
                    }
                    {
                        Vector3 toPlayer = DirectionToPlayer();
                        toPlayer.y = 0;
                        // Here the rotation is written to the transform directly instead of
                        // through the rigidbody.
                        _transform.rotation = Quaternion.LookRotation(toPlayer.normalized);
                    }
                    break;
                case ZombieState.Attacking:
                    {
                        // Reached only after the attack clip ends, and picks the next state at
                        // once. Going back to Aiming counts as a state change, so the attack
                        // animation and sound replay for the next swing.
                        Vector3 toPlayer = _attackTarget.position - _transform.position;
                        if (toPlayer.sqrMagnitude > _attackDistanceSquared)
                        {
                            SwitchState(ZombieState.Chasing);
                        }
                        else
                        {
                            SwitchState(ZombieState.Aiming);
                        }
                    }
                    break;
                case ZombieState.Stunned:
                    // Finishes once speed drops below 0.5, that is 0.25 squared.
                    if (_rigidBody.velocity.sqrMagnitude < 0.25f)
                    {
                        SwitchState(ZombieState.Finished);
                    }
                    break;
            }
            // The decal spawns only if the chosen point is within 0.5 of the last floor top, so a
            // body that fell off the floor leaves no decal. Head-shot and Hurt2 deaths move to
            // Finished here; other states stay as they are.
            if (_showBlood)
            {
                _showBlood = false;
                switch (_state)
                {
                    case ZombieState.HeadShotDeath:
                        if (_HeadShotBloodDecal && _headBone && _sectorManager != null)
                        {
                            Vector3 position = _headBone.position;
                            if (Mathf.Abs(position.y - _floorY) < 0.5f)
                            {
                                position.y = _floorY + ShadowOffset;
                                _sectorManager.Spawn(_HeadShotBloodDecal, position, Quaternion.Euler(0, Rand.Value * 360, 0));
                            }
                        }
                        SwitchState(ZombieState.Finished);
                        break;
                    default:
                        if (_BloodDecal && _headBone && _sectorManager != null)
                        {
                            // Placed halfway between the root and the head.
                            Vector3 position = (_transform.position + _headBone.position) * 0.5f;
                            if (Mathf.Abs(position.y - _floorY) < 0.5f)
                            {
                                position.y = _floorY + ShadowOffset;
                                _sectorManager.Spawn(_BloodDecal, position, Quaternion.Euler(0, Rand.Value * 360, 0));
                            }
                        }
                        if (_state == ZombieState.Hurt2)
                        {
                            SwitchState(ZombieState.Finished);
                        }
                        break;
                }
            }
            if (_particleEmitterTransform)
            {
                // Reset to identity world rotation each frame so the effect does not rotate with
                // the body.
                _particleEmitterTransform.rotation = Quaternion.identity;
            }
            if (_shadowTransform)
            {
                // Hidden once the root is more than 0.1 below the floor top, for example a floor
                // at 0 and a root at -0.15. OnCollisionEnter shows it again on touching a new
                // environment collider.
                if (_transform.position.y + 0.1f < _floorY)
                {
                    _shadowTransform.gameObject.SetActive(false);
                }
                else
                {
                    Vector3 shadowPosition = _ShadowBone.position;
                    shadowPosition.y = _floorY + ShadowOffset;
                    _shadowTransform.position = shadowPosition;
                }
            }
        }

        /// <summary>
        /// A new environment collider's top becomes _floorY. Kickable rigidbodies are pushed along
        /// the negated first contact normal at the contact point. Contact with another enemy
        /// shatters a frozen zombie, or, while this one is Stunned, deals heavy damage to the other
        /// enemy.
        /// </summary>
        private void OnCollisionEnter(Collision collision)
        {
            int collisionLayer = collision.gameObject.layer;
            // Repeat contact with the same floor collider skips this branch and falls through to
            // the other layer checks.
            if (_floorCollider != collision.collider && collisionLayer == _environmentLayer)
            {
                _floorCollider = collision.collider;
                _floorY = collision.collider.bounds.max.y;
                if (_shadowTransform)
                {
                    _shadowTransform.gameObject.SetActive(true);
                }
            }
            else if (collisionLayer == Layers.kickable && collision.rigidbody)
            {
                collision.rigidbody.AddForceAtPosition(-collision.contacts[0].normal * _KickImpulse, collision.contacts[0].point, ForceMode.Impulse);
            }
            else if (collisionLayer == Layers.enemy)
            {
                if (_state == ZombieState.Frozen)
                {
                    Vector3 direction = (_transform.position - collision.transform.position).normalized;
                    // The float overload throws the hat with ten times the hat impulse. The bool
                    // overload spawns body pieces around the direction away from the other enemy,
                    // without a blood decal.
                    AttachHatRigidbody(direction, _HatImpulse * 10, _HatImpulse);
                    AttachHatRigidbody(direction, _FrozenPiecesImpulse, false);
                    SwitchState(ZombieState.Exploding);
                }
                else if (_state == ZombieState.Stunned)
                {
                    Enemy otherEnemy = collision.gameObject.GetComponent<Enemy>();
                    if (otherEnemy)
                    {
                        Vector3 hitDirection = (collision.transform.position - _transform.position).normalized;
                        // Deals 10000 damage, without fragmenting and without blood particles.
                        otherEnemy.Hurt(10000f, hitDirection, false, false);
                    }
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            // The same shatter as the enemy-collision case, for enemy trigger volumes.
            if (_state == ZombieState.Frozen && other.gameObject.layer == Layers.enemyTrigger)
            {
                Vector3 direction = (_transform.position - other.transform.position).normalized;
                AttachHatRigidbody(direction, _HatImpulse * 10, _HatImpulse);
                AttachHatRigidbody(direction, _FrozenPiecesImpulse, false);
                SwitchState(ZombieState.Exploding);
            }
        }

        /// <summary>
        /// Yaw in degrees of the flat direction to the target, measured from +Z and negative toward
        /// -X, so it can be compared with the euler y used in Turning. Direction (1,0,0) gives
        /// acos(0) = 90, (-1,0,0) gives -90, and (0,0,-1) gives 180.
        /// </summary>
        private float DirectionToPlayerYAngle()
        {
            Vector3 toPlayer = _attackTarget.position - _transform.position;
            Vector2 onXZ = new Vector2(toPlayer.x, toPlayer.z);
            float cosAngleTo = onXZ.normalized.y;
            float result = Mathf.Acos(cosAngleTo) * Mathf.Rad2Deg;
            if (onXZ.x < 0)
            {
                result = -result;
            }
            return result;
        }

        /// <summary>
        /// Toggles behaviours and colliders on the object itself, but renderers on the object and
        /// all its children.
        /// </summary>
        private void EnableObject(GameObject go, bool enabled)
        {
            Behaviour[] behaviours = go.GetComponents<Behaviour>();
            foreach (Behaviour behaviour in behaviours)
            {
                behaviour.enabled = enabled;
            }
            Collider[] colliders = go.GetComponents<Collider>();
            foreach (Collider collider in colliders)
            {
                collider.enabled = enabled;
            }
            Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = enabled;
            }
        }

        /// <summary>
        /// Flattens the direction and turns the body to face opposite it.
        /// </summary>
        private void AlignToDirection(Vector3 direction)
        {
            direction.y = 0;
            direction.Normalize();
            Quaternion rotation = Quaternion.LookRotation(-direction, Vector3.up);
            _rigidBody.MoveRotation(rotation);
        }

        /// <summary>
        /// The only place _state changes. It runs the entry actions for the new state and does
        /// nothing when that state is already current, so entry sounds and animations fire once per
        /// change.
        /// </summary>
        private void SwitchState(ZombieState state)
        {
            if (state == _state)
            {
                return;
            }
            switch (state)
            {
                case ZombieState.Idle:
                    _animation.SampleIdlePose();
                    break;
                case ZombieState.Turning:
                    // Seeds the turn from the current yaw, so Turning starts from where the body
                    // faces.
                    _yVelocity = _transform.rotation.eulerAngles.y;
                    PlaySound(ZombieSoundType.IdleSound);
                    break;
                case ZombieState.Chasing:
                    _animation.PlayWalk();
                    break;
                case ZombieState.Aiming:
                    _animation.PlayAttack();
                    PlaySound(ZombieSoundType.AttackSound);
                    break;
                case ZombieState.Hurt2:
                    _animation.PlayDeath();
                    SetIsDead(state);
                    PlaySound(ZombieSoundType.DeathSound);
                    break;
                case ZombieState.HeadShotDeath:
                    _animation.PlayHeadShotDeath();
                    SetIsDead(state);
                    PlaySound(ZombieSoundType.HeadshotSound);
                    break;
                case ZombieState.Dying:
                    SetIsDead(state);
                    // PlaySound with None finds no clip, which stops this zombie's current sound.
                    PlaySound(ZombieSoundType.None);
                    break;
                case ZombieState.Stunned:
                    _animation.PlayDeath();
                    SetIsDead(state);
                    PlaySound(ZombieSoundType.DeathSound);
                    break;
                case ZombieState.Finished:
                    // Finished only clears the alive flag and leaves the body as it is.
                    _disposed = false;
                    break;
                case ZombieState.Frozen:
                    SetIsDead(state);
                    PlaySound(ZombieSoundType.None);
                    _animation.StopAnimation();
                    break;
                case ZombieState.Exploding:
                    PlaySound(ZombieSoundType.FrozenBreakSound);
                    break;
            }
            _state = state;
        }

        /// <summary>
        /// Acts only on the first death: it returns once _disposed is false, so a later death
        /// state, such as Dying after Frozen, changes no physics. Dying and every fat death except
        /// Frozen make the body kinematic and disable the capsule; other deaths keep a half-height
        /// capsule at the dead center. Frozen keeps the full capsule and moves a fat zombie to the
        /// plain enemy layer.
        /// </summary>
        private void SetIsDead(ZombieState dieState)
        {
            if (!_disposed)
            {
                return;
            }
            _disposed = false;
            _rigidBody.angularVelocity = Vector3.zero;
            if (_capsuleCollider)
            {
                if (dieState == ZombieState.Frozen)
                {
                    if (_type == EnemyType.Fat)
                    {
                        gameObject.layer = Layers.enemy;
                    }
                }
                else if (dieState == ZombieState.Dying || _type == EnemyType.Fat)
                {
                    _rigidBody.isKinematic = true;
                    _capsuleCollider.enabled = false;
                }
                else
                {
                    _capsuleCollider.height = _capsuleHeight * 0.5f;
                    _capsuleCollider.center = _capsuleCenterDead;
                }
            }
            switch (dieState)
            {
                // Head shots throw the hat harder and steeper (0.4 up) than other deaths (0.1 up),
                // with full torque instead of a tenth; Frozen leaves the hat on.
                case ZombieState.HeadShotDeath:
                    {
                        Vector3 direction = new Vector3(Rand.Value - 0.5f, 0.4f, Rand.Value - 0.5f);
                        direction.Normalize();
                        AttachHatRigidbody(direction, _HatImpulse * 10, _HatImpulse);
                    }
                    break;
                case ZombieState.Frozen:
                    break;
                default:
                    {
                        Vector3 direction = new Vector3(Rand.Value - 0.5f, 0.1f, Rand.Value - 0.5f);
                        direction.Normalize();
                        AttachHatRigidbody(direction, _HatImpulse, _HatImpulse * 0.1f);
                    }
                    break;
            }
        }

        /// <summary>
        /// Unparents the hat first, even if it has no rigidbody. With one, the hat is made dynamic,
        /// its collider is enabled, and it gets an impulse along dir plus a random torque scaled by
        /// torque.
        /// </summary>
        private void AttachHatRigidbody(Vector3 dir, float impulse, float torque)
        {
            if (!_hat)
            {
                return;
            }
            _hat.parent = null;
            if (!_hat.rigidbody)
            {
                return;
            }
            _hat.rigidbody.isKinematic = false;
            if (_hat.collider)
            {
                _hat.collider.enabled = true;
            }
            _hat.rigidbody.AddForce(dir * impulse, ForceMode.Impulse);
            Vector3 torqueVec = new Vector3(Rand.Value_2S, Rand.Value_2S, Rand.Value_2S);
            _hat.rigidbody.AddTorque(torqueVec * torque, ForceMode.Impulse);
        }

        /// <summary>
        /// Vector to the target from a point _AttackFromHeight above the root, used for range
        /// checks and as the hit direction.
        /// </summary>
        private Vector3 DirectionToPlayer()
        {
            Vector3 pos = _transform.position;
            pos.y = pos.y + _AttackFromHeight;
            return _attackTarget.position - pos;
        }

        /// <summary>
        /// Fat zombies rank 2 above normal ones for the same sound: a normal head shot gets 3, a
        /// fat death 4, and attack, burst and frozen break get 4 or 6. Types with no case, None
        /// included, get int.MinValue, but PlaySound never plays them.
        /// </summary>
        private int GetSoundPriority(ZombieSoundType soundType)
        {
            int priority = (_type == EnemyType.Fat) ? 2 : 0;
            switch (soundType)
            {
                case ZombieSoundType.IdleSound:
                    return priority + 1;
                case ZombieSoundType.DeathSound:
                    return priority + 2;
                case ZombieSoundType.HeadshotSound:
                    return priority + 3;
                case ZombieSoundType.FrozenBreakSound:
                case ZombieSoundType.BurstSound:
                case ZombieSoundType.AttackSound:
                    return priority + 4;
            }
            return int.MinValue;
        }

        /// <summary>
        /// Plays a random clip for the sound type through Sound.Play3D with its priority; only the
        /// idle sound loops. When the clip list is missing or empty, the sound this zombie owns is
        /// stopped instead.
        /// </summary>
        private void PlaySound(ZombieSoundType soundType)
        {
            if (!_Sounds || !_sound)
            {
                return;
            }
            AudioClip[] clips = null;
            bool loop = false;
            switch (soundType)
            {
                case ZombieSoundType.IdleSound:
                    clips = _Sounds._Idle;
                    loop = true;
                    break;
                case ZombieSoundType.AttackSound:
                    clips = _Sounds._Attack;
                    break;
                case ZombieSoundType.DeathSound:
                    clips = _Sounds._Death;
                    break;
                case ZombieSoundType.HeadshotSound:
                    clips = _Sounds._Headshot;
                    break;
                case ZombieSoundType.FrozenBreakSound:
                    clips = _Sounds._FrozenBreak;
                    break;
                case ZombieSoundType.BurstSound:
                    clips = _Sounds._Burst;
                    break;
            }
            AudioClip clip = (clips != null && clips.Length > 0) ? clips[Rand.Random(clips.Length)] : null;
            if (clip == null)
            {
                if (_soundLocal)
                {
                    _soundLocal = false;
                    Sound.Stop3D(_sound);
                }
                return;
            }
            int priority = GetSoundPriority(soundType);
            _sound.enabled = true;
            Sound.Play3D(_sound, clip, loop, priority);
            _soundLocal = true;
        }

        private void TearOffHat()
        {
            // A zero direction makes the overload below use random upward directions, and true
            // adds a blood decal.
            AttachHatRigidbody(Vector3.zero, _ExplodePiecesImpulse, true);
        }

        /// <summary>
        /// Replaces the body with pieces. The mesh is hidden, and each piece spawns 1.4 above the
        /// root with a random rotation and the renderer's current material, so pieces of a frozen
        /// zombie carry the frozen material. A zero direction gives random upward directions; any
        /// other is rotated by Rand.Value_2S * 15 degrees per axis. Nothing happens without a
        /// sector manager.
        /// </summary>
        private void AttachHatRigidbody(Vector3 direction, float impulse, bool bloodDecal)
        {
            if (_sectorManager == null)
            {
                return;
            }
            Material sharedMaterial = null;
            if (_meshRenderer)
            {
                _meshRenderer.enabled = false;
                sharedMaterial = _meshRenderer.material;
            }
            bool useDirection = (direction != Vector3.zero);
            Vector3 middle = _transform.position + new Vector3(0, 1.4f, 0);
            foreach (GameObject go in _ExplodePieces)
            {
                if (go)
                {
                    GameObject newPart = _sectorManager.Spawn(go, middle, Quaternion.Euler(Rand.Value * 360, Rand.Value * 360, Rand.Value * 360));
                    if (newPart)
                    {
                        if (newPart.renderer)
                        {
                            newPart.renderer.material = sharedMaterial;
                        }
                        if (newPart.rigidbody)
                        {
                            Vector3 vector = useDirection ? Quaternion.Euler(new Vector3(Rand.Value_2S * 15, Rand.Value_2S * 15, Rand.Value_2S * 15)) * direction : new Vector3(Rand.Value - 0.5f, Rand.Value + 0.5f, Rand.Value - 0.5f);
                            newPart.rigidbody.AddForce(vector * impulse, ForceMode.Impulse);
                            // Torque uses the same vector at 5% of the impulse.
                            newPart.rigidbody.AddTorque(vector * (impulse * 0.05f), ForceMode.Impulse);
                        }
                    }
                }
            }
            // A hat still parented to the head is thrown off too; a hat already thrown has no
            // parent and is left alone.
            if (_hat && _hat.parent)
            {
                Vector3 vector = new Vector3(Rand.Value - 0.5f, 0.1f, Rand.Value - 0.5f);
                vector.Normalize();
                AttachHatRigidbody(vector, _HatImpulse, _HatImpulse * 0.1f);
            }
            if (bloodDecal && _BloodDecal)
            {
                Vector3 position = _transform.position;
                if (Mathf.Abs(position.y - _floorY) < 0.5f)
                {
                    position.y = _floorY + ShadowOffset;
                    _sectorManager.Spawn(_BloodDecal, position, Quaternion.Euler(0, Rand.Value * 360, 0));
                }
            }
            // Attached objects are only hidden here; Deactivate destroys them.
            for (int i = 0; i < _attachedGameObjects.Count; ++i)
            {
                GameObject go = _attachedGameObjects[i];
                if (go)
                {
                    go.SetActive(false);
                }
            }
            if (_particleEmitterTransform)
            {
                _particleEmitterTransform.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Restores the hat for a living zombie: kinematic, collider off, the body's shared
        /// material back after Freeze, and re-parented to the head at zero offset only if it was
        /// detached.
        /// </summary>
        private void AttachHat()
        {
            if (!_hat)
            {
                return;
            }
            if (_hat.rigidbody)
            {
                _hat.rigidbody.isKinematic = true;
            }
            if (_hat.collider)
            {
                _hat.collider.enabled = false;
            }
            if (_hatRenderer)
            {
                _hatRenderer.material = _sharedMaterial;
            }
            if (_hat.parent == null && _headBone)
            {
                _hat.parent = _headBone;
                _hat.localPosition = Vector3.zero;
                _hat.localRotation = Quaternion.identity;
            }
        }

        #region Animation events

        /// <summary>
        /// Raised by the attack clip at the moment of impact. The target is hurt only if it is
        /// still within attack range, measured as in Chasing, so moving out of range during the
        /// swing avoids the hit.
        /// </summary>
        private void AnimationEvent_Hit()
        {
            if (!hasTarget)
            {
                return;
            }
            Vector3 toPlayer = DirectionToPlayer();
            if (toPlayer.sqrMagnitude <= _attackDistanceSquared)
            {
                _attackTarget.Hurt(_Damage, toPlayer.normalized, false);
            }
        }

        private void AnimationEvent_AttackFinished()
        {
            // Hands control back to ManualUpdate through the transient Attacking state.
            SwitchState(ZombieState.Attacking);
        }

        private void AnimationEvent_ShowBlood()
        {
            // Deferred to ManualUpdate, which places the decal and, for head-shot and Hurt2
            // deaths, finishes the body.
            _showBlood = true;
        }

        #endregion Animation events
    }
}
