/*
 * Survival progress. It maps its SurvivialType to a LevelType, holds the checkpoint rewards and
 * cup indices that LevelProgressHelper reads, and splits the run into consecutive stages, each
 * with its own enemy curve. Init turns the inspector stage lengths into cumulative start and end
 * distances. EnemyCoeffAtDistance finds the stage covering a distance and evaluates that stage's
 * curve; before Init it returns 0.
 */
using System;
using UnityEngine;

namespace dr
{
    /// <summary>
    /// LevelProgress_Survivial
    /// </summary>
    public class LevelProgress_Survivial : LevelProgress
    {
        public enum SurvivialType
        {
            Distance = 0,
            Kill,
            Collect,
            NoWeapon,
            CollectBackpack,
            Cash,
        }

        [Serializable]
        public class InspectorSurvivialStage
        {
            public float _Distance;
            public AnimationCurve _EnemyOverDistance;
            public float _EnemyHealsMultiplier;
        }

        /// <summary>
        /// _Distance is the threshold compared with the survival value, which is meters, kills,
        /// food or cash depending on the type.
        /// </summary>
        [Serializable]
        public class CheckPoint
        {
            public int _Distance;
            public InspectorReward _Reward;
            public PrefabUID _Item;
        }

        /// <summary>
        /// Runtime form of a stage, with absolute bounds and a cached reciprocal of its length.
        /// </summary>
        class SurvivialStage
        {
            public float startDistance;
            public float endDistance;
            public float distance1;
            public AnimationCurve enemyOverDistance;
            public float enemyHealsMultiplier;
        }

        public SurvivialType _Type;
        public InspectorSurvivialStage[] _SurvivialStages;
        /// <summary>
        /// Keep these in ascending threshold order, because the helper scans stop at the first
        /// entry not yet reached.
        /// </summary>
        public CheckPoint[] _Rewards;
        public int _BronzeCupIndex;
        public int _SilverCupIndex;
        public int _GoldCupIndex;
        SurvivialStage[] m_stages;

        public override LevelType levelType
        {
            get
            {
                switch ( _Type )
                {
                    case SurvivialType.Distance:
                        return LevelType.Distance_Survival;

                    case SurvivialType.Kill:
                        return LevelType.Kill_Survival;

                    case SurvivialType.Collect:
                        return LevelType.Collect_Survival;

                    case SurvivialType.NoWeapon:
                        return LevelType.NoWeapon_Survival;

                    case SurvivialType.CollectBackpack:
                        return LevelType.Backpack_Survival;

                    case SurvivialType.Cash:
                        return LevelType.Cash_Survival;
                }

                // A SurvivialType with no case maps to None.
                return LevelType.None;
            }
        }

        public virtual bool isTournament { get { return false; } }

        public override void Init()
        {
            // Stage bounds accumulate, so lengths 500 and 1000 give stages 0 to 500 and 500 to
            // 1500. A zero-length stage gets equal bounds and a reciprocal of 1.
            m_stages = new SurvivialStage[_SurvivialStages.Length];
            float start = 0;
            for ( int i = 0; i < m_stages.Length; i++ )
            {
                InspectorSurvivialStage survivialStage = _SurvivialStages[i];
                SurvivialStage stage = new SurvivialStage();
                stage.startDistance = start;
                stage.endDistance = start + survivialStage._Distance;
                stage.distance1 = survivialStage._Distance > 0? 1f / survivialStage._Distance : 1f;
                stage.enemyOverDistance = survivialStage._EnemyOverDistance;
                stage.enemyHealsMultiplier = survivialStage._EnemyHealsMultiplier;
                m_stages[i] = stage;
                start += survivialStage._Distance;
            }
        }

        public override float EnemyCoeffAtDistance(float distance)
        {
            if ( m_stages == null || m_stages.Length < 1 )
                return 0;

            // The first stage whose end is at or beyond the distance wins, so a distance on a
            // boundary uses the earlier stage. In the example above, 800 falls in the second stage
            // and evaluates its curve at (800 - 500) / 1000 = 0.3.
            foreach ( var stage in m_stages )
            {
                if ( stage.endDistance < distance )
                    continue;

                distance = Mathf.Clamp01((distance - stage.startDistance) * stage.distance1);
                return stage.enemyOverDistance.Evaluate(distance);
            }

            // Past the last stage, the last curve is held at its end value.
            return m_stages[m_stages.Length - 1].enemyOverDistance.Evaluate(1f);
        }
    }
}
