using System.Text.Json;
using System.Text.Json.Serialization;
using Autodesk.Otg.Client.Converters;

namespace Autodesk.Otg.Client
{
    internal static class OtgJsonSerializers
    {
        /// <summary>
        /// These options are shared static instances. System.Text.Json locks options after first
        /// use, so they must not be modified afterwards.
        /// </summary>
        public static JsonSerializerOptions Default { get; } = new JsonSerializerOptions();

        /// <summary>
        /// Custom serializer configuration for model JSON serializations.
        /// </summary>
        public static JsonSerializerOptions Model { get; } = new JsonSerializerOptions
        {
            Converters =
            {
                new VectorDoubleConverter(),
                new StringConverter(),
            }
        };

        /// <summary>
        /// Custom serializer configuration for materials JSON serializations.
        /// </summary>
        public static JsonSerializerOptions Materials { get; } = new JsonSerializerOptions
        {
            Converters =
            {
                new OtgMaterialPropertyIntegerValuesConverter(),
                new OtgMaterialPropertyBoolValuesConverter()
                // we don't need converter for float values, because there exists built-in support
            }
        };
    }
}
