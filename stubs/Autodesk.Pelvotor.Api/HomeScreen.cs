// Stand-in for the Pelvotor host's home screen in its plainest form: it shows the first enabled
// home-screen extension plug-in's FrameUrl in a browser (the browser stand-in) filling the main
// window, with the extension's host object offered to pages of the extension's origins only.
using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Pelvotor.Api.Plugins;
using Microsoft.Web.WebView2.WinForms;

namespace Autodesk.Pelvotor.Api
{
    public static class HomeScreen
    {
        /// <summary>The home screen's browser while it is shown; null otherwise.</summary>
        public static WebView2 Browser { get; private set; }

        /// <summary>Shows the home screen (loading its extension); null when no extension is registered.</summary>
        public static WebView2 Show()
        {
            var extension = Application.Plugins.Records
                .Where(r => typeof(HomeScreenExtensionPlugin).IsAssignableFrom(r.PluginType) && r.IsEnabled)
                .Select(r => (HomeScreenExtensionPlugin)r.LoadPlugin())
                .FirstOrDefault();
            if (extension == null) return null;
            Close();
            Browser = new WebView2 { Dock = DockStyle.Fill };
            Browser.CoreWebView2InitializationCompleted += (s, e) => Browser.CoreWebView2.NavigationCompleted += (c, n) =>
            {
                // The host object is there only while the page's origin is one the extension allows.
                var source = new Uri(Browser.CoreWebView2.Source);
                if (extension.HostObjectOrigins.Contains(source.Scheme + Uri.SchemeDelimiter + source.Host))
                    Browser.CoreWebView2.AddHostObjectToScript(extension.HostObjectName, extension.HostObject);
                else
                    Browser.CoreWebView2.RemoveHostObjectFromScript(extension.HostObjectName);
            };
            Application.Gui.MainWindow.Controls.Add(Browser);
            Browser.Source = extension.FrameUrl;
            return Browser;
        }

        /// <summary>Leaves the home screen (as opening a document does), disposing its browser.</summary>
        public static void Close()
        {
            if (Browser == null) return;
            Application.Gui.MainWindow.Controls.Remove(Browser);
            Browser.Dispose();
            Browser = null;
        }
    }
}
