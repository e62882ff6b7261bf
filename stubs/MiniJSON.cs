// Stand-in for the MiniJSON plug-in (MiniJSON.Json): Serialize/Deserialize handed on to System.Text.Json,
// with MiniJSON's value shapes (Dictionary<string, object>, List<object>, long, double, string, bool, null).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>Parses JSON text; returns null when the text is null or not valid JSON.</summary>
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    return convert(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        dict[p.Name] = convert(p.Value);
                    }
                    return dict;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        list.Add(convert(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    // Whole numbers (no fraction or exponent, in long's range) come back as long.
                    string raw = e.GetRawText();
                    long whole;
                    if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out whole))
                    {
                        return whole;
                    }
                    return e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        /// <summary>Writes dictionaries, lists (any IEnumerable), strings, numbers, bools and null as JSON text.</summary>
        public static string Serialize(object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    write(writer, obj);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static void write(Utf8JsonWriter w, object value)
        {
            switch (value)
            {
                case null:
                    w.WriteNullValue();
                    break;
                case string s:
                    w.WriteStringValue(s);
                    break;
                case bool b:
                    w.WriteBooleanValue(b);
                    break;
                // MiniJSON formats a float with "R", so NaN or an infinity comes out as bare text
                // that is not valid JSON, where this stub writes null.
                case float f:
                    // JSON has no NaN or infinities; they are written as null.
                    if (float.IsFinite(f)) { w.WriteNumberValue(f); } else { w.WriteNullValue(); }
                    break;
                case double d:
                    if (double.IsFinite(d)) { w.WriteNumberValue(d); } else { w.WriteNullValue(); }
                    break;
                case decimal m:
                    w.WriteNumberValue(m);
                    break;
                case ulong ul:
                    w.WriteNumberValue(ul);
                    break;
                case sbyte or byte or short or ushort or int or uint or long:
                    w.WriteNumberValue(Convert.ToInt64(value));
                    break;
                case IDictionary dict:
                    w.WriteStartObject();
                    foreach (DictionaryEntry entry in dict)
                    {
                        w.WritePropertyName(entry.Key.ToString());
                        write(w, entry.Value);
                    }
                    w.WriteEndObject();
                    break;
                case IEnumerable list:
                    w.WriteStartArray();
                    foreach (object item in list)
                    {
                        write(w, item);
                    }
                    w.WriteEndArray();
                    break;
                default:
                    // Anything else (a char, an enum, another object) is written as its text.
                    w.WriteStringValue(value.ToString());
                    break;
            }
        }
    }
}
