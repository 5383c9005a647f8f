/*
 * Builds a model record for a file on a Desktop Connector drive. It reads the file's
 * Forge-prefixed properties from the Desktop Connector service, resolves the hub's region and
 * fetches the version's viewables. CreateModelRecord drives the flow and uses the three-way result
 * of GetFileProperties to choose an error record, a null return or further work. For supported
 * files it parses the hub and project ids, blocks on the async region and viewable lookups, picks
 * a viewable for the active sheet and assembles a Model DTO. Viewable lists are cached per version
 * URN in an instance dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Autodesk.Pelvotor.Api;
using Autodesk.BIM360.DesktopIssues.DTO;
using Autodesk.DesktopConnector.API;
using Microsoft.Win32;
using Pelvotor.Nwi.Common;

namespace Pelvotor.Nwi.Plugins
{
    public class DesktopConnectorRecordProvider : IModelRecordProvider
    {
        #region Public Methods

        /// <summary>
        /// Returns one of three results: an error record, null when the file has no Desktop
        /// Connector properties, or a populated record. FindProperty can throw, and that exception
        /// is not caught here.
        /// </summary>
        public ApiResponse<ModelRecord> CreateModelRecord(string modelId, string filePath)
        {
            var properties = GetFileProperties(filePath);
            if (properties == null)
            {
                return new ApiResponse<ModelRecord>(new ModelRecord(ModelSource.DesktopConnector, ModelError.DesktopConnectorError));
            }

            // An empty sequence comes from an unrooted path, a file not on the server,
            // PathNotFound or PermissionDenied. Count() enumerates the lazy property query, and
            // each FindProperty call below enumerates it again.
            if (properties.Count() == 0)
            {
                return null;
            }

            if (IsSupportedFileExtension(filePath))
            {
                // The active sheet's display name is used below to choose among several viewables.
                var documentInfo = Autodesk.Pelvotor.Api.Application.ActiveDocument.DocumentInfo.Value;
                var sheet = documentInfo.CurrentSheet;
                string viewableName = null, viewableGuid = null, viewableId = null;
                var forgeHubIdString = FindProperty(properties, "ForgeHubId");
                var forgeProjectIdString = FindProperty(properties, "ForgeProjectId");
                var forgeVersionId = FindProperty(properties, "ForgeVersionId");
                // Ids may carry a "b." prefix, which is stripped before parsing: "b.<guid>"
                // becomes "<guid>". Both ids must parse, or an error record is returned.
                if (!Guid.TryParse(StripGuidPrefix(forgeHubIdString), out var hubId) || !Guid.TryParse(StripGuidPrefix(forgeProjectIdString), out var projectId))
                {
                    BrowserApplication.Instance.Application.LogLine($"Failed to parse ForgeHubId ('{forgeHubIdString}') or ForgeProjectId ('{forgeProjectIdString}') for file '{filePath}'");
                    return new ApiResponse<ModelRecord>(new ModelRecord(ModelSource.DesktopConnector, ModelError.DesktopConnectorError));
                }

                // The region call starts here on the calling thread, and Task.Run then blocks on
                // it. A failure in this lookup is not caught in this method.
                var regionTask = AdminService.GetRegionAsync(hubId).ConfigureAwait(false);
                string region = Task.Run(async () => await regionTask).Result;
                var derivativeServiceConfig = AdminService.GetDerivativeServiceConfig(region, forgeVersionId);

                // Any exception from the async body is stored in the task and surfaces at .Result
                // inside the try below, wrapped in an AggregateException.
                var viewablesTask = GetViewables(forgeVersionId, region, derivativeServiceConfig, hubId, projectId).ConfigureAwait(false);
                IList<ViewableData> viewables;

                try
                {
                    viewables = Task.Run(async () => await viewablesTask).Result;
                }
                catch (Exception ex)
                {
                    Utils.AssertAndLog($"Failed to fetch Desktop Connector viewable data: {ex}");
                    return new ApiResponse<ModelRecord>(new ModelRecord(ModelSource.DesktopConnector, ModelError.DesktopConnectorError));
                }

                // With no viewables, the three viewable fields stay null and the record is still
                // built.
                if (viewables != null && viewables.Count > 0)
                {
                    ViewableData viewable = null;
                    // The sheet name is matched only when there is more than one viewable. For
                    // example, with "A" and "B" and sheet "B", B is chosen; with no match, the
                    // first viewable is used.
                    if (viewables.Count > 1)
                    {
                        viewable = viewables.FirstOrDefault(x => x.Name == sheet.DisplayName);
                    }

                    if (viewable == null)
                    {
                        viewable = viewables.First();
                    }

                    viewableName = viewable.Name;
                    viewableGuid = viewable.Guid;
                    viewableId = viewable.Id;
                }

                // The version number is parsed from the version URN, and an unparseable URN yields
                // an error record.
                if (!Pelvotor.Nwi.Common.Utils.TryExtractVersionNumberFromUrn(forgeVersionId, out var versionNumberInt))
                {
                    Utils.AssertAndLog("Cannot extract version number from BubbleUrn");
                    return new ApiResponse<ModelRecord>(new ModelRecord(ModelSource.DesktopConnector, ModelError.DesktopConnectorError));
                }

                // VersionUrn and BubbleUrn both receive the ForgeVersionId value.
                var model = new Autodesk.BIM360.DesktopIssues.DTO.Model
                {
                    Id = modelId,
                    DisplayName = Path.GetFileName(filePath),
                    VersionUrn = forgeVersionId,
                    BubbleUrn = forgeVersionId,
                    VersionNumber = versionNumberInt,
                    FolderUrn = FindProperty(properties, "ForgeParentId"),
                    LineageUrn = FindProperty(properties, "ForgeItemId"),
                    ViewableName = viewableName,
                    ViewableGuid = viewableGuid,
                    ViewableId = viewableId,
                    ModelSource = "DesktopConnector",
                    FileName = Path.GetFileName(filePath),
                };

                // The success record carries the parsed hub and project ids and the resolved
                // region.
                return new ApiResponse<ModelRecord>(new ModelRecord(ModelSource.DesktopConnector, model, hubId, projectId, region, null, null, null, false));
            }
            // Files on the drive that are not .nwd get UnsupportedModelType instead of null.
            return new ApiResponse<ModelRecord>(new ModelRecord(ModelSource.DesktopConnector, ModelError.UnsupportedModelType));
        }

        #endregion

        #region Private methods

        private bool IsSupportedFileExtension(string filePath)
        {
            // The match ignores case, so "Model.NWD" is accepted.
            return filePath.EndsWith(".nwd", StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// One property as a name/value pair; Value holds the string form of the service's value.
        /// </summary>
        private struct FileProperty
        {
            public string Name;
            public string Value;
        }

        /// <summary>
        /// First throws InvalidOperationException when the name is absent, and with duplicate names
        /// the first one wins.
        /// </summary>
        private string FindProperty(IEnumerable<FileProperty> properties, string name)
        {
            return properties.First(prop => prop.Name == name).Value;
        }

        /// <summary>
        /// Returns null on a service error or a missing BIM Docs drive, an empty list when the file
        /// is not there, and otherwise the Forge-prefixed properties as a lazy query.
        /// </summary>
        private IEnumerable<FileProperty> GetFileProperties(string filePath)
        {
            // Trims the path, expands environment variables and normalises separators, so
            // "%USERPROFILE%/a.nwd" becomes a rooted path with backslashes on Windows.
            var absolutePath = Environment.ExpandEnvironmentVariables(filePath.Trim()).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            if (!Path.IsPathRooted(absolutePath))
            {
                return new List<FileProperty>();
            }

            using (var desktopConnectorService = new DesktopConnectorService())
            {
                try
                {
                    // SingleOrDefault throws when more than one BIM Docs drive exists. The catch
                    // below turns that into null.
                    var fileDrive = desktopConnectorService.GetDrives().SingleOrDefault(x => BimDocsDriveType == x.DriveType);

                    if (fileDrive == null)
                    {
                        return null;
                    }

                    // Every property definition of the drive is requested, and the prefix filter
                    // is applied afterwards.
                    var propertyDefinitionIds = desktopConnectorService.GetPropertyDefinitions(fileDrive.Id).Select(x => x.Id);

                    // The lookup sends the same expanded path that the rooted check saw.
                    var pathResult = desktopConnectorService.GetItemsByWorkspacePaths(new[] { absolutePath }).Single();

                    switch (pathResult.Result)
                    {
                        case Result.Success:
                            {
                                // Collect the properties for the file if it is on Forge
                                if (pathResult.Item.DriveId == fileDrive.Id && pathResult.Item.IsOnServer)
                                {
                                    // This point is reached only for an item on the BIM Docs drive
                                    // that is already on the server.
                                    var itemIds = new[] { pathResult.Item.Id };
                                    var itemPropertyValues = desktopConnectorService.GetProperties(itemIds, propertyDefinitionIds);

                                    // Keeps only ids starting with "Forge", so names such as
                                    // "ForgeHubId" match FindProperty's lookups.
                                    return itemPropertyValues.Values.Where(prop => prop.PropertyDefinitionId.StartsWith(DesktopConnectorPropertyPrefix)).Select(prop => new FileProperty { Name = prop.PropertyDefinitionId, Value = prop.Value.ToString() });
                                }
                            }

                            // A successful lookup for an item on another drive, or one not yet on
                            // the server, counts as not found.
                            return new List<FileProperty>();
                        case Result.PathNotFound: // The file is not in Forge.
                        case Result.PermissionDenied: // File Drive is not enabled in DesktopConnector.
                            return new List<FileProperty>();
                        default:
                            return null; // There was an error.
                    }
                }
                catch (Exception)
                {
                    // Any service exception becomes null, which CreateModelRecord turns into
                    // DesktopConnectorError.
                    return null;
                }
            }
        }

        string StripGuidPrefix(string guid)
        {
            // Replace removes every "b." in the string, not only a leading one.
            return guid.Replace("b.", "");
        }

        #endregion

        #region Fields/Constants

        const string BimDocsDriveType = "Autodesk.DataSourceType.BIMDocs";
        const string DesktopConnectorPropertyPrefix = "Forge";

        /// <summary>
        /// Holds only non-empty lists, so empty or missing results are fetched again on the next
        /// call. It is read and written without locking.
        /// </summary>
        Dictionary<string, IList<ViewableData>> _viewablesDataCache = new Dictionary<string, IList<ViewableData>>();

        #endregion

        /// <summary>
        /// On a cache miss it gets a token, the services host and ACM scopes, then fetches the
        /// bubble. A null bubble Data returns null.
        /// </summary>
        private async Task<IList<ViewableData>> GetViewables(string bubbleUrn, string region, DerivativeServiceConfig config, Guid accountId, Guid projectId)
        {
            if (!_viewablesDataCache.TryGetValue(bubbleUrn, out var viewablesData))
            {
                var token = TokenSource.GetToken();
                var ssoHost = TokenSource.GetCommonServicesHost();
                var acmScopes = await AdminService.GetAcmScopesAsync(accountId, projectId).ConfigureAwait(false);
                var bubble = await Worker.Instance.GetBubbleAsync(token, ssoHost, region, config, bubbleUrn, acmScopes).ConfigureAwait(false);

                viewablesData = bubble.Data?.Viewables;

                if (viewablesData != null && viewablesData.Count > 0)
                {
                    _viewablesDataCache.Add(bubbleUrn, viewablesData);
                }
            }

            return viewablesData;
        }
    }
}
