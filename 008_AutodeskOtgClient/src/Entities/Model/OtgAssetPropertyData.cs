using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Model
{
  /// <summary>
  /// Three string paths for property-data assets, read from "avs", "offsets" and "dbid"; each is
  /// null when its field is absent.
  /// </summary>
  public class OtgAssetPropertyData
  {
    [JsonPropertyName ("avs")]
    public string Avs
    {
      get; set;
    }


    [JsonPropertyName ("offsets")]
    public string Offsets
    {
      get; set;
    }


    [JsonPropertyName ("dbid")]
    public string DatabaseId
    {
      get; set;
    }
  }
}
