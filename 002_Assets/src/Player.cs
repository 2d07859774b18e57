/*
 * Runs the player object, coordinating the sibling components it requires: motor, attack, health,
 * animation, behaviour and inventory. Awake caches those components and resets state. Init then
 * builds everything that depends on equipment and the current level: shadow decal, pick effect,
 * fun and suit items, weapon, grenade, medkit, ammo, a kicker collider, and scene particles and
 * effects. After that, each frame, ManualUpdate picks up items, either directly or through the
 * magnet suit's pull. It then updates the siblings in a fixed order and advances the pick-effect,
 * ambient-effect and post-resurrection timers. ManualDestroy tears down the attack component, a
 * detached camera and the 2D renderer.
 */
using System.Collections.Generic;

using UnityEngine;

using dr;


//----------------------------------------------------------
[RequireComponent(typeof(PlayerHealth))]
[RequireComponent(typeof(PlayerMotor))]
[RequireComponent(typeof(PlayerAnimation))]
[RequireComponent(typeof(PlayerBehaviour))]
[RequireComponent(typeof(PlayerAttack))]
[RequireComponent(typeof(PlayerInventory))]
public class Player : MonoBehaviour
{
	//----------------------------------------------------------
	public GameObject	_PickEffect				= null;
	/// <summary>
	/// Seconds the pick effect stays visible; a pick made while the effect is already showing adds
	/// this much again.
	/// </summary>
	public float		_PickEffectTime			= 0f;
	public AudioClip	_PickSound				= null;

	/// <summary>
	/// Seconds of immortality granted by SetResurrected; it counts down in ManualUpdate.
	/// </summary>
	public float		_ResurrectImmortalTime		= 0f;
	public GameObject	_ResurrectImmortalEffect	= null;
	/// <summary>
	/// Prefab for the ground shadow; Init creates it only when the mesh has the pelvis bone it
	/// follows.
	/// </summary>
	public GameObject	_ShadowDecal				= null;
	public AudioClip	_Slowdown					= null;

	//----------------------------------------------------------
	public struct PickedItem
	{
		/// <summary>
		/// Each record is added by PickItem, for every type including unknown ones, and handed out
		/// once by GetAndClearLastPickedItems.
		/// </summary>
		public dr.Pickable.Type	type;
		public int				count;
	}


	//----------------------------------------------------------
	const float SHADOW_DECAL_HEIGHT = 0.06f;
	/// <summary>
	/// Squared pickup radius compared against sqrMagnitude, so 0.25 means items within 0.5 units
	/// are taken without a square root.
	/// </summary>
	const float PICK_DIST_SQ		= 0.25f;


	//----------------------------------------------------------
	PlayerBehaviour		m_playerBehaviour		= null;
	PlayerMotor			m_playerMotor			= null;
	PlayerHealth		m_health				= null;
	PlayerAttack		m_playerAttack			= null;
	PlayerAnimation		m_playerAnimation		= null;
	PlayerInventory		m_playerInventory		= null;

	Suit.SuitType		m_suitType				= Suit.SuitType.Default;
	Transform			m_shadowDecal			= null;
	/// <summary>
	/// Bone whose x and z the shadow decal tracks every frame.
	/// </summary>
	Transform			m_shadowDecalBone		= null;

	GameObject			m_pickEffect			= null;
	/// <summary>
	/// Remaining seconds of the active pick effect; only meaningful while m_onPickEffect is true.
	/// </summary>
	float				m_pickEffectTime		= 0f;
	bool				m_onPickEffect			= false;

	GameObject			m_playerSceneParticles	= null;

	bool				m_onAfterResurrect		= false;
	/// <summary>
	/// Remaining immortality after resurrection; only read while m_onAfterResurrect is true.
	/// </summary>
	float				m_afterResurrectTime	= 0f;
	GameObject			m_immortalEffect		= null;
	/// <summary>
	/// Layer bitmask of Default and shot_through, exposed through playerColliderMask.
	/// </summary>
	int					m_colliderMask			= 0;


	Camera				m_camera				= null;
	Renderer2D			m_renderer				= null;
	Transform			m_transform				= null;


	List<PickedItem>	m_lastPickedObjects		= null;


	/// <summary>
	/// Set only at the very end of Init, so a second Init call does nothing.
	/// </summary>
	bool				m_initialized			= false;


	List<Effect>		m_effects				= null;
	/// <summary>
	/// Player height captured once in Init; every ambient effect spawns at this y.
	/// </summary>
	float				m_effectHeight			= 0f;

