namespace dr
{
    /// <summary>
    /// LevelProgress_DailyChallenge
    /// </summary>
    public class LevelProgress_DailyChallenge : LevelProgress_Distance
    {
    }
}
