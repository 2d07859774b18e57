/*
 * Tracks server-announced tournaments, the local player's score in them, and which one the player
 * is currently following. Init reads the saved current tournament ID and the tournament level
 * list. ManualUpdate then polls GameServer_Azure and, whenever its multiplayer passport changes,
 * parses the tournaments JSON into Tournament, Player and Prize objects kept in a static
 * dictionary. A tournament's phase (waiting, running, awaiting results) is worked out on each read
 * by comparing its UTC start, end and results times with dri.App.timeUTC. The current tournament
 * ID and each player's last sorted place are written to the "multiplayer" prefs, and the next
 * update compares against those places to mark players as moved up or down.
 */
using UnityEngine;
using System.Collections.Generic;

namespace dr
{
	public static class Multiplayer
	{
		/// <summary>
		/// One tournament parsed from server data; Multiplayer fills its internal fields, and
		/// callers read them through derived properties and copies of the collections.
		/// </summary>
		public class Tournament
		{
			// Constructor

			public Tournament(string id)
			{
				m_id = id;
			}
			
			
			// Public

			public string id { get { return m_id; } }
			public LevelDesc level { get { return m_level; } }
			
			/// <summary>
			/// Phases are half-open ranges of UTC time: before start it is waiting, [start, end) is
			/// alive, [end, results) is waiting for results, and from results onward none of the
			/// three is true; e.g. with start 10:00, end 12:00 and results 13:00, at exactly 12:00
			/// alive is false and waitResults is true.
			/// </summary>
			public bool waitForStart		{ get { return m_startTime > curTime; } }
			public bool alive				{ get { var ct = curTime; return m_startTime <= ct && m_endTime > ct; } }
			public bool waitResults			{ get { return m_endTime <= curTime && m_resultsTime > curTime; } }
			public bool joined				{ get { return m_joined; } }
			
			/// <summary>
			/// These spans turn negative once the matching time has passed; no clamping is applied.
			/// </summary>
			public System.TimeSpan timeToStartLeft	{ get { return m_startTime - curTime; } }
			public System.TimeSpan timeLeft			{ get { return m_endTime - curTime; } }
			public System.TimeSpan resultsTimeLeft	{ get { return m_resultsTime - curTime; } }
			
			public Money joinCost { get { return m_joinCost; } }

			/// <summary>
			/// A new dictionary is built on each call, so adding or removing entries leaves the
			/// tournament untouched, though the Player objects themselves are shared.
			/// </summary>
			public Dictionary<string, Player> players { get { return new Dictionary<string, Player>(m_players); } }
			public Prize[] prizes { get { return m_prizes.ToArray(); } }
			public FinalPrize finalPrize { get { return m_finalPrize; } }
			
			/// <summary>
			/// Orders by score, highest first, through PlayerSorter; List.Sort is not stable, so
			/// the relative order of equal scores is not guaranteed between calls.
			/// </summary>
			public List<Player> GetSortedPlayers()
			{
				var list = new List<Player>(m_players.Values);
				list.Sort(PlayerSorter);
				
				return list;
			}
			
			/// <summary>
			/// Gives the one-based place of the local player; when the local player is not in the
			/// list it returns the player count, which is 0 for an empty tournament.
			/// </summary>
			public int GetMyPlace()
			{
				var list = GetSortedPlayers();
				for (int i = 0, c = list.Count; i < c; i++)
				{
					if (list[i].me)
						return i + 1;
				}

				return list.Count;
			}

			public int GetMyScore()
			{
				var list = GetSortedPlayers();
				for (int i = 0, c = list.Count; i < c; i++)
				{
					Player p = list[i];
					if (p.me)
						return p.score;
				}

				return 0;
			}

			/// <summary>
			/// Stores a new local score only when it beats the stored one; returns false when it is
			/// not higher or the local player is absent, which lets SetTournamentScore skip posting
			/// to the server.
			/// </summary>
			public bool SetScore(int score)
			{
				var list = GetSortedPlayers();
				for (int i = 0, c = list.Count; i < c; i++)
				{
					Player p = list[i];
					if (p.me)
					{
						if (p.score >= score) return false;
						
						p.SetScore(score);
						return true;
					}
				}
				
				return false;
			}

			/// <summary>
			/// Lets callers test a reference with if (t) as a plain null check.
			/// </summary>
			public static implicit operator bool(Tournament t)
			{
				return !object.ReferenceEquals(t, null);
			}

			
			// Internal

