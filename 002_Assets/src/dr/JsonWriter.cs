/*
 * Builds JSON text by appending directly to a StringBuilder, with a stack that holds one flag per
 * open object or array. Each flag records whether anything has been written in that container yet.
 * Every value-writing call runs Separator first, which puts a comma before all but the first item
 * of the innermost container; Open pushes a fresh flag and Close drops one. Callers keep the
 * nesting right themselves. For example, BeginObject, WritePair_Int("a",1),
 * WritePair_Bool("b",true) and EndObject give {"a":1,"b":true}.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace dr
{
	//--------------------------------------------------------------------------------
	//JsonWriter
	//writes JSON text: objects and arrays are opened by Begin/Write*_Object/Array and
	//closed by End*, in order
	//--------------------------------------------------------------------------------
	public class JsonWriter
	{
		StringBuilder m_json = new StringBuilder();
		/// <summary>
		/// The top flag stays true until the first item is written in the innermost open container;
		/// the stack is empty at root level.
		/// </summary>
		Stack<bool> m_empty = new Stack<bool>();

		//--------------------------------------------------------------------------------
		//objects and arrays
		//--------------------------------------------------------------------------------
		public void BeginObject()
		{
			WriteElement_Object();
		}

		public void EndObject()
		{
			Close('}');
		}

		public void EndArray()
		{
			Close(']');
		}

		//--------------------------------------------------------------------------------
		//pairs (inside an object)
		//--------------------------------------------------------------------------------
		public void WritePair_String(string key, string value)
		{
			Key(key);
			String(value);
		}

		public void WritePair_Int(string key, int value)
		{
			Key(key);
			m_json.Append(value.ToString(CultureInfo.InvariantCulture));
		}

		public void WritePair_Bool(string key, bool value)
		{
			Key(key);
			m_json.Append(value ? "true" : "false");
		}

		public void WritePair_Object(string key)
		{
			Key(key);
			Open('{');
		}

		public void WritePair_Array(string key)
		{
			Key(key);
			Open('[');
		}

		//--------------------------------------------------------------------------------
		//elements (inside an array, or the root)
		//--------------------------------------------------------------------------------
		public void WriteElement_String(string value)
		{
			Separator();
			String(value);
		}

		public void WriteElement_Object()
		{
			Separator();
			Open('{');
		}

		//--------------------------------------------------------------------------------
		//GetJSON
		//--------------------------------------------------------------------------------
		public string GetJSON()
		{
			return m_json.ToString();
		}

		public override string ToString()
		{
			return GetJSON();
		}

		//================================================================================
		//Internal
		//================================================================================
		void Separator()
		{
			// At root level there is no container, so no comma is written and there is nothing to
			// mark.
			if (m_empty.Count == 0) return;
			if (!m_empty.Pop()) m_json.Append(',');
			m_empty.Push(false);
		}

		void Key(string key)
		{
			// The comma goes before the key, so a key with its value counts as one item of its
			// object.
			Separator();
			String(key);
			m_json.Append(':');
		}

		void Open(char c)
		{
			m_json.Append(c);
			m_empty.Push(true);
		}

		void Close(char c)
		{
			// Drops the closed container's flag; the parent was already marked non-empty when this
			// container's key or element was written.
			if (m_empty.Count > 0) m_empty.Pop();
			m_json.Append(c);
		}

		void String(string s)
		{
			if (s == null)
			{
				m_json.Append("null");
				return;
			}
			m_json.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
				case '"': m_json.Append("\\\""); break;
				case '\\': m_json.Append("\\\\"); break;
				case '\n': m_json.Append("\\n"); break;
				case '\r': m_json.Append("\\r"); break;
				case '\t': m_json.Append("\\t"); break;
				case '\b': m_json.Append("\\b"); break;
				case '\f': m_json.Append("\\f"); break;
				default:
					if (c < ' ') m_json.Append("\\u").Append(((int)c).ToString("x4"));
					else m_json.Append(c);
					break;
				}
			}
			m_json.Append('"');
		}
	}
}
