/*
 * Reads a JSON object with optional x, y and z members into a Vector<double> built by
 * VectorFactory.Create with a fourth component of 0; writing throws NotSupportedException.
 */
using System;
using System.Numerics;
using System.Text.Json;
using System.Text.Json.Serialization;
using Autodesk.Extensions.Numerics.Vectors;

namespace Autodesk.Otg.Client.Converters
{
    internal sealed class VectorDoubleConverter : JsonConverter<Vector<double>>
    {
        public override bool CanConvert(Type typeToConvert)
        {
            // Nullable<T> targets are rejected. IsAssignableFrom still lets base types of
            // Vector<double>, such as object, pass.
            bool isNotNullableType = typeToConvert != null && Nullable.GetUnderlyingType(typeToConvert) == null;
            return isNotNullableType && typeToConvert.IsAssignableFrom(typeof(Vector<double>));
        }

        public override Vector<double> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
                throw new JsonException();

            // Members that are missing or null keep their default of 0, so {"x":1,"z":null} gives
            // (1, 0, 0, 0).
            double x = 0, y = 0, z = 0;

            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                    return VectorFactory.Create(x, y, z, 0);
                else if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    string propertyName = reader.GetString();
                    // Advances from the property name to its value, so the next loop pass starts
                    // at the following property or at the closing brace.
                    reader.Read();
                    if (reader.TokenType != JsonTokenType.Null)
                    {
                        // Names are matched without regard to case, so "X" and "x" both set x. Any
                        // other name throws ArgumentException, not JsonException.
                        switch (propertyName.ToUpperInvariant())
                        {
                            case "X": x = reader.GetDouble(); break;
                            case "Y": y = reader.GetDouble(); break;
                            case "Z": z = reader.GetDouble(); break;

                            default:
                                throw new ArgumentException("Unexpected property name - " + propertyName);
                        }
                    }
                }
            }

            // Reached only when the input runs out before the object's closing brace.
            throw new JsonException();
        }

        public override void Write(Utf8JsonWriter writer, Vector<double> value, JsonSerializerOptions options)
        {
            throw new NotSupportedException();
        }
    }
}