			internal		LevelDesc				m_level;
			internal		FinalPrize				m_finalPrize;
			
			/// <summary>
			/// Refreshed from the server's joined flag on every update, unlike the level, times,
			/// prizes and join cost, which are set once.
			/// </summary>
			internal		bool					m_joined;
			
			private			string					m_id = string.Empty;

			internal		System.DateTime			m_startTime = new System.DateTime(0);
			internal		System.DateTime			m_endTime = new System.DateTime(0);
			
			internal		System.DateTime			m_resultsTime = new System.DateTime(0);
			internal		List<Prize>				m_prizes = new List<Prize>();
			/// <summary>
			/// Keyed by player id with the Facebook_ prefix already stripped.
			/// </summary>
			internal		Dictionary<string, Player> m_players = new Dictionary<string, Player>(50);
			
			internal		Money					m_joinCost = new Money(0, 0);
			
			
			// Private

			private int PlayerSorter(Player p1, Player p2)
			{
				// Returns a positive value when p1 scores lower, which puts higher scores first;
				// e.g. scores 5 and 9 compare as 1, so 9 is placed before 5.
				if (p1.score < p2.score) return 1;
				if (p1.score > p2.score) return -1;
				return 0;
			}
			
			/// <summary>
			/// Every phase check reads this UTC clock, which is why parsed tournament times are
			/// converted to UTC.
			/// </summary>
			private System.DateTime curTime { get { return dri.App.timeUTC; } }
		}
		
		/// <summary>
		/// One tournament participant; the constructor looks up Facebook data once, so name and
		/// picture reflect what Facebook.GetPlayerData returned at creation.
		/// </summary>
		public class Player
		{
			public enum PlaceState
			{
				None = 0,
				Stay,
				Up,
				Down
			}

			// Internal
			
			internal Player(string id, int score)
			{
				m_id = id;
				m_score = score;
				m_fbPlayer = Facebook.GetPlayerData(id);
			}
			
			
			// Public

			public string id { get { return m_id; } }

			/// <summary>
			/// Without Facebook data the name falls back to first name "Player" and an empty last
			/// name.
			/// </summary>
			public PlayerName name { get { return m_fbPlayer != null ? m_fbPlayer.name : new PlayerName("Player", string.Empty); } }

			public Texture picture { get { return m_fbPlayer != null ? m_fbPlayer.picture : null; } }
			
			public int score { get { return m_score; } }

			/// <summary>
			/// Set by LoadCurrentTournamentPlaces from the place stored at the previous update;
			/// None until then.
			/// </summary>
			public PlaceState rankState { get { return m_placeState; } }

			/// <summary>
			/// The local player is recognised by comparing with Facebook.meID on every read.
			/// </summary>
			public bool me { get { return m_id == Facebook.meID; } }

			public void SetScore(int score)
			{
				m_score = score;
			}

			public void SetPlaceState(PlaceState s)
			{
				m_placeState = s;
			}

			public static implicit operator bool(Player p)
			{
				return !object.ReferenceEquals(p, null);
			}
			
			
			// Private

			private string m_id = string.Empty;
			private int m_score;
			private PlaceState m_placeState;
			private Facebook.Player m_fbPlayer;
		}

		/// <summary>
		/// A reward for a range of places; the -1 defaults are overwritten by ParsePrize, which
		/// rejects entries missing any field.
		/// </summary>
		public class Prize
		{
			// Internal
			
			internal	Money				m_money = new Money(0, 0);
			internal	string				m_itemID = string.Empty;
			
			internal	int					m_fromPlace = -1;
			internal	int					m_toPlace = -1;


			// Public
			
			public	Money					money		{ get { return m_money; } }
			public	string					itemID		{ get { return m_itemID; } }

			public	int						fromPlace	{ get { return m_fromPlace;	} }
			public	int						toPlace		{ get { return m_toPlace; } }

			public static implicit operator bool(Prize p)
			{
				return !object.ReferenceEquals(p, null);
			}
		}

		/// <summary>
		/// The prize actually awarded to the local player; noPrize marks a finalPrize entry that
		/// failed parsing, and finalPlace is read from the tournament entry's finalPlace field.
		/// </summary>
		public class FinalPrize : Prize
		{
			// Internal
			
			internal	int					m_finalPlace;
			internal	bool				m_noPrize;
			
			
			// Public
			
			public	int						finalPlace	{ get { return m_finalPlace; } }
			public	bool					noPrize		{ get { return m_noPrize;	} }

