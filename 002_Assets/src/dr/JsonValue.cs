/*
 * Holds one item produced by the JsonData enumerators, either a bare array element or an object
 * property with its name. The GetPairValue_* accessors succeed only on properties, while
 * GetValue_* and GetData work on either kind. Every conversion goes through JsonData's static To*
 * helpers, so the rules match those of key lookup.
 */
using System.Text.Json;

namespace dr
{
	//--------------------------------------------------------------------------------
	//JsonValue
	//an element of a JSON array, or a key/value pair of a JSON object
	//--------------------------------------------------------------------------------
	public class JsonValue
	{
		bool m_isPair;
		string m_key;
		JsonElement m_value;

		internal JsonValue(JsonElement value)
		{
			m_isPair = false;
			m_key = null;
			m_value = value;
		}

		internal JsonValue(string key, JsonElement value)
		{
			m_isPair = true;
			m_key = key;
			m_value = value;
		}

		public bool isPair { get { return m_isPair; } }
		public bool isObject { get { return m_value.ValueKind == JsonValueKind.Object; } }
		public bool isArray { get { return m_value.ValueKind == JsonValueKind.Array; } }

		//--------------------------------------------------------------------------------
		//pair
		//--------------------------------------------------------------------------------
		public bool GetPairKey(out string key)
		{
			// The key is null for an array element, and an array element is also the case where
			// this returns false.
			key = m_key;
			return m_isPair;
		}

		public bool GetPairValue_String(out string value)
		{
			value = null;
			return m_isPair && JsonData.ToString(m_value, out value);
		}

		public bool GetPairValue_Int(out int value)
		{
			value = 0;
			// Goes through JsonData.ToInt, so a stored 2.9 yields 2 and any value outside the int
			// range yields false.
			return m_isPair && JsonData.ToInt(m_value, out value);
		}

		public bool GetPairValue_Object(out JsonData value)
		{
			value = null;
			if (!m_isPair || !isObject) return false;
			value = new JsonData(m_value);
			return true;
		}

		//--------------------------------------------------------------------------------
		//value
		//--------------------------------------------------------------------------------
		public bool GetValue_String(out string value)
		{
			return JsonData.ToString(m_value, out value);
		}

		public bool GetValue_Float(out float value)
		{
			return JsonData.ToFloat(m_value, out value);
		}

		public JsonData GetData()
		{
			// Wraps the element whatever its kind; callers check isObject or isArray on the
			// result.
			return new JsonData(m_value);
		}
	}
}
