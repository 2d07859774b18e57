// Stand-in for the OpenIAB Unity plugin (namespace OnePF): OpenIAB, OpenIAB_Android, Options, SearchStrategy,
// Purchase, SkuDetails, Inventory. The store answers unpaid: init reports billing supported, queryInventory
// reports the details of each asked-for sku that the store's listing holds (StoreListing.json, copied beside
// the build: Google Play's SkuDetails JSON of each product) and the purchases still owned, and every purchase is
// cancelled by the user. Only a test's own call, OpenIAB.TestMarkPaid(sku), makes the next purchase of that
// sku succeed; the paid purchase is then owned until consumed. Answers reach the game through
// OpenIABEventManager's events on a following frame, as the native plugin's UnitySendMessage does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace OnePF
{
	public class OpenIAB
	{
		// Google Play's "user canceled" response code
		const int BILLING_RESPONSE_RESULT_USER_CANCELED = 1;

		static Options s_options;
		static bool s_bound;
		static bool s_debugLog;
		static string s_debugTag = string.Empty;
		static int s_orderCounter;
		static readonly List<string> s_paidSkus = new List<string>();
		static readonly List<Purchase> s_owned = new List<Purchase>();

		// Test hook: the next purchase of sku is paid (only tests call this).
		public static void TestMarkPaid(string sku)
		{
			s_paidSkus.Add(sku);
		}

		public static void enableDebugLogging(bool enabled, string tag)
		{
			s_debugLog = enabled;
			s_debugTag = tag;
		}

		public static void init(Options options)
		{
			s_options = options;
			s_bound = true;
			Log("init, billing supported");
			OpenIABEventManager.Send(delegate { OpenIABEventManager.SendBillingSupported(); });
		}

		public static void unbindService()
		{
			s_bound = false;
			Log("service unbound");
		}

		public static void queryInventory(string[] skus)
		{
			if (!s_bound) {
				OpenIABEventManager.Send(delegate { OpenIABEventManager.SendQueryInventoryFailed("billing service is not bound"); });
				return;
			}
			var inventory = new Inventory();
			int listed = 0;
			using (JsonDocument listing = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "OpenIAB", "StoreListing.json")),
				new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip })) {
				foreach (JsonElement e in listing.RootElement.EnumerateArray()) {
					string sku = e.GetProperty("productId").GetString();
					if (Array.IndexOf(skus, sku) < 0)
						continue;
					var d = new SkuDetails();
					d.Type = e.GetProperty("type").GetString();
					d.Price = e.GetProperty("price").GetString();
					d.Title = e.GetProperty("title").GetString();
					d.Description = e.GetProperty("description").GetString();
					d.Json = e.GetRawText();
					inventory.AddSkuDetails(sku, d);
					listed++;
				}
			}
			foreach (var p in s_owned)
				inventory.AddPurchase(p);
			Log("queryInventory: " + listed + " of " + skus.Length + " skus listed, " + inventory.GetAllPurchases().Count + " purchases owned");
			OpenIABEventManager.Send(delegate { OpenIABEventManager.SendQueryInventorySucceeded(inventory); });
		}

		public static void purchaseProduct(string sku, string developerPayload = "")
		{
			if (!s_bound || !s_paidSkus.Contains(sku)) {
				Log("purchase of " + sku + " cancelled by the user");
				OpenIABEventManager.Send(delegate {
					OpenIABEventManager.SendPurchaseFailed(BILLING_RESPONSE_RESULT_USER_CANCELED, "User canceled");
				});
				return;
			}
			s_paidSkus.Remove(sku);
			// PackageName is never set on purchases made here, so it stays empty in Serialize and
			// originalJson, while a Google Play purchase names the app's package.
			var p = new Purchase();
			p.Sku = sku;
			p.DeveloperPayload = developerPayload;
			// Order ids come from a counter that starts anew with each run, so the first paid
			// purchase gets GPA.0000-0000-0000-00001; Google Play issues its own ids.
			p.OrderId = "GPA.0000-0000-0000-" + (++s_orderCounter).ToString("00000");
			p.PurchaseState = 0;
			p.PurchaseTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
			p.AppstoreName = OpenIAB_Android.STORE_GOOGLE;
			s_owned.Add(p);
			Log("purchase of " + sku + " paid, order " + p.OrderId);
			OpenIABEventManager.Send(delegate { OpenIABEventManager.SendPurchaseSucceeded(p); });
		}

		public static void consumeProduct(Purchase purchase)
		{
			Purchase owned = null;
			foreach (var p in s_owned) {
				if (purchase != null && p.OrderId == purchase.OrderId && p.Sku == purchase.Sku)
					owned = p;
			}
			if (owned == null) {
				OpenIABEventManager.Send(delegate { OpenIABEventManager.SendConsumePurchaseFailed("Item not owned"); });
				return;
			}
			s_owned.Remove(owned);
			Log("consumed " + owned.Sku + " order " + owned.OrderId);
			OpenIABEventManager.Send(delegate { OpenIABEventManager.SendConsumePurchaseSucceeded(owned); });
		}

		static void Log(string message)
		{
			if (s_debugLog)
				Debug.Log(s_debugTag + ": OpenIAB: " + message);
		}
	}

	public class OpenIAB_Android
	{
		public const string STORE_GOOGLE = "com.google.play";
	}

	public enum SearchStrategy
	{
		INSTALLER_THEN_BEST_FIT = 2,
	}

	public class Options
	{
		public int discoveryTimeoutMs = 5000;
		public bool checkInventory = true;
		public int checkInventoryTimeoutMs = 10000;
		public Dictionary<string, string> storeKeys = new Dictionary<string, string>();
		public string[] prefferedStoreNames = new string[0];
		public string[] availableStoreNames = new string[0];
		public SearchStrategy storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;
	}

	public class Purchase
	{
		public string OrderId { get; internal set; }
		public string PackageName { get; internal set; }
		public string Sku { get; internal set; }
		public long PurchaseTime { get; internal set; }
		public int PurchaseState { get; internal set; }
		public string DeveloperPayload { get; internal set; }
		public string AppstoreName { get; internal set; }

		internal Purchase()
		{
			OrderId = PackageName = Sku = DeveloperPayload = AppstoreName = string.Empty;
		}

		// the store's purchase record; the stand-in store does not sign it
		string OriginalJson()
		{
			var sb = new StringBuilder("{");
			Pair(sb, "orderId", OrderId).Append(',');
			Pair(sb, "packageName", PackageName).Append(',');
			Pair(sb, "productId", Sku).Append(',');
			sb.Append("\"purchaseTime\":").Append(PurchaseTime).Append(',');
			sb.Append("\"purchaseState\":").Append(PurchaseState).Append(',');
			Pair(sb, "developerPayload", DeveloperPayload);
			return sb.Append('}').ToString();
		}

		public string Serialize()
		{
			var sb = new StringBuilder("{");
			Pair(sb, "itemType", "inapp").Append(',');
			Pair(sb, "orderId", OrderId).Append(',');
			Pair(sb, "packageName", PackageName).Append(',');
			Pair(sb, "sku", Sku).Append(',');
			sb.Append("\"purchaseTime\":").Append(PurchaseTime).Append(',');
			sb.Append("\"purchaseState\":").Append(PurchaseState).Append(',');
			Pair(sb, "developerPayload", DeveloperPayload).Append(',');
			Pair(sb, "token", string.Empty).Append(',');
			Pair(sb, "originalJson", OriginalJson()).Append(',');
			Pair(sb, "signature", string.Empty).Append(',');
			Pair(sb, "appstoreName", AppstoreName);
			return sb.Append('}').ToString();
		}

		static StringBuilder Pair(StringBuilder sb, string key, string value)
		{
			sb.Append('"').Append(key).Append("\":\"");
			foreach (char c in value ?? string.Empty) {
				switch (c) {
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				default:
					if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
					else sb.Append(c);
					break;
				}
			}
			return sb.Append('"');
		}
	}

	public class SkuDetails
	{
		public string Type { get; internal set; }
		public string Price { get; internal set; }
		public string Title { get; internal set; }
		public string Description { get; internal set; }
		public string Json { get; internal set; }
	}

	public class Inventory
	{
		readonly Dictionary<string, SkuDetails> m_skuMap = new Dictionary<string, SkuDetails>();
		readonly Dictionary<string, Purchase> m_purchaseMap = new Dictionary<string, Purchase>();

		internal void AddSkuDetails(string sku, SkuDetails d)
		{
			m_skuMap[sku] = d;
		}

		internal void AddPurchase(Purchase p)
		{
			m_purchaseMap[p.OrderId] = p;
		}

		public SkuDetails GetSkuDetails(string sku)
		{
			SkuDetails d;
			return m_skuMap.TryGetValue(sku, out d) ? d : null;
		}

		public List<Purchase> GetAllPurchases()
		{
			return new List<Purchase>(m_purchaseMap.Values);
		}
	}
}
