/*
 * Runs one procedurally generated runner level. Init builds a sector manager from the scene
 * settings and the level-progress data, spawns the player and HUD, and preloads the sectors. Each
 * frame, ManualUpdate advances the player, sectors and enemies, then runs a state machine
 * (Playing, Finish, Dead, MissedEnemy) with nested finish and missed-enemy sub-states that decides
 * when and how the level ends. Restart and Resurrect rebuild the player in place, and Resurrect
 * can first search for a clear lane. EndLevel records scores and account progress. _Initialized
 * gates almost every entry point, so Init must succeed before anything else runs, and
 * ManualDestroy tears everything down again.
 */
using System.Collections.Generic;
using UnityEngine;
using dr;
using Time = UnityEngine.Time;

public class GeneratedLevel : dr.GeneratedLevel
{
	/// <summary>
	/// Used three ways: as the sector unload distance (scaled by 1.5 in sweep levels, giving 12),
	/// as the forward capsule-cast length in CheckFreeDistance, and as the extra backward offset
	/// for zombies placed by EmitZombies.
	/// </summary>
	private const float UNLOAD_DISTANCE		= 8.0f;
	private const float RESURRECT_MIN_DISTANCE_TO_TURN	= 8.0f;
	
	/// <summary>
	/// Owned by this level: created in Awake, destroyed and nulled in ManualDestroy.
	/// </summary>
	private dr.SectorManager _SectorManager			= null;
	/// <summary>
	/// Last distance progress pushed to the HUD for Distance and Sweep levels; reset to zero on
	/// Restart.
	/// </summary>
	private float _ProgressValue					= 0.0f;
	private dr.SectorPrefabs _SectorPrefabs			= null;
	/// <summary>
	/// At most one live player; CreatePlayer destroys the previous instance before spawning a new
	/// one.
	/// </summary>
	private Player _Player							= null;
	private HUD _HUD								= null;
	/// <summary>
	/// Instantiated from scene settings in Init; while Playing it is moved each frame to the
	/// player's middle track point.
	/// </summary>
	private GameObject _Sky							= null;
	
	/// <summary>
	/// Top-level phase of the level; it stays None until Init fully succeeds.
	/// </summary>
	private enum State
	{
		None,
		Playing,
		Finish,
		Dead,
		MissedEnemy,
	};
	private State _State							= State.None;
	
	/// <summary>
	/// Advanced strictly in declaration order after None, each step waiting on a flag reported by
	/// the player or its motor.
	/// </summary>
	private enum FinishState
	{
		None,
		OnFinishBegin,
		OnCameraWait,
		OnPlayerFinishWait,
		OnDoorClosed,
	}
	private FinishState _FinishState				= FinishState.None;
	
	/// <summary>
	/// Slowdown ramps the time scale to zero, CameraFly holds it there until the camera move ends,
	/// and Delay waits 1.5 real seconds before the death screen.
	/// </summary>
	private enum MissedEnemyState
	{
		None,
		Slowdown,
		CameraFly,
		Delay,
	}
	private MissedEnemyState _MissedEnemyState 		= MissedEnemyState.None;
	/// <summary>
	/// Accumulates game delta time in OnDoorClosed; the level ends once it passes 2 seconds.
	/// </summary>
	private float _DoorClosingTimer					= 0.0f;
	/// <summary>
	/// Advanced with real delta time, because the time scale is being driven towards zero while it
	/// runs.
	/// </summary>
	private float _MissedEnemyTimer					= 0.0f;
	private dr.Enemy _MissedEnemy					= null;
	
	/// <summary>
	/// Food count for Collect levels or kill count for Kill levels, compared every Playing frame;
	/// also handed to the HUD.
	/// </summary>
	private int _LevelTargetCount					= 0;
	private bool _LevelWithFinishSector				= false;
	/// <summary>
	/// Set from LevelProgressHelper.IsSweep in Init. It enlarges the unload distance, suppresses
	/// the zombies spawned on death, and makes Resurrect clear enemies near the new position.
	/// </summary>
	private bool _Sweep								= false;
	/// <summary>
	/// Makes death zombies spawn once per death; cleared by Restart and Resurrect.
	/// </summary>
	private bool _ZombiesEmited						= false;
	/// <summary>
	/// Makes the end-of-level handling in the Dead and MissedEnemy states run only once.
	/// </summary>
	private bool _LevelEnded						= false;
	
	bool _Initialized								= false;
	
	void Awake()
	{
		// Awake only resets fields and creates the sector manager, so the manager exists before
		// Init is called; real setup waits for Init.
		_Initialized		= false;
		
		_SectorManager		= new SectorManager();
		_SectorPrefabs		= null;
		_ProgressValue		= 0.0f;
		_State				= State.None;
		_FinishState		= FinishState.None;
		
		_DoorClosingTimer	= 0.0f;
		
		_LevelWithFinishSector 	= false;
		
		_ZombiesEmited		= false;
		_LevelEnded			= false;
	}
	
	//----------------------------------------------------------------------------------------------------------------//

