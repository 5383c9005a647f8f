/*
 * Turns whatever JSON value the reader is on into an OtgPropertyValue (an array or object into a
 * placeholder) and never throws for an unexpected token type; writing throws NotSupportedException.
 */
using System;
using System.Buffers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Autodesk.Otg.Client.Entities.Properties;

namespace Autodesk.Otg.Client.Converters
{
    internal sealed class OtgPropertiesValuesConverter : JsonConverter<OtgPropertyValue>
    {
        /// <summary>
        /// Becomes the stored string when the reader can't supply a string for the current token.
        /// </summary>
        private const string UnsupportedPropertyValue = "Unsupported Property Value";

        public override OtgPropertyValue Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            try
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType.String:
                        return new OtgPropertyValue(reader.GetString());

                    case JsonTokenType.Number:
                        // Numbers keep their raw UTF-8 text and are not parsed, so 1e3 stays "1e3"
                        // with no loss of precision. ValueSequence is read when the token spans
                        // several buffer segments, because ValueSpan is empty in that case.
                        string number = reader.HasValueSequence
                            ? Encoding.UTF8.GetString(reader.ValueSequence.ToArray())
                            : Encoding.UTF8.GetString(reader.ValueSpan.ToArray());
                        return new OtgPropertyValue(number);

                    case JsonTokenType.True:
                    case JsonTokenType.False:
                        return new OtgPropertyValue(reader.GetBoolean());

                    case JsonTokenType.Null:
                        return new OtgPropertyValue(null);

                    default:
                        // For other tokens, such as the start of an array or object, GetString
                        // throws InvalidOperationException, and the catch below turns that into
                        // the placeholder value.
                        return new OtgPropertyValue(reader.GetString());
                }
            }
            catch (InvalidOperationException)
            {
                // An array or object is skipped whole (the serializer has read it ahead), so
                // the reader ends on its closing token.
                reader.TrySkip();
                return new OtgPropertyValue(UnsupportedPropertyValue);
            }
        }

        public override void Write(Utf8JsonWriter writer, OtgPropertyValue value, JsonSerializerOptions options)
        {
            throw new NotSupportedException();
        }
    }
}
