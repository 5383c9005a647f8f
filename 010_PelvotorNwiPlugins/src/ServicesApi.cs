/*
 * AdminService reads account, project and derivative-service endpoint JSON through one Get helper.
 * That helper sends an authorized GET to the Apigee host and wraps either the parsed body or the
 * exception in an ApiResponse. From these it derives an account's region, a region's
 * derivative-service config and a project's comma-joined ACM scopes, each held in a
 * ConcurrentDictionary: regions and configs with no expiry, scopes for one hour. Failures become
 * the "US" region, a hard-coded config or null scopes, and none of these fallbacks is cached, so
 * the next call tries the service again. The synchronous methods block on the async ones via the
 * thread pool.
 */
using Pelvotor.Nwi.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mime;
using System.Threading.Tasks;

namespace Pelvotor.Nwi.Plugins
{
	/// <summary>
	/// Cached scopes string, already comma-joined, with the UTC time it stops being served.
	/// </summary>
	public class AcmScopesItem
	{
		public string Scopes { get; set; }
		public DateTime Expiry { get; set; }
	}

	public static class AdminService
	{
		/// <summary>
		/// Used for an empty account id, a failed or region-less account lookup, and the header of
		/// the default fallback config.
		/// </summary>
		private const string FALLBACK_REGION = "US";

		/// <summary>
		/// Keyed by account id; nothing in this class removes entries.
		/// </summary>
		private static ConcurrentDictionary<Guid, string> _regionCache
			= new ConcurrentDictionary<Guid, string>();

		/// <summary>
		/// Keyed by region, not by urn, so the first urn fetched for a region decides the config
		/// every later urn of that region gets.
		/// </summary>
		private static ConcurrentDictionary<string, DerivativeServiceConfig> _derivativeServiceCache
			= new ConcurrentDictionary<string, DerivativeServiceConfig>();

		/// <summary>
		/// Keyed by project only, so the account id never forms part of the key.
		/// </summary>
		private static ConcurrentDictionary<Guid, AcmScopesItem> _scopesCache
			= new ConcurrentDictionary<Guid, AcmScopesItem>();


		/// <summary>
		/// These three wrappers block the caller until the matching async method finishes.
		/// </summary>
		public static string GetRegion(Guid accountId)
		{
			return Task.Run(async () =>
			{
				return await GetRegionAsync(accountId).ConfigureAwait(false);
			}).Result;
		}

		public static DerivativeServiceConfig GetDerivativeServiceConfig(string region, string urn)
		{
			return Task.Run(async () =>
			{
				return await GetDerivativeServiceConfigAsync(region, urn).ConfigureAwait(false);
			}).Result;
		}

		public static string GetAcmScopes(Guid accountId, Guid projectId)
		{
			return Task.Run(async () =>
			{
				return await GetAcmScopesAsync(accountId, projectId).ConfigureAwait(false);
			}).Result;
		}

		public static async Task<string> GetRegionAsync(Guid accountId)
		{
			// Guid.Empty short-circuits to the fallback without a network call or cache entry.
			if (accountId == Guid.Empty)
			{
				return FALLBACK_REGION;
			}

			if (_regionCache.TryGetValue(accountId, out string region))
			{
				return region;
			}

			var response = await GetAccount(accountId).ConfigureAwait(false);
			if (response.Status != ResponseStatus.Success)
			{
				Utils.AssertAndLog($"Failed to get account {accountId}:\n{response.Exception.Message}");
				return FALLBACK_REGION;
			}

			region = GetRegion(response.Data);
			if (region == null)
			{
				Utils.AssertAndLog("Region was null.");
				return FALLBACK_REGION;
			}

			// Store region
			try
			{
				// The indexer overwrites, so concurrent fetches for one account simply store the
				// last region.
				_regionCache[accountId] = region;
			}
			catch (Exception ex)
			{
				Utils.AssertAndLog($"Failed to add region to cache: {ex}");
			}

			return region;
		}

