/*
 * Holds one named event property. The constructor used fixes the value type and fills only the
 * matching field, and GetValueAsString switches on that type to format it.
 */
using System;
using UnityEngine;

namespace evvevan.stat
{
	public class EventProperty {
        string m_name;
        /// <summary>
        /// Starts empty, so stringValue returns an empty string rather than null for non-string
        /// properties.
        /// </summary>
        string m_stringValue = "";
        float m_floatValue;
        int m_intValue;
        bool m_boolValue;
        Vector3 m_vector3Value = Vector3.zero;
        ValueType m_type;

        public EventProperty(string propertyName, string value)
        {
            m_name = propertyName;
            m_stringValue = value;
            m_type = ValueType.String;
        }

        public EventProperty(string propertyName, float value)
        {
            m_name = propertyName;
            m_floatValue = value;
            m_type = ValueType.Float;
        }

        public EventProperty(string propertyName, int value)
        {
            m_name = propertyName;
            m_intValue = value;
            m_type = ValueType.Int;
        }

        public EventProperty(string propertyName, bool value)
        {
            m_name = propertyName;
            m_boolValue = value;
            m_type = ValueType.Bool;
        }

        public string name { get { return m_name; } }
        public string stringValue { get { return m_stringValue; } }
        /// <summary>
        /// Returns 0 for properties built with another value type.
        /// </summary>
        public int intValue { get { return m_intValue; } }

        public string GetValueAsString()
        {
            switch (m_type)
            {
                case ValueType.String:
                    return m_stringValue;
                case ValueType.Float:
                    // float and int formatting follow the current culture, so decimal separators
                    // can differ by locale.
                    return m_floatValue.ToString();
                case ValueType.Int:
                    return m_intValue.ToString();
                case ValueType.Bool:
                    return m_boolValue.ToString();
                case ValueType.Vector3:
                    return m_vector3Value.ToString();
            }

            // Reached only when the type matches no case, such as None.
            return StringTable.GetString78();
        }

        public enum ValueType { None, String, Float, Int, Bool, Vector3}
	}
}
