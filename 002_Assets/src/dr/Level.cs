/*
 * Inspector data for one playable level: name, difficulty, icons, descriptions, map position,
 * reward, the levels it opens and the GeneratedLevel that runs it. Optional weapon, suit and item
 * overrides mark the level as special.
 */
using UnityEngine;

namespace dr
{
    /// <summary>
    /// Level
    /// </summary>
    public class Level : PrefabUID
    {
		public enum Difficulty
		{
			Easy,
			Normal,
			Hard,
			Nightmare,
			Impossible,
		}

        public string _Name;
		public Difficulty _Difficulty;
		public int _ClipCount;
		public dr.ui.Style_Image _Icon;
		public dr.ui.Style_Image _IconInactive;
		public dr.ui.Style_Image _Image;
        public string _Description;
        public string _Description2;
        public int _MapX;
        public int _MapY;
        public InspectorReward _Reward;
        public Level[] _OpenLevels;
        public GeneratedLevel _GeneratedLevel;

        public Weapon _OverrideWeapon;
		public Suit _OverrideSuit;
		public FunItem _OverrideItem;

        public string _LevelID;

		/// <summary>
		/// True when at least one of the three override references is assigned.
		/// </summary>
		public bool special => _OverrideWeapon || _OverrideSuit || _OverrideItem;
    }
}
