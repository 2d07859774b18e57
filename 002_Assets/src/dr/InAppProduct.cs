/*
 * Shop item sold through the app store. Its store ID is IAP_PREFIX plus _ProductID. Until one of
 * the SetValid overloads stores localized price, title and description, inApp_valid is false and
 * those strings are empty. SetInvalid clears only the flag. price is overridden to zero Money, so
 * the game-currency price inherited from ShopItem is not reported.
 */
using UnityEngine;
using dr;

namespace dr
{
public class InAppProduct : ShopItem
{
	/// <summary>
	/// Strips the prefix only when present, so "com.zenmetor.deadroute.x" becomes "x" and other IDs
	/// come back unchanged.
	/// </summary>
	public static string RemoveIAPPrefix(string productID)
	{
		return productID.StartsWith(IAP_PREFIX) ? productID.Substring(IAP_PREFIX.Length) : productID;
	}
	
	public const string IAP_PREFIX = "com.zenmetor.deadroute.";

	public int _ProductPriceInUSDCents = 0;

	string m_priceLocalized = string.Empty;
	string m_titleLocalized = string.Empty;
	string m_descriptionLocalized = string.Empty;
	string m_descriptionLocalized2 = string.Empty;
	string m_productPriceCurrency = "USD";
	bool m_valid = false;
	double m_productPrice = 0;
	int m_productPriceInUSDCents = 0;

	/// <summary>
	/// For a MonoBehaviour, Unity assigns serialized fields after construction, so at this point
	/// _ProductPriceInUSDCents may still hold 0; Init is internal so it can be called again later.
	/// </summary>
	public InAppProduct()
	{
		Init();
	}

	internal void Init() {
		// Converts cents to a unit price, for example 199 cents gives 1.99.
		m_productPrice = _ProductPriceInUSDCents / 100.0;
		m_productPriceInUSDCents = _ProductPriceInUSDCents;
	}
	
	public override bool inApp { get { return true; } }
	public override bool inApp_valid { get { return m_valid; } }

	public override string inApp_productID { get { return GetProductID(_ProductID); } }
	public override string inApp_price { get { return m_priceLocalized; } }
	public override int inApp_priceInUSDCents { get { return m_productPriceInUSDCents; } }
	
	public override double inApp_productPrice { get { return m_productPrice; } }
	public override string inApp_productCurrency { get { return m_productPriceCurrency; } }
	
	public override Money price { get {	return new Money(0, 0); } }
	public override string title { get { return m_titleLocalized; } }
	public override string description { get { return m_descriptionLocalized; } }
	public override string description2 { get {	return m_descriptionLocalized2;	} }

	/// <summary>
	/// Updates only the cents figure; m_productPrice keeps the value set by Init or SetValid.
	/// </summary>
	public void SetProductPriceInUSDCents(int cents) {
		m_productPriceInUSDCents = cents;
	}

	/// <summary>
	/// Formats the price with two decimals in the current culture and appends the currency with no
	/// space, so 1.5 and "USD" give "1.50USD".
	/// </summary>
	public void SetValid(double priceLocalized, string currencyLocalized, string titleLocalized, string descriptionLocalized) {
		m_priceLocalized = (priceLocalized).ToString("F2") + currencyLocalized;
		m_productPrice = priceLocalized;
		m_productPriceCurrency = currencyLocalized;
		m_titleLocalized = titleLocalized;
		m_descriptionLocalized = descriptionLocalized;
		m_descriptionLocalized2 = string.Empty;

		PrepareDescription(descriptionLocalized);
		
		m_valid = true;
	}

	/// <summary>
	/// Takes an already formatted price string and stores the numeric price and currency
	/// separately.
	/// </summary>
	public void SetValid(string priceLocalized, string titleLocalized, string descriptionLocalized, double productPrice, string productCurrency) {
		m_priceLocalized = GetFixedPrice(priceLocalized);
		m_titleLocalized = titleLocalized;
		m_descriptionLocalized = descriptionLocalized;
		m_descriptionLocalized2 = string.Empty;
		m_productPrice = productPrice;
		m_productPriceCurrency = productCurrency;

		PrepareDescription(descriptionLocalized);

		m_valid = true;
	}

	/// <summary>
	/// Leaves m_productPrice and m_productPriceCurrency at their previous values.
	/// </summary>
	public void SetValid(string priceLocalized, string titleLocalized, string descriptionLocalized) {
		m_priceLocalized = GetFixedPrice(priceLocalized);
		m_titleLocalized = titleLocalized;
		m_descriptionLocalized = descriptionLocalized;
		m_descriptionLocalized2 = string.Empty;
		
		PrepareDescription(descriptionLocalized);
		
		m_valid = true;
	}

	public void SetInvalid() {
		m_valid = false;
	}
	
	/// <summary>
	/// Splits at the third space. "Get more gold now please" keeps "Get more gold" in description
	/// and puts "now please" in description2. With fewer than three spaces both fields stay as the
	/// caller set them, and a trailing third space leaves description2 empty.
	/// </summary>
	void PrepareDescription(string description) {
		int spaceCounter = 0;
		
		for(int i=0; i<description.Length; ++i) {
			if(description[i] != ' ') continue;
			
			spaceCounter++;
			
			if(spaceCounter < 3) continue;
			
			m_descriptionLocalized = description.Substring(0, i);
			if((i+1) < description.Length) m_descriptionLocalized2 = description.Substring(i + 1, description.Length - i - 1);
			break;
		}
	}

	string GetFixedPrice(string price) {
		return price;
	}
	
	string GetProductID(string id) {
		return IAP_PREFIX + id;
	}
}
}
