using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

using Object = UnityEngine.Object;
using Array = dr.utils.Array;
using dr.utils;
using dri;

namespace dr
{
	public class GameServer_Azure
	{
		#region public

		/// <summary>
		/// A request is Pending until sent and WaitForResponse while its WWW runs. It becomes Done
		/// or Error once ManualUpdate has processed the reply.
		/// </summary>
		public enum RequestStatus {
			Pending,
			WaitForResponse,
			Done,
			Error
		}

		public class Product
		{
			public string oid;
			public string pid;

			public Product( string _oid, string _pid ) {
				oid = _oid;
				pid = _pid;
			}

			/// <summary>
			/// Lets callers null-check a product with if ( p ).
			/// </summary>
			static public implicit operator bool( Product p ) 
			{
				return p != null;
			}
		}

		/// <summary>
		/// Base type handed to callers. Its defaults describe an empty pending request with no
		/// server data, and the nested Request class overrides them with real values.
		/// </summary>
		public class IRequest
		{
			public IRequest() {
			}

			public virtual RequestStatus status { get { return RequestStatus.Pending; } }

			public virtual string error { get { return string.Empty; } }

			public virtual GameData serverGameData { get { return null; } }
			public virtual GameData gameData { get { return null; } }

			/// <summary>
			/// Returns a fresh empty array, so callers can enumerate without a null check.
			/// </summary>
			public virtual Product[] serverProducts { get { return new Product[0]; } }

			public virtual void RemoveServerProduct( Product p )
			{
			}

			static public implicit operator bool( IRequest r )
			{
				return r != null;
			}
		}

		/// <summary>
		/// Input to the public DoRequest, which rejects it unless gameData is set.
		/// </summary>
		public class RequestData
		{
			public GameData gameData;
			public bool players;
			public string joinTournamentID;
			public Product[] products;
		}

		public class PlayerData
		{
			public int rank;

			public string suit = string.Empty;
			public string weapon = string.Empty;

			public string[] weaponUpgrades = new string[0];
			public string[] funItems = new string[0];

			/// <summary>
			/// Score per level name. For the player's own data only positive scores are stored.
			/// </summary>
			public Dictionary<string, int> levelScores = new Dictionary<string, int>();
		}

		/// <summary>
		/// Save record used both for what is sent and for what the server returns. The override
		/// fields are serialised only when _override is set.
		/// </summary>
		public class GameData
		{
			public int version;
			public int rank;
			public string time = string.Empty;
			public string deviceID = string.Empty;
			public string guid = string.Empty;

			public string data = string.Empty;

			public bool _override;
			public string overrideGUID = string.Empty;
			public int overrideVersion = -1;
			public string overrideDeviceID = string.Empty;
		}

		#endregion

		#region class data

		/// <summary>
		/// The backend base URL comes from the DEATHRUN_SERVER environment variable, with a local
		/// address as fallback.
		/// </summary>
		private static readonly string SERVER_URL = Environment.GetEnvironmentVariable( "DEATHRUN_SERVER" ) ?? "http://127.0.0.1:5080";
		private static readonly string TOURNAMENTS_URL = SERVER_URL + "/shared/tournaments.json";

		private static string m_apiName = string.Empty;

		/// <summary>
		/// m_currentUserToken is the latest external login, and m_azureToken is the server session.
		/// The session is usable only while its userToken equals the current one.
		/// </summary>
		private static UserToken m_currentUserToken = null;
		private static AzureToken m_azureToken = null;


		private static PlayerData m_selfData = new PlayerData();
		private static List<string> m_opponents = new List<string>();
		private static Dictionary<string, PlayerData> m_opponentDatas = new Dictionary<string, PlayerData>();

		/// <summary>
		/// The passport counters are incremented whenever the matching data changes, so observers
		/// can compare a remembered value to spot updates.
		/// </summary>
		private static int m_opponentsPassport = 0;

		private static JsonData m_multiplayerData = null;
		private static int m_multiplayerPassport = 0;