			public static implicit operator bool(FinalPrize p)
			{
				return !object.ReferenceEquals(p, null);
			}
		}

		/// <summary>
		/// Returns a copy of the dictionary; the Tournament objects are shared.
		/// </summary>
		public static Dictionary<string, Tournament> tournaments { get { return new Dictionary<string, Tournament>(m_tournaments); } }

		/// <summary>
		/// Repeats its work until the level list loads, since m_initialized is set only after that;
		/// while it is false, ManualUpdate, Reset, GetTournament and SetTournamentScore do nothing.
		/// </summary>
		public static void Init()
		{
			if (m_initialized)
				return;

			m_prefs = dri.App.prefs.GetPrefs("multiplayer");
			
			// The saved current tournament ID is read before the level check, so it is loaded even
			// when initialization then stops.
			LoadCurrentTournament();
			
			m_levels = Resources.Load<MultiplayerLevels>("Common/MultiplayerLevels");
			if (m_levels == null || m_levels._TournamentLevels == null || m_levels._TournamentLevels.Length == 0)
				return;

			m_initialized = true;
		}

		/// <summary>
		/// Zeroing the passport makes the next ManualUpdate reparse server data as long as the
		/// server passport is nonzero; existing Tournament objects are kept and only their
		/// per-update fields are refreshed.
		/// </summary>
		public static void Reset()
		{
			if (m_initialized == false)
				return;

			m_serverPassport = 0;
			
			LoadCurrentTournament();
		}

		public static Tournament GetTournament(string tournamentID)
		{
			if (m_initialized == false || string.IsNullOrEmpty(tournamentID))
				return null;
			
			Tournament t = null;
			
			m_tournaments.TryGetValue(tournamentID, out t);
			
			return t;
		}

		/// <summary>
		/// A stored current ID wins outright and may yield null if that tournament is unknown.
		/// Otherwise the scan keeps tournaments that are alive or awaiting results and replaces the
		/// pick with one that started earlier and is joined or has the same joined flag; e.g. if a
		/// joined A at 10:00 is seen before an unjoined B at 9:00, A stays chosen.
		/// </summary>
		public static Tournament GetCurrentTournament()
		{
			Tournament t = null;

			if (string.IsNullOrEmpty(m_currentTournamentID) == false)
			{
				m_tournaments.TryGetValue(m_currentTournamentID, out t);
				return t;
			}
				
			foreach (var p in m_tournaments)
			{
				var cur = p.Value;
				
				if (cur.alive == false && cur.waitResults == false) continue;
				
				if (t == null)
				{
					t = p.Value;
					continue;
				}

				if (cur.m_startTime < t.m_startTime)
				{
					if (cur.joined || cur.joined == t.joined)
						t = cur;
				}
			}

			return t;
		}

		/// <summary>
		/// Joining needs a known tournament that is running now, not yet joined, and
		/// GameServer_Azure.canJoinToTournaments; initialization is not checked here.
		/// </summary>
		public static bool CanJoinTournament(string tournamentID)
		{
			if (string.IsNullOrEmpty(tournamentID))
				return false;

			Tournament t;
			if (m_tournaments.TryGetValue(tournamentID, out t) == false)
				return false;

			if (t.alive == false)
				return false;

			if (t.joined)
				return false;

			if (GameServer_Azure.canJoinToTournaments == false)
				return false;

			return true;
		}

		/// <summary>
		/// Clears the current tournament only when the claim is for it, and saves so the cleared ID
		/// persists.
		/// </summary>
		public static void OnClaimTournamentPrize(string tournamentID)
		{
			if (m_currentTournamentID == tournamentID)
			{
				m_currentTournamentID = string.Empty;
				SaveCurrentTournament();
			}
		}

		/// <summary>
		/// Changes memory only; the cleared ID reaches the prefs at the next SaveCurrentTournament.
		/// </summary>
		public static void DropCurrentTournament()
		{
			m_currentTournamentID = string.Empty;
		}

		/// <summary>
		/// Logs an error when another tournament is already current but still replaces it and
		/// saves.
		/// </summary>
		public static void SetJoinedTournament(string tournamentID)
		{
			if (string.IsNullOrEmpty(tournamentID))
				return;
			
			if (string.IsNullOrEmpty(m_currentTournamentID) == false)
				dri.App.Error("already joined to tournament " + m_currentTournamentID);

			m_currentTournamentID = tournamentID;
			SaveCurrentTournament();
		}