		public static async Task<DerivativeServiceConfig> GetDerivativeServiceConfigAsync(string region, string urn)
		{
			// A blank region skips both the cache read here and the cache write below, so every
			// such call fetches again.
			if (!string.IsNullOrWhiteSpace(region)
				&& _derivativeServiceCache.TryGetValue(region, out DerivativeServiceConfig config))
			{
				return config;
			}

			var response = await GetDerivativeServiceEndpoints(urn).ConfigureAwait(false);
			if (response.Status != ResponseStatus.Success)
			{
				Utils.AssertAndLog($"Failed to get derivative service endpoints for urn {urn}:\n{response.Exception.Message}");
				return GetFallbackDerivativeServiceConfig(region);
			}

			config = GetDerivativeServiceConfig(response.Data);
			// All five fields are required; a single missing one discards the fetched config in
			// favour of the fallback.
			if (config.CdnHost == null
				|| config.CdnDerivativesPath == null
				|| config.ApigeeHost == null
				|| config.ApigeeBasePath == null
				|| config.ApigeeHeaders == null)
			{
				Utils.AssertAndLog("Derivative service config is incomplete.");
				return GetFallbackDerivativeServiceConfig(region);
			}

			if (!string.IsNullOrWhiteSpace(region))
			{
				try
				{
					_derivativeServiceCache[region] = config;
				}
				catch (Exception ex)
				{
					Utils.AssertAndLog($"Failed to add derivative service config to cache: {ex}");
				}
			}

			return config;
		}

		public static async Task<string> GetAcmScopesAsync(Guid accountId, Guid projectId)
		{
			try
			{
				// An expired entry is removed before the fetch, so a failed fetch leaves no stale
				// scopes behind.
				if (_scopesCache.TryGetValue(projectId, out AcmScopesItem item))
				{
					if (item.Expiry > DateTime.UtcNow)
					{
						return item.Scopes;
					}
					else
					{
						_scopesCache.TryRemove(projectId, out _);
					}
				}
			}
			catch (Exception ex)
			{
				Utils.AssertAndLog($"Failed to get ACM scopes from cache: {ex}");
			}

			var response = await GetProject(accountId, projectId).ConfigureAwait(false);
			if (response.Status != ResponseStatus.Success)
			{
				Utils.AssertAndLog($"Failed to get project {projectId}:\n{response.Exception.Message}");
				// Returns null without caching, so the project is fetched again on the next call.
				return null;
			}

			var acmScopesArr = GetAcmScopes(response.Data);
			if (acmScopesArr == null)
			{
				Utils.AssertAndLog("ACM scopes were null.");
				return null;
			}

			// For scopes ["a","b"] this yields "a,b"; an empty array yields an empty string, which
			// is cached like any other value.
			var acmScopes = string.Join(",", acmScopesArr);
			try
			{
				// TryAdd keeps the entry if a concurrent call cached first; the fetched scopes
				// are still returned.
				_scopesCache.TryAdd(projectId, new AcmScopesItem
				{
					Scopes = acmScopes,
					Expiry = DateTime.UtcNow + TimeSpan.FromHours(1),
				});
			}
			catch (Exception ex)
			{
				Utils.AssertAndLog($"Failed to add ACM scopes to cache: {ex}");
			}

			return acmScopes;
		}

		public static void ClearScopesCache()
		{
			_scopesCache.Clear();
		}


		/// <summary>
		/// Returns null when the account is null or has no data.attributes.region value.
		/// </summary>
		private static string GetRegion(JObject account)
		{
			return account?.SelectToken("data.attributes.region")?.ToString();
		}

		private static DerivativeServiceConfig GetDerivativeServiceConfig(JObject endpoints)
		{
			var derivativeServiceConfig = new DerivativeServiceConfig();

			derivativeServiceConfig.CdnHost = endpoints?.SelectToken("cdn.endpoint")?.ToString();

			derivativeServiceConfig.CdnDerivativesPath = endpoints?.SelectToken("cdn.dsAPIs.derivative")?.ToString();

			derivativeServiceConfig.ApigeeHost = endpoints?.SelectToken("apigee.endpoint")?.ToString();

			derivativeServiceConfig.ApigeeBasePath = endpoints?.SelectToken("apigee.dsAPIs.base")?.ToString();

			derivativeServiceConfig.ApigeeHeaders = endpoints?.SelectToken("apigee.headers")?.ToObject<Dictionary<string, string>>();

			return derivativeServiceConfig;
		}