		/// <summary>
		/// Highest unsent score per tournament. An entry is removed once a successful response
		/// confirms the same value was sent.
		/// </summary>
		private static Dictionary<string, int> m_tournamentScores = new Dictionary<string, int>();

		private static PlayerPreferences.Prefs m_prefs = null;

		private static WWW m_wwwAuth = null;
		/// <summary>
		/// The user token the in-flight login was started with. It is stored in the new AzureToken
		/// on success, so a login made for an outdated token is detected later.
		/// </summary>
		private static UserToken m_authUserToken = null;

		private static readonly TimeSpan MIN_CONNECTION_INTERVAL = TimeSpan.FromMinutes( 1.0 );

		/// <summary>
		/// Queue of unfinished requests. ManualUpdate removes each one after processing it and
		/// making it m_lastResponce.
		/// </summary>
		private static List<Request> m_requests = new List<Request>();
		
		/// <summary>
		/// Time of the last send. DropConnectionTimer backdates it by a full interval so the next
		/// update may send at once.
		/// </summary>
		private static DateTime m_lastConnectionTimeUTC = new DateTime( 0 );

		private static Request m_lastResponce = null;
		public static IRequest lastResponce { get { return m_lastResponce; } }

		private static WWW m_wwwCurrentTournaments = null;

		private static bool m_initialized = false;

		public static int opponetsPassport { get { return m_opponentsPassport; } }
		public static Dictionary<string, PlayerData> opponentDatas { get { return m_opponentDatas; } }

		public static int multiplayerPassport { get { return m_multiplayerPassport; } }
		public static JsonData multiplayerData { get { return m_multiplayerData; } }

		public static bool canJoinToTournaments { get { return m_lastResponce != null; } }

		private class UserToken
		{
			public string provider = string.Empty;
			public string token = string.Empty;

			public UserToken( string _provider, string _token )
			{
				provider = _provider;
				token = _token;
			}

			/// <summary>
			/// Delegates to operator==, so tokens compare by provider and token value.
			/// </summary>
			public override bool Equals( object obj )
			{
				if ( obj == null )
					return false;

				var t = obj as UserToken;
				if ( t == null )
					return false;

				return this == t;
			}

			public override int GetHashCode()
			{
				return provider.GetHashCode() + token.GetHashCode();
			}

			/// <summary>
			/// Two nulls are equal, and a null and a non-null are not. Otherwise both strings must
			/// match. The object casts avoid recursing into this operator.
			/// </summary>
			static public bool operator== ( UserToken t1, UserToken t2 ) 
			{
				if ( (object)t1 == null || (object)t2 == null )
					return (object)t1 == null && (object)t2 == null;

				return t1.token == t2.token && t1.provider == t2.provider;
			}

			static public bool operator!= ( UserToken t1, UserToken t2 ) 
			{
				if ( (object)t1 == null || (object)t2 == null )
					return (object)t1 != null || (object)t2 != null;

				return t1.token != t2.token || t1.provider != t2.provider;
			}
		}

		private class AzureToken
		{
			public UserToken userToken;
			public string token;
		}

		/// <summary>
		/// Concrete request kept in the queue, with fields written by DoRequest and
		/// ProcessResponse. m_tournamentScores holds the snapshot that was sent, which
		/// ProcessResponse uses to clear confirmed scores.
		/// </summary>
		private class Request : IRequest
		{
			public enum Status {
				Pending,
				Done,
				Error
			}

			public RequestStatus m_status;
			public GameData m_gameDataToSend;
			public bool m_requestPlayers;
			public GameData m_serverGameData;
			public WWW m_www;
			public string m_error = string.Empty;
			public string m_joinTournamentID = string.Empty;
			public List<Product> m_productsToSend = new List<Product>();
			public Dictionary<string, int> m_tournamentScores = new Dictionary<string, int>();
			public List<Product> m_serverProducts = new List<Product>();

