/*
 * Generic holder for a values array, empty by default; the JSON name is an internal constant
 * visible across the assembly.
 */
using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Model.Materials
{
  public class OtgPropertyValues<TValueType>
  {
    internal const string ValuesPropertyName = "values";


    [JsonPropertyName (ValuesPropertyName)]
    public TValueType [] Values
    {
      get; set;
    } = System.Array.Empty<TValueType>();
  }
}
