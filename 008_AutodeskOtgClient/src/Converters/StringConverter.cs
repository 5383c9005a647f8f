/*
 * Reads a JSON string, or a number that fits in Int32, as a .NET string, for fields that may
 * arrive in either form; writing throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Converters
{
    internal sealed class StringConverter : JsonConverter<string>
    {
        public override bool CanConvert(Type typeToConvert)
        {
            // IsAssignableFrom(typeof(string)) also accepts base types of string, such as object.
            return typeToConvert != null && typeToConvert.IsAssignableFrom(typeof(string));
        }

        public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // The number 42 becomes "42" in invariant culture. The number 1.5, a number outside
            // Int32 range, null, or any other token throws JsonException.
            if (reader.TokenType == JsonTokenType.String)
                return reader.GetString();
            else if (reader.TokenType == JsonTokenType.Number && reader.TryGetInt32(out int i))
                return i.ToString(CultureInfo.InvariantCulture);
            else throw new JsonException();
        }

        public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
        {
            throw new NotSupportedException();
        }
    }
}
