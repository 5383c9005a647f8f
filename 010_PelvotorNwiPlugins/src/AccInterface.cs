/*
 * Links the host's cloud aggregate document callbacks to the cloud services. Opening resolves an
 * aggregate URL to a version, fills the document with that version's models and any private NWF
 * details, then checks the NWF file format against what the host can read. Saving creates the
 * aggregate if its id is still empty, adds a new aggregate version when the model set changed, and
 * uploads the NWF under the next NWF version number. Model URLs are turned into derivative service
 * URLs and revision ids through the latest model set version. A static set of grid URNs, cleared
 * on new file, stops the same grid data from being imported twice.
 */
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Interop;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Pelvotor.Nwi.Common;
using Application = Autodesk.Pelvotor.Api.Application;


namespace Pelvotor.Nwi.Plugins
{
    /// <summary>
    /// Callback implementation the host invokes for cloud aggregate documents. Besides the
    /// overrides, AppendModels and the static LoadAdditionalModelData are entry points called
    /// directly.
    /// </summary>
    class AccInterface : LcAccInterface
    {
        /// <summary>
        /// Empties the static grid URN set, so grid data for every URN can be imported again.
        /// Because the set is static, this affects every instance, not just this one.
        /// </summary>
        public void ClearCache()
        {
            _loadedGrids.Clear();
        }

        /// <summary>
        /// A new file starts with an empty grid cache, so models loaded into it have their grid
        /// data imported again.
        /// </summary>
        public override void NotifyFileNew()
        {
            ClearCache();
        }

        /// <summary>
        /// Known file format numbers, named by release. GetPelvotorVersionName strips "NW" to build
        /// display text, so 455 gives "2027". NW2026 is also the fallback when the host reports no
        /// versions.
        /// </summary>
        private enum PelvotorFileFormatVersions
        {
            NW2026 = 451,
            NW2027 = 455,
        }

        /// <summary>
        /// Converts the service's nullable unit to the host's Units. A null result means "leave the
        /// model's units unset", so SetUnits is skipped. An unknown unit is logged and also yields
        /// null rather than throwing.
        /// </summary>
        private Autodesk.Pelvotor.Api.Units? GetPelvotorDistanceUnit(DistanceUnit? unit)
        {
            switch (unit)
            {
                case null:
                    return null;
                case DistanceUnit.Millimeters:
                    return Autodesk.Pelvotor.Api.Units.Millimeters;
                case DistanceUnit.Centimeters:
                    return Autodesk.Pelvotor.Api.Units.Centimeters;
                case DistanceUnit.Meters:
                    return Autodesk.Pelvotor.Api.Units.Meters;
                case DistanceUnit.Kilometers:
                    return Autodesk.Pelvotor.Api.Units.Kilometers;
                case DistanceUnit.Yards:
                    return Autodesk.Pelvotor.Api.Units.Yards;
                case DistanceUnit.Feet:
                    return Autodesk.Pelvotor.Api.Units.Feet;
                case DistanceUnit.Inches:
                    return Autodesk.Pelvotor.Api.Units.Inches;
                case DistanceUnit.Miles:
                    return Autodesk.Pelvotor.Api.Units.Miles;
                default:
                    Utils.AssertAndLog($"Unknown common distance unit: {unit}");
                    return null;
            }
        }

