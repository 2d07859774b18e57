/// <summary>
/// Exposes dr.Achievement in the global namespace, adding no members.
/// </summary>
public class Achievement : dr.Achievement
{
}
