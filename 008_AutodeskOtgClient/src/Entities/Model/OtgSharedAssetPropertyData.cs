using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Model
{
  /// <summary>
  /// File names of the shared attribute, value and id tables.
  /// </summary>
  public class OtgSharedAssetPropertyData
  {
    /// <summary>
    /// Bubble bundle shared attributes L0 file name.
    /// </summary>
    [JsonPropertyName ("attrs")]
    public string Attributes
    {
      get; set;
    }

    /// <summary>
    /// Bubble bundle shared values L0 file name.
    /// </summary>
    [JsonPropertyName ("values")]
    public string Values
    {
      get; set;
    }

    /// <summary>
    /// Bubble bundle shared ids Id Mapping L0 file name.
    /// </summary>
    [JsonPropertyName ("ids")]
    public string Ids
    {
      get; set;
    }
  }
}
