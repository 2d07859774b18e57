/*
 * Central configuration component: its public fields, set in a GlobalParams asset, hold item
 * catalogs, rewards, music, styles and tutorial setup, and its methods look entries up by UID, by
 * ID, by day or by index. Init builds a runtime list of all shop items and prepares in-app
 * products; the shop lookups search only that list, so they find nothing until Init has run. Reset
 * empties the catalogs for a fallback instance. Each catalog lookup walks its array in order,
 * skipping unassigned entries, and returns the first match or null.
 */
using UnityEngine;
using System.Collections.Generic;

namespace dr
{
	public class GlobalParams : MonoBehaviour 
	{
		/// <summary>
		/// Compile-time constants, the same for every instance and not set through the asset.
		/// </summary>
		public const int fullEnergyChargeCost = 10;
		public const float oneMinuteUpgradeCost = 0.012f;
		public const int dailyBonusExtraTryCost = 10;
		public const int SOCIAL_REWARD_CASH = 1000;
		public const int SOCIAL_REWARD_COINS = 5;
		public const int levelEnergyReward = 2;

		/// <summary>
		/// Serializable so Unity stores these nested classes inside the component's data and shows
		/// them in the Inspector.
		/// </summary>
		[System.Serializable]
		public class MoneyStyle
		{
			public dr.ui.Style_Number _NumbersStyle;
			public Rect _SignUV;
			public int _SignPadding;
		}
		[System.Serializable]
		public class MoneyStyles
		{
			public enum Style
			{
				Default,
				Big,
			}
			public Style _Style;
			public MoneyStyle _Cash;
			public MoneyStyle _InsufficientCash;
			public MoneyStyle _Coins;			
			public MoneyStyle _InsufficientCoins;			
		}
		[System.Serializable]
		public class LevelReward
		{
			public int _ZombieKilledWeapon;
			public int _ZombieKilledGrenade;
			public int _ZombieKilledHeadshot;
		}
		[System.Serializable]
		public class GUI
		{
			public AudioClip _ButtonSound;
			public AudioClip _TipShowSound;
			public AudioClip _TipHideSound;
		}
		[System.Serializable]
		public class Fire
		{
			public float _Damage;
			public float _ImmuneTime;
		}

		[System.Serializable]
		public class Tutorial
		{
			public dr.Level _Level;
			public dr.Weapon _Weapon;
			public dr.Grenade _Grenade;
			public int _GrenadeCount;
		}

		[System.Serializable]
		public class BackpackSlot
		{
			public int _UnlockRank;
			public dr.Money.Inspector _UnlockCost;
		}

		/// <summary>
		/// Reset leaves _Player, _HUD, _GUI and _Fonts untouched, so on a fallback instance they
		/// keep their defaults.
		/// </summary>
		public MonoBehaviour _Player;
		public MonoBehaviour _HUD;
		public GUI _GUI;
		public LevelReward _Rewards;
		public AudioClip[] _GameMusic;
		public MoneyStyles[] _MoneyStyles;
		public dr.ui.Fonts _Fonts;
		public Weapon[] _Weapons;
		public Ammo[] _Ammo;
		public Grenade[] _Grenades;
		public Medic[] _Medics;
		public Suit[] _Suits;
		public FunItem[] _FunItems;
		public WeaponUpgrade[] _WeaponUpgrades;
		public SpecialItem[] _SpecialItems;
		public Battery[] _Batteries;
		public Backpack[] _Backpacks;		
		public Location[] _Locations;
		public ShopItem[] _ShopItems;
		public DailyBonus[] _DailyBonuses;
		public Achievement[] _Achievements;
		public Leaderboard[] _Leaderboards;
		public Fire _Fire;
		public Tutorial _Tutorial;
		public BackpackSlot[] _Backpack;
		/// <summary>
		/// Private and without SerializeField, so Unity does not store it; it is filled at runtime
		/// by Init and cleared by Reset.
		/// </summary>
		List<ShopItem> m_allShopItems = new List<ShopItem>();

