// Stand-in for the outside helper library's Newtonsoft enum converter (Autodesk.Extensions.Json.Converters.JsonEnumStringConverter).
using System;
using System.Reflection;
using Newtonsoft.Json;

namespace Autodesk.Extensions.Json.Converters
{
    /// <summary>
    /// Writes an enum (or nullable enum) as its <see cref="JsonEnumStringAttribute"/> text, or its
    /// name when it has none, and reads either form back ignoring case.
    /// </summary>
    public class JsonEnumStringConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => (Nullable.GetUnderlyingType(objectType) ?? objectType).IsEnum;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            var field = value.GetType().GetField(value.ToString());
            writer.WriteValue(field?.GetCustomAttribute<JsonEnumStringAttribute>()?.Value ?? value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var enumType = Nullable.GetUnderlyingType(objectType);
            if (reader.TokenType == JsonToken.Null && enumType != null)
            {
                return null;
            }
            enumType = enumType ?? objectType;
            var text = Convert.ToString(reader.Value);
            foreach (var field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (string.Equals(field.GetCustomAttribute<JsonEnumStringAttribute>()?.Value, text, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(field.Name, text, StringComparison.OrdinalIgnoreCase))
                {
                    return field.GetValue(null);
                }
            }
            throw new JsonSerializationException($"'{text}' is not a value of {enumType.Name}.");
        }
    }
}
