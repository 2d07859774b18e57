/*
 * Keeps up to ten best scores per survival level in a dictionary. The dictionary is loaded from
 * the "scores" preferences the first time any reader or OnLevelEnd needs it, and it is written
 * back after each new score. Storage is a level count, then for each index i a level ID, a score
 * count and the scores keyed by i and k. Every list is sorted highest first, so index 0 is the
 * level's best. The readers never change the lists; only OnLevelEnd adds to them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace dr
{
	//--------------------------------------------------------------------------------
	//Scores
	//the local player's best results on the survival levels (App.scores),
	//kept in the player preferences ("scores")
	//--------------------------------------------------------------------------------
	public class Scores
	{
		// Public

		public	PlayerName				playerName
		{
			// Without a Facebook player, the name falls back to "Player" with an empty second
			// part.
			get { return Facebook.hasPlayer ? Facebook.player.name : new PlayerName("Player", string.Empty); }
		}

		// best score of the level, -1 if the level has none
		public int			GetLevelScore		(string levelID)
		{
			// -1 covers a null levelID, an unknown level, and a level stored with no positive
			// scores.
			List<int> scores = GetScores(levelID);
			if (scores == null || scores.Count == 0)
				return -1;

			return scores[0];
		}

		// the level's best scores, best first
		public IEnumerable<int>	GetLevelScores	(string levelID)
		{
			List<int> scores = GetScores(levelID);
			if (scores == null)
				return new int[0];

			// A copy is returned, so callers cannot reorder or trim the stored list.
			return scores.ToArray();
		}

		// best score of each level
		public Dictionary<string, int>	GetTopScores	()
		{
			Load();

			Dictionary<string, int> top = new Dictionary<string, int>(m_levels.Count);
			foreach (var pair in m_levels)
			{
				// Load can add empty lists, so these are skipped here.
				if (pair.Value.Count > 0)
					top.Add(pair.Key, pair.Value[0]);
			}

			return top;
		}

		// keeps the survival value of a finished level
		public void			OnLevelEnd			(Level level, LevelStates lstates)
		{
			if (!level || lstates == null)
				return;

			int score = LevelProgressHelper.GetSurvivalValue(LevelProgressHelper.GetProgress(level), lstates);
			// Non-positive scores are never stored, which matches Load dropping them.
			if (score <= 0 || string.IsNullOrEmpty(level._LevelID))
				return;

			Load();

			List<int> scores;
			if (m_levels.TryGetValue(level._LevelID, out scores) == false)
			{
				scores = new List<int>(MAX_LEVEL_SCORES);
				m_levels.Add(level._LevelID, scores);
			}

			scores.Add(score);
			// The list is sorted descending and then trimmed. With ten scores whose lowest is 40,
			// adding 55 makes eleven, and the trim then drops the 40. Adding 30 instead drops the
			// new score itself.
			scores.Sort((a, b) => b.CompareTo(a));
			if (scores.Count > MAX_LEVEL_SCORES)
				scores.RemoveRange(MAX_LEVEL_SCORES, scores.Count - MAX_LEVEL_SCORES);

			Save();
		}

		// PRIVATE

		private const		int						MAX_LEVEL_SCORES		= 10;

		private const		string					PREF_LEVEL_COUNT		= "levelCount";
		private const		string					PREF_LEVEL_ID			= "levelID";
		private const		string					PREF_SCORE_COUNT		= "scoreCount";
		private const		string					PREF_SCORE				= "score";

		private 			PlayerPreferences.Prefs	m_prefs;
		private				Dictionary<string, List<int>>	m_levels	= new Dictionary<string, List<int>>(16);

		private List<int> GetScores(string levelID)
		{
			if (levelID == null)
				return null;

			Load();

			List<int> scores;
			m_levels.TryGetValue(levelID, out scores);
			return scores;
		}

		private void Load()
		{
			// A non-null m_prefs means the data is loaded, so each instance reads the preferences
			// only once.
			if (m_prefs != null)
				return;

			m_prefs = dri.App.prefs.GetPrefs("scores");
			m_levels.Clear();

			int levelCount = m_prefs.GetInt(PREF_LEVEL_COUNT);
			for (int i = 0; i < levelCount; ++i)
			{
				string index = i.ToString();
				string levelID = m_prefs.GetString(PREF_LEVEL_ID, index);
				// An empty ID or a repeated ID is skipped, so the first entry for a level wins.
				if (string.IsNullOrEmpty(levelID) || m_levels.ContainsKey(levelID))
					continue;

				List<int> scores = new List<int>(MAX_LEVEL_SCORES);
				int scoreCount = m_prefs.GetInt(PREF_SCORE_COUNT, index);
				for (int k = 0; k < scoreCount; ++k)
				{
					int score = m_prefs.GetInt(PREF_SCORE, index, k.ToString());
					if (score > 0)
						scores.Add(score);
				}
				// Sorting here keeps the highest-first order even when the stored order differs.
				scores.Sort((a, b) => b.CompareTo(a));

				m_levels.Add(levelID, scores);
			}
		}

		private void Save()
		{
			// Save relies on m_prefs having been set by Load, which OnLevelEnd calls first.
			// Indices follow the dictionary's enumeration order. Old entries past the new counts
			// stay but are never read.
			m_prefs.SetInt(m_levels.Count, PREF_LEVEL_COUNT);

			int i = 0;
			foreach (var pair in m_levels)
			{
				string index = i.ToString();
				m_prefs.SetString(pair.Key, PREF_LEVEL_ID, index);
				m_prefs.SetInt(pair.Value.Count, PREF_SCORE_COUNT, index);

				for (int k = 0; k < pair.Value.Count; ++k)
					m_prefs.SetInt(pair.Value[k], PREF_SCORE, index, k.ToString());

				++i;
			}
		}
	}
}
