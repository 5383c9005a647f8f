/*
 * Writes a single FromBody wherever the serializer meets one directly. It becomes the bare URN
 * string when FileName is null or empty, and an object with "urn" and "filename" otherwise.
 * CanRead is false, so Newtonsoft never calls ReadJson.
 */
using System;
using Autodesk.Derivatives.Client.Entities;
using Newtonsoft.Json;

namespace Autodesk.Derivatives.Client.JsonConverters
{
    /// <summary>
    /// Enables proper deserialization of a <see cref="FromBody"/> based on the number of items in the enclosingEnumerable.
    /// </summary>
    public class FromBodyValueConverter : JsonConverter
    {
        /// <inheritdoc/>
        public override bool
        CanConvert(Type objectType) => objectType == typeof(FromBody);

        /// <inheritdoc/>
        public override bool CanRead => false;

        /// <inheritdoc/>
        public override object
        ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException("NotSupported to indicate that this is genuinely not expected to be used.");
        }

        /// <inheritdoc/>
        public override void
        WriteJson(
            JsonWriter writer,
            object value,
            JsonSerializer serializer)
        {
            if (value is FromBody fromBody)
            {
                // Example: Urn "a" with FileName "" writes "a", and with FileName "f.rvt" writes
                // {"urn":"a","filename":"f.rvt"}.
                if (string.IsNullOrEmpty(fromBody.FileName))
                {
                    // A bare string has no room for a file name, so this shape is used only when
                    // FileName is empty.
                    writer.WriteValue(fromBody.Urn);
                }
                else
                {
                    writer.WriteStartObject();

                    // The lower-cased names match the JsonProperty keys on FromBody.
                    writer.WritePropertyName(nameof(FromBody.Urn).ToLower());
                    writer.WriteValue(fromBody.Urn);

                    writer.WritePropertyName(nameof(FromBody.FileName).ToLower());
                    writer.WriteValue(fromBody.FileName);

                    writer.WriteEndObject();
                }
            }
        }
    }
}
