/*
 * Converts between JSON text and the engine's value tree using System.Text.Json. Parsing loads a
 * JsonDocument, and Read walks its elements recursively to build Dynamic objects, lists, strings,
 * numbers and booleans. The document is disposed once the tree is built, so nothing returned
 * refers to it. Writing goes the other way through Write, which unwraps models to their Serialize
 * value, recurses into dictionaries and lists, and leaves every other value to JsonSerializer.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Velleza
{
    /// <summary>
    /// JSON text to and from the engine's value tree: objects are Dynamic, arrays List&lt;object&gt;,
    /// whole numbers long and other numbers double.
    /// </summary>
    public static class Json
    {
        /// <summary>
        /// Null text gives null; text that is not JSON throws.
        /// </summary>
        public static object parse(string text)
        {
            if (text == null) return null;
            using (var doc = JsonDocument.Parse(text))
                return Read(doc.RootElement);
        }

        /// <summary>
        /// Parses, then converts the value the way JsonModel.Deserialize&lt;T&gt; does.
        /// </summary>
        public static T parse<T>(string text)
        {
            return JsonModel.Deserialize<T>(parse(text));
        }

        /// <summary>
        /// A JsonModel is written as what its Serialize returns; enums are written as numbers.
        /// </summary>
        public static string stringify(object value)
        {
            using (var stream = new MemoryStream())
            {
                // The writer is disposed before ToArray below, which flushes its buffered output
                // into the stream; reading the stream earlier could give partial text.
                using (var writer = new Utf8JsonWriter(stream))
                    Write(writer, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        static void Write(Utf8JsonWriter writer, object value)
        {
            // Models are checked first so they are written as their Serialize value; a value that
            // is both a dictionary and a list is written as an object.
            switch (value)
            {
                case JsonModel model:
                    Write(writer, model.Serialize());
                    break;
                case IDictionary dict:
                    writer.WriteStartObject();
                    foreach (DictionaryEntry e in dict)
                    {
                        // Keys become text through ToString, so a key 1 gives the property name
                        // "1".
                        writer.WritePropertyName(e.Key.ToString());
                        Write(writer, e.Value);
                    }
                    writer.WriteEndObject();
                    break;
                case IList list:
                    writer.WriteStartArray();
                    foreach (var item in list)
                        Write(writer, item);
                    writer.WriteEndArray();
                    break;
                default:
                    // A null value has no type, so typeof(object) is passed and JSON null is
                    // written.
                    JsonSerializer.Serialize(writer, value, value?.GetType() ?? typeof(object));
                    break;
            }
        }

        static object Read(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new Dynamic();
                    foreach (var p in e.EnumerateObject())
                        obj[p.Name] = Read(p.Value);
                    return obj;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var item in e.EnumerateArray())
                        list.Add(Read(item));
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    // A number that fits a long stays whole: 42 gives 42L, while 42.5, or a whole
                    // number past long's range, gives a double.
                    return e.TryGetInt64(out var integer) ? (object)integer : e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                // JSON null lands here and becomes null.
                default:
                    return null;
            }
        }
    }
}