	override public void Init()
	{
		// Init is a no-op after success. If the preconditions below fail, execution falls through
		// to CreateHud with _Initialized still false, so ManualUpdate will only tick the HUD.
		if (_Initialized)
			return;
		
		if (_StartSector != null && _Sectors != null && App.sectorPrefabsObject != null && _LevelProgress != null && dri.App.globalParams._Player != null)
		{
			dr.Sound.UnpauseAllGame3DSounds();
			
			bool tutorial			= (_LevelProgress.levelType == dr.LevelProgress.LevelType.Tutorial);
			_Sweep					= dr.LevelProgressHelper.IsSweep(_LevelProgress);
			
			_LevelProgress.Init();
			
			dr.SceneSettings settings	= LoadSceneSettings();
			_SectorPrefabs				= App.sectorPrefabsObject.GetComponent<dr.SectorPrefabs>();
			
			if (_SectorPrefabs == null)
			{
				dri.App.Error("unable to find sector prefabs");
			}
			else
			{
				// Without scene settings the defaults are 20 for visible distance, 15 for respawn
				// distance and 1 for the enemy health multiplier.
				float visibleDistance		= (settings != null) ? settings._VisibleDistance : 20.0f;
				float respawnDistance		= (settings != null) ? settings._RespawnDistance : 15.0f;
				float enemyHPMult			= (settings != null) ? settings._EnemyHealthMultiplier : 1.0f;
				// Respawn distance is clamped to the visible distance, e.g. a respawn of 25 with
				// visibility 20 becomes 20.
				if (respawnDistance > visibleDistance)
					respawnDistance			= visibleDistance;
				
				// Grenade damage is scaled by the same multiplier that is applied to enemy health.
				Grenade.SetDamageMultiplier(enemyHPMult);
				
				SectorManager.InitData initData	= new SectorManager.InitData();
				initData.startSectorPrefab		= _StartSector;
				initData.sectorPrefabsObject	= _SectorPrefabs;
				initData.sectorContainer		= _Sectors;
				// Sector rotation is turned off for the tutorial and for the Roofs scene.
				initData.disableSectorRotation	= tutorial || (_Scene == dr.GeneratedLevel.Scene.Roofs);
				initData.forwardVisibleDistance	= visibleDistance;
				initData.respawnDistance		= respawnDistance;
				// Derived from weapon range and grenade reach; see GetInteractDistance.
				initData.interactDistance		= GetInteractDistance(tutorial);
				initData.unloadDistance			= UNLOAD_DISTANCE;
				if (_Sweep)
					initData.unloadDistance		*= 1.5f;
				
				initData.enemyManager			= App.enemies;
				initData.enemyOverDistance		= new SectorManager.EnemyOverDistanceDelegate(_LevelProgress.EnemyCoeffAtDistance);
				initData.enemyHealthMultiplier	= enemyHPMult;
				
				initData.defaultRespawn			= _LevelProgress._DefaultRespawn;
				
				if (_LevelProgress)
				{
					// When a non-tutorial level is played with an equipped weapon that needs ammo,
					// every Ammo pickup is dropped from the bonus sets below.
					bool needAmmo					= (!tutorial && dri.App.account.equippedWeapon && dri.App.account.equippedWeapon.weapon.needAmmo);
					
					List<SectorManager.InitData.Bonuses> levelBonuses			= new List<SectorManager.InitData.Bonuses>();
					// A set is skipped when its array is null or empty or it spawns zero per
					// sector. A set whose entries are all filtered out is still added, with an
					// empty array.
					foreach(LevelProgress.BonusSet set in _LevelProgress._Bonuses)
					{
						if (set._Bonuses == null)
							continue;
						if (set._Bonuses.Length == 0)
							continue;
						if (set._NumberPerSector == 0)
							continue;
						
						SectorManager.InitData.Bonuses bonusSet	= new SectorManager.InitData.Bonuses();
						
						List<dr.Pickable> bonuses					= new List<dr.Pickable>(set._Bonuses.Length);
						foreach (dr.Pickable bonus in set._Bonuses)
						{
							if (bonus == null)
								continue;
							if (needAmmo && (bonus.type == dr.Pickable.Type.Ammo))
								continue;
								
							bonuses.Add(bonus);
						}
						
						bonusSet.bonuses			= bonuses.ToArray();
						bonusSet.perSector			= set._NumberPerSector;
						bonusSet.throughSectors		= set._SkipSectors;
						
						levelBonuses.Add(bonusSet);
					}
					
					// Collect levels add their collectible items as one more bonus set, taken
					// as-is without the null or ammo filtering above.
					LevelProgress_Collect collect	= _LevelProgress.GetComponent<LevelProgress_Collect>();
					if (collect != null)
					{
						dr.SectorManager.InitData.Bonuses bonusSet	= new SectorManager.InitData.Bonuses();
						bonusSet.bonuses			= collect._CollectItems._Bonuses;
						bonusSet.perSector			= collect._CollectItems._NumberPerSector;
						bonusSet.throughSectors		= collect._CollectItems._SkipSectors;
						
						levelBonuses.Add(bonusSet);
					}
					
					initData.bonuses				= levelBonuses.ToArray();
				}
				
				// The sector manager must be initialized before CreatePlayer, which reads
				// CurrentStartPoint and registers the player as the enemies' target.
				_SectorManager.Init(initData);
				
				// On failure this returns before CreateHud, leaving _Initialized false and no HUD.
				if (!CreatePlayer(tutorial, _SectorManager.CurrentStartPoint, _StartLine))
					return;
				
				if (tutorial)
					dri.App.account.OnBeginTutorial(App.currentLevel, _Player.Inventory);
				else
					dri.App.account.OnBeginLevel(App.currentLevel, _Player.Inventory);
							
				// Must follow the sector manager's Init, because it sets the finish-sector
				// distance on that manager.
				SetupLevelByType();
				
				dr.LevelTrackPoint levelTrackPoint	= _SectorManager.CurrentStartPoint;
				
				if (settings != null && settings._Sky != null)
				{
					_Sky							= GameObject.Instantiate(settings._Sky) as GameObject;
				}
				
				// Preloads the sectors around the start point so the first frame has geometry.
				UploadSectors(levelTrackPoint);
				
				_State								= State.Playing;
				_Initialized						= true;
			}
		}
		
		// Reached both after a full setup and after failed preconditions; in the latter case the
		// HUD is initialized with a null player.
		CreateHud();
	}
	
	override public void ManualDestroy()
	{
		// Teardown order: HUD first (it holds the player), then player, sector manager, sky and 3D
		// sounds. Time scale is restored only for MissedEnemy, the one state that changes it.
		if (!_Initialized)
			return;
			
		_Initialized = false;
		
		DestroyHud();
		
		if (_Player != null)
		{
			_Player.ManualDestroy();
			GameObject.DestroyImmediate(_Player.gameObject);
		}
		
		_SectorManager.Destroy();
		_SectorManager		= null;
		
		if (_Sky != null)
		{
			GameObject.DestroyImmediate(_Sky.gameObject);
		}
		
		dr.Sound.RemoveAllGame3DSounds();
		
		if (_State == State.MissedEnemy)
			Time.timeScale	= 1.0f;
	}
	
	override public dr.ISectorManager sectorManager
	{
		get	
		{
			return _SectorManager;	
		}
	}

	//----------------------------------------------------------------------------------------------------------------//

