/*
 * Wraps the derivative service's HTTP endpoints in typed async methods. Each method checks its
 * request, then builds a call on the injected fluent REST client with a log id and a message
 * template, and adds path fragments, query items and headers. It then awaits a typed JSON, string
 * or stream response. URNs placed in most paths go through SafeUrlEncode_RFC6920 first, and
 * RegisterDesign and ShallowCopy also rewrite URNs inside the request body before sending. Every
 * request-sending method installs an exception factory, so failures surface as an ApigeeException
 * when ApigeeErrorParsing yields one, and otherwise as a DerivativesException or, for a 400 on
 * registration, a RegistrationFailedException.
 */
using Autodesk.Derivatives.Client.Entities;
using Autodesk.Derivatives.Client.Logging;
using Autodesk.Extensions;
using Autodesk.Extensions.Conversion;
using Autodesk.Extensions.Json;
using Autodesk.Http;
using Autodesk.Http.DevPortal;
using Autodesk.Http.Fluent;
using Autodesk.Http.Fluent.Implementation;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Derivatives.Client.Bubble;

namespace Autodesk.Derivatives.Client
{
    /// <summary>
    /// Provides access to the Manifest service.
    /// </summary>
    /// <remarks>
    /// <para>The general workflow is as follows:</para>
    /// <list type="bullet">
    /// <item><description>Register an input design with <see cref="RegisterDesign"/></description></item>
    /// <item><description>Get the manifests of the design with either <see cref="GetManifest"/> or <see cref="GetManifestStatus"/></description></item>
    /// <item><description>Download the derivatives for streaming or storage with <see cref="GetDerivativeContent"/> or <see cref="GetDerivativeContentSignedUrl"/></description></item>
    /// </list>
    /// </remarks>
    public class DerivativesClient : IDerivativesClient
    {
        /// <summary>
        /// Injected fluent client that every API method starts its request from; Dispose releases
        /// it, so handing it to this constructor hands over its lifetime.
        /// </summary>
        private readonly IFluentRestClient _client;
        /// <summary>
        /// Passed into each BuildRequest call together with a LogId, so each operation logs under
        /// its own id.
        /// </summary>
        private readonly ILogger<DerivativesClient> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="DerivativesClient"/> class.
        /// </summary>
        /// <param name="client">The rest client</param>
        /// <param name="logger">Logger for this client</param>
        public DerivativesClient(IFluentRestClient client, ILogger<DerivativesClient> logger)
        {
            _client = client;
            _logger = logger;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Public disposal goes through the virtual overload with disposing set to true, so
            // subclasses can extend cleanup by overriding Dispose(bool).
            Dispose(true);
        }

        /// <summary>
        /// Release any managed resources held.
        /// </summary>
        /// <param name="disposing">
        /// true if Dispose is directly called from IDisposable; <c>false</c> if called from finalizer
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // The REST client is released only on the disposing path.
            if (disposing)
                _client.Dispose();
        }

        #region Derivative Service API

