/*
 * Base for a store back end. It holds the queue of updated transactions that InAppProcessor reads,
 * the product IDs currently being bought, and the timing of the product-list request. Subclasses
 * override the virtual members; at this level, purchases are unavailable, BuyProduct returns false
 * and FinishTransaction does nothing. The buy-in-progress flag is static, so every instance shares
 * it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace dr
{
	public class InAppPurchase
	{
		public class Transaction
		{
			/// <summary>
			/// InAppProcessor handles Complete, Restored, Failed and the two ValidationFailed
			/// states; the other states get no case there and stay queued.
			/// </summary>
			public enum State
			{
				None,
				Processing,
				Complete,
				Restored,
				Failed,
				Complete_WaitValidation = 10010,
				Complete_ValidationFailed = 10011,
				Restored_WaitValidation = 10020,
				Restored_ValidationFailed = 10021,
			}
			
			public State state = State.None;
			public string transactionID = "none";
			public string orderID = string.Empty;
			public string productID = "none";
			public int quantity = 1;
			/// <summary>
			/// InAppProcessor reads 2 as a user cancel.
			/// </summary>
			public int errorCode = 0;
			public string errorDescriptionLocalized = null;
			public string receiptB64 = null;
		}
		
		protected bool m_productsRequested = false;
		protected bool m_hasProductList = false;
		protected float m_productRequestTime = 0;
		
		protected bool m_initialized = false;
		
		/// <summary>
		/// Static and set only by subclasses, so one in-flight purchase blocks BuyProduct across
		/// instances.
		/// </summary>
		protected static bool m_onBuyProduct = false;
		public static bool onBuyProduct { get { return m_onBuyProduct; } }
		
		protected List<Transaction> m_updatedTransactions = new List<Transaction>();
		protected List<string> m_buyingProducts = new List<string>();
		
		public virtual bool isInAppPurchaseAvailable { get { return false; } }
		public bool hasProductList { get { return m_hasProductList; } }
		public bool onWaitForProductList { get { return m_productsRequested; } }
		/// <summary>
		/// Elapsed real time since the request while a request is pending or a list is held,
		/// otherwise 0; for example, requested at 10.0 and read at 12.5 gives 2.5.
		/// </summary>
		public float timeSinceProductRequest {
			get {
				if (m_productsRequested || m_hasProductList)
					return dri.App.realTime - m_productRequestTime;
				else
					return 0.0f;
			}
		}
		
		public bool onBuyingProducts { get { return m_buyingProducts.Count != 0; } }
		/// <summary>
		/// Returns a copy, so callers may finish or remove transactions while iterating it.
		/// </summary>
		public Transaction[] updatedTransactions { get { return m_updatedTransactions.ToArray(); } }
		
		public virtual void ResetProducts()
		{
		}
		
		public virtual void RequestProducts()
		{
		}
		
		public virtual bool BuyProduct(string productID)
		{
			return false;
		}

		public virtual void FinishTransaction(string transactionID)
		{
		}

		/// <summary>
		/// Ignored before initialization and for null or unqueued transactions.
		/// </summary>
		public virtual void RemoveTransaction(Transaction t)
		{
			if (!m_initialized)
				return;
			
			if (t == null || !m_updatedTransactions.Contains(t))
				return;
			
			m_updatedTransactions.Remove(t);
		}
		
		protected Transaction GetTransaction(string transactionID)
		{
			foreach (Transaction t in m_updatedTransactions) {
				if (t.transactionID == transactionID)
					return t;
			}
			
			return null;
		}
		
		/// <summary>
		/// Only items that are both in-app and InAppProduct are marked invalid; other items are
		/// left as they are.
		/// </summary>
		protected void SetAllProductsInvalid()
		{
			foreach (ShopItemBase item in dri.App.globalParams._ShopItems) {
				if (!item || !item.inApp) continue;
				
				InAppProduct product = item as InAppProduct;
				if (product) {
					product.SetInvalid();
				}
			}
		}
		
		/// <summary>
		/// Resolves the ID through GetProductByID, then GetShopItemByID, to use the item's own
		/// productID; unknown IDs are used as given. The result joins "gp_", the ID, the UTC year,
		/// month, day, hour, minute and second, and the tick count with underscores, with fields
		/// not zero-padded.
		/// </summary>
		protected string GenerateOrderID(string productID)
		{
			ShopItemBase temp = dri.App.globalParams.GetProductByID(productID);
			if (!temp) {
				temp = dri.App.globalParams.GetShopItemByID(productID);
			}
			if (temp) {
				productID = temp.productID;
			}
			
			string orderID = "gp_";
			orderID += productID;
			orderID += "_";
			DateTime now = dri.App.timeUTC;
			orderID += string.Concat(now.Year, "_", now.Month, "_", now.Day, "_", now.Hour, "_", now.Minute, "_", now.Second);
			orderID += "_";
			orderID += now.Ticks;
			
			return orderID;
		}
	}
}
