/*
 * Wraps a caller-supplied HttpClient to call a few clash-test endpoints. Each implemented method
 * builds a relative URL from its route IDs plus a query string from Query, then hands it to one
 * generic SendAsync. SendAsync adds a JSON Accept header, serializes any body, throws
 * HttpRequestException on a non-success status and deserializes the response text into the
 * requested type. Query drops null arguments and relies on ConvertToString for each value's text
 * form. The only state is the injected HttpClient and a static serializer settings object that
 * every instance shares.
 */
namespace Autodesk.Nucleus.Clash.Client.V3
{
    using System = global::System;

    /// <summary>
    /// Clash client over HttpClient. Only the operations this project calls are implemented; the
    /// others throw NotSupportedException.
    /// </summary>
    public partial class ClashClientV3 : IClashClientV3
    {
        /// <summary>
        /// This class never disposes the client, so the caller keeps its lifetime and its default
        /// headers.
        /// </summary>
        private readonly System.Net.Http.HttpClient _httpClient;
        /// <summary>
        /// The same settings are used for request bodies and responses. StringEnumConverter makes
        /// enums travel as their names or EnumMember values instead of numbers, so a status in a
        /// response is read from its string form.
        /// </summary>
        private static readonly Newtonsoft.Json.JsonSerializerSettings _settings = new Newtonsoft.Json.JsonSerializerSettings { Converters = { new Newtonsoft.Json.Converters.StringEnumConverter() } };

        /// <summary>Request paths are relative: the client's base address must end with a slash.</summary>
        public ClashClientV3(System.Net.Http.HttpClient httpClient)
        {
            // Stored as given. A null argument is only noticed at the first SendAsync call.
            _httpClient = httpClient;
        }

        /// <summary>
        /// Each optional argument becomes a query parameter only when non-null. For example, status
        /// null, pageLimit 50 and no token give ".../tests?pageLimit=50".
        /// </summary>
        public System.Threading.Tasks.Task<ClashTestSummaryCollection> GetModelSetClashTestsAsync(System.Guid containerId, System.Guid modelSetId, ClashTestStatus? status = default, int? pageLimit = default, string? continuationToken = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // Guids interpolate in the default hyphenated lowercase form. The null body means the
            // GET request is sent without content.
            return SendAsync<ClashTestSummaryCollection>(System.Net.Http.HttpMethod.Get, $"v3/containers/{containerId}/modelsets/{modelSetId}/tests" + Query(("status", status), ("pageLimit", pageLimit), ("continuationToken", continuationToken)), null, cancellationToken);
        }

