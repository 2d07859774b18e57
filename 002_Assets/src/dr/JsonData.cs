/*
 * Gives read-only access to parsed JSON through System.Text.Json elements. ParseJson turns text
 * into a root JsonData. The Get* methods look up a key of an object and return either a child
 * JsonData or a converted plain value, and they report failure by returning false or null instead
 * of throwing. The enumerators yield JsonValue items, which use the static To* converters here, so
 * key lookup and element reading convert numbers, strings and booleans by the same rules.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace dr
{
	//--------------------------------------------------------------------------------
	//JsonData
	//a parsed JSON value (object, array or plain value); reading only
	//--------------------------------------------------------------------------------
	public class JsonData
	{
		/// <summary>
		/// The wrapped value can be of any kind, so every accessor checks ValueKind before reading
		/// it.
		/// </summary>
		JsonElement m_element;

		internal JsonData(JsonElement element)
		{
			m_element = element;
		}

		//--------------------------------------------------------------------------------
		//ParseJson
		//null when the text is not JSON
		//--------------------------------------------------------------------------------
		public static JsonData ParseJson(string json)
		{
			if (string.IsNullOrEmpty(json)) return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					// Clone detaches the root from the document, which the using block disposes on
					// return; without it the returned element would refer to released memory.
					return new JsonData(doc.RootElement.Clone());
				}
			}
			catch (JsonException)
			{
				// Malformed text throws JsonException, and that maps to null just as empty input
				// does.
				return null;
			}
		}

		public bool isObject { get { return m_element.ValueKind == JsonValueKind.Object; } }
		public bool isArray { get { return m_element.ValueKind == JsonValueKind.Array; } }

		//--------------------------------------------------------------------------------
		//GetData
		//the value of a key of this object, null when there is none
		//--------------------------------------------------------------------------------
		public JsonData GetData(string key)
		{
			JsonElement e;
			// Find also fails when this value is not an object or the key is null, so calling
			// GetData on an array or a number returns null.
			if (!Find(key, out e)) return null;
			return new JsonData(e);
		}

		public bool GetObject(string key, out JsonData value)
		{
			value = null;
			JsonElement e;
			if (!Find(key, out e) || e.ValueKind != JsonValueKind.Object) return false;
			value = new JsonData(e);
			return true;
		}

		public bool GetArray(string key, out JsonData value)
		{
			value = null;
			JsonElement e;
			if (!Find(key, out e) || e.ValueKind != JsonValueKind.Array) return false;
			value = new JsonData(e);
			return true;
		}

		public bool GetString(string key, out string value)
		{
			value = null;
			JsonElement e;
			// A key that holds a non-string, such as the number 5, still returns false with value
			// null; no value is converted from one kind to another.
			return Find(key, out e) && ToString(e, out value);
		}

		public bool GetInt(string key, out int value)
		{
			value = 0;
			JsonElement e;
			return Find(key, out e) && ToInt(e, out value);
		}

		public bool GetLong(string key, out long value)
		{
			value = 0;
			JsonElement e;
			return Find(key, out e) && ToLong(e, out value);
		}

		public bool GetBool(string key, out bool value)
		{
			value = false;
			JsonElement e;
			return Find(key, out e) && ToBool(e, out value);
		}

		//--------------------------------------------------------------------------------
		//GetObjectEmumerator
		//the key/value pairs of this object
		//--------------------------------------------------------------------------------
		public IEnumerable<JsonValue> GetObjectEmumerator()
		{
			if (!isObject) yield break;
			foreach (JsonProperty p in m_element.EnumerateObject())
				yield return new JsonValue(p.Name, p.Value);
		}

		//--------------------------------------------------------------------------------
		//GetArrayEmumerator
		//the elements of this array
		//--------------------------------------------------------------------------------
		public IEnumerable<JsonValue> GetArrayEmumerator()
		{
			if (!isArray) yield break;
			foreach (JsonElement e in m_element.EnumerateArray())
				yield return new JsonValue(e);
		}

		public override string ToString()
		{
			return m_element.GetRawText();
		}

		/// <summary>
		/// Lets callers write if (data) as a null test, for example on the result of ParseJson or
		/// GetData.
		/// </summary>
		public static implicit operator bool(JsonData d)
		{
			return d != null;
		}

		//================================================================================
		//Internal
		//================================================================================
		bool Find(string key, out JsonElement value)
		{
			value = default(JsonElement);
			if (!isObject || key == null) return false;
			return m_element.TryGetProperty(key, out value);
		}

		internal static bool ToString(JsonElement e, out string value)
		{
			value = null;
			if (e.ValueKind != JsonValueKind.String) return false;
			value = e.GetString();
			return true;
		}

		internal static bool ToLong(JsonElement e, out long value)
		{
			value = 0;
			if (e.ValueKind != JsonValueKind.Number) return false;
			if (e.TryGetInt64(out value)) return true;
			double d;
			// A number that does not parse as an Int64, such as 3.7, is read as a double and
			// truncated toward zero, so 3.7 gives 3 and -3.7 gives -3; 1e20 lies outside the long
			// range and is rejected.
			if (!e.TryGetDouble(out d) || d < long.MinValue || d > long.MaxValue) return false;
			value = (long)d;
			return true;
		}

		internal static bool ToInt(JsonElement e, out int value)
		{
			value = 0;
			long l;
			// Narrows the ToLong result: 3000000000 fits a long but exceeds int.MaxValue, so this
			// returns false and value stays 0.
			if (!ToLong(e, out l) || l < int.MinValue || l > int.MaxValue) return false;
			value = (int)l;
			return true;
		}

		internal static bool ToFloat(JsonElement e, out float value)
		{
			value = 0;
			double d;
			if (e.ValueKind != JsonValueKind.Number || !e.TryGetDouble(out d)) return false;
			value = (float)d;
			return true;
		}

		internal static bool ToBool(JsonElement e, out bool value)
		{
			value = false;
			// Only the JSON literals true and false count; a string such as "true" and any number
			// are rejected.
			if (e.ValueKind == JsonValueKind.True) value = true;
			else if (e.ValueKind != JsonValueKind.False) return false;
			return true;
		}
	}
}
