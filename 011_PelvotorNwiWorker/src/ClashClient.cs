/*
 * Reads clash results from the clash service. It lists the successful clash tests of a model set,
 * gathers the ids of clash groups assigned in a test across all result pages, and fetches full
 * details for chosen group ids. The outputs line up as inputs: a test summary's Id serves as
 * clashTestId, and group ids can be passed as the ids for details. Each method calls SetToken so
 * the shared client exists for the host and carries the caller's token, then maps service results
 * into common types. Failures are rethrown as InvalidOperationException carrying the original
 * exception's text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Autodesk.Extensions.Http.ForgeRetry;
using Autodesk.Nucleus.Clash.Client.V3;

using Microsoft.Extensions.DependencyInjection;

using Pelvotor.Nwi.Common;
using ClashTestSummary = Pelvotor.Nwi.Common.ClashTestSummary;

namespace Pelvotor.Nwi.Worker;
internal class ClashClient : Client<IClashClientV3>
{
    /// <summary>
    /// The trailing slash keeps the final segment in the base address when request paths are
    /// resolved against it.
    /// </summary>
    private static readonly string NUCLEUS_CLASH_PATH = "bim360/clash/";

    /// <summary>
    /// Asks only for tests with Success status, in a single request with a null continuation token,
    /// and copies each returned test's id, completion time and model set id and version.
    /// </summary>
    internal async Task<IList<ClashTestSummary>> GetSuccessfulClashTestsAsyncImpl(string token, Host host, Guid containerId, Guid modelSetId)
    {
        try
        {
            SetToken(token, host);
            var continuationToken = null as string;
            var response = await _client.GetModelSetClashTestsAsync(containerId, modelSetId, ClashTestStatus.Success,
                                                                    null, continuationToken).ConfigureAwait(false);
            return response
                .Tests
                .Select(t => new ClashTestSummary
                                 {
                                     Id = t.Id, 
                                     CompletedOn = t.CompletedOn, 
                                     ModelSetId = t.ModelSetId, 
                                     ModelSetVersion = t.ModelSetVersion
                                 })
                .ToList();
        }
        catch (Exception e)
        {
            // Unlike the aggregate client, errors here are thrown, so callers must catch them.
            throw new InvalidOperationException($"Exception in GetSuccessfulClashTestsAsyncImpl >> {e}");
        }
    }

    /// <summary>
    /// Keeps requesting pages until the service returns a null continuation token. For example,
    /// pages of 100, 100 and 40 groups, the last with no token, give 240 summaries holding only the
    /// group ids.
    /// </summary>
    internal async Task<IList<ClashGroupSummary>> GetAssignedClashGroupsAsyncImpl(string token, Host host, Guid containerId, Guid clashTestId)
    {
        try
        {
            SetToken(token, host);
            var groups = new List<ClashGroupClashIntersection>();
            var continuationToken = null as string;
            do
            {
                var response = await _client.GetClashTestAssignedClashGroupIntersectionAsync(containerId, clashTestId, null, continuationToken)
                    .ConfigureAwait(false);
                groups.AddRange(response.Groups);
                // Taken from the current response so the next request continues where this page
                // ended, and a null token ends the loop.
                continuationToken = response.Page.ContinuationToken;
            } while (continuationToken != null);

            return groups
                .Select(cg => new ClashGroupSummary
                                  {
                                      Id=cg.Id, 
                                  })
                .ToList();
        }
        catch (Exception e)
        {
            throw new InvalidOperationException($"Exception in GetAllAssignedClashGroupsAsyncImpl >> {e}");
        }
    }

    /// <summary>
    /// Fetches the given group ids in one batch request and passes the issues flag through
    /// unchanged.
    /// </summary>
    internal async Task<IList<ClashGroupDetails>> GetAssignedClashGroupDetailsAsyncImpl(string token, Host host, Guid containerId, Guid clashTestId, bool issues, IEnumerable<Guid> ids)
    {
        try
        {
            SetToken(token, host);
            var batch = await _client.GetAssignedClashGroupBatchAsync(containerId, clashTestId, issues, ids)
                                     .ConfigureAwait(false);

            // Each group keeps its issue id, its documents' id, urn and viewable name, and its
            // clash instances' left and right ids copied into the named fields.
            return batch
                .Select(cg => new ClashGroupDetails
                                  {
                                      Id = cg.Id, 
                                      IssueId = cg.IssueId,
                                      Documents = cg
                                          .ClashData
                                          .Documents
                                          .Select(cd => new ClashDocument
                                                            { 
                                                                Id = cd.Id, 
                                                                Urn = cd.Urn,
                                                                ViewableName = cd.ViewableName})
                                          .ToList(),
                                      Instances = cg
                                          .ClashData
                                          .ClashInstances
                                          .Select(ci => new ClashInstance
                                                            {
                                                                LeftDocumentId = ci.Ldid,
                                                                LeftSvfObjectId = ci.Lvid,
                                                                RightDocumentId = ci.Rdid,
                                                                RightSvfObjectId = ci.Rvid
                                                            })
                                          .ToList()
                                  })
                .ToList();
        }
        catch (Exception e)
        {
            throw new InvalidOperationException($"Exception in GetAssignedClashGroupDetailsAsyncImpl >> {e}");
        }
    }
    protected override void BuildClient(Host ssoHost)
    {
        // Builds the client the same way as the aggregate client, with only the service path
        // differing.
        var apigeeHost = Utils.GetApigeeHost(ssoHost);
        var services = new ServiceCollection();
        services
            .AddHttpClient<IClashClientV3, ClashClientV3>(options =>
                                                              options.BaseAddress =
                                                                  new Uri($"{apigeeHost}/{NUCLEUS_CLASH_PATH}"))
            .AddHttpMessageHandler(() => _token)
            .AddForgeRetryHandler();
        // A new service collection on each rebuild means a host change replaces the typed client
        // rather than changing its address.
        services.AddForgeRetryHandlerServices();
        var serviceProvider = services.BuildServiceProvider();
        _client = serviceProvider.GetRequiredService<IClashClientV3>();
    }
}
