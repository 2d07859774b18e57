/*
 * Keeps a snapshot of Facebook friends' game data from GameServer_Azure (rank, suit, weapon, items
 * and best level scores) and persists it in the "scores_facebook" prefs. Init loads the saved
 * snapshot. ManualUpdate rebuilds it whenever the server's opponents passport changes and the
 * friend list is available, carrying rank arrows and the items-changed flag over from the previous
 * snapshot. After each rebuild the data is saved and the public passport is incremented so readers
 * can tell the set has changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace dr
{
	public class Opponents
	{
		/// <summary>
		/// One friend's data; Opponents writes the internal fields directly, while rank state, rank
		/// place and the items-changed flag are set by callers and carried across rebuilds.
		/// </summary>
		public class Opponent
		{
			public enum RankState
			{
				None = 0,
				Stay,
				Up,
				Down
			}
			
			// Internal
			
			internal	Facebook.Player			m_player;
			internal	int						m_rank;
			internal	RankState				m_rankState;
			internal	bool					m_itemsChanged;

			internal	Dictionary<string, int>	m_levels = new Dictionary<string, int>(16);
			internal	PlayerName				m_name = new PlayerName(string.Empty, string.Empty);
			
			internal	string					m_suit = string.Empty;
			internal	string					m_weapon = string.Empty;
			internal	string[]				m_weaponUpgrades = new string[0];
			internal	string[]				m_funItems = new string[0];

			/// <summary>
			/// Stays -1 until a place is assigned through SetRankPlace or loaded from prefs.
			/// </summary>
			internal	int						m_rankPlace = -1;

			internal	Opponent(PlayerName pn)
			{
				m_name = pn;
			}
			
			/// <summary>
			/// Stores the passed arrays and score dictionary as given, without copying them.
			/// </summary>
			public 		Opponent		(PlayerName pn,
										 Facebook.Player player,
										 int rank,
										 string suit, string weapon,
										 string[] weaponUpgrades, string[] funItems,
										 Dictionary<string, int> scores)
			{
				m_name = pn;
				m_player = player;
				
				m_levels = scores;
				m_rank = rank;
				m_suit = suit;
				m_weapon = weapon;
				m_weaponUpgrades = weaponUpgrades;
				m_funItems = funItems;
			}

			internal void SetItemsChanged(bool f) { m_itemsChanged = f; }
			
			// Public
			
			public	Dictionary<string, int>	levelScores { get { return new Dictionary<string, int>(m_levels); } }
			
			public	PlayerName				name		{ get { return m_name; } }
			public	Texture					picture		{ get { return m_player ? m_player.picture : null; } }
			public	int						rank		{ get { return m_rank; } }
			public	string					suit		{ get { return m_suit; } }
			public	string					weapon		{ get { return m_weapon; } }
			public	string[]				weaponUpgrades { get { return m_weaponUpgrades; } }
			public	string[]				funItems	{ get { return m_funItems; } }
			
			public	RankState				rankState	{ get { return m_rankState; } }
			public	int						rankPlace	{ get { return m_rankPlace; } }
			
			public	bool					itemsChanged{ get { return m_itemsChanged; } }


			/// <summary>
			/// Returns -1 for a level with no stored score; Load keeps only positive scores, so -1
			/// never collides with a saved value.
			/// </summary>
			public	int						GetLevelScore		(string levelID)
			{
				int score;
				if (m_levels.TryGetValue(levelID, out score))
					return score;

				return -1;
			}
			
			public void	DropItemsChanged()
			{
				m_itemsChanged = false;
			}
	
			public void SetRankState(RankState s)
			{
				m_rankState = s;
			}
			
			public void SetRankPlace(int place)
			{
				m_rankPlace = place;
			}
		}
		
		public	int						passport	{ get { return m_passport; } }
		/// <summary>
		/// A new dictionary per call; the Opponent objects are shared.
		/// </summary>
		public Dictionary<string, Opponent> opponents { get { return new Dictionary<string, Opponent>(m_opponents); } }

		/// <summary>
		/// Load runs once, right after the prefs section is obtained.
		/// </summary>
		public void			Init				()
		{
			if (m_initialized)
				return;

			m_prefs = dri.App.prefs.GetPrefs("scores_facebook");
			m_initialized = true;
			
			Load();
		}
		
		/// <summary>
		/// Returns -1 before Init, for null arguments, or for an unknown opponent or level.
		/// </summary>
		public int			GetLevelScore		(string opponentID, string levelID)
		{
			if (m_initialized == false ||
			    opponentID == null || levelID == null)
				return -1;
			
			Opponent oppo;
			if (m_opponents.TryGetValue(opponentID, out oppo) == false)
				return -1;
			
			return oppo.GetLevelScore(levelID);
		}

		/// <summary>
		/// Friends missing from Facebook.friends are dropped, because the rebuilt dictionary
		/// replaces the old one as a whole.
		/// </summary>
		public void			ManualUpdate		()
		{
			if (m_initialized == false)
				return;

			if (m_serverPassport != GameServer_Azure.opponetsPassport && Facebook.hasFriendList)
			{
				m_serverPassport = GameServer_Azure.opponetsPassport;

				Dictionary<string, Opponent> ops = new Dictionary<string, Opponent>(m_opponents.Count);
				Dictionary<string, Facebook.Player> players = Facebook.friends;
				
				foreach (var kvp in GameServer_Azure.opponentDatas)
				{
					Facebook.Player player = null;
					if (players.TryGetValue(kvp.Key, out player) == false)
						continue;
					
					player.RequestPicture();

					GameServer_Azure.PlayerData pd = kvp.Value;

					Opponent oppo;
					if (ops.TryGetValue(kvp.Key, out oppo) == false)
					{
						oppo = new Opponent(player.name);
						ops.Add(kvp.Key, oppo);

						Opponent oldOppo;
						// For a friend seen before, rank state and place carry over, and
						// itemsChanged becomes true if it was already set or the suit, weapon or
						// fun items differ; weapon upgrades are not compared. The flag then stays
						// set until DropItemsChanged.
						if (m_opponents.TryGetValue(kvp.Key, out oldOppo))
						{
							oppo.SetRankState(oldOppo.rankState);
							oppo.SetRankPlace(oldOppo.rankPlace);
							oppo.SetItemsChanged(oldOppo.itemsChanged || oldOppo.suit != pd.suit ||
							                     	oldOppo.weapon != pd.weapon ||
							                     	FunItemsEquals(oldOppo.funItems, pd.funItems) == false);
						}
					}

					oppo.m_player = player;
					oppo.m_rank = pd.rank;
					oppo.m_suit = pd.suit;
					oppo.m_weapon = pd.weapon;
					oppo.m_weaponUpgrades = pd.weaponUpgrades;
					oppo.m_funItems = pd.funItems;

					// The level dictionary of a newly built opponent starts empty, so the
					// missing-key default of 0 means only scores above zero are stored; e.g. a
					// server score of 0 is skipped.
					foreach (KeyValuePair<string, int> kvpScore in kvp.Value.levelScores)
					{
						int oldScore = 0;
						oppo.m_levels.TryGetValue(kvpScore.Key, out oldScore);

						if (oldScore < kvpScore.Value)
							oppo.m_levels[kvpScore.Key] = kvpScore.Value;
					}
				}

				m_opponents = ops;
				
				Save();
				// Incremented only after a rebuild, so an unchanged passport means the opponent
				// set is unchanged.
				++m_passport;

				DR_STAT.LogFBFriends(m_opponents.Count);
			}
		}
		
		// PRIVATE

		private const		string					PREF_OPPONENT_COUNT		= "opponentCount";
		
		/// <summary>
		/// Per-opponent keys are suffixed with the opponent index, and level keys also with the
		/// level index.
		/// </summary>
		private const		string					PREF_OP_ID				= "opponentID";
		private const		string					PREF_OP_LEVEL_COUNT		= "opponentLevelCount";
		private const		string					PREF_OP_LEVEL_ID		= "opponentLevelID";
		private const		string					PREF_OP_LEVEL_SCORE		= "opponentLevelScore";
		private const		string					PREF_OP_RANK			= "opRank";
		private const		string					PREF_OP_RANK_PLACE		= "opRankPlace";
		private const		string					PREF_OP_RANK_STATE		= "opRankState";
		private const		string					PREF_OP_SUIT			= "opSuit";
		private const		string					PREF_OP_WEAPON			= "opWeapon";
		private const		string					PREF_OP_WEAPON_UPGRS	= "opWeaponUpgrs";
		private const		string					PREF_OP_FUN_ITEMS		= "opFunItems";
		private const		string					PREF_FIRST_OP_NAME		= "firstOpponentName";
		private const		string					PREF_LAST_OP_NAME		= "lastOpponentName";
		
		
		private 			PlayerPreferences.Prefs	m_prefs;
		
		private				int						m_passport;
		private				int						m_serverPassport;
		private 			bool 					m_initialized;
		
		private				Dictionary <string, Opponent>	m_opponents			= new Dictionary<string, Opponent>(16);

		/// <summary>
		/// Reads entries up to the saved count and skips those with an empty ID. Splitting an empty
		/// saved string yields one empty element, which FunItemsEquals treats as empty. Levels with
		/// empty IDs or scores of 0 or less are skipped.
		/// </summary>
		private void Load()
		{
			m_opponents.Clear();
			
			int opponentCount = m_prefs.GetInt(PREF_OPPONENT_COUNT);
			for (int i = 0; i < opponentCount; ++i)
			{
				string index = i.ToString();
				string opID = m_prefs.GetString(PREF_OP_ID, index);
				if (string.IsNullOrEmpty(opID))
					continue;

				string fn = m_prefs.GetString(PREF_FIRST_OP_NAME, index);
				string ln = m_prefs.GetString(PREF_LAST_OP_NAME, index);

				Opponent oppo = new Opponent(new PlayerName(fn, ln));
				oppo.m_rank = m_prefs.GetInt(PREF_OP_RANK, index);
				oppo.m_suit = m_prefs.GetString(PREF_OP_SUIT, index);
				oppo.m_weapon = m_prefs.GetString(PREF_OP_WEAPON, index);
				oppo.m_weaponUpgrades = m_prefs.GetString(PREF_OP_WEAPON_UPGRS, index).Split(new char[]{ ',' });
				oppo.m_funItems = m_prefs.GetString(PREF_OP_FUN_ITEMS, index).Split(new char[]{ ',' });
				oppo.m_rankPlace = m_prefs.GetInt(PREF_OP_RANK_PLACE, index);
				// The stored integer is cast back without a range check, so it must follow
				// RankState's numbering.
				oppo.m_rankState = (Opponent.RankState)m_prefs.GetInt(PREF_OP_RANK_STATE, index);

				int levelCount = m_prefs.GetInt(PREF_OP_LEVEL_COUNT, index);

				for (int k = 0; k < levelCount; ++k)
				{
					string keyIndex = k.ToString();
					string levelID = m_prefs.GetString(PREF_OP_LEVEL_ID, index, keyIndex);
					int score		= m_prefs.GetInt(PREF_OP_LEVEL_SCORE, index, keyIndex);

					if (levelID.Length == 0 || score <= 0)
						continue;

					oppo.m_levels.Add(levelID, score);
				}
				
				m_opponents.Add(opID, oppo);
			}
		}

		/// <summary>
		/// Writes every opponent under consecutive indexes from 0 in dictionary order; keys left
		/// from a larger earlier set remain but are ignored because Load stops at the saved count.
		/// This method does not call dri.App.prefs.Save.
		/// </summary>
		public void Save()
		{
			if (m_initialized == false)
				return;

			m_prefs.SetInt(m_opponents.Count, PREF_OPPONENT_COUNT);

			int i = 0;
			foreach  (var opPair in m_opponents)
			{
				string index = i.ToString();
				var op = opPair.Value;

				// Arrays are stored comma-joined, the inverse of the Split in Load; e.g. {a, b}
				// becomes a,b.
				string swu = string.Empty;
				foreach (string wu in op.weaponUpgrades)
				{
					if (swu.Length > 0)
						swu += ',';

					swu += wu;
				}

				string sfi = string.Empty;
				foreach (string fi in op.funItems)
				{
					if (sfi.Length > 0)
						sfi += ',';

					sfi += fi;
				}


				m_prefs.SetString(opPair.Key, PREF_OP_ID, index);
				m_prefs.SetString(op.name.firstName, PREF_FIRST_OP_NAME, index);
				m_prefs.SetString(op.name.lastName, PREF_LAST_OP_NAME, index);
				m_prefs.SetInt(op.rank, PREF_OP_RANK, index);
				m_prefs.SetString(op.suit, PREF_OP_SUIT, index);
				m_prefs.SetString(op.weapon, PREF_OP_WEAPON, index);
				m_prefs.SetString(swu, PREF_OP_WEAPON_UPGRS, index);
				m_prefs.SetString(sfi, PREF_OP_FUN_ITEMS, index);
				
				// state data
				
				m_prefs.SetInt(op.rankPlace, PREF_OP_RANK_PLACE, index);
				m_prefs.SetInt((int)op.rankState, PREF_OP_RANK_STATE, index);

				m_prefs.SetInt(opPair.Value.m_levels.Count, PREF_OP_LEVEL_COUNT, index);

				int j = 0;
				foreach (var lPair in opPair.Value.m_levels)
				{
					string keyIndex = j.ToString();
					m_prefs.SetString(lPair.Key, PREF_OP_LEVEL_ID, index, keyIndex);
					m_prefs.SetInt(lPair.Value, PREF_OP_LEVEL_SCORE, index, keyIndex);
					++j;
				}

				++i;
			}
		}

		/// <summary>
		/// Treats null, an empty array and a single empty string as the same empty list, then
		/// compares element by element in order; e.g. {"a","b"} and {"b","a"} differ.
		/// </summary>
		private static bool FunItemsEquals(string[] a1, string[] a2)
		{
			if (object.ReferenceEquals(a1, a2))
				return true;

			if (a1 == null || a1.Length == 0 || (a1.Length == 1 && string.IsNullOrEmpty(a1[0])))
				if (a2 == null || a2.Length == 0 || (a2.Length == 1 && string.IsNullOrEmpty(a2[0])))
					return true;

			if (a1.Length != a2.Length)
				return false;

			for (int i = 0; i < a1.Length; i++)
				if (a1[i] != a2[i])
					return false;

			return true;
		}
	}
}
