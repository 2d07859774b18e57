namespace dr
{
//----------------------------------------------------------------------------------------------------
// an achievement's progress as the games service returns it
//----------------------------------------------------------------------------------------------------
public interface IAchievement
{
    string id { get; }
    /// <summary>
    /// Completion as the service reports it; no range is enforced here.
    /// </summary>
    float percentCompleted { get; }
}
}
