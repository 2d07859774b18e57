/*
 * Android store back end built on OpenIAB, limited to the Google store. Init loads the persisted
 * purchase records from the "iab" prefs, subscribes to OpenIABEventManager's static events, spawns
 * the event manager from Resources and starts OpenIAB. BuyProduct saves a Pending record with a
 * payload and starts the store flow. The store callbacks match results to records by order ID, or
 * by product and payload, advance each record's state, save the list and push Transactions into
 * the inherited queue for InAppProcessor. Consumables are queued as Complete only after
 * consumption succeeds; non-consumables are queued once their payload decrypts to text starting
 * with the SKU.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using OnePF;

namespace dr
{
	public class InAppPurchase_IAB : InAppPurchase
	{
		#region Purchase
		/// <summary>
		/// Local record of one store purchase. It starts Pending at BuyProduct, gets its order ID
		/// from the first matching callback, moves to Consumming for consumables or Processing, and
		/// becomes Processed in FinishTransaction; Failed and Cancelled come from failure
		/// callbacks.
		/// </summary>
		private class Purchase
		{
			public enum State
			{
				Pending,
				Processing,
				Consumming,
				Processed,
				Failed,
				Cancelled,
			}
			
			private string m_productID;
			private string m_orderID;
			private string m_payload;
			private State m_state;
			
			/// <summary>
			/// The state stays at its default, Pending, the first enum value.
			/// </summary>
			public Purchase(string pid, string oid, string pl)
			{
				m_productID = pid;
				m_orderID = oid;
				m_payload = pl;
			}
			
			public Purchase(string pid, string oid, string pl, State state)
			{
				m_productID = pid;
				m_orderID = oid;
				m_payload = pl;
				m_state = state;
			}
			
			public string productID { get { return m_productID; } }
			public string orderID { get { return m_orderID; } }
			public string payload { get { return m_payload; } }
			public State state { get { return m_state; } }
			
			public void SetOrderID(string id)
			{
				m_orderID = id;
			}
			
			public void SetState(State s)
			{
				m_state = s;
			}
			
			public bool IsEqual(Purchase p)
			{
				return (m_productID == p.productID
					&& m_orderID == p.orderID
					&& m_payload == p.payload);
			}
		}
		#endregion
		
		/// <summary>
		/// Values of OnePF.Purchase.PurchaseState that OnPurchase switches on.
		/// </summary>
		private enum GooglePurchaseState : int
		{
			Purchased = 0,
			Canceled = 1,
			Refunded = 2,
		}
		
		public override bool isInAppPurchaseAvailable { get { return m_billingSupported; } }

		/// <summary>
		/// SLT and VCT build m_rij; PP is passed to every Encrypt and Decrypt call.
		/// </summary>
		private const string SLT = "kdE:I30mA>a;@f3~";
		private const string VCT = "]e,aOEm4_5/E,%o*";
		private const string PP = "daEp3_J#<'>ai#(KLa3#|*G:";
		
		private bool m_billingSupported = false;
		private bool m_eventHandlesAdded = false;
		private Rijndael m_rij = null;
		
		/// <summary>
		/// Every purchase started or recovered; nothing here removes entries, so Save rewrites the
		/// full list each time.
		/// </summary>
		private List<Purchase> m_purchases = new List<Purchase>();
		
		private PlayerPreferences.Prefs m_prefs;
		
		public InAppPurchase_IAB()
		{
		}
		
		/// <summary>
		/// Repeat calls are ignored. The prefs section must be set before Load, and the handlers
		/// are added before OpenIAB.init so that callbacks raised after init reach this object.
		/// </summary>
		public void Init(string storeKey)
		{
			if (m_initialized)
				return;
			
			m_prefs = dri.App.prefs.GetPrefs("iab");
			// Products stay invalid until a successful inventory query marks them valid.
			SetAllProductsInvalid();
			Load();
			
			AddEventHandles();
			OpenIABEventManager eventManager
				= Resources.Load<OpenIABEventManager>("core/OpenIABEventManager");
			if (eventManager != null) {
				var emInstance = UnityEngine.Object.Instantiate(eventManager) as OpenIABEventManager;
				if (emInstance != null) {
					emInstance.name = "OpenIABEventManager";
				}
			}
			
			m_rij = new Rijndael(SLT, VCT);
			
			OpenIAB.enableDebugLogging(true, "driab");
			
			Options options = new Options();
			// Both timeouts are waitProductListTime times 3000; for example, 10 gives 30000 ms.
			options.checkInventoryTimeoutMs = (int)(Constants.waitProductListTime * 3000f);
			options.discoveryTimeoutMs = (int)(Constants.waitProductListTime * 3000f);
			options.storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;
			options.availableStoreNames = new[] { OpenIAB_Android.STORE_GOOGLE };
			options.prefferedStoreNames = options.availableStoreNames;
			options.storeKeys.Add(OpenIAB_Android.STORE_GOOGLE, GetKey(storeKey));
			// The inventory is queried by RequestProducts once billing support is reported.
			options.checkInventory = false;

			OpenIAB.init(options);
			
			m_initialized = true;
		}
		
		/// <summary>
		/// Unhooks the static events so that they stop calling into this instance, then unbinds the
		/// service.
		/// </summary>
		public void OnApplicationQuit()
		{
			RemoveEventHandles();
			OpenIAB.unbindService();
		}
		
		public override void ResetProducts()
		{
			SetAllProductsInvalid();
		}
		
		/// <summary>
		/// Does nothing until billing support is reported. It collects inApp_productID for every
		/// in-app item, clears hasProductList and stamps the request time used by
		/// timeSinceProductRequest.
		/// </summary>
		public override void RequestProducts()
		{
			if (!m_initialized || !m_billingSupported)
				return;
			
			List<string> ids = new List<string>(dri.App.globalParams._ShopItems.Length);
			foreach (ShopItemBase item in dri.App.globalParams._ShopItems) {
				if (!item || !item.inApp) continue;
				ids.Add(item.inApp_productID);
			}

			m_hasProductList = false;
			m_productRequestTime = dri.App.realTime;
			
			OpenIAB.queryInventory(ids.ToArray());
		}
		
		/// <summary>
		/// Refuses an empty ID, a call before Init, an unknown or invalid item, or any buy already
		/// in flight. Consumables get a 32-char random payload; non-consumables get an encrypted
		/// payload carrying the product ID, so restored purchases can be checked with GetPayload.
		/// The Pending record is saved before the store call.
		/// </summary>
		public override bool BuyProduct(string productID)
		{
			if (productID.Length == 0)
				return false;
			
			if (!m_initialized || InAppPurchase.onBuyProduct)
				return false;

			ShopItemBase item = dri.App.globalParams.GetProductByID(productID);
			if (!item) {
				dri.App.Error("product with id " + productID + " is not exists");
				return false;
			}
			
			if (!item.valid || !item.inApp_valid)
				return false;
			
			m_buyingProducts.Add(productID);
			
			string payload = string.Empty;
			if (!item.nonConsumable) {
				payload = Rand.RandomString(32);
			} else {
				payload = GenPayload(item);
			}
			
			Purchase purchase = new Purchase(productID, string.Empty, payload);
			m_purchases.Add(purchase);
			Save();
			
			InAppPurchase.m_onBuyProduct = true;
			OpenIAB.purchaseProduct(productID, purchase.payload);
			
			return true;
		}
		
		/// <summary>
		/// Logs an error and returns if the ID is not queued. transactionID holds the store order
		/// ID, so the record is looked up by order ID and moved to Processed; a state other than
		/// Processing is logged but still overwritten.
		/// </summary>
		public override void FinishTransaction(string transactionID)
		{
			if (!m_initialized)
				return;
			
			int index = -1;
			for (int i = 0; i < m_updatedTransactions.Count; ++i) {
				if (m_updatedTransactions[i].transactionID != transactionID)
					continue;
				
				index = i;
				break;
			}
			
			if (index == -1) {
				dri.App.Error("transaction with id " + transactionID + " is not exists");
				return;
			}

			Purchase p = FindPurchase(transactionID);
			if (p != null) {
				if (p.state != Purchase.State.Processing)
					dri.App.Error("invalid purchase state " + (int)p.state);
				
				p.SetState(Purchase.State.Processed);
				Save();
			}
			m_updatedTransactions.RemoveAt(index);
		}
		
		#region events
		/// <summary>
		/// Marks billing as supported and immediately queries the inventory, which RequestProducts
		/// skips until this flag is set.
		/// </summary>
		internal void BillingSupportedEvent()
		{
			m_billingSupported = true;
			RequestProducts();
		}
		
		void BillingNotSupportedEvent(string error)
		{
			m_billingSupported = false;
		}
		
		/// <summary>
		/// Each in-app InAppProduct is marked valid with the store price, title and description, or
		/// invalid if the store has no SKU for it; non-"inapp" types are left unchanged. The
		/// per-item catch keeps one bad entry from stopping the rest. Then every owned purchase is
		/// replayed through OnPurchase as restored.
		/// </summary>
		void QueryInventorySucceededEvent(OnePF.Inventory inventory)
		{
			m_hasProductList = true;
			m_productsRequested = false;
			
			foreach (ShopItemBase item in dri.App.globalParams._ShopItems) {
				try {
					if (!item || !item.inApp) continue;
					InAppProduct product = item as InAppProduct;
					if (!product) continue;
					
					SkuDetails sku = inventory.GetSkuDetails(item.inApp_productID);
					if (sku == null) {
						product.SetInvalid();
						continue;
					}
					
					if (sku.Type != "inapp")
						continue;
					
					JsonData json = JsonData.ParseJson(sku.Json);
					if (!json)
						continue;
					
					int micros = 0;
					string currencyCode = string.Empty;

					if (!json.GetInt("price_amount_micros", out micros)) {
						micros = 0;
					}
					if (!json.GetString("price_currency_code", out currencyCode)) {
						currencyCode = string.Empty;
					}
					
					// Micros divided by one million, in the currency given by currencyCode; for
					// example, 1990000 gives 1.99.
					double priceUSD = micros / 1000000.0;
					
					product.SetValid(sku.Price, sku.Title, sku.Description, priceUSD, currencyCode);
				} catch (Exception) {
				}
			}

			foreach (OnePF.Purchase p in inventory.GetAllPurchases()) {
				OnPurchase(p, true);
			}
		}
		
		void QueryInventoryFailedEvent(string error)
		{
			m_hasProductList = false;
			m_productsRequested = false;
			SetAllProductsInvalid();
			dri.App.Error("queryInventoryFailedEvent: " + error);
		}
		
		void PurchaseSucceededEvent(OnePF.Purchase purchase)
		{
			OnPurchase(purchase, false);
		}
		
		/// <summary>
		/// Rejects a purchase with no payload, an unknown SKU, or a failed CheckABV on the
		/// serialized purchase. A new purchase must match a Pending record with the same product
		/// and payload and no order ID yet. A restored purchase may reuse a record only while it is
		/// Pending or Consumming; a restored non-consumable with no record gets a new one if its
		/// decrypted payload starts with the SKU.
		/// </summary>
		private void OnPurchase(OnePF.Purchase purchase, bool restored)
		{
			if (string.IsNullOrEmpty(purchase.DeveloperPayload)) {
				return;
			}
			
			ShopItemBase item = dri.App.globalParams.GetProductByID(purchase.Sku);
			if (!item) {
				return;
			}
			
			if (!dri.App.account.CheckABV(purchase.Serialize())) {
				return;
			}
			
			Purchase p = FindPurchase(purchase.OrderId);
			if (p != null) {
				if (!restored)
					return;
				
				switch (p.state) {
				case Purchase.State.Pending:
				case Purchase.State.Consumming:
					break;
				default:
					return;
				}

				if (p.productID != purchase.Sku)
					return;
				
				// Non-consumables are exempt from the exact payload match; their payload is
				// checked by decryption further down.
				if (p.payload != purchase.DeveloperPayload && !item.nonConsumable)
					return;
			} else {
				p = FindPurchase(purchase.Sku, purchase.DeveloperPayload);
				if (p == null) {
					if (!restored)
						return;
					if (!item.nonConsumable)
						return;
					if (purchase.DeveloperPayload.Length == 0)
						return;
					if (!GetPayload(purchase.DeveloperPayload).StartsWith(purchase.Sku))
						return;
					
					p = new Purchase(purchase.Sku, purchase.OrderId, purchase.DeveloperPayload);
					m_purchases.Add(p);
				} else {
					if (!string.IsNullOrEmpty(p.orderID))
						return;
					if (p.state != Purchase.State.Pending)
						return;
				
					p.SetOrderID(purchase.OrderId);
				}
			}
			
			RemoveBuyingProduct(purchase.Sku);
			
			// Refunded and unknown states leave the record as it is. Canceled ends the record and
			// queues a Failed transaction with errorCode 2, which InAppProcessor reads as a user
			// cancel.
			switch ((GooglePurchaseState)purchase.PurchaseState) {
			case GooglePurchaseState.Purchased:
				break;
			case GooglePurchaseState.Refunded:
				return;
			case GooglePurchaseState.Canceled:
				p.SetState(Purchase.State.Cancelled);
				Save();

				Transaction tc = CreateTransaction(Transaction.State.Failed, purchase.Sku, purchase.OrderId);
				tc.errorCode = 2;
				
				m_updatedTransactions.Add(tc);
				return;
			default:
				return;
			}

			// Non-consumables are queued at once as Complete or Restored, and only new ones are
			// tracked. Consumables are sent to be consumed, and ConsumePurchaseSucceededEvent
			// queues them later.
			if (item.nonConsumable) {
				if (!GetPayload(purchase.DeveloperPayload).StartsWith(purchase.Sku))
					return;
				
				p.SetState(Purchase.State.Processing);
				Save();
				
				Transaction t = CreateTransaction(
					restored ? Transaction.State.Restored : Transaction.State.Complete,
					purchase.Sku, purchase.OrderId);
				m_updatedTransactions.Add(t);
				
				if (!restored)
					TrackPH(purchase);
			} else {
				p.SetState(Purchase.State.Consumming);
				Save();
				OpenIAB.consumeProduct(purchase);
			}
		}
		
		/// <summary>
		/// The callback carries no product, so every Pending record is failed and queued, and all
		/// buying state is cleared. Store error codes 1 and 3 become errorCode 2 (cancel); others
		/// become 0 with a generic message. Pending records from BuyProduct have no order ID yet,
		/// so their transactions carry an empty transactionID.
		/// </summary>
		void PurchaseFailedEvent(int errorCode, string error)
		{
			foreach (InAppPurchase_IAB.Purchase p in m_purchases) {
				if (p.state != Purchase.State.Pending)
					continue;
				
				p.SetState(Purchase.State.Failed);
				Save();
				
				Transaction t = CreateTransaction(Transaction.State.Failed, p.productID, p.orderID);
				switch (errorCode) {
				case 1:
					t.errorCode = 2;
					break;
				case 3:
					t.errorCode = 2;
					break;
				default:
					t.errorCode = 0;
					t.errorDescriptionLocalized = "Unable to purchase";
					break;
				}
				
				m_updatedTransactions.Add(t);
			}
			
			m_buyingProducts.Clear();
			InAppPurchase.m_onBuyProduct = false;
		}
		
		/// <summary>
		/// Only a record found by order ID, with the same payload and in the Consumming state, for
		/// a valid consumable that passes CheckABV, moves to Processing and is queued as Complete;
		/// any mismatch returns without a change.
		/// </summary>
		void ConsumePurchaseSucceededEvent(OnePF.Purchase purchase)
		{
			if (string.IsNullOrEmpty(purchase.DeveloperPayload)) {
				return;
			}
			
			Purchase p = FindPurchase(purchase.OrderId);
			if (p == null) {
				return;
			}
			
			if (p.payload != purchase.DeveloperPayload) {
				return;
			}
			
			if (p.state != Purchase.State.Consumming) {
				return;
			}

			ShopItemBase item = dri.App.globalParams.GetProductByID(purchase.Sku);
			if (!item || !item.inApp_valid) {
				return;
			}
			
			if (item.nonConsumable) {
				return;
			}
			
			if (!dri.App.account.CheckABV(purchase.Serialize())) {
				return;
			}
			
			p.SetState(Purchase.State.Processing);
			Save();

			Transaction t = CreateTransaction(Transaction.State.Complete, p.productID, p.orderID);
			m_updatedTransactions.Add(t);
			
			TrackPH(purchase);
		}
		
		/// <summary>
		/// Clears all buying state so a new purchase can start; records left in Consumming are not
		/// touched.
		/// </summary>
		void ConsumePurchaseFailedEvent(string error)
		{
			m_buyingProducts.Clear();
			InAppPurchase.m_onBuyProduct = false;
		}
		
		/// <summary>
		/// Reports one unit with the item price converted from US cents, for example 199 becomes
		/// 1.99; unknown items report 0.
		/// </summary>
		private void TrackPH(OnePF.Purchase p)
		{
			ShopItemBase item = dri.App.globalParams.GetProductByID(p.Sku);
			Upsight.trackInAppPurchase(p.Sku, 1,
				(UpsightAndroidPurchaseResolution)1,
				item ? item.inApp_priceInUSDCents * 0.01 : 0.0, p.OrderId, p.AppstoreName);
		}
		#endregion
		
		/// <summary>
		/// The flag stops a repeat call from subscribing twice, which would deliver each callback
		/// twice.
		/// </summary>
		private void AddEventHandles()
		{
			if (m_eventHandlesAdded)
				return;
			
			m_eventHandlesAdded = true;
			
			OpenIABEventManager.billingSupportedEvent += BillingSupportedEvent;
			OpenIABEventManager.billingNotSupportedEvent += BillingNotSupportedEvent;
			OpenIABEventManager.queryInventorySucceededEvent += QueryInventorySucceededEvent;
			OpenIABEventManager.queryInventoryFailedEvent += QueryInventoryFailedEvent;
			OpenIABEventManager.purchaseSucceededEvent += PurchaseSucceededEvent;
			OpenIABEventManager.purchaseFailedEvent += PurchaseFailedEvent;
			OpenIABEventManager.consumePurchaseSucceededEvent += ConsumePurchaseSucceededEvent;
			OpenIABEventManager.consumePurchaseFailedEvent += ConsumePurchaseFailedEvent;
		}
		
		private void RemoveEventHandles()
		{
			if (!m_eventHandlesAdded)
				return;
			
			OpenIABEventManager.billingSupportedEvent -= BillingSupportedEvent;
			OpenIABEventManager.billingNotSupportedEvent -= BillingNotSupportedEvent;
			OpenIABEventManager.queryInventorySucceededEvent -= QueryInventorySucceededEvent;
			OpenIABEventManager.queryInventoryFailedEvent -= QueryInventoryFailedEvent;
			OpenIABEventManager.purchaseSucceededEvent -= PurchaseSucceededEvent;
			OpenIABEventManager.purchaseFailedEvent -= PurchaseFailedEvent;
			OpenIABEventManager.consumePurchaseSucceededEvent -= ConsumePurchaseSucceededEvent;
			OpenIABEventManager.consumePurchaseFailedEvent -= ConsumePurchaseFailedEvent;
			
			m_eventHandlesAdded = false;
		}
		
		/// <summary>
		/// Reads purchaseCount, then pid, oid, payload and state under each index string, casting
		/// the stored int back to Purchase.State.
		/// </summary>
		private void Load()
		{
			m_purchases.Clear();
			
			int count = m_prefs.GetInt("purchaseCount");
			for (int i = 0; i < count; ++i) {
				string index = i.ToString();
				
				string pid = m_prefs.GetString(index, "pid");
				string oid = m_prefs.GetString(index, "oid");
				string payload = m_prefs.GetString(index, "payload");
				Purchase.State state = (Purchase.State)m_prefs.GetInt(index, "state");
				Purchase p = new Purchase(pid, oid, payload, state);
				
				m_purchases.Add(p);
			}
		}
		
		/// <summary>
		/// Writes every record and saves the prefs; it is called after each state change so records
		/// survive a restart.
		/// </summary>
		private void Save()
		{
			int count = m_purchases.Count;
			m_prefs.SetInt(count, "purchaseCount");
			
			for (int i = 0; i < count; ++i) {
				Purchase p = m_purchases[i];
				
				string index = i.ToString();
				m_prefs.SetString(p.productID, index, "pid");
				m_prefs.SetString(p.orderID, index, "oid");
				m_prefs.SetString(p.payload, index, "payload");
				m_prefs.SetInt((int)p.state, index, "state");
			}
			
			dri.App.prefs.Save();
		}
		
		/// <summary>
		/// Removes one occurrence and recomputes the static flag, so it stays set while other
		/// products are still being bought.
		/// </summary>
		private void RemoveBuyingProduct(string productID)
		{
			if (!m_buyingProducts.Contains(productID))
				return;
				
			int index = m_buyingProducts.IndexOf(productID);
			m_buyingProducts.RemoveAt(index);
			
			InAppPurchase.m_onBuyProduct = m_buyingProducts.Count != 0;
		}
		
		/// <summary>
		/// transactionID holds the store order ID, which FinishTransaction matches against record
		/// order IDs; orderID is a fresh local ID from GenerateOrderID.
		/// </summary>
		private Transaction CreateTransaction(Transaction.State state, string productID, string orderID)
		{
			return new Transaction() {
				transactionID = orderID,
				orderID = GenerateOrderID(productID),
				state = state,
				productID = productID
			};
		}

		/// <summary>
		/// Returns the first record with this product and payload, whatever its order ID or state.
		/// </summary>
		private Purchase FindPurchase(string productID, string payload)
		{
			foreach (Purchase p in m_purchases) {
				if (p.productID != productID)
					continue;
				
				if (p.payload != payload)
					continue;

				return p;
			}
			
			return null;
		}
		
		private Purchase FindPurchase(string productID, string orderID, string payload)
		{
			foreach (Purchase p in m_purchases) {
				if (p.productID != productID)
					continue;
				
				if (p.orderID != orderID)
					continue;
				
				if (p.payload != payload)
					continue;

				return p;
			}
			
			return null;
		}
		
		/// <summary>
		/// Null or empty order IDs never match, so Pending records without an order ID cannot be
		/// found here.
		/// </summary>
		private Purchase FindPurchase(string orderID)
		{
			if (string.IsNullOrEmpty(orderID))
				return null;
			
			foreach (Purchase p in m_purchases) {
				if (p.orderID != orderID)
					continue;
				
				return p;
			}
			
			return null;
		}
		
		/// <summary>
		/// Parses the input as hex byte pairs and XORs each with the next char of a fixed 8-char
		/// key, cycling; for example, a 6-char input gives 3 chars. An odd length or a non-hex pair
		/// yields an empty string.
		/// </summary>
		public static string GetKey(string storeKey)
		{
			if ((storeKey.Length & 1) == 1)
				return string.Empty;
			
			try {
				string key = string.Empty;
				for (int i = 0, j = 0; i < storeKey.Length; i = i+2) {
					string temp = storeKey.Substring(i, 2);
					char c = (char)(int.Parse(temp, System.Globalization.NumberStyles.HexNumber));
					char k = "eiw'lz.7"[j++ & 7];
					key += (char)(c ^ k);
				}
				
				return key;
			} catch (Exception) {
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Same as the static GetKey, but the chars come from k; only its first 8 are used.
		/// </summary>
		private string GetKey(string storeKey, string k)
		{
			if ((storeKey.Length & 1) == 1)
				return string.Empty;
			
			try {
				string key = string.Empty;
				for (int i = 0, j = 0; i < storeKey.Length; i = i+2) {
					string temp = storeKey.Substring(i, 2);
					char c = (char)(int.Parse(temp, System.Globalization.NumberStyles.HexNumber));
					char kk = k[j++ & 7];
					key += (char)(c ^ kk);
				}
				
				return key;
			} catch (Exception) {
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Builds the product ID, "#" and 16 random chars, encrypts the UTF-16 bytes with PP and
		/// Base64-encodes the result; any failure gives an empty string. GetPayload reverses this
		/// for the StartsWith checks in OnPurchase.
		/// </summary>
		private string GenPayload(ShopItemBase product)
		{
			try {
				string pid = product.inApp_productID;
				string str = pid + "#" + Rand.RandomString(16);
				
				byte[] encrypted;
				if (!m_rij.Encrypt(GetBytes(str), PP, out encrypted)) {
					return string.Empty;
				}
				
				string pl = Convert.ToBase64String(encrypted);
				return pl;
			} catch (Exception) {
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Returns an empty string on bad Base64 or a failed decrypt, so the StartsWith checks fail
		/// instead of throwing.
		/// </summary>
		private string GetPayload(string payload)
		{
			try {
				byte[] decrypted;
				if (!m_rij.Decrypt(Convert.FromBase64String(payload), PP, out decrypted)) {
					return string.Empty;
				}
			
				return GetString(decrypted);
			} catch (Exception) {
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Copies raw UTF-16 code units, two bytes per char in machine byte order; for example,
		/// "ab" gives 4 bytes.
		/// </summary>
		private byte[] GetBytes(string str)
		{
			byte[] bytes = new byte[str.Length * 2];
			Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
			return bytes;
		}
		
		/// <summary>
		/// Inverse of GetBytes, rebuilding one char from each byte pair.
		/// </summary>
		private string GetString(byte[] bytes)
		{
			char[] chars = new char[bytes.Length / 2];
			Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
			return new string(chars);
		}
	}
}
