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
		
		public static ItemType GetType(UID uid)
		{
			if (!uid)
				return ItemType.None;
			
			if (dri.App.globalParams.GetSuitByUID(uid))
				return ItemType.Suit;
			
			if (dri.App.globalParams.GetLocationByUID(uid))
				return ItemType.Location;

			if (dri.App.globalParams.GetWeaponByUID(uid))
				return ItemType.Weapon;

			if (dri.App.globalParams.GetWeaponUpgradeByUID(uid))
				return ItemType.WeaponUpgrade;

			if (dri.App.globalParams.GetSpecialItemByUID(uid))
				return ItemType.SpecialItem;

			if (dri.App.globalParams.GetAmmoByUID(uid))
				return ItemType.Ammo;

			if (dri.App.globalParams.GetGrenadeByUID(uid))
				return ItemType.Grenade;

			Medic med = dri.App.globalParams.GetMedicByUID(uid);
			if (med)
				return (med._Type == Medic.Type.Kit) ? ItemType.Medkit : ItemType.Adrenaline;

			if (dri.App.globalParams.GetBatteryByUID(uid))
				return ItemType.Battery;

			if (dri.App.globalParams.GetBackpackByUID(uid))
				return ItemType.Backpack;

			if (dri.App.globalParams.GetFunItemByUID(uid))
				return ItemType.FunItem;

			return ItemType.None;
		}
		
		public static ItemType GetType(ShopItemBase item)
		{
			if (!IsSingleItem(item))
				return ItemType.Multi;
			return GetType(item.GetItemUID(0));
		}
		
		public static bool IsSingleItem(ShopItemBase item)
		{
			return item && item.itemCount == 1 && item.money.cash == 0 && item.money.coins == 0;
		}

		public static Suit GetSuit(UID uid)
		{
			return dri.App.globalParams.GetSuitByUID(uid);
		}

		public static Location GetLocation(UID uid)
		{
			return dri.App.globalParams.GetLocationByUID(uid);
		}

		public static ShopItemBase GetItem(UID uid)
		{
			return dri.App.globalParams.GetShopItemByUID(uid);
		}

		public static ShopItemBase GetProduct(string id)
		{
			return dri.App.globalParams.GetProductByID(id);
		}

		public static bool IsNonConsumable(UID uid)
		{
			if (!uid)
				return false;

			ShopHelpers.ItemType type = ShopHelpers.GetType(uid);
			return (type == ShopHelpers.ItemType.Weapon || type == ShopHelpers.ItemType.Suit || type == ShopHelpers.ItemType.Location
				|| type == ShopHelpers.ItemType.FunItem || type == ShopHelpers.ItemType.WeaponUpgrade || type == ShopHelpers.ItemType.SpecialItem);
		}
	}
}