	bool				m_magnet				= false;
	/// <summary>
	/// Stored squared so PickPickables can compare it with sqrMagnitude directly; it stays 0 unless
	/// a Magnet suit with a Suit_Magnet component is worn.
	/// </summary>
	float				m_magnetDistanceSq		= 0f;
	float				m_magnetSpeed			= 0f;
	/// <summary>
	/// Pickables already flagged as picked that are being pulled toward the player until
	/// ProcessMagnetItems collects them.
	/// </summary>
	List<MagnetItem>	m_magnetItems			= null;

	/// <summary>
	/// Suit material set as sharedMaterial on the mesh; SetMaterialIllumColor writes into it.
	/// </summary>
	Material			m_material				= null;
	Color				m_magnetOffColor;
	Color				m_magnetOnColor;


	//----------------------------------------------------------
	void Awake()
	{
		m_initialized			= false;
		m_playerBehaviour		= GetComponent<PlayerBehaviour>();
		m_playerMotor			= GetComponent<PlayerMotor>();
		m_health				= GetComponent<PlayerHealth>();
		m_playerAttack			= GetComponent<PlayerAttack>();
		m_playerAnimation		= GetComponent<PlayerAnimation>();
		m_playerInventory		= GetComponent<PlayerInventory>();
		m_suitType				= Suit.SuitType.Default;
		m_transform				= transform;
		m_renderer				= new Renderer2D("aim", Renderer2D.RenderLayer.Layer0);
		m_lastPickedObjects		= new List<PickedItem>(8);
		m_magnetItems			= new List<MagnetItem>(8);
		m_magnet				= false;
		m_magnetDistanceSq		= 0f;
		m_magnetSpeed			= 0f;
		m_onAfterResurrect		= false;
		m_afterResurrectTime	= 0f;
		m_immortalEffect		= null;
		m_magnetOffColor		= Color.magenta;
		m_magnetOnColor			= Color.cyan;
		m_pickEffectTime		= 0f;
		m_onPickEffect			= false;

		m_colliderMask = 0;
		// The & 31 keeps the shift amount within 0..31; NameToLayer returns -1 for an undefined
		// name, which would set bit 31.
		m_colliderMask |= 1 << ( LayerMask.NameToLayer( "Default" ) 	   & 31 );
		m_colliderMask |= 1 << ( LayerMask.NameToLayer( "shot_through" ) & 31 );

		m_effects = new List<Effect>();
	}

