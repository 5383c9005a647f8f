/*
 * Reads and writes aggregates in the aggregate service, each of which links a model set to
 * versioned lists of models. Reads first look up the model set id in the aggregate's view
 * extension and treat deleted or unlinked aggregates as missing. They then fetch a given or the
 * latest version and flatten its view parts into model identifiers. Creation writes that same
 * extension so later reads find the model set, and version creation writes the server-assigned
 * version back onto the passed object. Each internal method calls SetToken before any request and
 * returns failures inside ApiResponse rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Autodesk.Extensions.Collections;
using Autodesk.Extensions.Http.ForgeRetry;
using Autodesk.Nucleus.Aggregate.Client.V1;
using Microsoft.Extensions.DependencyInjection;
using Pelvotor.Nwi.Common;
using AggregateVersion = Pelvotor.Nwi.Common.AggregateVersion;

namespace Pelvotor.Nwi.Worker;
internal class AggregateClient : Client<IAggregateClientV1>
{
    /// <summary>
    /// Returns Guid.Empty when the aggregate is deleted or has no matching extension, and callers
    /// read that value as "does not exist".
    /// </summary>
    private async Task<Guid> GetAggregateModelSetId(Guid projectId, string folderUrn, Guid aggregateId)
    {
        var aggregateResponse = await _client.GetAggregateAsync(projectId, folderUrn, aggregateId);
        if(aggregateResponse.IsDeleted)
        {
            return Guid.Empty;
        }
        Guid modelSetId = Guid.Empty;
        // The loop does not stop at the first match, so if several extensions match, the last
        // one's modelSetId wins.
        foreach(var extension in aggregateResponse.Extensions)
        {
            // A prefix match accepts any view-1 revision, such as the "view-1.0.0" type written by
            // CreateAggregateImpl. A value that is not a GUID string makes Guid.Parse throw, and
            // the caller's general catch reports it.
            if (extension.TypeId.StartsWith("construction.modelCoordination:view-1") &&
                extension.Extension.AdditionalProperties.TryGetValue("modelSetId", out var value))
            {
                modelSetId = Guid.Parse((string)value);
            }
        }
        return modelSetId;
    }

    /// <summary>
    /// Flattens the three-level include structure into one identifier per viewable name. For
    /// example, one include entry with two view parts holding 2 and 1 names gives 3 identifiers,
    /// two sharing the first part's urn.
    /// </summary>
    private List<ModelIdentifier> GetAggregateModelIds(Autodesk.Nucleus.Aggregate.Client.V1.AggregateVersion aggVersion)
    {
        List<ModelIdentifier> modelIdentifiers = new();
        foreach(var item in aggVersion.Include)
        {
            foreach(var viewPart in item.ViewParts)
            {
                foreach(var viewableName in viewPart.ViewParts)
                {
                    var modelId = new ModelIdentifier
                                      {
                                          LineageUrn = viewPart.Urn,
                                          ViewableName =
                                              viewableName
                                      };
                    modelIdentifiers.Add(modelId);
                }
            }
        }
        return modelIdentifiers;
    }

    /// <summary>
    /// Checks the aggregate's model set before fetching the version, so a deleted aggregate, or one
    /// without a model set, reports DoesNotExist without requesting the version; so does an unknown
    /// aggregate (404).
    /// </summary>
    internal async Task<ApiResponse<AggregateVersion>> GetAggregateVersionImpl(string token, Host ssoHost, Guid projectId, string folderUrn, Guid aggregateId, int version)
    {
        try
        {
            SetToken(token, ssoHost);
            var modelSetId = await GetAggregateModelSetId(projectId, folderUrn, aggregateId);
            if (modelSetId == Guid.Empty)
            {
                return new ApiResponse<AggregateVersion>(ResponseStatus.DoesNotExist);
            }
            // Fetched only after the model set check passes. A 404 here, such as for a version
            // number the aggregate lacks, also lands in the DoesNotExist catch below.
            var versionResponse = await _client.GetAggregateVersionAsync(projectId, folderUrn, aggregateId, version);

            var aggVer = new AggregateVersion
                             {
                                 AggregateId = aggregateId, 
                                 Version = versionResponse.Version, 
                                 ModelSetId = modelSetId,
                                 ModelIds = GetAggregateModelIds(versionResponse)
                             };
           return new ApiResponse<AggregateVersion>(aggVer);
        }
        catch (AggregateClientV1Exception e) when (e.StatusCode == 404)
        {
            return new ApiResponse<AggregateVersion>(ResponseStatus.DoesNotExist);
        }
        catch (Exception ex)
        {
            // Any other failure, including a malformed modelSetId, is wrapped with its full text
            // and returned instead of rethrown.
            return new ApiResponse<AggregateVersion>(new InvalidOperationException($"Exception in GetLatestAggregateVersionImpl >>\n{ex}"));
        }
    }
    /// <summary>
    /// Follows the same steps as GetAggregateVersionImpl but asks for the latest version, so the
    /// returned Version comes from the service rather than the caller.
    /// </summary>
    internal async Task<ApiResponse<AggregateVersion>> GetLatestAggregateVersionImpl(string token, Host ssoHost, Guid projectId, string folderUrn, Guid aggregateId)
    {
        try
        {
            SetToken(token, ssoHost);
            var modelSetId = await GetAggregateModelSetId(projectId, folderUrn, aggregateId);
            if (modelSetId == Guid.Empty)
            {
                return new ApiResponse<AggregateVersion>(ResponseStatus.DoesNotExist);
            }
            var versionResponse = await _client.GetLatestAggregateVersionAsync(projectId, folderUrn, aggregateId);
            
            var aggVer = new AggregateVersion
                             {
                                 AggregateId = aggregateId, 
                                 Version = versionResponse.Version, 
                                 ModelSetId = modelSetId,
                                 ModelIds = GetAggregateModelIds(versionResponse)
                             };
           return new ApiResponse<AggregateVersion>(aggVer);
        }
        catch (AggregateClientV1Exception e) when (e.StatusCode == 404)
        {
            return new ApiResponse<AggregateVersion>(ResponseStatus.DoesNotExist);
        }
        catch (Exception ex)
        {
            return new ApiResponse<AggregateVersion>(new InvalidOperationException($"Exception in GetLatestAggregateVersionImpl >>\n{ex}"));
        }
    }

    /// <summary>
    /// Returns the new aggregate's id. The stored extension is what later lets the Get methods find
    /// modelSetId, so its type id and property name must stay in step with GetAggregateModelSetId.
    /// </summary>
    internal async Task<ApiResponse<Guid>> CreateAggregateImpl(string token, Host ssoHost, Guid projectId, string folderUrn, Guid modelSetId, string name, string description, bool is_private)
    {
        try
        {
            SetToken(token, ssoHost);
            var newAggregate = new NewAggregate
                                   {
                                       Name = name, 
                                       Description = NullIfEmpty(description), 
                                       IsPrivate = is_private, 
                                       Extensions = new AggregateExtensions()
                                   };
            // ReSharper disable once StringLiteralTypo
            var extension = new AggregateExtension { TypeId = "construction.modelCoordination:view-1.0.0", Extension = new AggregateExtensionTypeValue() };
   
            // Stored as a string because the reader casts the value to string before Guid.Parse.
            extension.Extension.AdditionalProperties.Add("modelSetId", modelSetId.ToString());
            newAggregate.Extensions.Add(extension);
            
            var retVal = await _client.CreateAggregateAsync(projectId, folderUrn, newAggregate);
            return new ApiResponse<Guid>(retVal.Id);
        }
        catch (AggregateClientV1Exception<ResourceError> e)
        {
            var error = e.Result;
            // ResourceError may be absent, so Title and Detail are read null-safely and the
            // message alone still comes through.
            return new ApiResponse<Guid>(new InvalidOperationException($"Exception in CreateAggregateImpl >>\n{e.Message}\n{error?.Title}\n{error?.Detail}"));
        }
        catch (Exception ex)
        {
            return new ApiResponse<Guid>(new InvalidOperationException($"Exception in CreateAggregateImpl >>\n{ex}"));
        }
    }

    /// <summary>
    /// On success the caller's data gets the new version number as a side effect, and the method
    /// returns true.
    /// </summary>
    internal async Task<ApiResponse<bool>> CreateAggregateVersionImpl(string token, Host ssoHost, Guid projectId, string folderUrn, Guid aggregateId, AggregateVersion data)
    {
        try
        {
            SetToken(token, ssoHost);
            var newAggVersion = new NewAggregateVersion
                                    {
                                        Include = new List<LineageSetFilter>()
                                    };
            // Model ids go into filters of at most 1000 each; for example, 2500 ids give three
            // filters holding 1000, 1000 and 500. With no ids the Include list stays empty and the
            // request is still sent.
            var chunks = data.ModelIds.Chunk(1000);
            foreach (var chunk in chunks)
            {
                var filter = new LineageSetFilter { ViewParts = new LineageViewPartSet() };
                foreach (var item in chunk)
                {
                    // Each identifier becomes its own view part with a single name.
                    // GetAggregateModelIds reads that shape back one identifier per name.
                    var viewPart = new LineageViewPart
                                  {
                                      Urn = item.LineageUrn,
                                      ViewParts = new List<string> { item.ViewableName }
                                  };
                    filter.ViewParts.Add(viewPart);
                }
                newAggVersion.Include.Add(filter);
            }
            var result = await _client.CreateAggregateVersionAsync(projectId, folderUrn, aggregateId, newAggVersion);
            // Written back onto the passed object so the caller holds the version the service
            // assigned.
            data.Version = result.Version;
            return new ApiResponse<bool>(true);
        }
        catch (AggregateClientV1Exception<ResourceError> e)
        {
            var error = e.Result;
            return new ApiResponse<bool>(new InvalidOperationException($"Exception in CreateAggregateVersionImpl >>\n{e.Message}\n{error?.Title}\n{error?.Detail}"));
        }
        catch (Exception ex)
        {
            return new ApiResponse<bool>(new InvalidOperationException($"Exception in CreateAggregateVersionImpl >>\n{ex}"));
        }
    }

    /// <summary>
    /// Whitespace-only descriptions are also sent as null, not only empty strings.
    /// </summary>
    private static string NullIfEmpty(string s) => string.IsNullOrWhiteSpace(s) ? null : s;

    protected override void BuildClient(Host ssoHost)
    {
        // The base address joins the host for the sign-in host with the service path. The path's
        // trailing slash keeps "aggregate/" as part of the base when relative request paths are
        // resolved against it.
        var apigeeHost = Utils.GetApigeeHost(ssoHost);
        var services = new ServiceCollection();
        services
            .AddHttpClient<IAggregateClientV1, AggregateClientV1>(options =>
                                                                      options.BaseAddress =
                                                                          new Uri($"{apigeeHost}/{NUCLEUS_AGGREGATE_PATH}"))
            .AddHttpMessageHandler(() => _token)
            .AddForgeRetryHandler();
        // Registers the services the retry handler added above depends on. A new service
        // collection is built on every rebuild, so the client from any earlier host is replaced,
        // not reused.
        services.AddForgeRetryHandlerServices();
        var serviceProvider = services.BuildServiceProvider();
        _client = serviceProvider.GetRequiredService<IAggregateClientV1>();
    }
    private static readonly string NUCLEUS_AGGREGATE_PATH = "construction/aggregate/";

}
