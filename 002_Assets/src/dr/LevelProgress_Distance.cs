/*
 * Distance goal whose enemy coefficient follows a curve over the fraction of _Distance covered.
 * Init must run first to cache the reciprocal.
 */
using UnityEngine;

namespace dr
{
    /// <summary>
    /// LevelProgress_Distance
    /// </summary>
    public class LevelProgress_Distance : LevelProgress
    {
        public float _Distance;
        public AnimationCurve _EnemyOverDistance;
        float m_distance1;

        public override LevelType levelType { get { return LevelType.Distance; } }

        public override void Init()
        {
            // Caches 1/_Distance and falls back to 1 for a zero goal. With a 2000 m goal, a
            // distance of 500 evaluates the curve at 0.25.
            m_distance1 = _Distance > 0? 1f / _Distance : 1f;
        }

        public virtual float distance { get { return _Distance; } }

        public override float EnemyCoeffAtDistance(float distance)
        {
            distance = Mathf.Clamp01(distance * m_distance1);
            return _EnemyOverDistance.Evaluate(distance);
        }
    }
}