	public void EndLevel()
	{
		// When the level never initialized, this goes straight to the map. Otherwise it records
		// results without loading a results screen for non-tutorial levels; ManualUpdate's callers
		// load the next screen themselves.
		if (!_Initialized)
		{
			App.LoadMainMenu(DR_Menu.MenuScreen.Map, null, true);
			return;
		}
		
		if (_LevelProgress.levelType == dr.LevelProgress.LevelType.Tutorial)
		{
			dr.Account.Settings settings = dri.App.account.settings;
			// Ad loading happens only the first time the tutorial finishes. Whether it counts as
			// completed or skipped depends on safePlaceReached, which is set when the player
			// enters the finish.
			if (!settings.tutorialShown)
			{
				if (App.LStates.safePlaceReached)
					pellavel.ads.AdManager.LoadTutorialEnd();
				else
					pellavel.ads.AdManager.LoadTutorialSkip();
			}
			settings.tutorialShown = true;
			dri.App.account.settings = settings;
			
			// A skipped tutorial is saved and returns to the map with no results screen; a
			// completed one falls through to the results screen.
			if (!App.LStates.safePlaceReached)
			{
				dri.App.account.OnSkipTutorial(App.LStates, App.currentLevelPrefab);
				dri.App.account.Save();
				
				App.LoadMainMenu(DR_Menu.MenuScreen.Map, null, true);
				return;
			}
			else
			{
				dri.App.account.OnCompleteTutorial(App.LStates, App.currentLevelPrefab);
				dri.App.account.Save();
			}
			
			Screen_Results.Params resultParams	= new Screen_Results.Params();
			resultParams.level					= App.currentLevelPrefab;
			resultParams.levelStates			= App.LStates;
			
			App.LoadMainMenu(DR_Menu.MenuScreen.Results, resultParams, true);
			return;
		}

		// scores
		dri.App.social.OnLevelEnd(App.LStates);
		// Tournament levels submit their score to the multiplayer service instead of the local
		// score table.
		dri.App.social.Save();
		
		if (dr.LevelProgressHelper.IsTournament(_LevelProgress))
		{
			dr.Multiplayer.SetTournamentScore(LevelDesc.tournamentID, App.currentLevel, App.LStates);
		}
		else
		{
			App.scores.OnLevelEnd(App.currentLevel, App.LStates);
		}	

		// save result
		dri.App.account.UpdateMission(App.LStates);
		// Uses _Player.Inventory, so it relies on a live player, which holds whenever _Initialized
		// is true.
		dri.App.account.OnEndLevel(_Player.Inventory, App.LStates, App.currentLevelPrefab, _LevelProgress);
		dri.App.account.Save();
	}
	
	override public void Restart()
	{
		// Rebuilds the same level without recreating the sector manager. Both HUD and player are
		// recreated, and the per-death flags are cleared.
		if (!_Initialized)
			return;
		
		DestroyHud();
		DestroyPlayer();
		
		_ZombiesEmited		= false;
		_LevelEnded			= false;
		
		_ProgressValue		= 0.0f;
		
		// EmitZombies turns passed-object destruction off, so Restart turns it back on before the
		// sector manager restarts.
		_SectorManager.SetDestroyPassedOjects(true);
		_SectorManager.Restart();
		
		SetupLevelByType();
		
		UploadSectors(_SectorManager.CurrentStartPoint);
		
		// Passes tutorial = false, so even a tutorial level restarts with the account's equipped
		// items rather than the tutorial ones.
		if (!CreatePlayer(false, _SectorManager.CurrentStartPoint, _StartLine))
			return;
		
		dri.App.account.OnBeginLevel(App.currentLevel, _Player.Inventory);
		
		CreateHud();
		
		dr.Sound.UnpauseAllGame3DSounds();

		_State				= State.Playing;
		_FinishState		= FinishState.None;
	}
	
	public bool Resurrect(int cost)
	{
		// A null track point selects the branch that searches for a clear lane at the point of
		// death.
		return Resurrect(null, 0, cost);
	}
	
