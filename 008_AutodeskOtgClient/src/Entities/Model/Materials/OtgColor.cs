using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Model.Materials
{
  /// <summary>
  /// RGBA color with float components; missing channels default to 0.
  /// </summary>
  public sealed class OtgColor
  {
    /// <summary>
    /// Red component.
    /// </summary>
    [JsonPropertyName ("r")]
    public float R
    {
      get;
      set;
    }

    /// <summary>
    /// Green component.
    /// </summary>
    [JsonPropertyName ("g")]
    public float G
    {
      get;
      set;
    }

    /// <summary>
    /// Blue component.
    /// </summary>
    [JsonPropertyName ("b")]
    public float B
    {
      get;
      set;
    }

    /// <summary>
    /// Alpha component.
    /// </summary>
    [JsonPropertyName ("a")]
    public float A
    {
      get;
      set;
    }
  }
}
