using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Model.Materials
{
  /// <summary>
  /// Holds a flat array of matrix elements, empty rather than null by default.
  /// </summary>
  public sealed class OtgMaterialMatrix
  {
    [JsonPropertyName ("elements")]
    public float [] Elements
    {
      get; set;
    } = System.Array.Empty<float>();
  }
}
