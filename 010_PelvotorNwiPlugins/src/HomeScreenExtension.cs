/*
 * Hosts the model-set picker web page as a home-screen frame and answers the calls that page
 * makes. The constructor builds the frame address once. It allows only that address's scheme and
 * host as an origin for the host object, and prepares the error page from the same host. Each read
 * of HostObject creates a new ModelSetPickerHostObject around this instance, which calls back
 * through the interface methods below. Sign-in, token and model queries go to the shared
 * application, while picker data moves as JSON through ModelPickerDialog's cache.
 */
using System;
using Autodesk.BIM360.DesktopIssues.DTO;
using Autodesk.Pelvotor.Api.Plugins;
using Pelvotor.Nwi.Common;

namespace Pelvotor.Nwi.Plugins
{
    [Plugin("Nwi.HomeScreenExtension", "ADSK")]
    [Strings("Nwi.HomeScreenExtension.name")]
    public class HomeScreenExtension : HomeScreenExtensionPlugin, IModelSetPickerHostObjectCB
    {
        private readonly Uri _frameUrl;
        private readonly string _errorHtml;

        public HomeScreenExtension()
        {
            _frameUrl = BrowserApplication.Instance.Application.BuildUILocation("mcPicker", true);
            SetHostObjectOrigins(new[] { _frameUrl.Scheme + Uri.SchemeDelimiter + _frameUrl.Host });
            _errorHtml = Utils.GetErrorHtml(_frameUrl.Host);
        }

        public override Uri FrameUrl => _frameUrl;
        public override string HostObjectName => "HostObject";
        public override object HostObject => new ModelSetPickerHostObject(this);

        #region Error Handling
        public override string GetErrorHtml(HomeScreenError error)
        {
            // The same page is returned for every error value, because it is built once in the
            // constructor from the frame host.
            return _errorHtml;
        }
        #endregion

        #region Common Services Host Object
        string IModelSetPickerHostObjectCB.GetToken()
        {
            return BrowserApplication.Instance.Application.GetToken();
        }

        bool IModelSetPickerHostObjectCB.IsSignedIn()
        {
            return BrowserApplication.Instance.Application.IsSignedIn();
        }

        string IModelSetPickerHostObjectCB.SignIn()
        {
            return BrowserApplication.Instance.Application.SignIn();
        }
        #endregion

        #region Picker Host Object
        string IModelSetPickerHostObjectCB.GetData()
        {
            return Json.Serialise(ModelPickerDialog.Instance.GetCachedData());
        }

        string IModelSetPickerHostObjectCB.GetMode()
        {
            return ModelPickerDialog.PickerMode.OPEN.ToString().ToLower();
        }

        void IModelSetPickerHostObjectCB.OnCancel(string data)
        {
        }

        void IModelSetPickerHostObjectCB.OnOpen(string data)
        {
            PickerData pickerData = Json.Deserialise<PickerData>(data);

            var cached = ModelPickerDialog.Instance.GetCachedData();
            if (cached != null)
            {
                // Maintain the layout.
                pickerData.Layout = cached.Layout;
            }

            // The cache is written before the data is loaded, so a later GetData returns this
            // selection with the kept layout.
            ModelPickerDialog.Instance.SaveCachedData(pickerData);
            ModelPickerDialog.Instance.LoadPickerData(pickerData);
        }

        void IModelSetPickerHostObjectCB.LaunchBrowser(string url, bool sign)
        {
            BrowserApplication.Instance.Application.LaunchBrowser(url, sign);
        }

        string IModelSetPickerHostObjectCB.GetModels()
        {
            return Json.Serialise(BrowserApplication.Instance.Application.GetModels());
        }
        #endregion
    }
}
