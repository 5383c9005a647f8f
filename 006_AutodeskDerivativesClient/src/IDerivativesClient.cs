using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Autodesk.Http.Fluent;
using Autodesk.Derivatives.Client.Entities;
using Autodesk.Http.DevPortal;

namespace Autodesk.Derivatives.Client
{
  /// <summary>A derivatives client definition.</summary>
  public interface IDerivativesClient : IDisposable
  {
    /// <summary>Registers a design.</summary>
    ///
    /// <remarks>Post /regservice/v1/register.</remarks>
    ///
    /// <param name="request">The request.</param>
    /// <param name="properties">Optional. The properties.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    ///
    /// <returns>An asynchronous result that yields a RegisterDesignResult.</returns>
    Task<RegisterDesignResult> RegisterDesign(RegisterDesignRequest request,
                                              IDictionary<string, object> properties = null,
                                              CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>Unregisters a registered design.</summary>
    ///
    /// <remarks>Post /regservice/v1/unregister/{urn}.</remarks>
    ///
    /// <param name="registeredDesignUrn">Input urn.</param>
    /// <param name="session">Optional. The session.</param>
    /// <param name="properties">Optional. The properties.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    ///
    /// <returns>An asynchronous result that yields a JsonResponse&lt;UnregisterDesignResponseBody&gt;</returns>
    Task<JsonResponse<UnregisterDesignResponseBody>> UnregisterDesign(string registeredDesignUrn, AcmSession session = null,
                                                                      IDictionary<string, object> properties = null,
                                                                      CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>get manifest raw.</summary>
    ///
    /// <remarks>Get /modelderivative/v2/designdata/{urn}/manifest.</remarks>
    ///
    /// <param name="request">The request for the manifest.</param>
    /// <param name="properties">Optional. The properties.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    ///
    /// <returns>An asynchronous result that yields a StringResponse.</returns>
    Task<StringResponse> GetManifestRaw(GetManifestRequest request,
                                        IDictionary<string, object> properties = null,
                                        CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>get manifest.</summary>
    ///
    /// <remarks>Get /modelderivative/v2/designdata/{urn}/manifest.</remarks>
    ///
    /// <param name="request">The request for the manifest.</param>
    /// <param name="properties">Optional. The properties.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    ///
    /// <returns>An asynchronous result that yields a JsonResponse&lt;DesignTreeNode&gt;</returns>
    Task<JsonResponse<Bubble.DesignTreeNode>> GetManifest(GetManifestRequest request,
                                                          IDictionary<string, object> properties = null,
                                                          CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>Gets the Status of the Manifest.</summary>
    ///
    /// <remarks>Get /modelderivative/v2/designdata/{urn}/manifest/status.</remarks>
    ///
    /// <param name="request">The request for the manifest status.</param>
    /// <param name="properties">Optional. The properties.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    ///
    /// <returns>An asynchronous result that yields a JsonResponse&lt;DesignTreeNode&gt;</returns>
    Task<JsonResponse<Bubble.DesignTreeNode>> GetManifestStatus(GetManifestStatusRequest request,
                                                                IDictionary<string, object> properties = null,
                                                                CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>get scope status.</summary>
    ///
    /// <remarks>Post /modelderivative/v2/designdata/regrevision/scopestatus.</remarks>
    ///
    /// <param name="request">The request for the scope status.</param>
    /// <param name="properties">Optional. The properties.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    ///
    /// <returns>An asynchronous result that yields a JsonResponse&lt;ScopeStatusResponse&gt;.</returns>
    Task<JsonResponse<ScopeStatusResponse>> GetScopeStatus(GetScopeStatusRequest request,
                                                           IDictionary<string, object> properties = null,
                                                           CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>supported.</summary>
    ///
    /// <remarks>Get /modelderivative/v2/designdata/formats.</remarks>
    ///
    /// <param name="properties">Optional. The properties.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    ///
    /// <returns>An asynchronous result that yields a SupportedItems.</returns>
    Task<JsonResponse<SupportedItems>> Supported(IDictionary<string, object> properties = null,
                                                 CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>get Derivative content.</summary>
    ///
    /// <remarks>Get /modelderivative/v2/designdata/{urn}/manifest/{derivativeurn}.</remarks>
    ///
    /// <param name="request">The request.</param>
    /// <param name="properties">Optional. The properties.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    ///
    /// <returns>A stream response with the content..</returns>
    Task<StreamResponse> GetDerivativeContent(GetDerivativeContentRequest request,
                                              IDictionary<string, object> properties = null,
                                              CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>get Derivative signed URL.</summary>
    ///
    /// <remarks>Get /modelderivative/v2/designdata/{urn}/manifest/{derivativeurn}/signedcookies.</remarks>
    ///
    /// <param name="request">The request.</param>
    /// <param name="properties">Optional. The properties.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    ///
    /// <returns>A signed URL response.</returns>
    Task<StringResponse> GetDerivativeContentSignedUrl(GetDerivativeContentRequest request,
                                                       IDictionary<string, object> properties = null,
                                                       CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// Retrieve 3D (SVF), 2D (SVF2) or thumbnail (thumbnail.png) artefacts to facilitate model visualization.
    /// </summary>
    ///
    /// <remarks>Get /modelderivative/v2/designdata/{urn}/manifest/{derivativeurn}.</remarks>
    ///
    /// <param name="request">The request.</param>
    /// <param name="properties">Optional. The properties.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    ///
    /// <returns>A stream response with the content..</returns>
    Task<StreamResponse> GetViewingDerivative(GetViewingDerivativeRequest request,
                                              IDictionary<string, object> properties = null,
                                              CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>get mime type.</summary>
    ///
    /// <remarks>Get /regsvc/v1/regrevision/{revisionurn}/mimetype.</remarks>
    ///
    /// <param name="request">The request.</param>
    /// <param name="properties">Optional. The properties.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    ///
    /// <returns>An asynchronous result that yields a MimeType.</returns>
    Task<JsonResponse<MimeType>> GetMimeType(GetMimeTypeRequest request,
                                             IDictionary<string, object> properties = null,
                                             CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>Register shallow copy.</summary>
    ///
    /// <remarks>
    /// Post /modelderivative/v2/designdata/*sourceurn,destinationurn/manifest.
    /// Note that this maps to two endpoint calls, since registration is separate from submit
    /// </remarks>.
    ///
    /// <param name="request">The request.</param>
    /// <param name="sourceUrn">Source URN.</param>
    /// <param name="properties">Optional. The properties.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    ///
    /// <returns>An asynchronous result that yields a JsonResponse&lt;ShallowCopyResponse&gt;</returns>
    Task<JsonResponse<ShallowCopyResponse>> ShallowCopy(ShallowCopyRequest request,
                                                        string sourceUrn,
                                                        IDictionary<string, object> properties = null,
                                                        CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>get thumbnail.</summary>
    ///
    /// <remarks>Get /regsvc/v1/regrevision/{revisionurn}/thumbnail.</remarks>
    ///
    /// <param name="request">The request.</param>
    /// <param name="properties">Optional. The properties.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    ///
    /// <returns>A stream response with the content..</returns>
    Task<StreamResponse> GetThumbnail(GetThumbnailRequest request,
                                      IDictionary<string, object> properties = null,
                                      CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>get endpoints.</summary>
    ///
    /// <remarks>Gets /regsvc/v1/endpoints.</remarks>
    ///
    /// <param name="request">The request.</param>
    /// <param name="properties">The properties.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    ///
    /// <returns>An asynchronous result that yields a JsonResponse&lt;GetEndpointsResponse&gt;.</returns>
    Task<JsonResponse<GetEndpointsResponse>> GetEndpoints(GetEndpointsRequest request,
                                                          IDictionary<string, object> properties,
                                                          CancellationToken cancellationToken);
  }
}