	/// <summary>
	/// Clears _Initialized up front. Any early false return therefore leaves the level stopped,
	/// since ManualUpdate and the other entry points bail out until a later success sets it again.
	/// </summary>
	public bool Resurrect(LevelTrackPoint fromTrackPoint, float distance, int cost)
	{
		if (!_Initialized)
			return false;
		
		_Initialized					= false;
		
		// Inventory and distance are snapshotted before the player is destroyed, so the new player
		// can be restored to them afterwards.
		int totalAmmo					= _Player.Inventory.totalAmmo;
		int oldTotalAmmo				= totalAmmo;
		int ammoClipSize				= _Player.Inventory.clipSize;
		int grenades					= _Player.Inventory.grenades;
		int firstAidKit					= _Player.Inventory.firstAidKit;
		int batteries					= _Player.Inventory.batteries;
		int food						= _Player.Inventory.food;
		
		float dist						= _Player.Motor.distanceMoved;
		
		_Player.Motor.RestoreTrackFollower();
		LevelTrackPoint currentToPoint	= _Player.Motor.TrackFollower.CurrentToPoint;
		int currentLine					= _Player.Motor.TrackFollower.CurrentLine;
		
		dr.SceneSettings settings		= LoadSceneSettings();
		if (settings == null)
			return false;
		
		int graceIterCount				= 1000;
		
		// Given an explicit point, the player is spawned there and then simulated in 0.1 second
		// immortal steps. This stops once it covers the requested distance or leaves its first
		// segment, with a cap of 1000 steps (100 simulated seconds).
		if (fromTrackPoint != null)
		{
			DestroyPlayer();
			// The first argument is CreatePlayer's tutorial flag, so on this path it is always
			// true and the tutorial weapon and grenade are equipped.
			if (!CreatePlayer(fromTrackPoint != null, fromTrackPoint, currentLine))
				return false;
			
			dr.LevelTrackPoint levelTrackPoint		= _Player.Motor.TrackFollower.CurrentToPoint;
			
			for (int n = 0; (_Player.Motor.TrackFollower.CurrentDistance < distance) && (levelTrackPoint == _Player.Motor.TrackFollower.CurrentToPoint) && n < graceIterCount; n++)
			{
				_Player.Health.SetImmortal(true);
				_Player.Behaviour.SetImmortal(true);
				_Player.ManualUpdate(0.1f, _SectorManager.currentAutoPickableObjects);
			}
			
			_Player.Health.SetImmortal(false);
			_Player.Behaviour.SetImmortal(false);
		}
		else
		{
			// find most close free line
			dr.LevelTrackPoint levelTrackPoint	= currentToPoint;
			
			// check forward turn
			if (levelTrackPoint.forwardPoint == null)
			{
				// When the death segment ends in a turn, one of the available left or right
				// branches is picked at random and the turn is completed in the sector manager at
				// once. A new point carrying the @resurrect@ prefix is built at the same position
				// and linked to that branch.
				List<dr.LevelTrackPoint> tryList		= new List<LevelTrackPoint>(2);
				if (levelTrackPoint.leftPoint != null)
					tryList.Add(levelTrackPoint.leftPoint);
				if (levelTrackPoint.rightPoint != null)
					tryList.Add(levelTrackPoint.rightPoint);
					
				if (tryList.Count == 0)
				{
					levelTrackPoint					= null;
					dri.App.Error("resurrect: no next point");
				}
				else
				{
					LevelTrackPoint newPoint		= tryList[Rand.Random(tryList.Count)];
					// BeginTurn is told true when the right branch was chosen.
					_SectorManager.BeginTurn(newPoint == levelTrackPoint.rightPoint);
					_SectorManager.TurnDone();
						
					levelTrackPoint					= new LevelTrackPoint("@resurrect@" + currentToPoint.pointName, currentToPoint.sectorName);
					levelTrackPoint.ResetLevelTrackPoint(currentToPoint.position, null, newPoint, null, levelTrackPoint.pointName, levelTrackPoint.sectorName);
				}	
			}
			
			// A dead end with neither forward nor side points aborts the resurrect.
			if (levelTrackPoint == null)
				return false;
			
			int startLine					= currentLine;
			
			int playerColliderMask			= _Player.playerColliderMask;
			CharacterController cc			= _Player.GetComponent<CharacterController>();
			if (!cc)
			{
				return false;
			}
			
			// The lane the player died in is kept if its path ahead is clear. Otherwise the clear
			// lane nearest by index is used. Ties go to the lower index because the loop ascends
			// and the comparison is strict: with the current lane 1 and lanes 0 and 2 both clear,
			// lane 0 wins.
			if (!CheckFreeDistance(startLine, levelTrackPoint, playerColliderMask, cc, settings))
			{
				startLine					= -1;
				
				// check all lines
				for(int n = 0; n < _SectorPrefabs._LineCount; ++n)
				{
					if (n == currentLine)
						continue;
					if (!CheckFreeDistance(n, levelTrackPoint, playerColliderMask, cc, settings))
						continue;
					if ((startLine == -1) || Mathf.Abs(currentLine - n) < Mathf.Abs(currentLine - startLine))
						startLine		= n;
				}
			}
			
			// If no lane is clear, the player is still respawned on the death lane, with warnings
			// logged.
			if (startLine >= 0)
			{
				dri.App.Log("resurrect: line=" + startLine + " point=" + levelTrackPoint.pointName + " sector=" + levelTrackPoint.sectorName);
				
				DestroyPlayer();
				if (!CreatePlayer(fromTrackPoint != null, levelTrackPoint, startLine))
					return false;
			}
			else
			{
				dri.App.Warning("unable to find resurrect point. point=" + levelTrackPoint.pointName + " sector=" + levelTrackPoint.sectorName);
				dri.App.Warning("resurrect: staring from die line " + startLine + " point=" + levelTrackPoint.pointName + " sector=" + levelTrackPoint.sectorName);
				
				DestroyPlayer();
				if (!CreatePlayer(fromTrackPoint != null, levelTrackPoint, currentLine))
					return false;
			}
		}
		
		// force update player motor to reset animation
		_Player.Motor.SetMovedDistance(dist);
		// A tiny update with the restored distance re-positions the motor and refreshes the sector
		// manager before play resumes.
		_Player.Motor.ManualUpdate(0.01f);
		_SectorManager.ManualUpdate(0.01f, _Player.Motor.TrackFollower.CurrentPosition, _Player.Motor.TrackFollower.CurrentDirection, _Player.Motor.distanceMoved);
		_Player.SetResurrected();
		
		App.LStates.AddPlayerResurrect();
		
		// In sweep levels, every enemy behind a point 25 units ahead of the player is removed,
		// which includes the enemies within those first 25 units. Iterating from the end keeps the
		// indices valid if destroying an enemy removes it from this list.
		if (_Sweep)
		{
			Vector3 direction		= _Player.Motor.TrackFollower.CurrentDirection;
			Vector3 position		= _Player.Motor.TrackFollower.CurrentPosition;
			position				+= direction * 25.0f;
			
			List<Enemy> enemies	= App.enemies.Enemies;
			for(int n = enemies.Count - 1; n >= 0; --n)
			{
				Enemy enemy			= enemies[n];
				Vector3 o			= enemy.position - position;
				
				if (Vector3.Dot(direction, o) < 0.0f)
				{
					_SectorManager.DestroyObject(enemy.transform);
				}
			}
		}
		
		DR_STAT.OnResurrect(App.currentLevel, App.LStates, cost);
		
		App.LStates.Player_Dead		= false;
		
		// return ammo & stuff
		if ((totalAmmo < (App.currentLevel._ClipCount * ammoClipSize)) || _LevelProgress.levelType == dr.LevelProgress.LevelType.Tutorial)
		{
			// Ammo is topped up to at least the level's clip count times the clip size (3 clips of
			// 30 gives a minimum of 90). Tutorial levels are always set to exactly that amount.
			totalAmmo = App.currentLevel._ClipCount * ammoClipSize;
		}
		_Player.Inventory.Reset(totalAmmo, ammoClipSize, grenades, firstAidKit, batteries);
		// Reset takes no food value, so the saved food is added back separately.
		_Player.Inventory.AddFood(food);
		
		if (_LevelProgress.levelType == dr.LevelProgress.LevelType.Tutorial)
		{
			// In the tutorial, rounds are spent, reloading whenever the clip empties, until total
			// ammo is back at the pre-death total. With 40 before death and 90 after the reset, 50
			// rounds are drained.
			while (_Player.Inventory.totalAmmo > oldTotalAmmo)
			{
				_Player.Inventory.GetAmmoFromClip();
				if (_Player.Inventory.ammoInClip == 0)
				{
					_Player.Inventory.Reload();
				}
			}
		}
		
		if (_HUD != null)
			_HUD.ResetPlayer(_Player);
		dr.Sound.UnpauseAllGame3DSounds();
		
		_ZombiesEmited		= false;
		_LevelEnded			= false;
		
		_Initialized		= true;
		
		_State				= State.Playing;
		return true;
	}
	