	//----------------------------------------------------------
	public void Init(WeaponState weaponState, dr.Grenade grenade, Suit suit, List<dr.FunItem> funItems, int initialClipCount)
	{
		// Because m_initialized is only set at the end, the guard blocks repeat calls after one
		// full run.
		if(m_initialized) return;

		//shadow decal
		if(_ShadowDecal && m_playerAnimation._Mesh)
		{
			// If this bone path is absent, m_shadowDecal stays null and ManualUpdate skips every
			// decal update.
			m_shadowDecalBone = m_playerAnimation._Mesh.transform.Find("Bip01/Bip01 Pelvis");
			if(m_shadowDecalBone)
			{
				GameObject shadParent = Object.Instantiate(_ShadowDecal) as GameObject;
				if(shadParent)
				{
					m_shadowDecal					= shadParent.transform;
					m_shadowDecal.parent			= transform;
					// This placement is temporary; ManualUpdate repositions the decal under the
					// pelvis each frame.
					m_shadowDecal.position			= new Vector3(0f, SHADOW_DECAL_HEIGHT, 0f);
					m_shadowDecal.rotation			= Quaternion.identity;
				}
			}
		}

		//pickEffect
		if(_PickEffect)
		{
			m_pickEffect = Object.Instantiate(_PickEffect) as GameObject;
			if(m_pickEffect)
			{
				// Hidden until the first pick turns it on; it stays parented so it moves with the
				// player.
				m_pickEffect.SetActive(false);
				m_pickEffect.transform.parent = transform;
			}
		}

		m_playerBehaviour.Init();

		//prepare fun items
		List<string>	itemPointList	= new List<string>();
		FunItem			braceletsItem	= null;
		if(funItems != null)
		{
			foreach(dr.FunItem fi in funItems)
			{
				FunItem funItem = FunItem.CreateFunItem(fi, m_transform);
				if(!funItem)continue;

				if(fi._Type == dr.FunItem.Type.Bracelets)
				{
					// With several bracelet entries the last one wins; it is passed on to
					// PlayerAttack.Init.
					braceletsItem = funItem;
				}

				foreach(KeyValuePair<string, GameObject> item in funItem.items)
				{
					itemPointList.Add(item.Key);
				}
			}
		}

		//suit
		float				attackAnimScale	= 1f;
		SkinnedMeshRenderer	playerMesh		= GetComponentInChildren<SkinnedMeshRenderer>();
		dr.SuitData			suitData		= null;
		if(suit)
		{
			suitData = suit.LoadSuitData();
			if(suitData)
			{
				m_material				= suitData._Material;
			}

			if(m_material && playerMesh)
			{
				// Assigning sharedMaterial means later illumination colour changes reach every
				// renderer using this material.
				playerMesh.sharedMaterial = m_material;
			}

			if(suitData != null && suitData._Items != null)
			{
				foreach(dr.SuitData.Item si in suitData._Items)
				{
					// Skip null entries, entries without a prefab, and points already occupied by
					// a fun item.
					if(si == null || !si._Item || itemPointList.Contains(si._PointName))
					{
						continue;
					}

					Transform point = ComponentAccessor.GetChildByName(si._PointName, transform);
					if(!point)
					{
						dri.App.Warning("suit point [" + si._PointName + "] not found");
						continue;
					}

					// Spawned at the point's world pose, then parented so it follows the bone.
					GameObject instItem = Object.Instantiate(si._Item, point.position, point.rotation) as GameObject;
					if(!instItem)continue;

					instItem.transform.parent	= point;

					if(m_material)
					{
						MeshRenderer mesh	= instItem.GetComponentInChildren<MeshRenderer>();
						if(mesh)
						{
							mesh.sharedMaterial	= m_material;
						}
					}
				}
			}

			m_suitType = suit.suitType;

			switch(suit.suitType)
			{
			case Suit.SuitType.QuickReload:
				// Doubles the attack animation scale handed to PlayerAnimation.Init.
				attackAnimScale = 2f;
				break;

			case Suit.SuitType.MegaHealth:
				// For example, a max health of 3 resets to 6 here, while AdditionalHealth below
				// resets it to 4.
				m_health.ResetHealth(m_health._MaxHealth * 2);
				break;

			case Suit.SuitType.AdditionalHealth:
				m_health.ResetHealth(m_health._MaxHealth + 1);
				break;

			case Suit.SuitType.MegaReward:
				break;


			case Suit.SuitType.Magnet:
				m_magnet				= true;
				Suit_Magnet suit_magnet	= suit.GetComponent<Suit_Magnet>();
				if(suit_magnet)
				{
					// Squared in place, so a distance of 2 is stored as 4.
					m_magnetDistanceSq		= suit_magnet._Distance;
					m_magnetDistanceSq		*= m_magnetDistanceSq;
					m_magnetSpeed			= suit_magnet._MagnetSpeed;
					m_magnetOffColor		= suit_magnet._OffColor;
					m_magnetOnColor			= suit_magnet._OnColor;
				}
				break;
			}
		}

		if(m_magnet)
		{
			// Starts at the off colour; UpdateSuit pulses it every frame afterwards.
			SetMaterialIllumColor(m_magnetOffColor);
		}

		bool isSweep = LevelProgressHelper.IsSweep(LevelProgressHelper.GetProgress(App.currentLevel));

		// Only a DR_Weapon yields a loaded Weapon; any other weapon type, or no weapon state,
		// gives null.
		DR_Weapon droppedWeapon	= (weaponState ? weaponState.weapon	as DR_Weapon : null);
		Weapon weapon = (droppedWeapon ? droppedWeapon.LoadWeapon() : null);
		
		bool isPistol = (weaponState ? weaponState.weapon._Type == dr.Weapon.WeaponType.Pistol : false);

		m_playerAnimation.Init(isPistol, attackAnimScale, 1f);

		//grenade, medkit
		PlayerInventory.SetGrenade(grenade ? ComponentAccessor.GetComponentInChildren<Grenade>(grenade.gameObject) : null, (playerMesh ? playerMesh.sharedMaterial : null));

		// Uses the first FirstAidKit among the global medics, or null when none exists.
		Medic medkit = null;
		foreach(Medic m in dri.App.globalParams._Medics)
		{
			if(!m || m._Type != Medic.Type.FirstAidKit)continue;

			medkit = m;
			break;
		}

		PlayerInventory.SetMedkit(medkit, (playerMesh ? playerMesh.sharedMaterial : null));

		//init player attack
		m_playerAttack.Init(weaponState, weapon, !isSweep, braceletsItem, m_renderer);
		// Applied after Init so sweep mode overrides whatever Init set up.
		if(isSweep)
		{
			m_playerAttack.SetSweepMode();
		}

		//init player inventory
		if(weaponState)
		{
			// Ammo is counted in rounds, so 3 initial clips of 30 rounds give 90.
			int  clipSize		= (int)weaponState.GetParamValueByType(WeaponState.ParamType.Clip);
			int  totalAmmo		= initialClipCount * clipSize;

			// Tutorial levels take their grenade count from tutorial parameters and start with no
			// first aid kits or batteries.
			if(App.currentLevel && App.currentLevel._GeneratedLevel._LevelProgress.levelType == LevelProgress.LevelType.Tutorial)
			{
				m_playerInventory.Reset(totalAmmo, 
										clipSize,
										dri.App.globalParams._Tutorial._GrenadeCount,
										0,
										0);
			}
			else
			{
				// Elsewhere, the account's grenade count is used only when a grenade is equipped.
				m_playerInventory.Reset(totalAmmo, 
										clipSize,
										(grenade != null ? dri.App.account.equippedGrenade.count : 0),
										dri.App.account.firstAidKit,
										dri.App.account.batteries);
			}
		}
		else
		{
			// Without a weapon state the inventory starts completely empty.
			m_playerInventory.Reset(0, 0, 0, 0, 0);
		}
        
		//kicker
		CharacterController characterController = GetComponent<CharacterController>();
		if(characterController)
		{
			// Child collider on the kicker layer that copies the CharacterController's capsule
			// radius, height and centre.
			GameObject kicker = new GameObject("kicker");
			kicker.layer					= dr.Layers.kicker;
			kicker.transform.parent			= m_transform;
			kicker.transform.localPosition	= Vector3.zero;
			kicker.transform.localRotation	= Quaternion.identity;

			CapsuleCollider collider	= kicker.AddComponent<CapsuleCollider>();
			collider.radius				= characterController.radius;
			collider.height				= characterController.height;
			collider.center				= characterController.center;

			kicker.AddComponent<Rigidbody>();
			// A kinematic body is not moved by physics forces, so the kicker simply follows the
			// player's transform.
			kicker.rigidbody.isKinematic = true;
		}

		//particles
		if(Quality.particles && App.currentLevel && App.currentLevel._GeneratedLevel)
		{
			var sceneSettings = App.currentLevel._GeneratedLevel.LoadSceneSettings();
			if(sceneSettings != null)
			{
				if(sceneSettings._Particles)
				{
					m_playerSceneParticles = Object.Instantiate(	sceneSettings._Particles, 
																	transform.position, 
																	transform.rotation) 
																as GameObject;
					if(m_playerSceneParticles)
					{
						m_playerSceneParticles.transform.parent = transform;
					}
				}


				//effects
				if(sceneSettings._Effects != null && sceneSettings._Effects.Length > 0)
				{
					// Captured once, so effects keep spawning at the starting height even after
					// the player's y changes.
					m_effectHeight =transform.position.y;
					m_effects.Capacity = sceneSettings._Effects.Length;

					foreach(SceneSettings.Effect effect in sceneSettings._Effects)
					{
						// Skip entries with a non-positive minimum repeat time or a negative
						// minimum distance.
						if(effect == null || !effect._Effect || (effect._MinRepeatTime <= 0f || effect._MinDistance < 0f))
						{
							continue;
						}

						//check effect is Animation
						Animation anim = ComponentAccessor.GetComponentInChildren<Animation>(effect._Effect);
						// An Animation with a clip is required because ManualUpdate plays the clip
						// and uses its length to time the destroy.
						if(!anim || !anim.clip)
						{
							continue;
						}

						Effect e				= new Effect();
						e.effect				= effect._Effect;
						e.minTime				= effect._MinRepeatTime;
						e.maxTime				= effect._MaxRepeatTime;
						// Ranges are clamped upward, so min 5 with max 2 becomes 5..5.
						if(e.maxTime < e.minTime)	e.maxTime = e.minTime;
						e.minDistance			= effect._MinDistance;
						e.maxDistance			= effect._MaxDistance;
						if(e.maxDistance < e.minDistance)	e.maxDistance = e.minDistance;

						// The first spawn happens after the minimum repeat time.
						e.timeToGenerate		= e.minTime;
			
						m_effects.Add(e);
					}
				}

				//player items
				if(sceneSettings._PlayerItems != null)
				{
					foreach(SceneSettings.PlayerItem playerItem in sceneSettings._PlayerItems)
					{
						if(!playerItem._Item || playerItem._AttachBoneName == null)
						{
							continue;
						}

						Transform attachPoint = ComponentAccessor.GetChildByName(playerItem._AttachBoneName, m_transform);
						if(!attachPoint)
						{
							continue;
						}

						GameObject item = Object.Instantiate(playerItem._Item) as GameObject;
						if(!item)
						{
							continue;
						}

						item.transform.parent		= attachPoint;
						item.transform.localPosition= Vector3.zero;
						item.transform.localRotation= Quaternion.identity;
					}
				}
			}
		}

		m_initialized = true;
	}


