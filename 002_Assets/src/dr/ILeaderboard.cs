namespace dr
{
//----------------------------------------------------------------------------------------------------
// the local player's score on a leaderboard as the games service returns it
//----------------------------------------------------------------------------------------------------
public interface ILeaderboard
{
    string id { get; }
    /// <summary>
    /// A long, the same type SubmitLeaderboard takes.
    /// </summary>
    long value { get; }
}
}
