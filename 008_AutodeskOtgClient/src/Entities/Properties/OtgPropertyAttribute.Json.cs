using System.Text.Json.Serialization;
using Autodesk.Otg.Client.Converters;

namespace Autodesk.Otg.Client.Entities.Properties
{
    /// <summary>
    /// A class for the property attribute object.
    /// </summary>
    [JsonConverter(typeof(OtgPropertiesAttributeConverter))]
    public sealed partial class OtgPropertyAttribute
    {
    }
}
