/*
 * Base for read-only converters of OtgPropertyValues<T>. Each subclass defines how to read one T
 * and how to tell a single-value token apart from other tokens; writing always throws.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Autodesk.Otg.Client.Entities.Model.Materials;

namespace Autodesk.Otg.Client.Converters
{
    internal abstract class OtgMaterialPropertyValuesConverter<T> : JsonConverter<OtgPropertyValues<T>>
    {
        protected abstract T GetTFromReader(ref Utf8JsonReader reader);

        protected abstract bool IsSingleValue(ref Utf8JsonReader reader);

        /// <summary>
        /// Reads a single value, an array of values, or an object whose "values" member is either.
        /// </summary>
        public override OtgPropertyValues<T> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var result = new OtgPropertyValues<T>();
            if (reader.TokenType == JsonTokenType.StartObject)
            {
                while (reader.Read() && reader.TokenType == JsonTokenType.PropertyName)
                {
                    var name = reader.GetString();
                    reader.Read();
                    if (name == OtgPropertyValues<T>.ValuesPropertyName)
                        result.Values = ReadValues(ref reader);
                    else
                        reader.Skip();
                }
                return result;
            }

            result.Values = ReadValues(ref reader);
            return result;
        }

        private T[] ReadValues(ref Utf8JsonReader reader)
        {
            if (IsSingleValue(ref reader))
                return new[] { GetTFromReader(ref reader) };
            if (reader.TokenType != JsonTokenType.StartArray)
                throw new JsonException();

            var values = new List<T>();
            while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                values.Add(GetTFromReader(ref reader));
            return values.ToArray();
        }

        public override void Write(Utf8JsonWriter writer, OtgPropertyValues<T> value, JsonSerializerOptions options)
        {
            throw new NotSupportedException();
        }
    }
}
