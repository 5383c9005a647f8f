/*
 * Wraps a generated coordination-app REST client for a worker process. It pages through a model
 * set's tip model files, fetches the latest processed versions for a batch of lineages, and reads,
 * uploads and downloads private NWF files. Each method that calls _client first calls SetToken
 * with the caller's token and host. The listing methods turn every seed file into ModelVersionData
 * entries through GetModelVersions and rethrow any failure as InvalidOperationException. The NWF
 * methods instead return failures inside ApiResponse. Pages after the first are fetched with a raw
 * WebRequest through WebRequestRetry, following the NextUrl of the previous page.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Autodesk.Nucleus.CoordinationApp.Client.V1;
using Autodesk.Extensions.Http.ForgeRetry;
using Pelvotor.Nwi.Common;
using Newtonsoft.Json;

namespace Pelvotor.Nwi.Worker
{
    /// <summary>
    /// _client and _token come from the base Client class; _client is assigned in BuildClient, so
    /// it must have been built before any Impl method that calls it.
    /// </summary>
    public class CoordinationAppClient : Client<ICoordinationAppClientV1>
	{
        /// <summary>
        /// Appended to the host after a slash to form BaseAddress; the trailing slash makes
        /// HttpClient resolve relative request paths beneath this segment instead of replacing it.
        /// </summary>
        private static readonly string NUCLEUS_COORDINATION_APP_PATH = "bim360/coordinationapp/";

        /// <summary>
        /// showAllFiles true yields null and false yields DEFAULT, so a null fileTypeSet in the
        /// request stands for the unfiltered listing.
        /// </summary>
        private TipFileTypeSet? GetFileTypeSet(bool showAllFiles)
        {
            // Note: Nucleus doesn't expose the 'ALL' file type set in 5.1 and adding it to the API breaks old clients.
            //       So for now we will use 'null' for the 'ALL' file type set.
            return showAllFiles ? (TipFileTypeSet?) null : TipFileTypeSet.DEFAULT;
        }

        /// <summary>
        /// Returns the first page of a model set's tip models; NextUrl is null when Pagination is
        /// absent, otherwise the caller passes it to GetTipModelsNextPageImpl to continue.
        /// </summary>
        internal async Task<TipModelsPage> GetTipModelsFirstPageImpl(string token, Host ssoHost, Guid projectId, Guid modelSetId, bool showAllFiles)
        {
            try
            {
                SetToken(token, ssoHost);

                TipFileTypeSet? fileTypeSet = GetFileTypeSet(showAllFiles);
                string viewableTypes = null;
                string viewableOutputTypes = null;

                var restResponse = await _client.GetModelSetTipModeDocumentsAsync(projectId, modelSetId.ToString(), null, fileTypeSet, viewableTypes, viewableOutputTypes, null, default).ConfigureAwait(false);
				if (restResponse == null)
				{
					throw new InvalidOperationException("Failed to get tip models first page");
				}

                // A response with no Results becomes an empty page instead of a null reference
                // later in GetModelVersions.
                List<TipSeedFile> files = restResponse.Results ?? new List<TipSeedFile>();
                List<ModelVersionData> models = GetModelVersions(files);

                TipModelsPage response = new TipModelsPage();
                response.Models = models;
                response.NextUrl = restResponse.Pagination?.NextUrl;

                return response;
            }
            catch (Exception ex)
            {
                // This also catches the InvalidOperationException thrown above, so callers get a
                // nested message; the inner exception survives only as text, not as
                // InnerException.
                throw new InvalidOperationException($"Exception in {nameof(GetTipModelsFirstPageImpl)} >> {ex}");
            }
        }

        /// <summary>
        /// The url comes from a previous page's NextUrl and bypasses _client and its handlers, so
        /// the bearer token is set by hand and no host is needed.
        /// </summary>
        internal async Task<TipModelsPage> GetTipModelsNextPageImpl(string token, Uri url)
        {
            try
            {
                ModelSetTipModelFilesResponse response = null;

                // Passed as a factory rather than a ready request, so a new HttpWebRequest is
                // built each time WebRequestRetry invokes it.
                Func<WebRequest> createRequest = () =>
                {
                    HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                    request.Method = "GET";
                    request.Headers.Add("Authorization", "Bearer " + token);
                    return request;
                };

                // The lambda can't return a value, so it hands the parsed body out through the
                // captured local response; this parse uses Newtonsoft.Json.
                Action<WebResponse> processResult = (webResponse) =>
                {
                    string text;
                    using (StreamReader sr = new StreamReader(webResponse.GetResponseStream()))
                    {
                        text = sr.ReadToEnd();
                    }
                    response = JsonConvert.DeserializeObject<ModelSetTipModelFilesResponse>(text);
                };

                WebRequestRetry webRequestRetry = new WebRequestRetry(nameof(GetTipModelsNextPageImpl), null, createRequest, processResult);
                bool ok = await webRequestRetry.MakeRequest().ConfigureAwait(false);

                // A false result from the retry helper and a body that never produced an object
                // both count as failure.
                if (!ok || response == null)
                {
					throw new InvalidOperationException("Failed to get tip models next page");
				}

                List<TipSeedFile> files = response.Results ?? new List<TipSeedFile>();
                List<ModelVersionData> models = GetModelVersions(files);

                TipModelsPage result = new TipModelsPage();
                result.Models = models;
                result.NextUrl = response.Pagination?.NextUrl;

                return result;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Exception in {nameof(GetTipModelsNextPageImpl)} >> {ex}");
            }
        }

        /// <summary>
        /// lineageUrns must hold 1 to 10 entries: 0 or 11 throw ArgumentOutOfRangeException, which
        /// the outer catch rewraps as InvalidOperationException like every other failure here.
        /// </summary>
        internal async Task<List<ModelVersionData>> GetLatestProcessedVersionsImpl(string token, Host ssoHost, Guid projectId, List<string> lineageUrns)
        {
            try
            {
                if (lineageUrns == null)
                {
                    throw new ArgumentNullException(nameof(lineageUrns));
                }
                if (lineageUrns.Count < 1 || lineageUrns.Count > 10)
                {
                    throw new ArgumentOutOfRangeException(nameof(lineageUrns));
                }

                SetToken(token, ssoHost);

                LatestProcessedVersionsRequest request = new LatestProcessedVersionsRequest();
                request.LineageUrns = lineageUrns;

                LatestProcessedVersionsResponse restResponse = await _client.GetLatestProcessedVersionsBatchAsync(projectId, request).ConfigureAwait(false);
                if (restResponse == null)
                {
					throw new InvalidOperationException("Failed to get latest processed versions");
				}

                // Only the values of Results are used and its keys are dropped; lineages the
                // service omits simply produce no entries.
                List<TipSeedFile> files = restResponse.Results?.Values?.ToList() ?? new List<TipSeedFile>();
                return GetModelVersions(files);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Exception in {nameof(GetLatestProcessedVersionsImpl)} >> {ex}");
            }
        }

        /// <summary>
        /// Example: Name "Tower", Type "RVT", ViewableName "3D View" gives "Tower - 3D View". The
        /// type match ignores case. A non-rvt file, or a blank viewable name, gives just "Tower".
        /// </summary>
        private string GetDisplayName(TipSeedFile file, TipFileViewable viewable)
        {
            string name = file.Name;
            string viewableName = viewable?.ViewableName;

            // For Revit .rvt files, the 'ViewableName' is the 'ViewName' of the 3D view, and
            // we should append that to the file name to show multiple 3D views for the same RVT file.
            if (file.Type?.ToLowerInvariant() == "rvt")
            {
                return name + (!string.IsNullOrWhiteSpace(viewableName) ? " - " + viewableName : "");
            }

            return name;
        }

        /// <summary>
        /// A null unit, or any value outside the six listed units, maps to null.
        /// </summary>
        public static Pelvotor.Nwi.Common.DistanceUnit? GetCommonDistanceUnit(Autodesk.Nucleus.CoordinationApp.Client.V1.DistanceUnit? unit)
        {
            if (unit != null)
                switch (unit)
                {
                    case Autodesk.Nucleus.CoordinationApp.Client.V1.DistanceUnit.MILLIMETER:
                        return Pelvotor.Nwi.Common.DistanceUnit.Millimeters;
                    case Autodesk.Nucleus.CoordinationApp.Client.V1.DistanceUnit.CENTIMETER:
                        return Pelvotor.Nwi.Common.DistanceUnit.Centimeters;
                    case Autodesk.Nucleus.CoordinationApp.Client.V1.DistanceUnit.METER:
                        return Pelvotor.Nwi.Common.DistanceUnit.Meters;
                    case Autodesk.Nucleus.CoordinationApp.Client.V1.DistanceUnit.KILOMETER:
                        return Pelvotor.Nwi.Common.DistanceUnit.Kilometers;
                    case Autodesk.Nucleus.CoordinationApp.Client.V1.DistanceUnit.FOOT:
                        return Pelvotor.Nwi.Common.DistanceUnit.Feet;
                    case Autodesk.Nucleus.CoordinationApp.Client.V1.DistanceUnit.INCH:
                        return Pelvotor.Nwi.Common.DistanceUnit.Inches;
                }
            return null;
        }

        /// <summary>
        /// Only PROCESSING, DONE and FAILED map to a status; any other value returns null.
        /// </summary>
        public static ModelVersionStatus? GetModelVersionStatus(TipFileStatus status)
        {
            switch (status)
            {
                case TipFileStatus.PROCESSING:
                    return ModelVersionStatus.Processing;
                case TipFileStatus.DONE:
                    return ModelVersionStatus.Successful;
                case TipFileStatus.FAILED:
                    return ModelVersionStatus.Failed;
            }
            return null;
        }

        /// <summary>
        /// With a null viewable the viewable fields are null and DisplayName is the bare file name.
        /// A missing Alignment leaves Transform, UpDirection and DistanceUnit null.
        /// </summary>
        private ModelVersionData GetModelVersion(TipSeedFile file, TipFileViewable viewable, int versionNumber)
        {
            var transform = file.Alignment?.Transform?.ToList();
            var upDirection = file.Alignment?.UpAxis?.Select(v => Convert.ToInt32(v)).ToList();
            var distanceUnit = GetCommonDistanceUnit(file.Alignment?.DistanceUnit);
            
            return new ModelVersionData
            {
                ModelIdentifier = new ModelIdentifier
                {
                    LineageUrn = file.LineageUrn,
                    ViewableName = viewable?.ViewableName
                },
                VersionNumber = versionNumber,
                FolderUrn = file.FolderUrn,
                FileName = file.Name,
                DisplayName = GetDisplayName(file, viewable),
                BubbleUrn = file.BubbleUrn,
                ViewableId = viewable?.ViewableId,
                ViewableGuid = viewable?.ViewableGuid,
                VersionUrn = file.VersionUrn,
                CreateTime = file.CreatedAt,
                Transform = transform,
                UpDirection = upDirection,
                DistanceUnit = distanceUnit,
                Status = GetModelVersionStatus(file.Status)
            };
        }

        /// <summary>
        /// A file not yet DONE yields exactly one entry with no viewable and version 0. A DONE file
        /// yields one entry per viewable, all sharing the version parsed from BubbleUrn. So a DONE
        /// file with 3 viewables gives 3 entries, and one with none disappears from the output.
        /// </summary>
        private List<ModelVersionData> GetModelVersions(TipSeedFile file)
        {
            if (file.Status != TipFileStatus.DONE)
            {
                return new List<ModelVersionData> { GetModelVersion(file, null, 0) };
            }
            else
            {
                int versionNumber;
                Utils.TryExtractVersionNumberFromUrn(file.BubbleUrn, out versionNumber);

                return (file.Viewables ?? new List<TipFileViewable>()).Select(viewable => GetModelVersion(file, viewable, versionNumber)).ToList();
            }
        }

        /// <summary>
        /// Flattens the per-file lists in file order, so one file may contribute zero, one or many
        /// entries.
        /// </summary>
        private List<ModelVersionData> GetModelVersions(List<TipSeedFile> files)
        {
            return files.Select(file => GetModelVersions(file)).SelectMany(modelVersions => modelVersions).ToList();
        }

        /// <summary>
        /// Turns the HTTP status carried by a client exception into the ResponseStatus that callers
        /// see, e.g. 404 becomes DoesNotExist and 409 Conflict.
        /// </summary>
        private ResponseStatus FromStatusCode(int status)
        {
            switch (status)
            {
                // Both unauthenticated and unauthorized responses are reported to callers as
                // NoPermission.
                case 401:
                case 403:
                    return ResponseStatus.NoPermission;
                case 404:
                    return ResponseStatus.DoesNotExist;
                case 409:
                    return ResponseStatus.Conflict;
                default:
                    // Any other status code, including 5xx, becomes a generic Failed.
                    return ResponseStatus.Failed;
            }
        }

        /// <summary>
        /// Client exceptions become a status through FromStatusCode, while any other exception is
        /// returned as a wrapped InvalidOperationException; nothing is thrown to the caller.
        /// </summary>
        internal async Task<ApiResponse<CloudNwfVersion>> GetLatestPrivateNwfVersionImpl(string token, Host ssoHost, Guid projectId, string folderUrn, Guid aggregateId)
        {
            try
            {
                SetToken(token, ssoHost);

                NwfVersion restResponse = await _client.GetLatestNwfVersionAsync(projectId, folderUrn, aggregateId);

                CloudNwfVersion response = new CloudNwfVersion();
                response.Version = restResponse.Version;
                response.DownloadUrl = restResponse.DownloadUrl;
                response.CreatedTimestamp = restResponse.CreatedOn;
                response.FileFormatVersion = restResponse.FileFormatVersion;

                return new ApiResponse<CloudNwfVersion>(response);
            }
            catch (CoordinationAppClientV1Exception forgeException)
            {
                return new ApiResponse<CloudNwfVersion>(FromStatusCode(forgeException.StatusCode));
            }
            catch (Exception ex)
            {
                return new ApiResponse<CloudNwfVersion>(new InvalidOperationException($"Exception in {nameof(GetLatestPrivateNwfVersionImpl)} >> {ex}"));
            }
        }

        /// <summary>
        /// Three steps in order: provision storage, PUT the file to the provisioned UploadUrl, then
        /// register a version using the provision's ObjectId and UploadKey. The result is true only
        /// when the service's version equals expectedNwfVersion.
        /// </summary>
        internal async Task<ApiResponse<bool>> UploadPrivateNwfImpl(string token, Host ssoHost, Guid projectId, string folderUrn, Guid aggregateId, string tempNwfFile, int expectedNwfVersion, int fileFormatVersion)
        {
            try
            {
                SetToken(token, ssoHost);

                ProvisionedNwfStorage provision = await _client.ProvisionNwfStorageAsync(projectId, folderUrn, aggregateId);

                // The file is opened read-only and stays open until the PUT finishes; the using
                // block closes it before the version is registered.
                using (FileStream file = new FileStream(tempNwfFile, FileMode.Open, FileAccess.Read))
                {
                    var content = new StreamContent(file);

                    // The upload goes through the shared Utils.HttpClient rather than _client, so
                    // it carries none of _client's handlers.
                    HttpResponseMessage uploadResponse = await Utils.HttpClient.PutAsync(provision.UploadUrl.ToString(), content);
                    // A non-success status throws HttpRequestException, which lands in the general
                    // catch rather than FromStatusCode, and CreateNwfVersionAsync is then never
                    // called.
                    uploadResponse.EnsureSuccessStatusCode();
                }

                CreateNwfVersion version = new CreateNwfVersion();
                version.ObjectId = provision.ObjectId;
                version.UploadKey = provision.UploadKey;
                version.Version = expectedNwfVersion;
                version.FileFormatVersion = fileFormatVersion;

                NwfVersion restResponse = await _client.CreateNwfVersionAsync(projectId, folderUrn, aggregateId, version);
                // False here means the service stored a version number other than the one
                // expected.
                return new ApiResponse<bool>(restResponse.Version == expectedNwfVersion);
            }
            catch (CoordinationAppClientV1Exception forgeException)
            {
                return new ApiResponse<bool>(FromStatusCode(forgeException.StatusCode));
            }
            catch (Exception ex)
            {
                return new ApiResponse<bool>(new InvalidOperationException($"Exception in {nameof(UploadPrivateNwfImpl)} >>\n{ex}"));
            }
        }

        /// <summary>
        /// Needs no token: download_url is fetched as given with the shared HttpClient. On success
        /// the result is the path of a temp file holding the body.
        /// </summary>
        internal async Task<ApiResponse<string>> DownloadPrivateNwfImpl(string download_url)
        {
            string tempNwfFile = null;
            try
            {
                // GetTempFileName creates an empty file on disk; its path is returned to the
                // caller, who owns the file from here on. A failed download deletes it.
                tempNwfFile = Path.GetTempFileName();
                using (FileStream file = new FileStream(tempNwfFile, FileMode.Create, FileAccess.Write))
                {
                    using Stream s3TransferStream = await Utils.HttpClient.GetStreamAsync(download_url);
                    await s3TransferStream.CopyToAsync(file);
                }
                return new ApiResponse<string>(tempNwfFile);
            }
            catch (Exception ex)
            {
                // tempNwfFile is still null only when GetTempFileName itself threw, so there is
                // nothing to delete.
                if (tempNwfFile != null)
                {
                    File.Delete(tempNwfFile);
                }
                // The error goes back as text, as in the other calls: the raw exception (e.g. an
                // HttpRequestException) may not deserialize in the caller's domain.
                return new ApiResponse<string>(new InvalidOperationException($"Exception in {nameof(DownloadPrivateNwfImpl)} >>\n{ex}"));
            }
        }

        /// <summary>
        /// Builds a fresh service collection and provider on each call and replaces any earlier
        /// _client, with the base address taken from the host that Utils derives from ssoHost.
        /// </summary>
        protected override void BuildClient(Host ssoHost)
        {
            string nucleusHost = Utils.GetApigeeHost(ssoHost);

            ServiceCollection serviceCollection = new ServiceCollection();

            // The _token handler is added before the retry handler, so in the built pipeline it is
            // the outer handler and sits outside the retries.
            serviceCollection
                .AddHttpClient<ICoordinationAppClientV1, CoordinationAppClientV1>(options => 
                    options.BaseAddress = new Uri(nucleusHost + "/" + NUCLEUS_COORDINATION_APP_PATH))
                .AddHttpMessageHandler(() => _token)
                .AddForgeRetryHandler();

            // Registers the services the retry handler needs in the same collection, before the
            // provider is built, so they can be resolved when the client is created.
            serviceCollection
                .AddForgeRetryHandlerServices();

            ServiceProvider serviceProvider = serviceCollection.BuildServiceProvider();
            // Resolving the interface yields the typed CoordinationAppClientV1 with the configured
            // HttpClient and handler chain.
            _client = serviceProvider.GetRequiredService<ICoordinationAppClientV1>();
        }
    }
}