	private void DestroyPlayer()
	{
		// Null-safe. The light-probe registration is removed before the object is destroyed.
		if (!_Player)
			return;
		
		_SectorManager.RemoveLightProbeObject(_Player.gameObject);
		_Player.ManualDestroy();
		GameObject.DestroyImmediate(_Player.gameObject);
		_Player				= null;
	}
	
	private bool CreatePlayer(bool tutorial, LevelTrackPoint fromTrackPoint, int startLine)
	{
		// Returns false when there is no player prefab, leaving _Initialized unchanged. Returns
		// false and clears _Initialized when instantiation fails.
		DestroyPlayer();
		
		if (dri.App.globalParams._Player == null)
			return false;
		
		_Player					= Instantiate(dri.App.globalParams._Player) as Player;
		if (_Player == null)
		{
			_Initialized		= false;
			return false;
		}
		
		WeaponState weaponState	= null;
		dr.Grenade grenade			= null;
		dr.Suit suit			= null;
		List<dr.FunItem> funItems	= null;
		GetEquippedItems(tutorial, out weaponState, out grenade, out suit, out funItems);
		
		// NoWeapon_Survival replaces the equipped weapon with the first Stub-type weapon in the
		// global list, or with null if there is none.
		if (_LevelProgress.levelType == LevelProgress.LevelType.NoWeapon_Survival)
		{
			weaponState = null;
			foreach(dr.Weapon weapon in dri.App.globalParams._Weapons)
			{
				if (weapon == null)
					continue;
				if (weapon._Type != dr.Weapon.WeaponType.Stub)
					continue;
				
				weaponState = new WeaponState(weapon);
				break;
			}
		}
		
		_Player.Init(weaponState, grenade, suit, funItems, App.currentLevel._ClipCount);
		// The sector fade-out time is 6.4 divided by motor speed, e.g. speed 8 gives 0.8 seconds.
		// A speed of zero skips this step rather than dividing by it.
		if (_Player.Motor.Speed > 0)
			_SectorManager.SetFadeOutTime(6.4f / _Player.Motor.Speed);
		
		dr.SceneSettings settings	= LoadSceneSettings();
		if (settings == null)
			return false;
		
		// The motor is placed on the track only when a point is given; Init and Restart pass the
		// sector manager's current start point.
		if (fromTrackPoint != null)
		{
			_Player.Motor.Init(fromTrackPoint, startLine, _SectorPrefabs._LineCount, _SectorPrefabs._LineDistance, settings._TurnDistance, _SectorManager);
		}
		
		_Player.SetupCamera(settings._CameraFarClipPlane, _Scene);
		
		// Enemies spawned by the sector manager target this player's health component.
		_SectorManager.SetEnemiesTarget(_Player.Health);
		
		_SectorManager.SetEnemiesTarget(_Player.Health);
		_SectorManager.AddLightProbeObject(_Player.gameObject, false);
		_Player.UpdateLightProbesAnchor();
		
		return true;
	}
	
	private bool CheckFreeDistance(int line, dr.LevelTrackPoint point, int mask, CharacterController cc, dr.SceneSettings ss)
	{
		// Builds a throwaway TrackFollower on the given lane and finds the ground by casting down
		// from 2 units above, over 10 units. It then sweeps a capsule shaped like the
		// CharacterController forward by UNLOAD_DISTANCE, and the lane counts as free only if
		// nothing on the mask is hit.
		if (cc == null || ss == null)
			return false;
		
		dr.TrackFollower tracking	= new TrackFollower();
		tracking.Reset(point, line, _SectorPrefabs._LineCount, _SectorPrefabs._LineDistance, ss._TurnDistance);
		
		Vector3 direction			= tracking.CurrentDirection;
		
		Vector3 newPos				= tracking.CurrentPosition;
		RaycastHit hitInfo;
		if (!Physics.Raycast(newPos + new Vector3(0, 2.0f, 0), Vector3.down, out hitInfo, 10.0f, mask))
			return false;

		// The capsule is lifted by the step offset minus 0.05 and shortened by the same amount, so
		// low steps are not counted as obstacles. For example, step 0.3 and height 2 give a lift
		// of 0.25 and a height of 1.75. The height is never allowed below 0.1.
		float oy	= cc.stepOffset - 0.05f;
		if (oy < 0) oy = 0;
		float height	= cc.height - oy;
		if (height <= 0.1f)
			height = 0.1f;
		
		Vector3 fp				= hitInfo.point + new Vector3(0, oy * 0.9f, 0);
		Vector3 p0				= fp + cc.center + Vector3.up * (-height * 0.5f);
		Vector3 p1				= p0 + Vector3.up * height;
		
		// The radius gets a 0.01 margin so obstacles exactly touching the controller count as
		// hits.
		return !Physics.CapsuleCast(p0, p1, cc.radius + 0.01f, direction, UNLOAD_DISTANCE, mask);
	}

	//----------------------------------------------------------------------------------------------------------------//

	public override void OnAppPause()
	{
		// Only the HUD reacts to the application pausing.
		if (_HUD != null)
			_HUD.OnAppPause();
	}
	
