/*
 * Static helpers that read a LevelProgress and a run's LevelStates to judge the result.
 * GetSurvivalValue picks the stat a survival type is scored on. The checkpoint and cup methods
 * scan the survival reward list against that value, and GetLevelReward chooses between a
 * checkpoint reward and the level's own reward. IsSurvival gates each cast to
 * LevelProgress_Survivial, and GetLevelProgress turns Distance, Sweep, Collect and Kill goals into
 * a 0 to 1 fraction.
 */
using UnityEngine;

namespace dr
{
    /// <summary>
    /// LevelProgressHelper
    /// </summary>
    public class LevelProgressHelper
    {
        /// <summary>
        /// Maps each survival type to its stat: meters for distance and no-weapon runs, then kills,
        /// food or cash. Any other type, or a missing level or states, gives -1, which callers
        /// treat as no value.
        /// </summary>
        public static int GetSurvivalValue(LevelProgress level, LevelStates states)
        {
            if ( !level || states == null )
                return -1;

            switch ( level.levelType )
            {
                case LevelProgress.LevelType.Distance_Survival:
                case LevelProgress.LevelType.NoWeapon_Survival:
                    return states.metersRunned;

                case LevelProgress.LevelType.Kill_Survival:
                    return states.totalZombieKilled;

                case LevelProgress.LevelType.Collect_Survival:
                    return states.foodCollected;

                case LevelProgress.LevelType.Cash_Survival:
                    return states.cashPicked;

                default:
                    return -1;
            }
        }

        /// <summary>
        /// Returns the index of the last checkpoint whose _Distance threshold is at or below
        /// survivalValue, or -1. The early break expects _Rewards in ascending order. With
        /// thresholds 100, 250 and 500, a value of 300 gives 1 and a value of 50 gives -1.
        /// </summary>
        public static int GetReachedSurvivalCheckPointIndex(LevelProgress level, int survivalValue)
        {
            int checkPointIndex = -1;
            if ( !IsSurvival(level) || survivalValue < 0 )
                return checkPointIndex;

            // The cast relies on a survival levelType coming only from a LevelProgress_Survivial.
            LevelProgress_Survivial levelProgress = (LevelProgress_Survivial)level;

            // find last reached checkpoint
            for ( int i = 0; i < levelProgress._Rewards.Length; i++ )
            {
                var rw = levelProgress._Rewards[i];
                if ( rw._Distance > survivalValue )
                    break;

                checkPointIndex = i;
            }

            return checkPointIndex;
        }

        public static LevelProgress_Survivial.CheckPoint GetReachedSurvivalCheckPoint
        (LevelProgress level, int survivalValue)
        {
            if ( !IsSurvival(level) || survivalValue < 0 )
                return null;

            LevelProgress_Survivial levelProgress = (LevelProgress_Survivial)level;

            // find last reached checkpoint
            int checkPointIndex = GetReachedSurvivalCheckPointIndex(level, survivalValue);
            return checkPointIndex != -1 ? levelProgress._Rewards[checkPointIndex] : null;
        }

        public static LevelProgress_Survivial.CheckPoint GetReachedSurvivalCheckPoint
        (LevelProgress level, LevelStates states)
        {
            // A null level, a non-survival type or a -1 survival value ends in null before any
            // lookup.
            if ( !level || !IsSurvival(level) || states == null )
                return null;

            int survivalValue = GetSurvivalValue(level, states);
            if ( survivalValue == -1 )
                return null;

            return GetReachedSurvivalCheckPoint(level, survivalValue);
        }

        public static Reward GetSurvivalReward(LevelProgress level, LevelStates states)
        {
            LevelProgress_Survivial.CheckPoint checkPoint = GetReachedSurvivalCheckPoint(level, states);
            if ( checkPoint == null )
                return null;

            return new Reward(checkPoint._Reward);
        }

        public static Reward GetLevelReward(Level level, LevelStates states)
        {
            if ( level == null || states == null )
                return null;

            LevelProgress levelProgress = GetProgress(level);
            if ( !levelProgress )
                return null;

            // Survival levels pay by checkpoint whatever else happened. Other levels pay the
            // level's fixed reward only once the safe place was reached.
            if ( IsSurvival(levelProgress) )
                return GetSurvivalReward(levelProgress, states);

            return states.safePlaceReached ? new Reward(level._Reward) : null;
        }

