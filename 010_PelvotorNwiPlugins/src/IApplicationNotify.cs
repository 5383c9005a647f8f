/*
 * Calls made into the page side: reload or refresh it, select an issue, update a push pin, pass a
 * notification, and create or update clash issues. Select, create and update report the result
 * enums declared in CommonLookUps.
 */
using System.Collections.Generic;
using Autodesk.BIM360.DesktopIssues.DTO;

namespace Pelvotor.Nwi.Plugins
{
    public interface IApplicationNotify
    {
        void ReloadPage();
        bool RefreshPageContents();
        SelectIssueResult SelectIssue(string issueId);
        void UpdatePushPin(string identifier, PushPinData pushPinData);

        void Notify(string level, string message);
        CreateIssuesResult CreateIssues(IList<CreateIssueData> issuesData);
        UpdateIssuesResult UpdateClashIssues(IList<UpdateClashIssueData> issuesData);
    }
}
