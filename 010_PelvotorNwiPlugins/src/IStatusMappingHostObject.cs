/*
 * Status-mapping host object: sign-in, loading and saving dialog data, getting and saving the
 * status map for an account and project, closing, and browser and help launching, plus
 * isFunctionAvailable.
 */
namespace Pelvotor.Nwi.Plugins
{
    public interface IStatusMappingHostObject
    {
        string getToken();
        bool isSignedIn();
        string signIn();
        string getDialogData();
        string saveDialogData(string data);
        string getStatusMap(string accountId, string projectId);
        string saveStatusMap(string statusMap);
        void onClose();
        void launchBrowser(string url, bool sign);
        void launchHelp(string pageId);
        bool isFunctionAvailable(string functionName);
    }
}
