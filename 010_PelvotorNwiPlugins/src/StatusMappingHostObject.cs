namespace Pelvotor.Nwi.Plugins
{
  /// <summary>
  /// Object exposed to the web page; each member forwards to the callback interface, and member
  /// names are lower camel case because the page calls them by these names.
  /// </summary>
  public class StatusMappingHostObject : IStatusMappingHostObject
  {
    private readonly IStatusMappingHostObjectCB _cb;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="cb">An object supplying the callback interface.</param>
    public StatusMappingHostObject(IStatusMappingHostObjectCB cb)
    {
      _cb = cb;
    }

    /// <summary>
    /// Obtain a token for access to services.
    /// </summary>
    /// <returns>The token.</returns>
    public string getToken()
    {
      return _cb.GetToken();
    }

    /// <summary>
    /// See if we are currently signed in.
    /// </summary>
    /// <returns>True if currently signed in.</returns>
    public bool isSignedIn()
    {
      return _cb.IsSignedIn();
    }

    /// <summary>
    /// Sign in.
    /// </summary>
    /// <returns>The token if signed in, otherwise empty.</returns>
    public string signIn()
    {
      return _cb.SignIn();
    }

    /// <summary>
    /// Get the dialog data.
    /// </summary>
    /// <returns>The dialog data.</returns>
    public string getDialogData()
    {
      return _cb.GetDialogData();
    }

    /// <summary>
    /// Save the dialog data.
    /// </summary>
    /// <param name="data">Data to save.</param>
    /// <returns>Result of operation.</returns>
    public string saveDialogData(string data)
    {
      return _cb.SaveDialogData(data);
    }

    /// <summary>
    /// Get the status mapping information.
    /// </summary>
    /// <returns>Status mapping info.</returns>
    public string getStatusMap(string accountId, string projectId)
    {
      return _cb.GetStatusMap(accountId, projectId);
    }

    /// <summary>
    /// Save the status mapping information.
    /// </summary>
    /// <param name="statusMap">Status map info.</param>
    /// <returns>Result of operation.</returns>
    public string saveStatusMap(string statusMap)
    {
      return _cb.SaveStatusMap(statusMap);
    }

    /// <summary>
    /// Close the dialog.
    /// </summary>
    public void onClose()
    {
      _cb.OnClose();
    }

    /// <summary>
    /// Launch browser.
    /// </summary>
    /// <param name="url">Address of page to open.</param>
    public void launchBrowser(string url, bool sign)
    {
      _cb.LaunchBrowser(url, sign);
    }

    /// <summary>
    /// Launch online help.
    /// </summary>
    public void launchHelp(string pageId)
    {
      _cb.LaunchHelp(pageId);
    }

    /// <summary>
    /// Determine whether a function is available on this host object.
    /// </summary>
    /// <param name="functionName">The name of the function.</param>
    /// <returns>True if the function is available.</returns>
    public bool isFunctionAvailable(string functionName)
    {
      return Utils.isFunctionAvailable(typeof(IStatusMappingHostObject), functionName);
    }
  }
}
