using System.Numerics;
using Autodesk.Extensions.Numerics.Vectors;
using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Model
{
  /// <summary>
  /// Top-level model metadata read from the model JSON; several keys contain spaces.
  /// </summary>
  public partial class OtgModel
  {
    /// <summary>
    /// Name of the model derivative (file name).
    /// </summary>
    [JsonPropertyName ("name")]
    public string Name
    {
      get; set;
    }

    /// <summary>
    /// Conversion version (e.g. 1.6.2).
    /// </summary>
    [JsonPropertyName ("version")]
    public string Version
    {
      get; set;
    }

    /// <summary>
    /// List of available manifest entries.
    /// </summary>
    [JsonPropertyName ("manifest")]
    public OtgModelManifest Manifest
    {
      get; set;
    }

    /// <summary>
    /// Model statistics (such as the number of geometries, materials, etc).
    /// </summary>
    [JsonPropertyName ("stats")]
    public OtgModelStats Stats
    {
      get; set;
    }

    /// <summary>
    /// Model bounding box (in OTG coordinates space).
    /// </summary>
    [JsonPropertyName ("world bounding box")]
    public OtgModelBoundingBox WorldBoundingBox
    {
      get; set;
    }

    /// <summary>
    /// The up vector of the model (in OTG coordinates space).
    /// </summary>
    [JsonPropertyName ("world up vector")]
    public OtgModelSingleVector WorldUpVector
    {
      get; set;
    }

    /// <summary>
    /// The front vector (call screen direction) of the model (in OTG coordinates space).
    /// </summary>
    [JsonPropertyName ("world front vector")]
    public OtgModelSingleVector WorldFrontVector
    {
      get; set;
    }

    /// <summary>
    /// The north vector of the model (in OTG coordinates space).
    /// </summary>
    [JsonPropertyName ("world north vector")]
    public OtgModelSingleVector WorldNorthVector
    {
      get; set;
    }

    /// <summary>
    /// Distance Unit (feet, meters, etc).
    /// </summary>
    [JsonPropertyName ("distance unit")]
    public OtgModelDistanceUnit DistanceUnit
    {
      get; set;
    }

    /// <summary>
    /// RTC offsets for each top-level fragment.
    /// </summary>
    [JsonPropertyName ("fragmentTransformsOffset")]
    public Vector<double> FragmentTransformsOffset
    {
      // System.Numerics.Vector, built by the extensions' VectorFactory.
      get; set;
    }

    /// <summary>
    /// The optional georeference.
    /// </summary>
    [JsonPropertyName ("georeference")]
    public OtgModelGeoReference GeoReference
    {
      // Null when the model has no georeference; the placement transform then skips translation.
      get; set;
    }

    /// <summary>
    /// Additional parameters for the model (if any have been persisted).
    /// </summary>
    [JsonPropertyName ("custom values")]
    public OtgModelCustomValues CustomValues
    {
      // May be null, in which case placement falls back to a zero angle and the identity rotation.
      get; set;
    }
  }
}
