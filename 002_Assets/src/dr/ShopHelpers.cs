/*
 * Static helpers over DR_APP.globalParams. GetType classifies a UID by probing each category
 * lookup in a fixed order, and a second overload classifies a shop item as a single item or Multi.
 * The remaining methods forward typed lookups. IsNonConsumable derives permanence from the
 * classified type, not from a shop item's own flag.
 */
using dr;

namespace dr
{
public class ShopHelpers
{
	public enum ItemType {
		None = 0,
	
		Suit = 1,
		Location = 2,
		Weapon = 3,
		Ammo = 4,
		Grenade = 5,
		Medkit = 6,
		Adrenaline = 7,
		Battery = 8,
		Backpack = 9,
		FunItem = 10,
		WeaponUpgrade = 11,
		SpecialItem = 12,

		Multi = 13
	}
	
	public ShopHelpers() {
		
	}

	/// <summary>
	/// The first matching lookup wins, so a UID found in several categories gets the earliest.
	/// Medics split on _Type: Kit maps to Medkit and any other type to Adrenaline.
	/// </summary>
	public static ItemType GetType(UID uid) {
		if(!uid) return ItemType.None;
		if(DR_APP.globalParams.GetSuitByUID(uid)) return ItemType.Suit;
		if(DR_APP.globalParams.GetLocationByUID(uid)) return ItemType.Location;
		if(DR_APP.globalParams.GetWeaponByUID(uid)) return ItemType.Weapon;
		if(DR_APP.globalParams.GetWeaponUpgradeByUID(uid)) return ItemType.WeaponUpgrade;
		if(DR_APP.globalParams.GetSpecialItemByUID(uid)) return ItemType.SpecialItem;
		if(DR_APP.globalParams.GetAmmoByUID(uid)) return ItemType.Ammo;
		if(DR_APP.globalParams.GetGrenadeByUID(uid)) return ItemType.Grenade;
		var medic = DR_APP.globalParams.GetMedicByUID(uid);
		if(medic) return medic._Type == Medic.Type.Kit ? ItemType.Medkit : ItemType.Adrenaline;
		if(DR_APP.globalParams.GetBatteryByUID(uid)) return ItemType.Battery;
		if(DR_APP.globalParams.GetBackpackByUID(uid)) return ItemType.Backpack;
		if(DR_APP.globalParams.GetFunItemByUID(uid)) return ItemType.FunItem;
		return ItemType.None;
	}

	public static ItemType GetType(ShopItemBase item) {
		// Null items, bundles and items that also grant currency count as Multi; otherwise the
		// type is that of the first item.
		if(!IsSingleItem(item)) return ItemType.Multi;
		return GetType(item.GetItemUID(0));
	}

	public static bool IsSingleItem(ShopItemBase item) {
		// An item with itemCount 1 and zero cash and coins is single; the same item also granting
		// 100 coins is not.
		return item && item.itemCount == 1 && item.money.cash == 0 && item.money.coins == 0;
	}

	public static Weapon GetWeapon(UID uid) {
		return DR_APP.globalParams.GetWeaponByUID(uid);
	}
	
	public static Suit GetSuit(UID uid) {
		return DR_APP.globalParams.GetSuitByUID(uid);
	}

	public static Grenade GetGrenade(UID uid) {
		return DR_APP.globalParams.GetGrenadeByUID(uid);
	}
	
	public static Medic GetMedic(UID uid) {
		return DR_APP.globalParams.GetMedicByUID(uid);
	}
	
	public static Location GetLocation(UID uid) {
		return DR_APP.globalParams.GetLocationByUID(uid);
	}
	
	public static Battery GetBattery(UID uid) {
		return DR_APP.globalParams.GetBatteryByUID(uid);
	}

	public static ShopItemBase GetItem(UID uid) {
		return DR_APP.globalParams.GetShopItemByUID(uid);
	}

	public static ShopItemBase GetProduct(string id) {
		return DR_APP.globalParams.GetProductByID(id);
	}

	/// <summary>
	/// Weapons, suits, locations, fun items, weapon upgrades and special items count as
	/// non-consumable; ammo, grenades, medics, batteries, backpacks and unknown UIDs do not.
	/// </summary>
	public static bool IsNonConsumable(UID uid) {
		if(!uid) return false;
		var type = GetType(uid);
		return type == ItemType.Weapon || type == ItemType.Suit || type == ItemType.Location || type == ItemType.FunItem || type == ItemType.WeaponUpgrade || type == ItemType.SpecialItem;
	}
}
}
