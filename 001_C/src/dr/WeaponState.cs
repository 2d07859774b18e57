/*
 * Tracks one weapon's upgrade levels for damage, accuracy, range and clip, together with that
 * weapon's parameter definitions, and derives stat values, upgrade costs and upgrade times from
 * them. A state is built either from a weapon, which starts each level at that parameter's initial
 * upgrade, or from a prefab UID plus a saved level array, which finds the weapon through the
 * global weapon lookup. When construction fails, the state is invalid, with an empty UID and
 * zeroed levels, and the queries that check validity return zero or null. Extra levels from weapon
 * upgrades come from the dictionary given to the constructor or, when that is null, from the
 * account's equipped upgrades.
 */
using UnityEngine;
using System.Collections.Generic;

namespace dr
{
	/// <summary>
	/// Encapsulates the upgrade state of a weapon, to make dealing with upgradeable weapons less error prone and much easier.
	/// </summary>
	public class WeaponState
	{
		public enum ParamType { Damage, Accuracy, Range, Clip, None }
		public static readonly WeaponState EMPTY = new WeaponState((Weapon)null, null);
		private UID m_prefabUID = UID.EMPTY;
		/// <summary>
		/// ParamType.None serves as the count, so this array has four slots, indexed by casting a
		/// ParamType.
		/// </summary>
		private int[] m_currentUpgrades = new int[(int)ParamType.None];
		private Weapon.Param m_damage, m_accuracy, m_range, m_clip;
		private Dictionary<WeaponUpgrade.Type, UID> m_upgrades;
		private bool m_valid = false;

		public WeaponState(Weapon w, Dictionary<WeaponUpgrade.Type, UID> upgrades)
		{
			if (w)
			{
				m_prefabUID = w.prefabUID;
				m_currentUpgrades[(int)ParamType.Damage] = w._Damage._InitialUpgrade;
				m_currentUpgrades[(int)ParamType.Accuracy] = w._Accuracy._InitialUpgrade;
				m_currentUpgrades[(int)ParamType.Range] = w._Range._InitialUpgrade;
				m_currentUpgrades[(int)ParamType.Clip] = w._Clip._InitialUpgrade;
				m_damage = w._Damage;
				m_accuracy = w._Accuracy;
				m_range = w._Range;
				m_clip = w._Clip;
				m_upgrades = upgrades;
				m_valid = true;
			}
			else
				invalidate();
		}
		public WeaponState(Weapon w) : this(w, null) { }
		public WeaponState(UID uid, int[] _updates)
		{
			// The saved array must hold exactly one entry per parameter (four), and the UID must
			// resolve to a weapon; otherwise the state is invalidated.
			if (uid && _updates != null && _updates.Length == m_currentUpgrades.Length)
			{
				m_prefabUID = uid;
				Weapon w = weapon;
				if (w)
				{
					m_damage = w._Damage;
					m_accuracy = w._Accuracy;
					m_range = w._Range;
					m_clip = w._Clip;

					for (int i = 0; i < m_currentUpgrades.Length; i++)
						m_currentUpgrades[i] = _updates[i];
					m_valid = true;
				}
				else
					invalidate();
			}
			else
				invalidate();
		}

		public bool valid { get { return m_valid; } }
		public UID	uid { get { return m_prefabUID; } }
		/// <summary>
		/// Resolved through the global lookup on every access, so cost and time queries depend on
		/// that lookup finding the UID.
		/// </summary>
		public Weapon weapon { get { return dri.App.globalParams.GetWeaponByUID(m_prefabUID); } }
		public int damage { get { return m_currentUpgrades[(int)ParamType.Damage]; } }
		public int accuracy { get { return m_currentUpgrades[(int)ParamType.Accuracy]; } }
		public int range { get { return m_currentUpgrades[(int)ParamType.Range]; } }
		public int clip { get { return m_currentUpgrades[(int)ParamType.Clip]; } }
		/// <summary>
		/// Returns the internal array itself, so writes by a caller change this state's levels.
		/// </summary>
		public int[] upgrades { get { return m_currentUpgrades; } }

