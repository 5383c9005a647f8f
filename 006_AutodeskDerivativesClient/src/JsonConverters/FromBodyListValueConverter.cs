/*
 * Writes an IEnumerable<FromBody> as a bare URN string when it holds a single entry with no file
 * name, and as an array otherwise. Entries are written by hand in WriteFromBody, so
 * FromBodyValueConverter plays no part. CanRead is false, so deserialization never reaches
 * ReadJson.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Derivatives.Client.Entities;
using Newtonsoft.Json;

namespace Autodesk.Derivatives.Client.JsonConverters
{
    /// <summary>
    /// Enables proper deserialization of a IEnumerable<see cref="FromBody"/> based on the number of items in <see cref="FromBody"/>.
    /// </summary>
    public class FromBodyListValueConverter : JsonConverter
    {
        /// <inheritdoc/>
        public override bool
        CanConvert(Type objectType) => objectType == typeof(IEnumerable<FromBody>);

        /// <inheritdoc/>
        public override bool CanRead => false;

        /// <inheritdoc/>
        public override object
        ReadJson(
            JsonReader reader,
            Type objectType,
            object existingValue,
            JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public override void
        WriteJson(
            JsonWriter writer,
            object value,
            JsonSerializer serializer)
        {
            if (value is IEnumerable<FromBody> fromBodies)
            {
                // The list is built once, so the count test and the loop see the same items.
                var fromBodyList = fromBodies.ToList();

                // Examples: [{Urn:"a"}] writes "a"; [{Urn:"a"},{Urn:"b"}] writes ["a","b"];
                // [{Urn:"a",FileName:"f"}] writes [{"urn":"a","filename":"f"}]; an empty list, or
                // [null], writes [].
                if (fromBodyList.Count == 1 && fromBodyList.First() != null && string.IsNullOrEmpty(fromBodyList.First().FileName))
                {
                    WriteFromBody(fromBodyList.First(), writer);
                }
                else
                {
                    writer.WriteStartArray();

                    foreach (var fromBodyItem in fromBodyList)
                    {
                        WriteFromBody(fromBodyItem, writer);
                    }

                    writer.WriteEndArray();
                }
            }
        }

        private void WriteFromBody(FromBody frombody, JsonWriter writer)
        {
            // Null entries are skipped, so the array can hold fewer elements than the list.
            if (frombody != null)
            {
                if (string.IsNullOrEmpty(frombody.FileName))
                {
                    writer.WriteValue(frombody.Urn);
                }
                else
                {
                    writer.WriteStartObject();

                    // nameof(...).ToLower() gives "urn" and "filename", the same keys that
                    // FromBody declares.
                    writer.WritePropertyName(nameof(FromBody.Urn).ToLower());
                    writer.WriteValue(frombody.Urn);

                    writer.WritePropertyName(nameof(FromBody.FileName).ToLower());
                    writer.WriteValue(frombody.FileName);

                    writer.WriteEndObject();
                }
            }
        }
    }
}
