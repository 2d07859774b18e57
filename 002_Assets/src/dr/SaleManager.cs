/*
 * Registers price discounts for special-offer shop items and tracks whether the current discount
 * set has been seen. SetItemPrice checks a discount against the item's current price, applies the
 * new price, loads the matching banners and stores the result by item ID; GetMaxDiscountItemMM and
 * GetDiscountItems read that table. The viewed flag compares the version from SetIapsVersion with
 * the last viewed version, which Init loads from and SetDiscountsViewed writes to the 'sale'
 * preferences.
 */
using UnityEngine;

using System.Collections.Generic;
using dri;
using dr;

namespace dr
{
    public static class SaleManager
    {
        public class Sale
        {
            public int discount = 0;

            public int oldPriceInUSDCents = 0;
            public int newPriceInUSDCents = 0;

            public bool showInMM = false;

            public DRStyle_Image discountBanner = null;
            public DRStyle_Image discountBannerMini = null;

            public SpecialOfferShopItem offer = null;
        }

        private static Dictionary<string, Sale> m_discounts = new Dictionary<string, Sale>();

        /// <summary>
        /// Both versions start at -1, so discounts count as viewed until a version different from
        /// the stored one is set.
        /// </summary>
        private static int m_discountVersion = -1;
        private static int m_viewedDiscsountVersion = -1;

        public static bool isDiscountsViewed
        {
            get { return m_discountVersion == m_viewedDiscsountVersion; }
        }

        public static void Init()
        {
            PlayerPreferences.Prefs prefs = App.prefs.GetPrefs("sale");
            if (prefs.HasKey("viewedDiscountVersion"))
            {
                m_viewedDiscsountVersion = prefs.GetInt("viewedDiscountVersion");
            }
        }

        /// <summary>
        /// Picks the largest discount among menu-shown sales whose product is not already bought.
        /// Ties keep the first one seen, and null is returned when none qualify.
        /// </summary>
        public static Sale GetMaxDiscountItemMM()
        {
            Sale maxSale = null;
            foreach (KeyValuePair<string, Sale> item in m_discounts)
            {
                Sale sale = item.Value;
                if (!sale.showInMM) continue;
                if (App.account.IsNonConsumableBought(sale.offer.productID)) continue;
                if (maxSale == null || maxSale.discount < sale.discount)
                {
                    maxSale = item.Value;
                }
            }

            return maxSale;
        }

        public static Dictionary<string, Sale> GetDiscountItems()
        {
            // Copy of the table; the Sale objects inside are shared.
            return new Dictionary<string, SaleManager.Sale>(m_discounts);
        }

        public static void SetIapsVersion(int version)
        {
            m_discountVersion = version;
        }

        public static void SetDiscountsViewed()
        {
            m_viewedDiscsountVersion = m_discountVersion;
            PlayerPreferences.Prefs prefs = App.prefs.GetPrefs("sale");
            prefs.SetInt(m_viewedDiscsountVersion, "viewedDiscountVersion");
        }

        /// <summary>
        /// Rejects new prices under 99 cents and non-positive discounts. The new price is applied
        /// to the item before the remaining checks, so it sticks even when no sale is recorded, and
        /// a repeat call with the same price sees no cut and keeps the earlier sale. The stated
        /// discount must match the real cut within 5 points: 499 to 249 cents is a 50.1% cut, so 50
        /// passes and 70 fails.
        /// </summary>
        public static void SetItemPrice(string id, int discount, int newPriceInUSDCents, bool showInMM)
        {
            if (newPriceInUSDCents < 99) return;
            if (discount <= 0) return;

            ShopItemBase shopItem = App.globalParams.GetShopItemByID(id);
            if (!shopItem) return;
            SpecialOfferShopItem offerItem = shopItem.GetComponent<SpecialOfferShopItem>();
            if (!offerItem) return;
            if (App.account.IsNonConsumableBought(offerItem.productID)) return;
            int oldPrice = offerItem.inApp_priceInUSDCents;
            offerItem.SetProductPriceInUSDCents(newPriceInUSDCents);
            if (newPriceInUSDCents >= oldPrice) return;

            float diff = Mathf.Abs((oldPrice - newPriceInUSDCents) * 100.0f / oldPrice - discount);
            if (diff > 5.0f) return;

            // Both banner images must exist under names built from the discount, or no sale is
            // stored; a later valid call for the same ID replaces the entry.
            string name = "UI/banner_discount_" + discount;
            DRStyle_Image banner = Resources.Load<DRStyle_Image>(name);
            if (!banner) return;

            name += "_mini";
            DRStyle_Image bannerMini = Resources.Load<DRStyle_Image>(name);
            if (!bannerMini) return;

            offerItem.SetOfferDiscountBanner(banner);
            offerItem.SetOfferShopDiscountBanner(bannerMini);

            Sale sale = new Sale();
            sale.discount = discount;
            sale.oldPriceInUSDCents = oldPrice;
            sale.newPriceInUSDCents = newPriceInUSDCents;
            sale.showInMM = showInMM;

            sale.discountBanner = banner;
            sale.discountBannerMini = bannerMini;

            sale.offer = offerItem;

            m_discounts[id] = sale;
        }
    }
}
