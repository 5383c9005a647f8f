namespace Pelvotor.Nwi.Plugins
{
    /// <summary>
    /// Callback side of the save view page; OnSave, OnCancel and OnLocal line up with the OK,
    /// Cancel and Local values of SaveViewResult.
    /// </summary>
    public interface ISaveViewHostObjectCB
    {
        #region Plugin -> JS

        /// <summary>
        /// Gets the license token from the plugin.
        /// </summary>
        /// <returns></returns>
        string GetToken();
        /// <summary>
        /// Gets available file versions.
        /// </summary>
        /// <returns>JSON data of available file versions</returns>
        string GetFileVersions();

        /// <summary>
        /// Called when the user attempts to save the view.
        /// </summary>
        /// <param name="data">Chosen data.</param>
        void OnSave(string data);

        /// <summary>
        /// Called when the user cancels saving the view.
        /// </summary>
        void OnCancel();

        /// <summary>
        /// Called when the user chooses to save the view locally.
        /// </summary>
        void OnLocal();

        #endregion
    }
}
