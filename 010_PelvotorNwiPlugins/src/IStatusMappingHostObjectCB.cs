namespace Pelvotor.Nwi.Plugins
{
    /// <summary>
    /// Callback side of the status mapping dialog; all data passes as JSON strings, and the status
    /// map is kept per account and project.
    /// </summary>
    public interface IStatusMappingHostObjectCB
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
        /// Gets the data for the dialog.
        /// </summary>
        /// <returns>JSON data string</returns>
        string GetDialogData();
        /// <summary>
        /// Saves the data from the dialog.
        /// </summary>
        /// <param name="data">JSON data string</param>
        string SaveDialogData(string data);
        /// <summary>
        /// Gets the status mapping for issue types to clash status.
        /// </summary>
        /// <param name="accountId">The account id from the ACC model set</param>
        /// <param name="projectId">The project id from the ACC model set</param>
        string GetStatusMap(string accountId, string projectId);
        /// <summary>
        /// Saves the status mapping.
        /// </summary>
        /// <param name="statusMap">The status mapping.</param>
        string SaveStatusMap(string statusMap);
        /// <summary>
        /// Called when dialog closes ok.
        /// </summary>
        void OnClose();
        /// <summary>
        /// Requests the plugin to launch a web browser to the specified URL.
        /// </summary>
        void LaunchBrowser(string url, bool sign);
        /// <summary>
        /// Requests the plugin to launch help.
        /// </summary>
        void LaunchHelp(string pageId);

        #endregion Plugin -> JS
    }
}
