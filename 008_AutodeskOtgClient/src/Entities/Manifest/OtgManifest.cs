using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Autodesk.Extensions.Conversion;
using Autodesk.Otg.Client.Converters;
using Autodesk.Otg.Client.Internal;

namespace Autodesk.Otg.Client.Entities.Manifest
{
  /// <summary>
  /// Conversion status and output locations for one translation.
  /// </summary>
  public sealed partial class OtgManifest
  {
    [JsonPropertyName ("version")]
    public int Version
    {
      get; set;
    }

    /// <summary>
    /// Status uses a custom converter instead of default enum handling.
    /// </summary>
    [JsonPropertyName ("status")]
    [JsonConverter (typeof (OtgConversionStatusConverter))]
    public OtgConversionStatus Status
    {
      get; set;
    }

    /// <summary>
    /// Lists derived entities that have succeeded.
    /// </summary>
    [JsonPropertyName ("success")]
    public string Success
    {
      get; set;
    }

    /// <summary>
    /// List derived entities that are in progress.
    /// </summary>
    [JsonPropertyName ("progress")]
    public string Progress
    {
      get; set;
    }

    /// <summary>
    /// If multiple translations exist in the hierarchy, this value represents the root translation
    /// file to be loaded on the client-side.
    /// </summary>
    [JsonPropertyName ("urn")]
    public string Urn
    {
      get; set;
    }

    /// <summary>
    /// Safely URL decoded.
    /// </summary>
    [JsonIgnore]
    public string UrnDecoded
    {
      get
      {
        // A null Urn gives null.
        return this.Urn.SafeUrlDecode_RFC6920 ();
      }
      set
      {
        // The setter encodes, so Urn always holds the encoded form.
        this.Urn = value.SafeUrlEncode_RFC6920 ();
      }
    }

    /// <summary>
    /// PDB version
    /// </summary>
    [JsonPropertyName("pdb_manifest")]
    public OtgPropertyDataManifest PropertyDataManifest
    {
      get; set;
    }

    /// <summary>
    /// Views are kept as raw JSON elements and left uninterpreted.
    /// </summary>
    [JsonPropertyName ("views")]
    public IDictionary<string, JsonElement> Views
    {
      get; set;
    }

    /// <summary>
    /// Paths to the translation artifacts.
    /// </summary>
    [JsonPropertyName ("paths")]
    public OtgPaths Paths
    {
      get; set;
    }

    /// <summary>
    /// Excluded from JSON, so it has to be set by code.
    /// </summary>
    [JsonIgnore]
    public DateTimeOffset? StartedAt
    {
      get; set;
    }

    [JsonPropertyName ("last_modified_at")]
    public DateTimeOffset? LastModifiedAt
    {
      get; set;
    }

    /// <summary>
    /// Input file type.
    /// </summary>
    [JsonIgnore]
    public string InputFileType
    {
      // Excluded from JSON and filled by code, not by deserialization.
      get; set;
    }

    /// <summary>
    /// Error details.
    /// </summary>
    [JsonPropertyName ("error")]
    public JsonDocument Error
    {
      // Raw error payload, kept as a JsonDocument, which is IDisposable.
      get; set;
    }
  }
}