	//----------------------------------------------------------
	public void ManualDestroy()
	{
		// Before calling this, stop ManualUpdate: m_renderer is nulled below and ManualUpdate uses
		// it.
		m_playerAttack.ManualDestroy();

		// Only a camera with no parent is destroyed here; one still in the player's hierarchy is
		// left to it.
		if(m_camera && !m_camera.transform.parent)
		{
			DestroyImmediate(m_camera.gameObject);
			m_camera = null;
		}

		m_renderer.Destroy();
		m_renderer = null;
	}

	//----------------------------------------------------------
	public PlayerBehaviour	Behaviour	{ get { return m_playerBehaviour; }	}
	public PlayerMotor		Motor		{ get { return m_playerMotor; }		}
	public PlayerInventory	Inventory	{ get { return m_playerInventory; }	}
	public PlayerHealth		Health		{ get { return m_health; }			}
	public PlayerAttack		Attack		{ get { return m_playerAttack; }	}

	public Suit.SuitType	suitType
							{
								get { return m_suitType; }
							}

	public bool				deathShown	
							{
								// True once the motor's death timer reaches 3 seconds.
								get { return m_playerMotor.deathTime >= 3f; }
							}

	public int				playerColliderMask
							{
								get { return m_colliderMask; }
							}


	//----------------------------------------------------------
	public PickedItem[] GetAndClearLastPickedItems()
	{
		// The snapshot is taken before clearing, so each pick is reported exactly once.
		PickedItem[] items = m_lastPickedObjects.ToArray();
		m_lastPickedObjects.Clear();
		return items;
	}