			public override RequestStatus status { get { return m_status; } }

			public override string error { get { return m_error; } }

			public override GameData serverGameData { get { return m_serverGameData; } }
			public override GameData gameData { get { return m_gameDataToSend; } }

			/// <summary>
			/// Returns a copy, so products have to be removed through RemoveServerProduct.
			/// </summary>
			public override Product[] serverProducts { get { return m_serverProducts.ToArray(); } }

			public override void RemoveServerProduct( Product p )
			{
				if ( !p ) return;
				if ( m_serverProducts.Contains( p ) ) {
					m_serverProducts.Remove( p );
				}
			}
		}

		#endregion

		#region api

		static public void Init( string apiName )
		{
			if ( m_initialized ) return;
			m_apiName = apiName;

			m_prefs = App.prefs.GetPrefs( "azure" );

			// Backdating the last connection by one interval lets the first request go out
			// immediately.
			m_lastConnectionTimeUTC = App.timeUTC - MIN_CONNECTION_INTERVAL;

			Load();

			// The tournament list download starts here, and ManualUpdate polls it until it
			// completes.
			m_wwwCurrentTournaments = new WWW( TOURNAMENTS_URL );

			m_initialized = true;
		}
		
		/// <summary>
		/// Only non-empty facebook tokens are accepted, and an identical token is ignored. A
		/// different token keeps the session only if the session was issued for that token.
		/// Otherwise the session is dropped so ManualUpdate logs in again.
		/// </summary>
		static public void SetAuth( string provider, string accessToken )
		{
			if ( !m_initialized ) return;

			if ( string.IsNullOrEmpty( provider ) || string.IsNullOrEmpty( accessToken ) ) {
				return;
			}

			if ( provider != "facebook" ) {
				return;
			}

			var t = new UserToken( provider, accessToken );
			if ( m_currentUserToken == t ) return;
			
			m_currentUserToken = t;
			if ( m_azureToken != null ) {
				if ( m_azureToken.userToken != m_currentUserToken ) {
					m_azureToken = null;
				}
			}
		}
		
		static public void DropConnectionTimer()
		{
			if ( !m_initialized ) return;
			m_lastConnectionTimeUTC = App.timeUTC - MIN_CONNECTION_INTERVAL;
		}

		/// <summary>
		/// Only queues the request, and ManualUpdate sends it once a valid session exists and the
		/// interval has passed. Returns null when not initialised or when rd or its gameData is
		/// null.
		/// </summary>
		static public IRequest DoRequest( RequestData rd )
		{
			if ( !m_initialized || rd == null ) return null;

			if ( rd.gameData == null ) return null;

			var r = new Request();
			r.m_gameDataToSend = rd.gameData;
			r.m_requestPlayers = rd.players;
			r.m_joinTournamentID = rd.joinTournamentID;
			if ( rd.products != null ) {
				r.m_productsToSend.AddRange( rd.products );
			}
			m_requests.Add( r );
			return r;
		}

		static public bool HasPendingRequests()
		{
			foreach ( var r in m_requests ) {
				if ( r.m_status == RequestStatus.Pending )
					return true;
			}
			return false;
		}

		/// <summary>
		/// Keeps only the highest positive score per tournament. With 120 stored, 90 is ignored and
		/// 150 replaces it.
		/// </summary>
		static public void SetTournamentScore( string tournamentID, int score )
		{
			if ( !m_initialized ) return;

			if ( string.IsNullOrEmpty( tournamentID ) ) return;
			if ( score <= 0 ) return;

			int oldScore;
			if ( m_tournamentScores.TryGetValue( tournamentID, out oldScore ) ) {
				if ( oldScore >= score ) return;
			}
			m_tournamentScores[ tournamentID ] = score;
		}

		static public void SetOpponents( string[] opponentIDs )
		{
			if ( !m_initialized ) return;

			if ( opponentIDs == null ) return;
			m_opponents.Clear();
			m_opponents.AddRange( opponentIDs );
		}

