/*
 * Caches one ACM session id per project for an hour. On a miss, it gets the project's ACM scopes
 * from AdminService and posts them to the acmsessions endpoint on the Apigee host. GetAcmSessionId
 * gives synchronous callers the same result by running the async path on the thread pool and
 * blocking on it. Any failure along the way is passed to Utils.AssertAndLog and returned as null
 * instead of thrown.
 */
using Pelvotor.Nwi.Common;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Pelvotor.Nwi.Plugins
{

	/// <summary>
	/// Cache entry pairing a session id with the UTC time after which it is no longer served.
	/// </summary>
	public class AcmSessionItem
	{
		public string SessionId { get; set; }
		public DateTime Expiry { get; set; }
	}

	public static class AcmSession
	{
		/// <summary>
		/// Keyed by project only, so the account id passed with a project never forms part of the
		/// key. Every read and write takes its lock, as callers run on thread-pool threads.
		/// </summary>
		private static Dictionary<Guid, AcmSessionItem> _cache
			= new Dictionary<Guid, AcmSessionItem>();

		/// <summary>
		/// Blocks the calling thread until the async lookup finishes; because the async method
		/// catches everything, this returns null rather than throwing.
		/// </summary>
		public static string GetAcmSessionId(Guid accountId, Guid projectId)
		{
			return Task.Run(async () =>
			{
				return await GetAcmSessionIdAsync(accountId, projectId).ConfigureAwait(false);
			}).Result;
		}

		public static async Task<string> GetAcmSessionIdAsync(Guid accountId, Guid projectId)
		{
			try
			{
				lock (_cache)
				{
					if (_cache.TryGetValue(projectId, out AcmSessionItem acmSessionItem))
					{
						if (acmSessionItem.Expiry > DateTime.UtcNow)
						{
							return acmSessionItem.SessionId;
						}
						else
						{
							// Dropping the stale entry here keeps the later Add from hitting an
							// existing key.
							_cache.Remove(projectId);
						}
					}
				}

				// The lock is released before these network calls, so two callers missing at once
				// both fetch. The second Add then throws on the duplicate key, and the inner catch
				// logs it while still returning that caller's id.
				var acmScopes = await AdminService.GetAcmScopesAsync(accountId, projectId).ConfigureAwait(false);
				var sessionId = await GetSessionId(acmScopes).ConfigureAwait(false);
				try
				{
					lock (_cache)
					{
						// Entries live one hour from insertion, measured in UTC like the expiry
						// check above.
						_cache.Add(projectId, new AcmSessionItem
						{
							SessionId = sessionId,
							Expiry = DateTime.UtcNow + TimeSpan.FromHours(1),
						});
					}
				}
				catch (Exception ex)
				{
					Utils.AssertAndLog($"Failed to add ACM session ID to cache: {ex}");
				}

				return sessionId;
			}
			catch (Exception ex)
			{
				Utils.AssertAndLog($"Failed to get ACM session ID: {ex}");
				return null;
			}
		}

		public static void ClearCache()
		{
			lock (_cache)
			{
				_cache.Clear();
			}
		}

		/// <summary>
		/// Sends {"x-ads-acm-scopes": scopes} with a bearer token, turning null scopes into an
		/// empty string. It returns the response's acmsession field as text, so a non-success
		/// status or a missing field ends in an exception that the caller turns into null.
		/// </summary>
		private static async Task<string> GetSessionId(string scopes)
		{
			var csHost = TokenSource.GetCommonServicesHost();
			var apigeeHost = Common.Utils.GetApigeeHost(csHost);
			var url = $"{apigeeHost}/oss-ext/v2/acmsessions";
			var request = new HttpRequestMessage(HttpMethod.Post, url)
			{
				Content = new StringContent(
					new Newtonsoft.Json.Linq.JObject { { "x-ads-acm-scopes", scopes ?? string.Empty } }
						.ToString(Newtonsoft.Json.Formatting.None),
					Encoding.UTF8,
					"application/json"),
			};
			request.Headers.Add("authorization", $"Bearer {TokenSource.GetToken()}");
			var response = await Common.Utils.HttpClient.SendAsync(request).ConfigureAwait(false);

			response.EnsureSuccessStatusCode();
			var contentJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			var content = Newtonsoft.Json.Linq.JObject.Parse(contentJson);
			return content.SelectToken("acmsession").ToString();
		}
	}

}
