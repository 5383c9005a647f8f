/*
 * The issues host object's members, in lower camel case. They match IIssuesHostObjectCB one for
 * one, except that isFunctionAvailable stands here in place of PostMessage. They cover sign-in,
 * browser and help, models, push pins, screenshots, status, clash highlighting, status maps, clash
 * test ids, adding, updating and selecting clash issues, and message centre posts.
 */
namespace Pelvotor.Nwi.Plugins
{
    public interface IIssuesHostObject
    {
        string getToken();
        bool isSignedIn();
        string signIn();
        void launchBrowser(string url, bool sign);
        void launchHelp(string pageId);
        string getModels();
        void addPushPins(string pushPins);
        void removePushPin(string pushPinId);
        void selectPushPin(string pushPinId);
        void clearPushPins();
        System.Threading.Tasks.Task<string> createPushPin();
        string getScreenShot(string dataId);
        void cancelPushPin();
        bool getPushPinsEnabled();
        void setPushPinsEnabled(bool enabled);
        void setStatus(string status);
        System.Threading.Tasks.Task refreshClashHighlighting(string data);
        string getStatusMap(string accountId, string projectId);
        string[] getClashTestIds();
        string addClashIssues(string clashIssues, string statusMap);
        string updateClashIssue(string clashIssue, string statusMap);
        void selectClashIssue(string issueId);
        bool postToMessageCenter(string category, string title, string details);
        /// <summary>
        /// Takes a function name and returns a bool. It has no counterpart in IIssuesHostObjectCB.
        /// </summary>
        bool isFunctionAvailable(string functionName);
    }
}