		/// <summary>
		/// The score is the survival value from the level's progress and states; it is posted to
		/// the server only when positive and higher than the local player's stored score.
		/// </summary>
		public static void SetTournamentScore(string tournamentID, Level level, LevelStates lstates)
		{
			if (m_initialized == false || level == null || lstates == null)
				return;
			
			Tournament t;
			if (m_tournaments.TryGetValue(tournamentID, out t) == false)
				return;
			
			if (t.joined == false)
				return;

			var levelProgress = LevelProgressHelper.GetProgress(level);
			var score = LevelProgressHelper.GetSurvivalValue(levelProgress, lstates);

			if (score <= 0) return;
			
			if (t.SetScore(score) == false)
				return;
			
			GameServer_Azure.SetTournamentScore(tournamentID, score);
			GameServerHelper.ForcePostMultiplayerData();
		}

		/// <summary>
		/// Reparses only when the server passport differs from the last one seen; the new passport
		/// is stored first, so missing data or a missing tournaments object is not retried until
		/// the server passport changes again.
		/// </summary>
		public static void ManualUpdate()
		{
			if (m_initialized == false)
				return;
			
			if (m_serverPassport != GameServer_Azure.multiplayerPassport)
			{
				m_serverPassport = GameServer_Azure.multiplayerPassport;

				var multiplayerData = GameServer_Azure.multiplayerData;

				if (multiplayerData == null)
					return;

				JsonData tours;
				if (multiplayerData.GetObject("tournaments", out tours) == false)
					return;

				foreach (var tje in tours.GetObjectEmumerator())
				{
					if (tje == null || tje.isPair == false)
						continue;

					string tourID;
					JsonData tourInfo;

					if (tje.GetPairKey(out tourID) == false || tje.GetPairValue_Object(out tourInfo) == false)
						continue;

					int version;
					if (tourInfo.GetInt("version", out version) == false) continue;
					// Entries with any other format version are skipped entirely.
					if (version != SUPPORTED_TOURNAMENT_VERSION) continue;
					
					// Is this data for platform ?
					string platforms;
					// platforms is a comma list; e.g. "android,dev" is skipped on any non-dev
					// build and otherwise kept only if it contains Platform.name.
					if (tourInfo.GetString("platforms", out platforms) == false) continue;
					var pl = new List<string>(platforms.Split(new char[]{ ',' }));

					if (App.devBuild == false && pl.Contains("dev")) continue;
					if (pl.Contains(Platform.name) == false) continue;

					string levelID, startTime, endTime, resultsTime;
					int jcCash, jcCoins;

					if (tourInfo.GetString("level", out levelID) == false ||
						tourInfo.GetString("startTime", out startTime) == false ||
						tourInfo.GetString("endTime", out endTime) == false ||
						tourInfo.GetString("resultsTime", out resultsTime) == false ||
						tourInfo.GetInt("joinCostCash", out jcCash) == false ||
						tourInfo.GetInt("joinCostCoins", out jcCoins) == false)
						continue;

					Tournament tour;
					// Level, times, join cost and prizes are set only when a tournament is first
					// seen; later updates change just joined, finalPrize and players.
					if (m_tournaments.TryGetValue(tourID, out tour) == false)
					{
						tour = new Tournament(tourID);

						// The local player is seeded with score 0 so GetMyPlace and SetScore find
						// them before the server lists them.
						if (Facebook.connected && Facebook.hasPlayer)
						{
							var me = new Player(Facebook.player.id, 0);
							tour.m_players.Add(me.id, me);
						}

						foreach (var l in m_levels._TournamentLevels)
						{
							if (l._LevelID != levelID)
								continue;

							tour.m_level = l;
							break;
						}
						
						// A tournament whose level is not in the level list, or whose times fail
						// to parse, is not added, so it is tried again at the next passport
						// change.
						if (tour.m_level == null)
							continue;
						
						if (System.DateTime.TryParse(startTime, out tour.m_startTime)	 == false ||
							System.DateTime.TryParse(endTime, out tour.m_endTime) == false ||
							System.DateTime.TryParse(resultsTime, out tour.m_resultsTime) == false)
							continue;

						// Converting to UTC matches curTime; values parsed without an offset are
						// treated as local time by ToUniversalTime.
						tour.m_startTime = tour.m_startTime.ToUniversalTime();
						tour.m_endTime = tour.m_endTime.ToUniversalTime();
						tour.m_resultsTime = tour.m_resultsTime.ToUniversalTime();
						

						tour.m_joinCost = new Money(jcCash, jcCoins);
						
						// fill prizes
						
						JsonData prizes;
						if (tourInfo.GetArray("prizes", out prizes))
						{
							foreach (var pje in prizes.GetArrayEmumerator())
							{
								Prize p = ParsePrize(pje.GetData(), null);
								if (p != null)
									tour.m_prizes.Add(p);
							}

							// Prizes end up ordered by ascending fromPlace.
							tour.m_prizes.Sort(PrizeSorter);
						}

						m_tournaments.Add(tourID, tour);
					}

					// update data
					tourInfo.GetBool("joined", out tour.m_joined);
					
					// fill finalPrize stuf
					tour.m_finalPrize = null;

					// finalPrize is rebuilt on every update: absent gives null, and an entry that
					// fails ParsePrize becomes a FinalPrize with noPrize set, so the two cases
					// stay distinguishable.
					JsonData finalPrize;
					if (tourInfo.GetObject("finalPrize", out finalPrize))
					{
						tour.m_finalPrize = ParsePrize(finalPrize, new FinalPrize()) as FinalPrize;
						if (tour.m_finalPrize == null)
						{
							tour.m_finalPrize = new FinalPrize();
							tour.m_finalPrize.m_noPrize = true;
						}

						tourInfo.GetInt("finalPlace", out tour.m_finalPrize.m_finalPlace);
					}
					
					// fill players
					tour.players.Clear();

					JsonData players;
					if (tourInfo.GetArray("players", out players))
					{
						foreach (var pje in players.GetArrayEmumerator())
						{
							var pData = pje.GetData();

							if (pData == null || pData.isObject == false)
								continue;
							
							string id;
							int score;

							if (pData.GetString("id", out id) == false ||
									pData.GetInt("score", out score) == false)
								continue;

							// Only ids with the Facebook_ prefix are kept, and the nine-character
							// prefix is stripped; e.g. Facebook_123 becomes 123.
							if (id.StartsWith("Facebook_") == false)
								continue;

							id = id.Substring(9);

							// update player
							Player p;

							// Server scores overwrite other players' scores, but the local
							// player's score is only raised, keeping a higher local score the
							// server has not yet reflected.
							if (tour.players.TryGetValue(id, out p))
							{
								if (p.me == false || p.score < score)
									p.SetScore(score);
							}
							else
							{
								p = new Player(id, score);
								tour.m_players.Add(p.id, p);
							}
						}
					}
				}

				// clear useless m_currentTournamentID
				if (m_tournaments.ContainsKey(m_currentTournamentID) == false)
					m_currentTournamentID = string.Empty;

				// load current places
				LoadCurrentTournamentPlaces();
				// Places are loaded from the previous save before this save overwrites them, so
				// the rank arrows compare against the order at the last update.
				SaveCurrentTournament();
			}
		}

