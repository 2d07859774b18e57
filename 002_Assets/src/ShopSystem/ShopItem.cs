/*
 * Shop entry configured in the inspector, exposing its serialized fields through the ShopItemBase
 * overrides. Each read of price or money builds a fresh Money from the inspector values. Item
 * lookups are bounds-checked, and valid is always true for this type.
 */
using System;
using UnityEngine;

public class ShopItem : ShopItemBase
{
	/// <summary>
	/// One bundled grant: a prefab reference and how many of it the purchase gives.
	/// </summary>
	[Serializable]
	public class Item {
		public PrefabUID _Item;
		public int _Amount;
	}
	
	public string _ProductID;
	public bool _NonConsumable;
	public bool _Hidden;
	public bool _NonPaidOnly;
	public Item[] _Items;
	public Money.Inspector _Money;
	public Money.Inspector _Price;
	public dr.ui.Style_Image _ShopIcon;
	public dr.ui.Style_Image _ShopBanner;
	public dr.ui.Style_Image _AbilityIcon;

	public string _Name;
	public string _Description1;
	public string _Description2;
	
	public override bool valid { get { return true; } }

	public override string productID { get { return _ProductID; } }

	public override bool nonConsumable { get { return _NonConsumable; } }
	public override bool hidden { get { return _Hidden; } }
	public override bool nonPaidOnly { get { return _NonPaidOnly; } }
	
	public override Money price { get { return new Money(_Price); } }
	public override Money money { get {	return new Money(_Money); }	}
	public override int itemCount { get { return _Items != null ? _Items.Length : 0; } }
	
	/// <summary>
	/// Returns null for a missing array, an out-of-range index or an entry with no prefab assigned.
	/// </summary>
	public override UID GetItemUID(int index) {
		if(_Items == null || index < 0 || _Items.Length <= index) return null;
		var item = _Items[index];
		return item._Item ? item._Item.prefabUID : null;
	}
	
	public override int GetItemAmount(int index) {
		if(_Items == null || index < 0 || _Items.Length <= index) return 0;
		var item = _Items[index];
		// Entries without a prefab or with a non-positive amount report 0, so callers see them as
		// granting nothing.
		return item._Item && item._Amount > 0 ? item._Amount : 0;
	}
	
	public override string title { get {	return _Name; } }
	public override string description { get { return _Description1; } }
	public override string description2 { get {	return _Description2;	} }
	
	public override dr.ui.Style_Image shopIcon { get { return _ShopIcon; } }
	public override dr.ui.Style_Image shopBanner { get { return _ShopBanner; } }
	public override dr.ui.Style_Image shopAbilityIcon { get { return _AbilityIcon; } }
}
