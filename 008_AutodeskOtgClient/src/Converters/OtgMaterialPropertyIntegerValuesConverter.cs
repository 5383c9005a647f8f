/*
 * Handles integer material values: any number token counts as single, and GetInt32 throws for 2.5
 * or for values outside Int32 range.
 */
using System.Text.Json;

namespace Autodesk.Otg.Client.Converters
{
    internal sealed class OtgMaterialPropertyIntegerValuesConverter : OtgMaterialPropertyValuesConverter<int>
    {
        protected override int GetTFromReader(ref Utf8JsonReader reader)
        {
            return reader.GetInt32();
        }

        protected override bool IsSingleValue(ref Utf8JsonReader reader)
        {
            return reader.TokenType == JsonTokenType.Number;
        }
    }
}
