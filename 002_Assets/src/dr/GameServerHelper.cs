/*
 * Builds the game's save-and-sync payloads from the local account and preferences, hands them to
 * the GameServer_Azure queue, and reads back its last completed response. Every public send path
 * ends in the private SendGameData. It fills a fresh GameData from preferences, copies all
 * purchases into products, and refreshes the shared player profile through SetPlayerSharedData
 * before queuing. NewestOrOtherVersionExist and NewProductExist compare the last Done response
 * with local state to detect a conflicting save or a purchase the account does not hold.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

using dri;
using dr.utils;

namespace dr
{
	public class GameServerHelper
	{

		/// <summary>
		/// Version counter of the last game data that was actually queued. It stays -1 until
		/// DoRequest returns a request, so a rejected send leaves it unchanged.
		/// </summary>
		private static int m_lastSentVersion = -1;
		public static int lastSentVersion { get { return m_lastSentVersion; } }


		public static void SetPlayerSharedData()
		{
			Suit suit = App.globalParams.GetSuitByUID( App.account.equippedSuit );
			Weapon weapon = App.account.equippedWeapon ? App.account.equippedWeapon.weapon : null;

			// Upgrade and fun-item UIDs are resolved to their catalogue IDs, and a UID with no
			// catalogue entry is skipped rather than sent.
			List<string> weaponUpgrades = new List<string>();
			foreach ( var v in App.account.GetEquippedWeaponUpgrades() ) {
				var upgrade = App.globalParams.GetWeaponUpgradeByUID( v.Value );
				if ( upgrade ) {
					weaponUpgrades.Add( upgrade._WeaponUpgadeID );
				}
			}

			List<string> funItems = new List<string>();

			foreach ( var v in App.account.GetEquippedFunItems() ) {
				var fi = App.globalParams.GetFunItemByUID( v.Value );
				if ( fi ) {
					funItems.Add( fi._ItemID );
				}
			}

			// A missing suit or weapon is passed as an empty string, and SetSharedData then
			// returns without touching the stored profile.
			GameServer_Azure.SetSharedData(
					App.account.mission.rank,
					suit ? suit._SuitID : string.Empty,
					weapon ? weapon._WeaponID : string.Empty,
					weaponUpgrades.ToArray(),
					funItems.ToArray()
				);
		}

		public static void ForcePostMultiplayerData()
		{
			// Resetting the timer lets a queued request go out on the next ManualUpdate instead of
			// waiting out the interval. A new request is added only when none is still Pending, so
			// repeated calls do not stack up sends.
			DropConnectionTimer();

			if ( !GameServer_Azure.HasPendingRequests() ) {
				SendGameData( (GameServer_Azure.RequestData)null );
			}
		}



		/// <summary>
		/// Returns the last response when its server save came from another device, another save
		/// GUID, or a higher version counter, e.g. server version 7 against local 5. Otherwise it
		/// returns null, including when there is no response, it did not finish as Done, or it
		/// carried no gameData.
		/// </summary>
		public static GameServer_Azure.IRequest NewestOrOtherVersionExist() 
		{
			var r = GameServer_Azure.lastResponce;

			if ( r == null ) return null;
			if ( r.status != GameServer_Azure.RequestStatus.Done ) return null;
			if ( r.serverGameData == null ) return null;

			if ( r.serverGameData.deviceID != App.deviceID ||
				 r.serverGameData.guid != App.prefs.versionGUID ||
				r.serverGameData.version > App.prefs.versionCounter )
			{
				return r;
			}

			return null;
		}

		public static GameServer_Azure.Product NewProductExist()
		{
			var r = GameServer_Azure.lastResponce;
			if ( !r || r.status != GameServer_Azure.RequestStatus.Done )
				return null;

			var serverProducts = r.serverProducts;
			if ( serverProducts == null )
				return null;

			var purchases = App.account.purchases;

			// Returns the first server product whose order ID matches no local purchase, and null
			// when every one is matched or there is no Done response.
			foreach ( var sp in serverProducts ) {
				bool b = false;
				foreach ( var p in purchases ) {
					if ( p.orderID != sp.oid ) continue;
					b = true;
					break;
				}
				if ( !b ) return sp;
			}
			return null;
		}

		/// <summary>
		/// Removing the product from the cached last response lets the next NewProductExist call
		/// move on to the following unmatched product.
		/// </summary>
		public static void RemoveNewProduct( GameServer_Azure.Product product )
		{
			if ( !product ) return;
			var r = GameServer_Azure.lastResponce;
			if ( r && r.status == GameServer_Azure.RequestStatus.Done ) {
				r.RemoveServerProduct( product );
			}
		}

		public static GameServer_Azure.IRequest JoinTournament( string tournamentID )
		{
			var rd = new GameServer_Azure.RequestData();
			rd.joinTournamentID = tournamentID;
			return SendGameData( rd );
		}

		/// <summary>
		/// Sends the current local save and asks the server to replace the save identified by the
		/// given version, GUID and device ID.
		/// </summary>
		public static GameServer_Azure.IRequest OverrideGameData( GameServer_Azure.GameData dataToOverride )
		{
			if ( dataToOverride == null )
				return null;

			return SendGameData( null, dataToOverride );
		}

		public static GameServer_Azure.IRequest SendGameData( bool requestPlayers )
		{
			var rd = new GameServer_Azure.RequestData();
			rd.players = requestPlayers;
			return SendGameData( rd );
		}

		/// <summary>
		/// Purchases travel with every send, so this only clears the interval and queues a plain
		/// send without the player list.
		/// </summary>
		public static GameServer_Azure.IRequest SendPurchases()
		{
			DropConnectionTimer();
			return SendGameData( false );
		}

		#region implementation

		public static void DropConnectionTimer()
		{
			GameServer_Azure.DropConnectionTimer();
		}

		static private GameServer_Azure.IRequest SendGameData( GameServer_Azure.RequestData rd = null, GameServer_Azure.GameData dataToOverride = null )
		{
			if ( rd == null ) 
				rd = new GameServer_Azure.RequestData();
			
			// The fixed en-US culture keeps month abbreviations independent of the device locale.
			// The time written below is local time, not UTC.
			var usCulture = new CultureInfo("en-US");

			rd.gameData = new GameServer_Azure.GameData();
			rd.gameData.version = App.prefs.versionCounter;
			rd.gameData.rank = App.account.mission.rank;
			rd.gameData.time = App.timeUTC.ToLocalTime().ToString( "d MMM yyyy HH:mm", usCulture );
			rd.gameData.deviceID = App.deviceID;
			rd.gameData.guid = App.prefs.versionGUID;
			rd.gameData.data = App.prefs.data;
			
			var purchases = App.account.purchases;
			// Every recorded purchase is resent with each request, not only new ones.
			rd.products = new GameServer_Azure.Product[purchases.Length];
			for ( int i = 0; i < purchases.Length; ++i ) {
				var p = purchases[i];
				rd.products[i] = new GameServer_Azure.Product( p.orderID, p.productID );
			}

			if ( dataToOverride != null ) {
				rd.gameData._override = true;
				rd.gameData.overrideVersion = dataToOverride.version;
				rd.gameData.overrideGUID = dataToOverride.guid;
				rd.gameData.overrideDeviceID = dataToOverride.deviceID;
			}

			// The request itself holds no copy of the shared profile. GameServer_Azure reads it
			// when the request is actually serialised, which may be later.
			SetPlayerSharedData();
			var r = GameServer_Azure.DoRequest( rd );
			// DoRequest returns null when the client is not initialised, so only queued sends
			// update lastSentVersion.
			if ( r != null ) {
				m_lastSentVersion = rd.gameData.version;
			}
			return r;
		}

		#endregion
	}
}