	override public void ManualUpdate()
	{
		// The HUD is ticked first, and its pause stops the rest of the frame. An uninitialized
		// level only ever ticks the HUD.
		if (_HUD != null)
		{
			_HUD.ManualUpdate();
			if (_HUD.paused)
				return;
		}
		
		if (!_Initialized)
			return;

		float deltaTime					= dri.App.gameDeltaTime;
			
		_Player.ManualUpdate(deltaTime, _SectorManager.currentAutoPickableObjects);
		// The sector manager is updated after the player, so sector streaming uses this frame's
		// position and direction.
		_SectorManager.ManualUpdate(deltaTime, _Player.Motor.TrackFollower.CurrentPosition, _Player.Motor.TrackFollower.CurrentDirection, _Player.Motor.distanceMoved);
		App.enemies.UpdateEnemies(deltaTime);
		
		dr.LevelProgress.LevelType levelType		= _LevelProgress.levelType;
		
		switch(_State)
		{
		case State.Playing:
			App.LStates.SetMetersRunned((int)_Player.Motor.distanceMoved);
		
			// Death switches state at once; the Dead branch runs from the next frame.
			if (App.LStates.Player_Dead)
			{
				_State			= State.Dead;
				break;
			}
			else if (levelType == dr.LevelProgress.LevelType.Distance)
			{
				_ProgressValue	= _SectorManager.distanceProgress;
				if (_HUD)
					_HUD.SetLevelProgress(_ProgressValue);
			}
			else if (levelType == dr.LevelProgress.LevelType.Sweep)
			{
				_ProgressValue	= _SectorManager.distanceProgress;
				if (_HUD)
					_HUD.SetLevelProgress(_ProgressValue);
			}			
			else if (levelType == dr.LevelProgress.LevelType.Collect)
			{
				// For Collect and Kill levels, meeting the target tells the sector manager to show
				// the finish sector, and this is repeated on every frame after the target is met.
				if (_LevelTargetCount <= _Player.Inventory.food)
				{
					_SectorManager.SetShowFinishSector();
				}
			}
			else if (levelType == dr.LevelProgress.LevelType.Kill)
			{
				if (_LevelTargetCount <= App.LStates.totalZombieKilled)
				{
					_SectorManager.SetShowFinishSector();
				}				
			}
			
			// In sweep modes a missed enemy starts the slow-motion sequence, and the break skips
			// the finish checks for this frame.
			if ((levelType == LevelProgress.LevelType.Sweep) || (levelType == LevelProgress.LevelType.Sweep_Survival))
			{
				dr.Enemy missedEnemy	= _Player.Attack.missedEnemy;
				if (missedEnemy)
				{
					_State = State.MissedEnemy;
					_MissedEnemy			= missedEnemy;
					_MissedEnemyTimer		= 0.0f;
					_MissedEnemyState		= MissedEnemyState.Slowdown;
					
					dr.Sound.PlaySound(_Player._Slowdown);
					break;
				}
			}				

			if (_Sky != null)
			{
				_Sky.transform.position		= _Player.Motor.middleTrackPoint;
			}
			
			if (_LevelWithFinishSector)
			{
				// The finish sector may not exist yet, in which case the rest of this frame's
				// Playing logic is skipped.
				Sector_Finish fs			= _SectorManager.FinishSector as Sector_Finish;
				if (fs == null)
					break;
				
				_Player.Behaviour.SetFinishParams(fs.CameraFinishPoint, fs.StartCharAnimationPoint);
				
				if (App.LStates.Player_OnFinish)
				{
					if (fs.Door != null)
					{
						Animation[] at			= fs.Door.GetComponentsInChildren<Animation>();
						foreach(Animation a in at)
						{
							a.Play("open");
						}
					}
					
					_State		= State.Finish;
					_FinishState	= FinishState.OnFinishBegin;
					
					App.LStates.SetSafePlaceReached(true);
					
					// On reaching the finish, Distance and Sweep levels record exactly the level's
					// nominal distance as meters run.
					if ((levelType == dr.LevelProgress.LevelType.Distance) || (levelType == dr.LevelProgress.LevelType.Sweep))
					{
						App.LStates.SetMetersRunned(Mathf.FloorToInt(_LevelProgress.GetComponent<dr.LevelProgress_Distance>().distance));
					}
				}
			}
			break;
		case State.Finish:
			// Dying during the finish sequence still counts as death, unless the door has already
			// closed.
			if (App.LStates.Player_Dead && (_FinishState != FinishState.OnDoorClosed))
			{
				_State		= State.Dead;
			}
			else 
			{
				switch(_FinishState)
				{
				// Repeats the finish setup from the Playing branch and advances only while the
				// player is on the finish.
				case FinishState.OnFinishBegin:
					{
						Sector_Finish fs		= _SectorManager.FinishSector as Sector_Finish;
						if (fs == null)
							break;
					
						_Player.Behaviour.SetFinishParams(fs.CameraFinishPoint, fs.StartCharAnimationPoint);
						
						if (App.LStates.Player_OnFinish)
						{
							if (fs.Door != null)
							{
								Animation[] at			= fs.Door.GetComponentsInChildren<Animation>();
								foreach(Animation a in at)
								{
									a.Play("open");
								}
							}
							
							App.LStates.SetSafePlaceReached(true);
							
							if ((levelType == dr.LevelProgress.LevelType.Distance) || (levelType == dr.LevelProgress.LevelType.Sweep))
							{
								App.LStates.SetMetersRunned(Mathf.FloorToInt(_LevelProgress.GetComponent<dr.LevelProgress_Distance>().distance));
							}
							
							_FinishState	= FinishState.OnCameraWait;
						}
					}
					break;
				case FinishState.OnCameraWait:
					if (_Player.Motor.FinishCameraDone)
					{
						Sector_Finish fs		= _SectorManager.FinishSector as Sector_Finish;
						if (fs != null)
						{
							if (!dr.LevelProgressHelper.IsDailyChallenge(_LevelProgress))
							{
								// Outside daily challenges, a few zombies spawn behind the camera
								// finish point. The offset of -6 puts them UNLOAD_DISTANCE - 6 = 2
								// units behind that point.
								int zc	= Rand.Random(2, 5);
								EmitZombies(zc, fs.CameraFinishPoint, -6.0f);
							}
						}		
						
						_FinishState 	= FinishState.OnPlayerFinishWait;
					}
					break;
				case FinishState.OnPlayerFinishWait:
					if (_Player.Behaviour.Finished)
					{
						Sector_Finish fs		= _SectorManager.FinishSector as Sector_Finish;
						if ((fs != null) && (fs.Door != null))
						{
							Animation[] at			= fs.Door.GetComponentsInChildren<Animation>();
							foreach(Animation a in at)
							{
								a.Play("close");
							}
						}
						_FinishState	= FinishState.OnDoorClosed;
					}
					break;
				case FinishState.OnDoorClosed:
					_DoorClosingTimer	+= deltaTime;
					// The door gets 2 seconds to close. Daily challenges end on the first frame of
					// this state and go to the reward screen instead of the results screen.
					if (_DoorClosingTimer > 2.0f || dr.LevelProgressHelper.IsDailyChallenge(_LevelProgress))
					{
						EndLevel();
						
						if (dr.LevelProgressHelper.IsDailyChallenge(_LevelProgress))
						{
							App.LoadMainMenu(DR_Menu.MenuScreen.Reward, null, true);
						}
						else
						{
							pellavel.ads.AdManager.LoadStageComplete();
							pellavel.ads.AdManager.LoadMoreApp(pellavel.ads.AdPlace.StageComplete);
							
							Screen_Results.Params resultParams	= new Screen_Results.Params();
							resultParams.level					= App.currentLevelPrefab;
							resultParams.levelStates			= App.LStates;
							
							App.LoadMainMenu(DR_Menu.MenuScreen.Results, resultParams, true);
						}
					}
					break;
				}
			}
			break;
		case State.Dead:
			{
				// Once per death, except in sweep and tutorial levels, zombies spawn 2.6 + 8 =
				// 10.6 units behind the death position.
				if (!_ZombiesEmited && !_Sweep && levelType != dr.LevelProgress.LevelType.Tutorial)
				{
					int zc	= Rand.Random(1, 4);
					EmitZombies(zc, App.LStates.Player_Position, 2.6f);
					
					_ZombiesEmited	= true;
				}
			
				// Waits until the player's death has been shown. Backpack_Survival then ends the
				// level and opens the results screen; every other type submits the tournament
				// score if needed and shows the death screen.
				if (_Player.deathShown && !_LevelEnded)
				{
					_LevelEnded				= true;
					
					if (_LevelProgress.levelType == LevelProgress.LevelType.Backpack_Survival)
					{
						EndLevel();
						
						pellavel.ads.AdManager.LoadReturnToMap();
						
						Screen_Results.Params resultParams	= new Screen_Results.Params();
						resultParams.level					= App.currentLevelPrefab;
						resultParams.levelStates			= App.LStates;
						
						App.LoadMainMenu(DR_Menu.MenuScreen.Results, resultParams, true);
					}
					else
					{
						if (dr.LevelProgressHelper.IsTournament(_LevelProgress))
						{
							dr.Multiplayer.SetTournamentScore(LevelDesc.tournamentID, App.currentLevel, App.LStates);
						}
						
						if (_HUD)
							_HUD.ShowDeathScreen();
					}
				}
			}
			break;
		case State.MissedEnemy:
			{
				switch(_MissedEnemyState)
				{
				case MissedEnemyState.Slowdown:
					{
						_MissedEnemyTimer	+= dri.App.realDeltaTime;
						
						// The time scale falls linearly with real time: after 0.5 seconds it is
						// 0.55. It reaches zero at about 1.11 seconds (1 / 0.9), which moves the
						// sequence to CameraFly.
						float invMissedEnemyTimer	= 1.0f - _MissedEnemyTimer * 0.9f;
						
						if (invMissedEnemyTimer > 0.0f)
						{
							Time.timeScale			= invMissedEnemyTimer;
						}
						else
						{
							Time.timeScale			= 0.0f;
							
							_MissedEnemyState	= MissedEnemyState.CameraFly;
							// The stored enemy may have been destroyed, so it is re-read from the
							// player. The camera targets a point 1 up and 4 back from the enemy's
							// head, or 3 up and 5 back from the player when no enemy remains.
							if (!_MissedEnemy)
								_MissedEnemy		= _Player.Attack.missedEnemy;
							
							if (_MissedEnemy)
							{
								_Player.Motor.MissingEnemy(_MissedEnemy.headPosition + Vector3.up * 1 - _Player.transform.forward * 4.0f);
							}
							else
							{
								_Player.Motor.MissingEnemy(_Player.transform.position + Vector3.up * 3 - _Player.transform.forward * 5.0f);
							}
						}
					}
					break;
				case MissedEnemyState.CameraFly:
					// The time scale is forced to zero on every frame until the motor reports that
					// the camera move is finished.
					Time.timeScale			= 0.0f;
					
					if (_Player.Motor.missingEnemyCameraDone)
					{
						_MissedEnemyState	= MissedEnemyState.Delay;
						_MissedEnemyTimer	= 0.0f;
					}
					break;
				case MissedEnemyState.Delay:
					// After the death screen is shown, this state returns early and leaves the
					// time scale at zero; ManualDestroy restores it.
					if (_LevelEnded)
						return;
					
					Time.timeScale			= 0.0f;
					
					_MissedEnemyTimer		+= dri.App.realDeltaTime;
					if (_MissedEnemyTimer < 1.5f)
						break;
						
					_LevelEnded				= true;
					
					if (dr.LevelProgressHelper.IsTournament(_LevelProgress))
					{
						dr.Multiplayer.SetTournamentScore(LevelDesc.tournamentID, App.currentLevel, App.LStates);
					}
					
					if (_HUD)
						_HUD.ShowDeathScreen();
					break;
				}
			}
			break;
		}
	}
	
