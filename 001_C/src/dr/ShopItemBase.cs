/*
 * Defaults for a shop entry. Every member is virtual and returns false, zero, null or a fixed
 * table string, so a plain instance reports itself invalid and not in-app, with zero price and
 * money and no items. Subclasses override what they provide.
 */
using UnityEngine;

namespace dr
{
public class ShopItemBase : MonoBehaviour {
	
	public virtual bool valid
	{
		get {return false;}
	}

	public virtual string productID		{ get {return StringTable.GetString78();} }
	public virtual bool nonConsumable	{ get {return false;} }
	public virtual bool hidden 			{ get {return false;} }
	public virtual bool nonPaidOnly 	{ get {return false;} }
	
	/// <summary>
	/// The in-app members all default to off, zero or a table string; ShopItem leaves them at these
	/// defaults.
	/// </summary>
	public virtual bool inApp							{ get { return false; } }
	public virtual bool inApp_valid						{ get {return false;} }
	public virtual string inApp_productID 				{ get { return StringTable.GetString78(); } }
	public virtual string inApp_price					{ get { return StringTable.GetString78(); } }
	public virtual int inApp_priceInUSDCents			{ get {return 0;} }
	public virtual double inApp_productPrice			{ get { return 0.0; } }
	public virtual string inApp_productCurrency		{ get { return StringTable.GetString78(); } }

	public virtual Money price { get {return new Money(0, 0);} }
	public virtual Money money { get {return new Money(0, 0);} }

	public virtual int itemCount							{ get {return 0;} }
	/// <summary>
	/// Base items report zero items, so any index gives null and an amount of 0.
	/// </summary>
	public virtual UID GetItemUID (int index)				{ return null; }
	public virtual int GetItemAmount (int index)			{ return 0; }
	
	public virtual string 			title 					{ get {return StringTable.GetString78(); } }
	public virtual string 			description				{ get {return StringTable.GetString78(); } }
	public virtual string 			description2			{ get {return StringTable.GetString78(); } }
	public virtual ui.Style_Image 	shopIcon				{ get {return null; } }
	public virtual ui.Style_Image 	shopBanner				{ get {return null; } }
	public virtual ui.Style_Image 	shopAbilityIcon			{ get { return null; } }

};

}
