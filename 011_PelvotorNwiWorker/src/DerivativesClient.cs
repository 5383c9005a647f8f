/*
 * Fetches model derivative data through a three-legged derivatives client. GetBubbleAsyncImpl
 * downloads the augmented manifest as raw JSON, parses it into a design tree and turns each
 * geometry node into a viewable entry of a Bubble. GetDerivativeAsyncImpl downloads one
 * derivative's content as text. Both methods set the caller's token and SSO host through the base
 * class before they touch _client, which BuildClient creates from a fresh service collection using
 * the injected service config. The raw manifest string is read twice, once for the design tree and
 * once for the SVF2 manifest check.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Derivatives.Client;
using Autodesk.Derivatives.Client.Bubble;
using Autodesk.Derivatives.Client.Entities;
using Autodesk.Extensions.Http.ForgeRetry;
using Autodesk.Http;
using Autodesk.Http.DevPortal;
using Autodesk.Otg.Client.Entities.Manifest;
using Microsoft.Extensions.DependencyInjection;
using Pelvotor.Nwi.Common;
using Newtonsoft.Json.Linq;

namespace Pelvotor.Nwi.Worker
{
    public class DerivativesClient : Client<IDerivativesClient>
    {
        /// <summary>
        /// Read only inside BuildClient, for the gateway host, base path and default headers, so it
        /// must be set before the client is built.
        /// </summary>
        private DerivativeServiceConfig _config = null;
        public DerivativesClient(DerivativeServiceConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// Requests the augmented manifest for the bubble URN under the given ACM scopes and
        /// returns its body as a string. A non-success status and a null body both end in
        /// InvalidOperationException, so callers never get a null result from this method.
        /// </summary>
        async Task<string> GetRawManifestAsync(string bubbleUrn, string acmScopes)
        {
            var request = new GetManifestRequest()
            {
                AcmSession = new AcmSession()
                {
                    Scopes = acmScopes
                },
                GetAugmentedManifest = true,
                Urn = bubbleUrn,
            };

            var response = await _client.GetManifestRaw(request).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var error = $"Failed to get raw manifest. Status code: {response.StatusCode}. Reason: {response.ReasonPhrase}.";
                throw new InvalidOperationException(error);
            }

            var rawManifest = response.Body;
            if (rawManifest == null)
            {
                var error = $"Raw manifest was null.";
                throw new InvalidOperationException(error);
            }

            return rawManifest;
        }

        /// <summary>
        /// Turns the raw JSON into a design tree; malformed JSON throws from JObject.Parse, and
        /// GetBubbleAsyncImpl catches that along with everything else.
        /// </summary>
        static DesignTreeNode ParseManifest (string rawManifest)
        {
            var json = JObject.Parse(rawManifest);
            var treeParser = new DesignTreeParser();

            return treeParser.ReadDesignNode(json);
        }

        /// <summary>
        /// Unlike GetDerivativeAsyncImpl, this method does not throw on failure: any exception,
        /// including those from the manifest download and parsing, comes back inside the
        /// ApiResponse as an InvalidOperationException whose message carries the full text of the
        /// original exception.
        /// </summary>
        internal async Task<ApiResponse<Bubble>> GetBubbleAsyncImpl(string token, Host ssoHost, string bubbleUrn, string acmScopes, Svf2Client svf2Client)
        {
            try
            {
                // The token must be set before the first call on _client.
                SetToken(token, ssoHost);
                var rawManifest = await GetRawManifestAsync(bubbleUrn, acmScopes).ConfigureAwait(false);
                var manifest = ParseManifest(rawManifest);

                var svfNodes = new List<DesignTreeGeometryNode>();
                // there will be a single top level svf manifest folder for each viewable
                ManifestUtils.GetGeometryNodes(manifest, svfNodes);

                var viewableData = new List<ViewableData>();
                // Each geometry node becomes one viewable; a node with no graphics resource is
                // still added, only without a ResourceUrn.
                foreach (var node in svfNodes)
                {
                    var viewable = new ViewableData
                    {
                        Guid = node.Guid,
                        Id = node.ViewableId,
                        Name = node.Name
                    };

                    if (ManifestUtils.TryFindResourceUrn(node, out var resourceUrn))
                    {
                        viewable.ResourceUrn = resourceUrn;
                    }

                    viewableData.Add(viewable);
                }

                var bubble = new Bubble
                {
                    BubbleUrn = bubbleUrn,
                    Viewables = viewableData
                };

                // RevisionNumber and AecModelData stay unset when the URN or the manifest lacks
                // them, and the bubble is still returned.
                if (Utils.TryExtractVersionNumberFromUrn(bubbleUrn, out var versionNumber))
                {
                    bubble.RevisionNumber = versionNumber;
                }

                if (ManifestUtils.TryGetAecModelData(manifest, out var aecModelData))
                {
                    bubble.AecModelData = aecModelData;
                }

                // SupportsStableIds falls back to false when any link of the SVF2 manifest chain
                // is null; the cache step is skipped when no svf2Client was passed.
                if (Svf2Client.TryParseSvf2Manifest(rawManifest, out var svf2Manifest))
                {
                    bubble.SupportsStableIds = svf2Manifest?.PropertyDataManifest?.OtgPublisherInfo?.SupportsStableIds ?? false;
                    svf2Client?.AddToCache(bubbleUrn, svf2Manifest);
                }

                return new ApiResponse<Bubble>(bubble);
            }
            catch (Exception e)
            {
                return new ApiResponse<Bubble>(new InvalidOperationException($"Exception in GetBubbleAsyncImpl >> {e}"));
            }
        }

        /// <summary>
        /// Streams the derivative body and returns it as one string. A non-success status throws,
        /// and every exception is rethrown as InvalidOperationException with the original
        /// exception's text in its message.
        /// </summary>
        internal async Task<string> GetDerivativeAsyncImpl(string token, Host ssoHost, string derivativeUrn, string acmScopes)
        {
            try
            {
                SetToken(token, ssoHost);

                var request = new GetDerivativeContentRequest
                {
                    AcmSession = new AcmSession
                    {
                        Scopes = acmScopes
                    },
                    Urn = derivativeUrn
                };

                // The response, its body stream and the reader are each disposed when reading
                // finishes or fails.
                using (var response = await _client.GetDerivativeContent(request).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new InvalidOperationException("Failed to download derivative.");
                    }

                    using (var stream = response.Body)
                    {
                        using (var reader = new System.IO.StreamReader(stream))
                        {
                            return await reader.ReadToEndAsync().ConfigureAwait(false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Exception in GetDerivativeAsyncImpl >> {e}");
            }
        }

        protected override void BuildClient(Host ssoHost)
        {
            var apiHost = Utils.ApiHostSetting;
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddDerivativesClientThreeLegged();
            services.Configure<DerivativesThreeLeggedOptions>(options =>
            {
                options.RestClientOptions =
                    new RestClientOptions
                    {
                        Host = new UriFragment
                        {
                            Scheme = apiHost == null ? Utils.HTTPS_ROOT : new Uri(apiHost).Scheme,
                            Host = apiHost == null ? _config.ApigeeHost.Replace(Utils.HTTPS_ROOT, "") : new Uri(apiHost).Authority,
                            Path = _config.ApigeeBasePath.TrimStart('/')
                        },
                        DefaultHeaders = _config.ApigeeHeaders,
                        AutomaticDecompression = false
                    };

                // The delegate reads _token each time a token is requested, so it returns whatever
                // token SetToken most recently stored, not the one present when the client was
                // built.
                options.DesktopTokenProvider = (cancellationToken) =>
                {
                    return Task.FromResult(_token.Token);
                };

                options.DesktopTokenInvalidate = () =>
                {
                };
            });

            services.AddForgeRetryHandlerServices();

            var provider = services.BuildServiceProvider();

            _client = provider.GetRequiredService<IDerivativesClient>();
        }
    }
}