		/// <summary>
		/// Overwrites the level score even when the new value is lower than the stored one.
		/// </summary>
		static public void SetScore( string level, int score )
		{
			if ( !m_initialized ) return;
			if ( string.IsNullOrEmpty( level ) )
				return;
			if ( score <= 0 )
				return;
			m_selfData.levelScores[ level ] = score;
		}

		/// <summary>
		/// The whole update is rejected if suit or weapon is empty or either array is null. Empty
		/// IDs are filtered out of both arrays.
		/// </summary>
		static public void SetSharedData( 
				int rank, 
				string suit, 
				string weapon, 
				string[] weaponUpgades,
				string[] funItems )
		{
			if ( !m_initialized ) return;
			if ( string.IsNullOrEmpty( suit ) ) return;
			if ( string.IsNullOrEmpty( weapon ) ) return;
			if ( weaponUpgades == null ) return;
			if ( funItems == null ) return;

			m_selfData.rank = rank;
			m_selfData.suit = suit;
			m_selfData.weapon = weapon;

			var l = new List<string>( weaponUpgades.Length );
			foreach ( var wu in weaponUpgades ) {
				if ( string.IsNullOrEmpty( wu ) )
					continue;
				l.Add( wu );
			}
			m_selfData.weaponUpgrades = l.ToArray();

			var l2 = new List<string>( funItems.Length );
			foreach ( var fi in funItems ) {
				if ( string.IsNullOrEmpty( fi ) )
					continue;
				l2.Add( fi );
			}
			m_selfData.funItems = l2.ToArray();
		}

		/// <summary>
		/// On pause, pending requests are sent immediately, bypassing the connection interval.
		/// DoRequest still skips them without a valid session, and the WaitForResponse status it
		/// sets keeps them from being sent again.
		/// </summary>
		static public void OnPause( bool pause )
		{
			if ( !m_initialized )
				return;
			
			if ( pause ) {
				Save();
				foreach ( var r in m_requests ) {
					if ( r.status != RequestStatus.Pending ) continue;
					DoRequest( r );
				}
			}
		}

