// Stand-in for the coordination app service client: typed calls over HttpClient (BaseAddress
// "<api host>/bim360/coordinationapp/"), JSON through Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Autodesk.Nucleus.CoordinationApp.Client.V1
{
    public interface ICoordinationAppClientV1
    {
        /// <summary>One page of the tip (latest) files of a model set; a null file type set lists all files.</summary>
        Task<ModelSetTipModelFilesResponse> GetModelSetTipModeDocumentsAsync(Guid projectId, string modelSetId, int? limit, TipFileTypeSet? fileTypeSet,
            string viewableTypes, string viewableOutputTypes, string continuationToken, CancellationToken cancellationToken);

        /// <summary>The latest processed version of each lineage asked for (1 to 10), keyed by lineage urn.</summary>
        Task<LatestProcessedVersionsResponse> GetLatestProcessedVersionsBatchAsync(Guid projectId, LatestProcessedVersionsRequest body);

        Task<NwfVersion> GetLatestNwfVersionAsync(Guid projectId, string folderUrn, Guid aggregateId);

        /// <summary>Reserves storage for a new NWF version: where to PUT the bytes, and the ids to register them with.</summary>
        Task<ProvisionedNwfStorage> ProvisionNwfStorageAsync(Guid projectId, string folderUrn, Guid aggregateId);

        Task<NwfVersion> CreateNwfVersionAsync(Guid projectId, string folderUrn, Guid aggregateId, CreateNwfVersion body);
    }

    public class CoordinationAppClientV1 : ICoordinationAppClientV1
    {
        private readonly HttpClient _httpClient;

        public CoordinationAppClientV1(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<ModelSetTipModelFilesResponse> GetModelSetTipModeDocumentsAsync(Guid projectId, string modelSetId, int? limit, TipFileTypeSet? fileTypeSet,
            string viewableTypes, string viewableOutputTypes, string continuationToken, CancellationToken cancellationToken)
        {
            var query = new Dictionary<string, string>
            {
                ["limit"] = limit?.ToString(),
                ["fileTypeSet"] = fileTypeSet?.ToString(),
                ["viewableTypes"] = viewableTypes,
                ["viewableOutputTypes"] = viewableOutputTypes,
                ["continuationToken"] = continuationToken,
            };
            string queryText = string.Join("&", query.Where(p => p.Value != null).Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
            string path = $"v1/projects/{projectId}/modelsets/{Uri.EscapeDataString(modelSetId)}/tipmodels" + (queryText.Length > 0 ? "?" + queryText : "");
            return SendAsync<ModelSetTipModelFilesResponse>(HttpMethod.Get, path, null, cancellationToken);
        }

        public Task<LatestProcessedVersionsResponse> GetLatestProcessedVersionsBatchAsync(Guid projectId, LatestProcessedVersionsRequest body)
        {
            return SendAsync<LatestProcessedVersionsResponse>(HttpMethod.Post, $"v1/projects/{projectId}/versions/latestprocessed:batch", body, CancellationToken.None);
        }

        public Task<NwfVersion> GetLatestNwfVersionAsync(Guid projectId, string folderUrn, Guid aggregateId)
        {
            return SendAsync<NwfVersion>(HttpMethod.Get, NwfPath(projectId, folderUrn, aggregateId) + "/versions/latest", null, CancellationToken.None);
        }

        public Task<ProvisionedNwfStorage> ProvisionNwfStorageAsync(Guid projectId, string folderUrn, Guid aggregateId)
        {
            return SendAsync<ProvisionedNwfStorage>(HttpMethod.Post, NwfPath(projectId, folderUrn, aggregateId) + "/storage", null, CancellationToken.None);
        }

        public Task<NwfVersion> CreateNwfVersionAsync(Guid projectId, string folderUrn, Guid aggregateId, CreateNwfVersion body)
        {
            return SendAsync<NwfVersion>(HttpMethod.Post, NwfPath(projectId, folderUrn, aggregateId) + "/versions", body, CancellationToken.None);
        }

        private static string NwfPath(Guid projectId, string folderUrn, Guid aggregateId)
        {
            return $"v1/projects/{projectId}/folders/{Uri.EscapeDataString(folderUrn)}/aggregates/{aggregateId}/nwf";
        }

        private async Task<T> SendAsync<T>(HttpMethod method, string path, object body, CancellationToken cancellationToken)
        {
            using (var request = new HttpRequestMessage(method, path))
            {
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }
                using (var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    string text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new CoordinationAppClientV1Exception($"{method} {path} answered {(int)response.StatusCode} {response.ReasonPhrase}", (int)response.StatusCode, text);
                    }
                    return JsonConvert.DeserializeObject<T>(text);
                }
            }
        }
    }

    public class CoordinationAppClientV1Exception : Exception
    {
        public CoordinationAppClientV1Exception(string message, int statusCode, string response) : base(message + Environment.NewLine + response)
        {
            StatusCode = statusCode;
            Response = response;
        }

        public int StatusCode { get; }

        public string Response { get; }
    }
}
