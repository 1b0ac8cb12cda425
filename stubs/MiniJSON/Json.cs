// Stand-in for MiniJSON (the small JSON reader/writer that Unity projects carry): Json.Deserialize and
// Json.Serialize with MiniJSON's types (Dictionary<string,object>, List<object>, string, long, double, bool, null),
// handing the work on to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		// Parses JSON text; null for null or text that isn't JSON.
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
					return FromElement(doc.RootElement);
			}
			catch (JsonException) { return null; }
		}

		static object FromElement(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = FromElement(p.Value);
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray()) list.Add(FromElement(item));
					return list;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number:
					long l;
					if (e.TryGetInt64(out l)) return l;
					return e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		// Plain escaping: quotes as \", other characters as they are.
		static readonly JsonWriterOptions WRITER_OPTIONS = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		// Writes dictionaries, lists and arrays, strings, numbers (invariant culture), bools and null as JSON text.
		public static string Serialize(object obj)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, WRITER_OPTIONS))
					Write(writer, obj);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object value)
		{
			// A non-finite float or double is written as null here; MiniJSON writes its text, such
			// as NaN, unquoted.
			if (value == null) w.WriteNullValue();
			else if (value is string s) w.WriteStringValue(s);
			else if (value is bool b) w.WriteBooleanValue(b);
			else if (value is char c) w.WriteStringValue(c.ToString());
			else if (value is IDictionary dict)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry entry in dict)
				{
					w.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
					Write(w, entry.Value);
				}
				w.WriteEndObject();
			}
			else if (value is IEnumerable items)
			{
				w.WriteStartArray();
				foreach (object item in items) Write(w, item);
				w.WriteEndArray();
			}
			else if (value is float f) { if (float.IsFinite(f)) w.WriteNumberValue(f); else w.WriteNullValue(); }
			else if (value is double d) { if (double.IsFinite(d)) w.WriteNumberValue(d); else w.WriteNullValue(); }
			else if (value is decimal m) w.WriteNumberValue(m);
			else if (value is Enum) w.WriteStringValue(value.ToString());
			else if (value is IConvertible && value.GetType().IsPrimitive)
				w.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture)); // int, long, byte, ...
			else w.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
		}
	}
}
