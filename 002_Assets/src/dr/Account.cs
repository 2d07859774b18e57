/*
 * Holds the player's whole persistent profile: money, consumables, owned weapons, grenades, suits,
 * fun, special and upgrade items, level and mission progress, purchases, and timed features such
 * as energy, daily bonus and challenge, special levels, offers and weapon upgrades. All of it is
 * read from and written to the "account" PlayerPreferences section. The constructor either loads
 * the profile from prefs or builds a new one from the NewPlayerParams resource, then grants the
 * daily bonus. Gameplay drives it in pairs of calls: OnBeginLevel snapshots progress, and
 * whichever of OnEndLevel, OnRestartLevel or OnLeaveLevel runs first closes the run, syncing
 * inventory back and paying rewards, because each of them clears m_onLevel. Items from the shop,
 * purchases, rewards and tournaments all go through AddShopItem and AddItem, and nothing reaches
 * storage until one of the Save methods runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace dr
{
public class Account
{
	/// <summary>
	/// Starting profile used by ResetToInitial and ResetProgress. Its _Mission is also the head of
	/// the mission chain that GetMissionByUID, GetLevelByUID, GetLevelByID and AddUnlockedItems
	/// walk through _NextMission.
	/// </summary>
	public class InspectorAccount : MonoBehaviour
	{
		public Money.Inspector		_Money;

		public Weapon				_Weapon;
		public Grenade				_Grenade;
		/// <summary>
		/// Count given to the starting _Grenade only; ResetToInitial creates its GrenadeState with
		/// this amount.
		/// </summary>
		public int					_GrenadeCount;
		/// <summary>
		/// Starting battery count; a new profile begins with this value and zero first aid kits.
		/// </summary>
		public int					_BatteryCount;
		public Suit					_Suit;
		public Level				_Level;
		public Mission				_Mission;
	}

	/// <summary>
	/// Pool of items that GenerateAndCollectRandomItems draws from through a RandomItems built on
	/// _Items.
	/// </summary>
	public class InspectorBackpack : MonoBehaviour
	{
		public InspectorRandomItems.Item[] _Items;
	}
	
	/// <summary>
	/// Configuration read by SelectCurrentDailyChallenge. _Bonuses yields the list of prizes that
	/// can actually be won and a second list used only for display.
	/// </summary>
	public class InspectorDailyChallenge : MonoBehaviour
	{
		[Serializable]
		public class Challenge
		{
			public Level _Level;
		}
		
		public Challenge[]	_Challenges;
		public InspectorRandomItems	_Bonuses;
		/// <summary>
		/// Compared against Rand.value on each winning bonus collection to decide whether a bonus
		/// weapon is tried before the normal prize list.
		/// </summary>
		public float		_WeaponProbability;
		/// <summary>
		/// Compared against Rand.value once per selected challenge to decide whether a weapon
		/// appears among the left-over bonuses shown after a win.
		/// </summary>
		public float		_WeaponShopProbability;
	}
	
	public class InspectorSpecialLevels : MonoBehaviour
	{
		/// <summary>
		/// Cycled through by SelectCurrentSpecialLevel; null entries are dropped before indexing.
		/// </summary>
		public Level[] _SpecialLevels;
	}
	
	/// <summary>
	/// Both _OfferTime and _OffersInterval are in hours, since UpdateCurrentOffer feeds them to
	/// AddHours and ClearCurrentOffer to TimeSpan.FromHours.
	/// </summary>
	public class InspectorSpecialOffers : MonoBehaviour
	{
		[Serializable]
		public class Offer
		{
			public ShopItemBase _Offer;
			public float		_OfferTime;
		}
		
		public Offer[]	_Offers;
		public float	_OffersInterval;
	}
	
	/// <summary>
	/// Snapshot taken by OnBeginLevel for the current run. startTime gives the run duration sent to
	/// DR_STAT, ownBatteries caps batteries after a Shocker special level, and taskValues holds the
	/// three mission task values at run start, which cumulative tasks add onto.
	/// </summary>
	class LevelParams
	{
		public float		startTime;
		public int			ownBatteries;
		public int[]		taskValues = new int[3];
	}
	
	/// <summary>
	/// Runtime state of one level on the map, stored in m_levels keyed by the level's prefabUID.
	/// </summary>
	public class LevelState
	{
		/// <summary>
		/// SaveLevels stores these states as ints, so the members must keep their order. Only
		/// CompletedClosed counts toward CalculateCompletedLevels; survival levels end at Completed
		/// instead.
		/// </summary>
		public enum State
		{
			Locked,
			New,
			Played,
			Dead,
			Completed,
			CompletedClosed
		};
		
		Level				m_level;
		State				m_state;
		/// <summary>
		/// Index of the mission in the chain that opened this level, or -1 for levels added from a
		/// location.
		/// </summary>
		int					m_missionNumber;
		
		public Level level		{ get { return m_level; } }
		public State state		{ get { return m_state; } }
		public int missionNumber{ get { return m_missionNumber; } }
		
		public LevelState(State state, Level level, int missionNumber )
		{
			m_state = state;
			m_level = level;
			m_missionNumber = missionNumber;
		}
		
		/// <summary>
		/// Internal so that only Account code can move a level between states.
		/// </summary>
		internal void SetState(State state)
		{ m_state = state; }
	}
	
	/// <summary>
	/// Title and description of a non-consumable in-app product, keyed by product ID in m_products.
	/// UpdatePurchasedProduct refreshes them from the shop item.
	/// </summary>
	public class Product
	{
		string m_localizedTitle;
		string m_localizedDescription;
		
		public string localizedTitle		{ get { return m_localizedTitle; } }
		public string localizedDescription	{ get { return m_localizedDescription; } }
		
		public Product(string _localizedTitle, string _localizedDescription)
		{
			m_localizedTitle = _localizedTitle;
			m_localizedDescription = _localizedDescription;
		}
		
		/// <summary>
		/// Only UpdatePurchasedProduct calls this, after the store reports localized text.
		/// </summary>
		internal void SetLocalizedInfo(string _localizedTitle, string _localizedDescription)
		{
			m_localizedTitle = _localizedTitle;
			m_localizedDescription = _localizedDescription;
		}
	}
	
	/// <summary>
	/// A store transaction keyed by its order ID in m_purchases. An order ID seen before makes
	/// IsProductPurchased report true, which blocks granting the same order twice.
	/// </summary>
	public class Purchase
	{
		string m_orderID;
		string m_productID;
		
		public string orderID			{ get { return m_orderID; } }
		public string productID			{ get { return m_productID; } }
		
		public Purchase(string order, string product)
		{
			m_orderID = order;
			m_productID = product;
		}
	}
	
	/// <summary>
	/// Because this is a struct, the settings property returns a copy. Callers must change the
	/// copy, assign it back through the setter, then call SaveSettings to persist it.
	/// </summary>
	public struct Settings
	{
		public bool				introShown;
		public bool				tutorialShown;
		public bool				swipeToTurn;
		public int				readNewsCount;
		public int				readFacebookCount;
		public Map				map;
		public Shop				shop;
		
		/// <summary>
		/// LoadOtherSettings calls this before reading prefs, so keys that are not read keep these
		/// defaults.
		/// </summary>
		internal void Reset()
		{
			introShown = false;
			tutorialShown = false;
			swipeToTurn = false;
			readNewsCount = 0;
			readFacebookCount = 0;
			map.Reset();
			shop.Reset();
		}
		
		public struct Map
		{
			public bool			hasData;
			public float		x;
			public float		y;
			public UID[]		levels;
			
			internal void Reset()
			{
				hasData = false;
				x = 0;
				y = 0;
				// Starts as an empty array rather than null; SaveOtherSettings also replaces null
				// with an empty array before writing the count.
				levels = new UID[0];
			}
		}
		
		public struct Shop
		{
			public string		tab;
			public float		pos;
			
			internal void Reset()
			{
				tab = String.Empty;
				pos = 0;
			}
		}
	}
	
	/// <summary>
	/// Kept in the separate local prefs from DR_APP.prefs.GetLocalPrefs("account"), not in the
	/// account prefs the rest of the profile uses.
	/// </summary>
	public struct LocalSettings
	{
		/// <summary>
		/// Persisted as an int, so the numeric values must stay fixed.
		/// </summary>
		public enum TimeEvent
		{
			Sent_None = 0,
			Sent_15 = 1,
			Sent_30 = 2,
			Sent_60 = 3
		}
		
		public int				cumulativeSessionTime;
		public TimeEvent		timeEvent;
		public int				sessionNumber;
		public int				facebookPromptSessionNumber;
		
		internal void Reset()
		{
			cumulativeSessionTime = 0;
			timeEvent = TimeEvent.Sent_None;
			sessionNumber = 0;
			facebookPromptSessionNumber = 0;
		}
	}
	
	/// <summary>
	/// Lifetime totals accumulated by both AddToStat overloads. deathCount also gates special
	/// levels in SelectCurrentSpecialLevel.
	/// </summary>
	public struct Statistics
	{
		public int zombieKilled_Weapon;
		public int zombieKilled_Grenade;
		public int zombieKilled_Headshot;
		public int cashPicked;
		public int cashErn;
		public int coinsErn;
		public int metersRunned;
		public int deathCount;
		
		internal void Reset()
		{
			zombieKilled_Weapon = 0;
			zombieKilled_Grenade = 0;
			zombieKilled_Headshot = 0;
			cashPicked = 0;
			cashErn = 0;
			coinsErn = 0;
			metersRunned = 0;
			deathCount = 0;
		}
	}
	
	/// <summary>
	/// Resource read by LoadWatchRewards; null entries in _Rewards are skipped there.
	/// </summary>
	public class InspectorWatchRewards : MonoBehaviour
	{
		public ShopItemBase		_CoinsReward;
		public ShopItemBase[]	_Rewards;
	}
	
	/// <summary>
	/// The one weapon upgrade in progress. The static lastEndTime is shared by every instance and
	/// blocks CanUpgradeWeapon until that time. UpgradeWeapon sets it to the new end time, and
	/// DoFinishWeaponUpgrade sets it to the moment of finishing.
	/// </summary>
	public class CurrentWeaponUpgrade
	{
		internal UID				uid = UID.EMPTY;
		internal WeaponState.ParamType	type = WeaponState.ParamType.None;
		internal DateTime		endTime = new DateTime(0);
		
		// STATIC
		internal static DateTime	lastEndTime = new DateTime(0);
		
		public UID weaponUID
		{ get { return uid; } }
		
		public WeaponState.ParamType paramType
		{ get { return type; } }
		
		/// <summary>
		/// Never negative. With endTime at 12:10 and the clock at 12:04 it gives 6 minutes; from
		/// 12:10 onward it gives zero.
		/// </summary>
		public TimeSpan timeLeft
		{
			get
			{
				DateTime time = DR_APP.timeUTC;
				return time < endTime ? endTime - time : TimeSpan.FromDays(0);
			}
		}
	}
	
	/// <summary>
	/// Extra batteries handed to the inventory on special levels whose override item is a Shocker.
	/// SetAmmoGrenadesMedkitsAndBatteriesFromInventory takes them back afterwards by capping at the
	/// batteries owned before the run.
	/// </summary>
	const int SHOCKER_SPECIAL_LEVEL_BATTERIES = 50;
	/// <summary>
	/// The unit is hours, because offers compare it with _OfferTime, which is later passed to
	/// AddHours.
	/// </summary>
	const float MIN_OFFER_SHOW_TIME = 1.0f / 60.0f; // one minute
	
	/// <summary>
	/// Changed only through += and -=. The public money property hands out m_money.Clone() instead
	/// of the field itself.
	/// </summary>
	Money						m_money;
	int							m_firstAidKit;
	int							m_batteries;

	/// <summary>
	/// Runtime progress of the mission named by m_currentInspectorMission. The two are replaced
	/// together in ResetToInitial, ResetProgress, CompleteMission and LoadCurrentMission.
	/// </summary>
	MissionState				m_currentMission;
	
	Dictionary<UID, WeaponState>	m_weapons;
	Dictionary<UID, GrenadeState>	m_grenades;
	Dictionary<UID, SuitState>		m_suits;
	/// <summary>
	/// Non-consumable in-app products the player owns, keyed by inApp_productID. A key here stops
	/// AddProduct and the special offers from granting or offering the product again.
	/// </summary>
	Dictionary<string, Product>		m_products;
	/// <summary>
	/// Every recorded store order, keyed by order ID.
	/// </summary>
	Dictionary<string, Purchase>	m_purchases;
	/// <summary>
	/// productIDs of non-consumable shop items already granted; AddShopItem refuses a second grant
	/// of any of them.
	/// </summary>
	List<string>					m_nonConsumable;
	bool							m_hasBoughtAnyProduct;
	Settings						m_settings;
	LocalSettings					m_localSettings;

	/// <summary>
	/// Per-run snapshot that OnBeginLevel refills and the end-of-run handlers read.
	/// </summary>
	LevelParams					m_level;
	/// <summary>
	/// True between OnBeginLevel and the first end, restart or leave call. UpdateMission and those
	/// handlers do nothing while it is false, so a run is settled only once.
	/// </summary>
	bool						m_onLevel = false;
	bool						m_onTutorial = false;
	/// <summary>
	/// "none" is only the value before anything is played; Load replaces it with the stored ID.
	/// </summary>
	string						m_lastCompleteLevelID = "none";
	string						m_lastPlayedLevelID = "none";

	UID							m_equippedWeapon;
	UID							m_equippedGrenade;
	UID							m_equippedSuit;

	Mission						m_currentInspectorMission;
	/// <summary>
	/// Every level known to the profile, keyed by prefabUID. AddLevel refuses duplicates, so a
	/// level keeps its first state and mission number.
	/// </summary>
	Dictionary<UID, LevelState> m_levels;
	List<UID>					m_locations;
	/// <summary>
	/// Last location unlocked, for the UI to show until ClearLastUnlockedLocation resets it to
	/// null.
	/// </summary>
	UID							m_unlockedlocation;
	// INITAL
	InspectorAccount				m_initialAccount;

	// PREFS
	PlayerPreferences.Prefs		m_prefs;

	// BACKPACK
	List<int>					m_unlockedBackpackSlotIndices = new List<int>(10);
	/// <summary>
	/// Slots paid for with UnlockBackpackSlot. ResetProgress keeps these while it drops the slots
	/// unlocked by rank.
	/// </summary>
	List<int>					m_boughtBackpackSlotIndices = new List<int>(10);

	// DAILY BONUS
	DailyBonus					m_dailyBonus = new DailyBonus();
	
	// DAILY CHALLENGE
	DailyChallenge 				m_dailyChallenge = new DailyChallenge();
	
	// ENERGY
	Energy						m_energy = new Energy();
	
	// SPECIAL ITEMS
	List<UID>					m_funItems = new List<UID>();
	/// <summary>
	/// At most one fun item per FunItem.Type; equipping another item of the same type replaces the
	/// entry.
	/// </summary>
	Dictionary<FunItem.Type, UID>			m_equippedFunItems = new Dictionary<FunItem.Type, UID>();
	
	// MULTIPLAYER
	List<string> m_claimedTournamentPrizes = new List<string>();
	
	// RATE_US
	RateUs						m_rateUs = new RateUs();
	
	// SPECIAL_ITEMS
	List<UID>					m_specialItems = new List<UID>();
	/// <summary>
	/// Index of m_specialItems by type, so HasSpecialItem(type) and HasNoAdsItem are single key
	/// lookups.
	/// </summary>
	Dictionary<SpecialItem.Type, List<UID>>	m_specialItemsByType = new Dictionary<SpecialItem.Type, List<UID>>();

	// SPECIAL_LEVELS
	SpecialLevels				m_specialLevels = new SpecialLevels();

	// SPECIAL_OFFERS
	Offer						m_currentOffer;
	/// <summary>
	/// productIDs of offers already made. UpdateCurrentOffer never picks these again, so each offer
	/// is made at most once.
	/// </summary>
	List<string>				m_prevOffers = new List<string>();
	/// <summary>
	/// Earliest time UpdateCurrentOffer may choose a new offer; ClearCurrentOffer pushes it forward
	/// by the configured interval.
	/// </summary>
	DateTime					m_nextOfferTime = new DateTime(0);

	// STATISTICS
	Statistics					m_statistics;
	
	// WATCH_REWARDS
	WatchRewards				m_watchRewards = new WatchRewards();
	
	// WEAPON UPGRADES
	CurrentWeaponUpgrade		m_currentWeaponUpgrade;
	/// <summary>
	/// Kept after an upgrade completes so the UI can report it, until
	/// ClearLastFinishedWeaponUpgrade sets it to null.
	/// </summary>
	CurrentWeaponUpgrade		m_lastFinishedWeaponUpgrade;

	// AMMO
	Dictionary<UID, int>		m_ammo = new Dictionary<UID, int>();

	/// <summary>
	/// Maps stored weapon UIDs to replacement weapon UIDs. Load applies it to the equipped weapon,
	/// and LoadWeapons to every owned weapon, before anything is looked up.
	/// </summary>
	Dictionary<UID, UID> m_weaponRemap = new Dictionary<UID, UID>
	{
	{ new UID(-355459236, 1168707990, 2017628066, -1710558035), new UID(946264032, 1178558562, 1154034583, -2124223880) },
	{ new UID(520609768, 1110349816, 905959613, -1902684006), new UID(-1387484444, 1120857444, -1942105411, 928552207) },
	{ new UID(575179406, 1201479264, -1365659465, 1845863301), new UID(1394959856, 1125480950, 1958479286, 271356400) },
	};
	
	// WEAPON and AMMO upgrades
	List<UID>					m_weaponUpgrades = new List<UID>();
	/// <summary>
	/// At most one equipped upgrade per WeaponUpgrade.Type, managed by EquipWeaponUpgrade and
	/// UnequipWeaponUpgrade.
	/// </summary>
	Dictionary<WeaponUpgrade.Type, UID>		m_equippedWeaponUpgrades = new Dictionary<WeaponUpgrade.Type, UID>();
	
	/// <summary>
	/// With load true the profile is read from prefs, falling back to the starting profile when
	/// none was saved. With false it is built fresh from NewPlayerParams without reading saved
	/// data.
	/// </summary>
	public Account(bool load)
	{
		m_money = new Money(0, 0);
		m_currentMission = new MissionState();
		m_weapons = new Dictionary<UID, WeaponState>();
		m_grenades = new Dictionary<UID, GrenadeState>();
		m_suits = new Dictionary<UID, SuitState>();
		m_products = new Dictionary<string, Product>();
		m_purchases = new Dictionary<string, Purchase>();
		m_nonConsumable = new List<string>();
		m_settings = new Settings();
		m_localSettings = new LocalSettings();
		m_level = new LevelParams();
		m_equippedWeapon = UID.EMPTY;
		m_equippedGrenade = UID.EMPTY;
		m_equippedSuit = UID.EMPTY;
		m_levels = new Dictionary<UID, LevelState>();
		m_locations = new List<UID>();
		m_prefs = DR_APP.prefs.GetPrefs("account");
		// If this resource is missing, Load and ResetToInitial both return at once and leave the
		// empty collections created above.
		m_initialAccount = Resources.Load<AccountInspector>("Common/NewPlayerParams");
		if(load) Load();
		else ResetToInitial();
		// Runs after loading so the stored lastDay is known. It pays the bonus only when the
		// cumulative day has changed.
		UpdateDailyBonus();
	}
	
	// PROPERTIES

	public Money money
	{ get { return m_money.Clone(); } }

	public int firstAidKit
	{ get { return m_firstAidKit; } }

	public int batteries
	{ get { return m_batteries; } }
	
	public bool hasBoughtAnyProduct
	{ get { return m_hasBoughtAnyProduct; } }

	/// <summary>
	/// Returns WeaponState.EMPTY instead of null when nothing valid is equipped.
	/// </summary>
	public WeaponState equippedWeapon
	{
		get
		{
			WeaponState state = GetWeaponState(m_equippedWeapon);
			return state ? state : WeaponState.EMPTY;
		}
	}

	public GrenadeState equippedGrenade
	{
		get
		{
			GrenadeState state = GetGrenadeState(m_equippedGrenade);
			return state ? state : GrenadeState.EMPTY;
		}
	}

	public UID equippedSuit
	{ get { return m_equippedSuit; } }
	
	public MissionState	mission
	{ get { return m_currentMission; } }
	
	public InspectorAccount initialParams
	{ get { return m_initialAccount; } }
	
	/// <summary>
	/// Returns a copy of the struct; see Settings.
	/// </summary>
	public Settings settings
	{
		get { return m_settings; }
		set { m_settings = value; }
	}
	
	public LocalSettings localSettings
	{
		get { return m_localSettings; }
		set { m_localSettings = value; }
	}
	
	/// <summary>
	/// A new array on each call, so adding to or removing from the result does not affect
	/// m_purchases.
	/// </summary>
	public Purchase[] purchases
	{
		get
		{
			Purchase[] purchases = new Purchase[m_purchases.Count];
			m_purchases.Values.CopyTo(purchases, 0);
			return purchases;
		}
	}
	
	public LevelState[] levels
	{
		get
		{
			LevelState[] values = new LevelState[m_levels.Count];
			m_levels.Values.CopyTo(values, 0);
			return values;
		}
	}
	
	public string lastCompleteLevelID
	{ get { return m_lastCompleteLevelID; } }
	
	public string lastPlayedLevelID
	{ get { return m_lastPlayedLevelID; } }
	
	/// <summary>
	/// Returns null for a level the profile has not added.
	/// </summary>
	public LevelState GetLevelState(UID levelUID)
	{
		LevelState levelState = null;
		m_levels.TryGetValue(levelUID, out levelState);
		return levelState;
	}
	
	/// <summary>
	/// Marks a New level as Played, clearing its "new" state; levels in any other state are left
	/// alone.
	/// </summary>
	public void DropNewLevelState(UID levelUID)
	{
		LevelState levelState = null;
		if(!m_levels.TryGetValue(levelUID, out levelState)) return;
		if(levelState.state == LevelState.State.New) levelState.SetState(LevelState.State.Played);
	}

	/// <summary>
	/// Restarts level and mission progress from the starting mission but keeps owned items,
	/// locations and bought backpack slots. AddUnlockedItems then adds the levels of locations
	/// already owned again.
	/// </summary>
	public void ResetProgress()
	{
		m_levels.Clear();
		if(m_initialAccount && m_initialAccount._Mission)
		{
			m_currentInspectorMission = m_initialAccount._Mission;
			m_currentInspectorMission.Init();
			m_currentMission = new MissionState(m_currentInspectorMission, 0);
			AddLevel(m_initialAccount._Level, LevelState.State.New, 0);
		}
		// Unlocked slots go back to the bought ones, and UpdateBackpack re-adds those allowed by
		// the restarted mission's rank.
		m_unlockedBackpackSlotIndices.Clear();
		m_unlockedBackpackSlotIndices.AddRange(m_boughtBackpackSlotIndices);
		UpdateBackpack();

		m_unlockedlocation = null;
		AddUnlockedItems();
		DR_STAT.OnResetStageProgress();
	}

	/// <summary>
	/// Reads the whole profile from prefs. Equipped items are restored only after their
	/// collections, because the Equip methods refuse anything not owned. AddUnlockedItems comes
	/// last because it needs the loaded mission number, levels and locations.
	/// </summary>
	void Load()
	{
		if(!m_initialAccount) return;
		// "exist" is written by every Save, so a missing flag means no profile was ever saved.
		if(!m_prefs.GetBool("exist"))
		{
			ResetToInitial();
			return;
		}
		
		m_money = m_prefs.GetMoney("money");
		m_firstAidKit = m_prefs.GetInt("firstAidKit");
		m_batteries = m_prefs.GetInt("batteryCount");
		
		LoadStatistics();
		// Must come before LoadLevels and AddUnlockedItems, which rely on the current mission
		// number.
		LoadCurrentMission();
		LoadWeapons();
		LoadAmmo();

		// The stored equipped weapon is remapped the same way LoadWeapons remaps the owned list,
		// so EquipWeapon finds it.
		UID equippedWeapon = new UID(m_prefs.GetString("equippedWeapon"));
		UID remapedWeapon;
		if(m_weaponRemap.TryGetValue(equippedWeapon, out remapedWeapon)) equippedWeapon = remapedWeapon;
		EquipWeapon(equippedWeapon);
		LoadGrenades();
		EquipGrenade(new UID(m_prefs.GetString("equippedGrenade")));
		LoadSuits();
		EquipSuit(new UID(m_prefs.GetString("equippedSuit")));
		
		LoadFunItems();
		LoadWeaponUpgrades();
		
		LoadSpecialItems();

		LoadMultiplayer();
		LoadProducts();
		
		LoadLevels();
		LoadLocations();

		LoadDailyBonus();
		LoadWatchRewards();
		LoadBackpack();
		LoadEnergy();

		LoadSpecialOffers();
		LoadDailyChallenge();
		LoadSpecialLevels();
		
		LoadRateUs();
		LoadOtherSettings();

		// UPDATE
		AddUnlockedItems();
		// Uses the loaded mission rank to unlock any rank-based slots that were missing from the
		// stored list.
		UpdateBackpack();
		
		// SPECIAL BONUS ADD OPENED ZONES
		List<LevelState> closedLevels = new List<LevelState>();
		// Collects the completed levels first, because AddLevel below changes m_levels and the
		// dictionary cannot change while it is being enumerated.
		foreach(KeyValuePair<UID, LevelState> pair in m_levels)
		{
			LevelState level = pair.Value;
			if(level.state != LevelState.State.Completed && level.state != LevelState.State.CompletedClosed)
				continue;
			closedLevels.Add(level);
		}
		
		foreach(LevelState level in closedLevels)
		{
			// Adds any level that a completed level opens but the stored data lacks. The added
			// level inherits the mission number of the completed level.
			foreach(Level open in level.level._OpenLevels)
			{
				if(!open) continue;
				if(m_levels.ContainsKey(open.prefabUID)) continue;
				AddLevel(open, LevelState.State.New, level.missionNumber);
			}
		}
	}
	
	/// <summary>
	/// Writes every part of the profile under its keys and then flushes DR_APP.prefs, either as a
	/// new version or as a plain save.
	/// </summary>
	void Save(bool saveAsNewVersion)
	{
		m_prefs.SetBool(true, "exist");
		m_prefs.SetMoney(m_money, "money");
		m_prefs.SetInt(m_firstAidKit, "firstAidKit");
		m_prefs.SetInt(m_batteries, "batteryCount");
		
		SaveCurrentMission();
		SaveWeapons();
		SaveAmmo();
		m_prefs.SetString(m_equippedWeapon.GetAsString(), "equippedWeapon");
		SaveGrenades();
		m_prefs.SetString(m_equippedGrenade.GetAsString(), "equippedGrenade");
		SaveSuits();
		m_prefs.SetString(m_equippedSuit.GetAsString(), "equippedSuit");
		
		SaveFunItems();
		SaveWeaponUpgrades();
		
		SaveSpecialItems();

		SaveMultiplayer();
		SaveProducts();

		SaveLevels();
		SaveLocations();
		
		SaveDailyBonus();
		SaveBackpack();
		SaveEnergy();
		
		SaveSpecialOffers();
		SaveDailyChallenge();
		SaveSpecialLevels();
		
		SaveRateUs();
		SaveStatistics();
		SaveOtherSettings();

		// The public Save uses SaveAsNewVersion; SaveSettings and SaveLocalSettings use the plain
		// Save.
		if(saveAsNewVersion) DR_APP.prefs.SaveAsNewVersion();
		else DR_APP.prefs.Save();
	}
	
	/// <summary>
	/// Saves everything, not only progress, and stores it as a new version.
	/// </summary>
	public void Save()
	{ Save(true); }
	
	public void SaveSettings()
	{ Save(false); }
	
	/// <summary>
	/// Same as SaveSettings; both write the whole profile.
	/// </summary>
	public void SaveLocalSettings()
	{ Save(false); }

	/// <summary>
	/// Builds a new profile from NewPlayerParams: starting money and batteries, zero first aid
	/// kits, cleared statistics, the first mission and level, plus the starting weapon, grenade and
	/// suit, each equipped. Sound options get defaults.
	/// </summary>
	void ResetToInitial()
	{
		if(!m_initialAccount) return;
		m_money = new Money(m_initialAccount._Money);
		m_firstAidKit = 0;
		m_batteries = m_initialAccount._BatteryCount;
		m_statistics.Reset();
		
		if(m_initialAccount._Mission)
		{
			m_currentInspectorMission = m_initialAccount._Mission;
			m_currentInspectorMission.Init();
			m_currentMission = new MissionState(m_currentInspectorMission, 0);
			AddLevel(m_initialAccount._Level, LevelState.State.New, 0);
		}

		if(m_initialAccount._Weapon)
		{
			// The starting weapon goes straight into m_weapons without the ownership checks that
			// AddItem makes.
			WeaponState weapon = new WeaponState(m_initialAccount._Weapon, null);
			m_weapons[m_initialAccount._Weapon.prefabUID] = weapon;
			EquipWeapon(m_initialAccount._Weapon.prefabUID);
		}

		if(m_initialAccount._Grenade)
		{
			m_grenades[m_initialAccount._Grenade.prefabUID] = new GrenadeState(m_initialAccount._Grenade.prefabUID, m_initialAccount._GrenadeCount);
			EquipGrenade(m_initialAccount._Grenade.prefabUID);
		}
		
		if(m_initialAccount._Suit)
		{
			SetBoughtSuit(m_initialAccount._Suit.prefabUID);
			EquipSuit(m_initialAccount._Suit.prefabUID);
		}
		
		// New profiles start with sound and music on, at volumes 1 and 0.5.
		Sound.soundEnabled = true;
		Sound.musicEnabled = true;
		Sound.soundVolume = 1;
		Sound.musicVolume = 0.5f;
		
		UpdateBackpack();
		AddUnlockedItems();
	}

	/// <summary>
	/// Starts a run. It records the start time and owned batteries, snapshots the three task
	/// values, resets incomplete single-run tasks and reports the start to the DR_STAT event that
	/// matches the level kind.
	/// </summary>
	public void OnBeginLevel(Level level, Inventory inventory)
	{
		if(!level || !inventory) return;
		
		m_level.startTime = DR_APP.gameTime;
		m_level.ownBatteries = inventory.batteries;
		
		// ownBatteries is recorded before this bonus, so the cap applied when the run ends removes
		// the extra batteries again.
		if(level && level.special && level._OverrideItem as Shocker)
			inventory.batteries += SHOCKER_SPECIAL_LEVEL_BATTERIES;
		
		m_lastPlayedLevelID = level._LevelID;
		StatSystem.SetLastPlayedLevelID(m_lastPlayedLevelID);

		// Non-InOneStage tasks later add the run's values onto this snapshot. Example: a kill task
		// at 40 with 12 kills this run becomes 52.
		for(int i = 0; i < 3; i++) m_level.taskValues[i] = m_currentMission.taskValues[i];
		UpdateInOneRunMissionTasks();
		
		// Daily challenge is checked before special, and special before tournament, so only the
		// first match is reported.
		LevelProgress progress = LevelProgressHelper.GetProgress(level);
		if(LevelProgressHelper.IsDailyChallenge(progress)) DR_STAT.OnDailyChallengeStart(level, inventory);
		else if(level.special) DR_STAT.OnSpecialLevelStart(level, inventory);
		else if(LevelProgressHelper.IsTournament(progress)) DR_STAT.OnTournamentLevelStart(level, inventory);
		else DR_STAT.OnLevelStart(level, inventory);
		
		m_onLevel = true;
	}

	/// <summary>
	/// Settles a finished run. Inventory is synced back and the run's cash reward and statistics
	/// are added first. Then exactly one branch handles a tournament, special, unknown, normal or
	/// daily challenge, or survival level, and every branch clears m_onLevel.
	/// </summary>
	public void OnEndLevel(Inventory inventory, LevelStates lstates, Level level, LevelProgress levelProgress)
	{
		if(!m_onLevel || !inventory || lstates == null || !level || !levelProgress) return;

		// Syncs first, so ammo, grenades, first aid kits and batteries reflect what was used
		// before any reward adds to them.
		SetAmmoGrenadesMedkitsAndBatteriesFromInventory(inventory, level);
		LevelStates.LevelReward reward = lstates.GetRewards(); // важно получить до AddToStat
		Money money = new Money(reward.total, 0);
		m_money += money;
		AddToStat(lstates);
		AddToStat(money);

		UpdateInOneRunMissionTasks();
		// Tournament runs give only the cash reward above and are always reported as defeats.
		if(LevelProgressHelper.IsTournament(levelProgress))
		{
			m_onLevel = false;
			DR_STAT.OnLevelDefeat(level, lstates, DR_APP.gameTime - m_level.startTime);
			return;
		}
		// Special levels are not in m_levels. Reaching the safe place grants random backpack items
		// and the level reward, then moves the special level schedule on.
		if(level.special)
		{
			if(!lstates.safePlaceReached)
			{
				DR_STAT.OnSpecialLevelDefeat(level, lstates, DR_APP.gameTime - m_level.startTime);
			}
			else
			{
				GenerateAndCollectRandomItems(lstates, false);
				m_lastCompleteLevelID = level._LevelID;
				CollectReward(new Reward(level._Reward), GetLevelRewardMultiplier());
				SpecialLevel_OnComplete();
				DR_STAT.OnSpecialLevelComplete(level, lstates, DR_APP.gameTime - m_level.startTime);
			}
			m_onLevel = false;
			return;
		}

		// A non-special level the profile does not know gets only the cash reward and statistics.
		LevelState levelState = null;
		if(!m_levels.TryGetValue(level.prefabUID, out levelState))
		{
			m_onLevel = false;
			return;
		}

		// Non-survival levels are won by reaching the safe place; survival levels are settled by
		// checkpoints below.
		if(!LevelProgressHelper.IsSurvival(levelProgress))
		{
			m_onLevel = false;
			if(LevelProgressHelper.IsDailyChallenge(levelProgress))
			{
				if(!lstates.safePlaceReached)
				{
					DR_STAT.OnDailyChallengeDefeat(level, lstates, DR_APP.gameTime - m_level.startTime);
				}
				else
				{
					m_lastCompleteLevelID = level._LevelID;
					DailyChallenge_OnComplete();
					DR_STAT.OnDailyChallengeComplete(level, lstates, DR_APP.gameTime - m_level.startTime);
				}
				return;
			}
			// The level reward is paid on every win, but only the first win closes the level and
			// opens its follow-up levels with the same mission number.
			if(lstates.safePlaceReached)
			{
				GenerateAndCollectRandomItems(lstates, false);
				m_lastCompleteLevelID = level._LevelID;
				CollectReward(new Reward(levelState.level._Reward), GetLevelRewardMultiplier());
				if(levelState.state != LevelState.State.Completed && levelState.state != LevelState.State.CompletedClosed)
				{
					levelState.SetState(LevelState.State.CompletedClosed);
					AddLevels(level._OpenLevels, levelState.missionNumber);
				}
			}
			else if(levelProgress.levelType == LevelProgress.LevelType.Backpack_Survival)
			{
				// A failed Backpack_Survival run still gets random items, but no batteries, and
				// its level state is left unchanged.
				GenerateAndCollectRandomItems(lstates, true);
			}
			else if(levelState.state == LevelState.State.New || levelState.state == LevelState.State.Played)
			{
				// Only New and Played become Dead, so a failed replay never demotes a completed
				// level.
				levelState.SetState(LevelState.State.Dead);
			}
			if(lstates.safePlaceReached) DR_STAT.OnLevelComplete(level, lstates, DR_APP.gameTime - m_level.startTime);
			else DR_STAT.OnLevelDefeat(level, lstates, DR_APP.gameTime - m_level.startTime);
			return;
		}
		
		// Survival pays the reward of the checkpoint reached, if any. A location attached to the
		// checkpoint is unlocked only if it is not owned yet, because AddItem returns false for an
		// owned location.
		LevelProgress_Survivial.CheckPoint checkPoint = LevelProgressHelper.GetReachedSurvivalCheckPoint(levelProgress, lstates);
		if(checkPoint != null)
		{
			CollectReward(new Reward(checkPoint._Reward), GetLevelRewardMultiplier());
			if(checkPoint._Item)
			{
				UID uid = checkPoint._Item.prefabUID;
				// The unlock is reported with a "levelID#checkpointIndex" source string.
				if(ShopHelpers.GetType(uid) == ShopHelpers.ItemType.Location)
				{
					if(AddItem(uid, 1))
					{
						m_unlockedlocation = uid;
						Location location = ShopHelpers.GetLocation(uid);
						DR_STAT.OnLocationUnlocked(location._LocationID, level._LevelID + "#" + LevelProgressHelper.GetReachedSurvivalCheckPointIndex(
																														levelProgress,
																														LevelProgressHelper.GetSurvivalValue(levelProgress, lstates)
																														));
					}
				}
			}
		}

		// Completed sticks once reached. Otherwise the state reflects whether this run reached a
		// checkpoint, and the run is always reported as a defeat.
		if(levelState.state != LevelState.State.Completed)
			levelState.SetState(checkPoint != null ? LevelState.State.Completed : LevelState.State.Dead);
		DR_STAT.OnLevelDefeat(level, lstates, DR_APP.gameTime - m_level.startTime);
		m_onLevel = false;
	}
	
	/// <summary>
	/// Closes a run that is restarted: inventory and statistics are synced, but no reward is paid
	/// and level states are unchanged. AddToStat counts it as a death unless the safe place was
	/// reached.
	/// </summary>
	public void OnRestartLevel(Inventory inventory, Level level, LevelStates lstates)
	{
		if(!m_onLevel || !inventory || lstates == null || !level) return;
		SetAmmoGrenadesMedkitsAndBatteriesFromInventory(inventory, level);
		UpdateInOneRunMissionTasks();
		AddToStat(lstates);
		DR_STAT.OnLevelRestart(level, lstates, DR_APP.gameTime - m_level.startTime);
		m_onLevel = false;
	}
	
	/// <summary>
	/// Like a restart, but a New level becomes Played so the map stops marking it as new.
	/// </summary>
	public void OnLeaveLevel(Inventory inventory, Level level, LevelStates lstates)
	{
		if(!m_onLevel || !inventory || lstates == null || !level) return;
		SetAmmoGrenadesMedkitsAndBatteriesFromInventory(inventory, level);
		UpdateInOneRunMissionTasks();
		LevelState levelState = null;
		if(m_levels.TryGetValue(level.prefabUID, out levelState))
		{
			if(levelState.state == LevelState.State.New) levelState.SetState(LevelState.State.Played);
		}
		AddToStat(lstates);
		DR_STAT.OnLevelLeave(level, lstates, DR_APP.gameTime - m_level.startTime);
		m_onLevel = false;
	}
	
	/// <summary>
	/// Copies the run's ammo for the equipped weapon, first aid kits, grenade count and batteries
	/// back into the profile. Other ammo types and grenades keep their stored values.
	/// </summary>
	void SetAmmoGrenadesMedkitsAndBatteriesFromInventory(Inventory inventory, Level level)
	{
		if(!inventory) return;
		
		WeaponState weapon = equippedWeapon;
		// Weapons that need no ammo leave m_ammo untouched.
		if(weapon && weapon.weapon.needAmmo) m_ammo[weapon.weapon._Ammo.prefabUID] = inventory.totalAmmo;
		
		SetFirstAidKit(inventory.firstAidKit);

		GrenadeState grenade = equippedGrenade;
		if(grenade != null) grenade.SetGrenadeCount(inventory.grenades);

		// Shocker special level example: 3 batteries owned at start and 40 left at the end stores
		// 3; 2 left stores 2.
		int batteries = inventory.batteries;
		if(level && level.special && level._OverrideItem as Shocker && batteries > m_level.ownBatteries)
			batteries = m_level.ownBatteries;
		SetBatteries(batteries);
	}
	
	/// <summary>
	/// Returns 2 while a MegaReward suit is equipped, else 1. CollectReward multiplies only the
	/// money by it, not items.
	/// </summary>
	public int GetLevelRewardMultiplier()
	{
		Suit suit = DR_APP.globalParams.GetSuitByUID(m_equippedSuit);
		return suit && suit.suitType == Suit.SuitType.MegaReward ? 2 : 1;
	}

	/// <summary>
	/// Tutorial runs use their own flag, m_onTutorial, and do not touch m_onLevel or the mission
	/// tasks.
	/// </summary>
	public void OnBeginTutorial(Level level, Inventory inventory)
	{
		if(!level || !inventory) return;
		m_level.startTime = DR_APP.gameTime;
		DR_STAT.OnTutorialStart(level, inventory);
		m_onTutorial = true;
	}

	public void OnSkipTutorial(LevelStates lstates, Level level)
	{
		if(!m_onTutorial || lstates == null || !level) return;
		DR_STAT.OnTutorialSkip(level, lstates, DR_APP.gameTime - m_level.startTime);
		m_onTutorial = false;
	}
	

	/// <summary>
	/// Pays the level reward at multiplier 1 plus the run's cash. Unlike OnEndLevel, it adds
	/// nothing to statistics.
	/// </summary>
	public void OnCompleteTutorial(LevelStates lstates, Level level)
	{
		if(!m_onTutorial || lstates == null || !level) return;
		CollectReward(new Reward(level._Reward), 1);
		LevelStates.LevelReward reward = lstates.GetRewards(); // важно получить до AddToStat
		Money money = new Money(reward.total, 0);
		m_money += money;
		DR_STAT.OnTutorialComplete(level, lstates, DR_APP.gameTime - m_level.startTime);
		m_onTutorial = false;
	}

	/// <summary>
	/// Called during a run to refresh the three mission tasks against the values snapshotted by
	/// OnBeginLevel.
	/// </summary>
	public void UpdateMission(LevelStates lstates)
	{
		if(!m_currentInspectorMission || !m_onLevel) return;
		UpdateTask(0, m_currentInspectorMission._Task1, m_level.taskValues[0], lstates);
		UpdateTask(1, m_currentInspectorMission._Task2, m_level.taskValues[1], lstates);
		UpdateTask(2, m_currentInspectorMission._Task3, m_level.taskValues[2], lstates);
	}

	/// <summary>
	/// Pays the mission reward, turns the mission's unlocked zone from Locked to New and unlocks
	/// rank-based locations. It then advances to the next mission in the chain. Returns true only
	/// when a next mission exists.
	/// </summary>
	public bool CompleteMission()
	{
		if(!m_currentInspectorMission) return false;
		if(!m_currentMission.complete) return false;
		
		CollectReward(new Reward(m_currentInspectorMission._Reward), 1);
		// Only a zone already in m_levels is changed; AddUnlockedItems is what adds it.
		if(m_currentInspectorMission._UnlockedZone && m_levels.ContainsKey(m_currentInspectorMission._UnlockedZone.prefabUID))
		{
			LevelState levelState = m_levels[m_currentInspectorMission._UnlockedZone.prefabUID];
			if(levelState.state == LevelState.State.Locked)
				levelState.SetState(LevelState.State.New);
		}
		
		UnlockLocationsByRank();
		DR_STAT.OnMissionComplete(m_currentMission);

		// On the last mission the reward is still paid and the completed mission state stays
		// current.
		if(!m_currentInspectorMission._NextMission) return false;
		
		int number = m_currentMission.missionNumber;
		m_currentInspectorMission = m_currentInspectorMission._NextMission;
		m_currentInspectorMission.Init();

		// The mission number increases by one along the chain, matching the count GetMissionByUID
		// produces for the same mission.
		m_currentMission = new MissionState(m_currentInspectorMission, number + 1);
		UpdateBackpack();
		return true;
	}

	public UID lastUnlockedLocation
	{ get { return m_unlockedlocation; } }

	public void ClearLastUnlockedLocation()
	{ m_unlockedlocation = null; }
	
	public bool HasLocation(UID uid)
	{ return m_locations.Contains(uid); }

	/// <summary>
	/// Negative amounts are stored as zero.
	/// </summary>
	public void SetFirstAidKit(int amount)
	{
		m_firstAidKit = amount;
		if(m_firstAidKit < 0) m_firstAidKit = 0;
	}
	
	void SetBatteries(int amount)
	{
		m_batteries = amount;
		if(m_batteries < 0) m_batteries = 0;
	}

	/// <summary>
	/// False for invalid items, non-consumables already granted, prices that are not strictly
	/// positive, or when the player cannot afford the price.
	/// </summary>
	public bool CanBuyShopItem(ShopItemBase item)
	{
		if(!item || !item.valid) return false;
		if(item.nonConsumable && m_nonConsumable.Contains(item.productID)) return false;
		return IsPriceValid(item.price) && m_money.Enough(item.price);
	}

	public bool BuyShopItem(ShopItemBase item)
	{
		if(!CanBuyShopItem(item)) return false;
		// Aborts when the price is not positive, reporting it through CheckCH.
		if(CheckCH(item.price, item.productID)) return false;
		m_money -= item.price;
		AddShopItem(item);
		DR_STAT.OnBuyShopItem(item);
		return true;
	}

	public bool IsGrenadeEquipped(UID uid)
	{ return HasGrenade(uid) && m_equippedGrenade == uid; }

	public bool EquipGrenade(UID uid)
	{
		if(!HasGrenade(uid)) return false;
		m_equippedGrenade = uid;
		return true;
	}

	/// <summary>
	/// False for a falsy uid as well as for grenades not owned.
	/// </summary>
	public bool HasGrenade(UID uid)
	{ return uid && m_grenades.ContainsKey(uid); }

	public GrenadeState GetGrenadeState(UID uid)
	{
		return HasGrenade(uid) ? m_grenades[uid] : null;
	}

	public bool UseBattery()
	{
		if(m_batteries < 1) return false;
		--m_batteries;
		return true;
	}

	public bool IsSuitEquipped(UID uid)
	{ return HasSuit(uid) && m_equippedSuit == uid; }

	/// <summary>
	/// Also refuses suits no longer present in globalParams, so a stale saved suit is not equipped.
	/// </summary>
	public bool EquipSuit(UID uid)
	{
		if(!HasSuit(uid)) return false;
		if(!DR_APP.globalParams.GetSuitByUID(uid)) return false;
		m_equippedSuit = uid;
		return true;
	}

	public bool HasSuit(UID uid)
	{ return uid && m_suits.ContainsKey(uid); }

	/// <summary>
	/// Adds an owned suit without equipping it. False when the uid is falsy, already owned or
	/// unknown to globalParams.
	/// </summary>
	public bool SetBoughtSuit(UID uid)
	{
		if(!uid || HasSuit(uid)) return false;
		Suit suit = DR_APP.globalParams.GetSuitByUID(uid);
		if(!suit) return false;
		
		m_suits.Add(uid, new SuitState(uid));
		return true;
	}

	/// <summary>
	/// Grants a newly bought store product and records its order. On success it also marks that a
	/// purchase has happened and reports the price in USD cents.
	/// </summary>
	public bool SetPurchasedProduct(string productID, string orderID)
	{
		if(!SetNewProduct(productID, orderID)) return false;
		m_hasBoughtAnyProduct = true;
		ShopItemBase shopItem = DR_APP.globalParams.GetProductByID(productID);
		DR_STAT.OnProductPurchased(productID, shopItem.inApp_priceInUSDCents);
		return true;
	}

	/// <summary>
	/// Validates the IDs, refuses a product or order already known, then grants the in-app item in
	/// full. The order is recorded with the IAP prefix stripped from the product ID.
	/// </summary>
	public bool SetNewProduct(string productID, string orderID)
	{
		if(!IsProductIDValid(productID) || !IsOrderIDValid(orderID)) return false;
		if(IsProductPurchased(productID, orderID)) return false;
		
		ShopItemBase shopItem = DR_APP.globalParams.GetProductByID(productID);
		if(!shopItem || !shopItem.inApp || !shopItem.valid) return false;
		if(!AddProduct(shopItem, false)) return false;
		
		m_purchases.Add(orderID, new Purchase(orderID, InAppProduct.RemoveIAPPrefix(productID)));
		return true;
	}
	
	/// <summary>
	/// Re-grants a previously bought non-consumable when purchases are restored. A product or order
	/// already known counts as success without granting anything. AddProduct is called with
	/// onlyNonConsumables set, so money and consumable contents are not given again.
	/// </summary>
	public bool RestoreProduct(string productID, string orderID)
	{
		if(!IsProductIDValid(productID)) return false;
		if(IsProductPurchased(productID, orderID)) return true;
		
		ShopItemBase shopItem = DR_APP.globalParams.GetProductByID(productID);
		if(!shopItem || !shopItem.inApp || !shopItem.valid || !shopItem.nonConsumable) return false;
		AddProduct(shopItem, true);
		
		m_purchases.Add(orderID, new Purchase(orderID, InAppProduct.RemoveIAPPrefix(productID)));
		return true;
	}

	/// <summary>
	/// Refreshes the stored title and description of an owned product from its shop item; products
	/// not in m_products are ignored.
	/// </summary>
	public void UpdatePurchasedProduct(string productID)
	{
		if(!m_products.ContainsKey(productID)) return;
		ShopItemBase shopItem = DR_APP.globalParams.GetProductByID(productID);
		if(!shopItem) return;
		Product productDesc = GetProductDesc(productID);
		productDesc.SetLocalizedInfo(shopItem.title, shopItem.description);
	}

	public Product GetProductDesc(string productID)
	{
		Product desc;
		m_products.TryGetValue(productID, out desc);
		return desc;
	}

	public bool IsProductPurchased(string productID)
	{
		if(!IsProductIDValid(productID)) return false;
		return m_products.ContainsKey(productID);
	}

	/// <summary>
	/// True when either the product or the order is already recorded. SetNewProduct and
	/// RestoreProduct use it as their duplicate guard.
	/// </summary>
	public bool IsProductPurchased(string productID, string orderID)
	{
		if(!IsProductIDValid(productID) || !IsOrderIDValid(orderID)) return false;
		return m_products.ContainsKey(productID) || m_purchases.ContainsKey(orderID);
	}

	public bool IsNonConsumableBought(string productID)
	{
		return m_nonConsumable.Contains(productID);
	}
	
	public void AddMoney(Money money)
	{ if(money) m_money += money; }

	public void SpendMoney(Money money)
	{ if(money) m_money -= money; }
	
	public void DBG_AM(Money money)
	{ if(money) m_money += money; }

	/// <summary>
	/// Grants an in-app item and records non-consumables in m_products so that a second grant of
	/// the same product is refused.
	/// </summary>
	bool AddProduct(ShopItemBase item, bool onlyNonConsumables)
	{
		if(!item || !item.inApp || !item.valid) return false;
		if(item.nonConsumable && m_products.ContainsKey(item.inApp_productID)) return false;
		AddShopItem(item, onlyNonConsumables);
		if(item.nonConsumable) m_products.Add(item.inApp_productID, new Product(item.title, item.description));
		return true;
	}

	public bool AddShopItem(ShopItemBase item)
	{ return AddShopItem(item, false); }

	/// <summary>
	/// Grants a shop item's money and contents. A non-consumable productID can be granted only
	/// once, through m_nonConsumable. With onlyNonConsumables set, money and every content item
	/// that ShopHelpers does not class as non-consumable are skipped.
	/// </summary>
	bool AddShopItem(ShopItemBase item, bool onlyNonConsumables)
	{
		if(!item || !item.valid) return false;
		if(item.nonConsumable)
		{
			if(m_nonConsumable.Contains(item.productID)) return false;
			m_nonConsumable.Add(item.productID);
		}

		if(!onlyNonConsumables)
		{
			m_money += item.money;
			for(int i=0; i<item.itemCount; ++i) AddItem(item.GetItemUID(i), item.GetItemAmount(i));
			return true;
		}

		for(int i=0; i<item.itemCount; ++i)
		{
			UID uid = item.GetItemUID(i);
			if(!ShopHelpers.IsNonConsumable(uid)) continue;
			AddItem(uid, item.GetItemAmount(i));
		}
		return true;
	}

	/// <summary>
	/// Adds one content item according to its type. Locations, suits, weapons, weapon upgrades and
	/// fun items are unique: they return false if already owned and are auto-equipped when new
	/// (locations are not equipped). Ammo, grenades, medkits and batteries add count to the stored
	/// amount.
	/// </summary>
	bool AddItem(UID uid, int count)
	{
		if(!uid) return false;
		switch(ShopHelpers.GetType(uid))
		{
		case ShopHelpers.ItemType.Location:
			Location location = ShopHelpers.GetLocation(uid);
			if(!location) return false;
			if(HasLocation(uid)) return false;
			AddLocation(location);
			return true;

		case ShopHelpers.ItemType.Suit:
			Suit suit = ShopHelpers.GetSuit(uid);
			if(!suit) return false;
			if(HasSuit(uid)) return false;
			m_suits.Add(suit.prefabUID, new SuitState(uid));
			EquipSuit(uid);
			return true;

		case ShopHelpers.ItemType.Weapon:
			Weapon weapon = DR_APP.globalParams.GetWeaponByUID(uid);
			if(!weapon) return false;
			if(HasWeapon(uid)) return false;
			m_weapons[uid] = new WeaponState(weapon, null);
			EquipWeapon(uid);
			return true;
			
		case ShopHelpers.ItemType.WeaponUpgrade:
			if(HasWeaponUpgrade(uid)) return false;
			WeaponUpgrade weaponUpgrade = DR_APP.globalParams.GetWeaponUpgradeByUID(uid);
			if(!weaponUpgrade) return false;
			m_weaponUpgrades.Add(uid);
			EquipWeaponUpgrade(uid);
			return true;

		case ShopHelpers.ItemType.SpecialItem:
			return AddSpecialItem(uid);

		// Ammo accumulates per ammo UID. Example: 30 stored plus a pack of 20 stores 50.
		case ShopHelpers.ItemType.Ammo:
			Ammo ammo = DR_APP.globalParams.GetAmmoByUID(uid);
			if(!ammo) return false;
			int amount = 0;
			m_ammo.TryGetValue(uid, out amount);
			m_ammo[uid] = count + amount;
			return true;

		// A grenade type not owned yet gets a new GrenadeState with the given count.
		case ShopHelpers.ItemType.Grenade:
			if(m_grenades.ContainsKey(uid)) m_grenades[uid].SetGrenadeCount(m_grenades[uid].count + count);
			else m_grenades[uid] = new GrenadeState(uid, count);
			return true;

		case ShopHelpers.ItemType.Medkit:
			m_firstAidKit += count;
			return true;

		case ShopHelpers.ItemType.Battery:
			m_batteries += count;
			return true;

		case ShopHelpers.ItemType.FunItem:
			if(HasFunItem(uid)) return false;
			FunItem funItem = DR_APP.globalParams.GetFunItemByUID(uid);
			if(!funItem) return false;
			m_funItems.Add(uid);
			EquipFunItem(uid);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Recomputes one task from the run's LevelStates. A task already complete is frozen, and
	/// unknown task types are left unchanged. InOneStage tasks take the run value alone; others add
	/// it to the value at run start.
	/// </summary>
	void UpdateTask(int taskIndex, Mission.Task task, int startLevelValue, LevelStates lstates)
	{
		if(m_currentMission.IsTaskComplete(taskIndex)) return;
		int value = 0;
		switch(task._Type)
		{
		case Mission.Task.Type.Kill:				value = lstates.totalZombieKilled; break;
		case Mission.Task.Type.Kill_Weapon:			value = lstates.zombieKilled_Weapon + lstates.zombieKilled_Headshot; break;
		case Mission.Task.Type.Kill_Headshot:		value = lstates.zombieKilled_Headshot; break;
		case Mission.Task.Type.Kill_Grenade:		value = lstates.zombieKilled_Grenade; break;
		case Mission.Task.Type.Kill_Fat:			value = lstates.fatZombieKilled_Weapon + lstates.fatZombieKilled_Headshot + lstates.fatZombieKilled_Grenade; break;
		case Mission.Task.Type.Kill_Weapon_Fat:		value = lstates.fatZombieKilled_Weapon + lstates.fatZombieKilled_Headshot; break;
		case Mission.Task.Type.Kill_Grenade_Fat:		value = lstates.fatZombieKilled_Grenade; break;
		case Mission.Task.Type.Kill_OneGrenade:		value = lstates.maxExplodedZombies; break;

		case Mission.Task.Type.Run:					value = lstates.metersRunned; break;
		case Mission.Task.Type.CompleteStage:		value = (lstates.safePlaceReached ? 1 : 0); break;
		// Counts 1 only when the safe place was reached without the player being hurt.
		case Mission.Task.Type.NoHurt:				value = (lstates.safePlaceReached && lstates.player_Hurt == 0 ? 1 : 0); break;

		case Mission.Task.Type.Use_Grenade:			value = lstates.usedGrenadeCount; break;
		case Mission.Task.Type.Use_Medkit:			value = lstates.usedMedkitCount; break;
		case Mission.Task.Type.CollectFood:			value = lstates.foodCollected; break;

		default:
			return;
		}

		if(task._InOneStage) m_currentMission.taskValues[taskIndex] = value;
		else m_currentMission.taskValues[taskIndex] = startLevelValue + value;

		// Reported when this update completes the task; the early return above keeps it from being
		// reported again.
		if(m_currentMission.IsTaskComplete(taskIndex)) DR_STAT.OnMissionTaskComplete(m_currentMission, taskIndex);
	}

	/// <summary>
	/// Walks the mission chain from the starting mission. number returns the position in the chain,
	/// 0 for the first mission, which matches the numbering CompleteMission uses.
	/// </summary>
	Mission GetMissionByUID(UID uid, out int number)
	{
		number = 0;
		if(!uid || !m_initialAccount) return null;
		Mission mission = m_initialAccount._Mission;
		while(mission)
		{
			if(mission.prefabUID == uid) return mission;
			mission = mission._NextMission;
			++number;
		}
		return null;
	}
	
	/// <summary>
	/// Resets incomplete single-run tasks to 0 at the start and end of each run, so partial
	/// progress never carries between runs.
	/// </summary>
	void UpdateInOneRunMissionTasks()
	{
		if(m_currentMission == null) return;
		for(int i = 0; i < 3; ++i)
		{
			Mission.Task task = m_currentMission.GetTask(i);
			if(task == null || !task._InOneStage) continue;
			if(m_currentMission.IsTaskComplete(i)) continue;
			m_currentMission.taskValues[i] = 0;
		}
	}

	void AddLevels(Level[] levels, int missionNumber)
	{
		if(levels == null) return;
		foreach(Level level in levels)
			AddLevel(level, LevelState.State.New, missionNumber);
	}

	/// <summary>
	/// Adds a level once. A duplicate is logged and ignored. Each new level rechecks location
	/// unlocks by completed levels, which can add a location and its levels in turn; these nested
	/// calls stop at locations and levels already present.
	/// </summary>
	void AddLevel(Level level, LevelState.State state, int missionNumber)
	{
		if(!level) return;
		if(m_levels.ContainsKey(level.prefabUID))
		{
			DR_LOG.Warning("level " + level.name + " is already exist");
			return;
		}
		m_levels[level.prefabUID] = new LevelState(state, level, missionNumber);
		UnlockLocationsByCompletedLevels();
	}
	
	/// <summary>
	/// Counts only CompletedClosed, so survival levels, which end at Completed, are not included.
	/// Rate-us prompts, special levels and special offers use this count.
	/// </summary>
	public int CalculateCompletedLevels()
	{
		int count = 0;
		foreach(KeyValuePair<UID, LevelState> pair in m_levels)
		{
			if(pair.Value.state != LevelState.State.CompletedClosed) continue;
			++count;
		}
		return count;
	}

	/// <summary>
	/// Adds every location whose _CompleteLevelsToUnlock is at most the closed-level count.
	/// Example: 12 closed levels unlock locations needing 0 to 12.
	/// </summary>
	void UnlockLocationsByCompletedLevels()
	{
		int levels = CalculateCompletedLevels();
		foreach(Location location in DR_APP.globalParams._Locations)
		{
			if(location._CompleteLevelsToUnlock > levels) continue;
			if(HasLocation(location.prefabUID)) continue;
			AddLocation(location);
			m_unlockedlocation = location.prefabUID;
			DR_STAT.OnLocationUnlocked(location._LocationID, "levels_" + location._CompleteLevelsToUnlock);
		}
	}

	/// <summary>
	/// Same as the completed-level unlock but compares _ReachRankToUnlock with the current
	/// mission's rank.
	/// </summary>
	void UnlockLocationsByRank()
	{
		int rank = m_currentMission.rank;
		foreach(Location location in DR_APP.globalParams._Locations)
		{
			if(location._ReachRankToUnlock > rank) continue;
			if(HasLocation(location.prefabUID)) continue;
			AddLocation(location);
			m_unlockedlocation = location.prefabUID;
			DR_STAT.OnLocationUnlocked(location._LocationID, "rank_" + location._ReachRankToUnlock);
		}
	}

	/// <summary>
	/// Resolves a stored level UID by searching the starting level, each mission's unlocked zone
	/// and each location's levels, following _OpenLevels depth first. Levels reachable from none of
	/// these are not found, and LoadLevels then drops them.
	/// </summary>
	Level GetLevelByUID(UID uid)
	{
		if(uid == null || !m_initialAccount) return null;
		if(m_initialAccount._Level)
		{
			Level level = GetLevelByUID(uid, m_initialAccount._Level, 0);
			if(level) return level;
		}
		for(Mission mission = m_initialAccount._Mission; mission; mission = mission._NextMission)
		{
			if(mission._UnlockedZone)
			{
				Level level = GetLevelByUID(uid, mission._UnlockedZone, 0);
				if(level) return level;
			}
		}
		foreach(Location location in DR_APP.globalParams._Locations)
		{
			if(!location || location._OpenLevels == null) continue;
			foreach(Level level in location._OpenLevels)
			{
				Level result = GetLevelByUID(uid, level, 0);
				if(result) return result;
			}
		}
		return null;
	}

	Level GetLevelByUID(UID uid, Level level, int depth)
	{
		if(uid == null || !level) return null;
		if(level.prefabUID == uid) return level;
		// Stops after 16 nested _OpenLevels steps, so a cycle between levels cannot recurse
		// without end.
		if(depth > 16)
		{
			DR_LOG.Warning("level loop detected. " + level.name);
			return null;
		}
		foreach(Level open in level._OpenLevels)
		{
			Level result = GetLevelByUID(uid, open, depth + 1);
			if(result) return result;
		}
		return null;
	}

	/// <summary>
	/// Money is multiplied by the multiplier and added to statistics; the item part is not
	/// multiplied. A reward of null or a multiplier of 0 or less pays nothing.
	/// </summary>
	void CollectReward(Reward reward, int multiplier)
	{
		if(reward == null || multiplier <= 0) return;
		
		Money money = reward.money * multiplier;
		m_money += money;
		AddToStat(money);

		// Rewards with no item or a non-positive item count stop after the money.
		if(reward.itemType == Reward.ItemType.None || reward.itemCount <= 0) return;
			
		switch(reward.itemType)
		{
		case Reward.ItemType.Grenade:
			Grenade grenade = DR_APP.globalParams.GetGrenadeByUID(reward.itemUID);
			if(!grenade) break;
			GrenadeState gs = GetGrenadeState(grenade.prefabUID);
			if(gs != null) gs.SetGrenadeCount(gs.count + reward.itemCount);
			else m_grenades[grenade.prefabUID] = new GrenadeState(grenade.prefabUID, reward.itemCount);
			break;
		case Reward.ItemType.FirstAidKit: m_firstAidKit += reward.itemCount; break;
		// Adrenaline rewards grant nothing here.
		case Reward.ItemType.Adrenaline: break;
		case Reward.ItemType.Battery: m_batteries += reward.itemCount; break;
		}
	}

	/// <summary>
	/// Adds the zones unlocked by every mission up to and including the current one, then the
	/// levels of owned locations, then any locations now unlocked by rank or by completed levels.
	/// Running it again is harmless, since existing levels and locations are skipped.
	/// </summary>
	void AddUnlockedItems()
	{
		if(!m_initialAccount) return;
		
		// MAIN MISSIONS
		Mission mission = m_initialAccount._Mission;
		int number = 0;
		while(mission)
		{
			if(mission._UnlockedZone && !m_levels.ContainsKey(mission._UnlockedZone.prefabUID))
				AddLevel(mission._UnlockedZone, LevelState.State.New, number);
			// Stops at the current mission, so zones of later missions stay out of m_levels.
			if(number == m_currentMission.missionNumber) break;
			mission = mission._NextMission;
			++number;
		}

		// LOCATIONS
		foreach(UID uid in m_locations)
		{
			Location location = DR_APP.globalParams.GetLocationByUID(uid);
			if(location) AddLocationLevels(location);
		}
		
		UnlockLocationsByRank();
		UnlockLocationsByCompletedLevels();
	}

	void AddLocation(Location l)
	{
		if(!l || m_locations.Contains(l.prefabUID)) return;
		m_locations.Add(l.prefabUID);
		AddLocationLevels(l);
	}

	/// <summary>
	/// Location levels are added with mission number -1.
	/// </summary>
	void AddLocationLevels(Location l)
	{
		if(!l || l._OpenLevels == null) return;
		foreach(Level level in l._OpenLevels)
		{
			if(!m_levels.ContainsKey(level.prefabUID))
				AddLevel(level, LevelState.State.New, -1);
		}
	}

	/// <summary>
	/// A product ID is valid only when it is not empty and globalParams knows it.
	/// </summary>
	bool IsProductIDValid(string productID)
	{
		if(String.IsNullOrEmpty(productID)) return false;
		return DR_APP.globalParams.GetProductByID(productID) != null;
	}

	bool IsOrderIDValid(string orderID)
	{ return !String.IsNullOrEmpty(orderID); }
	
	// BACKPACK
	
	public int backpackSlotCount
	{ get { return m_unlockedBackpackSlotIndices.Count; } }
	
	public int[] backpackSlotIndices
	{ get { return m_unlockedBackpackSlotIndices.ToArray(); } }
	
	public int[] backpackBoughtSlotIndices
	{ get { return m_boughtBackpackSlotIndices.ToArray(); } }
	
	public bool IsBackpackSlotUnloked(int slotIndex)
	{ return m_unlockedBackpackSlotIndices.Contains(slotIndex); }
	
	/// <summary>
	/// Valid indices run from 0 to one less than the number of configured slots; a slot already
	/// unlocked, by rank or by purchase, cannot be unlocked again.
	/// </summary>
	public bool CanUnlockBackpackSlot(int slotIndex)
	{
		if(slotIndex < 0 || slotIndex >= DR_APP.globalParams._Backpack.Length) return false;
		return !m_unlockedBackpackSlotIndices.Contains(slotIndex);
	}
	
	public Money UnlockBackpackSlotCost(int slotIndex)
	{
		if(slotIndex < 0 || slotIndex >= DR_APP.globalParams._Backpack.Length) return new Money(0, 0);
		GlobalParams.BackpackSlot slot = DR_APP.globalParams._Backpack[slotIndex];
		return new Money(slot._UnlockCost);
	}
	
	/// <summary>
	/// Pays the slot's _UnlockCost and records the slot both as unlocked and as bought, so it
	/// survives ResetProgress.
	/// </summary>
	public bool UnlockBackpackSlot(int slotIndex)
	{
		if(!CanUnlockBackpackSlot(slotIndex)) return false;
		GlobalParams.BackpackSlot slot = DR_APP.globalParams._Backpack[slotIndex];
		Money cost = new Money(slot._UnlockCost);
		if(!m_money.Enough(cost)) return false;
		m_money -= cost;
		m_unlockedBackpackSlotIndices.Add(slotIndex);
		m_boughtBackpackSlotIndices.Add(slotIndex);
		DR_STAT.OnBackpackSlotUnlock(slotIndex);
		return true;
	}
	
	/// <summary>
	/// Turns random boxes picked in a run into shop items and stores them on the LevelStates for
	/// display.
	/// </summary>
	void GenerateAndCollectRandomItems(LevelStates lstate, bool noBatteries)
	{
		if(lstate == null) return;
		// A run whose items were already generated, or that picked no boxes, gets nothing new, so
		// settling a run twice never grants twice.
		if(lstate.randomItems != null || lstate.randomBoxPicked == 0) return;
		InspectorBackpack backpack = Resources.Load<AccountBackpackInspector>("Common/BackpackRandomItems");
		if(!backpack) return;
		RandomItems backpackItems = new RandomItems(backpack._Items);
		// Limited by unlocked backpack slots. Example: 5 boxes picked with 3 slots gives 3 items.
		int itemCount = Mathf.Min(lstate.randomBoxPicked, backpackSlotCount);
		List<ShopItemBase> randomItems = new List<ShopItemBase>(itemCount);
		while(randomItems.Count < itemCount)
		{
			ShopItemBase item = backpackItems.GetItem();
			if(!item) break;
			// A battery drawn while batteries are excluded is dropped and another draw follows;
			// the loop ends early once the pool returns no item.
			if(noBatteries && ShopHelpers.GetType(item) == ShopHelpers.ItemType.Battery) continue;
			AddShopItem(item);
			randomItems.Add(item);
		}
		
		lstate.SetRandomItems(randomItems.ToArray());
	}
	
	/// <summary>
	/// Unlocks every slot whose _UnlockRank is at or below the current mission's rank. Slots never
	/// get locked again here.
	/// </summary>
	void UpdateBackpack()
	{
		for(int i=0; i<DR_APP.globalParams._Backpack.Length; ++i)
		{
			if(m_unlockedBackpackSlotIndices.Contains(i)) continue;
			GlobalParams.BackpackSlot slot = DR_APP.globalParams._Backpack[i];
			if(slot._UnlockRank <= m_currentMission.rank) m_unlockedBackpackSlotIndices.Add(i);
		}
	}
	
	/// <summary>
	/// Reads the unlocked and bought slot lists as a count followed by indexed entries; each list
	/// stops at its first out-of-range value.
	/// </summary>
	void LoadBackpack()
	{
		m_unlockedBackpackSlotIndices.Clear();
		m_boughtBackpackSlotIndices.Clear();		
		
		int count = m_prefs.GetInt("backpackSlotsCount");
		for(int i=0; i<count; ++i)
		{
			int slot = m_prefs.GetInt("backpackSlot", i.ToString());
			if(slot < 0 || slot > DR_APP.globalParams._Backpack.Length) break;
			m_unlockedBackpackSlotIndices.Add(slot);
		}
		
		count = m_prefs.GetInt("backpackBoughtSlotsCount");
		for(int i=0; i<count; ++i)
		{
			int slot = m_prefs.GetInt("backpackBoughtSlot", i.ToString());
			if(slot < 0 || slot > DR_APP.globalParams._Backpack.Length) break;
			m_boughtBackpackSlotIndices.Add(slot);
		}
	}
	
	void SaveBackpack()
	{
		m_prefs.SetInt(m_unlockedBackpackSlotIndices.Count, "backpackSlotsCount");
		for(int i=0; i<m_unlockedBackpackSlotIndices.Count; ++i)
			m_prefs.SetInt(m_unlockedBackpackSlotIndices[i], "backpackSlot", i.ToString());
		
		m_prefs.SetInt(m_boughtBackpackSlotIndices.Count, "backpackBoughtSlotsCount");
		for(int i=0; i<m_boughtBackpackSlotIndices.Count; ++i)
			m_prefs.SetInt(m_boughtBackpackSlotIndices[i], "backpackBoughtSlot", i.ToString());
	}
	
	// DAILY_BONUS
	
	class DailyBonus
	{
		/// <summary>
		/// Set when a new day's bonus is paid and cleared by DropNewDailyBonus once the UI has
		/// shown it.
		/// </summary>
		public bool				newBonus;
		/// <summary>
		/// DR_STAT.cumulativeDay of the last paid bonus; -1 until the first payment.
		/// </summary>
		public int				lastDay = -1;
	}
	
	public bool newDailyBonus
	{
		get { return m_dailyBonus.newBonus; }
	}
	
	public int dailyBonusDay
	{
		get { return m_dailyBonus.lastDay; }
	}
	
	public void DropNewDailyBonus()
	{
		m_dailyBonus.newBonus = false;
	}
	
	/// <summary>
	/// Pays at most once per cumulative day. Returns true only when a bonus was granted now.
	/// </summary>
	public bool UpdateDailyBonus()
	{
		if(m_dailyBonus.lastDay == DR_STAT.cumulativeDay) return false;
		m_dailyBonus.newBonus = true;
		m_dailyBonus.lastDay = DR_STAT.cumulativeDay;
		CollectDailyBonus();
		return true;
	}
	
	/// <summary>
	/// Looks up the bonus for the current day, adds its money, then its items. Unlike
	/// CollectReward, grenade items only add to grenade types the player already owns.
	/// </summary>
	void CollectDailyBonus()
	{
		dr.DailyBonus bonus = DR_APP.globalParams.GetDailyBonusByDay(DR_STAT.cumulativeDay);
		if(!bonus) return;
		
		Money money = new Money(bonus._Money);
		m_money += money;
		AddToStat(money);
		
		if(bonus._Items == null) return;
		foreach(InspectorReward.InspectorRewardItem item in bonus._Items)
		{
			if(item == null) continue;
			Reward reward = new Reward(new InspectorReward(){ _Money = new Money.Inspector(), _Item = item });
			if(reward.itemCount <= 0) continue;
			switch(reward.itemType)
			{
			case Reward.ItemType.Grenade:
				GrenadeState gs = GetGrenadeState(reward.itemUID);
				if(gs != null) gs.SetGrenadeCount(gs.count + reward.itemCount);
				break;
				
			case Reward.ItemType.FirstAidKit: m_firstAidKit += reward.itemCount; break;
			case Reward.ItemType.Battery: m_batteries += reward.itemCount; break;
			}
		}
	}
	
	void LoadDailyBonus()
	{
		m_dailyBonus.lastDay = m_prefs.GetInt("dailyBonus", "lastDay");
		m_dailyBonus.newBonus = m_prefs.GetBool("dailyBonus", "newBonus");
	}
	
	void SaveDailyBonus()
	{
		m_prefs.SetInt(m_dailyBonus.lastDay, "dailyBonus", "lastDay");
		m_prefs.SetBool(m_dailyBonus.newBonus, "dailyBonus", "newBonus");
	}
	
	// DAILY_CHALLENGE
	
	enum DailyChallengesState       
	{
		/// <summary>
		/// Saved as an int by SaveDailyChallenge, so members must keep their order. The shown flow
		/// is NotComplete, then Complete on a win, BonusCollected after a collection, and
		/// ExtraChanceBought after paying for another draw, which returns to BonusCollected.
		/// </summary>
		None,
		NotComplete,
		Complete,
		BonusCollected,
		ExtraChanceBought,
		Bonus2Collected
	};
	
	/// <summary>
	/// State of the current daily challenge. SelectCurrentDailyChallenge replaces it as a whole,
	/// and a failed selection leaves the previous one in place.
	/// </summary>
	class DailyChallenge
	{
		public DailyChallengesState		state;
		public int 						currentChallengeIndex = -1;
		public InspectorDailyChallenge.Challenge currentChallenge;
		public DateTime			nextChallengeTime = new DateTime(0);
		public RandomItems 		bonuses = new RandomItems();
		public RandomItems 		displayBonuses = new RandomItems();
		public float			weaponProbability;
		public int				weaponDisplayIndex = -1;
		public int				bonusIndex = -1;
	}
	
	/// <summary>
	/// True for every state past NotComplete, so a challenge that is won stays "complete" while its
	/// bonuses are collected.
	/// </summary>
	public bool isDailyChallengeComplete
	{ get { return !(m_dailyChallenge.state == DailyChallengesState.NotComplete || m_dailyChallenge.state == DailyChallengesState.None); } }
	
	// time before next daily bonus
	public TimeSpan nextDailyBonusTimeLeft
	{
		// Zero while the challenge is still open, since the countdown matters only after a win.
		get { return isDailyChallengeComplete ? m_dailyChallenge.nextChallengeTime - DR_APP.timeUTC : TimeSpan.FromSeconds(0); }
	}
	
	public void debug_DailyChallengeReset()
	{
		SelectCurrentDailyChallenge(-1);
	}
	
	/// <summary>
	/// Picks a new challenge when none exists or the next challenge time has passed.
	/// </summary>
	public void DailyChallenge_Update()
	{
		if(m_dailyChallenge.state != DailyChallengesState.None && DR_APP.timeUTC < m_dailyChallenge.nextChallengeTime) return;
		SelectCurrentDailyChallenge(-1);
	}
	
	/// <summary>
	/// Null once the challenge is won, or when no challenge has been selected.
	/// </summary>
	public Level DailyChallenge_GetCurrentLevel()
	{
		if(isDailyChallengeComplete) return null;
		return m_dailyChallenge.currentChallenge != null ? m_dailyChallenge.currentChallenge._Level : null;
	}
	
	public void DailyChallenge_OnComplete()
	{
		if(m_dailyChallenge.state != DailyChallengesState.NotComplete) return;
		m_dailyChallenge.state = DailyChallengesState.Complete;
	}

	/// <summary>
	/// Draws and grants one bonus after a win or after buying an extra chance; any other state
	/// returns null. The state then becomes BonusCollected.
	/// </summary>
	public ShopItemBase DailyChallenge_CollectBonus()
	{
		if(m_dailyChallenge.state != DailyChallengesState.Complete && m_dailyChallenge.state != DailyChallengesState.ExtraChanceBought) return null;

		ShopItemBase bonus = CalculateBonus(true);
		if(!bonus) return null;

		AddShopItem(bonus);
		DR_STAT.OnDaliyChallengeReward(bonus, m_dailyChallenge.state == DailyChallengesState.ExtraChanceBought);
		m_dailyChallenge.state = DailyChallengesState.BonusCollected;
		return bonus;
	}

	/// <summary>
	/// After a collection, spends Money(0, 10), whose coins are reported, to allow one more draw.
	/// It fails when the price check or the balance check does not pass.
	/// </summary>
	public bool DailiyChallenge_BuyExtraChance()
	{
		if(m_dailyChallenge.state != DailyChallengesState.BonusCollected) return false;
		Money money = new Money(0, 10);
		if(CheckCH(money, "extraTry")) return false;
		if(!m_money.Enough(money)) return false;
		m_money -= money;
		m_dailyChallenge.state = DailyChallengesState.ExtraChanceBought;
		DR_STAT.OnDaliyChallengeExtraTryBougth(money.coins);
		return true;
	}

	/// <summary>
	/// Shows what else could have been won. It advances through the display list on every call, and
	/// nothing is granted.
	/// </summary>
	public ShopItemBase DailyChallenge_GetLeftBonus()
	{
		if(m_dailyChallenge.state != DailyChallengesState.BonusCollected) return null;
		return CalculateBonus(false);
	}
	
	/// <summary>
	/// For a win, a bonus weapon is tried with the configured probability; once one is given, the
	/// probability becomes -1, which stops further weapon draws for any non-negative Rand.value.
	/// Otherwise the next prize is popped, and the same item is removed from the display list so it
	/// is not shown as missed.
	/// </summary>
	ShopItemBase CalculateBonus(bool win)
	{
		if(win)
		{
			if(Rand.value < m_dailyChallenge.weaponProbability)
			{
				ShopItemBase weapon = GetBonusWeapon();
				if(weapon)
				{
					m_dailyChallenge.weaponProbability = -1;
					m_dailyChallenge.weaponDisplayIndex = -1;
					return weapon;
				}
			}
			ShopItemBase bonus = m_dailyChallenge.bonuses.PopItem();
			m_dailyChallenge.displayBonuses.RemoveItem(bonus);
			return bonus;
		}
		// bonusIndex starts at -1, so the first left-over bonus shown uses index 0 when compared
		// with weaponDisplayIndex.
		++m_dailyChallenge.bonusIndex;
		if(m_dailyChallenge.bonusIndex == m_dailyChallenge.weaponDisplayIndex)
		{
			ShopItemBase weapon = GetBonusWeapon();
			if(weapon) return weapon;
		}
		return m_dailyChallenge.displayBonuses.PopItem();
	}
	
	/// <summary>
	/// Returns the first shop entry whose type is Weapon and that is not in-app, not hidden and
	/// whose first item is a weapon the player does not own. Returns null when all such weapons are
	/// owned.
	/// </summary>
	ShopItemBase GetBonusWeapon()
    {
		ShopItemBase[] bonuses = DR_APP.globalParams._ShopItems;
		foreach(ShopItemBase bonus in bonuses)
        {
			if(ShopHelpers.GetType(bonus) != ShopHelpers.ItemType.Weapon)
				continue;
			UID uid = bonus.GetItemUID(0);
			if(bonus.inApp || bonus.hidden || m_weapons.ContainsKey(uid))
                continue;
            return bonus;
        }
        return null;
    }
	
	/// <summary>
	/// Starts a fresh challenge: builds the prize lists from config, removes fun items already
	/// owned, and sets the next challenge time to the coming local midnight, stored in UTC.
	/// </summary>
	bool SelectCurrentDailyChallenge(int challengeIndex)
	{
		InspectorDailyChallenge params_ = Resources.Load<global::DailyChallenge>("Common/DailyChallenge");
		if(!params_) return false;

		RandomItems bonuses = params_._Bonuses.GetItems(false);
		RandomItems displayBonuses = params_._Bonuses.GetItems(true);
		
		foreach(UID funItem in m_funItems)
		{
			ShopItemBase item = DR_APP.globalParams.GetShopItemByUID(funItem);
			if(!item) continue;
			bonuses.RemoveItem(item);
			displayBonuses.RemoveItem(item);
		}
		// At least five winnable prizes must remain after owned fun items are removed, or no
		// challenge is started.
		if(bonuses == null || bonuses.count < 5) return false;
		
		// Example: at 15:20:10 local time, subtracting the hours, minutes and seconds gives
		// today's 00:00:00 local, and one day more gives tomorrow's midnight.
		DateTime time = DR_APP.timeUTC.ToLocalTime();
		DateTime nextDayTime = (time - new TimeSpan(time.Hour, time.Minute, time.Second)); // counted from today midnight
		nextDayTime = nextDayTime.AddDays(1); // before next day midnight

		m_dailyChallenge = new DailyChallenge();
		m_dailyChallenge.state = DailyChallengesState.NotComplete;
		m_dailyChallenge.nextChallengeTime = nextDayTime.ToUniversalTime();
		m_dailyChallenge.bonuses = bonuses;
		m_dailyChallenge.displayBonuses = displayBonuses;
		m_dailyChallenge.weaponProbability = params_._WeaponProbability;
		// Decided once per challenge: with the shop probability, a weapon takes the Rand.Random(4)
		// position among the left-over bonuses shown; otherwise -1, which no bonusIndex matches.
		m_dailyChallenge.weaponDisplayIndex = Rand.value <= params_._WeaponShopProbability ? Rand.Random(4) : -1;
		return true;
	}

	/// <summary>
	/// Rebuilds the prize lists through SelectCurrentDailyChallenge, then restores the stored time
	/// and state, so a challenge in progress keeps its deadline.
	/// </summary>
	void LoadDailyChallenge()
	{
		m_dailyChallenge = new DailyChallenge();
		
		bool load = false;
		if(m_prefs.HasKey("dailyChallenge", "challengeIndex"))
		{
			m_dailyChallenge.currentChallengeIndex = m_prefs.GetInt("dailyChallenge", "challengeIndex");
			load = true;
		}
		
		// If selection fails, the new DailyChallenge keeps state None, and DailyChallenge_Update
		// tries again later.
		SelectCurrentDailyChallenge(m_dailyChallenge.currentChallengeIndex);
		if(load)
		{
			m_dailyChallenge.nextChallengeTime = m_prefs.GetTime("dailyChallenge", "nextTime");
			m_dailyChallenge.state = (DailyChallengesState)m_prefs.GetInt("dailyChallenge", "state");
		}
	}

	void SaveDailyChallenge()
	{
		m_prefs.SetInt(m_dailyChallenge.currentChallengeIndex, "dailyChallenge", "challengeIndex");
		m_prefs.SetTime(m_dailyChallenge.nextChallengeTime, "dailyChallenge", "nextTime");
		m_prefs.SetInt((int)m_dailyChallenge.state, "dailyChallenge", "state");
	}
	
	// ENERGY
	class Energy
	{
		/// <summary>
		/// Energy is clamped to 0..MAX_ENERGY by the energy setter. Account's energy members use
		/// the literals 10 and 900 rather than these private constants.
		/// </summary>
		const int MAX_ENERGY = 10;
		const int REGEN_TIME = 900; // 15 minutes
		int m_energy = 10;
		DateTime m_regenTime = new DateTime(0);
		bool m_freeCharged = false;
		
		public int energy
		{
			get { return m_energy; }
			set 
			{ 
				m_energy = value;
				if(m_energy > MAX_ENERGY) m_energy = MAX_ENERGY;
				if(m_energy < 0) m_energy = 0;
			}
		}
		
		public bool freeCharged
		{
			get { return m_freeCharged; }
			set { m_freeCharged = value; }
		}
		
		public DateTime regenTime
		{
			get { return m_regenTime; }
			// Only moves forward; assigning an earlier time is ignored.
			set { if(m_regenTime < value) m_regenTime = value; }
		}
	}

	public int energy
	{ get { return m_energy.energy; } }
	
	public int maxEnergy
	{ get { return 10; } }
	
	public bool fullEnergy
	{ get { return m_energy.energy == 10; } }
	
	public bool freeCharged
	{ get { return m_energy.freeCharged; } }
	
	/// <summary>
	/// Time until the next unit returns: 900 seconds minus the time since regenTime. Zero when
	/// energy is full.
	/// </summary>
	public TimeSpan regenEnergyTimer
	{ get { return m_energy.energy == 10 ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(900) - (DR_APP.timeUTC - m_energy.regenTime); } }
	
	/// <summary>
	/// Time until energy is full. Example: at 7 energy with 100 s elapsed, 900 × 3 − 100 = 2600 s.
	/// </summary>
	public TimeSpan fullRegenEnergyTimer
	{ get { return m_energy.energy == 10 ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(900 * (10 - m_energy.energy)) - (DR_APP.timeUTC - m_energy.regenTime); } }
	
	public bool unlimitedEnergy
	{ get { return HasSpecialItem(SpecialItem.Type.UnlimitedEnergy); } }
	
	/// <summary>
	/// Spending from full starts the regeneration clock now. Below full, the running clock keeps
	/// counting.
	/// </summary>
	public bool SpendEnergy()
	{
		if(m_energy.energy <= 0) return false;
		if(m_energy.energy == 10) m_energy.regenTime = DR_APP.timeUTC;
		--m_energy.energy;
		return true;
	}

	public bool ChargeFullEnergy()
	{ return ChargeFullEnergy(false); }

	public bool ChargeFullEnergyFree()
	{ return ChargeFullEnergy(true); }
	
	/// <summary>
	/// Refills to 10, either once for free while freeCharged is unset or for Money(0, 10). Fails
	/// when energy is already full. It restarts the regeneration clock.
	/// </summary>
	bool ChargeFullEnergy(bool free)
	{
		if(m_energy.energy == 10) return false;
		if(free && m_energy.freeCharged) return false;
		if(free) m_energy.freeCharged = true;
		else
		{
			Money money = new Money(0, 10);
			if(CheckCH(money, "chargeEnergy")) return false;
			if(!m_money.Enough(money)) return false;
			m_money -= money;
			DR_STAT.OnChargeEnergy(money.coins);
		}
		m_energy.energy = 10;
		m_energy.regenTime = DR_APP.timeUTC;
		return true;
	}

	/// <summary>
	/// Adds energy up to the maximum; amounts of 0 or less, or a full bar, change nothing.
	/// </summary>
	public void ChargeEnergy(int amount)
	{
		if(amount <= 0 || m_energy.energy == 10) return;
		m_energy.energy += amount;
	}

	/// <summary>
	/// Adds one unit per whole 900 s since regenTime. Example: at 7 energy with 2000 s elapsed, 2
	/// units give 9, and regenTime moves 1800 s so the 200 s remainder keeps counting. With 3000 s
	/// elapsed, energy caps at 10 and regenTime becomes now.
	/// </summary>
	public void UpdateEnergy()
	{
		if(m_energy.energy >= 10) return;
		DateTime currentTime = DR_APP.timeUTC;
		int newValue = Mathf.FloorToInt((float)((currentTime - m_energy.regenTime).TotalSeconds) / 900);
		if(newValue <= 0) return;
		m_energy.energy += newValue;
		if(m_energy.energy < 10)
		{
			m_energy.regenTime += TimeSpan.FromSeconds(newValue * 900);
		}
		else
		{
			m_energy.energy = 10;
			m_energy.regenTime = currentTime;
		}
	}

	/// <summary>
	/// A fresh Energy has regenTime at tick 0, so the stored time always replaces it unless it lies
	/// earlier.
	/// </summary>
	void LoadEnergy()
	{
		m_energy = new Energy();
		m_energy.energy = m_prefs.GetInt("energy", "value");
		m_energy.regenTime = DateTime.FromBinary(m_prefs.GetInt64("energy", "regenTime"));
		m_energy.freeCharged = m_prefs.GetBool("energy", "freeCharged");
	}
	
	void SaveEnergy()
	{
		m_prefs.SetInt(m_energy.energy, "energy", "value");
		m_prefs.SetInt64(m_energy.regenTime.ToBinary(), "energy", "regenTime");
		m_prefs.SetBool(m_energy.freeCharged, "energy", "freeCharged");
	}

	// FUN ITEMS
	
	public bool IsFunItemEquipped(UID uid)
	{
		// True when the uid is equipped under any type.
		return m_equippedFunItems.ContainsValue(uid);
	}

    public Dictionary<FunItem.Type, UID> GetEquippedFunItems()
    {
        return new Dictionary<FunItem.Type, UID>(m_equippedFunItems);
    }

    /// <summary>
    /// Equips an owned fun item in its type's slot, replacing any other item of that type.
    /// </summary>
    public bool EquipFunItem(UID uid)
    {
		if(!HasFunItem(uid)) return false;
		FunItem funItem = DR_APP.globalParams.GetFunItemByUID(uid);
		if(!funItem) return false;
		m_equippedFunItems[funItem._Type] = uid;
		return true;
    }

    public bool UnequipFunItem(UID uid)
    {
		if(!HasFunItem(uid)) return false;
		FunItem funItem = DR_APP.globalParams.GetFunItemByUID(uid);
		if(!funItem) return false;
		if(m_equippedFunItems.ContainsKey(funItem._Type)) m_equippedFunItems.Remove(funItem._Type);
        return true;
    }

    public bool HasFunItem(UID uid)
    {
        return uid && m_funItems.Contains(uid);
    }
	
	/// <summary>
	/// Unknown fun items are dropped. Equipped flags are applied per type, so among several flagged
	/// items of one type the last one read stays equipped.
	/// </summary>
	void LoadFunItems()
	{
		m_funItems.Clear();
		m_equippedFunItems.Clear();
		int count = m_prefs.GetInt("funItemCount");
		for(int i = 0; i < count; ++i)
		{
			string n = i.ToString();
			UID uid = new UID(m_prefs.GetString("funItem", n, "uid"));
			FunItem funItem = DR_APP.globalParams.GetFunItemByUID(uid);
			if(!funItem) continue;
			m_funItems.Add(uid);
			if(m_prefs.GetBool("funItem", n, "equipped")) m_equippedFunItems[funItem._Type] = uid;
		}
	}
	
	void SaveFunItems()
	{
		m_prefs.SetInt(m_funItems.Count, "funItemCount");
		int i = 0;
		foreach(UID uid in m_funItems)
		{
			m_prefs.SetString(uid.GetAsString(), "funItem", i.ToString(), "uid");
			m_prefs.SetBool(m_equippedFunItems.ContainsValue(uid), "funItem", i.ToString(), "equipped");
			++i;
		}
	}
	
	// MULTIPLAYER
	
	public Level GetLevelByID(string id)
	{
		// Same search as GetLevelByUID but matches _LevelID, following _OpenLevels to a depth of
		// 32.
		if(String.IsNullOrEmpty(id) || !m_initialAccount) return null;
		if(m_initialAccount._Level)
		{
			Level level = GetLevelByID(id, m_initialAccount._Level, 0);
			if(level) return level;
		}
		for(Mission mission = m_initialAccount._Mission; mission; mission = mission._NextMission)
		{
			if(mission._UnlockedZone)
			{
				Level level = GetLevelByID(id, mission._UnlockedZone, 0);
				if(level) return level;
			}
		}
		foreach(Location location in DR_APP.globalParams._Locations)
		{
			if(!location || location._OpenLevels == null) continue;
			foreach(Level level in location._OpenLevels)
			{
				Level result = GetLevelByID(id, level, 0);
				if(result) return result;
			}
		}
		return null;
	}

	Level GetLevelByID(string id, Level level, int depth)
	{
		if(String.IsNullOrEmpty(id) || !level) return null;
		if(level._LevelID == id) return level;
		if(depth > 32)
		{
			DR_LOG.Warning("level loop detected. " + level.name);
			return null;
		}
		foreach(Level open in level._OpenLevels)
		{
			Level result = GetLevelByID(id, open, depth + 1);
			if(result) return result;
		}
		return null;
	}

	public bool IsTournamentPrizeClaimed(string tournamentID)
	{
		if(String.IsNullOrEmpty(tournamentID)) return false;
		return m_claimedTournamentPrizes.Contains(tournamentID);
	}

	public void OnJoinTournament(string tournamentID, Money joinCost)
	{
		DR_STAT.OnJoinTournament(tournamentID, joinCost);
	}

	/// <summary>
	/// Grants a tournament's money and shop item once per tournament ID; later claims of the same
	/// ID do nothing.
	/// </summary>
	public void ClaimTournamentReward(string tournamentID, Money money, string shopItemID)
	{
		if(String.IsNullOrEmpty(tournamentID)) return;
		if(m_claimedTournamentPrizes.Contains(tournamentID)) return;
		if(money != null) AddMoney(money);
		ShopItemBase item = DR_APP.globalParams.GetShopItemByID(shopItemID);
		if(item) AddShopItem(item);
		
		m_claimedTournamentPrizes.Add(tournamentID);
		DR_STAT.OnClaimTournamentReward(tournamentID, money, shopItemID);
	}
	
	void LoadMultiplayer()
	{
		m_claimedTournamentPrizes.Clear();
		int count = m_prefs.GetInt("claimedTournamentPrizeCount");
		for(int i = 0; i < count; ++i)
		{
			string tid = m_prefs.GetString("claimedTournamentPrize", i.ToString());
			m_claimedTournamentPrizes.Add(tid);
		}
	}

	void SaveMultiplayer()
	{
		m_prefs.SetInt(m_claimedTournamentPrizes.Count, "claimedTournamentPrizeCount");
		for(int i=0; i < m_claimedTournamentPrizes.Count; ++i)
		{
			m_prefs.SetString(m_claimedTournamentPrizes[i], "claimedTournamentPrize", i.ToString());
		}
	}

    // RATE_US
	
	class RateUs
	{
		/// <summary>
		/// Saved as an int by SaveRateUs, so the members must keep their order.
		/// </summary>
		public enum RateUsState
		{
			NotShown,
			Rated,
			Later,
			Never
		};
		public RateUsState m_state;
		public int m_promptNumber;
		public int m_lastPromptCompleteLevel;
		public DateTime m_lastPromptDate = new DateTime(0);
	}
	
	/// <summary>
	/// True only while the player has not rated or declined, and only when at least 10 more closed
	/// levels and at least 3 days have passed since the last prompt.
	/// </summary>
	public bool promptRateUs
	{
		get
		{
			switch(m_rateUs.m_state)
			{
				case RateUs.RateUsState.NotShown:
				case RateUs.RateUsState.Later:
					break;
				
				default:
					return false;
			}
			return CheckShowLevels(false) && CheckShowDays(false);
		}
	}
	
	/// <summary>
	/// With set true the marker advances only when the threshold is met. Example: marker 4 and 14
	/// closed levels passes and stores 14; 13 would fail and leave 4.
	/// </summary>
	bool CheckShowLevels(bool set)
	{
		int levels = CalculateCompletedLevels();
		if(levels < m_rateUs.m_lastPromptCompleteLevel + 10) return false;
		if(set) m_rateUs.m_lastPromptCompleteLevel = levels;
		return true;
	}
	
	/// <summary>
	/// A fresh profile's last prompt date is tick 0, so the day check passes at once.
	/// </summary>
	bool CheckShowDays(bool set)
	{
		if((DR_APP.timeUTC - m_rateUs.m_lastPromptDate).TotalDays < 3.0) return false;
		if(set) m_rateUs.m_lastPromptDate = DR_APP.timeUTC;
		return true;
	}
	
	/// <summary>
	/// Each answer counts one more prompt and moves both thresholds forward before reporting the
	/// answer.
	/// </summary>
	public void RateUs_Rated()
	{
		m_rateUs.m_state = RateUs.RateUsState.Rated;
		DR_STAT.OnRateUs_Rated(++m_rateUs.m_promptNumber, CheckShowLevels(true), CheckShowDays(true));
	}

	public void RateUs_Later()
	{
		m_rateUs.m_state = RateUs.RateUsState.Later;
		DR_STAT.OnRateUs_Later(++m_rateUs.m_promptNumber, CheckShowLevels(true), CheckShowDays(true));
    }

    public void RateUs_Never()
    {
		m_rateUs.m_state = RateUs.RateUsState.Never;
		DR_STAT.OnRateUs_Never(++m_rateUs.m_promptNumber, CheckShowLevels(true), CheckShowDays(true));
    }

    void LoadRateUs()
	{
		m_rateUs.m_state = (RateUs.RateUsState)m_prefs.GetInt("rateUs", "state");
		m_rateUs.m_promptNumber = m_prefs.GetInt("rateUs", "promptNumber");
		m_rateUs.m_lastPromptCompleteLevel = m_prefs.GetInt("rateUs", "lastPromptCompleteLevel");
		m_rateUs.m_lastPromptDate = m_prefs.GetTime("rateUs", "lastPromptDate");
	}

	void SaveRateUs()
	{
		m_prefs.SetInt((int)m_rateUs.m_state, "rateUs", "state");
		m_prefs.SetInt(m_rateUs.m_promptNumber, "rateUs", "promptNumber");
		m_prefs.SetInt(m_rateUs.m_lastPromptCompleteLevel, "rateUs", "lastPromptCompleteLevel");
		m_prefs.SetTime(m_rateUs.m_lastPromptDate, "rateUs", "lastPromptDate");
	}
	
	// SECIAL_ITEMS
	
	public bool HasSpecialItem(SpecialItem.Type type)
	{
		// True when any special item of the given type is owned.
		return m_specialItemsByType.ContainsKey(type);
	}
	
	public bool HasSpecialItem(UID uid)
	{
		return m_specialItems.Contains(uid);
	}
	
	public bool HasNoAdsItem()
	{
		return m_specialItemsByType.ContainsKey(SpecialItem.Type.NoAds);
	}

	/// <summary>
	/// Adds an item once, both to the list and to its type's entry. Unknown or falsy UIDs are
	/// refused, which is also how LoadSpecialItems drops stale entries.
	/// </summary>
	bool AddSpecialItem(UID uid)
	{
		if(!uid) return false;
		if(m_specialItems.Contains(uid)) return false;
		SpecialItem specialItem = DR_APP.globalParams.GetSpecialItemByUID(uid);
		if(!specialItem) return false;
		m_specialItems.Add(uid);
		if(!m_specialItemsByType.ContainsKey(specialItem._Type))
		{
			m_specialItemsByType.Add(specialItem._Type, new List<UID>());
		}
		m_specialItemsByType[specialItem._Type].Add(specialItem.prefabUID);

		return true;
	}
	
	void LoadSpecialItems()
	{
		m_specialItems.Clear();
		m_specialItemsByType.Clear();
		int count = m_prefs.GetInt("specialItemCount");
		for(int i = 0; i < count; ++i)
		{
			string n = i.ToString();
			UID uid = new UID(m_prefs.GetString("specialItem", n, "uid"));
			AddSpecialItem(uid);
		}
	}
	
	void SaveSpecialItems()
	{
		m_prefs.SetInt(m_specialItems.Count, "specialItemCount");
		int i = 0;
		foreach(UID uid in m_specialItems)
		{
			m_prefs.SetString(uid.GetAsString(), "specialItem", i.ToString(), "uid");
			++i;
		}
	}

    // SPECIAL_LEVELS
	
	public Level currentSpecialLevel
	{ get { return m_specialLevels.currentLevel; } }
	
	/// <summary>
	/// ReadyToPlay is reached when the start time has passed, either at selection or in
	/// SpecialLevel_Update.
	/// </summary>
	public bool isSpecialLevelReady
	{ get { return m_specialLevels.state == SpecialLevels.State.ReadyToPlay; } }
	
	// time before next special level
	public TimeSpan nextSpecialLevelTimeLeft
	{
		get { return m_specialLevels.state == SpecialLevels.State.Awaiting ? m_specialLevels.startLevelTime - DR_APP.timeUTC : TimeSpan.FromSeconds(0); }
	}
	
	/// <summary>
	/// Called repeatedly: selects a level when there is none or the last one was completed, and
	/// makes an awaiting level playable once its start time has passed.
	/// </summary>
	public void SpecialLevel_Update()
	{
		switch(m_specialLevels.state)
		{
			case SpecialLevels.State.None:
				SelectCurrentSpecialLevel(-1);
				break;
			
			case SpecialLevels.State.Awaiting:
				if(DR_APP.timeUTC > m_specialLevels.startLevelTime) m_specialLevels.state = SpecialLevels.State.ReadyToPlay;
				break;
			
			case SpecialLevels.State.Complete:
				SelectCurrentSpecialLevel(-1);
				break;
		}
	}
	
	/// <summary>
	/// Marks the current special level completed and picks the next one. Because the state is
	/// Complete while selecting, the next level waits two days.
	/// </summary>
	void SpecialLevel_OnComplete()
	{
		if(m_specialLevels.state != SpecialLevels.State.ReadyToPlay) return;
		m_specialLevels.state = SpecialLevels.State.Complete;
		SelectCurrentSpecialLevel(-1);
	}
	
	class SpecialLevels
	{
		/// <summary>
		/// Saved as an int by SaveSpecialLevels, so the members must keep their order.
		/// </summary>
		public enum State
		{
			None,
			Awaiting,
			ReadyToPlay,
			Complete
		};
		
		public State state;
		public int currentLevelIndex = -1;
		public Level currentLevel;
		public DateTime startLevelTime = new DateTime(0);
	}

    /// <summary>
    /// Picks the next special level in the configured order, skipping any level whose three
    /// override items the player already owns. Its start is set to today's local midnight, or two
    /// days later after a completion.
    /// </summary>
    bool SelectCurrentSpecialLevel(int levelIndex)
    {
		int completedLevels = CalculateCompletedLevels();
		// Special levels stay unavailable until the player has 10 closed levels or 15 deaths.
		if(completedLevels < 10 && m_statistics.deathCount < 15) return false;
		
		InspectorSpecialLevels scenes = Resources.Load<AccountSpecialLevels>("Common/SpecialLevels");
		if(!scenes || scenes._SpecialLevels == null) return false;

		List<Level> levels = new List<Level>(scenes._SpecialLevels.Length);
		foreach(Level scene in scenes._SpecialLevels) if(scene) levels.Add(scene);
		if(levels.Count == 0) return false;

		// -1 means "the one after the current", starting at 0 for a profile without one. The
		// stored index can grow past the level count because levels are picked modulo the count.
		if(levelIndex == -1) levelIndex = m_specialLevels.currentLevelIndex >= 0 ? ++(m_specialLevels.currentLevelIndex) : 0;

		bool founded = false;
		// Tries every level once, wrapping around. Example: with 4 levels starting at 3, indices
		// 3, 0, 1, 2 are checked.
		for(int i = levelIndex; i < levelIndex + levels.Count; ++i)
		{
			Level level = levels[i % levels.Count];
			int availableTreats = 0;
			if(!level._OverrideWeapon || HasWeapon(level._OverrideWeapon.prefabUID)) ++availableTreats;
			if(!level._OverrideSuit || HasSuit(level._OverrideSuit.prefabUID)) ++availableTreats;
			if(!level._OverrideItem || HasFunItem(level._OverrideItem.prefabUID)) ++availableTreats;
			if(availableTreats == 3) continue;
			founded = true;
			levelIndex = i;
			break;
		}
		if(!founded) return false;
		
		DateTime time = DR_APP.timeUTC.ToLocalTime();
		DateTime nextDayTime = (time - new TimeSpan(time.Hour, time.Minute, time.Second)); // counted from today midnight
		// Today's midnight already lies in the past, so without this the new level is ReadyToPlay
		// at once; after a completion it waits until two days after today's midnight.
		if(m_specialLevels.state == SpecialLevels.State.Complete) nextDayTime = nextDayTime.AddDays(2);

		m_specialLevels = new SpecialLevels();
		m_specialLevels.startLevelTime = nextDayTime.ToUniversalTime();
		m_specialLevels.state = nextDayTime <= time ? SpecialLevels.State.ReadyToPlay : SpecialLevels.State.Awaiting;
		m_specialLevels.currentLevelIndex = levelIndex;
		m_specialLevels.currentLevel = levels[levelIndex % levels.Count];
        return true;
    }
	
	/// <summary>
	/// Reselects the stored level index, then restores the stored start time and state over the
	/// fresh values.
	/// </summary>
	void LoadSpecialLevels()
	{
		m_specialLevels = new SpecialLevels();
		if(!m_prefs.HasKey("specialLevels", "levelIndex"))
		{
			SelectCurrentSpecialLevel(-1);
			return;
		}
		SelectCurrentSpecialLevel(m_prefs.GetInt("specialLevels", "levelIndex"));
		m_specialLevels.startLevelTime = m_prefs.GetTime("specialLevels", "startTime");
		m_specialLevels.state = (SpecialLevels.State)m_prefs.GetInt("specialLevels", "state");
	}

	void SaveSpecialLevels()
	{
		m_prefs.SetInt(m_specialLevels.currentLevelIndex, "specialLevels", "levelIndex");
		m_prefs.SetTime(m_specialLevels.startLevelTime, "specialLevels", "startTime");
		m_prefs.SetInt((int)m_specialLevels.state, "specialLevels", "state");
	}

	// SPECIAL_OFFERS
	
	class Offer
	{
		/// <summary>
		/// The configured shop item on offer. endTime is when the offer expires, shown records
		/// whether the UI displayed it, and duration is its length in hours, reused by
		/// StartCurrentOfferTimer.
		/// </summary>
		public ShopItemBase		offer;
		public DateTime			endTime = new DateTime(0);
		public bool				shown;
		public float			duration;
	}

	/// <summary>
	/// Reading this may expire the current offer or start a new one, through UpdateCurrentOffer.
	/// </summary>
	public ShopItemBase currentOffer
	{ get { return UpdateCurrentOffer() ? m_currentOffer.offer : null; } }
	
	public TimeSpan currentOfferTime
	{ get { return UpdateCurrentOffer() ? m_currentOffer.endTime - DR_APP.timeUTC : TimeSpan.FromDays(0); } }
	
	public bool currentOfferShown
	{ get { return m_currentOffer != null ? m_currentOffer.shown : false; } }

	/// <summary>
	/// Buys the offer as an in-app product and closes it, which also starts the wait before the
	/// next offer.
	/// </summary>
	public bool SetBoughtOffer(ShopItemBase offer, string orderID)
	{
		if(!SetPurchasedProduct(offer.inApp_productID, orderID)) return false;
		DR_STAT.OnSpecialOfferBuy(offer);
		ClearCurrentOffer();
		return true;
	}
	
	public void SetCurrentOfferShown()
	{
		if(m_currentOffer == null) return;
		m_currentOffer.shown = true;
		DR_STAT.OnSpecialOfferShown(m_currentOffer.offer);
	}
	
	/// <summary>
	/// Restarts the countdown from now for the offer's full duration.
	/// </summary>
	public void StartCurrentOfferTimer()
	{
		if(m_currentOffer == null) return;
		m_currentOffer.endTime = DR_APP.timeUTC + TimeSpan.FromHours(m_currentOffer.duration);
	}
	
	/// <summary>
	/// Returns whether an offer is active, updating it as needed. An offer whose contents the
	/// player already owns is closed, and the check runs again. An expired offer is closed. With no
	/// offer, the first eligible offer is started once the wait has passed and at least 6 levels
	/// are closed.
	/// </summary>
	bool UpdateCurrentOffer()
	{
		if(m_currentOffer != null)
		{
			if(PlayerHasAnyThing(m_currentOffer.offer))
			{
				ClearCurrentOffer();
				return UpdateCurrentOffer();
			}
			// Active while the remaining time is zero or more.
			if((m_currentOffer.endTime - DR_APP.timeUTC).TotalSeconds >= 0.0) return true;
			ClearCurrentOffer();
			return false;
		}
		
		if(m_nextOfferTime > DR_APP.timeUTC) return false;

		int level = CalculateCompletedLevels();
		if(level < 6) return false;

		InspectorSpecialOffers params_ = LoadSpecialOffersDescs();
		if(!params_) return false;

		List<InspectorSpecialOffers.Offer> available = new List<InspectorSpecialOffers.Offer>();
		foreach(InspectorSpecialOffers.Offer offer in params_._Offers)
		{
			// Skipped: empty entries, offers shorter than one minute, offers already made,
			// products already owned, and offers containing anything the player owns.
			if(offer._Offer == null || offer._OfferTime < MIN_OFFER_SHOW_TIME ||
				m_prevOffers.Contains(offer._Offer.productID) || m_products.ContainsKey(offer._Offer.inApp_productID)) continue;
			if(PlayerHasAnyThing(offer._Offer)) continue;
			available.Add(offer);
		}
		if(available.Count == 0) return false;

		InspectorSpecialOffers.Offer source = available[0];
		
		m_currentOffer = new Offer();
		m_currentOffer.offer = source._Offer;
		m_currentOffer.endTime = DR_APP.timeUTC.AddHours(source._OfferTime);
		m_currentOffer.duration = source._OfferTime;
		m_currentOffer.shown = false;
		
		return true;
	}
	
	/// <summary>
	/// Records the offer as made so it is never offered again, and delays the next offer by
	/// _OffersInterval hours when the config loads.
	/// </summary>
	void ClearCurrentOffer()
	{
		if(m_currentOffer == null) return;
		m_prevOffers.Add(m_currentOffer.offer.productID);
		m_currentOffer = null;
		
		InspectorSpecialOffers params_ = LoadSpecialOffersDescs();
		if(params_) m_nextOfferTime = DR_APP.timeUTC + TimeSpan.FromHours(params_._OffersInterval);
	}
	
	/// <summary>
	/// True when any item the offer gives with a positive amount is a location, suit, weapon or fun
	/// item the player owns. Consumables do not count.
	/// </summary>
	bool PlayerHasAnyThing(ShopItemBase offer)
	{
		if(!offer) return false;
		for(int i = 0, e = offer.itemCount; i < e; ++i)
		{
			if(offer.GetItemAmount(i) <= 0) continue;
			UID uid = offer.GetItemUID(i);
			if(HasLocation(uid) || HasSuit(uid) || HasWeapon(uid) || HasFunItem(uid)) return true;
		}
		return false;
	}
	
	/// <summary>
	/// Restores the saved offer by matching productID against the config, using the saved end time
	/// and shown flag. The wait before the next offer is read only when no offer was restored.
	/// </summary>
	void LoadSpecialOffers()
	{
		ClearCurrentOffer();
		m_prevOffers.Clear();
		
		string currentOfferId = m_prefs.GetString("currentOffer", "id");
		long currentOfferTime = m_prefs.GetInt64("currentOffer", "endTime");
		bool currentOfferShown = m_prefs.GetBool("currentOffer", "shown");
		// An empty id or an end time of 0 is what SaveSpecialOffers writes when there is no offer.
		if(currentOfferId.Length > 0 && currentOfferTime > 0)
		{
			InspectorSpecialOffers params_ = LoadSpecialOffersDescs();
			if(params_)
			{
				foreach(InspectorSpecialOffers.Offer offer in params_._Offers)
				{
					if(offer._Offer == null || offer._Offer.productID != currentOfferId) continue;
					m_currentOffer = new Offer();
					m_currentOffer.offer = offer._Offer;
					m_currentOffer.duration = offer._OfferTime;
					m_currentOffer.endTime = DateTime.FromBinary(currentOfferTime);
					m_currentOffer.shown = currentOfferShown;
				}
			}
		}
		
		if(m_currentOffer == null) m_nextOfferTime = DateTime.FromBinary(m_prefs.GetInt64("currentOffer", "nextTime"));

		int prevOfferCount = m_prefs.GetInt("prevOfferCount");
		for(int i = 0; i < prevOfferCount; ++i)
		{
			string id = m_prefs.GetString("prevOffer", "id", i.ToString());
			if(id.Length > 0) m_prevOffers.Add(id);
		}
	}
	
	void SaveSpecialOffers()
	{
		if(m_currentOffer != null)
		{
			m_prefs.SetString(m_currentOffer.offer.productID, "currentOffer", "id");
            m_prefs.SetInt64(m_currentOffer.endTime.ToBinary(), "currentOffer", "endTime");
            m_prefs.SetBool(m_currentOffer.shown, "currentOffer", "shown");
        }
        else
        {
			m_prefs.SetString(string.Empty, "currentOffer", "id");
            m_prefs.SetInt64(0, "currentOffer", "endTime");
        }
        m_prefs.SetInt64(m_nextOfferTime.ToBinary(), "currentOffer", "nextTime");

		m_prefs.SetInt(m_prevOffers.Count, "prevOfferCount");
		for(int i = 0; i < m_prevOffers.Count; ++i)
		{
			m_prefs.SetString(m_prevOffers[i], "prevOffer", "id", i.ToString());
		}
	}
	
	/// <summary>
	/// Returns null unless the config exists, has at least one offer and has an interval that is
	/// not negative, so callers need only one check.
	/// </summary>
	InspectorSpecialOffers LoadSpecialOffersDescs()
	{
		InspectorSpecialOffers params_ = Resources.Load<SpecialOffers>("Common/SpecialOffers");
		if(!params_ || params_._Offers == null || params_._Offers.Length == 0 || params_._OffersInterval < 0) return null;
		return params_;
	}

	// STATISTICS
	
	public Statistics statistics
	{ get { return m_statistics; } }
	
	/// <summary>
	/// Adds the run's kills, cash picked and distance. Any run that did not reach the safe place
	/// counts as a death.
	/// </summary>
	void AddToStat(LevelStates lstates)
	{
		if(lstates == null) return;
		m_statistics.zombieKilled_Weapon += lstates.zombieKilled_Weapon;
		m_statistics.zombieKilled_Grenade += lstates.zombieKilled_Grenade;
		m_statistics.zombieKilled_Headshot += lstates.zombieKilled_Headshot;
		m_statistics.cashPicked += lstates.cashPicked;
		m_statistics.metersRunned += lstates.metersRunned;
		if(!lstates.safePlaceReached) ++m_statistics.deathCount;
	}
	
	void AddToStat(Money money)
	{
		if(money == null) return;
		m_statistics.cashErn += money.cash;
		m_statistics.coinsErn += money.coins;
	}
	
	void LoadStatistics()
	{
		m_statistics.zombieKilled_Weapon = m_prefs.GetInt("stat", "zombieKilled_Weapon");
		m_statistics.zombieKilled_Grenade = m_prefs.GetInt("stat", "zombieKilled_Grenade");
		m_statistics.zombieKilled_Headshot = m_prefs.GetInt("stat", "zombieKilled_Headshot");
		m_statistics.cashPicked = m_prefs.GetInt("stat", "cashPicked");
		m_statistics.cashErn = m_prefs.GetInt("stat", "cashErn");
		m_statistics.coinsErn = m_prefs.GetInt("stat", "coinsErn");
		m_statistics.metersRunned = m_prefs.GetInt("stat", "metersRunned");
		m_statistics.deathCount = m_prefs.GetInt("stat", "deathCount");
	}
	
	void SaveStatistics()
	{
		m_prefs.SetInt(m_statistics.zombieKilled_Weapon, "stat", "zombieKilled_Weapon");
		m_prefs.SetInt(m_statistics.zombieKilled_Grenade, "stat", "zombieKilled_Grenade");
		m_prefs.SetInt(m_statistics.zombieKilled_Headshot, "stat", "zombieKilled_Headshot");
		m_prefs.SetInt(m_statistics.cashPicked, "stat", "cashPicked");
		m_prefs.SetInt(m_statistics.cashErn, "stat", "cashErn");
		m_prefs.SetInt(m_statistics.coinsErn, "stat", "coinsErn");
		m_prefs.SetInt(m_statistics.metersRunned, "stat", "metersRunned");
		m_prefs.SetInt(m_statistics.deathCount, "stat", "deathCount");
	}

	/// <summary>
	/// Entries whose level can no longer be found through GetLevelByUID are dropped.
	/// </summary>
	void LoadLevels()
	{
		m_lastCompleteLevelID = m_prefs.GetString("lastCompleteLevelID");
		m_lastPlayedLevelID = m_prefs.GetString("lastPlayedLevelID");

		int count = m_prefs.GetInt("levelCount");
		m_levels.Clear();
		for(int i = 0; i < count; ++i)
		{
			UID uid = new UID(m_prefs.GetString("level", i.ToString(), "uid"));
			LevelState.State state = (LevelState.State)m_prefs.GetInt("level", i.ToString(), "state");
			int missionNumber = m_prefs.GetInt("level", i.ToString(), "missionNumber");
			Level level = GetLevelByUID(uid);
			if(!level) continue;
			m_levels[uid] = new LevelState(state, level, missionNumber);
		}
		StatSystem.SetLastPlayedLevelID(m_lastPlayedLevelID);
	}

	void SaveLevels()
	{
		m_prefs.SetString(m_lastCompleteLevelID, "lastCompleteLevelID");
		m_prefs.SetString(m_lastPlayedLevelID, "lastPlayedLevelID");
		
		m_prefs.SetInt(m_levels.Count, "levelCount");
		int i = 0;
		foreach(KeyValuePair<UID, LevelState> level in m_levels)
		{
			m_prefs.SetString(level.Key.GetAsString(), "level", i.ToString(), "uid");
			m_prefs.SetInt((int)level.Value.state, "level", i.ToString(), "state");
			m_prefs.SetInt(level.Value.missionNumber, "level", i.ToString(), "missionNumber");
			++i;
		}
	}
	
	/// <summary>
	/// Drops duplicate locations and any the global params no longer know.
	/// </summary>
	void LoadLocations()
	{
		int count = m_prefs.GetInt("locationCount");
		m_locations.Clear();
		for(int i = 0; i < count; ++i)
		{
			UID uid = new UID(m_prefs.GetString("location", i.ToString(), "uid"));
			if(m_locations.Contains(uid) || !DR_APP.globalParams.GetLocationByUID(uid)) continue;
			m_locations.Add(uid);
		}
	}

	void SaveLocations()
	{
		m_prefs.SetInt(m_locations.Count, "locationCount");
		for(int i = 0; i < m_locations.Count; ++i)
		{ m_prefs.SetString(m_locations[i].GetAsString(), "location", i.ToString(), "uid"); }
	}

	/// <summary>
	/// Drops falsy UIDs and grenades unknown to globalParams.
	/// </summary>
	void LoadGrenades()
	{
		m_grenades.Clear();
		int count = m_prefs.GetInt("grenadeCount");
		for(int i = 0; i < count; ++i)
		{
			string n = i.ToString();
			UID uid = new UID(m_prefs.GetString("grenade", n, "uid"));
			if(!uid) continue;
			Grenade grenade = DR_APP.globalParams.GetGrenadeByUID(uid);
			if(!grenade) continue;
			int gcount = m_prefs.GetInt("grenade", n, "count");
			m_grenades[uid] = new GrenadeState(uid, gcount);
		}
	}

	void SaveGrenades()
	{
		m_prefs.SetInt(m_grenades.Count, "grenadeCount");
		int i = 0;
		foreach(KeyValuePair<UID, GrenadeState> pair in m_grenades)
		{
			string n = i.ToString();
			m_prefs.SetString(pair.Key.GetAsString(), "grenade", n, "uid");
			m_prefs.SetInt(pair.Value.count, "grenade", n, "count");
			++i;
		}
	}

	void LoadSuits()
	{
		m_suits.Clear();
		int count = m_prefs.GetInt("suitCount");
		for(int i = 0; i < count; ++i)
		{
			string n = i.ToString();
			UID uid = new UID(m_prefs.GetString("suit", n, "uid"));
			if(!uid) continue;
			Suit suit = DR_APP.globalParams.GetSuitByUID(uid);
			if(!suit) continue;
			m_suits.Add(uid, new SuitState(uid));
		}
	}

	void SaveSuits()
	{
		m_prefs.SetInt(m_suits.Count, "suitCount");
		int i = 0;
		foreach(KeyValuePair<UID, SuitState> pair in m_suits)
		{
			string n = i.ToString();
			m_prefs.SetString(pair.Value.uid.GetAsString(), "suit", n, "uid");
			++i;
		}
	}

	/// <summary>
	/// Starts from an empty MissionState and only replaces it when the stored mission UID is still
	/// found in the chain. Its task values are then restored.
	/// </summary>
	void LoadCurrentMission()
	{
		m_currentMission = new MissionState();
		m_currentInspectorMission = null;
		UID missionUID = new UID(m_prefs.GetString("currentMission", "uid"));
		if(!missionUID) return;
		
		int missionNumber = 0;
		m_currentInspectorMission = GetMissionByUID(missionUID, out missionNumber);
		if(!m_currentInspectorMission) return;

		m_currentInspectorMission.Init();
		m_currentMission = new MissionState(m_currentInspectorMission, missionNumber);
		// Restores the flag recording that the completion screen was shown.
		if(m_prefs.GetBool("currentMission", "missionCompleteShown")) m_currentMission.SetMissionCompleteShown();
		
		for(int i = 0; i < 3; ++i)
			m_currentMission.taskValues[i] = m_prefs.GetInt("currentMission", "taskValue", i.ToString());
	}

	void SaveCurrentMission()
	{
		m_prefs.SetString(m_currentMission.uid.GetAsString(), "currentMission", "uid");
		m_prefs.SetBool(m_currentMission.missionCompleteShown, "currentMission", "missionCompleteShown");
		
		for(int i = 0; i < 3; ++i)
			m_prefs.SetInt(m_currentMission.taskValues[i], "currentMission", "taskValue", i.ToString());
	}

	/// <summary>
	/// Reads the products, orders and non-consumable IDs, each as a count followed by indexed
	/// entries; empty and duplicate entries are skipped.
	/// </summary>
	void LoadProducts()
	{
		m_hasBoughtAnyProduct = m_prefs.GetBool("hasBoughtAnyProduct");

		m_products.Clear();
		int count = m_prefs.GetInt("productCount");
		for(int i = 0; i < count; ++i)
		{
			string n = i.ToString();
			string uid = m_prefs.GetString("product", n, "id");
			if(String.IsNullOrEmpty(uid)) continue;
			if(m_products.ContainsKey(uid)) continue;
			
			string title = m_prefs.GetString("product", n, "title");
			string description = m_prefs.GetString("product", n, "description");
			m_products.Add(uid, new Product(title, description));
		}

		m_purchases.Clear();
		count = m_prefs.GetInt("purchasesCount");
		for(int i = 0; i < count; ++i)
		{
			string n = i.ToString();
			string order = m_prefs.GetString("purchase", n, "oid");
			string product = m_prefs.GetString("purchase", n, "pid");
			if(String.IsNullOrEmpty(order) || String.IsNullOrEmpty(product)) continue;
			if(m_purchases.ContainsKey(order)) continue;
			m_purchases.Add(order, new Purchase(order, product));
		}
		
		m_nonConsumable.Clear();
		count = m_prefs.GetInt("nonConsumableCount");
		for(int i = 0; i < count; ++i)
		{
			string n = i.ToString();
			string productID = m_prefs.GetString("nonConsumable", n, "id");
			if(String.IsNullOrEmpty(productID)) continue;
			if(m_nonConsumable.Contains(productID)) continue;
			m_nonConsumable.Add(productID);
		}
	}

	void SaveProducts()
	{
		m_prefs.SetBool(m_hasBoughtAnyProduct, "hasBoughtAnyProduct");
		
		m_prefs.SetInt(m_products.Count, "productCount");
		int i = 0;
		foreach(KeyValuePair<string, Product> pair in m_products)
		{
			string n = i.ToString();
			m_prefs.SetString(pair.Key, "product", n, "id");
			m_prefs.SetString(pair.Value.localizedTitle, "product", n, "title");
			m_prefs.SetString(pair.Value.localizedDescription, "product", n, "description");
			++i;
		}

		m_prefs.SetInt(m_purchases.Count, "purchasesCount");
		i = 0;
		foreach(KeyValuePair<string, Purchase> pair in m_purchases)
		{
			string n = i.ToString();
			m_prefs.SetString(pair.Value.orderID, "purchase", n, "oid");
			m_prefs.SetString(pair.Value.productID, "purchase", n, "pid");
			++i;
		}

		m_prefs.SetInt(m_nonConsumable.Count, "nonConsumableCount");
		i = 0;
		foreach(string productID in m_nonConsumable)
		{
			string n = i.ToString();
			m_prefs.SetString(productID, "nonConsumable", n, "id");
			++i;
		}	
	}

	/// <summary>
	/// Sound options are read into the static Sound settings. The rest is read into the settings
	/// struct after a Reset, and the local settings come from the separate local prefs.
	/// </summary>
	void LoadOtherSettings()
	{
		// SOUND
		Sound.soundEnabled = m_prefs.GetBool("soundEnabled");
		Sound.musicEnabled = m_prefs.GetBool("musicEnabled");
		Sound.soundVolume = m_prefs.GetFloat("soundVolume");
		Sound.musicVolume = m_prefs.GetFloat("musicVolume");

		// OTHER
		m_settings.Reset();
		m_settings.introShown = m_prefs.GetBool("introShown");
		m_settings.tutorialShown = m_prefs.GetBool("tutorialShown");
		m_settings.swipeToTurn = m_prefs.GetBool("swipeToTurn");
		
		m_settings.readNewsCount = m_prefs.GetInt("readNewsCount");
		m_settings.readFacebookCount = m_prefs.GetInt("readFacebookCount");

		// MAP
		m_settings.map.hasData = m_prefs.GetBool("map", "hasData");
		m_settings.map.x = m_prefs.GetFloat("map", "x");
		m_settings.map.y = m_prefs.GetFloat("map", "y");
		m_settings.map.levels = new UID[m_prefs.GetInt("map", "levelCount")];
		for(int i = 0; i < m_settings.map.levels.Length; ++i)
			m_settings.map.levels[i] = new UID(m_prefs.GetString("map", "level", i.ToString()));

		// SHOP
		m_settings.shop.tab = m_prefs.GetString("shop", "tab");
		m_settings.shop.pos = m_prefs.GetFloat("shop", "pos");
		
		// LOCAL
		PlayerPreferences.Prefs prefs = DR_APP.prefs.GetLocalPrefs("account");
		m_localSettings.Reset();
		m_localSettings.cumulativeSessionTime = prefs.GetInt("cumulativeSessionTime");
		m_localSettings.timeEvent = (LocalSettings.TimeEvent)prefs.GetInt("timeEvent");
		m_localSettings.sessionNumber = prefs.GetInt("sessionNumber");
		m_localSettings.facebookPromptSessionNumber = prefs.GetInt("facebookPromptSessionNumber");
	}

	void SaveOtherSettings()
	{
		// SOUND
		m_prefs.SetBool(Sound.soundEnabled, "soundEnabled");
		m_prefs.SetBool(Sound.musicEnabled, "musicEnabled");
		m_prefs.SetFloat(Sound.soundVolume, "soundVolume");
		m_prefs.SetFloat(Sound.musicVolume, "musicVolume");
		
		// OTHER
		m_prefs.SetBool(m_settings.introShown, "introShown");
		m_prefs.SetBool(m_settings.tutorialShown, "tutorialShown");
		m_prefs.SetBool(m_settings.swipeToTurn, "swipeToTurn");
		
		m_prefs.SetInt(m_settings.readNewsCount, "readNewsCount");
		m_prefs.SetInt(m_settings.readFacebookCount, "readFacebookCount");

		// MAP
		m_prefs.SetBool(m_settings.map.hasData, "map", "hasData");
		m_prefs.SetFloat(m_settings.map.x, "map", "x");
		m_prefs.SetFloat(m_settings.map.y, "map", "y");
		
		// Writes back an empty array so the stored count and the array always agree.
		if(m_settings.map.levels == null) m_settings.map.levels = new UID[0];
		m_prefs.SetInt(m_settings.map.levels.Length, "map", "levelCount");
		for(int i = 0; i < m_settings.map.levels.Length; ++i)
			m_prefs.SetString(m_settings.map.levels[i].GetAsString(), "map", "level", i.ToString());

		// SHOP
		m_prefs.SetString(m_settings.shop.tab, "shop", "tab");
		m_prefs.SetFloat(m_settings.shop.pos, "shop", "pos");
		
		// LOCAL
		PlayerPreferences.Prefs prefs = DR_APP.prefs.GetLocalPrefs("account");
		prefs.SetInt(m_localSettings.cumulativeSessionTime, "cumulativeSessionTime");
		prefs.SetInt((int)m_localSettings.timeEvent, "timeEvent");
		prefs.SetInt(m_localSettings.sessionNumber, "sessionNumber");
		prefs.SetInt(m_localSettings.facebookPromptSessionNumber, "facebookPromptSessionNumber");
	}
	
	/// <summary>
	/// Price of a resurrection, 4 + 2 per earlier resurrection in the second Money component.
	/// Example: 3 gives 10; negative counts are treated as 0, giving 4.
	/// </summary>
	public Money CalcResurrectCost(int resurrect)
	{
		if(resurrect < 0) resurrect = 0;
		return new Money(0, 4 + resurrect * 2);
	}
	
	public bool CheckABV(string json)
	{ return ABV.CheckABV(json); }

	/// <summary>
	/// A price is valid only with no negative component and at least one positive one. Example: (0,
	/// 3) is valid; (0, 0) and (5, -1) are not.
	/// </summary>
	bool IsPriceValid(Money m)
	{
		if(m.cash < 0 || m.coins < 0) return false;
		return m.cash > 0 || m.coins > 0;
	}
	
	/// <summary>
	/// Returns true, after reporting reason and price to DR_STAT.OnCHD, when the price is not
	/// valid. Callers then abort before charging.
	/// </summary>
	bool CheckCH(Money price, string reason)
	{
		if(IsPriceValid(price)) return false;
		DR_STAT.OnCHD(reason, Money.ZERO, price);
		return true;
	}
	
	// WATCH_REWARDS
	
	void LoadWatchRewards()
	{
		// Rebuilt from the Resources asset on every load; none of it is stored in prefs.
		m_watchRewards = new WatchRewards();
		InspectorWatchRewards rewards = Resources.Load<AccountWatchRewards>("Common/WatchRewards");
		if(!rewards) return;
		m_watchRewards.coinsReward = rewards._CoinsReward;
		if(rewards._Rewards == null) return;
		foreach(ShopItemBase item in rewards._Rewards)
		{
			if(item) m_watchRewards.watchRewards.Add(item);
		}
	}
	
	class WatchRewards
	{
		public ShopItemBase coinsReward;
		public List<ShopItemBase> watchRewards = new List<ShopItemBase>();
	}

	public ShopItemBase GetWatchRewardCoins()
	{
		return m_watchRewards.coinsReward;
	}

	/// <summary>
	/// Picks one configured reward at random; null when the list is empty.
	/// </summary>
	public ShopItemBase GetWatchReward()
	{
		if(m_watchRewards.watchRewards.Count == 0) return null;
		return m_watchRewards.watchRewards[Rand.Random(m_watchRewards.watchRewards.Count)];
	}

	// WEAPON UPGRADES
	
	public CurrentWeaponUpgrade upgradingWeapon
	{ get { UpdateCurrentWeaponUpgrade(); return m_currentWeaponUpgrade; } }

	/// <summary>
	/// Both upgrade getters first apply an upgrade whose time has run out, so reading them can
	/// complete an upgrade.
	/// </summary>
	public CurrentWeaponUpgrade lastFinishedWeaponUpgrade
	{ get { UpdateCurrentWeaponUpgrade(); return m_lastFinishedWeaponUpgrade; } }
	
	public void ClearLastFinishedWeaponUpgrade()
	{ m_lastFinishedWeaponUpgrade = null; }

	/// <summary>
	/// Zero for ammo types never stored.
	/// </summary>
	public int GetAmmoCount(UID uid)
	{
		int value;
		return m_ammo.TryGetValue(uid, out value) ? value : 0;
	}

	/// <summary>
	/// Ammo is stored as uid and count pairs; entries with a falsy uid are dropped.
	/// </summary>
	void LoadAmmo()
	{
		m_ammo.Clear();
		int count = m_prefs.GetInt("ammoCount");
		for(int i = 0; i < count; ++i)
		{
			string n = i.ToString();
			UID uid = new UID(m_prefs.GetString("ammo", n, "uid"));
			if(!uid) continue;
			m_ammo[uid] = m_prefs.GetInt("ammo", n, "count");
		}
	}

	void SaveAmmo()
	{
		m_prefs.SetInt(m_ammo.Count, "ammoCount");
		int i = 0;
		foreach(KeyValuePair<UID, int> pair in m_ammo)
		{
			string n = i.ToString();
			m_prefs.SetString(pair.Key.GetAsString(), "ammo", n, "uid");
			m_prefs.SetInt(pair.Value, "ammo", n, "count");
			++i;
		}
	}

	public bool IsWeaponEquipped(UID uid)
	{ return HasWeapon(uid) && m_equippedWeapon == uid; }

	public bool EquipWeapon(UID uid)
	{
		if(!HasWeapon(uid)) return false;
		m_equippedWeapon = uid;
		return true;
	}

	public bool HasWeapon(UID uid)
	{ return uid && m_weapons.ContainsKey(uid); }

	public WeaponState GetWeaponState(UID uid)
	{
		return HasWeapon(uid) ? m_weapons[uid] : null;
	}

	/// <summary>
	/// Requires an owned, valid weapon, an existing parameter with a level left, no upgrade in
	/// progress, the shared lastEndTime passed, and enough money. Example: with _UpgradeCount 5,
	/// index 3 may upgrade and index 4 may not.
	/// </summary>
	public bool CanUpgradeWeapon(UID uid, WeaponState.ParamType type, bool forCash)
	{
		if(!HasWeapon(uid)) return false;
		WeaponState weapon = m_weapons[uid];
		if(!weapon.valid) return false;
		Weapon.Param param = weapon.GetParamByType(type);
		if(param == null) return false;
		int currentIndex = weapon.upgrades[(int)type];
		if(param._UpgradeCount <= currentIndex + 1) return false;
		if(UpdateCurrentWeaponUpgrade()) return false;
		if(DR_APP.timeUTC < CurrentWeaponUpgrade.lastEndTime) return false;
		return m_money.Enough(weapon.GetUpgradeCost(currentIndex, type, forCash));
	}
	
	/// <summary>
	/// Charges the cost and starts a timed upgrade lasting GetUpgradeTime minutes. The level is
	/// raised only when the time runs out or FinishWeaponUpgrade pays to end it early.
	/// </summary>
	public bool UpgradeWeapon(UID uid, WeaponState.ParamType type, bool forCash)
	{
		if(!CanUpgradeWeapon(uid, type, forCash)) return false;
		WeaponState weapon = m_weapons[uid];
		Weapon.Param param = weapon.GetParamByType(type);
		if(param == null) return false;
		int currentIndex = weapon.upgrades[(int)type];
		Money upgradeCost = weapon.GetUpgradeCost(currentIndex, type, forCash);
		if(CheckCH(upgradeCost, "upgradeWeapon")) return false;
		m_money -= upgradeCost;
		m_currentWeaponUpgrade = new CurrentWeaponUpgrade();
		m_currentWeaponUpgrade.uid = uid;
		m_currentWeaponUpgrade.type = type;
		m_currentWeaponUpgrade.endTime = DR_APP.timeUTC + TimeSpan.FromMinutes(weapon.GetUpgradeTime(currentIndex, type));
		// Setting the shared lastEndTime keeps CanUpgradeWeapon false until this upgrade ends.
		CurrentWeaponUpgrade.lastEndTime = m_currentWeaponUpgrade.endTime;
		DR_STAT.OnUpgradeWeapon(weapon, type, upgradeCost);
		return true;
	}
	
	/// <summary>
	/// Pays the finish cost to complete the running upgrade at once. The remaining seconds are read
	/// before finishing, for reporting.
	/// </summary>
	public bool FinishWeaponUpgrade()
	{
		if(!UpdateCurrentWeaponUpgrade()) return false;
		
		WeaponState weapon = m_weapons[m_currentWeaponUpgrade.uid];
		Money finishCost = weapon.GetFinishUpgradeCost(weapon.GetCurrentUpgradeIndex(m_currentWeaponUpgrade.type), m_currentWeaponUpgrade.type);
		if(CheckCH(finishCost, "finishUpgradeWeapon")) return false;
		if(!m_money.Enough(finishCost)) return false;
		
		int timeLeft = (int)m_currentWeaponUpgrade.timeLeft.TotalSeconds;
		m_money -= finishCost;
		DoFinishWeaponUpgrade();
		DR_STAT.OnFinishWeaponUpgrade(weapon, m_lastFinishedWeaponUpgrade.type, timeLeft, finishCost.coins);
		return true;
	}

	/// <summary>
	/// Returns true only while an upgrade is still running. An upgrade that has ended is applied,
	/// or discarded if the weapon is gone, and both cases return false.
	/// </summary>
	bool UpdateCurrentWeaponUpgrade()
	{
		if(m_currentWeaponUpgrade == null) return false;
		if(DR_APP.timeUTC < m_currentWeaponUpgrade.endTime) return true;

		if(!HasWeapon(m_currentWeaponUpgrade.uid))
		{
			m_currentWeaponUpgrade = null;
			return false;
		}

		DoFinishWeaponUpgrade();

		return false;
	}
	
	/// <summary>
	/// Raises the parameter level and moves the upgrade to m_lastFinishedWeaponUpgrade. The caller
	/// must have checked that m_currentWeaponUpgrade exists and that its weapon is owned.
	/// </summary>
	void DoFinishWeaponUpgrade()
	{
		WeaponState weapon = m_weapons[m_currentWeaponUpgrade.uid];
		++weapon.upgrades[(int)m_currentWeaponUpgrade.type];
		
		m_lastFinishedWeaponUpgrade = m_currentWeaponUpgrade;
		// Resetting lastEndTime to now lets a new upgrade start at once, even after an early
		// finish.
		CurrentWeaponUpgrade.lastEndTime = DR_APP.timeUTC;
		m_currentWeaponUpgrade = null;
	}

	/// <summary>
	/// Reads every weapon with its upgrade levels, remaps old UIDs, clamps each level to the
	/// weapon's configured bounds, then restores the pending upgrade and the shared lastEndTime.
	/// </summary>
	void LoadWeapons()
	{
		m_weapons.Clear();
		int count = m_prefs.GetInt("weaponCount");
		for(int i = 0; i < count; ++i)
		{
			string n = i.ToString();
			UID uid = new UID(m_prefs.GetString("weapon", n, "uid"));
			if(!uid) continue;

			UID remapedWeapon;
			if(m_weaponRemap.TryGetValue(uid, out remapedWeapon)) uid = remapedWeapon;
				
			// ParamType.None is used as the parameter count, so it must stay the last member.
			int[] upgrades = new int[(int)WeaponState.ParamType.None];
			for(int j = 0; j < upgrades.Length; ++j) upgrades[j] = m_prefs.GetInt("weapon", n, "upgrade", j.ToString());
			
			Weapon weaponParams = DR_APP.globalParams.GetWeaponByUID(uid);
			// Weapons unknown to globalParams keep their stored levels unclamped and are still
			// added.
			if(weaponParams)
			{
				if(upgrades[(int)WeaponState.ParamType.Damage] >= weaponParams._Damage._UpgradeCount) upgrades[(int)WeaponState.ParamType.Damage] = weaponParams._Damage._UpgradeCount - 1;
				if(upgrades[(int)WeaponState.ParamType.Damage] < weaponParams._Damage._InitialUpgrade) upgrades[(int)WeaponState.ParamType.Damage] = weaponParams._Damage._InitialUpgrade;

				if(upgrades[(int)WeaponState.ParamType.Accuracy] >= weaponParams._Accuracy._UpgradeCount && weaponParams._Accuracy._UpgradeCount != 0)
					upgrades[(int)WeaponState.ParamType.Accuracy] = weaponParams._Accuracy._UpgradeCount != 0 ? weaponParams._Accuracy._UpgradeCount - 1 : weaponParams._Accuracy._UpgradeCount;
				// CAN BE INTIAL UPGRADES == -1 (then it is the same like = 0)
				if(upgrades[(int)WeaponState.ParamType.Accuracy] < weaponParams._Accuracy._InitialUpgrade) upgrades[(int)WeaponState.ParamType.Accuracy] = weaponParams._Accuracy._InitialUpgrade;

				if(upgrades[(int)WeaponState.ParamType.Range] >= weaponParams._Range._UpgradeCount) upgrades[(int)WeaponState.ParamType.Range] = weaponParams._Range._UpgradeCount;
				if(upgrades[(int)WeaponState.ParamType.Range] < weaponParams._Range._InitialUpgrade) upgrades[(int)WeaponState.ParamType.Range] = weaponParams._Range._InitialUpgrade;

				if(upgrades[(int)WeaponState.ParamType.Clip] >= weaponParams._Clip._UpgradeCount) upgrades[(int)WeaponState.ParamType.Clip] = weaponParams._Clip._UpgradeCount;
				if(upgrades[(int)WeaponState.ParamType.Clip] < weaponParams._Clip._InitialUpgrade) upgrades[(int)WeaponState.ParamType.Clip] = weaponParams._Clip._InitialUpgrade;
			}
			
			m_weapons[uid] = new WeaponState(uid, upgrades);
		}

		m_currentWeaponUpgrade = null;
		m_lastFinishedWeaponUpgrade = null;
		UID weaponUID = new UID(m_prefs.GetString("currentWeaponUpgrade", "uid"));
		if(weaponUID)
		{
			m_currentWeaponUpgrade = new CurrentWeaponUpgrade();
			m_currentWeaponUpgrade.uid = weaponUID;
			m_currentWeaponUpgrade.type = (WeaponState.ParamType)m_prefs.GetInt("currentWeaponUpgrade", "paramType");
			m_currentWeaponUpgrade.endTime = m_prefs.GetTime("currentWeaponUpgrade", "endTime");
			CurrentWeaponUpgrade.lastEndTime = m_prefs.GetTime("currentWeaponUpgrade", "lastTime");
		}
	}

	void SaveWeapons()
	{
		m_prefs.SetInt(m_weapons.Count, "weaponCount");
		int i = 0;
		foreach(KeyValuePair<UID, WeaponState> pair in m_weapons)
		{
			WeaponState weapon = pair.Value;
			string n = i.ToString();
			m_prefs.SetString(weapon.uid.GetAsString(), "weapon", n, "uid");
			int[] upgrades = weapon.upgrades;
			for(int j = 0; j < upgrades.Length; ++j) m_prefs.SetInt(upgrades[j], "weapon", n, "upgrade", j.ToString());
			++i;
		}

		// With no upgrade running, a default CurrentWeaponUpgrade is written so the stored upgrade
		// keys are overwritten with its default values.
		CurrentWeaponUpgrade weaponUpgrade = m_currentWeaponUpgrade != null ? m_currentWeaponUpgrade : new CurrentWeaponUpgrade();
		m_prefs.SetString(weaponUpgrade.weaponUID.GetAsString(), "currentWeaponUpgrade", "uid");
		m_prefs.SetInt((int)weaponUpgrade.paramType, "currentWeaponUpgrade", "paramType");
		m_prefs.SetTime(weaponUpgrade.endTime, "currentWeaponUpgrade", "endTime");
		m_prefs.SetTime(CurrentWeaponUpgrade.lastEndTime, "currentWeaponUpgrade", "lastTime");
	}
	
	/// <summary>
	/// True when the upgrade is equipped under any type.
	/// </summary>
	public bool IsWeaponUpgradeEquipped(UID uid)
	{
		return m_equippedWeaponUpgrades.ContainsValue(uid);
	}
	
	public bool IsWeaponUpgradeEquipped(WeaponUpgrade.Type type)
	{
		return m_equippedWeaponUpgrades.ContainsKey(type);
	}
	
    public UID GetEquippedWeaponUpgrade(WeaponUpgrade.Type type)
    {
        UID uid;
        m_equippedWeaponUpgrades.TryGetValue(type, out uid);
        return uid;
    }

    public Dictionary<WeaponUpgrade.Type, UID> GetEquippedWeaponUpgrades()
    {
        return new Dictionary<WeaponUpgrade.Type, UID>(m_equippedWeaponUpgrades);
    }

    /// <summary>
    /// Equips an owned weapon upgrade in its type's slot, replacing any other of that type.
    /// </summary>
    public bool EquipWeaponUpgrade(UID uid)
    {
		if(!HasWeaponUpgrade(uid)) return false;
		WeaponUpgrade weaponUpgrade = DR_APP.globalParams.GetWeaponUpgradeByUID(uid);
		if(!weaponUpgrade) return false;
		m_equippedWeaponUpgrades[weaponUpgrade._Type] = uid;
		return true;
    }

    public bool UnequipWeaponUpgrade(UID uid)
    {
		if(!HasWeaponUpgrade(uid)) return false;
		WeaponUpgrade weaponUpgrade = DR_APP.globalParams.GetWeaponUpgradeByUID(uid);
		if(!weaponUpgrade) return false;
		if(m_equippedWeaponUpgrades.ContainsKey(weaponUpgrade._Type)) m_equippedWeaponUpgrades.Remove(weaponUpgrade._Type);
        return true;
    }

    public bool HasWeaponUpgrade(UID uid)
    {
        return uid && m_weaponUpgrades.Contains(uid);
    }
	
	/// <summary>
	/// Unknown upgrades are dropped. Equipped flags are applied per type, so among several flagged
	/// upgrades of one type the last one read stays equipped.
	/// </summary>
	void LoadWeaponUpgrades()
	{
		m_weaponUpgrades.Clear();
		m_equippedWeaponUpgrades.Clear();
		int count = m_prefs.GetInt("weaponUpgradeCount");
		for(int i = 0; i < count; ++i)
		{
			string n = i.ToString();
			UID uid = new UID(m_prefs.GetString("weaponUpgrade", n, "uid"));
			WeaponUpgrade upgrade = DR_APP.globalParams.GetWeaponUpgradeByUID(uid);
			if(!upgrade) continue;
			m_weaponUpgrades.Add(uid);
			if(m_prefs.GetBool("weaponUpgrade", n, "equipped")) m_equippedWeaponUpgrades[upgrade._Type] = uid;
		}
	}
	
	void SaveWeaponUpgrades()
	{
		m_prefs.SetInt(m_weaponUpgrades.Count, "weaponUpgradeCount");
		int i = 0;
		foreach(UID uid in m_weaponUpgrades)
		{
			m_prefs.SetString(uid.GetAsString(), "weaponUpgrade", i.ToString(), "uid");
			m_prefs.SetBool(m_equippedWeaponUpgrades.ContainsValue(uid), "weaponUpgrade", i.ToString(), "equipped");
			++i;
		}
	}
}
}