		/// <summary>
		/// Fills the given instance, or a new Prize when null, so FinalPrize shares the parsing;
		/// all five fields are required, and cash above 100000 or coins above 100 rejects the entry
		/// with null.
		/// </summary>
		private static Prize ParsePrize(JsonData jp, Prize prize)
		{
			if (jp == null || jp.isObject == false)
				return null;
			
			if (prize == null)
				prize = new Prize();

			int cash, coins;
			
			if (jp.GetInt("fromPlace", out prize.m_fromPlace) == false ||
				jp.GetInt("toPlace", out prize.m_toPlace) == false ||
				jp.GetInt("cash", out cash) == false ||
				jp.GetInt("coins", out coins) == false ||
				jp.GetString("item", out prize.m_itemID) == false)
				return null;
			
			if (coins > 100 || cash > 100000)
				return null;
			
			prize.m_money = new Money(cash, coins);
			
			return prize;
		}

		// Tournament CurrentTournament
		
		private static void LoadCurrentTournament()
		{
			m_currentTournamentID = m_prefs.GetString(PREF_CURRENT_TOURNAMENT_ID);
		}

		/// <summary>
		/// Applies stored places only when the stored tournament ID equals the current tournament's
		/// id. Places are zero-based: a player missing from the store is marked Up, one now at a
		/// lower index Up, one at a higher index Down, and an unchanged place keeps its state; e.g.
		/// stored "2;0" and now index 0 gives Up.
		/// </summary>
		private static void LoadCurrentTournamentPlaces()
		{
			var tour = GetCurrentTournament();
			if (tour == null) return;

			string strTourID = m_prefs.GetString(PREF_CURRENT_TOURNAMENT_ID);
			string strPlaces = m_prefs.GetString(PREF_CURRENT_TOURNAMENT_PLACES);
			
			if (strTourID != tour.id)
				return;

			var jPlayers = JsonData.ParseJson(strPlaces);
			if (jPlayers == null || jPlayers.isObject == false) return;

			Dictionary<string, int[]> places = new Dictionary<string, int[]>();
			
			foreach (var jpe in jPlayers.GetObjectEmumerator())
			{
				if (jpe.isPair == false)
					continue;

				string id, pData;
				if (jpe.GetPairKey(out id) == false || jpe.GetPairValue_String(out pData) == false)
					continue;

				// Each value has the form place;rankState, and entries that do not split into two
				// integers are ignored.
				string[] ps = pData.Split(new char[]{ ';' });
				if (ps.Length != 2) continue;

				int sPlace1, sRankState;
				if (int.TryParse(ps[0], out sPlace1) == false || int.TryParse(ps[1], out sRankState) == false)
					continue;

				places[id] = new int[]{ sPlace1, sRankState };
			}

			
			// read current

			var l = tour.GetSortedPlayers();
			
			for (int i = 0, c = l.Count; i < c; i++)
			{
				var p = l[i];

				int[] data;
				if (places.TryGetValue(p.id, out data) == false)
				{
					p.SetPlaceState(Multiplayer.Player.PlaceState.Up);
					continue;
				}
				
				if (i != data[0])
				{
					p.SetPlaceState(i < data[0] ? Multiplayer.Player.PlaceState.Up : Multiplayer.Player.PlaceState.Down);
				}
			}
		}

