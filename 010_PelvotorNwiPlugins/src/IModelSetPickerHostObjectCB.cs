/*
 * The callback side of the model set picker: the same members as IModelSetPickerHostObject in
 * Pascal case, without isFunctionAvailable.
 */
namespace Pelvotor.Nwi.Plugins
{
    public interface IModelSetPickerHostObjectCB
    {
        string GetToken();
        bool IsSignedIn();
        string SignIn();
        string GetData();
        string GetMode();
        void OnOpen(string data);
        void OnCancel(string data);
        void LaunchBrowser(string url, bool sign);
        string GetModels();
    }
}
