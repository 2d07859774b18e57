/*
 * Base shop item whose virtual members return neutral defaults: false, empty strings, zero Money,
 * no items and null icons. Subclasses override the members they support. consumable is not virtual
 * and always negates nonConsumable, so it follows any override. The inApp_ members serve
 * store-backed products.
 */
using UnityEngine;
using dr.ui;

namespace dr
{
public class ShopItemBase : MonoBehaviour
{
	public virtual bool valid { get { return false; } }
	
	public virtual string productID { get { return string.Empty; } }
	
	public virtual bool nonConsumable { get { return false; } }
	public bool consumable { get { return !nonConsumable; } }
	public virtual bool hidden { get { return false; } }
	public virtual bool nonPaidOnly { get { return false; } }
	
	public virtual bool inApp { get { return false; } }
	public virtual bool inApp_valid { get { return false; } }
	public virtual string inApp_productID { get { return string.Empty; } }
	public virtual string inApp_price { get { return string.Empty; } }
	public virtual int inApp_priceInUSDCents { get { return 0; } }
	public virtual double inApp_productPrice { get { return 0.0; } }
	public virtual string inApp_productCurrency { get { return string.Empty; } }
	
	public virtual Money price { get { return new Money(0, 0); } }
	public virtual Money money { get { return new Money(0, 0); } }
	public virtual int itemCount { get { return 0; } }

	/// <summary>
	/// index defaults to 0, so GetItemUID() asks for the first item.
	/// </summary>
	public virtual UID GetItemUID(int index = 0) {
		return null;
	}
	
	public virtual int GetItemAmount(int index) {
		return 0;
	}
	
	public virtual string title { get { return string.Empty; } }
	public virtual string description { get { return string.Empty; } }
	public virtual string description2 { get { return string.Empty; } }
	
	public virtual Style_Image shopIcon { get { return null; } }
	public virtual Style_Image shopBanner { get { return null; } }
	public virtual Style_Image shopAbilityIcon { get { return null; } }
}
}