		//--------------------------------------------------------------------------------
		//Init
		//--------------------------------------------------------------------------------
		internal void Init()
		{
			// With no _ShopItems array the list stays empty. Unassigned entries are skipped, so
			// the list holds no nulls, and only entries that are an InAppProduct get their own
			// Init.
			if (_ShopItems == null) return;
			foreach(ShopItem shopItem in _ShopItems)
			{
				if (!shopItem) continue;
				m_allShopItems.Add(shopItem);
				InAppProduct inApp = shopItem as InAppProduct;
				if (inApp) inApp.Init();
			}
		}

		//--------------------------------------------------------------------------------
		//Reset
		//--------------------------------------------------------------------------------
		internal void Reset()
		{
			// Clears the runtime list and gives every catalog an empty array, so lookups on a
			// fallback instance iterate nothing and return null.
			m_allShopItems.Clear();
			_Rewards = new LevelReward();
			_GameMusic = new AudioClip[0];
			_MoneyStyles = new MoneyStyles[0];
			_Weapons = new Weapon[0];
			_Ammo = new Ammo[0];
			_Grenades = new Grenade[0];
			_Medics = new Medic[0];
			_Suits = new Suit[0];
			_FunItems = new FunItem[0];
			_WeaponUpgrades = new WeaponUpgrade[0];
			_SpecialItems = new SpecialItem[0];
			_Batteries = new Battery[0];
			_Backpacks = new Backpack[0];			
			_Locations = new Location[0];
			_ShopItems = new ShopItem[0];
			_DailyBonuses = new DailyBonus[0];
			_Achievements = new Achievement[0];
			_Leaderboards = new Leaderboard[0];
			_Backpack = new BackpackSlot[0];
			_Fire = new Fire();
			_Tutorial = new Tutorial();
		}
		
		//--------------------------------------------------------------------------------
		//GetShopItemByUID
		//--------------------------------------------------------------------------------
		public ShopItem GetShopItemByUID(UID uid)
		{
			// Only shop items that ShopHelpers reports as a single item are compared, using the
			// UID of their item 0; the first match wins.
			if (!uid) return null;
			foreach(ShopItem shopItem in m_allShopItems)
			{
				if (!ShopHelpers.IsSingleItem(shopItem)) continue;
				if (shopItem.GetItemUID(0) == uid) return shopItem;
			}
			return null;
		}
		
		//--------------------------------------------------------------------------------
		//GetWeaponByUID
		//--------------------------------------------------------------------------------
		public Weapon GetWeaponByUID(UID uid)
		{
			// A uid that tests false or a missing _Weapons array gives null.
			if (!uid) return null;
			if (_Weapons == null) return null;
			foreach(Weapon weapon in _Weapons)
			{
				if (!weapon) continue;
				// The first weapon with this UID decides the result: if it is not valid, null is
				// returned without looking at later entries.
				if (weapon.prefabUID != uid) continue;
				return (weapon.valid ? weapon : null);
			}
			return null;
		}
		
		//--------------------------------------------------------------------------------
		//GetWeaponByID
		//--------------------------------------------------------------------------------
		public Weapon GetWeaponByID(string weaponID)
		{
			// Same search by _WeaponID: null or empty IDs give null at once, and an invalid first
			// match also gives null.
			if (string.IsNullOrEmpty(weaponID)) return null;
			if (_Weapons == null) return null;
			foreach(Weapon weapon in _Weapons)
			{
				if (!weapon) continue;
				if (weapon._WeaponID != weaponID) continue;
				return (weapon.valid ? weapon : null);
			}
			return null;
		}
		
		//--------------------------------------------------------------------------------
		//GetAmmoByUID
		//--------------------------------------------------------------------------------
		public Ammo GetAmmoByUID(UID uid)
		{
			// Ammo is returned on the first UID match with no validity check, unlike weapons.
			if (!uid) return null;
			if (_Ammo == null) return null;
			foreach(Ammo ammo in _Ammo)
			{
				if (!ammo) continue;
				if (ammo.prefabUID != uid) continue;
				return ammo;
			}
			return null;
		}

