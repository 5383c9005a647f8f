/*
 * Maps the manifest's status text to OtgConversionStatus when reading, and writes it back as
 * lower-case text.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Autodesk.Otg.Client.Entities.Manifest;

namespace Autodesk.Otg.Client.Converters
{
    internal class OtgConversionStatusConverter : JsonConverter<OtgConversionStatus>
    {
        public override OtgConversionStatus Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.String)
            {
                string text = reader.GetString();
                // Enum.TryParse ignores case and matches member names, not the EnumMember values.
                // So "InProgress" and "inprogress" both give Inprogress, and numeric text such as
                // "2" gives Success.
                if (Enum.TryParse(text, true, out OtgConversionStatus status))
                    return status;
            }

            // Non-string tokens and text that doesn't parse both fall back to Unknown instead of
            // throwing.
            return OtgConversionStatus.Unknown;
        }

        public override void Write(Utf8JsonWriter writer, OtgConversionStatus value, JsonSerializerOptions options)
        {
            // Writes the lower-cased member name, so Inprogress is written as "inprogress".
            writer.WriteStringValue(value.ToString().ToLowerInvariant());
        }
    }
}
