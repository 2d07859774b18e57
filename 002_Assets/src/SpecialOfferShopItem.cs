using UnityEngine;
using dr;

//------------------------------------------------------------------------------------------
// SpecialOfferShopItem: an in-app product offered for a time, with its own pictures;
// a sale (SaleManager) sets its price and the discount banners.
//------------------------------------------------------------------------------------------
public class SpecialOfferShopItem : InAppProduct
{
	public ui.Image.InspectorParams2 _OfferImage;
	public ui.Image.InspectorParams2 _OfferShopBanner;
	public ui.Image.InspectorParams2 _OfferShopImage;
	public ui.InspectorPos _OfferDiscountBannerPos;
	public ui.InspectorPos _OfferShopDiscountBannerPos;

	/// <summary>
	/// Both stay null until a sale sets them. The getters then return null, so callers draw no
	/// banner.
	/// </summary>
	DRStyle_Image m_offerDiscountBanner;
	DRStyle_Image m_offerShopDiscountBanner;

	//--------------------------------------------------------------------------------
	//discount banner on the offer window (null when not on sale)
	//--------------------------------------------------------------------------------
	public ui.Image.InspectorParams2 GetOfferDiscountBanner()
	{
		// This is a Unity object test, so a destroyed banner also counts as none.
		if (!m_offerDiscountBanner) return null;
		return ui.Image.InspectorParams2.Create(m_offerDiscountBanner, _OfferDiscountBannerPos);
	}

	/// <summary>
	/// Passing null removes the banner.
	/// </summary>
	public void SetOfferDiscountBanner(DRStyle_Image banner)
	{
		m_offerDiscountBanner = banner;
	}

	//--------------------------------------------------------------------------------
	//discount banner on the shop item (null when not on sale)
	//--------------------------------------------------------------------------------
	public ui.Image.InspectorParams2 GetOfferShopDiscountBanner()
	{
		if (!m_offerShopDiscountBanner) return null;
		return ui.Image.InspectorParams2.Create(m_offerShopDiscountBanner, _OfferShopDiscountBannerPos);
	}

	/// <summary>
	/// Passing null removes the banner.
	/// </summary>
	public void SetOfferShopDiscountBanner(DRStyle_Image banner)
	{
		m_offerShopDiscountBanner = banner;
	}
}
