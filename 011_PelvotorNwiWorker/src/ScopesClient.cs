/*
 * Wraps the model set scopes service. Each Impl method sets the caller's token and SSO host on the
 * base class, calls one endpoint on _client and maps the service entities into this worker's own
 * data types. Documents of the latest model set version are filtered by status, and each kept
 * document becomes a ModelVersionData, with its version number pulled from the bubble URN and its
 * alignment unit translated to the common DistanceUnit enum. Any failure is rethrown as
 * InvalidOperationException whose message embeds the text of the original exception. BuildClient
 * registers a typed HttpClient rooted at the gateway's model set path.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Autodesk.Extensions.Http.ForgeRetry;
using Autodesk.Nucleus.Scopes.Client.V3;
using Autodesk.Nucleus.Scopes.Entities.V3;
using Microsoft.Extensions.DependencyInjection;
using Pelvotor.Nwi.Common;
using DistanceUnit = Pelvotor.Nwi.Common.DistanceUnit;
using ScopesDistanceUnit = Autodesk.Nucleus.Scopes.Entities.V3.DistanceUnit;


namespace Pelvotor.Nwi.Worker
{
    public class ScopesClient : Client<IScopesClientV3>
    {
        /// <summary>
        /// The trailing slash keeps the last segment when HttpClient resolves relative request
        /// paths against the base address built from this path.
        /// </summary>
        static readonly string NUCLEUS_MODEL_SET_PATH = "bim360/modelset/";       
               
        internal async Task<ModelSetVersionData> GetLatestModelSetVersionImpl(string token, Host ssoHost, Guid projectId, Guid modelSetId, bool includeSkippedModels)
        {
            try
            {
                SetToken(token, ssoHost);

                // Only versions that finished successfully or partially are considered when asking
                // for the latest one.
                ModelSetVersionStatus[] requestStatuses = new ModelSetVersionStatus[] { ModelSetVersionStatus.Successful, ModelSetVersionStatus.Partial };

                ModelSetVersion latestVersion = await _client.GetModelSetVersionLatestAsync(projectId, modelSetId, requestStatuses).ConfigureAwait(false);

                // Filtering runs before mapping, so a filtered-out document never reaches
                // MakeModelVersion; a kept document whose URN has no version number makes the
                // whole call fail.
                var modelList = latestVersion.DocumentVersions.Where(x => { return IsValidModelSetDocumentVersion(x.DocumentStatus, includeSkippedModels); })
                                                              .ToList()
                                                              .Select(x =>
                                                              {
                                                                  return MakeModelVersion(x);
                                                              }).ToList();

                return new ModelSetVersionData
                {
                    ModelSetId = modelSetId,
                    Version = latestVersion.Version,
                    Models = modelList
                };
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Exception in GetLatestModelSetVersionImpl >> {e}");
            }
        }

        /// <summary>
        /// Maps the eight listed service units one to one; a null input or any other unit gives
        /// null, leaving the model's DistanceUnit unset.
        /// </summary>
        public static DistanceUnit? GetCommonDistanceUnit(ScopesDistanceUnit? unit)
        {
            switch (unit)
            {
                case ScopesDistanceUnit.Autodesk_unit_unitMillimeters2_0_0:
                    return DistanceUnit.Millimeters;
                case ScopesDistanceUnit.Autodesk_unit_unitCentimeters2_0_0:
                    return DistanceUnit.Centimeters;
                case ScopesDistanceUnit.Autodesk_unit_unitYards2_0_0:
                    return DistanceUnit.Yards;
                case ScopesDistanceUnit.Autodesk_unit_unitMeters2_0_0:
                    return DistanceUnit.Meters;
                case ScopesDistanceUnit.Autodesk_unit_unitInches2_0_0:
                    return DistanceUnit.Inches;
                case ScopesDistanceUnit.Autodesk_unit_unitFeet2_0_0:
                    return DistanceUnit.Feet;
                case ScopesDistanceUnit.Autodesk_unit_unitMiles2_0_0:
                    return DistanceUnit.Miles;
                case ScopesDistanceUnit.Autodesk_unit_unitKilometers2_0_0:
                    return DistanceUnit.Kilometers;
                default:
                    return null;
            }
        }

        private ModelVersionData MakeModelVersion(ModelSetDocumentVersion doc)
        {
            // A version number is required; the exception raised here is wrapped again by
            // GetLatestModelSetVersionImpl.
            if (!Utils.TryExtractVersionNumberFromUrn(doc.BubbleUrn, out var versionNumber))
            {
                throw new InvalidOperationException($"Cannot extract version number from bubble urn: {doc.BubbleUrn}");
            }

            // Without alignment data, the transform, up axis and unit all stay null instead of
            // taking defaults.
            var transformArray = doc.Alignment?.Transform?.ToList();
            var upDirectionArray = doc.Alignment?.UpAxis?.ToList();
            var distanceUnit = GetCommonDistanceUnit(doc.Alignment?.DistanceUnit);

            return new ModelVersionData
            {
                BubbleUrn = doc.BubbleUrn,
                FolderUrn = doc.DocumentLineage.ParentFolderUrn,
                ModelIdentifier = new ModelIdentifier
                {
                    LineageUrn = doc.DocumentLineage.LineageUrn,
                    ViewableName = doc.ViewableName
                },
                ViewableGuid = doc.ViewableGuid,
                ViewableId = doc.ViewableId,
                FileName = doc.OriginalSeedFileVersionName,
                DisplayName = doc.DisplayName,
                VersionUrn = doc.VersionUrn,
                VersionNumber = versionNumber,
                Transform = transformArray,
                UpDirection = upDirectionArray,
                DistanceUnit = distanceUnit
            };
        }

        /// <summary>
        /// Succeeded is always kept, Skipped only when includeSkippedModels is true, and Failed or
        /// any other status is dropped. For example, with the flag false, documents with statuses
        /// Succeeded, Skipped and Failed leave just one.
        /// </summary>
        private bool IsValidModelSetDocumentVersion(ModelSetDocumentStatus status, bool includeSkippedModels)
        {
            switch(status)
            {
                case ModelSetDocumentStatus.Succeeded:
                    return true;

                case ModelSetDocumentStatus.Skipped:
                    return includeSkippedModels;

                case ModelSetDocumentStatus.Failed:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Copies the view name and turns each definition entry into a pair of lineage URN and
        /// viewable name.
        /// </summary>
        internal async Task<ModelSetViewData> GetModelSetViewImpl(string token, Host ssoHost, Guid containerId, Guid modelSetId, Guid viewId)
        {
            try
            {
                SetToken(token, ssoHost);
                var modelSetViewSummary = await _client.GetModelSetViewAsync(containerId, modelSetId, viewId).ConfigureAwait(false);

                return new ModelSetViewData
                {
                    Name = modelSetViewSummary.Name,
                    Definition = modelSetViewSummary.Definition.Select(x => new ModelIdentifier
                    {
                        LineageUrn = x.LineageUrn,
                        ViewableName = x.ViewableName
                    }).ToList()
                };
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Exception in GetModelSetViewImpl >> {e}");
            }
        }

        /// <summary>
        /// Uploads the raw image bytes as a stream and returns the ID the service assigns to the
        /// new screenshot.
        /// </summary>
        internal async Task<Guid> CreateScreenshotImpl(string token, Host ssoHost, Guid projectId, Guid modelSetId, byte[] screenshotData)
        {
            try
            {
                SetToken(token, ssoHost);
                var stream = new MemoryStream(screenshotData);
                var screenshot = await _client.AddScreenShotAsync(projectId, modelSetId, stream);

                return await Task.FromResult(screenshot.Id).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Exception in CreateScreenshotImpl >> {e}");
            }
        }

        internal async Task<ModelSetData> GetModelSetImpl(string token, Host ssoHost, Guid projectId, Guid modelSetId)
        {
            try
            {
                SetToken(token, ssoHost);
                // Folders are read below, so the model set is asked for with its included folders.
                var showIncludedFolders = true;
                ModelSet res = await _client.GetModelSetAsync(projectId, modelSetId, showIncludedFolders);

                // From each returned folder, only its URN is kept.
                var foldersData = res.Folders.Select(f => new ModelSetFolderData() { FolderUrn = f.FolderUrn }).ToList();
                return new ModelSetData()
                {
                    ModelSetId = modelSetId,
                    RootFolder = res.RootFolder,
                    IsDisabled = res.IsDisabled,
                    Folders = foldersData
                };
            }
            
            catch (Exception e)
            {
                throw new InvalidOperationException($"Exception in GetModelSetImpl >> {e}");
            }
        }

        protected override void BuildClient(Host ssoHost)
        {
            var apigeeHost = Utils.GetApigeeHost(ssoHost);

            var services = new ServiceCollection();
            // The handler factory returns the current _token instance each time it runs, so the
            // token handler is part of each request pipeline built for this client.
            services
                .AddHttpClient<IScopesClientV3, ScopesClientV3>(options =>
                {
                    options.BaseAddress = new Uri(apigeeHost + "/" + NUCLEUS_MODEL_SET_PATH);
                })
                .AddHttpMessageHandler(() => _token)
                .AddForgeRetryHandler();

            services.AddForgeRetryHandlerServices();

            var provider = services.BuildServiceProvider();

            _client = provider.GetRequiredService<IScopesClientV3>();

        }
    }
}
