using UnityEngine;

namespace dr
{
	/// <summary>
	/// A weapon upgrade prefab; each weapon upgrade has a type that shows in the weapon upgrade screen.
	/// </summary>
	public class WeaponUpgrade : PrefabUID
	{
		/// <summary>
		/// Unity saves this enum by its number, so only append new types.
		/// </summary>
		public enum Type { LaserSight }
		public Type _Type;

		public string _WeaponUpgadeID;
	}
}
