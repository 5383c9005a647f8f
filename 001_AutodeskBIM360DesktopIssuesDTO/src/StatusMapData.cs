/*
 * Status mapping data: StatusMap holds one string per status, StatusMapData ties a map to an
 * account, project and version number, and StatusMappingDialogData carries only account and
 * project.
 */
namespace Autodesk.BIM360.DesktopIssues.DTO
{
    public class StatusMap
    {
        public string New { get; set; }
        public string Active { get; set; }
        public string Reviewed { get; set; }
        public string Approved { get; set; }
        public string Resolved { get; set; }
    }
    
    public class StatusMapData
    {
        public string AccountId { get; set; }

        public string ProjectId { get; set; }

        public StatusMap StatusMap { get; set; }

        public int Version { get; set; }
    }
    
    public class StatusMappingDialogData
    {
        public string AccountId { get; set; }

        public string ProjectId { get; set; }
    }
}
