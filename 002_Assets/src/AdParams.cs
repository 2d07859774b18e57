/*
 * Turns the zone entries set up on a Unity component into the list of rewarded-video zones, and
 * also supplies the app id and app parameter. Only the Android parameter block is read. GetZones
 * drops entries that are incomplete. It picks the Android-specific id over the shared id when one
 * is set.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using UnityEngine;

using pellavel.ads;

public class AdParams : MonoBehaviour
{
    [System.Serializable]
    public class Params
    {
        public string _AppID;
        public string _AppParam;
    }

    [System.Serializable]
    public class Zone
    {
        public string _Name;

        public string _ID;

        // Исключительно для обратной совместимости
        public string _IDAndroid;
        // Исключительно для обратной совместимости
        public string _IDAmazon;
        // Исключительно для обратной совместимости
        public string _IDIOS;

        public string _Currency;
    }

    [SerializeField]
    Params _Android = null;
    public Zone[] _Zones = null;

    /// <summary>
    /// Both accessors read the Android parameter block.
    /// </summary>
    public string appID { get { return _Android._AppID; } }
    public string appParam { get { return _Android._AppParam; } }

    public VideoZone[] GetZones()
    {
        return GetZones(_Zones);
    }

    /// <summary>
    /// Returns an empty array when no zones are configured, so callers can loop without a null
    /// check.
    /// </summary>
    VideoZone[] GetZones(Zone[] _zones)
    {
        if (_zones == null)
            return new VideoZone[0];

        List<VideoZone> zones = new List<VideoZone>();
        foreach (var zone in _zones)
        {
            // An entry needs both a name and a currency, or it is skipped.
            if (string.IsNullOrEmpty(zone._Name) || string.IsNullOrEmpty(zone._Currency))
                continue;

            // For example, _ID "a" with _IDAndroid "b" gives "b", while an empty _IDAndroid keeps
            // "a". An entry with neither id is skipped.
            string id = zone._ID;
            if (!string.IsNullOrEmpty(zone._IDAndroid))
                id = zone._IDAndroid;

            if (string.IsNullOrEmpty(id))
                continue;
            
            zones.Add(new VideoZone(zone._Name, id, zone._Currency));
        }

        return zones.ToArray();
    }
}
