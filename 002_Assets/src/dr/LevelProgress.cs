/*
 * Base for a level's goal. Subclasses report a LevelType and map distance to an enemy coefficient,
 * while the base holds recommended weapon stats, bonus sets and a default respawn. The base
 * levelType is None, Init does nothing and the enemy coefficient is always 0.
 */
using UnityEngine;
using System;

namespace dr
{
    /// <summary>
    /// LevelProgress
    /// </summary>
    public class LevelProgress : MonoBehaviour
    {
        public enum LevelType
        {
            None = 0,
            Distance,
            Distance_Survival,
            Collect,
            Kill,
            Kill_Survival,
            Collect_Survival,
            Cash_Survival,
            Backpack_Survival,
            NoWeapon_Survival,
            Sweep,
            Sweep_Survival,

            Tutorial = 100,
        }

        /// <summary>
        /// One group of pickable bonuses with a per-sector count and a sector-skip count, set in
        /// the inspector.
        /// </summary>
        [Serializable]
        public class BonusSet
        {
            public Pickable[] _Bonuses;
            public int _NumberPerSector;
            public int _SkipSectors;
        }

        public int _RecommendedWeaponDamage;
        public int _RecommendedWeaponClip;
        public BonusSet[] _Bonuses;
        public Respawn _DefaultRespawn;

        public virtual LevelType levelType { get { return LevelType.None; } }
        public virtual int recommendedWeaponDamage { get { return _RecommendedWeaponDamage; } }
        public virtual int recommendedWeaponClip { get { return _RecommendedWeaponClip; } }

        public virtual void Init() { }

        public virtual float EnemyCoeffAtDistance(float distance) { return 0; }
    }
}
