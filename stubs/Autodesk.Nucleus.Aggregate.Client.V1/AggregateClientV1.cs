// Stand-in for the aggregate service client: typed calls over HttpClient (BaseAddress
// "<api host>/construction/aggregate/"), JSON through Newtonsoft.Json.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Autodesk.Nucleus.Aggregate.Client.V1
{
    public interface IAggregateClientV1
    {
        /// <summary>The aggregate, also when deleted (IsDeleted is then set).</summary>
        Task<Aggregate> GetAggregateAsync(Guid projectId, string folderUrn, Guid aggregateId);

        Task<AggregateVersion> GetAggregateVersionAsync(Guid projectId, string folderUrn, Guid aggregateId, int version);

        Task<AggregateVersion> GetLatestAggregateVersionAsync(Guid projectId, string folderUrn, Guid aggregateId);

        Task<Aggregate> CreateAggregateAsync(Guid projectId, string folderUrn, NewAggregate body);

        /// <summary>Adds the next version (the latest plus one) to the aggregate.</summary>
        Task<AggregateVersion> CreateAggregateVersionAsync(Guid projectId, string folderUrn, Guid aggregateId, NewAggregateVersion body);
    }

    public class AggregateClientV1 : IAggregateClientV1
    {
        private readonly HttpClient _httpClient;

        public AggregateClientV1(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Aggregate> GetAggregateAsync(Guid projectId, string folderUrn, Guid aggregateId)
        {
            return SendAsync<Aggregate>(HttpMethod.Get, AggregatesPath(projectId, folderUrn) + "/" + aggregateId, null);
        }

        public Task<AggregateVersion> GetAggregateVersionAsync(Guid projectId, string folderUrn, Guid aggregateId, int version)
        {
            return SendAsync<AggregateVersion>(HttpMethod.Get, AggregatesPath(projectId, folderUrn) + $"/{aggregateId}/versions/{version}", null);
        }

        public Task<AggregateVersion> GetLatestAggregateVersionAsync(Guid projectId, string folderUrn, Guid aggregateId)
        {
            return SendAsync<AggregateVersion>(HttpMethod.Get, AggregatesPath(projectId, folderUrn) + $"/{aggregateId}/versions/latest", null);
        }

        public Task<Aggregate> CreateAggregateAsync(Guid projectId, string folderUrn, NewAggregate body)
        {
            return SendAsync<Aggregate>(HttpMethod.Post, AggregatesPath(projectId, folderUrn), body);
        }

        public Task<AggregateVersion> CreateAggregateVersionAsync(Guid projectId, string folderUrn, Guid aggregateId, NewAggregateVersion body)
        {
            return SendAsync<AggregateVersion>(HttpMethod.Post, AggregatesPath(projectId, folderUrn) + $"/{aggregateId}/versions", body);
        }

        private static string AggregatesPath(Guid projectId, string folderUrn)
        {
            return $"v1/projects/{projectId}/folders/{Uri.EscapeDataString(folderUrn)}/aggregates";
        }

        private async Task<T> SendAsync<T>(HttpMethod method, string path, object body)
        {
            using (var request = new HttpRequestMessage(method, path))
            {
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), Encoding.UTF8, "application/json");
                }
                using (var response = await _httpClient.SendAsync(request).ConfigureAwait(false))
                {
                    string text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        ResourceError error = null;
                        try
                        {
                            error = JsonConvert.DeserializeObject<ResourceError>(text);
                        }
                        catch (JsonException)
                        {
                            // not a resource error body: Result stays null
                        }
                        throw new AggregateClientV1Exception<ResourceError>($"{method} {path} answered {(int)response.StatusCode} {response.ReasonPhrase}", (int)response.StatusCode, text, error);
                    }
                    return JsonConvert.DeserializeObject<T>(text);
                }
            }
        }
    }

    public class AggregateClientV1Exception : Exception
    {
        public AggregateClientV1Exception(string message, int statusCode, string response) : base(message + Environment.NewLine + response)
        {
            StatusCode = statusCode;
            Response = response;
        }

        public int StatusCode { get; }

        public string Response { get; }
    }

    /// <summary>An error answer whose body was read as <typeparamref name="TResult"/>.</summary>
    public class AggregateClientV1Exception<TResult> : AggregateClientV1Exception
    {
        public AggregateClientV1Exception(string message, int statusCode, string response, TResult result) : base(message, statusCode, response)
        {
            Result = result;
        }

        public TResult Result { get; }
    }
}
