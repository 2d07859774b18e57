/*
 * Tutorial progress with a distance field, an Init that does nothing and an enemy coefficient of 1
 * at every distance.
 */
namespace dr
{
    /// <summary>
    /// LevelProgress_Tutorial
    /// </summary>
    public class LevelProgress_Tutorial : LevelProgress
    {
        public float _Distance;

        public override LevelType levelType { get { return LevelType.Tutorial; } }

        public override void Init()
        {
        }

        public float distance { get { return _Distance; } }

        public override float EnemyCoeffAtDistance(float distance)
        {
            return 1;
        }
    }
}