		static public void ManualUpdate()
		{
			if ( !m_initialized ) return;
			
			// The list is wrapped as a tournaments field and kept only if no multiplayer data has
			// arrived yet. The WWW is dropped either way, so this block runs once.
			if ( m_wwwCurrentTournaments != null && m_wwwCurrentTournaments.isDone ) {
				if ( !string.IsNullOrEmpty( m_wwwCurrentTournaments.error ) ) {
					Error( "unable to get current tournaments" );
				} else {
					if ( !m_multiplayerData ) {
						string json = "{ \"tournaments\" : " + m_wwwCurrentTournaments.text + " } ";
						m_multiplayerData = JsonData.ParseJson( json );
						if ( m_multiplayerData ) {
							++m_multiplayerPassport;
						}
					}
				}
				m_wwwCurrentTournaments = null;
			} 
			
			// While a login is in flight, the method returns here, so no requests are sent or
			// processed.
			if ( m_wwwAuth != null ) {
				if ( !m_wwwAuth.isDone ) {
					return;
				}
				
				if ( !string.IsNullOrEmpty( m_wwwAuth.error ) ) {
					m_currentUserToken = null;
					Error( "AUTH:" + m_wwwAuth.error );
					m_wwwAuth = null;
					return;
				}

				string json = m_wwwAuth.text;
				m_wwwAuth = null;
				var jd = JsonData.ParseJson( json );
				if ( jd == null ) {
					m_currentUserToken = null;
					Error( "AUTH:invalid json:" + json );
					return;
				}

				JsonData user;
				if ( !jd.GetObject( "user", out user ) ) {
					m_currentUserToken = null;
					Error( "AUTH:invalid json:" + json );
					return;
				} else {
					string userID;
					if ( !user.GetString( "userId", out userID ) ) {
						m_currentUserToken = null;
						Error( "AUTH:no user id  json:" + json );
						return;
					} else {
						// The user ID must split on ':' into exactly two parts, and the first must
						// be Facebook.
						var split = userID.Split( ':' );
						if ( split.Length != 2 || split[0] != "Facebook" ) {
							m_currentUserToken = null;
							Error( "AUTH:invalid user id:" + userID );
							return;
						}
					}
				}
				string azureToken;
				if ( !jd.GetString( "authenticationToken", out azureToken ) ) {
					m_currentUserToken = null;
					Error( "AUTH:no authenticationToken json:" + json );
					return;
				} else {
					// The session is bound to m_authUserToken, the token the login started with,
					// so a login for a since-replaced token fails the check below and triggers
					// another login.
					m_azureToken = new AzureToken();
					m_azureToken.token = azureToken;
					m_azureToken.userToken = m_authUserToken;
				}
			}

			// Without a user token, requests stay queued and nothing is sent.
			if ( m_currentUserToken == null ) return;
			
			if ( m_azureToken == null ) {
				Authenticate();
				return;
			}

			if ( m_azureToken.userToken != m_currentUserToken ) {
				Authenticate();
				return;
			}

			// The loop iterates backwards so RemoveAt does not skip entries. Each send resets
			// m_lastConnectionTimeUTC, so at most one pending request goes out per interval.
			for ( int i = m_requests.Count - 1; i >= 0; --i ) {
				var r = m_requests[i];
				switch ( r.m_status ) {
				case RequestStatus.Pending:
					{
						if ( App.timeUTC - m_lastConnectionTimeUTC < MIN_CONNECTION_INTERVAL ) break;
						DoRequest( r );
					}
					break;
				case RequestStatus.WaitForResponse:
					{
						if ( !r.m_www.isDone ) break;
						ProcessResponse( r );
						m_lastResponce = r;
						m_requests.RemoveAt( i );
					}
					break;
				}
			}
		}

		#endregion

		#region requests

