/*
 * Shows the local player and opponents as scrollable rank rows, up to 100 of them. GetPlayers
 * builds the list: it adds the local player as an Opponent and ranks each level's scores. Each
 * top-three finish counts as a place and, where level progress allows, a cup; the list is then
 * sorted. Init draws a row per player, records moves since each stored place, offers uncollected
 * rewards, then sets scrolling and edge fading. The other methods serve later UI events.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using dr;
using dr.ui;
using ui;
using dri;
using Opponent = dr.Opponents.Opponent;

public class Widget_Ranks : Widget
{
	public StaticText.InspectorParams _PlaceNumber;
	public InspectorRect _PlayerPicture;
	public ui.Image.InspectorParams2 _PlayerPictureBack;
	public StaticText.InspectorParams _PlayerName;
	public dr.ui.Fonts.FontStyle _MeNameFontStyle;
	public int _MaxPlayerNameLength;
	public StaticText.InspectorParams _PlayerRank;
	public ui.Image.InspectorParams2[] _Place;
	public ui.Image.InspectorParams2[] _PlaceZero;
	public StaticText.InspectorParams[] _PlaceCount;
	public ui.Image.InspectorParams2[] _Cup;
	public ui.Image.InspectorParams2[] _CupZero;
	public StaticText.InspectorParams[] _CupCount;
	public ui.Image.InspectorParams2 _Highlight;
	public ui.TextButton.InspectorParams2 _PlayerSelectArea;

	public ui.TextButton.InspectorParams2 _ButtonCollectReward;
	public ui.Image.InspectorParams2 _Reward;
	public ui.StaticText.InspectorParams _RewardPromptText;
	public ui.Image.InspectorParams2 _RewardPrompt;
	
	public int _RowDistance;
	public int meIndex { get{ return m_meIndex; } }

	public int _FadeHeight;

	public ui.Image.InspectorParams2 _ArrowUp;
	public ui.Image.InspectorParams2 _ArrowDown;
	public ui.Image.InspectorParams2 _Mark;

	/// <summary>
	/// This is the sorted list from GetPlayers. A row index in Init equals the list index, which
	/// selectPlayer events and GetPlayerData rely on.
	/// </summary>
	List<Player> m_players;
	int m_meIndex;
	float m_highlightY;
	ui.Image m_highlight;
	PlayerPreferences.Prefs m_prefs;
	RectHelper m_widgetRect;

	public void Init(InspectorPos placement, Rect relative, Layer layer)
	{
		if (layer == null)
			return;

		m_widgetRect = new RectHelper();
		m_widgetRect.Init(placement, _Width, _Height, relative);
		Rect full = m_widgetRect.rect;
		m_widgetRect.MoveToOrigin();

		m_highlight = m_widgetRect.CreateImage(_Highlight, layer);
		m_highlightY = m_highlight.rect.y;
		m_highlight.visible = false;

		// This must match the key GetPlayers gives the local player, including the same fallback,
		// or no row is recognised as the local player.
		string myPlayerID = Facebook.hasPlayer ? System.Convert.ToString(Facebook.player.id) : "playerID";

		m_players = GetPlayers();
		m_prefs = App.prefs.GetPrefs("rankWidget");

		// Only the first 100 sorted players get rows, and only they receive a new stored place.
		int maxPlayers = Mathf.Min(m_players.Count, 100);

		int rewardRows = 0;
		int meinRows = 0;
		for (int i = 0; i < maxPlayers; ++i)
		{
			Player p = m_players[i];
			// A stored place that differs from this index means a move. An old place of -1 gives
			// Stay, a larger old place gives Up, and a smaller one gives Down; for example, old 4
			// and now 2 is Up. The new index is then stored.
			if (p.data.rankPlace != i)
			{
				if (p.data.rankPlace == -1)
					p.data.SetRankState(Opponent.RankState.Stay);
				else
					p.data.SetRankState((p.data.rankPlace > i) ? Opponent.RankState.Up : Opponent.RankState.Down);
				p.data.SetRankPlace(i);
			}

			// The arrow reflects the state just set or the one kept from before. Stay draws no
			// arrow.
			switch (p.data.rankState)
			{
			case Opponent.RankState.Up:
				m_widgetRect.CreateImage(_ArrowUp, layer);
				break;
			case Opponent.RankState.Down:
				m_widgetRect.CreateImage(_ArrowDown, layer);
				break;
			}
			
			bool isMe = p.playerID == myPlayerID;
			bool rewardPending = false;
			if (isMe)
			{
				m_meIndex = i;
				HightlightLine(i);

				// The local player's Opponent is rebuilt on every GetPlayers call, so its state
				// and place are kept in prefs instead.
				m_prefs.SetInt((int)p.data.rankState, "rankState");
				m_prefs.SetInt(p.data.rankPlace, "rankPlace");
			}
			else
			{
				// Other players get a reward image and collect button until CollectReward marks
				// their ID. The event carries the RewardCollect so both can be hidden.
				if (!m_prefs.GetBool("rewardCollected", p.playerID))
				{
					RewardCollect reward = new RewardCollect();
					reward.id = p.playerID;
					reward.image = m_widgetRect.CreateImage(_Reward, layer);
					reward.button = m_widgetRect.CreateButton(_ButtonCollectReward, new ui.Event("collectReward_ranksWidget", reward), layer);
					rewardPending = true;
				}
			}

			// The mark flags changed items. HightlightLine hides it and drops the flag.
			if (p.data.itemsChanged)
				p.mark = m_widgetRect.CreateImage(_Mark, layer);
			m_widgetRect.CreateText((i + 1).ToString(), _PlaceNumber, layer);
			m_widgetRect.CreateText(p.data.name.GetName(_MaxPlayerNameLength), isMe ? _MeNameFontStyle : _PlayerName._Font, _PlayerName._Pos, layer);
			m_widgetRect.CreateText(p.data.rank.ToString(), _PlayerRank, layer);
			m_widgetRect.CreateImage(_PlayerPictureBack, layer);
			if (p.data.picture)
			{
				Texture pic = p.data.picture;
				m_widgetRect.CreateImage(pic, _PlayerPicture, new Rect(0, 0, pic.width, pic.height), layer);
			}
			
			// All three place arrays must hold exactly three entries, or the place columns are
			// skipped together with their row advance.
			if (_Place != null && _Place.Length == 3 && _PlaceZero != null && _PlaceZero.Length == 3 && _PlaceCount != null && _PlaceCount.Length == 3)
			{
				for (int j = 0; j < 3; ++j)
				{
					// A pending reward replaces this row's place and cup slots, but the positions
					// still advance so later rows stay aligned.
					if (!rewardPending)
					{
						int pl = p.places[j];
						if (pl == 0) m_widgetRect.CreateImage(_PlaceZero[j], layer);
						else
						{
							m_widgetRect.CreateImage(_Place[j], layer);
							m_widgetRect.CreateText(pl.ToString(), _PlaceCount[j], layer);
						}
					}					
					_Place[j]._Position._Y += _RowDistance;
					_PlaceZero[j]._Position._Y += _RowDistance;
					_PlaceCount[j]._Pos._Y += _RowDistance;
				}
			}
			
			if (_Cup != null && _Cup.Length == 3 && _CupZero != null && _CupZero.Length == 3 && _CupCount != null && _CupCount.Length == 3)
			{
				for (int j = 0; j < 3; ++j)
				{
					if (!rewardPending)
					{
						int cup = p.cups[j];
						if (cup == 0) m_widgetRect.CreateImage(_CupZero[j], layer);
						else 
						{
							m_widgetRect.CreateImage(_Cup[j], layer);
							m_widgetRect.CreateText(cup.ToString(), _CupCount[j], layer);
						}
					}
					_Cup[j]._Position._Y += _RowDistance;
					_CupZero[j]._Position._Y += _RowDistance;
					_CupCount[j]._Pos._Y += _RowDistance;
				}
			}

			TextButton btn = m_widgetRect.CreateButton(_PlayerSelectArea, new ui.Event("selectPlayer_ranksWidget", i), layer);
			btn.visible = false;

			// Each inspector position moves down one row so the next iteration draws below it.
			// These are the component's own fields, so the offsets remain after Init.
			_PlaceNumber._Pos._Y += _RowDistance;
			_PlayerName._Pos._Y += _RowDistance;
			_PlayerRank._Pos._Y += _RowDistance;
			_PlayerPicture.rect.y += _RowDistance;
			_PlayerPictureBack._Position._Y += _RowDistance;
			_PlayerSelectArea._Position._Y += _RowDistance;
			_ArrowUp._Position._Y += _RowDistance;
			_ArrowDown._Position._Y += _RowDistance;
			_Mark._Position._Y += _RowDistance;
			_Reward._Position._Y += _RowDistance;
			_ButtonCollectReward._Position._Y += _RowDistance;
			_RewardPromptText._Pos._Y += _RowDistance;
			_RewardPrompt._Position._Y += _RowDistance;
		}

		App.opponents.Save();

		m_widgetRect.CreateText(_RewardPromptText, layer);
		m_widgetRect.CreateImage(_RewardPrompt, layer);

		// This is one row's scaled height, found by scaling _RowDistance with the picture's
		// alignment and scale. The scroll content height is that times the row count.
		int rowHeight = (int)UI.CalcRect(new Rect(0, 0, 0, _RowDistance), _PlayerPicture.HAlign, _PlayerPicture.VAlign, _PlayerPicture._Scale).height;
		Rect scrollRect = new Rect(0, 0, m_widgetRect.rect.width, rowHeight * (maxPlayers + rewardRows));
		layer.SetScroller(scrollRect, full, 0.4f);

		// An offset under three rows keeps the list at the top. Otherwise the list scrolls up by
		// that many rows.
		if (meinRows < 3) meinRows = 0;
		layer.scroller.SetXY(0, -meinRows * _RowDistance);

		// _FadeEdges packs the viewport top minus the fade band and the viewport bottom as
		// fractions of screen height, each paired with screenHeight/fadeHeight. Example: screen
		// 1000, fade 50, viewport y 200, height 600 gives (0.15, 20, 0.8, 20).
		float fadeHeight = UI.CalcRect(new Rect(0, 0, 0, _FadeHeight), placement._HAlign, placement._VAlign, placement._Scale).height;
		Rect vp = full;
		float vpInvHeight = 1f / UI.screenRect.height;
		float scale = UI.screenRect.height / fadeHeight;
		Vector4 fadeEdges = new Vector4((vp.y - fadeHeight) * vpInvHeight, scale, (vp.y + vp.height) * vpInvHeight, scale);
		layer.SetMaterialProperty("_FadeEdges", fadeEdges);
	}

	/// <summary>
	/// Returns false for other param types or an ID already marked. Otherwise it stores the ID as
	/// collected, hides the button and image, and returns true.
	/// </summary>
	public bool CollectReward(System.Object p)
	{
		if (!(p is RewardCollect))
			return false;

		RewardCollect reward = p as RewardCollect;
		if (m_prefs.GetBool("rewardCollected", reward.id))
			return false;

		m_prefs.SetBool(true, "rewardCollected", reward.id);

		if (reward.button != null)
		{
			reward.button.enabled = false;
			reward.button.visible = false;
		}
		if (reward.image != null)
		{
			reward.image.visible = false;
		}

		return true;
	}

	class RewardCollect
	{
		public string id;
		public TextButton button;
		public ui.Image image;
	}

	static List<Player> GetPlayers()
	{
		PlayerPreferences.Prefs prefs = App.prefs.GetPrefs("rankWidget");
		Opponent.RankState rankState = (Opponent.RankState)prefs.GetInt("rankState");
		int rankPlace = prefs.GetInt("rankPlace");
		
		List<Player> players = new List<Player>(32);
		string myPlayerID = "playerID";
		Dictionary<string, Opponent> opponents = App.opponents.opponents;
        if (Facebook.hasPlayer)
		{
			myPlayerID = Convert.ToString(Facebook.player.id);
		}
		Opponent data = null;
		
		Suit mySuit = App.globalParams.GetSuitByUID(App.account.equippedSuit);
		dr.Weapon myWeapon = App.account.equippedWeapon.weapon;
		List<string> myUpgrades = new List<string>();
		foreach (var entry in App.account.GetEquippedWeaponUpgrades())
		{
			dr.WeaponUpgrade upgrade = App.globalParams.GetWeaponUpgradeByUID(entry.Value);
			if (upgrade)
				myUpgrades.Add(upgrade._WeaponUpgadeID);
		}

		List<string> myFunItems = new List<string>();
		foreach (var entry in App.account.GetEquippedFunItems())
		{
			dr.FunItem item = App.globalParams.GetFunItemByUID(entry.Value);
			if (item)
				myFunItems.Add(item._ItemID);
		}

		data = new Opponent(App.scores.playerName, Facebook.player, App.account.mission.rank, mySuit ? mySuit._SuitID : string.Empty, myWeapon ? myWeapon._WeaponID : string.Empty, myUpgrades.ToArray(), myFunItems.ToArray(), App.scores.GetTopScores());
		data.SetRankState(rankState);
		data.SetRankPlace(rankPlace);
		opponents.Add(myPlayerID, data);
		
		// Groups every player's scores by level ID. Each list is then sorted with the highest
		// score first.
		Dictionary<string, List<PlayerScore>> levels = new Dictionary<string, List<PlayerScore>>(opponents.Count);
		foreach (var entry in opponents)
		{
			Opponent opponent = entry.Value;
			string key = entry.Key;
			foreach (var score in opponent.levelScores)
			{
				List<PlayerScore> playerScores = null;
				string levelID = score.Key;
				if (!levels.TryGetValue(levelID, out playerScores))
				{
					playerScores = new List<PlayerScore>();
					levels.Add(levelID, playerScores);                   
				}
				playerScores.Add(new PlayerScore(key, opponent, score.Value));
            }
        }
		
        foreach (var entry in levels)
        {
            entry.Value.Sort(PlayerSorter);
        }
		
		Dictionary<string, Player> playerss = new Dictionary<string, Player>();

		Dictionary<string, dr.LevelProgress> plevels = new Dictionary<string, dr.LevelProgress>();

		foreach (var entry in levels)
		{
			List<PlayerScore> levelScores = entry.Value;
			// Only each level's top three count, and position i adds to places[i]. Being first
			// twice and third once gives {2, 0, 1}.
			int maxPlacements = Mathf.Min(levelScores.Count, 3);
			for (int i = 0; i < maxPlacements; ++i)
			{
				PlayerScore playerScore = levelScores[i];
				Player p = null;
				
				if (!playerss.TryGetValue(playerScore.playerID, out p))
				{
					p = new Player();
					p.playerID = playerScore.playerID;
					p.data = playerScore.opponent;
					playerss.Add(playerScore.playerID, p);
					players.Add(p);

				}
				p.places[i]++;
				
				dr.LevelProgress progress;
				string levelID = entry.Key;
				if (!plevels.TryGetValue(levelID, out progress))
				{
					progress = LevelProgressHelper.GetProgress(App.account.GetLevelByID(levelID));
					// A level without progress still counts the place but gives no cup. It is
					// looked up again for each of its entries.
					if (!progress)
					{
						continue;
					}
					plevels.Add(levelID, progress);
				}
				
				int cup = LevelProgressHelper.GetCupNumber(progress, playerScore.score);
				
				// Cup numbers run from bronze 0 to gold 2 and are stored reversed, so cups[0]
				// counts gold and sorts first.
				switch (cup)
				{
				case 0: p.cups[2]++; break;
				case 1: p.cups[1]++; break;
				case 2: p.cups[0]++; break;
				}
			}
		}

		// Players with no top-three finish are added with all counts at zero.
		foreach (var entry in opponents)
		{
			string key = entry.Key;
			if (playerss.ContainsKey(key))
				continue;

			Opponent opponent = entry.Value;
			Player p = new Player();
			p.playerID = key;
			p.data = opponent;
			playerss.Add(p.playerID, p);
			players.Add(p);
		}
		
		players.Sort(PlayerSorter);

		return players;
	}

	/// <summary>
	/// Counts each player whose known stored place differs from their current sorted index, plus
	/// each player with changed items. One player can add two.
	/// </summary>
	public static int GetChangesCount()
	{
		List<Player> players = GetPlayers();
		
		int maxPlayers = players.Count;
		int count = 0;
		for (int i = 0; i < maxPlayers; ++i)
		{
			Player p = players[i];
			if (p.data.rankPlace != -1 && (p.data.rankPlace != i))
				count++;
			if (p.data.itemsChanged)
				count++;
		}
		return count;
	}
	
	public void HightlightLine(int lineNumber)
	{
		if (lineNumber < 0)
		{
			m_highlight.visible = false;
			return;
		}
		
		Rect rect = m_highlight.rect;
		rect.y = m_highlightY + _RowDistance * lineNumber * UI.GetScaleV(_Highlight._Position._Scale);
		m_highlight.SetRect(rect);
		
		m_highlight.visible = true;

		if (lineNumber < m_players.Count)
		{
			m_players[lineNumber].data.DropItemsChanged();
			if (m_players[lineNumber].mark != null)
				m_players[lineNumber].mark.visible = false;
		}
	}

	public Opponent GetPlayerData(int index)
	{
		return (index >= 0 && index < m_players.Count) ? m_players[index].data : null;
	}
	
	/// <summary>
	/// Sorts by rank, then first, second and third places, then gold, silver and bronze cups, with
	/// the higher value first each time. Compare returns -1 when a is larger.
	/// </summary>
	static int PlayerSorter(Player p1, Player p2)
	{
		int cmp = Compare(p1.data.rank, p2.data.rank);
		if (cmp != 0)
			return cmp;
		for (int i = 0; i < 3; ++i)
		{
			cmp = Compare(p1.places[i], p2.places[i]);
			if (cmp != 0)
				return cmp;
		}
		for (int i = 0; i < 3; ++i)
		{
			cmp = Compare(p1.cups[i], p2.cups[i]);
			if (cmp != 0)
				return cmp;
		}
		return 0;
	}
	
	static int PlayerSorter(PlayerScore p1, PlayerScore p2)
	{
		if (p1.score > p2.score) return -1;
		if (p1.score < p2.score) return 1;
		return 0;
	}
	
	static int Compare(int a, int b)
	{
		if (a > b)
			return -1;
		if (a < b)
			return 1;
		return 0;
	}
	
	class PlayerScore
	{
        public PlayerScore(string id, Opponent op, int s)
        {
			playerID = id;
            opponent = op;
            score = s;
        }
		
		public string playerID = string.Empty;
        public Opponent opponent;
        public int score;		
	}

	/// <summary>
	/// One ranked row. places[i] counts finishes at place i+1, and cups holds gold, silver and
	/// bronze counts.
	/// </summary>
	class Player
	{
		public Opponent data;
		public ui.Image mark;
		public string playerID = string.Empty;
		public int[] places = new int[3];
		public int[] cups = new int[3];
	}
}
