using Autodesk.Extensions.Logging;

namespace Autodesk.Derivatives.Client.Logging
{
  /// <summary>An identifier for a log message.</summary>
  public enum LogId
  {
    /// <summary>Identifier for RegisterDesign.</summary>
    [LoggingId("RegisterDesign")]
    RegisterDesign,

    /// <summary>Identifier for UnregisterDesign.</summary>
    [LoggingId("UnregisterDesign")]
    UnregisterDesign,

    /// <summary>Identifier for GetManifest.</summary>
    [LoggingId("GetManifest")]
    GetManifest,

    /// <summary>Identifier for GetManifestRaw.</summary>
    [LoggingId("GetManifestRaw")]
    GetManifestRaw,

    /// <summary>Identifier for GetManifestStatus.</summary>
    [LoggingId("GetManifestStatus")]
    GetManifestStatus,

    /// <summary>Identifier for GetScopeStatus.</summary>
    [LoggingId("GetScopeStatus")]
    GetScopeStatus,

    /// <summary>Identifier for GetSupported.</summary>
    [LoggingId("GetSupported")]
    GetSupported,

    /// <summary>Identifier for GetDerivativeContent.</summary>
    [LoggingId("GetDerivativeContent")]
    GetDerivativeContent,

    /// <summary>Identifier for GetDerivativeContentSignedUrl.</summary>
    [LoggingId("GetDerivativeContentSignedUrl")]
    GetDerivativeContentSignedUrl,

    /// <summary>Identifier for GetViewingDerivative.</summary>
    [LoggingId("GetViewingDerivative")]
    GetViewingDerivative,

    /// <summary>Identifier for GetMimeType.</summary>
    [LoggingId("GetMimeType")]
    GetMimeType,

    /// <summary>Identifier for ShallowCopy.</summary>
    [LoggingId("RegisterShallowCopy")]
    RegisterShallowCopy,

    /// <summary>Identifier for GetThumbnail.</summary>
    [LoggingId("GetThumbnail")]
    GetThumbnail,

    /// <summary>Identifier for getEndpoints.</summary>
    [LoggingId("GetEndpoints")]
    GetEndpoints
  }
}