		/// <summary>
		/// The status is set to Error first, and the for block is a single pass. Every break falls
		/// through to the error report, and only a complete pass reaches Done.
		/// </summary>
		static private void ProcessResponse( Request request )
		{
			if ( request == null ) return;

			if ( request.status != RequestStatus.WaitForResponse ) return;
			if ( !request.m_www.isDone ) return;

			string error = "unknown error";
			request.m_status = RequestStatus.Error;

			for ( ; ;  ) {
				if ( !string.IsNullOrEmpty( request.m_www.error ) ) {
					error = request.m_www.error;
					break;
				}

				string json = request.m_www.text;

				var jd = JsonData.ParseJson( json );				
				if ( jd == null ) {
					error = "data error";
					break;
				}

				string str;
				int code;
				// A body with both code and error fields is treated as a server error, and nothing
				// else in it is read.
				if ( jd.GetInt( "code", out code ) && jd.GetString( "error", out str ) ) {
					error = str;
					break;
				}

				// Scores that still equal what this request sent are confirmed and removed. A
				// score raised meanwhile stays for the next request.
				foreach ( var kv in request.m_tournamentScores ) {
					int currentScore;
					if ( !m_tournamentScores.TryGetValue( kv.Key, out currentScore ) || currentScore != kv.Value )
						continue;
					m_tournamentScores.Remove( kv.Key );
				}

				if ( jd.GetString( "gameDataError", out str ) ) {
					error = str;
					break;
				}

				JsonData gd;
				// The server save is accepted only if all six fields parse, and otherwise
				// serverGameData stays null.
				if ( jd.GetObject( "gameData", out gd ) ) {
					var r = new GameData();
					if ( gd.GetString( "data", out r.data )
							&& gd.GetString( "guid", out r.guid )
							&& gd.GetString( "deviceID", out r.deviceID )
							&& gd.GetInt( "version", out r.version )
							&& gd.GetInt( "rank", out r.rank )
							&& gd.GetString( "time", out r.time ) ) {

						request.m_serverGameData = r;
					}
				}

				JsonData po;
				string productsJson, productsSig;
				if ( jd.GetObject( "products", out po ) && po.GetString( "products", out productsJson ) 
						&& po.GetString( "sig", out productsSig ) ) {
					JsonData pp = JsonData.ParseJson( productsJson );

					if ( pp && pp.isArray ) {
						foreach ( var pv in pp.GetArrayEmumerator() ) {
							if ( pv == null || !pv.isObject ) continue;

							var pd = pv.GetData();
							string oid, pid;
							if ( !pd.GetString( "oid", out oid ) || !pd.GetString( "pid", out pid ) ) continue;

							request.m_serverProducts.Add( new Product( oid, pid ) );
						}

						// The first 16 characters of the signature are appended to the products
						// JSON before SHA-1 hashing. The Base64 of the hash must equal the rest of
						// the signature, otherwise all parsed products are discarded.
						if ( request.m_serverProducts.Count > 0 ) {
							var sha = SHA1.Create();
							var str2 = productsSig.Substring( 0, 16 );
							productsSig = productsSig.Substring( 16 );
							string s = productsJson + str2;
							var b = sha.ComputeHash( Array.StringToAscii( s ) );
							var str3 = Convert.ToBase64String( b );

							if ( str3 != productsSig ) {
								request.m_serverProducts.Clear();
							}
						}
					}
				}

				JsonData ps;
				// Opponents are keyed by id, and only facebook entries are used. A new entry, a
				// changed shared field or any reported score marks a change, which bumps
				// m_opponentsPassport once per response.
				if ( jd.GetArray( "playerScores", out ps ) ) {
					bool changed = false;

					foreach ( var psv in ps.GetArrayEmumerator() ) {
						if ( psv == null || !psv.isObject ) continue;
						var psd = psv.GetData();

						string provider;
						if ( !psd.GetString( "provider", out provider ) || provider != "facebook" ) continue;

						string id;
						if ( !psd.GetString( "id", out id ) ) continue;

						PlayerData pod;
						if ( !m_opponentDatas.TryGetValue( id, out pod ) ) {
							pod = new PlayerData();
							m_opponentDatas.Add( id, pod );

							changed = true;
						}

						JsonData shd;
						if ( psd.GetObject( "shared", out shd ) ) {
							int rank;
							shd.GetInt( "rank", out rank );

							string suit;
							shd.GetString( "suit", out suit );

							string weapon;
							shd.GetString( "weapon", out weapon );

							if ( rank != pod.rank ) {
								pod.rank = rank;
								changed = true;
							}

							if ( suit != pod.suit ) {
								pod.suit = suit;
								changed = true;
							}

							if ( weapon != pod.weapon ) {
								pod.weapon = weapon;
								changed = true;
							}

							JsonData wa;
							if ( shd.GetArray( "weaponUpgrades", out wa ) ) {
								var l = new List<string>();
								foreach ( var wav in wa.GetArrayEmumerator() ) {
									string s;
									if ( wav.GetValue_String( out s ) )
										l.Add( s );
								}
								string[] wau = l.ToArray();

								if ( !Array.Compare( wau, pod.weaponUpgrades ) ) {
									pod.weaponUpgrades = wau;
									changed = true;
								}
							}

							JsonData fia;
							if ( shd.GetArray( "funItems", out fia ) ) {
								var l = new List<string>();
								foreach ( var fiv in fia.GetArrayEmumerator() ) {
									string s;
									if ( fiv.GetValue_String( out s ) )
										l.Add( s );
								}
								string[] fiu = l.ToArray();

								if ( !Array.Compare( fiu, pod.funItems ) ) {
									pod.funItems = fiu;
									changed = true;
								}
							}
						}

						JsonData scores;
						if ( psd.GetObject( "scores", out scores ) && scores.isObject ) {
							foreach ( var sv in scores.GetObjectEmumerator() ) {
								if ( sv == null || !sv.isPair ) continue;
								string level;
								int score;
								if ( !sv.GetPairKey( out level ) || !sv.GetPairValue_Int( out score ) ) 
									continue;
								// Every reported level score counts as a change, even when the
								// value is unchanged.
								pod.levelScores[ level ] = score;
								changed = true;
							}
						}
					}

					if ( changed ) {
						++m_opponentsPassport;
					}
				}

				JsonData md;
				// Server multiplayer data replaces whatever the tournament download stored.
				if ( jd.GetObject( "multiplayer", out md ) ) {
					m_multiplayerData = md;
					++m_multiplayerPassport;
				}

				request.m_status = RequestStatus.Done;
				return;
			}

			request.m_error = error;
			Error( "RESPONSE:" + error );
		}

