/*
 * The contract the plugin calls on the host application. It extends Nwi.Common.ILogger and covers
 * the token and sign-in, browser and help launching, the model collection, push-pin placement,
 * selection and removal, screenshots, notifications, the issues panel status and building UI
 * locations.
 */
using System;
using Autodesk.BIM360.DesktopIssues.DTO;

namespace Pelvotor.Nwi.Plugins
{
    public interface IApplication : Nwi.Common.ILogger
    {
        string GetToken();
        bool IsSignedIn();
        string SignIn();
        void LaunchBrowser(string url, bool sign);
        void LaunchHelp(string pageId);
        ModelCollection GetModels();
        void AddOrUpdatePushPins(string pushPins);
        void RemovePushPin(string pushPinId);
        void SelectPushPin(string pushPinId);
        void ClearPushPins();
        /// <summary>
        /// The only asynchronous member here; its task yields a PushPinData.
        /// </summary>
        System.Threading.Tasks.Task<PushPinData> CreatePushPin();
        string GetScreenShot(string dataId);
        void CancelPushPin();
        void Notify(string level, string message);
        bool GetPushPinsEnabled();
        void SetPushPinsEnabled(bool enabled);
        void SetIssuesPanelStatus(string status);
        Uri BuildUILocation(string relPath, bool isHomeScreen);
    }
}
