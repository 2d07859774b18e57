/*
 * Sweep goal: a distance goal that reports LevelType.Sweep.
 */
namespace dr
{
    /// <summary>
    /// LevelProgress_Sweep
    /// </summary>
    public class LevelProgress_Sweep : LevelProgress_Distance
    {
		public override LevelType levelType { get { return LevelType.Sweep; } }
	}
}
