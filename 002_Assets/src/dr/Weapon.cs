using UnityEngine;

namespace dr
{
	/// <summary>
	/// Weapon (data side): its upgradeable params, upgrade cost and time, and the ammo it needs.
	/// The visual side is the global Weapon component (Resources "Weapons/<_WeaponID>").
	/// </summary>
	public class Weapon : PrefabUID
	{
		public enum WeaponType
		{
			Stub,
			Pistol,
			Revolver,
			Shotgun,
		}

		[System.Serializable]
		public class Param
		{
			public int _InitialUpgrade;
			public int _UpgradeCount;
		}

		public string _WeaponID;
		public WeaponType _Type;

		public Param _Damage;
		public Param _Accuracy;
		public Param _Range;
		public Param _Clip;

		public Money.Inspector _UpgradeCost;
		public int _UpgradeTime;

		public Ammo _Ammo;

		//--------------------------------------------------------------------------------
		//valid: a weapon with an id (its visual side is "Weapons/<_WeaponID>")
		//--------------------------------------------------------------------------------
		public bool valid { get { return !string.IsNullOrEmpty(_WeaponID); } }

		//--------------------------------------------------------------------------------
		//needAmmo: the weapon shoots the ammo bought in the shop
		//--------------------------------------------------------------------------------
		public bool needAmmo { get { return _Ammo; } }

		//--------------------------------------------------------------------------------
		//upgradeCost: cost of one upgrade step
		//--------------------------------------------------------------------------------
		public Money upgradeCost { get { return new Money(_UpgradeCost); } }
	}
}