	//----------------------------------------------------------
	public void EnableShowroomMode(bool enable)
	{
		m_playerAttack.EnableShowroomMode(enable);
	}

	//----------------------------------------------------------
	public void SetResurrected()
	{
		// With an immortality time of 0 or less, immortality ends on the next ManualUpdate.
		m_onAfterResurrect		= true;
		m_afterResurrectTime	= _ResurrectImmortalTime;

		if(_ResurrectImmortalEffect)
		{
			m_immortalEffect = Object.Instantiate(_ResurrectImmortalEffect) as GameObject;
			if(m_immortalEffect)
			{
				m_immortalEffect.transform.parent			= transform;
				m_immortalEffect.transform.localPosition	= Vector3.zero;
				m_immortalEffect.transform.localRotation	= Quaternion.identity;
			}
		}

		// Health and behaviour are both made immortal; ManualUpdate clears both together when the
		// timer expires.
		m_health.SetResurrected();
		m_health.SetImmortal(true);
		m_playerBehaviour.SetImmortal(true);
	}


	//----------------------------------------------------------
	public void SetupCamera(float farClip, GeneratedLevel.Scene scene)
	{
		// The last camera whose PlayerCamera matches the scene becomes the main camera; those
		// without PlayerCamera or for another scene are destroyed.
		Camera[] cameras	= GetComponentsInChildren<Camera>();

		Camera   mainCamera = null;

		List<Camera> reservedCameras = new List<Camera>();

		foreach(Camera c in cameras)
		{
			PlayerCamera playerCamera = c.GetComponent<PlayerCamera>();
			if(!playerCamera || playerCamera._Scene != scene)
			{
				reservedCameras.Add(c);
				continue;
			}

			mainCamera = c;
		}

		if(mainCamera)
		{
			mainCamera.farClipPlane				= farClip;
			// Excludes the GUI layers reported by Renderer2D from the world camera.
			mainCamera.cullingMask				= ~Renderer2D.GetGuiLayersMask();
			mainCamera.useOcclusionCulling		= false;
			m_playerMotor.SetCamera(mainCamera, scene != GeneratedLevel.Scene.Roofs);
			m_playerAttack.SetCamera(mainCamera);

			m_camera = mainCamera;
		}

		//destroy other cameras
		foreach(Camera c in reservedCameras)
		{
			Destroy(c.gameObject);
		}
	}