        /// <summary>
        /// Returns -1 for no cup, 0 for bronze, 1 for silver and 2 for gold, walking the
        /// checkpoints while they are reached. With bronze 0, silver 2, gold 4 and thresholds 100
        /// to 500 in steps of 100, a value of 350 reaches indices 0 to 2, and 400 &gt; 350 stops
        /// the loop, so the result is 1.
        /// </summary>
        public static int GetCupNumber(LevelProgress level, int survivalValue)
        {
            int cup = -1;
            if ( !level || !IsSurvival(level) || survivalValue < 0 )
                return cup;

            LevelProgress_Survivial levelProgress = (LevelProgress_Survivial)level;

            // find last reached checkpoint
            for ( int i = 0; i < levelProgress._Rewards.Length; i++ )
            {
                var rw = levelProgress._Rewards[i];
                if ( rw._Distance > survivalValue )
                    break;

                // Reaching the gold index ends the scan at once.
                if ( i >= levelProgress._GoldCupIndex )
                {
                    cup = 2;
                    break;
                }

                // The cup < 1 and cup < 0 guards stop a lower tier from overwriting a higher cup
                // already set.
                if ( cup < 1 && i >= levelProgress._SilverCupIndex )
                    cup = 1;

                if ( cup < 0 && i >= levelProgress._BronzeCupIndex )
                    cup = 0;
            }

            return cup;
        }

        /// <summary>
        /// Backpack_Survival and the sweep types are left out here, so they never take the survival
        /// reward or cup paths.
        /// </summary>
        public static bool IsSurvival(LevelProgress level)
        {
            if ( !level )
                return false;

            switch ( level.levelType )
            {
                case LevelProgress.LevelType.Distance_Survival:
                case LevelProgress.LevelType.Kill_Survival:
                case LevelProgress.LevelType.Collect_Survival:
                case LevelProgress.LevelType.Cash_Survival:
                case LevelProgress.LevelType.NoWeapon_Survival:
                    return true;
            }

            return false;
        }

        public static bool IsDailyChallenge(LevelProgress level)
        {
            return level && level is LevelProgress_DailyChallenge;
        }

        public static bool IsBattery(LevelProgress level)
        {
            if ( !level )
                return false;

            switch ( level.levelType )
            {
                case LevelProgress.LevelType.Cash_Survival:
                case LevelProgress.LevelType.Backpack_Survival:
                    return true;
            }

            return false;
        }

        public static bool IsTournament(LevelProgress level)
        {
            // The as-cast gives null for any other progress type, which counts as not a
            // tournament.
            LevelProgress_Survivial lps = level as LevelProgress_Survivial;
            return lps ? lps.isTournament : false;
        }

		public static bool IsSweep(LevelProgress level) { return level && (level.levelType == LevelProgress.LevelType.Sweep || level.levelType == LevelProgress.LevelType.Sweep_Survival); }

        public static LevelProgress GetProgress(Level level)
        {
            // && binds tighter than ?:, so the level and its GeneratedLevel must both exist before
            // _LevelProgress is read.
            return level && level._GeneratedLevel? level._GeneratedLevel._LevelProgress : null;
        }

        /// <summary>
        /// Returns the goal fraction clamped to 0..1, so a 1000 m goal with 250 m run gives 0.25. A
        /// type with no case keeps progress 0 over max 1 and reports 0.
        /// </summary>
        public static float GetLevelProgress(LevelProgress lp, LevelStates lstates)
        {
            if ( !lp || lstates == null )
                return 0;

            float progress = 0f;
            float max = 1f;
            switch ( lp.levelType )
            {
                case LevelProgress.LevelType.Distance:
                    max = ((LevelProgress_Distance)lp).distance;
                    progress = lstates.metersRunned;
                    break;
				case LevelProgress.LevelType.Sweep:
					// Sweep reuses the distance goal because LevelProgress_Sweep derives from
					// LevelProgress_Distance.
					max = ((LevelProgress_Distance)lp).distance;
					progress = lstates.metersRunned;
					break;
                case LevelProgress.LevelType.Collect:
                    max = ((LevelProgress_Collect)lp).itemCount;
                    progress = lstates.foodCollected;
                    break;
                case LevelProgress.LevelType.Kill:
                    max = ((LevelProgress_Kill)lp).killCount;
                    progress = lstates.totalZombieKilled;
                    break;

            }

            // A zero or negative goal becomes 1 so the division is defined, and any progress then
            // clamps to 1.
            if ( max <= 0 )
                max = 1f;
            return Mathf.Clamp01(progress / max);
        }
    }
}