        /// <summary>
        /// The method is not async, so the exception is thrown at the call itself rather than
        /// stored in a returned Task. A line such as "var t = RunClashTestAsync(...)" fails before
        /// any await.
        /// </summary>
        public System.Threading.Tasks.Task RunClashTestAsync(System.Guid containerId, System.Guid modelSetId, int? x_ads_force_clash_engine_version = default, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<ClashTestRulesWithChecksum> GetModelSetClashTestRulesAsync(System.Guid containerId, System.Guid modelSetId, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<UpdatedClashTestRules> SetModelSetClashTestRulesAsync(System.Guid containerId, System.Guid modelSetId, bool? omitClashTestRun = default, ClashTestRulesWithChecksum body = default, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<ClashTestSummaryCollection> GetModelSetVersionClashTestsAsync(System.Guid containerId, System.Guid modelSetId, int version, ClashTestStatus? status = default, int? pageLimit = default, string? continuationToken = default, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<ClashTest> GetClashTestAsync(System.Guid containerId, System.Guid testId, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<ClashTestResourceCollection> GetClashTestResourcesAsync(System.Guid containerId, System.Guid testId, bool? useHeaders = default, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<ClashGroupJob> AddClosedClashGroupBatchAsync(System.Guid containerId, System.Guid testId, System.Collections.Generic.IEnumerable<NewClosedClashGroup> body = default, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<ClashGroupClashIntersectionCollection> GetClashTestClosedClashGroupIntersectionAsync(System.Guid containerId, System.Guid testId, int? pageLimit = default, string? continuationToken = default, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.List<ClosedClashGroupClashData>> GetClosedClashGroupDataBatchAsync(System.Guid containerId, System.Guid testId, System.Collections.Generic.IEnumerable<System.Guid> body = default, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<ClashGroupJob> ReopenClosedClashGroupBatchAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<System.Guid> body = default, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<ClosedClashGroupCollection> SearchContainerModelSetClosedClashGroupsAsync(System.Guid containerId, System.Guid modelSetId, int? pageLimit = default, string? continuationToken = default, System.Guid? clashTestId = default, string? reason = default, string? createdBy = default, System.DateTimeOffset? after = default, System.DateTimeOffset? before = default, SortDirection? sort = default, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<ClashGroupJob> AddAssignedClashGroupBatchAsync(System.Guid containerId, System.Guid testId, System.Collections.Generic.IEnumerable<NewAssignedClashGroup> body = default, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<ClashGroupJob> AddAndLinkAssignedClashGroupBatchAsync(System.Guid containerId, System.Guid testId, System.Collections.Generic.IEnumerable<NewAssignedClashGroupToLink> body = default, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<AssignedPelvotorClashTestResults> PelvotorClashesGetBatchAsync(System.Guid containerId, System.Guid modelSetId, int? pageLimit = default, string? continuationToken = default, PelvotorClashTestIdentitySearch body = default, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<AssignedPelvotorClashTestResults> PelvotorClashesCreateAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<NewAssignedPelvotorClashTestResult> body = default, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<PelvotorClashResultIssues> PelvotorClashesGetIssuesAsync(System.Guid containerId, System.Guid modelSetId, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.List<AssignedClashGroupViewContext>> GetAssignedClashGroupViewContextAsync(System.Guid containerId, System.Guid? intersectClashTestId = default, System.Collections.Generic.IEnumerable<System.Guid> body = default, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.List<IssueViewContext>> GetUnifiedIssueViewContextAsync(System.Guid containerId, System.Guid? intersectClashTestId = default, System.Collections.Generic.IEnumerable<System.Guid> body = default, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Uses the same paging parameters as GetModelSetClashTestsAsync, scoped to one test. With
        /// neither parameter set, Query returns "" and the URL has no '?'.
        /// </summary>
        public System.Threading.Tasks.Task<ClashGroupClashIntersectionCollection> GetClashTestAssignedClashGroupIntersectionAsync(System.Guid containerId, System.Guid testId, int? pageLimit = default, string? continuationToken = default, System.Threading.CancellationToken cancellationToken = default)
        {
            return SendAsync<ClashGroupClashIntersectionCollection>(System.Net.Http.HttpMethod.Get, $"v3/containers/{containerId}/tests/{testId}/assignedclashgroups" + Query(("pageLimit", pageLimit), ("continuationToken", continuationToken)), null, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.List<AssignedClashGroupClashData>> GetAssignedClashGroupBatchAsync(System.Guid containerId, System.Guid testId, bool? issues = default, System.Collections.Generic.IEnumerable<System.Guid> body = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // Sends a POST whose JSON body is the id sequence. For example, issues=true gives
            // "?issues=true" in lower case through ConvertToString. An empty sequence serializes
            // to "[]", and a null body sends the POST with no content.
            return SendAsync<System.Collections.Generic.List<AssignedClashGroupClashData>>(System.Net.Http.HttpMethod.Post, $"v3/containers/{containerId}/tests/{testId}/assignedclashgroups/batch" + Query(("issues", issues)), body, cancellationToken);
        }

        public System.Threading.Tasks.Task<AssignedClashGroupCollection> SearchContainerIssueClashGroupsAsync(System.Guid containerId, System.Guid modelSetId, int? pageLimit = default, string? continuationToken = default, System.Guid? clashTestId = default, System.Guid? issueId = default, string? createdBy = default, System.DateTimeOffset? after = default, System.DateTimeOffset? before = default, SortDirection? sort = default, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.List<System.Guid>> GetModelSetAssignedClashIssuesAsync(System.Guid containerId, System.Guid modelSetId, System.Collections.Generic.IEnumerable<System.Guid> body = default, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<ClashGroupJob> GetClashGroupJobAsync(System.Guid containerId, System.Guid jobId, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<GroupedClashesCollection> GetGroupedClashesAsync(System.Guid containerId, System.Guid modelSetId, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<ScreenshotToken> AddScreenShotAsync(System.Guid containerId, System.Guid modelSetId, System.IO.Stream body = default, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<FileResponse> GetScreenShotAsync(System.Guid containerId, System.Guid modelSetId, System.Guid screenShotId, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<ClashTestResource> GetClashesForObjectsAsync(System.Guid containerId, System.Guid testId, bool? useHeaders = default, ObjectsFilter body = default, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        public System.Threading.Tasks.Task<string> GetHealthAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>Sends the request, throws on a non-2xx status and reads the JSON answer.</summary>
        private async System.Threading.Tasks.Task<T> SendAsync<T>(System.Net.Http.HttpMethod method, string url, object body, System.Threading.CancellationToken cancellationToken)
        {
            // The relative path is resolved against HttpClient.BaseAddress by standard Uri rules.
            // The request message is disposed when the call ends.
            using (var request = new System.Net.Http.HttpRequestMessage(method, url))
            {
                // The Accept header is set on each request, so the shared HttpClient's default
                // headers are left unchanged.
                request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                // Only methods that pass a body get content. GET calls pass null and so carry no
                // payload.
                if (body != null)
                {
                    // Uses the same settings as deserialization, so enum properties inside a body
                    // go out as strings.
                    request.Content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body, _settings), System.Text.Encoding.UTF8, "application/json");
                }
                // ConfigureAwait(false) lets the code continue without the caller's
                // synchronization context. The response is disposed once its text has been read.
                using (var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    // The body is read before the status check so that an error response's text
                    // can go into the exception message.
                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        // The message has the form "GET <absolute uri> returned 404 NotFound:
                        // <body>". RequestUri is already absolute here because HttpClient combines
                        // it with the base address when sending.
                        throw new System.Net.Http.HttpRequestException($"{request.Method} {request.RequestUri} returned {(int)response.StatusCode} {response.StatusCode}: {text}");
                    }
                    // Properties marked Required.Always in the target types make Newtonsoft throw
                    // JsonSerializationException when the response omits them.
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(text, _settings);
                }
            }
        }

        private static string Query(params (string Name, object Value)[] parameters)
        {
            // Collects escaped "name=value" fragments in argument order.
            var parts = new System.Collections.Generic.List<string>();
            foreach (var parameter in parameters)
            {
                // A string is IEnumerable of char, so it is excluded and stays one value. Any
                // other sequence expands into repeated names, so [A, B] gives "status=A&status=B".
                // A single value, null included, is wrapped in a one-element array.
                var values = parameter.Value is System.Collections.IEnumerable list && !(parameter.Value is string) ? list : new[] { parameter.Value };
                // None of the calls in this class passes a sequence, so here the loop runs once
                // per parameter.
                foreach (var value in values)
                {
                    // A nullable argument with no value boxes to null and is skipped, which is how
                    // optional parameters drop out.
                    if (value != null)
                    {
                        // EscapeDataString percent-encodes reserved characters. For example, the
                        // token "a/b+c" becomes "a%2Fb%2Bc", so it cannot break the query.
                        parts.Add(parameter.Name + "=" + System.Uri.EscapeDataString(ConvertToString(value)));
                    }
                }
            }
            // When nothing is set the result is an empty string, so callers can always append the
            // result to the path.
            return parts.Count == 0 ? "" : "?" + string.Join("&", parts);
        }

        /// <summary>Enum values go as their EnumMember strings, booleans in lower case.</summary>
        private static string ConvertToString(object value)
        {
            // A nullable enum with a value boxes to the plain enum, so it takes this branch.
            if (value is System.Enum)
            {
                // For a defined value, ToString gives the member name. For undefined numbers or
                // flag combinations it gives "5" or "A, B", GetField returns null, and the code
                // falls back to ToString.
                var field = value.GetType().GetField(value.ToString());
                var member = field == null ? null : (System.Runtime.Serialization.EnumMemberAttribute)System.Attribute.GetCustomAttribute(field, typeof(System.Runtime.Serialization.EnumMemberAttribute));
                // An EnumMember attribute without a Value also falls back to the member name.
                return member?.Value ?? value.ToString();
            }
            if (value is bool boolValue)
            {
                // Needed because bool.ToString gives "True" and "False".
                return boolValue ? "true" : "false";
            }
            // The invariant culture keeps numbers independent of the thread culture. For example,
            // 1.5 stays "1.5" rather than "1,5", and pageLimit 50 is "50".
            return System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
