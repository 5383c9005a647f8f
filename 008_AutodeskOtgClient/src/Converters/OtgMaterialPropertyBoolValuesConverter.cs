/*
 * Handles boolean material values: only a true or false token counts as a single value, and
 * GetBoolean reads it.
 */
using System.Text.Json;

namespace Autodesk.Otg.Client.Converters
{
    internal sealed class OtgMaterialPropertyBoolValuesConverter : OtgMaterialPropertyValuesConverter<bool>
    {
        protected override bool GetTFromReader(ref Utf8JsonReader reader)
        {
            return reader.GetBoolean();
        }

        protected override bool IsSingleValue(ref Utf8JsonReader reader)
        {
            return reader.TokenType == JsonTokenType.False || reader.TokenType == JsonTokenType.True;
        }
    }
}
