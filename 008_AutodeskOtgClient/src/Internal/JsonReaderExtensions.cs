/*
 * Reads a JSON array of plain values into a list.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace Autodesk.Otg.Client.Internal
{
    internal static class JsonReaderExtensions
    {
        /// <summary>
        /// Reads the array the reader stands on, leaving it on the closing bracket. Strings come back
        /// as string, integers as long, other numbers as double, true/false as bool, null as null.
        /// </summary>
        public static List<object> ReadArray(ref Utf8JsonReader reader)
        {
            if (reader.TokenType != JsonTokenType.StartArray)
                throw new JsonException();

            var items = new List<object>();
            while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType.String: items.Add(reader.GetString()); break;
                    case JsonTokenType.Number: items.Add(reader.TryGetInt64(out var l) ? l : (object)reader.GetDouble()); break;
                    case JsonTokenType.True:
                    case JsonTokenType.False: items.Add(reader.GetBoolean()); break;
                    case JsonTokenType.Null: items.Add(null); break;
                    default: throw new JsonException($"Unexpected {reader.TokenType} in array");
                }
            }

            return items;
        }
    }
}
