/*
 * Passes a URN string through SafeBase64's encoder when writing JSON and through the matching
 * decoder when reading. The decorated property therefore holds the decoded form in memory.
 */
using Autodesk.Extensions.Conversion;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Autodesk.Derivatives.Client.JsonConverters
{
    /// <summary>
    /// CanConvert accepts only string, but the converter is attached through property attributes
    /// such as the one on ScopeStatusResponse.Urn.
    /// </summary>
    public class EncodedUrnConverter : JsonConverter
    {
        /// <inheritdoc/>
        public override void
        WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(SafeBase64.SafeUrlEncode_RFC6920(value.ToString()));
        }

        /// <inheritdoc/>
        public override object
        ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return SafeBase64.SafeUrlDecode_RFC6920(JToken.Load(reader).Value<String>());
        }

        /// <inheritdoc/>
        public override bool
        CanConvert(Type objectType) => objectType == typeof(string);

    }
}
