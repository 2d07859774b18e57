/*
 * Kill goal: a target kill count, reported as LevelType.Kill.
 */
namespace dr
{
    /// <summary>
    /// LevelProgress_Kill
    /// </summary>
    public class LevelProgress_Kill : LevelProgress_Survivial
    {
        public int _KillCount;

        public int killCount { get { return _KillCount; } }

        public override LevelType levelType { get { return LevelType.Kill; } }
    }
}
