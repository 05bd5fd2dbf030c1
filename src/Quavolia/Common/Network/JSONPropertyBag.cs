/*
 * Keeps named values in a dictionary and converts them to and from JSON text with
 * System.Text.Json. Read walks a parsed document recursively, turning objects into nested bags,
 * arrays into List<object> and numbers into long or double. Write walks the same shapes back out
 * through a Utf8JsonWriter, and Serialize copies the resulting text into a caller's buffer.
 */
namespace Quavolia.Common.Network
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Text.Encodings.Web;
    using System.Text.Json;

    /// <summary>
    /// Named values read from and written as a JSON object. Nested objects are bags, arrays are
    /// lists, numbers are long or double.
    /// </summary>
    public class JSONPropertyBag
    {
        private static readonly JsonWriterOptions WriterOptions = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public JSONPropertyBag()
        {
        }

        /// <summary>
        /// Null or empty text gives an empty bag.
        /// </summary>
        public JSONPropertyBag(string json)
        {
            if (string.IsNullOrEmpty(json))
                return;

            // The parsed document holds pooled memory and is disposed at once, so Read copies
            // every value out before that happens. Malformed text throws a JsonException.
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                // The root must be a JSON object; text such as [1,2] or 5 makes EnumerateObject
                // throw.
                Fill(document.RootElement);
            }
        }

        public void SetValue(string key, object value)
        {
            this.values[key] = value;
        }

        public bool TryGetValue(string key, out object value)
        {
            return this.values.TryGetValue(key, out value);
        }

        /// <summary>
        /// Null when the key is missing or its value is null.
        /// </summary>
        public string GetValueAsString(string key)
        {
            object value;
            return TryGetValue(key, out value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
        }

        /// <summary>
        /// False when the key is missing; a null value gives null, any other is converted.
        /// </summary>
        public bool TryGetValueAsNullable<T>(string key, Converter<object, T> converter, out T? value) where T : struct
        {
            object objValue;
            bool found = TryGetValue(key, out objValue);
            // The converter runs only on a non-null value. A missing key also yields null, and
            // only the return value tells the two cases apart.
            value = (objValue == null) ? (T?)null : converter(objValue);
            return found;
        }

        /// <summary>
        /// Writes the JSON text into the buffer; false when it does not fit.
        /// </summary>
        public bool Serialize(char[] buffer, out int length)
        {
            // Length counts UTF-16 chars. When the text does not fit, length still reports the
            // size needed and the buffer is left untouched, so a caller can retry with a buffer at
            // least that long.
            string json = ToString();
            length = json.Length;
            if (length > buffer.Length)
                return false;

            json.CopyTo(0, buffer, 0, length);
            return true;
        }

        public override string ToString()
        {
            MemoryStream stream = new MemoryStream();
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, WriterOptions))
            {
                // Disposing the writer at the end of this block flushes it; reading the stream
                // before that could miss buffered output.
                Write(writer, this);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        private void Fill(JsonElement element)
        {
            foreach (JsonProperty property in element.EnumerateObject())
            {
                // A name that appears twice in the object keeps the later value.
                this.values[property.Name] = Read(property.Value);
            }
        }

        private static object Read(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONPropertyBag bag = new JSONPropertyBag();
                    bag.Fill(element);
                    return bag;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                        list.Add(Read(item));
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long number;
                    // 42 becomes a long; 1.5, and an integer too large for long such as
                    // 99999999999999999999, become double.
                    return element.TryGetInt64(out number) ? (object)number : element.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return element.GetBoolean();
                default:
                    return null;
            }
        }

        private static void Write(Utf8JsonWriter writer, object value)
        {
            JSONPropertyBag bag = value as JSONPropertyBag;
            IList list = value as IList;
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else if (value is string)
            {
                writer.WriteStringValue((string)value);
            }
            else if (bag != null)
            {
                writer.WriteStartObject();
                foreach (KeyValuePair<string, object> entry in bag.values)
                {
                    writer.WritePropertyName(entry.Key);
                    Write(writer, entry.Value);
                }
                writer.WriteEndObject();
            }
            else if (list != null)
            {
                writer.WriteStartArray();
                // Any IList counts, arrays included, so a byte[] is written as an array of numbers
                // rather than as a base64 string.
                foreach (object item in list)
                    Write(writer, item);
                writer.WriteEndArray();
            }
            else
            {
                // Numbers and booleans end up here. Read turns every integer into long, so an int
                // set with SetValue comes back as long after a write and a parse.
                JsonSerializer.Serialize(writer, value, value.GetType());
            }
        }
    }
}
