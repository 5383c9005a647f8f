/*
 * Lists materials keyed by string, with a version, a transparency flag and user asset names;
 * arrays and dictionary default to empty. It is not sealed, so OtgMaterialManifest can extend it.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Model.Materials
{
  public class OtgSimpleMaterialManifest
  {
    [JsonPropertyName ("version")]
    public uint Version
    {
      get; set;
    }

    [JsonPropertyName ("transparent")]
    public bool Transparent
    {
      get; set;
    }

    [JsonPropertyName ("userassets")]
    public string [] UserAssets
    {
      get; set;
    } = System.Array.Empty<string> ();

    [JsonPropertyName ("materials")]
    public IDictionary<string, OtgMaterial> Materials
    {
      get; set;
    } = new Dictionary<string, OtgMaterial> ();
  }
}
