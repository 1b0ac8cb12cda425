// Stand-in for Google's Firebase Realtime Database SDK, a small working replacement: one JSON tree kept in
// memory (System.Text.Json.Nodes), addressed by slash-separated paths. SetRawJsonValueAsync puts a value at a
// path (JSON null removes it), GetValueAsync reads it back; its Result is null for a path holding nothing.
// Hook (not Firebase's): FirebaseDatabase.Reset() empties the tree.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Firebase.Database
{
	public sealed class FirebaseDatabase
	{
		static readonly FirebaseDatabase s_instance = new FirebaseDatabase();

		readonly object m_lock = new object();
		JsonNode m_root;

		public static FirebaseDatabase DefaultInstance
		{
			get { return s_instance; }
		}

		public DatabaseReference GetReference(string path)
		{
			return new DatabaseReference(this, Split(path));
		}

		// Hook for tests: an empty database.
		public static void Reset()
		{
			lock (s_instance.m_lock) {
				s_instance.m_root = null;
			}
		}

		internal static string[] Split(string path)
		{
			// No key check here; Firebase rejects path keys containing . # $ [ or ].
			return (path ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
		}

		internal void Set(string[] path, JsonNode value)
		{
			lock (m_lock) {
				if (path.Length == 0) {
					m_root = value;
					return;
				}
				if (!(m_root is JsonObject))
					m_root = new JsonObject();
				JsonObject node = (JsonObject)m_root;
				for (int i = 0; i < path.Length - 1; i++) {
					JsonObject next = node[path[i]] as JsonObject;
					if (next == null) {
						next = new JsonObject();
						node[path[i]] = next;   // replaces a leaf that stood in the way
					}
					node = next;
				}
				string last = path[path.Length - 1];
				if (value == null)
					node.Remove(last);
				else
					node[last] = value;
			}
		}

		// The JSON text at path, or null when nothing is there.
		internal string Get(string[] path)
		{
			lock (m_lock) {
				JsonNode node = m_root;
				foreach (string key in path) {
					JsonObject obj = node as JsonObject;
					if (obj == null || !obj.TryGetPropertyValue(key, out node))
						return null;
				}
				return node == null ? null : node.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
			}
		}
	}

	public sealed class DatabaseReference
	{
		readonly FirebaseDatabase m_database;
		readonly string[] m_path;

		internal DatabaseReference(FirebaseDatabase database, string[] path)
		{
			m_database = database;
			m_path = path;
		}

		public DatabaseReference Child(string pathString)
		{
			List<string> path = new List<string>(m_path);
			path.AddRange(FirebaseDatabase.Split(pathString));
			return new DatabaseReference(m_database, path.ToArray());
		}

		// Faults (JsonException) when json is not JSON.
		public Task SetRawJsonValueAsync(string json)
		{
			return Task.Run(() => {
				JsonNode value = JsonNode.Parse(json);
				m_database.Set(m_path, value);
			});
		}

		public Task<DataSnapshot> GetValueAsync()
		{
			return Task.Run(() => {
				string json = m_database.Get(m_path);
				// A path holding nothing gives a null Result here; Firebase gives a snapshot whose
				// Exists is false.
				return json == null ? null : new DataSnapshot(json);
			});
		}
	}

	public sealed class DataSnapshot
	{
		readonly string m_json;

		internal DataSnapshot(string json)
		{
			m_json = json;
		}

		public string GetRawJsonValue()
		{
			return m_json;
		}
	}
}
