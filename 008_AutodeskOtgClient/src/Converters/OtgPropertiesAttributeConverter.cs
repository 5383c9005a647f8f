/*
 * Decodes a property attribute stored as a positional JSON array into an OtgPropertyAttribute;
 * writing throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Autodesk.Otg.Client.Entities.Properties;
using Autodesk.Otg.Client.Internal;

namespace Autodesk.Otg.Client.Converters
{
    internal sealed class OtgPropertiesAttributeConverter : JsonConverter<OtgPropertyAttribute>
    {
        public override OtgPropertyAttribute Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // A bare string token yields null, so consumers of decoded attributes must allow null
            // entries.
            if (reader.TokenType == JsonTokenType.String)
                return null;

            // Entries are read by position in this order: name, category, type, unit, description,
            // display name and flags, then an optional display precision.
            List<object> fields = JsonReaderExtensions.ReadArray(ref reader);
            // Convert.ChangeType turns numeric entries into Int32 before the enum casts, so a type
            // entry of 20 becomes String. An array with fewer than seven entries makes the list
            // indexer throw ArgumentOutOfRangeException.
            var attribute = new OtgPropertyAttribute
            {
                Name = (string)Convert.ChangeType(fields[0], TypeCode.String),
                Category = (string)Convert.ChangeType(fields[1], TypeCode.String),
                Type = (OtgPropertyAttributeType)Convert.ChangeType(fields[2], TypeCode.Int32),
                Unit = (string)Convert.ChangeType(fields[3], TypeCode.String),
                Description = (string)Convert.ChangeType(fields[4], TypeCode.String),
                DisplayName = (string)Convert.ChangeType(fields[5], TypeCode.String),
                Flags = (OtgPropertyAttributeFlags)Convert.ChangeType(fields[6], TypeCode.Int32)
            };

            // DisplayPrecision is set from the eighth entry only when that entry exists; otherwise
            // it stays 0.
            if (fields.Count > 7)
                attribute.DisplayPrecision = (int)Convert.ChangeType(fields[7], TypeCode.Int32);

            return attribute;
        }

        public override void Write(Utf8JsonWriter writer, OtgPropertyAttribute value, JsonSerializerOptions options)
        {
            throw new NotSupportedException();
        }
    }
}
