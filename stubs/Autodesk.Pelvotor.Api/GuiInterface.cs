// Stand-in for the Pelvotor host GUI's assignee interface: a plug-in registers its provider,
// which the host asks for assignees (all, or matching a search).
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Autodesk.Pelvotor.Gui.Interface
{
    public class ApiAssignee
    {
        public string InternalId { get; set; }
        public string DisplayName { get; set; }
        public string Avatar { get; set; }
        public string SecondaryText { get; set; }
        public string Email { get; set; }
        public override string ToString() => $"{DisplayName} <{Email}> {SecondaryText}";
    }

    public class AssigneeProviderResult
    {
        public List<ApiAssignee> Assignees { get; set; } = new List<ApiAssignee>();
        public int TotalResults { get; set; }
        public bool HasMoreResults { get; set; }
    }

    public interface IAssigneeProvider
    {
        Task<AssigneeProviderResult> GetAssignees(bool force);
        Task<AssigneeProviderResult> SearchAssignees(string query);
    }

    public static class AssigneeProvider
    {
        /// <summary>The provider the host asks; set by a plug-in.</summary>
        public static IAssigneeProvider Provider { get; set; }
    }
}
