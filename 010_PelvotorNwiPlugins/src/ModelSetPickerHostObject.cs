/*
 * Exposes a fixed set of lower-case-named actions to the embedded web picker and passes each call
 * unchanged to the callback object given at construction. Return values are handed straight back,
 * and the host object holds no state beyond that callback.
 */
using System.Windows.Forms;

namespace Pelvotor.Nwi.Plugins
{
    public class ModelSetPickerHostObject : IModelSetPickerHostObject
    {
        private readonly IModelSetPickerHostObjectCB _cb;

        public ModelSetPickerHostObject(IModelSetPickerHostObjectCB cb)
        {
            _cb = cb;
        }

        public string getToken()
        {
            return _cb.GetToken();
        }

        public bool isSignedIn()
        {
            return _cb.IsSignedIn();
        }

        public string signIn()
        {
            return _cb.SignIn();
        }

        public string getData()
        {
            return _cb.GetData();
        }

        public string getMode()
        {
            return _cb.GetMode();
        }

        public void onOpen(string data)
        {
            _cb.OnOpen(data);
        }

        /// <summary>
        /// When the picker passes no argument, the callback receives an empty string.
        /// </summary>
        public void onCancel(string data = "")
        {
            _cb.OnCancel(data);
        }

        public void launchBrowser(string url, bool sign)
        {
            _cb.LaunchBrowser(url, sign);
        }

        public string getModels()
        {
            return _cb.GetModels();
        }

        /// <summary>
        /// Answers from the IModelSetPickerHostObject type itself rather than from the callback.
        /// </summary>
        public bool isFunctionAvailable(string functionName)
        {
            return Utils.isFunctionAvailable(typeof(IModelSetPickerHostObject), functionName);
        }
    }
}
