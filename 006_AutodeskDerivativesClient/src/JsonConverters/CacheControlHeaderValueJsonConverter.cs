/*
 * Writes a CacheControlHeaderValue as its header string. Reads one back by parsing a JSON string,
 * and throws InvalidOperationException, including the text, when parsing fails.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http.Headers;

namespace Autodesk.Derivatives.Client.JsonConverters
{
    /// <summary>
    /// Enables proper deserialization of a <see cref="CacheControlHeaderValue"/>.
    /// </summary>
    public class CacheControlHeaderValueJsonConverter : JsonConverter
    {
        /// <inheritdoc/>
        public override void 
        WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // ToString produces header syntax, so a value with a MaxAge of 60 seconds is written
            // as "max-age=60".
            writer.WriteValue(value.ToString());
        }

        /// <inheritdoc/>
        public override object
        ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var cacheString = JToken.Load(reader).Value<string>();

            // Reading "max-age=60" gives a value whose MaxAge is 60 seconds. Text that is not a
            // valid Cache-Control header stops the read with the exception.
            if (!CacheControlHeaderValue.TryParse(cacheString, out var cacheControl))
                throw new InvalidOperationException("The following string doesn't parse to a CacheControlHeaderValue: " + cacheString);

            return cacheControl;
        }

        /// <inheritdoc/>
        public override bool
        CanConvert(Type objectType) => objectType == typeof(CacheControlHeaderValue);
    }
}
