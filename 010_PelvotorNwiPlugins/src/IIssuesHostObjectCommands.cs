/*
 * Commands sent to the issues host object. Reset, refresh, selecting an issue, updating a push
 * pin, notifying, and creating or updating clash issues mirror IApplicationNotify, with bools in
 * place of its result enums.
 */
using System.Collections.Generic;
using Autodesk.BIM360.DesktopIssues.DTO;

namespace Pelvotor.Nwi.Plugins
{
    public interface IIssuesHostObjectCommands
    {
        void Reset();
        void RefreshPageContents();
        bool SelectIssue(string issueId);
        void UpdatePushPin(string pushPinId, PushPinData pushPinData);
        void Notify(string level, string message);
        bool CreateIssues(IList<CreateIssueData> issuesData);
        bool UpdateClashIssues(IList<UpdateClashIssueData> issuesData);
    }
}
