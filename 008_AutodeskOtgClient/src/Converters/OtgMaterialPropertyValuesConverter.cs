/*
 * Base for read-only converters of OtgPropertyValues<T>. Each subclass defines how to read one T
 * and how to tell a single-value token apart from other tokens; writing always throws.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Autodesk.Otg.Client.Entities.Model.Materials;

namespace Autodesk.Otg.Client.Converters
{
    internal abstract class OtgMaterialPropertyValuesConverter<T> : JsonConverter<OtgPropertyValues<T>>
    {
        protected abstract T GetTFromReader(ref Utf8JsonReader reader);

        protected abstract bool IsSingleValue(ref Utf8JsonReader reader);

        public override void Write(Utf8JsonWriter writer, OtgPropertyValues<T> value, JsonSerializerOptions options)
        {
            throw new NotSupportedException();
        }
    }
}