		/// <summary>
		/// Picks a config by region. "EMEA" gets the eu derivatives path and an EMEA header, and
		/// "APAC" and "AUS" share the aus CDN host with an AUS header. Any other value, null
		/// included, gets the default with a US header. In every case Host.Staging selects the -stg
		/// CDN host.
		/// </summary>
		private static DerivativeServiceConfig GetFallbackDerivativeServiceConfig(string region)
		{
			var host = TokenSource.GetCommonServicesHost();
			switch (region)
			{
				case "EMEA":
					return new DerivativeServiceConfig
					{
						CdnHost = host == Host.Staging
							? "https://cdn-stg.derivative.autodesk.com"
							: "https://cdn.derivative.autodesk.com",
						CdnDerivativesPath = "/derivativeservice/v2/regions/eu/derivatives/:derivativeurn",
						ApigeeHost = Common.Utils.GetApigeeHost(host),
						ApigeeBasePath = "/derivativeservice/v2",
						ApigeeHeaders = new Dictionary<string, string>
						{
							{ "region", "EMEA" },
						},
					};

				case "APAC":
				case "AUS":
					return new DerivativeServiceConfig
					{
						CdnHost = host == Host.Staging
							? "https://cdn-stg.derivative.aus.autodesk.com"
							: "https://cdn.derivative.aus.autodesk.com",
						CdnDerivativesPath = "/derivativeservice/v2/derivatives/:derivativeurn",
						ApigeeHost = Common.Utils.GetApigeeHost(host),
						ApigeeBasePath = "/derivativeservice/v2",
						ApigeeHeaders = new Dictionary<string, string>
						{
							{ "region", "AUS" },
						},
					};

				default:
					return new DerivativeServiceConfig
					{
						CdnHost = host == Host.Staging
							? "https://cdn-stg.derivative.autodesk.com"
							: "https://cdn.derivative.autodesk.com",
						CdnDerivativesPath = "/derivativeservice/v2/derivatives/:derivativeurn",
						ApigeeHost = Common.Utils.GetApigeeHost(host),
						ApigeeBasePath = "/derivativeservice/v2",
						ApigeeHeaders = new Dictionary<string, string>
						{
							{ "region", FALLBACK_REGION },
						},
					};
			}
		}

		/// <summary>
		/// Returns null when data.attributes.scopes is absent or not an array; otherwise it returns
		/// a lazy sequence of each element's text, enumerated by string.Join.
		/// </summary>
		private static IEnumerable<string> GetAcmScopes(JObject project)
		{
			if (!(project.SelectToken("data.attributes.scopes") is JArray arr))
			{
				return null;
			}
			return arr.Select(x => x.ToString());
		}

		private static Task<ApiResponse<JObject>> GetAccount(Guid accountId)
		{
			// Account and project ids are placed in the path with a "b." prefix.
			return Get($@"project/v1/hubs/b.{accountId}");
		}

		private static Task<ApiResponse<JObject>> GetProject(Guid accountId, Guid projectId)
		{
			return Get($@"project/v1/hubs/b.{accountId}/projects/b.{projectId}");
		}

		/// <summary>
		/// The urn is made URL-safe before being used as a path segment.
		/// </summary>
		private static Task<ApiResponse<JObject>> GetDerivativeServiceEndpoints(string urn)
		{
			var b64 = SafeBase64.SafeUrlEncode_RFC6920(urn, null);
			return Get($@"derivativeservice/v2/endpoints/{b64}");
		}

		/// <summary>
		/// Never throws: a non-success status, a network error or unparsable JSON is returned
		/// inside the ApiResponse. Callers check Status and read Exception.Message.
		/// </summary>
		private static async Task<ApiResponse<JObject>> Get(string path)
		{
			try
			{
				var csHost = TokenSource.GetCommonServicesHost();
				var apigeeHost = Common.Utils.GetApigeeHost(csHost);
				var url = $"{apigeeHost}/{path}";
				var request = new HttpRequestMessage(HttpMethod.Get, url);
				request.Headers.Add("authorization", $"Bearer {TokenSource.GetToken()}");
				var response = await Common.Utils.HttpClient.SendAsync(request).ConfigureAwait(false);

				response.EnsureSuccessStatusCode();
				var contentJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				return new ApiResponse<JObject>(JObject.Parse(contentJson));
			}
			catch (Exception ex)
			{
				return new ApiResponse<JObject>(ex);
			}
		}
	}
}
