/*
 * Two Json.NET converters. LongToStringConverter writes 64-bit integers as strings and reads
 * either a string or a number back. NumericDictionaryConverter writes dictionaries keyed by an
 * integer type as JSON objects and parses the property names back into that key type.
 */
using System;
using System.Collections;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BraroNia.Services.Core
{
    /// <summary>
    /// Writes a long as a JSON string, and reads it from a string or a number.
    /// </summary>
    public class LongToStringConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(long) || objectType == typeof(long?);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Invariant culture keeps the text to plain digits. For example, 9007199254740993
            // becomes "9007199254740993", a value that a reader holding numbers as doubles could
            // not keep exactly.
            writer.WriteValue(((long)value).ToString(CultureInfo.InvariantCulture));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // reader.Value is a string for "42" and a long for 42. Convert.ToInt64 takes both,
            // throws on non-numeric text, and rounds a fractional number to the nearest even one.
            return reader.TokenType == JsonToken.Null ? null : Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Writes and reads dictionaries whose keys are integers, parsing the keys itself.
    /// </summary>
    public class NumericDictionaryConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            if (!objectType.IsGenericType || !typeof(IDictionary).IsAssignableFrom(objectType))
            {
                return false;
            }

            var key = objectType.GetGenericArguments()[0];
            // The type-code range covers the eight integer types from SByte to UInt64. Enums
            // report their underlying code, so they are excluded first.
            return !key.IsEnum && Type.GetTypeCode(key) is >= TypeCode.SByte and <= TypeCode.UInt64;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (DictionaryEntry entry in (IDictionary)value)
            {
                writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                // The value goes back through the serializer, so its own converters and settings
                // apply.
                serializer.Serialize(writer, entry.Value);
            }

            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var types = objectType.GetGenericArguments();
            var dictionary = (IDictionary)Activator.CreateInstance(objectType);
            foreach (var property in JObject.Load(reader).Properties())
            {
                // Property names are parsed into the key type, so "007" and "7" both become key 7
                // and the later one wins. Text that is not a number in range throws.
                dictionary[Convert.ChangeType(property.Name, types[0], CultureInfo.InvariantCulture)] = property.Value.ToObject(types[1], serializer);
            }

            return dictionary;
        }
    }
}
