/*
 * Supplies project members as assignees to the host's assignee interface, through a lazily created
 * singleton that registers itself with the host on first access. Results are cached per project
 * and extended page by page on later calls until no more remain. Searches always run a fresh query
 * that is not cached. Changing the project disposes the cache. The response classes describe a
 * paged member list and convert each member into the host's assignee form.
 */
using Autodesk.Pelvotor.Gui.Interface;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Pelvotor.Nwi.Plugins
{
    public sealed class AssigneeProvider : IAssigneeProvider
    {
        private static readonly Lazy<AssigneeProvider> lazy =
            new Lazy<AssigneeProvider>(() => new AssigneeProvider());

        public static AssigneeProvider Instance { get { return lazy.Value; } }

        /// <summary>
        /// Because registration happens in the constructor, the host has this provider only after
        /// Instance is first read.
        /// </summary>
        private AssigneeProvider()
        {
            Autodesk.Pelvotor.Gui.Interface.AssigneeProvider.Provider = this;
        }

        private string m_project_id;
        /// <summary>
        /// Setting a different project disposes and drops the cached results, while setting the
        /// same value keeps them.
        /// </summary>
        public string ProjectId { set
            {
                if (m_project_id != value)
                {
                    m_project_id = value;
                    if (m_current_result != null)
                    {
                        m_current_result.Dispose();
                    }
                    m_current_result = null;
                }
            } }

        private ProjectUsers m_current_result = null;
        /// <summary>
        /// Returns the cache when it is complete. With force or no cache, it starts a new query. If
        /// a fetch is still pending, it returns the partial results. Otherwise it fetches the next
        /// page into the cache.
        /// </summary>
        async Task<AssigneeProviderResult> IAssigneeProvider.GetAssignees(bool force)
        {
            if (!force && m_current_result != null && !m_current_result.Result.HasMoreResults)
            {
                return m_current_result.Result;
            }
            if (force || m_current_result == null)
            {
                if (m_current_result != null)
                {
                    m_current_result.Dispose();
                }
                m_current_result = new ProjectUsers(m_project_id);
            } else if (m_current_result.IsPending)
            {
                return m_current_result.Result;
            }
            await m_current_result.Populate(force, string.Empty);
            return m_current_result.Result;
        }

        async Task<AssigneeProviderResult> IAssigneeProvider.SearchAssignees(string query)
        {
            // Each search uses a new, forced query that is neither cached nor disposed here.
            var search_result = new ProjectUsers(m_project_id);
            await search_result.Populate(true, query);
            return search_result.Result;
        }
    }

    internal class PaginationInfo
    {
        public int Limit { get; set; }
        public int Offset { get; set; }
        public int TotalResults { get; set; }
        public string NextUrl { get; set; }
    }

    internal class AssigneeResponse
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string ImageUrl { get; set; }
        public string JobTitle { get; set; }

        /// <summary>
        /// The id is prefixed with adskid: and passed through Uri, whose constructor throws
        /// UriFormatException if the result is not a valid URI.
        /// </summary>
        internal ApiAssignee ToApiAssignee()
        {
            return new ApiAssignee()
            {
                InternalId = new Uri("adskid:" + Id).OriginalString,
                DisplayName = Name,
                Avatar = ImageUrl,
                SecondaryText = JobTitle,
                Email = Email
            };
        }
    }

    internal class AssigneePagedResponse
    {
        public PaginationInfo Pagination { get; set; }
        public List<AssigneeResponse> Results { get; set; }
    }
}