	//----------------------------------------------------------
	public void UpdateLightProbesAnchor()
	{
		// Without a skinned mesh, the attack and inventory anchors are left unchanged.
		SkinnedMeshRenderer mesh = GetComponentInChildren<SkinnedMeshRenderer>();
		if(!mesh) return;

		Transform anchor	= mesh.lightProbeAnchor;
		m_playerAttack.SetLightProbesAnchor(anchor);
		m_playerInventory.SetLightProbesAnchor(anchor);
	}


	//----------------------------------------------------------
	public void Shoot()
	{
		m_playerAttack.Shoot();
	}

	//----------------------------------------------------------
	public void ManualUpdate(float dt, dr.Pickable[] autoPickables)
	{
		// A compound |= always evaluates its right side, so magnet items advance even when a
		// direct pick already happened.
		bool picked  = PickPickables(autoPickables);
			 picked |= ProcessMagnetItems(dt);

		if(picked)
		{
			if(m_pickEffect)
			{
				if(m_onPickEffect)
				{
					// Extends the running effect; with 0.2 s left and a 0.5 s effect time, it now
					// lasts 0.7 s.
					m_pickEffectTime += _PickEffectTime;
				}
				else
				{
					m_pickEffect.SetActive(true);
					m_pickEffectTime = _PickEffectTime;
					m_onPickEffect	 = true;
				}
			}

			if(_PickSound)
			{
				dr.Sound.PlayGameSound(_PickSound);
			}
		}

		// The suit pulse runs first, then the siblings update in this fixed order each frame.
		UpdateSuit();

		m_playerMotor.ManualUpdate(dt);
		m_playerAttack.ManualUpdate(dt);
		m_health.ManualUpdate(dt);
		m_playerBehaviour.ManualUpdate(dt);
		m_playerAnimation.ManualUpdate(dt);

		Vector3 playerPos = m_transform.position;

		//update shadow decal
		if(m_shadowDecal)
		{
			// Follows the pelvis horizontally but sits 0.06 above the motor's ground level.
			Vector3 boneOffest	= m_shadowDecalBone.position;
			boneOffest.y		= m_playerMotor.groundLevel + SHADOW_DECAL_HEIGHT;
			m_shadowDecal.position	= boneOffest;
			m_shadowDecal.rotation	= Quaternion.identity;

			// Once hidden after a death in a pit, the decal is not turned back on here.
			if(App.LStates.Player_Dead && App.LStates.Player_Death == "pit")
			{
				m_shadowDecal.gameObject.SetActive(false);
			}
		}

		//update pickEffect
		if(m_onPickEffect)
		{
			m_pickEffectTime -= dt;
			if(m_pickEffectTime <= 0f)
			{
				m_pickEffect.SetActive(false);
				m_onPickEffect = false;
			}
		}

		//process effects
		foreach(Effect e in m_effects)
		{
			// Each effect runs its own countdown; when it reaches zero, one instance spawns.
			e.timeToGenerate -= dt;
			if(e.timeToGenerate > 0f)
			{
				continue;
			}

			//gen point
			float distance		= UnityEngine.Random.Range(e.minDistance, e.maxDistance);
			// Spawned ahead of the player at a random distance along Player_Direction, at the
			// height captured in Init.
			Vector3 effectPos	= playerPos + App.LStates.Player_Direction * distance;
			effectPos.y			= m_effectHeight;

			GameObject effect	= Object.Instantiate(e.effect, effectPos, transform.rotation) as GameObject;
			if(!effect)
			{
				continue;
			}

			//play it!
			Animation anim		= effect.GetComponentInChildren<Animation>();
			// Plays once and is destroyed after the clip's length, so no instance outlives its
			// animation.
			anim.clip.wrapMode	= WrapMode.Once;
			anim.Play();

			//schedule autodestroy
			Object.Destroy(effect, anim.clip.length);

			//calc time to next effect
			e.timeToGenerate	= UnityEngine.Random.Range(e.minTime, e.maxTime);
		}

		//process afterResurrect
		if(m_onAfterResurrect)
		{
			// When the timer runs out, immortality and the effect end together.
			m_afterResurrectTime -= dt;
			if(m_afterResurrectTime <= 0f)
			{
				m_health.SetImmortal(false);
				m_playerBehaviour.SetImmortal(false);
				m_onAfterResurrect = false;

				if(m_immortalEffect)
				{
					Object.Destroy(m_immortalEffect);
					m_immortalEffect = null;
				}
			}
		}

		//update sound listener
		Vector3 pos = playerPos;
				// Listener placed 1.8 units above the player's position.
				pos.y += 1.8f;
		dr.Sound.SetListenerPos(pos, m_transform.rotation);

		m_renderer.ManualUpdate();
	}

