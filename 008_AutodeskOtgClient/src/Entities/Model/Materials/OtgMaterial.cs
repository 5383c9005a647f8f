/*
 * Describes one material for System.Text.Json: identifying strings, a table of typed properties,
 * named textures, a transparency flag and a matrix.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Model.Materials
{
  public sealed class OtgMaterial
  {
    [JsonPropertyName ("tag")]
    public string Tag
    {
      get; set;
    }


    [JsonPropertyName ("proteinType")]
    public string ProteinType
    {
      get; set;
    }


    [JsonPropertyName ("definition")]
    public string Definition
    {
      get; set;
    }


    [JsonPropertyName ("properties")]
    public OtgMaterialProperties Properties
    {
      get; set;
    }


    /// <summary>
    /// Starts as an empty dictionary, so it stays non-null when the JSON has no "textures" field;
    /// an explicit JSON null still sets it to null.
    /// </summary>
    [JsonPropertyName ("textures")]
    public IDictionary<string, OtgTexture> Textures
    {
      get; set;
    } = new Dictionary<string, OtgTexture>();


    [JsonPropertyName ("transparent")]
    public bool Transparent
    {
      get; set;
    }


    [JsonPropertyName ("matrix")]
    public OtgMaterialMatrix Matrix
    {
      get; set;
    }
  }
}
