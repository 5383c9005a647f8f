/*
 * Exposes lower-case methods to the page script and forwards each to the form's callback
 * interface; isFunctionAvailable lets the page check that a method exists on ISaveViewHostObject
 * before calling it.
 */
namespace Pelvotor.Nwi.Plugins
{
    public class SaveViewHostObject : ISaveViewHostObject
    {
        public SaveViewHostObject(ISaveViewHostObjectCB cb)
        {
            _cb = cb;
        }

        public string getToken() => _cb.GetToken();
        public string getFileVersions() => _cb.GetFileVersions();
        public void onSave(string data) => _cb.OnSave(data);
        public void onCancel() => _cb.OnCancel();
        public void onLocal() => _cb.OnLocal();
        public bool isFunctionAvailable(string functionName) => Utils.isFunctionAvailable(typeof(ISaveViewHostObject), functionName);

        private readonly ISaveViewHostObjectCB _cb;
    }
}