		/// <summary>
		/// Writes the ID, then the current places, then flushes all app prefs.
		/// </summary>
		private static void SaveCurrentTournament()
		{
			// Prefs setters take the value first and the key after.
			m_prefs.SetString(m_currentTournamentID, PREF_CURRENT_TOURNAMENT_ID);
			SaveCurrentTournamentPlaces();

			dri.App.prefs.Save();
		}

		/// <summary>
		/// Writes a JSON object mapping each player id to its zero-based sorted index and its
		/// rankState as an integer, e.g. {"123":"0;2"}; with no current tournament the stored
		/// places are emptied.
		/// </summary>
		private static void SaveCurrentTournamentPlaces()
		{
			var tour = GetCurrentTournament();
			if (tour == null)
			{
				m_prefs.SetString(string.Empty, PREF_CURRENT_TOURNAMENT_PLACES);
				return;
			}
			
			JsonWriter	jw = new JsonWriter();

			jw.WriteElement_Object();

			// write current
			
			var players = tour.GetSortedPlayers();

			for (int i = 0; i < players.Count; i++)
			{
				var p = players[i];
				
				// save place and rankState
				jw.WritePair_String(p.id, i.ToString() + ';' + (int)p.rankState);
			}
			
			jw.EndObject();

			m_prefs.SetString(jw.ToString(), PREF_CURRENT_TOURNAMENT_PLACES);
		}

		/// <summary>
		/// Sorts ascending by fromPlace; prizes with equal fromPlace have no defined order.
		/// </summary>
		private static int PrizeSorter(Prize p1, Prize p2)
		{
			if (p1.fromPlace < p2.fromPlace) return -1;
			if (p1.fromPlace > p2.fromPlace) return 1;
			return 0;
		}
		
		// Private

		private const int SUPPORTED_TOURNAMENT_VERSION = 1;

		private static MultiplayerLevels	m_levels;
		private static PlayerPreferences.Prefs m_prefs;
		private static Dictionary<string, Tournament> m_tournaments = new Dictionary<string, Tournament>();
		private static string				m_currentTournamentID = string.Empty;

		/// <summary>
		/// Last GameServer_Azure.multiplayerPassport processed; 0 means nothing has been processed
		/// yet.
		/// </summary>
		private static	int					m_serverPassport = 0;
		private static 	bool 				m_initialized = false;

		private const	string				PREF_CURRENT_TOURNAMENT_ID = "currentTournamentID";
		private const	string				PREF_CURRENT_TOURNAMENT_PLACES = "currentTournamentPlaces";
	} // class Multiplayer
} // namespace dr
