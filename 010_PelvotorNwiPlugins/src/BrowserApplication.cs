/*
 * Bridges the hosted issues panel and the Pelvotor session through a lazily created singleton.
 * The panel's calls for sign-in, tokens, models, push pins, screenshots and panel status are
 * forwarded to the Pelvotor GUI, the shared ModelStore and the push-pin plugins. BuildUILocation
 * derives the panel address from the current server type and runtime version, and the help and app
 * store launches choose a language code through the NwLang table. GetModels refreshes the
 * ModelStore from the main document, so the record lookups and ComputeViewContext reflect the most
 * recent refresh. Clash results registered by AddScreenShotData stay available to GetScreenShot
 * until ClearPushPins empties them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Autodesk.BIM360.DesktopIssues.DTO;
using Autodesk.DesktopConnector.API;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Clash;
using Autodesk.Pelvotor.Api.Interop;
using Autodesk.Pelvotor.Api.Plugins;
using Model = Autodesk.Pelvotor.Api.Model;
using Newtonsoft.Json.Linq;
using Pelvotor.Nwi.Common;

namespace Pelvotor.Nwi.Plugins
{
    /// <summary>
    /// Acts as the panel's IApplication, as the logger that writes to the Pelvotor error log, and
    /// as the string provider that delegates to the watcher plugin.
    /// </summary>
    class BrowserApplication : IApplication, ILogger, ILocalisedStringProvider
    {
        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        private static BrowserApplication _instance = null;

        /// <summary>
        /// Compared with each entry's app_id in the store listing and appended to the store detail
        /// page address.
        /// </summary>
        static string _appStoreId = "YOUR_APP_STORE_ID";

        #region NwLang
        static readonly string EnglishHelpLang = "ENU";
        static readonly string PortugueseHelpLang = "PTB";
        static readonly string EnglishAppStoreLang = "en";

        /// <summary>
        /// One row of the language table, linking a runtime language tag to a help-site code and an
        /// app store code.
        /// </summary>
        class NwLang
        {
            public NwLang(string langTag, string helpLang, string appStoreLang)
            {
                LangTag = langTag;
                HelpLang = helpLang;
                AppStoreLang = appStoreLang;
            }

            public string LangTag { get; private set; }
            public string HelpLang { get; private set; }

            public string AppStoreLang { get; private set; }
        }

        /// <summary>
        /// Both lookups use SingleOrDefault, so every LangTag and every HelpLang must be unique in
        /// this list, or the lookup throws InvalidOperationException. For example, "pt-BR" maps to
        /// help code "PTB" and store code "pt".
        /// </summary>
        static readonly IList<NwLang> NwLangs = new List<NwLang>() {
            new NwLang("en-US", EnglishHelpLang, EnglishAppStoreLang),
            new NwLang("zh-CN", "CHS", "zh-CN"),
            new NwLang("zh-TW", "CHT", "zh-TW"),
            new NwLang("de-DE", "DEU", "de"),
            new NwLang("es-ES", "ESP", "es"),
            new NwLang("fr-FR", "FRA", "fr"),
            new NwLang("it-IT", "ITA", "it"),
            new NwLang("ja-JP", "JPN", "ja"),
            new NwLang("ko-KR", "KOR", "ko"),
            new NwLang("ru-RU", "RUS", "ru"),
            new NwLang("pt-BR", PortugueseHelpLang, "pt")};

        /// <summary>
        /// Matches case-insensitively and returns null for an unlisted tag such as "nl-NL"; callers
        /// then fall back to the English codes.
        /// </summary>
        private NwLang GetNwLangByLangTag(string langTag)
        {
            return NwLangs.SingleOrDefault(n => n.LangTag.Equals(langTag, StringComparison.OrdinalIgnoreCase));
        }

        private NwLang GetNwLangByHelpLang(string helpLang)
        {
            return NwLangs.SingleOrDefault(n => n.HelpLang.Equals(helpLang, StringComparison.OrdinalIgnoreCase));
        }
        #endregion

        // The directory where client request responses are cached.
        public string CachePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                "Autodesk", "Pelvotor BIM360 Issues Plugin");

        /// <summary>
        /// Shared record store: GetModels refreshes it, and IsIssueModel, GetModelRecord,
        /// ComputeViewContext and GetRegion read from it.
        /// </summary>
        private ModelStore _modelStore;
        /// <summary>
        /// Raised for the duration of SignIn so that IsInExplicitSignIn reports true while the
        /// explicit sign-in is running.
        /// </summary>
        private int _explicitSignInCounter;
        /// <summary>
        /// Keys are GUID strings from AddScreenShotData; GetScreenShot reads them, and
        /// ClearPushPins removes them all.
        /// </summary>
        private Dictionary<string, IClashResult> _screenShotsData = new Dictionary<string, IClashResult>();

        public BrowserApplication()
        {
            ValidationOptions validationOptions = new ValidationOptions();
            // The store is told to prefer Model Coordination as the model source.
            validationOptions.PreferredModelSource = ModelPreference.ModelCoordination;

            _modelStore = new ModelStore(this, validationOptions, new DesktopConnectorRecordProvider(), new ModelCoordinationRecordProvider(), null);
        }

        #region Pelvotor UI Automation

        public IApplication Application => this;

        public ILocalisedStringProvider StringProvider => this;

        bool IApplication.IsSignedIn()
        {
            return Autodesk.Pelvotor.Api.Application.Gui.IsSignedIn();
        }

        string IApplication.GetToken()
        {
            return TokenSource.GetToken();
        }

        /// <summary>
        /// Only Production and Preproduction produce an address; Development logs a message and
        /// returns null, and any other server type returns null without logging.
        /// </summary>
        Uri IApplication.BuildUILocation(string relPath, bool isHomeScreen)
        {
            HostConfig host;
            var currentEnv = Autodesk.Pelvotor.Api.Application.Gui.ServerType;
            if (currentEnv == ServerType.Production || currentEnv == ServerType.Preproduction)
            {
                host = Options.Instance.GetHost(currentEnv);
            }
            else if (currentEnv == ServerType.Development)
            {
                Application.LogLine("sso-development-not-supported");
                return null;
            }
            else
            {
                return null;
            }
            // relPath is resolved against host.Url using standard relative-URI rules, so the host
            // path needs a trailing slash if its last segment is to be kept.
            var builder = new UriBuilder(new Uri(new Uri(host.Url), relPath));
            var lang = Autodesk.Pelvotor.Api.Application.Version.RuntimeLanguage;
            string pluginVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            // With runtime major 20, minor 0 and build 1234, this gives "20.0.1234", which is sent
            // without escaping.
            string fullNwVersionStr = string.Format("{0}.{1}.{2}", Autodesk.Pelvotor.Api.Application.Version.RuntimeMajor, Autodesk.Pelvotor.Api.Application.Version.RuntimeMinor, Autodesk.Pelvotor.Api.Application.Version.Build);
            // The env value is the lowercased enum name, for example "production" or
            // "preproduction".
            string queryParams = "lang=" + Uri.EscapeDataString(lang) +
                "&application-name=pelvotor" +
                "&application-version=" + fullNwVersionStr +
                "&plugin-version=" + Uri.EscapeDataString(pluginVersion) +
                "&env=" + currentEnv.ToString().ToLowerInvariant();
            if (isHomeScreen)
            {
                queryParams += "&home-screen=true";
            }
            // SkippedModelsEnabled always returns true, so this flag is always added.
            if (SkippedModelsEnabled)
            {
                queryParams += "&show-skipped-models=true";
            }
            if (Options.Instance.ShowAllFiles)
            {
                queryParams += "&show-all-files=true";
            }
            if (Options.Instance.StatusSyncingEnabled)
            {
                queryParams += "&status-sync-enabled=true";
            }
            // Assigning Query replaces any query already present in the resolved address.
            builder.Query = queryParams;
            return builder.Uri;
        }

        string ILocalisedStringProvider.GetString(string name)
        {
            return WatcherPlugin.Instance.GetString(name);
        }

        void ILogger.LogLine(string line)
        {
            // The "BIM360Plugin: " prefix and the trailing newline keep each entry on its own line
            // in the shared log.
            LcUError.LogWideString("BIM360Plugin: " + line + "\n");
        }

        void IApplication.LaunchBrowser(string url, bool sign)
        {
            // Only absolute http or https addresses reach Process.Start; anything else is logged
            // and dropped.
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri parsedUrl) ||
                (parsedUrl.Scheme != Uri.UriSchemeHttp && parsedUrl.Scheme != Uri.UriSchemeHttps))
            {
                Application.LogLine("Cannot open non-web address in browser: " + url);
                return;
            }
            string finalUrl = parsedUrl.AbsoluteUri;
            // Signing happens only when the caller asks for it and the user is signed in; in every
            // other case the normalized AbsoluteUri is opened.
            if (sign && ((IApplication)this).IsSignedIn())
            {
                finalUrl = SSO.SignUrl(url);
            }
            Process.Start(finalUrl);
        }

        /// <summary>
        /// Gets the language which is supported by help.autodesk.com by 
        /// the current pelvotor version's language.
        /// </summary>
        /// <returns></returns>
        private string GetSupportedHelpLanguage()
        {
            string lang = string.Empty;
            string nwUILang;
            LcUResource.PelvotorLanguage(out nwUILang, LcUResourceLocaleInfoType.AD_LCU_LOCALE_SNAME_STRING);
            lang = GetNwLangByLangTag(nwUILang)?.HelpLang ?? EnglishHelpLang;
            // Any UI language that resolves to English, including unlisted ones, is then checked
            // against the OS language. For example, a UI of "nl-NL" with an OS of "pt-PT" gives
            // "PTB".
            if (lang.Equals(EnglishHelpLang, StringComparison.OrdinalIgnoreCase))
            {
                string osUILang;
                LcUResource.SystemLanguage(out osUILang, LcUResourceLocaleInfoType.AD_LCU_LOCALE_SNAME_STRING);
                if (osUILang.StartsWith("pt-"))
                {
                    lang = PortugueseHelpLang;
                }
            }

            return lang;
        }

        void IApplication.LaunchHelp(string pageId)
        {
            int nwVer = Options.Instance.PelvotorReleaseNumber;
            string lang = GetSupportedHelpLanguage();

            // A null, empty or whitespace page id is replaced by a fixed default page id.
            pageId = String.IsNullOrWhiteSpace(pageId) ? "GUID-92D8E626-BB61-4CB8-AA46-D9E5A9517D65" : pageId;
            Process.Start(string.Format("https://help.autodesk.com/view/NAV/{0}/{1}/?guid={2}", nwVer, lang, pageId));
        }

        public void LaunchAppStore()
        {
            string lang = GetSupportedHelpLanguage();
            // Maps the help code back to a store code, so "DEU" becomes "de" and "PTB" becomes
            // "pt"; if no row matches, "en" is used.
            string nwAppStoreLang = GetNwLangByHelpLang(lang)?.AppStoreLang ?? EnglishAppStoreLang;
            Process.Start("https://apps.autodesk.com/NAVIS/" + nwAppStoreLang + "/Detail/Index?id=" + _appStoreId);
        }

        string IApplication.SignIn()
        {
            // The counter is increased before the blocking GUI sign-in and decreased after it, so
            // IsInExplicitSignIn is true only while the sign-in is running.
            _explicitSignInCounter++;
            bool signedIn = Autodesk.Pelvotor.Api.Application.Gui.SignIn();
            _explicitSignInCounter--;
            if (signedIn)
            {
                return SSO.GetToken();
            }
            // An empty string means the sign-in failed or was cancelled.
            return string.Empty;
        }

        ModelCollection IApplication.GetModels()
        {
            // Create or update all records for all models in the current document
            var idMap = Autodesk.Pelvotor.Api.Application.MainDocument.Models.ToLookup(model => ModelUtils.IdForModel(model), model => model.FileName);
            // ToLookup groups models that share an id, and First keeps only the first file name of
            // each group, so ToDictionary never meets a duplicate key.
            _modelStore.Refresh(idMap.ToDictionary(grp => grp.Key, grp => grp.First()));
            return _modelStore.GetModelCollection();
        }

        void IApplication.AddOrUpdatePushPins(string pushPinsJson)
        {
            // The whole deserialized list is passed to the renderer in a single call.
            var pushPins = Json.Deserialise<List<PushPinData>>(pushPinsJson);
            PushpinRenderPlugin.Instance.AddOrUpdatePushPins(pushPins);
        }

        void IApplication.RemovePushPin(string pushPinId)
        {
            PushpinRenderPlugin.Instance.RemovePushPin(pushPinId);
        }

        void IApplication.SelectPushPin(string pushPinId)
        {
            PushpinRenderPlugin.Instance.SetActivePushPin(pushPinId);
        }

        public async Task<PushPinData> CreatePushPin()
        {
            var pushPinTool = PushpinToolPlugin.Instance;
            // The result is whatever the push-pin tool's task completes with.
            // ConfigureAwait(false) lets the continuation run off the UI thread.
            return await pushPinTool.Start().Task.ConfigureAwait(false);
        }

        public string AddScreenShotData(IClashResult clash)
        {
            // Each call makes a new key, so registering the same clash twice creates two separate
            // entries.
            var id = Guid.NewGuid().ToString();
            _screenShotsData.Add(id, clash);
            return id;
        }

        string IApplication.GetScreenShot(string dataId)
        {
            var view = Autodesk.Pelvotor.Api.Application.MainDocument.ActiveView;
            Bitmap image = null;

            // A null id, an unknown id or a null clash screenshot all fall back to a plain
            // screenshot of the active view.
            if (dataId != null && _screenShotsData.TryGetValue(dataId, out IClashResult value))
            {
                image = Screenshot.GenerateScreenshot(view, value);
            }
            if (image == null)
            {
                image = Screenshot.GenerateScreenshot(view);
            }

            using (image)
            using (var imageBytes = new MemoryStream())
            {
                // The image is encoded as JPEG and returned as a base64 data URI that the panel
                // can use directly.
                image.Save(imageBytes, ImageFormat.Jpeg);
                imageBytes.Position = 0;
                return "data:image/jpeg;base64," + Convert.ToBase64String(imageBytes.ToArray());
            }
        }

        void IApplication.CancelPushPin()
        {
            PushpinToolPlugin.Instance.Cancel();
        }

        void IApplication.ClearPushPins()
        {
            PushpinRenderPlugin.Instance.ClearPushPins();
            // Dropping the screenshot data here means that older ids now fall back to plain view
            // screenshots.
            _screenShotsData.Clear();
        }

        void IApplication.Notify(string level, string message)
        {
            // If the dock pane has not been created, the notification is silently skipped.
            BrowserDockPanePlugin.Instance?.Notify(level, message);
        }

        bool IApplication.GetPushPinsEnabled()
        {
            return PushpinRenderPlugin.Instance.GetPushPinsEnabled();
        }

        void IApplication.SetPushPinsEnabled(bool enabled)
        {
            PushpinRenderPlugin.Instance.SetPushPinsEnabled(enabled);
        }

        public IssuesPanelStatus IssuesPanelStatus { get; private set; }
        public event EventHandler IssuesPanelStatusChanged;

        void IApplication.SetIssuesPanelStatus(string status)
        {
            // A string that does not parse is asserted and logged, and the current status stays
            // unchanged.
            if (!Enum.TryParse<IssuesPanelStatus>(status, out IssuesPanelStatus parsedStatus))
            {
                Utils.AssertAndLog("Unknown issues panel status: " + status);
                return;
            }
            // IssuesPanelStatusChanged fires only when the status actually changes, so repeating
            // the same status raises no event.
            if (parsedStatus != IssuesPanelStatus)
            {
                IssuesPanelStatus = parsedStatus;
                IssuesPanelStatusChanged?.Invoke(this, new EventArgs());
            }
        }

        #endregion // Pelvotor UI Automation

        #region Common Interaction Routines

        public bool IsInExplicitSignIn()
        {
            return _explicitSignInCounter != 0;
        }

        public bool IsIssueModel(Model model)
        {
            return _modelStore.IsIssueModel(ModelUtils.IdForModel(model));
        }

        public List<ViewableDocument> ComputeViewContext()
        {
            var docModels = Autodesk.Pelvotor.Api.Application.MainDocument.Models;

            // We don't use ModelUtils.IsModelVisible here because we need to include health
            // warnings.
            var ids = docModels
                .Where(x => !docModels.IsHidden(new List<ModelItem> { x.RootItem }))
                .Select(x => ModelUtils.IdForModel(x))
                .ToList();

            // GetViewableDocuments will give us the visible records, including "no bim360 data"
            // records.
            return _modelStore.GetViewableDocuments(ids);
        }

        public ModelRecord GetModelRecord(Model model)
        {
            return _modelStore.GetModelRecord(ModelUtils.IdForModel(model));
        }

        public ModelRecord GetModelRecord(string modelId)
        {
            return _modelStore.GetModelRecord(modelId);
        }

        public string GetRegion()
        {
            // Uses the first valid account id; when there is none, FirstOrDefault passes null to
            // AdminService.
            return AdminService.GetRegion(_modelStore.ValidAccountIds().FirstOrDefault());
        }
        #endregion // Common Interaction Routines

        #region BIM360 properties
        public bool AppendEnabled { get; private set; }
        public void ComputeAppendEnabled()
        {
            // GetModels refreshes the model store as a side effect, so calling this also updates
            // the records.
            var models = Instance.Application.GetModels();
            // Appending is enabled only when the refreshed collection has a non-empty ModelSetId.
            AppendEnabled = !string.IsNullOrEmpty(models.ModelSetId);
        }
        #endregion // BIM360 properties

        #region Skipped Models properties
        public bool SkippedModelsEnabled => true;
        #endregion // Skipped Model Properties

        public async Task<string> GetAppStoreVersion()
        {
            try
            {
                string reqUri = (Common.Utils.ApiHostSetting ?? "https://apps.autodesk.com") + "/api/v1/apps?isDetail=true&store=NAVIS";
                HttpResponseMessage response = await Nwi.Common.Utils.HttpClient.GetAsync(new Uri(reqUri)).ConfigureAwait(false);
                // A non-success status throws here, and the catch below turns it into a logged
                // null.
                response.EnsureSuccessStatusCode();
                var resJsonString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                JArray resJson = JArray.Parse(resJsonString);
                foreach (var item in resJson)
                {
                    // The first listing entry whose app_id matches wins, and its app_version is
                    // returned as a string.
                    if (item.SelectToken("app_id").ToString() == _appStoreId)
                    {
                        return item.SelectToken("app_version").ToString();
                    }
                }
                // Reaching this point means the listing had no matching entry; the caller receives
                // null.
                Instance.Application.LogLine("Cannot find add-in on App Store.");
                return null;
            }
            catch (Exception e)
            {
                Instance.Application.LogLine(string.Format("Failed to get App Store version. {0}", e));
                return null;
            }
        }

        /// <summary>
        /// The first read builds the instance, whose constructor also creates the ModelStore; every
        /// later read returns that same object.
        /// </summary>
        public static BrowserApplication Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BrowserApplication();
                }
                return _instance;
            }
        }
    }
}