		//--------------------------------------------------------------------------------
		//GetGrenadeByUID
		//--------------------------------------------------------------------------------
		public Grenade GetGrenadeByUID(UID uid)
		{
			// Returns the first grenade whose prefabUID equals uid.
			if (!uid) return null;
			if (_Grenades == null) return null;
			foreach(Grenade grenade in _Grenades)
			{
				if (!grenade) continue;
				if (grenade.prefabUID != uid) continue;
				return grenade;
			}
			return null;
		}

		//--------------------------------------------------------------------------------
		//GetMedicByUID
		//--------------------------------------------------------------------------------
		public Medic GetMedicByUID(UID uid)
		{
			// Returns the first medic whose prefabUID equals uid.
			if (!uid) return null;
			if (_Medics == null) return null;
			foreach(Medic medic in _Medics)
			{
				if (!medic) continue;
				if (medic.prefabUID != uid) continue;
				return medic;
			}
			return null;
		}

		//--------------------------------------------------------------------------------
		//GetSuitByUID
		//--------------------------------------------------------------------------------
		public Suit GetSuitByUID(UID uid)
		{
			// Suit lookup by UID; GetSuitByID below does the same on _SuitID.
			if (!uid) return null;
			if (_Suits == null) return null;
			foreach(Suit suit in _Suits)
			{
				if (!suit) continue;
				if (suit.prefabUID != uid) continue;
				return suit;
			}
			return null;
		}
		
		//--------------------------------------------------------------------------------
		//GetSuitByID
		//--------------------------------------------------------------------------------
		public Suit GetSuitByID(string suitID)
		{
			// Null or empty IDs are rejected before the array is searched.
			if (string.IsNullOrEmpty(suitID)) return null;
			if (_Suits == null) return null;
			foreach(Suit suit in _Suits)
			{
				if (!suit) continue;
				if (suit._SuitID != suitID) continue;
				return suit;
			}
			return null;
		}

		//--------------------------------------------------------------------------------
		//GetFunItemByUID
		//--------------------------------------------------------------------------------
		public FunItem GetFunItemByUID(UID uid)
		{
			// Returns the first fun item whose prefabUID equals uid.
			if (!uid) return null;
			if (_FunItems == null) return null;
			foreach(FunItem funItem in _FunItems)
			{
				if (!funItem) continue;
				if (funItem.prefabUID != uid) continue;
				return funItem;
			}
			return null;
		}
		
		//--------------------------------------------------------------------------------
		//GetFunItemByID
		//--------------------------------------------------------------------------------
		public FunItem GetFunItemByID(string funItemID)
		{
			// A null or empty ID is not rejected here; it is compared with each _ItemID like any
			// other string.
			if (_FunItems == null) return null;
			foreach(FunItem funItem in _FunItems)
			{
				if (!funItem) continue;
				if (funItem._ItemID != funItemID) continue;
				return funItem;
			}
			return null;
		}
		
		//--------------------------------------------------------------------------------
		//GetWeaponUpgradeByUID
		//--------------------------------------------------------------------------------
		public WeaponUpgrade GetWeaponUpgradeByUID(UID uid)
		{
			// Returns the first weapon upgrade whose prefabUID equals uid.
			if (!uid) return null;
			if (_WeaponUpgrades == null) return null;
			foreach(WeaponUpgrade weaponUpgrade in _WeaponUpgrades)
			{
				if (!weaponUpgrade) continue;
				if (weaponUpgrade.prefabUID != uid) continue;
				return weaponUpgrade;
			}
			return null;
		}

		//--------------------------------------------------------------------------------
		//GetWeaponUpgradeByID
		//--------------------------------------------------------------------------------
		public WeaponUpgrade GetWeaponUpgradeByID(string weaponUpgradeID)
		{
			// Works like GetFunItemByID, matching _WeaponUpgadeID.
			if (_WeaponUpgrades == null) return null;
			foreach(WeaponUpgrade weaponUpgrade in _WeaponUpgrades)
			{
				if (!weaponUpgrade) continue;
				if (weaponUpgrade._WeaponUpgadeID != weaponUpgradeID) continue;
				return weaponUpgrade;
			}
			return null;
		}
		
