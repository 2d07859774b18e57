/// <summary>
/// Pairs an AdColony zone ID with its zone type; both fields are public and mutable.
/// </summary>
public class ADCVideoZone
{
    public ADCVideoZoneType zoneType;
    public string zoneId = string.Empty;

    public ADCVideoZone(string newZoneId, ADCVideoZoneType newVideoZoneType)
    {
        zoneId = newZoneId;
        zoneType = newVideoZoneType;
    }
}