        /// <summary>
        /// Resolves each requested id against the latest model set version, not against a version
        /// stored on the aggregate. It adds one LcAccModel per distinct match. Ids with no match
        /// are dropped silently, and ids resolving to the same model are collapsed by
        /// CompareModelVersionsByModelId. Every early return leaves doc without models and tells
        /// the caller nothing.
        /// </summary>
        private void AddModels(Guid accountId, Guid projectId, Guid modelSetId, List<ModelIdentifier> modelIds, LcAccAggregateDocument doc)
        {
            // On runtime 21 with minor version below 2, accounts whose region is "APAC" or "AUS"
            // get a warning, and no models are added.
            if (Application.Version.RuntimeMajor == 21
                && Application.Version.RuntimeMinor < 2)
            {
                var region = AdminService.GetRegion(accountId);
                if (region == "APAC" || region == "AUS")
                {
                    MessageBox.Show(BrowserApplication.Instance.StringProvider.GetString("ApacSupport2024U2"), Application.Version.RuntimeProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            // On failure, the message is chosen by how many ids were requested: one id gives the
            // singular text, more give the plural.
            var modelSetVersionResponse = ModelSetService.GetLatestModelSetVersion(projectId, modelSetId);
            if (modelSetVersionResponse.Status != ResponseStatus.Success)
            {
                MessageBox.Show($"{(modelIds.Count == 1 ? BrowserApplication.Instance.StringProvider.GetString("ModelLoadFailedSingle") : BrowserApplication.Instance.StringProvider.GetString("ModelLoadFailedMultiple"))}", Application.Version.RuntimeProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Deferred query. It is enumerated once by the foreach below, so each lookup runs
            // during that loop.
            var modelVersions = modelIds
                .Select(id => 
                    SvfFileProtocolPluginHelper.FindModelVersion(modelSetVersionResponse.Data.Models, id.LineageUrn, id.ViewableName))
                .Where(modelVersion => modelVersion != null)
                .Distinct(new CompareModelVersionsByModelId());

            foreach (var modelVersion in modelVersions)
            {
                // The model URL is built from the account, project and model set plus the model's
                // lineage and viewable. The file name is the viewable's display name with ".svf"
                // appended.
                var url = new ModelUrl
                {
                    Project = projectId,
                    ModelSet = modelSetId,
                    Account = accountId,
                    LineageUrn = modelVersion.ModelIdentifier.LineageUrn,
                    ViewableName = modelVersion.ModelIdentifier.ViewableName,
                    FileName = ModelSetService.FindViewableDisplayName(modelVersion) + ".svf"
                }.ToAccUrl();
                // A null transform leaves the model's default placement in place. Only a non-null
                // result is applied.
                var transform = LinearUtils.ArrayToTransform3D(modelVersion.Transform, 1.0);
                var model = new LcAccModel(url);
                if (transform != null)
                {
                    model.SetTransform(transform);
                }

                // A missing UpDirection array passes null to ArrayToVector3D through the
                // null-conditional operator. Each element is converted to double, and only a
                // non-null vector is applied.
                var upDir = LinearUtils.ArrayToVector3D(modelVersion.UpDirection?.Select(v => Convert.ToDouble(v)));
                if (upDir != null)
                {
                    model.SetUpDirection(upDir);
                }

                var units = GetPelvotorDistanceUnit(modelVersion.DistanceUnit);
                if (units != null)
                {
                    model.SetUnits((Autodesk.Pelvotor.Api.Units)units);
                }

                doc.AddModel(model);
            }
        }

        /// <summary>
        /// Result of QueryAggregate. NwfVersion is null when the aggregate has no private NWF, or
        /// when a specific aggregate version was requested.
        /// </summary>
        private class AggregateInfo
        {
            public AggregateUrl Url { get; set; }
            public AggregateVersion AggregateVersion { get; set; }
            public CloudNwfVersion NwfVersion { get; set; }
        }

        /// <summary>
        /// Initialise must run first, with the aggregate id, version number and model set id. The
        /// models are added next, and NWF details are set only when an NWF version exists.
        /// </summary>
        private void ToAggregateDocument(AggregateInfo aggInfo, LcAccAggregateDocument doc)
        {
            doc.Initialise(aggInfo.Url.AggregateId.ToString(), aggInfo.AggregateVersion.Version, aggInfo.AggregateVersion.ModelSetId.ToString());

            AddModels(aggInfo.Url.AccountId, aggInfo.Url.ProjectId, aggInfo.AggregateVersion.ModelSetId, aggInfo.AggregateVersion.ModelIds, doc);

            if (aggInfo.NwfVersion != null)
            {
                doc.SetNwfInformation(aggInfo.NwfVersion.Version, aggInfo.NwfVersion.DownloadUrl.ToString(), aggInfo.NwfVersion.CreatedTimestamp.UtcDateTime);
            }
        }

        /// <summary>
        /// A null version fetches the latest aggregate version; otherwise the given version is
        /// fetched. Exceptions from that fetch are logged and wrapped in the response, and failed
        /// statuses are passed through unchanged. On success, doc is filled as a side effect before
        /// returning.
        /// </summary>
        private ApiResponse<AggregateInfo> QueryAggregate(AggregateUrl url, int? version, LcAccAggregateDocument doc)
        {
            ApiResponse<AggregateVersion> aggregateResponse;
            try
            {
                aggregateResponse = version == null ?
                    AggregateService.GetLatestAggregateVersion(url.ProjectId, url.FolderUrn, url.AggregateId) :
                    AggregateService.GetAggregateVersion(url.ProjectId, url.FolderUrn, url.AggregateId, version.Value);
            }
            catch (Exception ex)
            {
                BrowserApplication.Instance.Application.LogLine(
                    $"GetLatestAggregateVersion failed for projectId {url.ProjectId}, folderUrn {url.FolderUrn} and aggregateId {url.AggregateId}: {ex}");
                return new ApiResponse<AggregateInfo>(ex);
            }
            if (aggregateResponse.Status == ResponseStatus.Success)
            {
                CloudNwfVersion cloudNwfVersion = null;

                // Don't bother trying to query for a latest NWF version if a specific aggregate
                // version was requested since the NWF version won't match.
                if (version == null)
                {
                    var nwfResponse = AggregateService.GetLatestPrivateNwfVersion(url.ProjectId, url.FolderUrn, url.AggregateId);
                    switch (nwfResponse.Status)
                    {
                        case ResponseStatus.Success:
                            cloudNwfVersion = nwfResponse.Data;
                            break;
                        // DoesNotExist means the aggregate has no private NWF yet. That is not an
                        // error; the view loads from models only.
                        case ResponseStatus.DoesNotExist:
                            cloudNwfVersion = null;
                            break;
                        default:
                            // Any NWF status other than Success or DoesNotExist aborts the whole
                            // query, and doc is left unfilled.
                            return new ApiResponse<AggregateInfo>(nwfResponse.Status);
                    }
                }

                var aggInfo = new AggregateInfo
                {
                    Url = url,
                    AggregateVersion = aggregateResponse.Data,
                    NwfVersion = cloudNwfVersion
                };
                // The document is filled here, before the caller checks the file format. So
                // ReadLatestAggregateFromCloud can return kFailed with doc already populated.
                ToAggregateDocument(aggInfo, doc);
                return new ApiResponse<AggregateInfo>(aggInfo);
            }

            return new ApiResponse<AggregateInfo>(aggregateResponse.Status);
        }

        /// <summary>
        /// The download uses only downloadUrl, but url must parse as an aggregate URL or the result
        /// is kFailed. On any failure, temporaryNwfFile is the empty string.
        /// </summary>
        public override LcAccInterfaceOpenResult DownloadCloudNwf(
            string url,
            int versionNumber,
            string downloadUrl,
            out string temporaryNwfFile
            )
        {
            if (AggregateUrl.TryParse(url, out var parsedUrl))
            {
                var tempFileResult = AggregateService.DownloadPrivateNwf(downloadUrl);
                if (tempFileResult.Status == ResponseStatus.Success)
                {
                    temporaryNwfFile = tempFileResult.Data;
                    return LcAccInterfaceOpenResult.kOk;
                }
            }

            temporaryNwfFile = string.Empty;
            return LcAccInterfaceOpenResult.kFailed;
        }

        /// <summary>
        /// Treats the first entry of the host's file version list as the newest supported format.
        /// An empty list is logged, and the NW2026 number is returned instead.
        /// </summary>
        private int GetLatestSupportedFileFormatVersion()
        {
            var versions = LcOpDBExtensions.GetFileVersions();
            if (versions.Count == 0)
            {
                Utils.AssertAndLog("No file format versions found.");
                return (int)PelvotorFileFormatVersions.NW2026;
            }

            return (int)versions[0].Item1;
        }

        /// <summary>
        /// A value below 448 is only logged. The version is still returned unchanged and used for
        /// the upload.
        /// </summary>
        private int GetFileFormatVersion(LcAccAggregateDocument doc)
        {
            var fileFormatVersion = (int)doc.RequiredNwfFormatVersion;
            if (fileFormatVersion < 448)
            {
                Utils.AssertAndLog($"Unexpected file format version {fileFormatVersion}");
            }

            return fileFormatVersion;
        }

        /// <summary>
        /// Example: 451 is defined, so it becomes "NW2026" and then "2026". An undefined number
        /// returns null, and the caller shows the generic format message instead.
        /// </summary>
        private string GetPelvotorVersionName(int fileFormatVersion)
        {
            if (Enum.IsDefined(typeof(PelvotorFileFormatVersions), fileFormatVersion))
            {
                return ((PelvotorFileFormatVersions)fileFormatVersion).ToString().Replace("NW", "");
            }

            return null;
        }

        /// <summary>
        /// An AggregateVersion of 0 means "latest". Any other value requests that exact version, so
        /// no NWF is queried and the format check below is skipped.
        /// </summary>
        public override LcAccInterfaceOpenResult ReadLatestAggregateFromCloud(LcAccAggregateDocument doc)
        {
            if (AggregateUrl.TryParse(doc.Url, out var parsedUrl))
            {
                int? requestedVersion = null;
                if (doc.AggregateVersion != 0)
                {
                    requestedVersion = doc.AggregateVersion;
                }
                var queryResult = QueryAggregate(parsedUrl, requestedVersion, doc);
                if (queryResult.Status == ResponseStatus.Success)
                {
                    if (queryResult.Data.NwfVersion != null)
                    {
                        // An NWF without a recorded format is treated as 448. Example: a required
                        // 455 against a latest supported 451 shows the "2027" warning and returns
                        // kFailed.
                        var requiredFileFormatVersion = queryResult.Data.NwfVersion.FileFormatVersion ?? 448;
                        var latestSupportedFileFormatVersion = GetLatestSupportedFileFormatVersion();
                        if (requiredFileFormatVersion > latestSupportedFileFormatVersion)
                        {
                            string msg;
                            var version = GetPelvotorVersionName(requiredFileFormatVersion);
                            if (version == null)
                            {
                                msg = BrowserApplication.Instance.StringProvider.GetString("PrivateNwfFileFormat");
                            }
                            else
                            {
                                msg = string.Format(BrowserApplication.Instance.StringProvider.GetString("PrivateNwfFileFormatFmt"), version);
                            }

                            MessageBox.Show(msg, Application.Version.RuntimeProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return LcAccInterfaceOpenResult.kFailed;
                        }
                    }

                    return LcAccInterfaceOpenResult.kOk;
                }
                else if (queryResult.Status == ResponseStatus.DoesNotExist)
                {
                    // A missing aggregate is reported as deleted without a message box, so the
                    // caller can prompt the user with its own message.
                    return LcAccInterfaceOpenResult.kDocumentDeleted;
                }
            }

            // Reached both for an unparsable URL and for any query status other than Success or
            // DoesNotExist.
            MessageBox.Show(BrowserApplication.Instance.StringProvider.GetString("ReadLatestAggregateError"), Application.Version.RuntimeProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return LcAccInterfaceOpenResult.kFailed;
        }

        /// <summary>
        /// Reads the first model of the active document, so the document must hold at least one
        /// model, or First throws. It returns null when that model's name is not a model URL, and
        /// otherwise returns the response Data without checking its status.
        /// </summary>
        private ModelSetData GetCurrentlyActiveModelSet()
        {
            if (ModelUrl.TryFromUrl(Application.ActiveDocument.Models.First().FileName, out var modelUrl))
            {
                return ModelSetService.GetModelSet(modelUrl.Project, modelUrl.ModelSet).Data;
            }

            return null;
        }

        /// <summary>
        /// Collects ids by index from the document's model URLs. URLs that do not parse are
        /// skipped, so the list can be shorter than GetNumModels.
        /// </summary>
        private List<ModelIdentifier> MakeModelIdentifierList(LcAccAggregateDocument doc)
        {
            var numModels = doc.GetNumModels();
            var modelIds = new List<ModelIdentifier>();
            for (int i = 0; i < numModels; ++i)
            {
                if (ModelUrl.TryFromUrl(doc.GetModelUrl(i), out var modelUrl))
                {
                    modelIds.Add(new ModelIdentifier
                    {
                        LineageUrn = modelUrl.LineageUrn,
                        ViewableName = modelUrl.ViewableName
                    });
                }
            }

            return modelIds;
        }

        /// <summary>
        /// Orders by LineageUrn, then by ViewableName. It exists only to sort both lists, which
        /// makes the comparison below ignore order.
        /// </summary>
        private static int CompareModelIds(ModelIdentifier a, ModelIdentifier b)
        {
            if (a.LineageUrn == b.LineageUrn)
            {
                return a.ViewableName.CompareTo(b.ViewableName);
            }

            return a.LineageUrn.CompareTo(b.LineageUrn);
        }

        /// <summary>
        /// Lists of different length are reported as different without sorting. Otherwise both
        /// caller lists are sorted in place, then compared element by element with
        /// ModelIdentifier's equality. Example: [B, A] and [A, B] both become [A, B], so the result
        /// is false.
        /// </summary>
        private bool ModelIdsAreDifferent(List<ModelIdentifier> a, List<ModelIdentifier> b)
        {
            if (a.Count != b.Count)
            {
                return true;
            }

            a.Sort(CompareModelIds);
            b.Sort(CompareModelIds);
            return !a.SequenceEqual(b);
        }

        /// <summary>
        /// A new aggregate version is needed only when the set of models in the current document
        /// differs from the last loaded document; order does not matter.
        /// </summary>
        private bool NeedToCreateNewAggregateVersion(LcAccAggregateDocument currentDocument)
        {
            var lastDocument = LcAccAggregateDocument.LastLoaded();
            var lastModIds = MakeModelIdentifierList(lastDocument);
            var currentModIds = MakeModelIdentifierList(currentDocument);
            return ModelIdsAreDifferent(lastModIds, currentModIds);
        }

        /// <summary>
        /// Builds the payload for a new aggregate version from the document's current models. The
        /// version number is not set here.
        /// </summary>
        private AggregateVersion MakeAggregateVersionInfo(Guid modelSetId, AggregateUrl aggUrl, LcAccAggregateDocument doc)
        {
            return new AggregateVersion
            {
                AggregateId = aggUrl.AggregateId,
                ModelSetId = modelSetId,
                ModelIds = MakeModelIdentifierList(doc)
            };
        }

        /// <summary>
        /// Steps run in a fixed order. First the aggregate is created when its id is Guid.Empty, as
        /// ShowSaveAsDialog leaves it. Then the URL is written back, a version is added if needed,
        /// and the NWF is uploaded if a temporary file exists. Any failed step returns at once, and
        /// the earlier steps stay done.
        /// </summary>
        public override LcAccInterfaceSaveResult SaveAggregateToCloud(LcAccAggregateDocument doc, string temporaryNwfFile)
        {
            if (!AggregateUrl.TryParse(doc.Url, out var parsedUrl))
            {
                Utils.AssertAndLog($"Failed to save view. Could not parse URL: {doc.Url}");
                return LcAccInterfaceSaveResult.kFailed;
            }

            var currentModelSet = GetCurrentlyActiveModelSet();
            if (currentModelSet == null)
            {
                Utils.AssertAndLog($"Failed to save view. Could not find an active model set.");
                return LcAccInterfaceSaveResult.kFailed;
            }

            bool newAggregateCreated = false;
            if (parsedUrl.AggregateId == Guid.Empty)
            {
                var aggregateResponse = AggregateService.CreateAggregate(parsedUrl.ProjectId, parsedUrl.FolderUrn, currentModelSet.ModelSetId, doc.Name, doc.Description, doc.IsPrivate);
                if (aggregateResponse.Status != ResponseStatus.Success || aggregateResponse.Data == Guid.Empty)
                {
                    Utils.AssertAndLog($"Failed to save view. Could not create new aggregate.\n{aggregateResponse.Exception?.Message}");
                    return LcAccInterfaceSaveResult.kFailed;
                }

                parsedUrl.AggregateId = aggregateResponse.Data;
                newAggregateCreated = true;
            }

            // The URL is written back before the remaining steps. If a later step fails, doc still
            // holds the new aggregate id, so the next save skips creation.
            doc.Url = parsedUrl.ToString();

            if (newAggregateCreated || NeedToCreateNewAggregateVersion(doc))
            {
                var aggregateVersion = MakeAggregateVersionInfo(currentModelSet.ModelSetId, parsedUrl, doc);
                var aggregateVersionResponse = AggregateService.CreateAggregateVersion(parsedUrl.ProjectId, parsedUrl.FolderUrn, parsedUrl.AggregateId, aggregateVersion);
                if (aggregateVersionResponse.Status != ResponseStatus.Success || !aggregateVersionResponse.Data)
                {
                    Utils.AssertAndLog($"Failed to save view. Could not create aggregate version.\n{aggregateVersionResponse.Exception?.Message}");
                    return LcAccInterfaceSaveResult.kFailed;
                }

                // The local version counter is advanced by one, not read back from the service.
                doc.AggregateVersion = doc.AggregateVersion + 1;
            }

            // With no temporary file, the save succeeds with only the aggregate and version
            // changes.
            if (File.Exists(temporaryNwfFile))
            {
                int fileFormatVersion = GetFileFormatVersion(doc);
                var privateNwfResponse = AggregateService.UploadPrivateNwf(parsedUrl.ProjectId, parsedUrl.FolderUrn, parsedUrl.AggregateId, temporaryNwfFile, doc.NwfVersion + 1, fileFormatVersion);
                if (privateNwfResponse.Status != ResponseStatus.Success || !privateNwfResponse.Data)
                {
                    // A permission refusal maps to kReadOnly, while every other upload failure
                    // maps to kFailed.
                    if (privateNwfResponse.Status == ResponseStatus.NoPermission)
                    {
                        Utils.AssertAndLog($"Failed to save view. Did not have permission to upload private NWF.\n{privateNwfResponse.Exception?.Message}");
                        return LcAccInterfaceSaveResult.kReadOnly;
                    }
                    else
                    {
                        Utils.AssertAndLog($"Failed to save view. Could not upload private NWF.\n{privateNwfResponse.Exception?.Message}");
                        return LcAccInterfaceSaveResult.kFailed;
                    }
                }

                // The local NWF version is advanced only after a successful upload, and it matches
                // the number sent (NwfVersion + 1).
                doc.SetNwfInformation(doc.NwfVersion + 1);
            }

            return LcAccInterfaceSaveResult.kOk;
        }

        /// <summary>
        /// Maps the model picker's result. OK gives kOk, Cancel gives kCancelled, and Abort or any
        /// other result gives kFailed.
        /// </summary>
        public override LcAccInterfaceOpenResult OnFileAppend(LcOpKernel kernel)
        {
            var dialogResult = ModelPickerDialog.Instance.ShowModal(ModelPickerDialog.PickerMode.APPEND);
            switch (dialogResult)
            {
                case System.Windows.Forms.DialogResult.Cancel:
                    return LcAccInterfaceOpenResult.kCancelled;
                case System.Windows.Forms.DialogResult.Abort:
                    return LcAccInterfaceOpenResult.kFailed;
                case System.Windows.Forms.DialogResult.OK:
                    return LcAccInterfaceOpenResult.kOk;
                default:
                    return LcAccInterfaceOpenResult.kFailed;
            }
        }

        /// <summary>
        /// Needs an active model set and a model URL for the first model; otherwise it returns
        /// kUnknownError, as it also does for any unlisted dialog result. The dialog lists the
        /// host's file versions, with newDoc's required version preselected.
        /// </summary>
        public override LcAccInterfaceSaveAsDialogResult ShowSaveAsDialog(LcOpKernel kernel, LcAccAggregateDocument newDoc)
        {
            var activeDoc = Application.ActiveDocument.Models.First();
            var modelSet = GetCurrentlyActiveModelSet();
            if (modelSet != null && ModelUrl.TryFromUrl(activeDoc.FileName, out var modelUrl))
            {
                var fileVersions = LcOpDBExtensions.GetFileVersions().Select(fileVersion =>
                {
                    return new Autodesk.BIM360.DesktopIssues.DTO.FileVersion
                    {
                        Id = (int)fileVersion.Item1,
                        DisplayName = fileVersion.Item2
                    };
                }).ToList();

                var saveResult = SaveViewDialog.ShowModal(new Autodesk.BIM360.DesktopIssues.DTO.FileVersionCollection
                {
                    DefaultFileVersion = (int)newDoc.RequiredNwfFormatVersion,
                    FileVersions = fileVersions
                }, out var saveData);
                if (saveResult == SaveViewResult.Local)
                {
                    return LcAccInterfaceSaveAsDialogResult.kSaveLocally;
                }
                else if (saveResult == SaveViewResult.Cancel)
                {
                    return LcAccInterfaceSaveAsDialogResult.kCancelled;
                }
                else if (saveResult == SaveViewResult.OK)
                {
                    // AggregateId is left as Guid.Empty so that SaveAggregateToCloud creates the
                    // aggregate on first save. The aggregate is placed in the model set's root
                    // folder and named after the title plus ".nwfacc".
                    var aggUrl = new AggregateUrl
                    {
                        AccountId = modelUrl.Account,
                        ProjectId = modelUrl.Project,
                        FolderUrn = modelSet.RootFolder,
                        AggregateId = Guid.Empty,
                        FileName = saveData.Title + ".nwfacc"
                    };

                    newDoc.Url = aggUrl.ToString();
                    newDoc.Name = saveData.Title;
                    newDoc.Description = saveData.Description ?? string.Empty;
                    newDoc.IsPrivate = saveData.IsPrivate;
                    newDoc.RequiredNwfFormatVersion = (LcUNWFileVersionFileVersion)saveData.FileVersion;

                    return LcAccInterfaceSaveAsDialogResult.kOk;
                }
            }

            return LcAccInterfaceSaveAsDialogResult.kUnknownError;
        }

        /// <summary>
        /// A URL that is not a model URL is returned unchanged with kOk. For a model URL, the chain
        /// runs: latest model set version, model version, region and derivative configuration,
        /// bubble, viewable, session id, derivative URL. Each failing link returns kFailed with an
        /// empty physicalUrl.
        /// </summary>
        public override LcAccInterfaceOpenResult GetModelPhysicalURL(string url, out string physicalUrl)
        {
            if (ModelUrl.TryFromUrl(url, out var modelUrl))
            {
                var modelSetVersionResponse = ModelSetService.GetLatestModelSetVersion(modelUrl.Project, modelUrl.ModelSet);
                if (modelSetVersionResponse.Status != ResponseStatus.Success)
                {
                    physicalUrl = string.Empty;
                    return LcAccInterfaceOpenResult.kFailed;
                }

                var modelVersion = SvfFileProtocolPluginHelper.FindModelVersion(
                    modelSetVersionResponse.Data.Models, modelUrl.LineageUrn, modelUrl.ViewableName);
                if (modelVersion == null)
                {
                    physicalUrl = string.Empty;
                    return LcAccInterfaceOpenResult.kFailed;
                }

                var region = AdminService.GetRegion(modelUrl.Account);
                var derivSvcConfig = AdminService.GetDerivativeServiceConfig(region, modelVersion.BubbleUrn);
                var bubbleResponse = ForgeService.GetBubble(modelVersion.BubbleUrn, region, derivSvcConfig, modelUrl.Account, modelUrl.Project);
                if (bubbleResponse.Status != ResponseStatus.Success)
                {
                    physicalUrl = string.Empty;
                    return LcAccInterfaceOpenResult.kFailed;
                }

                var viewableData = Utils.FindViewableInBubble(bubbleResponse.Data, modelUrl.ViewableName);
                if (viewableData == null)
                {
                    physicalUrl = string.Empty;
                    return LcAccInterfaceOpenResult.kFailed;
                }

                var acmSessionId = AcmSession.GetAcmSessionId(modelUrl.Account, modelUrl.Project);
                physicalUrl = Utils.MakeDerivativeServiceUrl(derivSvcConfig, viewableData.ResourceUrn, acmSessionId);
                return LcAccInterfaceOpenResult.kOk;
            }

            physicalUrl = url;
            return LcAccInterfaceOpenResult.kOk;
        }

        /// <summary>
        /// The revision id is the matched model's VersionNumber in the latest model set version.
        /// Non-model URLs and failed lookups return false with revisionId null.
        /// </summary>
        public override bool GetModelRevisionId(string url, out string revisionId)
        {
            revisionId = null;
            if (ModelUrl.TryFromUrl(url, out var modelUrl))
            {
                var modelSetVersionResponse = ModelSetService.GetLatestModelSetVersion(modelUrl.Project, modelUrl.ModelSet);
                if (modelSetVersionResponse.Status != ResponseStatus.Success)
                {
                    return false;
                }

                var modelVersion = SvfFileProtocolPluginHelper.FindModelVersion(
                    modelSetVersionResponse.Data.Models, modelUrl.LineageUrn, modelUrl.ViewableName);
                if (modelVersion != null)
                {
                    revisionId = modelVersion.VersionNumber.ToString();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The deleted and newer-aggregate prompts ask Yes or No; the merge notice only offers OK.
        /// The button pressed is mapped to the host's answer enum, and any other dialog result
        /// becomes kUnknown.
        /// </summary>
        public override LcAccInterfaceAnswer ShowMessage(LcAccInterfaceMessage message_id)
        {
            string msg = string.Empty;
            var buttons = MessageBoxButtons.YesNo;
            switch (message_id)
            {
                case LcAccInterfaceMessage.AggregateDeleted:
                    msg = BrowserApplication.Instance.StringProvider.GetString("AggregateDeleted");
                    buttons = MessageBoxButtons.YesNo;
                    break;
                case LcAccInterfaceMessage.AggregateNewer:
                    msg = BrowserApplication.Instance.StringProvider.GetString("MergeNewerAggregate");
                    buttons = MessageBoxButtons.YesNo;
                    break;
                case LcAccInterfaceMessage.AggregateMergeComplete:
                    msg = BrowserApplication.Instance.StringProvider.GetString("AggregateMergeComplete");
                    buttons = MessageBoxButtons.OK;
                    break;
            }

            var dialogResult = MessageBox.Show(msg, "Pelvotor", buttons);
            switch (dialogResult)
            {
                case DialogResult.OK:
                    return LcAccInterfaceAnswer.kOK;
                case DialogResult.Yes:
                    return LcAccInterfaceAnswer.kYes;
                case DialogResult.No:
                    return LcAccInterfaceAnswer.kNo;
                default:
                    return LcAccInterfaceAnswer.kUnknown;
            }
        }

        /// <summary>
        /// Builds a temporary, uninitialised document only to gather the resolved models. It then
        /// passes that document with the active document's state to TryAppendAnonymousAggregate,
        /// whose result is returned.
        /// </summary>
        public bool AppendModels(Guid accountId, Guid projectId, Guid modelSetId, List<ModelIdentifier> modelIds)
        {
            var doc = new LcAccAggregateDocument();
            AddModels(accountId, projectId, modelSetId, modelIds, doc);

            return TryAppendAnonymousAggregate(Application.ActiveDocument.State, doc);
        }

        /// <summary>
        /// Name looked up in the host's plugin registry to find the grid import plugin.
        /// </summary>
        private const string GRID_IMPORT_PLUGIN_NAME =
            "bim::GridImportPlugin.Pelvotor";

        /// <summary>
        /// AEC data URNs already handled in this session. A URN is added even when its import
        /// throws, so a failed import is not retried until ClearCache runs.
        /// </summary>
        static HashSet<string> _loadedGrids = new HashSet<string>();

        /// <summary>
        /// Sets the assignee project from the model URL, or clears it for non-model URLs. It then
        /// fetches the model's bubble, and if the grid plugin is present and the AEC data URN is
        /// new, downloads the grid file, imports it into the model and deletes the file.
        /// </summary>
        public static void LoadAdditionalModelData(LcOpModel model)
        {
            if (ModelUrl.TryFromUrl(model.LogicalFilename, out var modelUrl))
            {
                // Set before any service call, so the project id is updated even when a later step
                // returns early.
                AssigneeProvider.Instance.ProjectId = modelUrl.Project.ToString();

                var modelSetVersionResponse =
                    ModelSetService.GetLatestModelSetVersion(modelUrl.Project, modelUrl.ModelSet);
                if (modelSetVersionResponse.Status != ResponseStatus.Success)
                {
                    return;
                }

                var modelVersion = SvfFileProtocolPluginHelper.FindModelVersion(
                    modelSetVersionResponse.Data.Models, modelUrl.LineageUrn, modelUrl.ViewableName);
                if (modelVersion == null)
                {
                    return;
                }

                var region = AdminService.GetRegion(modelUrl.Account);
                var derivSvcConfig = AdminService.GetDerivativeServiceConfig(region, modelVersion.BubbleUrn);
                var bubbleResponse = ForgeService.GetBubble(
                    modelVersion.BubbleUrn, region, derivSvcConfig, modelUrl.Account, modelUrl.Project);
                if (bubbleResponse.Status != ResponseStatus.Success)
                {
                    return;
                }

                // Without the grid plugin, nothing is downloaded and the URN is not recorded.
                var gridPlugin =
                    Application.Plugins.FindPlugin(GRID_IMPORT_PLUGIN_NAME) as Autodesk.Pelvotor.Api.Interop.Plugins.ModelDataPluginRecord;
                if (gridPlugin != null)
                {
                    var aec = bubbleResponse.Data?.AecModelData;
                    // Skipped when the bubble has no AEC data URN, or when that URN was already
                    // handled.
                    if (aec?.Urn == null || _loadedGrids.Contains(aec.Urn))
                    {
                        return;
                    }
                    
                    var gridDataFile =
                        ForgeService.DownloadAecModelData(region, derivSvcConfig, modelUrl.Account, modelUrl.Project,
                            aec?.Urn, aec?.DisplayName);
                    // A null path or a missing file skips the import without recording the URN, so
                    // a later model load tries again.
                    if (gridDataFile != null && File.Exists(gridDataFile))
                    {
                        try
                        {
                            (gridPlugin.LoadedPlugin as Autodesk.Pelvotor.Api.Interop.Plugins.ModelDataPlugin)?.ImportData(
                                model, gridDataFile);
                        }
                        catch (Exception ex)
                        {
                            BrowserApplication.Instance.Application.LogLine(
                                $"Failed to import grid data from {gridDataFile}: {ex}");
                        }
                        finally
                        {
                            // Runs in finally, so the URN is recorded and the temporary file
                            // removed whether or not the import succeeded. A failed delete is only
                            // logged.
                            _loadedGrids.Add(aec.Urn);
                            try
                            {
                                File.Delete(gridDataFile);
                            }
                            catch (Exception ex)
                            {
                                BrowserApplication.Instance.Application.LogLine(
                                    $"Failed to delete {gridDataFile}: {ex}");
                            }
                        }
                    }
                }
            }
            else
            {
                AssigneeProvider.Instance.ProjectId = string.Empty;
            }
        }
    }
}