		//--------------------------------------------------------------------------------
		//GetSpecialItemByUID
		//--------------------------------------------------------------------------------
		public SpecialItem GetSpecialItemByUID(UID uid)
		{
			if (!uid) return null;
			// No validity check is applied; the first special item whose prefabUID equals uid is
			// returned.
			foreach(SpecialItem specialItem in _SpecialItems)
			{
				if (!specialItem) continue;
				if (specialItem.prefabUID != uid) continue;
				return specialItem;
			}
			return null;
		}

		//--------------------------------------------------------------------------------
		//GetBatteryByUID
		//--------------------------------------------------------------------------------
		public Battery GetBatteryByUID(UID uid)
		{
			// Returns the first battery whose prefabUID equals uid.
			if (!uid) return null;
			if (_Batteries == null) return null;
			foreach(Battery battery in _Batteries)
			{
				if (!battery) continue;
				if (battery.prefabUID != uid) continue;
				return battery;
			}
			return null;
		}

		//--------------------------------------------------------------------------------
		//GetBackpackByUID
		//--------------------------------------------------------------------------------
		public Backpack GetBackpackByUID(UID uid)
		{
			// Returns the first backpack whose prefabUID equals uid.
			if (!uid) return null;
			if (_Backpacks == null) return null;
			foreach(Backpack backpack in _Backpacks)
			{
				if (!backpack) continue;
				if (backpack.prefabUID != uid) continue;
				return backpack;
			}
			return null;
		}

		//--------------------------------------------------------------------------------
		//GetLocationByUID
		//--------------------------------------------------------------------------------
		public Location GetLocationByUID(UID uid)
		{
			// Returns the first location whose prefabUID equals uid.
			if (!uid) return null;
			if (_Locations == null) return null;
			foreach(Location location in _Locations)
			{
				if (!location) continue;
				if (location.prefabUID != uid) continue;
				return location;
			}
			return null;
		}

		//--------------------------------------------------------------------------------
		//GetProductByID
		//--------------------------------------------------------------------------------
		public ShopItemBase GetProductByID(string productID)
		{
			// Searches the runtime list built by Init, which holds no nulls, so entries are used
			// without a null check; only in-app items are compared, by inApp_productID.
			foreach(ShopItem shopItem in m_allShopItems)
			{
				if (!shopItem.inApp) continue;
				if (shopItem.inApp_productID != productID) continue;
				return shopItem;
			}
			return null;
		}

		//--------------------------------------------------------------------------------
		//GetShopItemByID
		//--------------------------------------------------------------------------------
		public ShopItemBase GetShopItemByID(string productID)
		{
			// Unlike GetProductByID, every shop item is compared, by its productID.
			foreach(ShopItem shopItem in m_allShopItems)
			{
				if (shopItem.productID != productID) continue;
				return shopItem;
			}
			return null;
		}

		//--------------------------------------------------------------------------------
		//GetDailyBonusByDay
		//--------------------------------------------------------------------------------
		public DailyBonus GetDailyBonusByDay(int day)
		{
			// Counts only assigned entries, so day is an index among them, and a day past the end
			// gives the last assigned bonus. Example: entries A, none, B, C give B for day 1 and C
			// for day 5. Negative days, or no assigned entries, give null.
			if (day < 0) return null;
			if (_DailyBonuses == null) return null;
			int index = 0;		
			DailyBonus ret = null;
			foreach(DailyBonus bonus in _DailyBonuses)
			{
				if (!bonus) continue;
				ret = bonus;
				if (index == day) return bonus;
				++index;
			}
			return ret;
		}

		//--------------------------------------------------------------------------------
		//GetBackpackSlot
		//--------------------------------------------------------------------------------
		public BackpackSlot GetBackpackSlot(int index)
		{
			// Indexes outside the _Backpack array give null instead of throwing.
			if (index < 0 || index >= _Backpack.Length) return null;
			return _Backpack[index];
		}
	}
}
