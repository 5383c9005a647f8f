using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Operations
{
  /// <summary>
  /// Request body for enqueueing a conversion, with snake_case JSON names; ForceConversion is
  /// nullable, so it has a third state, null, besides true and false.
  /// </summary>
  public class EnqueueConversionRequest
  {
    [JsonPropertyName ("urn")]
    public string Urn
    {
      get; set;
    }


    [JsonPropertyName ("account_id")]
    public string AccountId
    {
      get; set;
    }


    [JsonPropertyName ("project_id")]
    public string ProjectId
    {
      get; set;
    }


    [JsonPropertyName ("force_conversion")]
    public bool? ForceConversion
    {
      get; set;
    }
  }
}
