/*
 * The model set picker host object's members, in lower camel case. They match
 * IModelSetPickerHostObjectCB, plus isFunctionAvailable.
 */
namespace Pelvotor.Nwi.Plugins
{
    public interface IModelSetPickerHostObject
    {
        string getToken();
        bool isSignedIn();
        string signIn();
        string getData();
        string getMode();
        void onOpen(string data);
        void onCancel(string data);
        void launchBrowser(string url, bool sign);
        string getModels();
        bool isFunctionAvailable(string functionName);
    }
}