		public int GetCurrentUpgradeIndex(ParamType type)
		{
			// Out-of-range values, including None, yield level 0 instead of throwing.
			if (((int)type < 0) || ((int)type >= m_currentUpgrades.Length))
				return 0;
			return m_currentUpgrades[(int)type];
		}
		public int GetExtraUpgradeIndex(ParamType type)
		{
			Weapon.Param p = GetParam(type);
			if (p == null || p._UpgradeCount == 0)
				return 0;

			// States built without a dictionary fall back to whatever the account currently has
			// equipped.
			Dictionary<WeaponUpgrade.Type, UID> upgrades = m_upgrades != null ? m_upgrades : dri.App.account.GetEquippedWeaponUpgrades();
			switch (type)
			{
			case WeaponState.ParamType.Accuracy:
				//The laser sight adds one level on top of the current accuracy upgrade
				if (!upgrades.ContainsKey(WeaponUpgrade.Type.LaserSight))
					return 0;
				return 1;
			}

			return 0;
		}
		public UID GetUpgrade(WeaponUpgrade.Type type)
		{
			Dictionary<WeaponUpgrade.Type, UID> upgrades = m_upgrades != null ? m_upgrades : dri.App.account.GetEquippedWeaponUpgrades();
			UID upgrade;
			upgrades.TryGetValue(type, out upgrade);
			return upgrade;
		}
		public Weapon.Param GetParam(ParamType type)
		{
			if (!valid)
				return null;
			switch (type)
			{
			case ParamType.Damage: return m_damage;
			case ParamType.Accuracy: return m_accuracy;
			case ParamType.Range: return m_range;
			case ParamType.Clip: return m_clip;
			}

			return null;
		}
		public Weapon.Param GetParamByType(ParamType type)
		{
			return GetParam(type);
		}
		public float GetParamValueByType(ParamType type)
		{
			if (!valid)
				return 0;

			Weapon.Param param = GetParam(type);
			if (param == null || param._UpgradeCount == 0)
				return 0;

			// Worked example with base level 2 and a laser sight: index 3 gives damage 4, accuracy
			// 0.01 + 0.09 = 0.10, range 16 and clip 18.
			int index = m_currentUpgrades[(int)type] + GetExtraUpgradeIndex(type);
			switch (type)
			{
			case ParamType.Damage: return index + 1;
			case ParamType.Accuracy: return 0.01f + (index * 0.03f);
			case ParamType.Range: return 11.5f + (index * 1.5f);
			case ParamType.Clip: return 12 + (index * 2);
			}

			return 0;
		}
		public Money GetUpgradeCost(int upgradeIndex, ParamType type, bool forCash)
		{
			if (!valid)
				return null;

			Weapon.Param param = GetParam(type);
			if (param == null)
				return Money.ZERO;
			if (upgradeIndex < 0 || upgradeIndex >= param._UpgradeCount)
				return Money.ZERO;

			// The multiplier counts levels from the initial upgrade, so initial 1 and upgradeIndex
			// 2 give 2 times the weapon's base cost; forCash keeps only the cash part, otherwise
			// only the coins part.
			int index = upgradeIndex - param._InitialUpgrade + 1;
			Weapon w = weapon;
			Money m = new Money(Mathf.RoundToInt(w.upgradeCost.cash * index), Mathf.RoundToInt(w.upgradeCost.coins * index));
			if (!forCash)
				return new Money(0, m.coins);
			return new Money(m.cash, 0);
		}
		public Money GetFinishUpgradeCost(int upgradeIndex, ParamType type)
		{
			Weapon.Param param = GetParam(type);	
			if (param == null)
				return Money.ZERO;

			// Seconds come from the initial level, which is multiplier 1, so this equals the
			// weapon's base upgrade time; for 100 seconds, ceil(1.2) = 2 coins, and upgradeIndex 2
			// from initial 0 gives 2 × 3 = 6 coins.
			float seconds = GetUpgradeTime(param._InitialUpgrade, type);
			int index = upgradeIndex - param._InitialUpgrade + 1;

			return new Money(0, Mathf.CeilToInt(seconds * 0.012f)) * index;
		}
		public float GetUpgradeTime(int upgradeIndex, ParamType type)
		{
			if (!valid)
				return 0;

			Weapon.Param param = GetParam(type);	
			if (param == null)
				return 0;
			if (upgradeIndex < 0 || upgradeIndex >= param._UpgradeCount)
				return 0;

			int index = upgradeIndex - param._InitialUpgrade + 1;
			// Time grows linearly with the same multiplier used for cost.
			return (weapon._UpgradeTime * index);
		}
		private void invalidate()
		{
			m_valid = false;
			m_prefabUID = UID.EMPTY;
			for (int i = 0; i < m_currentUpgrades.Length; i++)
				m_currentUpgrades[i] = 0;
		}
		/// <summary>
		/// Lets a state be used directly in conditions; null and invalid states both count as
		/// false.
		/// </summary>
		public static implicit operator bool(WeaponState ws)
		{
			return ws != null && ws.valid;
		}
		public override bool Equals(System.Object obj)
		{
			if (obj == null)
				return false;
			WeaponState o = obj as WeaponState;
			if (o == null)
				return false;
			// Equality is reference identity, so two states with the same UID and levels differ;
			// the inherited hash code agrees with that.
			return (object)this == (object)o;
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