		/// <summary>
		/// Drops the session and the last response, and clears every non-pending request, since
		/// those belong to the old session. It then posts the access token as JSON to the
		/// provider's login endpoint.
		/// </summary>
		static private void Authenticate()
		{
			if ( m_wwwAuth != null ) return;
			if ( m_currentUserToken == null ) return;
			if ( m_currentUserToken.provider != "facebook" ) return;

			m_azureToken = null;
			
			m_lastResponce = null;

			for ( int i = m_requests.Count - 1; i >= 0; --i ) {
				if ( m_requests[i].status == RequestStatus.Pending ) continue;

				m_requests.RemoveAt( i );
			}

			var json = "{\"access_token\" : \"" + m_currentUserToken.token + "\"}";
			var bytes = Encoding.UTF8.GetBytes( json );
			var headers = new Dictionary<string, string>();
			headers.Add("Content-Type", "application/json");
			headers.Add("Content-Length", bytes.Length.ToString() );
			var url = SERVER_URL + "/login/" + m_currentUserToken.provider;
			m_authUserToken = m_currentUserToken;
			m_wwwAuth = new WWW( url, bytes, headers );
		}

		/// <summary>
		/// Serialises the request with the current self data and tournament scores, starts the POST
		/// with the session token in X-ZUMO-AUTH, and marks the request WaitForResponse. Requests
		/// without a matching session stay Pending.
		/// </summary>
		static private void DoRequest( Request request )
		{
			if ( request == null ) return;

			if ( request.m_status != RequestStatus.Pending )
				return;

			if ( m_azureToken == null ) return;
			if ( m_azureToken.userToken != m_currentUserToken ) return;

			// This snapshot lets ProcessResponse tell which scores this request reported.
			request.m_tournamentScores = new Dictionary<string, int>( m_tournamentScores );


			JsonWriter jw = new JsonWriter();
			jw.BeginObject();
			jw.WritePair_String( "platform", Platform.name );

			if ( request.m_gameDataToSend != null ) {
				jw.WritePair_Object( "gameData" );
				jw.WritePair_Int( "version", request.m_gameDataToSend.version );
				jw.WritePair_Int( "rank", request.m_gameDataToSend.rank );
				jw.WritePair_String( "time", request.m_gameDataToSend.time );
				jw.WritePair_String( "deviceID", request.m_gameDataToSend.deviceID );
				jw.WritePair_String( "guid", request.m_gameDataToSend.guid );
				jw.WritePair_String( "data", request.m_gameDataToSend.data );

				if ( request.m_gameDataToSend._override ) {
					jw.WritePair_Int( "overrideVersion", request.m_gameDataToSend.overrideVersion );
					jw.WritePair_String( "overrideGuid", request.m_gameDataToSend.overrideGUID );
					jw.WritePair_String( "overrideDeviceID", request.m_gameDataToSend.overrideDeviceID );
				}

				jw.EndObject();
			}

			if ( request.m_productsToSend.Count > 0 ) {
				jw.WritePair_Array( "products2" );				
				foreach ( var p in request.m_productsToSend ) {
					jw.WriteElement_Object();
					jw.WritePair_String( "oid", p.oid  );
					jw.WritePair_String( "pid", p.pid );
					jw.EndObject();
				}
				jw.EndArray();
			}

			if ( m_selfData.levelScores.Count > 0 ) {
				jw.WritePair_Object( "scores" );

				foreach ( var kv in m_selfData.levelScores ) {
					jw.WritePair_Int( kv.Key, kv.Value );
				}

				jw.EndObject();
			}

			// The shared profile is sent only once rank, suit or weapon is set.
			if ( m_selfData.rank > 0 || m_selfData.suit.Length > 0 || m_selfData.weapon.Length > 0 ) {
				jw.WritePair_Object( "shared" );

				jw.WritePair_Int( "rank", m_selfData.rank );
				jw.WritePair_String( "suit", m_selfData.suit );
				jw.WritePair_String( "weapon", m_selfData.weapon );

				jw.WritePair_Array( "weaponUpgrades" );
				foreach ( var wu in m_selfData.weaponUpgrades ) {
					jw.WriteElement_String( wu );
				}
				jw.EndArray();

				jw.WritePair_Array( "funItems" );
				foreach ( var fi in m_selfData.funItems ) {
					jw.WriteElement_String( fi );
				}
				jw.EndArray();

				jw.EndObject();
			}

			if ( request.m_requestPlayers && m_opponents.Count > 0 && m_currentUserToken.provider == "facebook" ) {
				jw.WritePair_Array( "reuqestPlayers_fb" );
				foreach ( var o in m_opponents ) {
					jw.WriteElement_String( o );
				}
				jw.EndArray();
			}

			// Joins and scores are nested as multiplayer.tournaments, with one object per
			// tournament ID.
			if ( !string.IsNullOrEmpty( request.m_joinTournamentID ) || request.m_tournamentScores.Count > 0 ) {
				jw.WritePair_Object( "multiplayer" );
				jw.WritePair_Object( "tournaments" );

				if ( !string.IsNullOrEmpty( request.m_joinTournamentID ) ) {
					jw.WritePair_Object( request.m_joinTournamentID );
					jw.WritePair_Bool( "join", true );
					jw.EndObject();
				}
				
				foreach ( var kv in request.m_tournamentScores ) {
					jw.WritePair_Object( kv.Key );
					jw.WritePair_Int( "score", kv.Value );
					jw.EndObject();
				}

				jw.EndObject();

				jw.EndObject();
			}

			jw.EndObject();

			string content = jw.GetJSON();

			byte[] bytes = Encoding.UTF8.GetBytes( content );
			var headers = new Dictionary<string, string>();
			headers.Add("Content-Type", "application/json");
			headers.Add("Content-Length", bytes.Length.ToString() );
			headers.Add("X-ZUMO-AUTH", m_azureToken.token);
			var url = SERVER_URL + "/api/" + m_apiName;
			request.m_www = new WWW( url, bytes, headers );
			request.m_status = RequestStatus.WaitForResponse;

			// Updating the time here is what spaces pending sends MIN_CONNECTION_INTERVAL apart.
			m_lastConnectionTimeUTC = App.timeUTC;
		}
		
		#endregion

		#region loading & saving, logging

		/// <summary>
		/// No stored session is restored, so each start begins without one and logs in through
		/// ManualUpdate.
		/// </summary>
		static private void Load()
		{
			m_azureToken = null;
		}

		/// <summary>
		/// Writes empty strings over the stored token keys.
		/// </summary>
		static private void Save()
		{
			m_prefs.SetString( string.Empty, new string[] { "azure", "token" } );
			m_prefs.SetString( string.Empty, new string[] { "azure", "userToken" } );
			m_prefs.SetString( string.Empty, new string[] { "azure", "userTokenProvider" } );
		}
		
		static private void Log( string message )
		{
			App.Log( "AZURE:" + message );
		}

		static private void Error( string message )
		{
			App.Error( "AZURE ERROR:" + message );
		}

		#endregion
	}
}