        /// <inheritdoc />
        public async Task<RegisterDesignResult> RegisterDesign(RegisterDesignRequest request, IDictionary<string, object> properties,
            CancellationToken cancellationToken)
        {
            // Local static adapter that lets the registration-specific error mapping, where a 400
            // becomes RegistrationFailedException, be handed to WithExceptionOnFailure; the other
            // operations use GetDerivativeException directly.
            static async Task<FluentRestException> HttpExceptionFactory(HttpResponseMessage http) =>
                await GetRegistrationException(http).ConfigureAwait(false);


            // The request and its body are checked before anything is changed or sent.
            Check.IsNotNull(request, nameof(request));
            Check.IsNotNull(request.Body, nameof(request.Body));
            // At least one of a non-empty Design or a non-null DesignDescription must be present;
            // an empty-string Design counts as absent.
            if (string.IsNullOrEmpty(request.Body.Design) && request.Body.DesignDescription == null)
                throw new ArgumentException("Design or DesignDescription parameter required.", nameof(request));

            // The log template and its argument list are built in step: each placeholder appended
            // to logMessage is paired with one value added to logParameters in the same order. For
            // example, Design "d1" with Source "s1" gives "Registering design at
            // {DerivativesDesignId} copied from {DerivativesSourceId}" with arguments ["d1",
            // "s1"].
            var logMessage = "";
            var logParameters = new List<object>();
            // An empty string is handled like null here, so an empty Design falls through to the
            // design-description log text.
            if (!string.IsNullOrEmpty(request.Body.Design))
            {
                logMessage = "Registering design at {DerivativesDesignId}";
                // The value is added before encoding, so the log shows the caller's original URN.
                logParameters.Add(request.Body.Design);
                // The caller's request body is modified in place; passing the same request object
                // again would run SafeUrlEncode_RFC6920 over the already-encoded value.
                request.Body.Design = request.Body.Design.SafeUrlEncode_RFC6920();
            }
            else
                logMessage = "Registering design description";

            // Each From entry is replaced by a new FromBody with an encoded Urn and the same
            // FileName. Select is deferred, so this mapping runs when the sequence is enumerated,
            // such as during JSON serialisation.
            if (request.Body.From != null)
                request.Body.From = request.Body.From.Select(c => new FromBody
                {
                    Urn = c.Urn.SafeUrlEncode_RFC6920(),
                    FileName = c.FileName
                });

            // Source is optional; when present it extends the log template and is encoded the same
            // way as Design.
            if (!string.IsNullOrEmpty(request.Body.Source))
            {
                logMessage += " copied from {DerivativesSourceId}";
                logParameters.Add(request.Body.Source);
                request.Body.Source = request.Body.Source.SafeUrlEncode_RFC6920();
            }

            // The body is sent as JSON to the registration path, with the force, force-all,
            // preview, region and storage values carried as headers. The region header text comes
            // from Enum<RegisterRegion>.ToString with JsonEnumStringAttribute.
            var response = await _client.BuildRequest(_logger, LogId.RegisterDesign, logMessage, logParameters.ToArray())
                .POST
                .AddPathFragment("registration")
                .SendingJsonBody(request.Body)
                .WithHeader("x-ads-force", request.Force)
                .WithHeader("x-ads-force-all", request.ForceAll)
                .WithHeader("x-ads-test", request.Preview)
                .WithHeader("region", Enum<RegisterRegion>.ToString<JsonEnumStringAttribute>(request.Body.Region))
                .WithEnumHeader("x-ads-storage-type", request.Storage)
                .WithProperties(properties)
                .WithAcmSession(request.AcmSession)
                .WithExceptionOnFailure(HttpExceptionFactory)
                .GetResponseAsync<RegisterDesignResponseBody>(cancellationToken).ConfigureAwait(false);

            // A result is returned only when status code and Result string agree: 200 with
            // "success", compared case-insensitively, maps to NewlyRegistered. A 200 carrying
            // "created", for example, matches neither branch.
            if (response.StatusCode == HttpStatusCode.OK && string.Equals(response.Body.Result, "success", StringComparison.OrdinalIgnoreCase))
                return new RegisterDesignResult
                {
                    Response = RegisterDesignResponse.NewlyRegistered,
                    Body = response.Body
                };
            // The other recognised pairing, 201 with "created", maps to
            // RegisterDesignResponse.AlreadyRegistered.
            if (response.StatusCode == HttpStatusCode.Created && string.Equals(response.Body.Result, "created", StringComparison.OrdinalIgnoreCase))
                return new RegisterDesignResult
                {
                    Response = RegisterDesignResponse.AlreadyRegistered,
                    Body = response.Body
                };
            // Any other combination of status and Result text ends here, and the exception message
            // carries the Result text.
            throw new InvalidOperationException("Unknown response string from registration " + response.Body.Result);
        }

