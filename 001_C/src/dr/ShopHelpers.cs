/*
 * Maps item UIDs and shop entries to an item category by querying the global parameters, and
 * offers lookups by UID or product ID.
 */
using UnityEngine;
using Game.Track;
namespace dr
{
	public class ShopHelpers
	{
		public enum ItemType
		{
			None,
			Suit,
			Location,
			Weapon,
			Ammo,
			Grenade,
			Medkit,
			Adrenaline,
			Battery,
			Backpack,
			FunItem,
			WeaponUpgrade,
			SpecialItem,
			Multi,
		}
		
		/// <summary>
		/// Checks the catalogues in a fixed order and returns the first match, so a UID present in
		/// two catalogues gets the earlier category; a null or unknown UID yields None.
		/// </summary>
		public static ItemType GetType(UID uid)
		{
			if (!uid)
				return ItemType.None;
			
			if (AppRoot.GlobalParameters().GetSuitByUID(uid))
				return ItemType.Suit;
			
			if (AppRoot.GlobalParameters().GetLocationByUID(uid))
				return ItemType.Location;

			if (AppRoot.GlobalParameters().GetWeaponByUID(uid))
				return ItemType.Weapon;

			if (AppRoot.GlobalParameters().GetWeaponUpgradeByUID(uid))
				return ItemType.WeaponUpgrade;

			if (AppRoot.GlobalParameters().GetSpecialItemByUID(uid))
				return ItemType.SpecialItem;

			if (AppRoot.GlobalParameters().GetAmmoByUID(uid))
				return ItemType.Ammo;

			if (AppRoot.GlobalParameters().GetGrenadeByUID(uid))
				return ItemType.Grenade;

			Medic med = AppRoot.GlobalParameters().GetMedicByUID(uid);
			if (med)
				return (med._Type == MedicType.Medkit) ? ItemType.Medkit : ItemType.Adrenaline;

			if (AppRoot.GlobalParameters().GetBatteryByUID(uid))
				return ItemType.Battery;

			if (AppRoot.GlobalParameters().GetBackpackByUID(uid))
				return ItemType.Backpack;

			if (AppRoot.GlobalParameters().GetFunItemByUID(uid))
				return ItemType.FunItem;

			return ItemType.None;
		}
		
		public static ItemType GetType(ShopItemBase item)
		{
			// Anything but a single plain item, including a null entry, reports Multi.
			if (!IsSingleItem(item))
				return ItemType.Multi;
			return GetType(item.GetItemUID(0));
		}
		
		public static bool IsSingleItem(ShopItemBase item)
		{
			// True only for an existing entry with exactly one item and no cash or coins bundled
			// in.
			return item && item.itemCount == 1 && item.money.cash == 0 && item.money.coins == 0;
		}

		public static Suit GetSuit(UID uid)
		{
			return AppRoot.GlobalParameters().GetSuitByUID(uid);
		}

		public static Location GetLocation(UID uid)
		{
			return AppRoot.GlobalParameters().GetLocationByUID(uid);
		}

		public static ShopItemBase GetItem(UID uid)
		{
			return AppRoot.GlobalParameters().GetShopItemByUID(uid);
		}

		public static ShopItemBase GetProduct(string id)
		{
			return AppRoot.GlobalParameters().GetProductByID(id);
		}

		public static bool IsNonConsumable(UID uid)
		{
			if (!uid)
				return false;

			ShopHelpers.ItemType type = ShopHelpers.GetType(uid);
			// Weapons, suits, locations, fun items, weapon upgrades and special items count as
			// non-consumable; ammo, grenades, medics, batteries and backpacks do not.
			return (type == ShopHelpers.ItemType.Weapon || type == ShopHelpers.ItemType.Suit || type == ShopHelpers.ItemType.Location
				|| type == ShopHelpers.ItemType.FunItem || type == ShopHelpers.ItemType.WeaponUpgrade || type == ShopHelpers.ItemType.SpecialItem);
		}
	}
}
