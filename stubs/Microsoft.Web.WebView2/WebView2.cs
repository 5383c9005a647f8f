// Stand-in for the WebView2 browser control (Microsoft.Web.WebView2.WinForms/.Core): the browser
// engine cannot run here. Setting Source or calling Navigate completes initialisation and
// navigation successfully (each navigation is printed); host objects added to script are kept; messages posted to the page are
// printed and kept. The page's side of the bridge: live pages can be looked up (CoreWebView2.Pages)
// and their host objects' methods called by name with JSON-text arguments, as the page's script would.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;

namespace Microsoft.Web.WebView2.Core
{
    public class WebView2RuntimeNotFoundException : Exception
    {
        public WebView2RuntimeNotFoundException(string message) : base(message) { }
    }

    public enum CoreWebView2ServerCertificateErrorAction { AlwaysAllow, Cancel, Default }

    public enum CoreWebView2WebErrorStatus { Unknown, CertificateCommonNameIsIncorrect, ServerUnreachable, Timeout, ConnectionAborted, ConnectionReset, Disconnected, CannotConnect, HostNameNotResolved, OperationCanceled }

    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        public CoreWebView2InitializationCompletedEventArgs(Exception exception) { InitializationException = exception; }
        public bool IsSuccess => InitializationException == null;
        public Exception InitializationException { get; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        public CoreWebView2NavigationCompletedEventArgs(bool isSuccess, CoreWebView2WebErrorStatus status) { IsSuccess = isSuccess; WebErrorStatus = status; }
        public bool IsSuccess { get; }
        public CoreWebView2WebErrorStatus WebErrorStatus { get; }
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        public CoreWebView2NewWindowRequestedEventArgs(string uri) { Uri = uri; }
        public string Uri { get; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2ServerCertificateErrorDetectedEventArgs : EventArgs
    {
        public CoreWebView2ServerCertificateErrorDetectedEventArgs(string requestUri) { RequestUri = requestUri; }
        public string RequestUri { get; }
        public CoreWebView2ServerCertificateErrorAction Action { get; set; } = CoreWebView2ServerCertificateErrorAction.Default;
    }

    public class CoreWebView2Settings
    {
        public bool IsBuiltInErrorPageEnabled { get; set; } = true;
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
        public bool IsStatusBarEnabled { get; set; } = true;
        public bool AreBrowserAcceleratorKeysEnabled { get; set; } = true;
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool IsWebMessageEnabled { get; set; } = true;
    }

    /// <summary>The browser core of one page.</summary>
    public class CoreWebView2
    {
        private static readonly List<CoreWebView2> s_pages = new List<CoreWebView2>();

        internal CoreWebView2() { s_pages.Add(this); }

        /// <summary>Pages alive now, oldest first.</summary>
        public static IReadOnlyList<CoreWebView2> Pages => s_pages.ToList();
        /// <summary>The page created last that is still alive; null when none.</summary>
        public static CoreWebView2 Latest => s_pages.LastOrDefault();
        /// <summary>Where posted messages are printed (standard output unless replaced).</summary>
        public static TextWriter MessageLog { get; set; } = Console.Out;

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public string Source { get; private set; }
        /// <summary>The HTML last shown through NavigateToString (the page then has no Source).</summary>
        public string DocumentHtml { get; private set; }
        public Dictionary<string, object> HostObjects { get; } = new Dictionary<string, object>();
        public List<string> PostedMessages { get; } = new List<string>();

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        public event EventHandler<CoreWebView2ServerCertificateErrorDetectedEventArgs> ServerCertificateErrorDetected;

        public void AddHostObjectToScript(string name, object rawObject) { HostObjects[name] = rawObject; }
        public void RemoveHostObjectFromScript(string name) { HostObjects.Remove(name); }

        public void PostWebMessageAsJson(string webMessageAsJson)
        {
            PostedMessages.Add(webMessageAsJson);
            MessageLog.WriteLine("web message: " + webMessageAsJson);
        }

        public void Navigate(string uri)
        {
            MessageLog.WriteLine("navigate: " + uri);
            Source = uri;
            DocumentHtml = null;
            RaiseNavigationCompleted(true, CoreWebView2WebErrorStatus.Unknown);
        }

        public void NavigateToString(string htmlContent)
        {
            MessageLog.WriteLine("navigate to HTML text (" + htmlContent.Length + " characters)");
            Source = "about:blank";
            DocumentHtml = htmlContent;
            RaiseNavigationCompleted(true, CoreWebView2WebErrorStatus.Unknown);
        }

        /// <summary>The page's side: ends a navigation as the engine would report it (e.g. a failed one).</summary>
        public void RaiseNavigationCompleted(bool isSuccess, CoreWebView2WebErrorStatus status) =>
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(isSuccess, status));

        /// <summary>The page's side: the page asks for a new window; true when a handler took it.</summary>
        public bool RaiseNewWindowRequested(string uri)
        {
            var args = new CoreWebView2NewWindowRequestedEventArgs(uri);
            NewWindowRequested?.Invoke(this, args);
            return args.Handled;
        }

        /// <summary>The page's side: a certificate error while loading; returns the action a handler chose.</summary>
        public CoreWebView2ServerCertificateErrorAction RaiseServerCertificateErrorDetected(string uri)
        {
            var args = new CoreWebView2ServerCertificateErrorDetectedEventArgs(uri);
            ServerCertificateErrorDetected?.Invoke(this, args);
            return args.Action;
        }

        /// <summary>
        /// The page's side: calls a host object's method by name, as the page's script would, each
        /// argument given as JSON text; a returned Task is awaited and its result returned.
        /// </summary>
        public async Task<object> CallHostObjectMethodAsync(string hostObjectName, string methodName, params string[] jsonArguments)
        {
            if (!HostObjects.TryGetValue(hostObjectName, out var hostObject))
                throw new InvalidOperationException($"No host object '{hostObjectName}' on the page");
            var method = hostObject.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == jsonArguments.Length)
                ?? throw new MissingMethodException(hostObject.GetType().Name, methodName);
            var parameters = method.GetParameters();
            var arguments = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                arguments[i] = JToken.Parse(jsonArguments[i]).ToObject(parameters[i].ParameterType);
            }
            object result;
            try
            {
                result = method.Invoke(hostObject, arguments);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
            if (result is Task task)
            {
                await task.ConfigureAwait(false);
                var resultProperty = task.GetType().GetProperty("Result");
                return resultProperty != null && resultProperty.PropertyType.Name != "VoidTaskResult" ? resultProperty.GetValue(task) : null;
            }
            return result;
        }

        internal void Close() { s_pages.Remove(this); }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class CoreWebView2CreationProperties
    {
        public string UserDataFolder { get; set; }
        public string BrowserExecutableFolder { get; set; }
        public string Language { get; set; }
    }

    /// <summary>The browser control; its core is created when it first navigates.</summary>
    public class WebView2 : Control, ISupportInitialize
    {
        private Uri _source;

        public CoreWebView2CreationProperties CreationProperties { get; set; }
        public CoreWebView2 CoreWebView2 { get; private set; }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }

        public Uri Source
        {
            get => _source;
            set
            {
                if (value == null) return;
                _source = value;
                EnsureCore();
                CoreWebView2.Navigate(value.AbsoluteUri);
            }
        }

        public void NavigateToString(string htmlContent)
        {
            EnsureCore();
            CoreWebView2.NavigateToString(htmlContent);
        }

        private void EnsureCore()
        {
            if (CoreWebView2 != null) return;
            CoreWebView2 = new CoreWebView2();
            CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs(null));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && CoreWebView2 != null)
            {
                CoreWebView2.Close();
                CoreWebView2 = null;
            }
            base.Dispose(disposing);
        }
    }
}
