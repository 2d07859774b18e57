namespace dr
{
    /// <summary>
    /// Location
    /// </summary>
    public class Location : PrefabUID
    {
        public Level[] _OpenLevels;    

        public string _LocationID;
        public int _CompleteLevelsToUnlock;
        public int _ReachRankToUnlock;
    }
}