        /// <inheritdoc />
        public async Task<JsonResponse<UnregisterDesignResponseBody>> UnregisterDesign(string registeredDesignUrn, AcmSession session,
            IDictionary<string, object> properties, CancellationToken cancellationToken = default)
        {
            // Only null is checked; the URN is encoded into registration/{urn} and sent as a
            // DELETE with no body, while the log and error messages use the unencoded value.
            Check.IsNotNull(registeredDesignUrn, nameof(registeredDesignUrn));

            return await _client.BuildRequest(_logger, LogId.UnregisterDesign, "Unregistering design at {DerivativesDesignId}", registeredDesignUrn)
                .DELETE
                .AddPathFragment("registration")
                .AddPathFragment(registeredDesignUrn.SafeUrlEncode_RFC6920())
                .SendingNoBody
                .WithAcmSession(session)
                .WithProperties(properties)
                .WithExceptionOnFailure(async http => await GetDerivativeException(http, "Could not unregister design " + registeredDesignUrn).ConfigureAwait(false))
                .GetResponseAsync<UnregisterDesignResponseBody>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the manifest of a registered design.
        /// </summary>
        public Task<JsonResponse<DesignTreeNode>> GetManifest(GetManifestRequest request, IDictionary<string, object> properties,
            CancellationToken cancellationToken) =>
                BuildManifestRequest(request, properties, LogId.GetManifest)
                    .GetResponseAsync<DesignTreeNode, DesignTreeNodeResponseMarshaller>(cancellationToken);

        /// <summary>
        /// Shares BuildManifestRequest with GetManifest; only the final step differs, returning the
        /// body as a string instead of deserialising it with DesignTreeNodeResponseMarshaller.
        /// </summary>
        public Task<StringResponse> GetManifestRaw(GetManifestRequest request, IDictionary<string, object> properties,
            CancellationToken cancellationToken) =>
                BuildManifestRequest(request, properties, LogId.GetManifestRaw).GetResponseAsStringAsync(cancellationToken);

        /// <summary>
        /// Returns the request ready to invoke without sending it, so each caller chooses how the
        /// response is read; the logging id is a parameter so the two callers log under distinct
        /// ids.
        /// </summary>
        private IInvoke BuildManifestRequest(GetManifestRequest request, IDictionary<string, object> properties, LogId loggingId)
        {
            // Only the request and its Urn are required; Filter and GetAugmentedManifest are
            // passed through as given.
            Check.IsNotNull(request, nameof(request));
            Check.IsNotNull(request.Urn, nameof(request.Urn));

            // Path is manifest/{encoded urn}/all, with request.Filter as the guid query item and
            // GetAugmentedManifest as the x-ads-augmented-manifest header.
            return _client.BuildRequest(_logger, loggingId, "Fetching manifest for {DerivativesDesignId}", request.Urn)
                .GET
                .AddPathFragment("manifest")
                .AddPathFragment(request.Urn.SafeUrlEncode_RFC6920())
                .AddPathFragment("all")
                .QueryItem("guid", request.Filter)
                .SendingNoBody
                .WithAcmSession(request.AcmSession)
                .WithProperties(properties)
                .WithHeader("x-ads-augmented-manifest", request.GetAugmentedManifest)
                .WithRegionFromProperties(properties)
                .WithExceptionOnFailure(async http => await GetDerivativeException(http, "Could not get manifest " + request.Urn).ConfigureAwait(false));
        }

        /// <inheritdoc />
        public async Task<JsonResponse<DesignTreeNode>> GetManifestStatus(GetManifestStatusRequest request, IDictionary<string, object> properties,
            CancellationToken cancellationToken)
        {
            Check.IsNotNull(request, nameof(request));
            Check.IsNotNull(request.Urn, nameof(request.Urn));
            // Same path shape as the manifest request but ending in status; no augmented-manifest
            // header or WithRegionFromProperties step is added here.
            return await _client.BuildRequest(_logger, LogId.GetManifestStatus, "Fetching manifest status for {DerivativesDesignId}", request.Urn)
                .GET
                .AddPathFragment("manifest")
                .AddPathFragment(request.Urn.SafeUrlEncode_RFC6920())
                .AddPathFragment("status")
                .QueryItem("guid", request.Filter)
                .SendingNoBody
                .WithAcmSession(request.AcmSession)
                .WithProperties(properties)
                .WithExceptionOnFailure(async http => await GetDerivativeException(http, "Could not get status").ConfigureAwait(false))
                .GetResponseAsync<DesignTreeNode, DesignTreeNodeResponseMarshaller>(cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<JsonResponse<ScopeStatusResponse>> GetScopeStatus(GetScopeStatusRequest request, IDictionary<string, object> properties,
            CancellationToken cancellationToken)
        {
            Check.IsNotNull(request, nameof(request));
            Check.IsNotNull(request.Urn, nameof(request.Urn));
            // Scope must be non-null, since it is both logged and sent as the scope query item on
            // manifest/{urn}/status.
            Check.IsNotNull(request.Scope, nameof(request.Scope));

            // Two placeholders, two arguments: Urn then Scope, matching their order in the
            // template.
            return await _client.BuildRequest(_logger, LogId.GetScopeStatus, "Fetching scope status for {DerivativesDesignId} scoped to {DerivativesScopeId}",
                request.Urn, request.Scope)
                .GET
                .AddPathFragment("manifest")
                .AddPathFragment(request.Urn.SafeUrlEncode_RFC6920())
                .AddPathFragment("status")
                .QueryItem("scope", request.Scope)
                .SendingNoBody
                .WithAcmSession(request.AcmSession)
                .WithProperties(properties)
                .WithExceptionOnFailure(async http => await GetDerivativeException(http, "Could not get scope status").ConfigureAwait(false))
                .GetResponseAsync<ScopeStatusResponse>(cancellationToken).ConfigureAwait(false);
        }


        /// <summary>
        /// Returns a collection of supported file extensions and media types. This list is updated as we continue to expand
        /// our coverage of design formats. It serves as a starting point to discover all the available derivative
        /// types(multi-sheet CAD files are considered to have multiple derivatives).
        /// In addition, each supported media type has an alert tier property that can be used to determine if new
        /// media types have become available that were not supported by this API previously.Scripts can be leveraged
        /// to programmatically check for any changes to the list of supported media types and alert interested parties.
        /// </summary>
        /// <param name="properties">Optional properties to pass to the network invocation</param>
        public async Task<JsonResponse<SupportedItems>> Supported(IDictionary<string, object> properties,
            CancellationToken cancellationToken)
        {
            // Takes no request object and no URN; apart from cancellation, the property bag is the
            // only input.
            return await _client.BuildRequest(_logger, LogId.GetSupported, "Fetching supported extensions")
                .GET
                .AddPathFragment("supported")
                .SendingNoBody
                .WithProperties(properties)
                .WithExceptionOnFailure(async http => await GetDerivativeException(http, "Could not query supported").ConfigureAwait(false))
                .GetResponseAsync<SupportedItems>(cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<StreamResponse> GetDerivativeContent(GetDerivativeContentRequest request, IDictionary<string, object> properties,
            CancellationToken cancellationToken)
        {
            Check.IsNotNull(request, nameof(request));
            // Unlike the manifest calls, the Urn goes into the derivatives path unchanged.
            Check.IsNotNull(request.Urn, nameof(request.Urn));

            // Sends x-ads-resource-type as streaming and reads the reply as a stream;
            // AcceptEncoding from the request is forwarded as the Accept-Encoding header.
            return await _client.BuildRequest(_logger, LogId.GetDerivativeContent, "Streaming derivative content from {DerivativesDesignId}",
                request.Urn)
                .GET
                .AddPathFragment("derivatives")
                .AddPathFragment(request.Urn)
                .SendingNoBody
                .WithAcmSession(request.AcmSession)
                .WithHeader("x-ads-resource-type", "streaming")
                .WithHeader("Accept-Encoding", request.AcceptEncoding)
                .WithProperties(properties)
                .WithExceptionOnFailure(async http => await GetDerivativeException(http, "Could not get derivative content " + request.Urn).ConfigureAwait(false))
                .GetResponseAsStreamAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<StringResponse> GetDerivativeContentSignedUrl(GetDerivativeContentRequest request,
            IDictionary<string, object> properties, CancellationToken cancellationToken)
        {
            Check.IsNotNull(request, nameof(request));
            Check.IsNotNull(request.Urn, nameof(request.Urn));

            // Same path and URN handling as GetDerivativeContent; the resource-type header is
            // signed-url, no Accept-Encoding header is set, and the reply is read as a string.
            return await _client.BuildRequest(_logger, LogId.GetDerivativeContentSignedUrl, "Getting url to derivative content from {DerivativesDesignId}",
                request.Urn)
                .GET
                .AddPathFragment("derivatives")
                .AddPathFragment(request.Urn)
                .SendingNoBody
                .WithAcmSession(request.AcmSession)
                .WithHeader("x-ads-resource-type", "signed-url")
                .WithProperties(properties)
                .WithExceptionOnFailure(async http => await GetDerivativeException(http, "Could not get derivative content as signed URL").ConfigureAwait(false))
                .GetResponseAsStringAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Streams the viewing derivative content.
        /// </summary>
        /// <param name="properties">Optional properties to pass to the network invocation</param>
        public async Task<StreamResponse> GetViewingDerivative(GetViewingDerivativeRequest request,
            IDictionary<string, object> properties = null,
            CancellationToken cancellationToken = default)
        {
            Check.IsNotNull(request, nameof(request));
            Check.IsNotNull(request.Urn, nameof(request.Urn));
            // The design Urn feeds the path and DerivativeUrn the derivativeurn query item;
            // Package is not checked and is sent as another query item.
            Check.IsNotNull(request.DerivativeUrn, nameof(request.DerivativeUrn));

            // Path is viewing/{encoded urn}; DerivativeUrn is handed to QueryItem as given,
            // without SafeUrlEncode_RFC6920.
            return await _client.BuildRequest(_logger, LogId.GetViewingDerivative, "Streaming viewing derivative from {DerivativesDesignId}",
                request.Urn)
                .GET
                .AddPathFragment("viewing")
                .AddPathFragment(request.Urn.SafeUrlEncode_RFC6920())
                .QueryItem("derivativeurn", request.DerivativeUrn)
                .QueryItem("package", request.Package)
                .SendingNoBody
                .WithAcmSession(request.AcmSession)
                .WithHeader("x-ads-resource-type", "streaming")
                .WithRegionFromProperties(properties)
                .WithProperties(properties)
                .WithExceptionOnFailure(async http => await GetDerivativeException(http, "Could not get viewing derivative").ConfigureAwait(false))
                .GetResponseAsStreamAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the mime-type information for this file extension
        /// </summary>
        /// <param name="properties">Optional properties to pass to the network invocation</param>
        public async Task<JsonResponse<MimeType>> GetMimeType(GetMimeTypeRequest request, IDictionary<string, object> properties,
            CancellationToken cancellationToken = default)
        {
            Check.IsNotNull(request, nameof(request));
            // FileType must contain non-whitespace text because it becomes the path segment after
            // mimeType.
            Check.IsNotNullOrWhitespace(request.FileType, nameof(request.FileType));

            return await _client.BuildRequest(_logger, LogId.GetMimeType, "Getting mime type information for file type {DerivativesFileType}",
                request.FileType)
                .GET
                .AddPathFragment("mimeType")
                .AddPathFragment(request.FileType)
                .SendingNoBody
                .WithProperties(properties)
                .WithExceptionOnFailure(async http => await GetDerivativeException(http, "Could not get mime type").ConfigureAwait(false))
                .GetResponseAsync<MimeType>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Creates a light copy of a design. This action is not valid for the non-integrative BIM 360 Docs region.
        /// </summary>
        /// <param name="request">Request to create shallow copy </param>
        /// <param name="sourceUrn">Urn of design to be shallow copied</param>
        /// <param name="properties">Optional properties to pass to the network invocation</param>
        public async Task<JsonResponse<ShallowCopyResponse>> ShallowCopy(ShallowCopyRequest request, string sourceUrn, IDictionary<string, object> properties,
            CancellationToken cancellationToken)
        {
            Check.IsNotNull(request, nameof(request));
            // sourceUrn is separate from the request and names the design being copied; it is
            // encoded into manifest/{urn}/shallowcopy.
            Check.IsNotNull(sourceUrn, nameof(sourceUrn));

            // Each shallow-copy entry's Urn goes through SafeUrlEncode_RFC6920, and its
            // RelatedResource too when non-empty. ToList gives ForEach a list to run over, and a
            // null ShallowCopies skips the step.
            request.Body.ShallowCopies?.ToList().ForEach(c =>
            {
                c.Urn = c.Urn.SafeUrlEncode_RFC6920();
                if (!string.IsNullOrEmpty(c.RelatedResource))
                    c.RelatedResource = c.RelatedResource.SafeUrlEncode_RFC6920();
            });

            // The x-ads-mode header is given "sync" when SyncMode is true and null otherwise.
            return await _client.BuildRequest(_logger, LogId.RegisterShallowCopy, "Performing shallow copy on {DerivativesDesignId}",
                sourceUrn)
                .POST
                .AddPathFragment("manifest")
                .AddPathFragment(sourceUrn.SafeUrlEncode_RFC6920())
                .AddPathFragment("shallowcopy")
                .SendingJsonBody(request.Body)
                .WithAcmSession(request.AcmSession)
                .WithHeader("x-ads-mode", request.SyncMode ? "sync" : null)
                .WithProperties(properties)
                .WithExceptionOnFailure(async http => await GetDerivativeException(http, "Could not shallow copy").ConfigureAwait(false))
                .GetResponseAsync<ShallowCopyResponse>(cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<StreamResponse> GetThumbnail(GetThumbnailRequest request, IDictionary<string, object> properties, CancellationToken cancellationToken)
        {
            Check.IsNotNull(request, nameof(request));
            Check.IsNotNull(request.Urn, nameof(request.Urn));

            // Width and Height go as query items on thumbnails/{encoded urn}, and the reply is
            // returned as a stream.
            return await _client.BuildRequest(_logger, LogId.GetThumbnail, "Streaming thumbnail of {DerivativesDesignId}",
                request.Urn)
                .GET
                .AddPathFragment("thumbnails")
                .AddPathFragment(request.Urn.SafeUrlEncode_RFC6920())
                .QueryItem("width", request.Width)
                .QueryItem("height", request.Height)
                .SendingNoBody
                .WithProperties(properties)
                .WithRegionFromProperties(properties)
                .WithExceptionOnFailure(async http => await GetDerivativeException(http, "Could not get thumbnail").ConfigureAwait(false))
                .GetResponseAsStreamAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<JsonResponse<GetEndpointsResponse>> GetEndpoints(GetEndpointsRequest request, IDictionary<string, object> properties,
            CancellationToken cancellationToken)
        {
            Check.IsNotNull(request, nameof(request));
            Check.IsNotNull(request.Urn, nameof(request.Urn));

            // Fetches endpoints/{encoded urn} and deserialises the reply into
            // GetEndpointsResponse.
            return await _client.BuildRequest(_logger, LogId.GetEndpoints, "Fetching endpoints for {0}", request.Urn)
                .GET
                .AddPathFragment("endpoints")
                .AddPathFragment(request.Urn.SafeUrlEncode_RFC6920())
                .SendingNoBody
                .WithProperties(properties)
                .WithExceptionOnFailure(async http => await GetDerivativeException(http, "Could not retrieve endpoints").ConfigureAwait(false))
                .GetResponseAsync<GetEndpointsResponse>(cancellationToken).ConfigureAwait(false);
        }

        #endregion

        #region Exceptions

        /// <summary>
        /// Failure mapper shared by every call except registration. An Apigee error, when
        /// ApigeeErrorParsing recognises one, is returned first; otherwise a DerivativesException
        /// is built from the operation's message, the body text and the troubleshooting header.
        /// </summary>
        private static async Task<FluentRestException> GetDerivativeException(HttpResponseMessage http, string message)
        {
            if (await ApigeeErrorParsing.TryCreateApigeeException(http).ConfigureAwait(false) is ApigeeException e)
                return e;

            return new DerivativesException(http, await GetDerivativeServiceExceptionMessage(http, message).ConfigureAwait(false),
                GetErrorSummary(http));
        }

        /// <summary>
        /// Registration variant of GetDerivativeException: Apigee errors still come first, then a
        /// 400 becomes RegistrationFailedException and any other failure a DerivativesException,
        /// both built with "Could not register design".
        /// </summary>
        private static async Task<FluentRestException> GetRegistrationException(HttpResponseMessage http)
        {
            if (await ApigeeErrorParsing.TryCreateApigeeException(http).ConfigureAwait(false) is ApigeeException e)
                return e;

            if (http.StatusCode == HttpStatusCode.BadRequest)
                return new RegistrationFailedException(http,
                    await GetDerivativeServiceExceptionMessage(http, "Could not register design").ConfigureAwait(false),
                    GetErrorSummary(http));

            return new DerivativesException(http, await GetDerivativeServiceExceptionMessage(http, "Could not register design").ConfigureAwait(false),
                GetErrorSummary(http));
        }

        /// <summary>
        /// Returns the first x-ads-troubleshooting response header value, or null when the header
        /// is absent; when the header has several values, only the first is kept.
        /// </summary>
        private static string GetErrorSummary(HttpResponseMessage response)
        {
            if (!response.Headers.TryGetValues("x-ads-troubleshooting", out var summaries))
                return null;
            return summaries.FirstOrDefault();
        }

        /// <summary>
        /// Reads the whole response body as text and appends it to the operation message, putting
        /// the troubleshooting summary in between when present. For example, message "Could not get
        /// status", summary "S" and body "B" give "Could not get status: S, content: B"; without
        /// the header the result is "Could not get status: B".
        /// </summary>
        private static async Task<string> GetDerivativeServiceExceptionMessage(HttpResponseMessage http, string message)
        {
            var content = await http.Content.ReadAsStringAsync().ConfigureAwait(false);
            var fullMessage = message + ": " + content;
            var summary = GetErrorSummary(http);
            if (summary != null)
                return message + ": " + summary + ", content: " + content;
            return fullMessage;
        }
        #endregion
    }
}