	//----------------------------------------------------------
	public void UpdateSuit()
	{
		if(m_magnet)
		{
			// The sine term maps to 0..1 with period of about 2.09 s; at levelTime 0 the colour is
			// halfway between the on colour in linear space and the off colour.
			SetMaterialIllumColor(Color.Lerp(m_magnetOnColor.linear, m_magnetOffColor, (Mathf.Sin(dri.App.levelTime * 3f) + 1f) * 0.5f));
		}
	}

	//----------------------------------------------------------
	public static void GetEquippedItems(Level level, out WeaponState weaponState, out dr.Grenade grenade, out Suit suit, out List<dr.FunItem> funItems)
	{
		// Starts from account equipment, then lets the level override weapon and suit and add an
		// item.
		weaponState	= dri.App.account.equippedWeapon;
		grenade		= null;
		suit		= null;

		if(dri.App.account.equippedGrenade != null)
		{
			grenade = dri.App.globalParams.GetGrenadeByUID(dri.App.account.equippedGrenade.uid);
		}

		if(!dri.App.account.equippedSuit.empty)
		{
			suit = dri.App.globalParams.GetSuitByUID(dri.App.account.equippedSuit);
		}

		Dictionary<dr.FunItem.Type, UID> equippedFunItems = dri.App.account.GetEquippedFunItems();
		// Equipped fun items whose UID resolves to nothing are dropped.
		funItems = new List<dr.FunItem>(equippedFunItems.Count);
		foreach(KeyValuePair<dr.FunItem.Type, UID> pair in equippedFunItems)
		{
			dr.FunItem funItem = dri.App.globalParams.GetFunItemByUID(pair.Value);
			if(funItem)
			{
				funItems.Add(funItem);
			}
		}

		if(level)
		{
			if(level._OverrideWeapon)
			{
				// An overriding weapon gets a fresh state with a null upgrade dictionary.
				weaponState = new WeaponState(level._OverrideWeapon, (Dictionary<WeaponUpgrade.Type, UID>)null);
			}

			if(level._OverrideSuit)
			{
				suit = level._OverrideSuit;
			}

			// Appended only when not already equipped, so the item is not created twice.
			if(level._OverrideItem && !funItems.Contains(level._OverrideItem))
			{
				funItems.Add(level._OverrideItem);
			}
		}
	}

	//----------------------------------------------------------
	bool PickPickables(dr.Pickable[] pickables)
	{
		// No pickables means nothing is picked this frame.
		if(pickables == null)
		{
			return false;
		}

		//pick
		Vector3 playerPos	= transform.position;
		
		bool pickedAny = false;
		foreach(Pickable p in pickables)
		{
			// Skip destroyed pickables and ones already taken or queued for the magnet.
			if(!p || p.picked)
			{
				continue;
			}

			Vector3 diff = playerPos - p.transform.position;

			// Magnet range ignores height; items inside it are flagged and queued, and are counted
			// later by ProcessMagnetItems rather than this frame.
			if(m_magnet)
			{
				diff.y = 0f;

				if(diff.sqrMagnitude <= m_magnetDistanceSq)
				{
					p.picked		= true;

					MagnetItem item	= new MagnetItem();
					item.item		= p;
					item.transform	= p.transform;

					m_magnetItems.Add(item);
					continue;
				}
			}

			if(diff.sqrMagnitude > PICK_DIST_SQ)
			{
				continue;
			}

			// Counts only picks for which PickItem returns true, meaning the object was destroyed
			// normally.
			pickedAny |= PickItem(p, false);
		}

		return pickedAny;
	}

