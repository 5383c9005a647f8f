using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Model.Materials
{
  /// <summary>
  /// Lists the texture's connection names and defaults to an empty array, so callers can enumerate
  /// it without a null check.
  /// </summary>
  public sealed class OtgTexture
  {
    /// <summary>
    /// Maps material texture connections.
    /// </summary>
    [JsonPropertyName ("connections")]
    public string [] Connections
    {
      get; set;
    } = System.Array.Empty<string> ();
  }
}
