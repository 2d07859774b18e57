/*
 * Keeps the game's save data in Unity PlayerPrefs as JSON text. Values live in named groups of
 * Prefs trees. Save writes each group under its own key and then a header key that holds version
 * fields and the lists of group names; Load reads the header first to learn which group keys to
 * read back. The first Save creates the version fields (a GUID, a counter and two times),
 * SaveAsNewVersion advances them, and data and LoadFromServer exchange the versioned non-local
 * groups as one JSON object. All access goes through the single static instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace dr
{
	//--------------------------------------------------------------------------------
	//PlayerPreferences
	//the saved game: named groups of values (Prefs) kept in PlayerPrefs as JSON text,
	//one key per group. The groups make the game's data, which is versioned and goes to
	//and comes from the game server as one string ('data'); the local groups belong to
	//this device and are not part of it.
	//--------------------------------------------------------------------------------
	public class PlayerPreferences
	{
		//--------------------------------------------------------------------------------
		//Prefs
		//a tree of values; a value is reached by its key path
		//--------------------------------------------------------------------------------
		public class Prefs
		{
			/// <summary>
			/// Nested dictionaries hold the key paths. A leaf is a bool, long, double or string,
			/// and money is stored as a small nested dictionary.
			/// </summary>
			Dictionary<string, object> m_values = new Dictionary<string, object>();

			internal Prefs()
			{
			}

			//--------------------------------------------------------------------------------
			//Get
			//--------------------------------------------------------------------------------
			public bool HasKey(params string[] keys)
			{
				return Find(keys) != null;
			}

			public bool GetBool(params string[] keys)
			{
				object v = Find(keys);
				if (v is bool) return (bool)v;
				// A long is accepted too, and any non-zero value counts as true.
				if (v is long) return (long)v != 0;
				return false;
			}

			public int GetInt(params string[] keys)
			{
				return (int)GetInt64(keys);
			}

			public long GetInt64(params string[] keys)
			{
				object v = Find(keys);
				if (v is long) return (long)v;
				// A double is truncated toward zero, so 2.9 reads as 2.
				if (v is double) return (long)(double)v;
				return 0;
			}

			public float GetFloat(params string[] keys)
			{
				object v = Find(keys);
				if (v is double) return (float)(double)v;
				// ReadNode stores every number that parses as an Int64 as a long, so a float that
				// went through text can come back as a long.
				if (v is long) return (long)v;
				return 0.0f;
			}

			public string GetString(params string[] keys)
			{
				string v = Find(keys) as string;
				// A missing key and a non-string value both read as empty, never as null.
				return v != null ? v : string.Empty;
			}

			public DateTime GetTime(params string[] keys)
			{
				object v = Find(keys);
				// Times are kept as DateTime.ToBinary longs, which keep the DateTimeKind; a
				// missing value gives tick 0.
				if (v is long) return DateTime.FromBinary((long)v);
				return new DateTime(0);
			}

			public Money GetMoney(params string[] keys)
			{
				Dictionary<string, object> m = Find(keys) as Dictionary<string, object>;
				// Money is a nested object with long cash and coins entries; a missing object, or
				// a missing or non-long entry, reads as 0.
				if (m == null) return new Money(0, 0);
				object cash, coins;
				m.TryGetValue("cash", out cash);
				m.TryGetValue("coins", out coins);
				return new Money(cash is long ? (int)(long)cash : 0, coins is long ? (int)(long)coins : 0);
			}

			//--------------------------------------------------------------------------------
			//Set
			//--------------------------------------------------------------------------------
			public void SetBool(bool value, params string[] keys)
			{
				Set(value, keys);
			}

			public void SetInt(int value, params string[] keys)
			{
				// Widened to long so that int and Int64 values share one storage type and read
				// back through either getter.
				Set((long)value, keys);
			}

			public void SetInt64(long value, params string[] keys)
			{
				Set(value, keys);
			}

			public void SetFloat(float value, params string[] keys)
			{
				Set((double)value, keys);
			}

			public void SetString(string value, params string[] keys)
			{
				// Null becomes empty, matching what GetString returns for a missing value.
				Set(value != null ? value : string.Empty, keys);
			}

			public void SetTime(DateTime value, params string[] keys)
			{
				Set(value.ToBinary(), keys);
			}

			public void SetMoney(Money value, params string[] keys)
			{
				Dictionary<string, object> m = new Dictionary<string, object>();
				m["cash"] = (long)(value != null ? value.cash : 0);
				m["coins"] = (long)(value != null ? value.coins : 0);
				Set(m, keys);
			}

			//================================================================================
			//Internal
			//================================================================================
			object Find(string[] keys)
			{
				// An empty path finds nothing. A null segment is treated as the empty key, just as
				// Set treats it, so reads and writes agree.
				if (keys == null || keys.Length == 0) return null;
				Dictionary<string, object> node = m_values;
				for (int i = 0; i < keys.Length - 1; ++i)
				{
					object child;
					if (!node.TryGetValue(keys[i] ?? string.Empty, out child)) return null;
					// A path that passes through a leaf finds nothing; for example ("a","b") fails
					// when "a" holds a number.
					node = child as Dictionary<string, object>;
					if (node == null) return null;
				}
				object v;
				node.TryGetValue(keys[keys.Length - 1] ?? string.Empty, out v);
				return v;
			}

			void Set(object value, string[] keys)
			{
				if (keys == null || keys.Length == 0) return;
				Dictionary<string, object> node = m_values;
				for (int i = 0; i < keys.Length - 1; ++i)
				{
					string key = keys[i] ?? string.Empty;
					object child;
					node.TryGetValue(key, out child);
					Dictionary<string, object> next = child as Dictionary<string, object>;
					// A missing or non-dictionary step is replaced by a new dictionary, so
					// SetInt(5,"a","b") over a string at "a" discards that string and stores
					// {"b":5} there.
					if (next == null)
					{
						next = new Dictionary<string, object>();
						node[key] = next;
					}
					node = next;
				}
				node[keys[keys.Length - 1] ?? string.Empty] = value;
			}

			internal void Clear()
			{
				// The group stays registered with its owner, so Save still writes it, as an empty
				// object.
				m_values = new Dictionary<string, object>();
			}

			internal string ToJson()
			{
				using (MemoryStream stream = new MemoryStream())
				{
					using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
					{
						// The writer is disposed before the stream is read, which flushes its
						// buffered bytes into the stream.
						Write(writer);
					}
					return Encoding.UTF8.GetString(stream.ToArray());
				}
			}

			internal void Write(Utf8JsonWriter writer)
			{
				WriteNode(writer, m_values);
			}

			internal void Read(JsonElement e)
			{
				m_values = ReadNode(e);
			}

			static void WriteNode(Utf8JsonWriter writer, Dictionary<string, object> node)
			{
				writer.WriteStartObject();
				foreach (KeyValuePair<string, object> pair in node)
				{
					writer.WritePropertyName(pair.Key);
					object v = pair.Value;
					// Any leaf that is not a dictionary, bool, long or double is written as a
					// string.
					if (v is Dictionary<string, object>) WriteNode(writer, (Dictionary<string, object>)v);
					else if (v is bool) writer.WriteBooleanValue((bool)v);
					else if (v is long) writer.WriteNumberValue((long)v);
					else if (v is double) writer.WriteNumberValue((double)v);
					else writer.WriteStringValue(v as string);
				}
				writer.WriteEndObject();
			}

			static Dictionary<string, object> ReadNode(JsonElement e)
			{
				Dictionary<string, object> node = new Dictionary<string, object>();
				if (e.ValueKind != JsonValueKind.Object) return node;
				foreach (JsonProperty p in e.EnumerateObject())
				{
					JsonElement v = p.Value;
					// JSON null and arrays have no case here and are dropped from the tree.
					switch (v.ValueKind)
					{
					case JsonValueKind.Object: node[p.Name] = ReadNode(v); break;
					case JsonValueKind.True: node[p.Name] = true; break;
					case JsonValueKind.False: node[p.Name] = false; break;
					case JsonValueKind.String: node[p.Name] = v.GetString(); break;
					case JsonValueKind.Number:
						long l;
						// Integral numbers within the Int64 range become a long and anything else
						// a double, so 7 reads as a long and 7.5 as a double.
						if (v.TryGetInt64(out l)) node[p.Name] = l;
						else node[p.Name] = v.GetDouble();
						break;
					}
				}
				return node;
			}
		}

		/// <summary>
		/// The header key holds the version fields plus the names of both kinds of group.
		/// </summary>
		const string KEY = "prefs";
		/// <summary>
		/// Each game group's tree is stored under this prefix plus its name, so a group named shop
		/// would use prefs.shop.
		/// </summary>
		const string KEY_GROUP = "prefs.";
		const string KEY_LOCAL_GROUP = "prefs.local.";

		static PlayerPreferences m_instance = new PlayerPreferences();

		Dictionary<string, Prefs> m_groups = new Dictionary<string, Prefs>();
		Dictionary<string, Prefs> m_localGroups = new Dictionary<string, Prefs>();
		int m_versionCounter = 0;
		string m_versionGUID = string.Empty;
		DateTime m_versionTime = new DateTime(0, DateTimeKind.Utc);
		DateTime m_firstVersionTime = new DateTime(0, DateTimeKind.Utc);

		PlayerPreferences()
		{
		}

		public static PlayerPreferences instance { get { return m_instance; } }

		//================================================================================
		//Public
		//================================================================================
		public Prefs GetPrefs(string group)
		{
			// Asking for a group creates it empty on first use, so Save writes it from then on and
			// data includes it.
			return GetGroup(m_groups, group);
		}

		public Prefs GetLocalPrefs(string group)
		{
			return GetGroup(m_localGroups, group);
		}

		public int versionCounter { get { return m_versionCounter; } }
		public string versionGUID { get { return m_versionGUID; } }
		public DateTime versionTime { get { return m_versionTime; } }
		public DateTime firstVersionTime { get { return m_firstVersionTime; } }

		//--------------------------------------------------------------------------------
		//Load
		//false when nothing was saved on this device
		//--------------------------------------------------------------------------------
		public bool Load()
		{
			// PlayerPrefs.GetString returns an empty string for a missing key, and Parse maps that
			// to null.
			JsonDocument header = Parse(PlayerPrefs.GetString(KEY));
			if (header == null) return false;
			using (header)
			{
				JsonElement root = header.RootElement;
				// ReadVersion assigns nothing unless all four version fields are present with the
				// right kinds, so a false return here leaves the current version untouched.
				if (!ReadVersion(root)) return false;
				JsonElement names;
				// A missing names list is skipped and still counts as a successful load; groups
				// the header does not name keep their current contents.
				if (root.TryGetProperty("groups", out names)) ReadGroups(names, m_groups, KEY_GROUP);
				if (root.TryGetProperty("local", out names)) ReadGroups(names, m_localGroups, KEY_LOCAL_GROUP);
			}
			return true;
		}

		//--------------------------------------------------------------------------------
		//Save
		//--------------------------------------------------------------------------------
		public void Save()
		{
			// No GUID means no version exists yet: the first save starts at counter 0 with both
			// times set to now.
			if (string.IsNullOrEmpty(m_versionGUID))
			{
				m_versionGUID = Guid.NewGuid().ToString("N");
				m_versionCounter = 0;
				m_versionTime = DateTime.UtcNow;
				m_firstVersionTime = m_versionTime;
			}

			// Every group in memory is written, including empty ones that only GetPrefs created.
			foreach (KeyValuePair<string, Prefs> pair in m_groups)
				PlayerPrefs.SetString(KEY_GROUP + pair.Key, pair.Value.ToJson());
			foreach (KeyValuePair<string, Prefs> pair in m_localGroups)
				PlayerPrefs.SetString(KEY_LOCAL_GROUP + pair.Key, pair.Value.ToJson());

			PlayerPrefs.SetString(KEY, Write(delegate(Utf8JsonWriter writer)
			{
				WriteVersion(writer);
				WriteNames(writer, "groups", m_groups);
				WriteNames(writer, "local", m_localGroups);
			}));
			PlayerPrefs.Save();
		}

		//--------------------------------------------------------------------------------
		//SaveAsNewVersion
		//the game's data changed: the next version of it
		//--------------------------------------------------------------------------------
		public void SaveAsNewVersion()
		{
			// Without a GUID, Save creates version 0, so a first call yields 0. After that,
			// counter 4 becomes 5 with a new time, and firstVersionTime stays as it was.
			if (!string.IsNullOrEmpty(m_versionGUID))
			{
				++m_versionCounter;
				m_versionTime = DateTime.UtcNow;
			}
			Save();
		}

		//--------------------------------------------------------------------------------
		//data
		//the game's data (all groups but the local ones) with its version, as one string
		//--------------------------------------------------------------------------------
		public string data
		{
			get
			{
				return Write(delegate(Utf8JsonWriter writer)
				{
					WriteVersion(writer);
					// The saved header lists only names, but here each group's tree is written
					// inline as an object keyed by its group name; local groups are left out.
					writer.WritePropertyName("groups");
					writer.WriteStartObject();
					foreach (KeyValuePair<string, Prefs> pair in m_groups)
					{
						writer.WritePropertyName(pair.Key);
						pair.Value.Write(writer);
					}
					writer.WriteEndObject();
				});
			}
		}

		//--------------------------------------------------------------------------------
		//LoadFromServer
		//replaces the game's data (and its version) by 'data' and saves it
		//--------------------------------------------------------------------------------
		public bool LoadFromServer(string data)
		{
			JsonDocument doc = Parse(data);
			if (doc == null) return false;
			using (doc)
			{
				JsonElement root = doc.RootElement;
				JsonElement groups;
				// Both checks run before anything changes, and ReadVersion assigns only when all
				// fields are valid, so a false return leaves the groups and the version as they
				// were.
				if (!root.TryGetProperty("groups", out groups) || groups.ValueKind != JsonValueKind.Object) return false;
				if (!ReadVersion(root)) return false;

				// Existing game groups are emptied, not removed, so a group that is absent from
				// 'data' remains as an empty object; local groups are not touched.
				foreach (KeyValuePair<string, Prefs> pair in m_groups)
					pair.Value.Clear();
				foreach (JsonProperty p in groups.EnumerateObject())
					GetPrefs(p.Name).Read(p.Value);
			}
			// If 'data' carried an empty guid, this Save generates a fresh GUID and restarts the
			// counter at 0.
			Save();
			return true;
		}

		//================================================================================
		//Internal
		//================================================================================
		static Prefs GetGroup(Dictionary<string, Prefs> groups, string group)
		{
			// A null name maps to the empty name, so GetPrefs(null) and GetPrefs("") return the
			// same group.
			if (group == null) group = string.Empty;
			Prefs prefs;
			if (!groups.TryGetValue(group, out prefs))
			{
				prefs = new Prefs();
				groups.Add(group, prefs);
			}
			return prefs;
		}

		static JsonDocument Parse(string json)
		{
			if (string.IsNullOrEmpty(json)) return null;
			try
			{
				JsonDocument doc = JsonDocument.Parse(json);
				// Only an object root is accepted, and any other document is disposed here; the
				// caller owns and disposes a document that is returned.
				if (doc.RootElement.ValueKind == JsonValueKind.Object) return doc;
				doc.Dispose();
			}
			catch (JsonException)
			{
			}
			return null;
		}

		static string Write(Action<Utf8JsonWriter> write)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
				{
					writer.WriteStartObject();
					write(writer);
					writer.WriteEndObject();
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		void WriteVersion(Utf8JsonWriter writer)
		{
			writer.WriteString("guid", m_versionGUID);
			writer.WriteNumber("version", m_versionCounter);
			writer.WriteNumber("time", m_versionTime.ToBinary());
			writer.WriteNumber("firstTime", m_firstVersionTime.ToBinary());
		}

		bool ReadVersion(JsonElement root)
		{
			JsonElement guid, version, time, firstTime;
			// All four checks run before any field is assigned, so the version is replaced as a
			// whole or not at all.
			if (!root.TryGetProperty("guid", out guid) || guid.ValueKind != JsonValueKind.String) return false;
			if (!root.TryGetProperty("version", out version) || version.ValueKind != JsonValueKind.Number) return false;
			if (!root.TryGetProperty("time", out time) || time.ValueKind != JsonValueKind.Number) return false;
			if (!root.TryGetProperty("firstTime", out firstTime) || firstTime.ValueKind != JsonValueKind.Number) return false;
			m_versionGUID = guid.GetString();
			m_versionCounter = version.GetInt32();
			m_versionTime = DateTime.FromBinary(time.GetInt64());
			m_firstVersionTime = DateTime.FromBinary(firstTime.GetInt64());
			return true;
		}

		static void WriteNames(Utf8JsonWriter writer, string name, Dictionary<string, Prefs> groups)
		{
			writer.WritePropertyName(name);
			writer.WriteStartArray();
			foreach (string group in groups.Keys)
				writer.WriteStringValue(group);
			writer.WriteEndArray();
		}

		void ReadGroups(JsonElement names, Dictionary<string, Prefs> groups, string keyPrefix)
		{
			if (names.ValueKind != JsonValueKind.Array) return;
			foreach (JsonElement name in names.EnumerateArray())
			{
				if (name.ValueKind != JsonValueKind.String) continue;
				string group = name.GetString();
				Prefs prefs = GetGroup(groups, group);
				JsonDocument doc = Parse(PlayerPrefs.GetString(keyPrefix + group));
				// A listed group whose key is missing or does not hold a JSON object is emptied
				// and keeps none of its old values.
				if (doc == null)
				{
					prefs.Clear();
					continue;
				}
				using (doc)
				{
					prefs.Read(doc.RootElement);
				}
			}
		}
	}
}