	private void 	EmitZombies(int zombieCount, Vector3 pos, float distance)
	{
		// Does nothing for a zero count or for a default respawn with no usable objects. Entries
		// that are null or have no object are filtered out before picking.
		if (zombieCount <= 0)
			return;
		if (_LevelProgress._DefaultRespawn == null)
			return;
		if (_LevelProgress._DefaultRespawn._Objects == null)
			return;
		if (_LevelProgress._DefaultRespawn._Objects.Length == 0)
			return;
		
		_LevelProgress._DefaultRespawn.Prepare();
		
		// filter empty items
		List<Respawn.RespawnObject> respawns			= new List<Respawn.RespawnObject>(_LevelProgress._DefaultRespawn._Objects.Length);
		foreach(Respawn.RespawnObject respawn in _LevelProgress._DefaultRespawn._Objects)
		{
			if (respawn == null)
				continue;
			if (respawn._Object == null)
				continue;
			
			respawns.Add(respawn);
		}
		if (respawns.Count == 0)
			return;
		
		// Passed-object destruction stays off until Restart turns it back on.
		_SectorManager.SetDestroyPassedOjects(false);

		Vector3 direction			= App.LStates.Player_Direction;
		Vector3 perp				= Vector3.Cross(direction, Vector3.up);
		
		float spread				= 4.0f;
		// The spawn line is moved back along the player's direction by UNLOAD_DISTANCE plus the
		// given distance; a negative distance brings it closer.
		pos							-= direction * (UNLOAD_DISTANCE + distance);
		
		for(int n = 0; n < zombieCount; ++n)
		{
			Respawn.RespawnObject respawn	= respawns[Rand.Random(respawns.Count)];
			
			// Each zombie gets a random sideways offset, scaled by spread, along the axis
			// perpendicular to the player's direction.
			Vector3 wp					= pos + perp * (spread * dr.Rand.Value_2S);
			RaycastHit hitInfo;
			// A spot needs ground on the enemy-collision layer and must not already have an enemy
			// under it. Failed spots are not retried, so fewer zombies than requested may appear.
			if (!Physics.Raycast(wp + Vector3.up * 5, Vector3.down, out hitInfo, 100.0f, dr.Layers.enemyCollisions))
				continue;
				
			if (Physics.Raycast(hitInfo.point + Vector3.up * 5, Vector3.down, out hitInfo, 100.0f, dr.Layers.enemies))
				continue;
			
			GameObject enemy			= _SectorManager.Spawn(respawn._Object, hitInfo.point, Quaternion.LookRotation(direction));
			if (!enemy)
				continue;
			
			dr.Enemy enemyPoinst		= enemy.GetComponent<dr.Enemy>();
			if (!enemyPoinst)
				continue;
			
			// Spawned zombies walk randomly and are told to attack the player's health.
			enemyPoinst.SetRandomWalkMode(true);
			enemyPoinst.Attack(_Player.Health);
		}
	}
	
