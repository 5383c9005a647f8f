namespace Pelvotor.Nwi.Plugins
{
    /// <summary>
    /// Callback side of the issues host object, the PascalCase counterpart of IIssuesHostObject.
    /// </summary>
    public interface IIssuesHostObjectCB
    {
        #region Plugin -> JS

        /// <summary>
        /// Gets the license token from the plugin.
        /// </summary>
        string GetToken();
        /// <summary>
        /// Tests if the plugin is signed in.
        /// </summary>
        bool IsSignedIn();
        /// <summary>
        /// Requests the plugin to sign in and returns the resultant license token.
        /// </summary>
        string SignIn();
        /// <summary>
        /// Requests the plugin to launch a web browser to the specified URL.
        /// </summary>
        void LaunchBrowser(string url, bool sign);
        /// <summary>
        /// Requests the plugin to launch the help.
        /// </summary>
        void LaunchHelp(string pageId);
        /// <summary>
        /// Requests the current set of models from the plugin.
        /// </summary>
        string GetModels();
        /// <summary>
        /// Push pin arguments and results are serialised strings, matching the script side.
        /// </summary>
        void AddPushPins(string pushPins);
        void RemovePushPin(string pushPinId);
        void SelectPushPin(string pushPinId);
        void ClearPushPins();
        /// <summary>
        /// Asynchronous because creating a pin waits for the user to pick a point.
        /// </summary>
        System.Threading.Tasks.Task<string> CreatePushPin();
        /// <summary>
        /// Requests that a screenshot of the specified item is taken.
        /// </summary>
        string GetScreenShot(string dataId);
        void CancelPushPin();
        bool GetPushPinsEnabled();
        void SetPushPinsEnabled(bool enabled);
        void SetStatus(string status);

        #endregion

        #region JS -> Plugin

        /// <summary>
        /// Script passes clash data as a string; the returned task completes when highlighting is
        /// refreshed.
        /// </summary>
        System.Threading.Tasks.Task RefreshClashHighlighting(string data);
        string GetStatusMap(string accountId, string projectId);
        string[] GetClashTestIds();
        /// <summary>
        /// Both the issues and the status map arrive as strings; the result is returned as a string
        /// to script.
        /// </summary>
        string AddClashIssues(string clashIssues, string statusMap);
        string UpdateClashIssue(string clashIssue, string statusMap);
        void SelectClashIssue(string issueId);
        bool PostToMessageCenter(string category, string title, string details);

        #endregion JS -> Plugin

        /// <summary>
        /// Sends a typed message object to the web view instead of a script call.
        /// </summary>
        bool PostMessage(Autodesk.BIM360.DesktopIssues.DTO.IWebViewMessage message);
    }
}
