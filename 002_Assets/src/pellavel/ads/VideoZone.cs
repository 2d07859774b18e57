/*
 * An immutable record of a zone's name, id and reward currency. Its implicit bool conversion lets
 * callers test for a missing zone with if (!zone).
 */
using UnityEngine;
using UnityEngine.Advertisements;
namespace pellavel.ads
{
    public class VideoZone
    {
        string m_name;
        string m_id;
        string m_currency;

        public VideoZone(string _name, string _id, string _currency)
        {
            m_name = _name;
            m_id = _id;
            m_currency = _currency;
        }

        public string name { get { return m_name; } }
        public string id { get { return m_id; } }
        public string currency { get { return m_currency; } }

        /// <summary>
        /// No == overload is defined, so this is a plain reference comparison and cannot recurse.
        /// </summary>
        public static implicit operator bool(VideoZone o) { return !(o == null); }
    }
}