	private void				GetEquippedItems(bool tutorial, out WeaponState weaponState, out dr.Grenade grenade, out dr.Suit suit, out List<dr.FunItem> funItems)
	{
		// Outside the tutorial, the items come from the player's equipment for the current level.
		// In the tutorial, only the tutorial weapon and grenade are set, and suit and fun items
		// stay null.
		weaponState				= null;
		grenade					= null;
		suit					= null;
		funItems				= null;
		
		if (!tutorial)
		{
			Player.GetEquippedItems(App.currentLevel, out weaponState, out grenade, out suit, out funItems);
		}
		else
		{
			if (dri.App.globalParams._Tutorial._Weapon)
				weaponState	= new WeaponState(dri.App.globalParams._Tutorial._Weapon);
			grenade			= dri.App.globalParams._Tutorial._Grenade;
		}
		
	}
	
	private void 	CreateHud()
	{
		// Replaces any existing HUD. Without a HUD prefab, the level simply runs with no HUD.
		DestroyHud();
		
		if (!dri.App.globalParams._HUD)
			return;
		
		_HUD						= Instantiate(dri.App.globalParams._HUD) as HUD;
		if (!_HUD)
			return;
		
		_HUD.Init(_Player, App.currentLevel, this, _LevelProgress, _LevelTargetCount);
	}
	
	private void	DestroyHud()
	{
		// Null-safe; the HUD is torn down through ManualDestroy before its object is destroyed.
		if (!_HUD)
			return;
		
		_HUD.ManualDestroy();
		GameObject.DestroyImmediate(_HUD.gameObject);
		_HUD		= null;
	}
	
	private void SetupLevelByType()
	{
		// Collect and Kill levels set a target count checked in ManualUpdate. Distance, Sweep and
		// Tutorial levels tell the sector manager the distance at which to show the finish. Any
		// other type has no finish sector.
		switch(_LevelProgress.levelType)
		{
		case dr.LevelProgress.LevelType.Collect:
			_LevelTargetCount			= _LevelProgress.GetComponent<dr.LevelProgress_Collect>()._CollectCount;
			_LevelWithFinishSector		= true;
			break;
		case dr.LevelProgress.LevelType.Kill:
			_LevelTargetCount			= _LevelProgress.GetComponent<dr.LevelProgress_Kill>()._KillCount;
			_LevelWithFinishSector		= true;
			break;
		case dr.LevelProgress.LevelType.Distance:
			{
				_SectorManager.SetShowFinishSectorInMeters(_LevelProgress.GetComponent<dr.LevelProgress_Distance>().distance);
				_LevelWithFinishSector	= true;
			}
			break;
		case dr.LevelProgress.LevelType.Sweep:
			{
				_SectorManager.SetShowFinishSectorInMeters(_LevelProgress.GetComponent<dr.LevelProgress_Sweep>().distance);
				_LevelWithFinishSector	= true;
			}
			break;
		case dr.LevelProgress.LevelType.Tutorial:
			{
				_SectorManager.SetShowFinishSectorInMeters(_LevelProgress.GetComponent<dr.LevelProgress_Tutorial>()._Distance);
				_LevelWithFinishSector		= true;
			}
			break;
		default:
			_LevelWithFinishSector	= false;
			break;
		}
	}
	
	private void UploadSectors(LevelTrackPoint point)
	{
		// A null point is ignored.
		if (point == null)
			return;
		
		// upload sectors
		for(int n = 0; n < 16; ++n)
		{
			// Sixteen zero-time updates at the point, facing +Z, let the sector manager stream in
			// its sectors before the first real frame.
			_SectorManager.ManualUpdate(0.0f, point.position, Vector3.forward, 0.0f);
		}
	}

	private float GetInteractDistance(bool tutorial)
	{
		// Returns the larger of the account weapon's range and the grenade's reach, taken as throw
		// speed minus run speed, times the fuse delay, plus the blast radius.
		WeaponState weaponState	= null;
		dr.Grenade grenade			= null;
		dr.Suit suit			= null;
		List<dr.FunItem> funItems	= null;
		GetEquippedItems(tutorial, out weaponState, out grenade, out suit, out funItems);
		
		float interactDistance		= 0;
		
		// weapon
		if (dri.App.account.equippedWeapon != null)
		{
			interactDistance		= dri.App.account.equippedWeapon.GetParamValueByType(WeaponState.ParamType.Range);
		}
		
		// grenades
		if (grenade && dri.App.globalParams._Player)
		{
			Grenade grenadeComp		= dr.ComponentAccessor.GetComponentInChildren<Grenade>(grenade.gameObject);
			Rigidbody grenadeBody	= dr.ComponentAccessor.GetComponentInChildren<Rigidbody>(grenade.gameObject);
			if (grenadeBody && grenadeBody.mass > 0.0f && grenadeComp)
			{
				// For example, impulse z 20, mass 1, run speed 8, delay 1.5 and radius 3 give (20
				// - 8) × 1.5 + 3 = 21. The mass > 0 check avoids dividing by zero.
				float force			= grenadeComp._ThrowImpulse.z / grenadeBody.mass;
				
				PlayerMotor playerMotor	= dr.ComponentAccessor.GetComponentInChildren<PlayerMotor>(dri.App.globalParams._Player.gameObject);
				if (playerMotor)
				{
					float expDist		= (force - playerMotor.Speed) * grenadeComp._ExplosionDelay;
					interactDistance	= Mathf.Max(interactDistance, expDist + grenadeComp._ExplosionRadius );
				}
			}
		}
		
		return interactDistance;
	}
}
