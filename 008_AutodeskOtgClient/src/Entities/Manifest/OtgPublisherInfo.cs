using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Manifest;

/// <summary>
/// A class for the publisher information object.
/// </summary>
public sealed class OtgPublisherInfo
{
    #region Properties

    /// <summary>
    /// The name of the application.
    /// </summary>
    [JsonPropertyName("app_name")]
    public string AppName { get; set; }

    /// <summary>
    /// The version string for the application.
    /// </summary>
    [JsonPropertyName("app_version")]
    public string AppVersion { get; set; }

    /// <summary>
    /// The organization name.
    /// </summary>
    [JsonPropertyName("org_name")]
    public string OrgName { get; set; }

    /// <summary>
    /// The publisher name.
    /// </summary>
    [JsonPropertyName("publisher")]
    public string Publisher { get; set; }

    /// <summary>
    /// Whether the publisher supports stable object IDs.
    /// </summary>
    [JsonPropertyName("supports_stable_ids")]
    public bool SupportsStableIds { get; set; }

    #endregion
}
