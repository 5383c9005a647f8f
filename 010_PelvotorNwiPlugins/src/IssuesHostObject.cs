using System.Collections.Generic;
using System.Threading.Tasks;
using Autodesk.BIM360.DesktopIssues.DTO;

namespace Pelvotor.Nwi.Plugins
{
    /// <summary>
    /// Bridges the issues web view and the host through one callback object, which is its only
    /// state. The explicit command members wrap their arguments in web-view message objects posted
    /// through the callback. The lowercase members forward their calls straight to the callback and
    /// return its results unchanged.
    /// </summary>
    public class IssuesHostObject : IIssuesHostObject, IIssuesHostObjectCommands
    {
        /// <summary>
        /// Never null-checked, so a null passed to the constructor fails on the first forwarded
        /// call.
        /// </summary>
        readonly IIssuesHostObjectCB _cb;

        public IssuesHostObject(IIssuesHostObjectCB cb)
        {
            _cb = cb;
        }

        /// <summary>
        /// Does nothing, so calls through the commands interface have no effect.
        /// </summary>
        void IIssuesHostObjectCommands.Reset()
        {

        }

        /// <summary>
        /// Discards PostMessage's result, while SelectIssue, CreateIssues and UpdateClashIssues
        /// return it to their callers.
        /// </summary>
        void IIssuesHostObjectCommands.RefreshPageContents()
        {
            _cb.PostMessage(new RefreshWebViewMessage());
        }

        /// <summary>
        /// Explicit implementations like this one are reachable only through an
        /// IIssuesHostObjectCommands reference.
        /// </summary>
        bool IIssuesHostObjectCommands.SelectIssue(string issueId)
        {
            return _cb.PostMessage(new SelectPushPinWebViewMessage(issueId));
        }

        void IIssuesHostObjectCommands.UpdatePushPin(string pushPinId, PushPinData pushPinData)
        {
            _cb.PostMessage(new UpdatePushPinWebViewMessage(pushPinId, pushPinData));
        }

        void IIssuesHostObjectCommands.Notify(string level, string message)
        {
            _cb.PostMessage(new NotificationWebViewMessage(level, message));
        }

        bool IIssuesHostObjectCommands.CreateIssues(IList<CreateIssueData> issuesData)
        {
            return _cb.PostMessage(new CreateIssuesWebViewMessage(issuesData));
        }

        bool IIssuesHostObjectCommands.UpdateClashIssues(IList<UpdateClashIssueData> issuesData)
        {
            return _cb.PostMessage(new UpdateClashIssuesWebViewMessage(issuesData));
        }

        public string getToken()
        {
            return _cb.GetToken();
        }

        public bool isSignedIn()
        {
            return _cb.IsSignedIn();
        }

        public string signIn()
        {
            return _cb.SignIn();
        }

        public void launchBrowser(string url, bool sign)
        {
            _cb.LaunchBrowser(url, sign);
        }

        public void launchHelp(string pageId)
        {
            _cb.LaunchHelp(pageId);
        }

        public string getModels()
        {
            return _cb.GetModels();
        }

        public void addPushPins(string pushPins)
        {
            _cb.AddPushPins(pushPins);
        }

        public void removePushPin(string pushPinId)
        {
            _cb.RemovePushPin(pushPinId);
        }

        public void selectPushPin(string pushPinId)
        {
            _cb.SelectPushPin(pushPinId);
        }

        public void clearPushPins()
        {
            _cb.ClearPushPins();
        }

        /// <summary>
        /// Returns the callback's task unawaited, so completion and failures pass to the caller.
        /// </summary>
        public Task<string> createPushPin()
        {
            return _cb.CreatePushPin();
        }

        public string getScreenShot(string dataId)
        {
            return _cb.GetScreenShot(dataId);
        }

        public void cancelPushPin()
        {
            _cb.CancelPushPin();
        }

        public bool getPushPinsEnabled()
        {
            return _cb.GetPushPinsEnabled();
        }

        public void setPushPinsEnabled(bool enabled)
        {
            _cb.SetPushPinsEnabled(enabled);
        }

        public void setStatus(string status)
        {
            _cb.SetStatus(status);
        }

        /// <summary>
        /// Returns the callback's task unawaited, as createPushPin does.
        /// </summary>
        public Task refreshClashHighlighting(string data)
        {
            return _cb.RefreshClashHighlighting(data);
        }

        public string getStatusMap(string accountId, string projectId)
        {
            return _cb.GetStatusMap(accountId, projectId);
        }

        public string[] getClashTestIds()
        {
            return _cb.GetClashTestIds();
        }

        public string addClashIssues(string clashIssues, string statusMap)
        {
            return _cb.AddClashIssues(clashIssues, statusMap);
        }

        public string updateClashIssue(string clashIssue, string statusMap)
        {
            return _cb.UpdateClashIssue(clashIssue, statusMap);
        }

        public void selectClashIssue(string issueId)
        {
            _cb.SelectClashIssue(issueId);
        }

        public bool postToMessageCenter(string category, string title, string details)
        {
            return _cb.PostToMessageCenter(category, title, details);
        }

        /// <summary>
        /// Checks only IIssuesHostObject's members, not the command interface's.
        /// </summary>
        public bool isFunctionAvailable(string functionName)
        {
            return Utils.isFunctionAvailable(typeof(IIssuesHostObject), functionName);
        }
    }
}
