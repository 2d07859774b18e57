/*
 * Collect goal: a target item count and the bonus set to collect, reported as LevelType.Collect.
 */
namespace dr
{
    /// <summary>
    /// LevelProgress_Collect
    /// </summary>
    public class LevelProgress_Collect : LevelProgress_Survivial
    {
        public int _CollectCount;
        public BonusSet _CollectItems;

        public int itemCount { get { return _CollectCount; } }

        public override LevelType levelType { get { return LevelType.Collect; } }
    }
}
