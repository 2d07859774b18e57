/*
 * Turns store transactions reported by App.InApp into account changes and user-facing dialogs.
 * Init must run first with a dialog callback. It loads the completed transaction IDs from the
 * "inapp" prefs section, and ProcessTransactions returns false until Init has run. Each
 * ProcessTransactions call scans the queued transactions and skips those whose product ShopHelpers
 * cannot find. Completes go to ProductPurchased, restores go to ProductRestored, and failures go
 * to stats plus an error dialog. Granted IDs are persisted so that a transaction seen again is
 * refused rather than granted twice.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace dr
{
	public class InAppProcessor
	{
		/// <summary>
		/// Outcome carried in EventParams to the OK-dialog event; None is only the field default.
		/// </summary>
		public enum State
		{
			None,
			Purchased,
			Restored,
			Failed,
			InvalidReceipt,
		}
		
		/// <summary>
		/// Callback supplied to Init that builds a dialog from two text lines and the ui.Event
		/// passed as okEvent.
		/// </summary>
		public delegate void CreateOkDialogDelegate(string text1, string text2, global::ui.Event okEvent);
		
		private CreateOkDialogDelegate m_createOkDialog;
		private string m_okEvent;
		
		/// <summary>
		/// Transaction IDs already granted, persisted under completeTrnsCount and completeTrns0,
		/// completeTrns1, and so on, so duplicates are refused across restarts.
		/// </summary>
		private List<string> m_completeTransactions = new List<string>();
		
		/// <summary>
		/// Nothing in this class clears it once set; it hides every dialog and lets one
		/// ProcessTransactions call work through the whole queue.
		/// </summary>
		private bool m_silent;
		
		private bool m_userCanceled = false;
		private bool m_initialized = false;
		
		private PlayerPreferences.Prefs m_prefs;
		
		public InAppProcessor()
		{
		}
		
		/// <summary>
		/// Read-and-reset: it returns whether a failure with errorCode 2 was seen and clears the
		/// flag, so a second read returns false until another such failure.
		/// </summary>
		public bool userCanceled
		{
			get
			{
				bool result = m_userCanceled;
				m_userCanceled = false;
				
				return result;
			}
		}
		
		public void Init(CreateOkDialogDelegate createOkDialog, string okEvent)
		{
			// Repeat calls are ignored, and a null callback leaves the processor uninitialized, so
			// ProcessTransactions keeps returning false.
			if (m_initialized)
				return;
			
			if (createOkDialog == null)
				return;
			
			m_createOkDialog = createOkDialog;
			m_okEvent = okEvent;
			
			// The prefs section must be fetched before Load reads from it.
			m_prefs = dri.App.prefs.GetPrefs("inapp");
			Load();
			
			m_initialized = true;
		}
		
		public void SetSilent()
		{
			m_silent = true;
		}
		
		/// <summary>
		/// Returns true as soon as one transaction for a known product is handled, so the caller
		/// calls again for the next one. For example, with two Complete transactions the first call
		/// grants one and the second call grants the other. In silent mode every case breaks
		/// instead, the whole snapshot is handled, and the result is false. The array is a copy, so
		/// finishing or removing transactions inside the loop does not disturb the iteration.
		/// </summary>
		public bool ProcessTransactions()
		{
			if (!m_initialized)
				return false;
			
			InAppPurchase.Transaction[] array = App.InApp.updatedTransactions;
			for (int i = 0; i < array.Length; i++) {
				InAppPurchase.Transaction t = array[i];
				ShopItemBase item = ShopHelpers.GetProduct(t.productID);
				if (item == null)
					continue;
				
				switch (t.state) {
				case InAppPurchase.Transaction.State.Complete:
					ProductPurchased(t);
					if (m_silent)
						break;
					
					return true;
				case InAppPurchase.Transaction.State.Restored:
					ProductRestored(t);
					if (m_silent)
						break;
					
					return true;
				case InAppPurchase.Transaction.State.Failed:
					// Failed transactions are finished before anything else, so they leave the
					// queue even when no dialog is shown.
					App.InApp.FinishTransaction(t.transactionID);
					
					DR_STAT.OnProductPurchaseFail(t.productID, t.errorCode, item.inApp_priceInUSDCents);
					
					// The IAB layer in this document sets errorCode 2 for its cancel cases, so
					// these are recorded for userCanceled instead of showing an error.
					if (t.errorCode == 2) {
						m_userCanceled = true;
					} else if (item != null) {
						CreateOkDialog("Unable to purchase " + item.title, "Error: " + t.errorDescriptionLocalized, new EventParams(State.Failed, t.productID));
					} else {
						CreateOkDialog("Unable to purchase product", "Error: " + t.errorDescriptionLocalized, new EventParams(State.Failed, t.productID));
					}
					
					if (m_silent)
						break;
					
					return true;
				// RemoveTransaction only drops the transaction from the local queue; unlike the
				// IAB FinishTransaction, it does not move the stored purchase to Processed.
				case InAppPurchase.Transaction.State.Complete_ValidationFailed:
					DR_STAT.OnProductReceiptValidationFail(t.productID, t.errorCode, item.inApp_priceInUSDCents);
					App.InApp.RemoveTransaction(t);
					CreateOkDialog(
						"Unable to purchase " + (item != null ? item.title : "product"),
						"Error: validation failed",
						new EventParams(State.InvalidReceipt, t.productID));
					
					if (m_silent)
						break;
					
					return true;
				// Restore validation failures get stats and removal but no dialog.
				case InAppPurchase.Transaction.State.Restored_ValidationFailed:
					DR_STAT.OnProductReceiptValidationFail(t.productID, t.errorCode, item.inApp_priceInUSDCents);
					App.InApp.RemoveTransaction(t);
					
					if (m_silent)
						break;
					
					return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// If the account already owns the product, it only finishes the transaction. If
		/// RestoreProduct returns false, the transaction stays queued and no dialog appears.
		/// Otherwise the account is saved before the transaction is finished.
		/// </summary>
		private void ProductRestored(InAppPurchase.Transaction transaction)
		{
			ShopItemBase product = dri.App.globalParams.GetProductByID(transaction.productID);
			
			if (dri.App.account.IsProductPurchased(transaction.productID)) {
				App.InApp.FinishTransaction(transaction.transactionID);
				return;
			}
			if (!dri.App.account.RestoreProduct(transaction.productID, transaction.orderID)) {
				return;
			}
			
			dri.App.account.Save();
			App.InApp.FinishTransaction(transaction.transactionID);
			
			string extra = product ? product.title : string.Empty;
			CreateOkDialog("You have successfully restored ",
			               extra,
			               new EventParams(State.Restored, transaction.productID));
		}
		
		/// <summary>
		/// An ID already in the completed list is reported as a server error and removed without
		/// granting. Special offers go through SetBoughtOffer and everything else through
		/// SetPurchasedProduct; if either returns false, the transaction stays queued. On success
		/// the steps are: finish, record the ID, save the account, send purchases to the game
		/// server, then show the dialog.
		/// </summary>
		private void ProductPurchased(InAppPurchase.Transaction t)
		{
			ShopItemBase product = dri.App.globalParams.GetProductByID(t.productID);
			
			if (IsSeenTransaction(t.transactionID)) {
				CreateOkDialog("Unable to purchase " + (product ? product.title : "product"),
				               "Error: server error",
				               new EventParams(State.InvalidReceipt, t.productID));
				App.InApp.RemoveTransaction(t);
				return;
			}
			
			SpecialOfferShopItem offer = product as SpecialOfferShopItem;
			if (offer) {
				if (!dri.App.account.SetBoughtOffer(offer, t.orderID))
					return;
			} else {
				if (!dri.App.account.SetPurchasedProduct(t.productID, t.orderID))
					return;
			}
			
			App.InApp.FinishTransaction(t.transactionID);
			AddCompleteTransaction(t.transactionID);
			dri.App.account.Save();
			GameServerHelper.SendPurchases();
			
			string extra = product ? product.title : string.Empty;
			CreateOkDialog("You have successfully purchased ",
			               extra,
			               new EventParams(State.Purchased, t.productID));
		}
		
		/// <summary>
		/// Every dialog in this class passes through here, which is how silent mode hides them all;
		/// each call builds a new ui.Event named by the okEvent from Init.
		/// </summary>
		private void CreateOkDialog(string text1, string text2, EventParams param)
		{
			if (!m_silent)
				m_createOkDialog(text1, text2, new global::ui.Event(m_okEvent, param));
		}
		
		#region EventParams
		/// <summary>
		/// Payload of the OK event, telling the receiver which outcome and product the dialog was
		/// about.
		/// </summary>
		public class EventParams
		{
			public State state = State.None;
			public string productID = string.Empty;
			
			public EventParams(State s, string pid)
			{
				state = s;
				productID = pid;
			}
		}
		#endregion
		
		private bool IsSeenTransaction(string id)
		{
			return m_completeTransactions.Contains(id);
		}
		
		/// <summary>
		/// The list check keeps IDs unique, and each new ID is persisted at once.
		/// </summary>
		private void AddCompleteTransaction(string id)
		{
			if (m_completeTransactions.Contains(id))
				return;
			
			m_completeTransactions.Add(id);
			Save(true);
		}
		
		/// <summary>
		/// Reads the count, then each completeTrns entry; null entries are skipped, so the list can
		/// end up shorter than the stored count.
		/// </summary>
		private void Load()
		{
			m_completeTransactions.Clear();
			
			int count = m_prefs.GetInt("completeTrnsCount");
			for (int i = 0; i < count; ++i) {
				string trns = m_prefs.GetString("completeTrns" + i);
				if (trns != null)
					m_completeTransactions.Add(trns);
			}
		}
		
		/// <summary>
		/// Rewrites the count and every entry (SetInt and SetString take the value first, then the
		/// key). AddCompleteTransaction always passes true, which selects SaveAsNewVersion over
		/// plain Save.
		/// </summary>
		private void Save(bool newVersion)
		{
			m_prefs.SetInt(m_completeTransactions.Count, "completeTrnsCount");
			for (int i = 0; i < m_completeTransactions.Count; ++i) {
				m_prefs.SetString(m_completeTransactions[i], "completeTrns" + i);
			}
			
			if (newVersion)
				dri.App.prefs.SaveAsNewVersion();
			else
				dri.App.prefs.Save();
		}
	}
}
