/*
 * Save-view host object: token, file versions, save, cancel or local choice, plus
 * isFunctionAvailable.
 */
namespace Pelvotor.Nwi.Plugins
{
    public interface ISaveViewHostObject
    {
        string getToken();
        string getFileVersions();
        void onSave(string data);
        void onCancel();
        void onLocal();
        bool isFunctionAvailable(string functionName);
    }
}