	//----------------------------------------------------------
	bool ProcessMagnetItems(float dt)
	{
		//make magnet logic
		Vector3 playerPos	= transform.position;
		
		// Distance moved this frame; a speed of 10 at dt 0.02 moves an item 0.2 units.
		float speed			= dt * m_magnetSpeed;
		
		bool pickedAny		= false;
		
		// Iterates backwards so RemoveAt does not shift items that are still to be visited.
		for(int i = m_magnetItems.Count - 1; i >= 0; --i)
		{
			MagnetItem mi = m_magnetItems[i];

			Vector3 diff  = playerPos - mi.transform.position;
			
			bool pickItem = false;

			if(diff.sqrMagnitude <= PICK_DIST_SQ)
			{
				pickItem = true;
			}
			else
			{
				//calc speed to player
				mi.transform.position += diff.normalized * speed;
				
				Vector3 newDiff = playerPos - mi.transform.position;

				//process pos overflow
				if(newDiff.sqrMagnitude <= PICK_DIST_SQ)
				{
					// Having already moved, an item that ends within pickup radius is taken now.
					pickItem = true;
				}
				else if(diff.x * newDiff.x < 0f ||
				   		diff.z * newDiff.z < 0f ||
				   		diff.y * newDiff.y < 0f)
				{
					//axis overflowed, pos follow that axis too deep
					pickItem = true;
				}
			}

			if(!pickItem)
			{
				continue;
			}

			// forceDestroy makes even an over-capacity random box disappear once it has been
			// pulled in.
			pickedAny |= PickItem(mi.item, true);
			
			m_magnetItems.RemoveAt(i);
		}

		return pickedAny;
	}

	//----------------------------------------------------------
	bool PickItem(dr.Pickable p, bool forceDestroy)
	{
		// Stays true unless a random box exceeds backpack capacity; the return value drives the
		// pick effect and sound.
		bool destroy = true;

		switch(p.type)
		{
		case dr.Pickable.Type.Ammo:
			// Amount is in clips: 2 with a clip size of 30 adds 60 rounds; a reload is triggered
			// only when this refills empty ammo.
			bool wasEmpty = m_playerInventory.totalAmmo == 0;
			m_playerInventory.AddAmmo(p.amount * m_playerInventory.clipSize);
			if(wasEmpty && m_playerInventory.totalAmmo > 0)
			{
				m_playerAttack.Reload();
			}
			break;

		case dr.Pickable.Type.Food:
			m_playerInventory.AddFood(p.amount);
			App.LStates.CollectFood();
			break;

		case dr.Pickable.Type.Grenade:
			m_playerInventory.AddGrenades(p.amount);
			break;

		case dr.Pickable.Type.FirstAidKit:
			m_playerInventory.AddFirstAidKit(p.amount);
			break;

		case dr.Pickable.Type.Cash:
			App.LStates.AddCashPicked(p.amount);
			break;

		case dr.Pickable.Type.Random:
			App.LStates.AddRandomBoxPicked();
			// With 3 backpack slots, the fourth box is marked picked and recorded but its object
			// is left in place and returns false.
			if(App.LStates.randomBoxPicked > dri.App.account.backpackSlotCount)
			{
				destroy = false;
			}
			break;

		default:
			dri.App.Warning("unknown pickable type " + p.type);
			break;
		}

		PickedItem item;
		item.type	= p.type;
		item.count	= p.amount;
		m_lastPickedObjects.Add(item);

		// Marked even when not destroyed, so PickPickables will not take it again.
		p.picked			= true;

		if(destroy || forceDestroy)
		{
			Object.Destroy(p.gameObject);
		}

		// Returns destroy, not forceDestroy, so a forced destroy of an over-capacity box still
		// reports false.
		return destroy;
	}

	//----------------------------------------------------------
	private void SetMaterialIllumColor(Color c)
	{
		// Does nothing when no suit material was loaded.
		if(m_material)
		{
			m_material.SetColor("_IllumColor", c);
		}
	}

	//----------------------------------------------------------
	private class Effect
	{
		/// <summary>
		/// Prefab that holds the Animation played on each spawn.
		/// </summary>
		public GameObject	effect;
		public float		minDistance;
		public float		maxDistance;
		public float		minTime;
		public float		maxTime;
		
		/// <summary>
		/// Seconds until the next spawn; it starts at minTime and is re-rolled between minTime and
		/// maxTime after each spawn.
		/// </summary>
		public float		timeToGenerate;
	}

	//----------------------------------------------------------
	private class MagnetItem
	{
		public dr.Pickable	item;
		/// <summary>
		/// Cached transform of the pulled item, moved directly by ProcessMagnetItems.
		/// </summary>
		public Transform	transform;
	}
}
