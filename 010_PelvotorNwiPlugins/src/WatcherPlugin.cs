/*
 * Keeps the plugin in step with the host application's lifecycle by subscribing to its events.
 * OnLoaded attaches the application-level handlers and registers the AccInterface. Document
 * changes move the per-document handlers from the outgoing main document to the incoming one. GUI
 * creation and destruction attach and detach the GUI handlers and start and stop
 * UpdateClashIssuesWatcher. Model collection changes only set _requireRefresh, and the next Idle
 * event does the work, so a burst of changes causes one refresh. Caches are cleared on file
 * updates, on sign-in or server changes, and when the last model passing ModelUrl.IsValid goes
 * away. After the GUI is created, the plugin compares the app store version with this assembly's
 * version and may offer an update.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;

using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Plugins;
using Autodesk.Pelvotor.Api.Interop;
using Pelvotor.Nwi.Common;

namespace Pelvotor.Nwi.Plugins
{
    [Plugin("Nwi.WatcherPlugin", "ADSK"),
    Strings("Nwi.WatcherPlugin.name")]
    public class WatcherPlugin : EventWatcherPlugin
    {
        /// <summary>
        /// Set by Gui_Closing and never cleared in this class, so once a close has begun AppEnabled
        /// stays false for this instance even if the close is cancelled.
        /// </summary>
        private bool _guiClosingCalled;

        /// <summary>
        /// Set by Models_CollectionChanged and consumed by Application_Idle, which clears it before
        /// doing the work, so one refresh covers every change since the last idle.
        /// </summary>
        private bool _requireRefresh;
		/// <summary>
		/// Result of IsAnySvfModelLoaded at the previous collection change, so caches are cleared
		/// only on the change from some such model to none. It starts false, so the first change
		/// never clears them.
		/// </summary>
		private bool _lastIsAnySvfModelLoaded;

		/// <summary>
		/// Stores itself in the static _instance that Instance returns, and creates the
		/// AccInterface that OnLoaded later registers.
		/// </summary>
		public WatcherPlugin()
        {
            _instance = this;
            AccInterface = new AccInterface();
        }

        #region Application management

        // this method gets called when Pelvotor is loaded
        //
        public override void OnLoaded()
        {
            // Options are initialised before any handler is attached; OnUnloading terminates them
            // only after every handler is removed.
            Options.Instance.Initialise();

			Autodesk.Pelvotor.Api.Application.Idle += Application_Idle;
			Autodesk.Pelvotor.Api.Application.MainDocumentChanged += OnMainDocumentChanged;
            Autodesk.Pelvotor.Api.Application.MainDocumentChanging += OnMainDocumentChanging;
            Autodesk.Pelvotor.Api.Application.GuiCreated += Application_GuiCreated;
			Autodesk.Pelvotor.Api.Application.GuiDestroying += Application_GuiDestroying;

            // Registers this plugin's AccInterface with the interop layer; OnUnloading resets the
            // registration to null.
            Autodesk.Pelvotor.Api.Interop.LcAccInterface.Set(AccInterface);

            // Logging the product name and file version is best effort: any exception is swallowed
            // so loading continues.
            try
            {
                string productName = BrowserApplication.Instance.StringProvider.GetString("ProgramName");
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                string version = fileVersionInfo.FileVersion;

                BrowserApplication.Instance.Application.LogLine($"Loaded {productName} {version}");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Raised for each scene load in the current main document; passes the loaded model to
        /// AccInterface.LoadAdditionalModelData.
        /// </summary>
        private void Models_SceneLoaded(object sender, SceneLoadedEventArgs e)
		{
            AccInterface.LoadAdditionalModelData(e.Model);
        }

		// this method gets called when Pelvotor unloads or the plugin is unloaded
		//
		public override void OnUnloading()
        {
            Autodesk.Pelvotor.Api.Interop.LcAccInterface.Set(null);
			// Detaches the open document's handlers, as a change of document would.
			OnMainDocumentChanging(this, EventArgs.Empty);
			// Application-level handlers are removed in the reverse of the order OnLoaded added
			// them, and Options are terminated last.
			Autodesk.Pelvotor.Api.Application.GuiDestroying -= Application_GuiDestroying;
			Autodesk.Pelvotor.Api.Application.GuiCreated -= Application_GuiCreated;
			Autodesk.Pelvotor.Api.Application.MainDocumentChanging -= OnMainDocumentChanging;
			Autodesk.Pelvotor.Api.Application.MainDocumentChanged -= OnMainDocumentChanged;
			Autodesk.Pelvotor.Api.Application.Idle -= Application_Idle;
            Options.Instance.Terminate();
        }

		/// <summary>
		/// Runs on every idle event but does work only when _requireRefresh is set. Clearing the
		/// flag first means a collection change raised during the refresh schedules another pass.
		/// </summary>
		private void Application_Idle(object sender, EventArgs ea)
		{
			if (_requireRefresh)
			{
				_requireRefresh = false;
				BrowserApplication.Instance.ComputeAppendEnabled();
				BrowserDockPanePlugin.Instance?.RefreshPageContents();
			}
		}

		/// <summary>
		/// Attaches the per-document handlers when a main document exists, then reloads the dock
		/// pane page only while AppEnabled holds, so no load happens once a GUI close has begun or
		/// without a document.
		/// </summary>
		private void OnMainDocumentChanged(object sender, EventArgs args)
        {
            // To detect changes to the model we must subscribe to Collection Changed
            // event of Models and not the FileNames collection directly.
            if (Autodesk.Pelvotor.Api.Application.MainDocument != null)
            {
                Autodesk.Pelvotor.Api.Application.MainDocument.Models.CollectionChanged += Models_CollectionChanged;
                Autodesk.Pelvotor.Api.Application.MainDocument.Models.SceneLoaded += Models_SceneLoaded;
                Autodesk.Pelvotor.Api.Application.MainDocument.FilesUpdating += MainDocument_FilesUpdating;
            }
            if (AppEnabled)
            {
                BrowserDockPanePlugin.Instance?.LoadPage();
            }
        }

        /// <summary>
        /// Removes the handlers from the outgoing main document, so each document carries them only
        /// while it is main and the next OnMainDocumentChanged does not stack a second
        /// subscription. OnUnloading also calls it.
        /// </summary>
        private void OnMainDocumentChanging(object sender, EventArgs args)
        {
            if (Autodesk.Pelvotor.Api.Application.MainDocument != null)
            {
                Autodesk.Pelvotor.Api.Application.MainDocument.Models.CollectionChanged -= Models_CollectionChanged;
                Autodesk.Pelvotor.Api.Application.MainDocument.Models.SceneLoaded -= Models_SceneLoaded;
				Autodesk.Pelvotor.Api.Application.MainDocument.FilesUpdating -= MainDocument_FilesUpdating;
			}
        }

        /// <summary>
        /// Any file update clears the cached model sets. When the SVF protocol plugin instance
        /// exists, its cached URL data is cleared too.
        /// </summary>
        private void MainDocument_FilesUpdating(object sender, FileUpdateEventArgs e)
        {
            ModelSetService.ClearCache();
            if (SvfFileProtocolPlugin.Instance != null)
            {
                SvfFileProtocolPlugin.Instance.ClearUrlDataCache();
            }
        }

        /// <summary>
        /// Returns true at the first model whose FileName passes ModelUrl.IsValid, and false for an
        /// empty collection. Its only caller is Models_CollectionChanged, which is attached only to
        /// a non-null main document.
        /// </summary>
        private bool IsAnySvfModelLoaded()
		{
			foreach (Autodesk.Pelvotor.Api.Model model in Autodesk.Pelvotor.Api.Application.MainDocument.Models)
			{
				if (ModelUrl.IsValid(model.FileName))
				{
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Example: with one valid-URL model loaded, the last flag is true. When that model is
        /// removed the check returns false, so the model set and AccInterface caches are cleared
        /// once. The flag then becomes false, so later changes with no such model clear nothing.
        /// </summary>
        private void Models_CollectionChanged(object sender, EventArgs e)
        {
			_requireRefresh = true;
			var anySvfModelLoaded = IsAnySvfModelLoaded();
			if (!anySvfModelLoaded && _lastIsAnySvfModelLoaded)
			{
				ModelSetService.ClearCache();
				AccInterface.ClearCache();
			}
			_lastIsAnySvfModelLoaded = anySvfModelLoaded;
		}

		// when the Gui is created we subscribe to the Closing event
        private void Application_GuiCreated(object sender, EventArgs e)
        {
            // Three sign-in related GUI events share one handler; Application_GuiDestroying undoes
            // all four subscriptions.
            Autodesk.Pelvotor.Api.Application.Gui.Closing += Gui_Closing;
            Autodesk.Pelvotor.Api.Application.Gui.SignedIn += Gui_SignInChanged;
            Autodesk.Pelvotor.Api.Application.Gui.SignedOut += Gui_SignInChanged;
            Autodesk.Pelvotor.Api.Application.Gui.ServerTypeChanged += Gui_SignInChanged;
            // The clash issue watcher runs only between GUI creation and GUI destruction.
            UpdateClashIssuesWatcher.Instance.Start();
            BrowserDockPanePlugin.Instance?.LoadPage();
            // The task is discarded, so GUI creation does not wait on the store lookup and nothing
            // here observes an exception from it.
            _ = ShowAppStoreStatus();
        }

        /// <summary>
        /// Offers an update only when the store returns a non-empty version that differs from this
        /// assembly's file version, ignoring case, and is not the version recorded in
        /// IgnoreVersion.txt. Example: the store reports A and the assembly is B. If the file holds
        /// A, the method returns; if it holds another version C, the file is deleted and the dialog
        /// follows after the delay.
        /// </summary>
        private async Task ShowAppStoreStatus()
        {
            var appStoreVersion = await BrowserApplication.Instance.GetAppStoreVersion();
            if(!string.IsNullOrEmpty(appStoreVersion))
            {
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                string version = fileVersionInfo.FileVersion;
                if (appStoreVersion.ToLower() != version.ToLower())
                {
                    // check to see if ignoring this version
                    var filePath = Path.Combine(BrowserApplication.Instance.CachePath, "IgnoreVersion.txt");
                    // An ignore file that cannot be read, is empty, or names another version is
                    // deleted, so a new "Don't show again" choice can be recorded.
                    if(File.Exists(filePath))
                    {
                        string ignoreVersion = null;
                        try
                        {
                            ignoreVersion = File.ReadAllText(filePath).Trim();
                        }
                        catch(Exception e)
                        {
                            BrowserApplication.Instance.Application.LogLine(string.Format("Failed to read {0}: {1}", filePath, e));
                        }
                        if (!string.IsNullOrEmpty(ignoreVersion) && (ignoreVersion.ToLower() == appStoreVersion.ToLower()))
                        {
                            return; // if ignoring this version do not continue
                        }
                        try { File.Delete(filePath); }
                        catch (Exception e)
                        {
                            BrowserApplication.Instance.Application.LogLine(string.Format("Failed to delete {0}: {1}", filePath, e));
                        }
                    }

                    await Task.Delay(3000);

                    // filePath is passed even when the file was just deleted or never existed,
                    // because OfferUpdate creates it if the user chooses "Don't show again".
                    OfferUpdate(filePath, appStoreVersion);
                }
            }
        }

        /// <summary>
        /// Shows UpdateDlg (WPF): Yes opens the store page, "Don't show again" records the
        /// version in filePath. Kept out of ShowAppStoreStatus so that its state machine holds no
        /// WPF type and the check runs up to here on a host without WPF.
        /// </summary>
        private void OfferUpdate(string filePath, string appStoreVersion)
        {
            // display a message box asking if to launch app Store
            var updateDlg = new UpdateDlg();
            // Setting Owner to the main window's handle parents the WPF dialog to the host window,
            // so ShowDialog is modal over it.
            WindowInteropHelper interopHelper = new WindowInteropHelper(updateDlg)
            {
                Owner = Autodesk.Pelvotor.Api.Application.Gui.MainWindow.Handle
            };
            var result = updateDlg.ShowDialog();
            // ShowDialog returns a nullable bool; only true launches the store, and false or null
            // fall through to the "Don't show again" check.
            if (result == true)
            {
                BrowserApplication.Instance.LaunchAppStore();
            }
            else if (updateDlg.DontShowAgain)
            {
                try
                {
                    // Creates the cache directory if it is missing, then writes the store version
                    // that ShowAppStoreStatus later compares case-insensitively.
                    var appDataDirectory = Path.GetDirectoryName(filePath);
                    if (!Directory.Exists(appDataDirectory))
                    {
                        Directory.CreateDirectory(appDataDirectory);
                    }
                    File.WriteAllText(filePath, appStoreVersion);
                }
                catch(Exception e)
                {
                    BrowserApplication.Instance.Application.LogLine(string.Format("Failed to write {0}: {1}", filePath, e));
                }
            }
        }

        // we record if Gui.Close() has been called because if we use a Gui.Closing
        // handler to unsubscribe it does not get called if you interrupt the Close()
        // in progress by cancelling any of its sub-operations, eg. saves
        //
        private void Gui_Closing(object sender, CancelEventArgs e)
        {
            _guiClosingCalled = true;
        }

        // when the Gui is destroyed we unsubscribe from the Gui.Closing event
		//
		private void Application_GuiDestroying(object sender, EventArgs e)
        {
            // Stops the watcher first, then removes the GUI handlers in the reverse of the order
            // Application_GuiCreated added them.
            UpdateClashIssuesWatcher.Instance.Stop();
            Autodesk.Pelvotor.Api.Application.Gui.ServerTypeChanged -= Gui_SignInChanged;
			Autodesk.Pelvotor.Api.Application.Gui.SignedOut -= Gui_SignInChanged;
			Autodesk.Pelvotor.Api.Application.Gui.SignedIn -= Gui_SignInChanged;
            Autodesk.Pelvotor.Api.Application.Gui.Closing -= Gui_Closing;
        }

        /// <summary>
        /// Sign-in, sign-out and server type changes all clear the admin scopes and ACM session
        /// caches. The page reload is skipped while BrowserApplication.IsInExplicitSignIn returns
        /// true.
        /// </summary>
        private void Gui_SignInChanged(object sender, EventArgs e)
        {
            AdminService.ClearScopesCache();
            AcmSession.ClearCache();
            if (!BrowserApplication.Instance.IsInExplicitSignIn())
            {
                BrowserDockPanePlugin.Instance?.ReloadPage();
            }
        }

        #endregion

        #region WatcherPlugin instance and static management

        // This method returns true if Pelvotor is open, a document is loaded and the Gui exists
        //
        public bool AppEnabled => !_guiClosingCalled
            && (Autodesk.Pelvotor.Api.Application.MainDocument != null)
            && (Autodesk.Pelvotor.Api.Application.Gui != null);

        /// <summary>
        /// Returns the most recently constructed plugin; it is null until the constructor has run.
        /// </summary>
        public static WatcherPlugin Instance => _instance;
        /// <summary>
        /// Created in the constructor, registered with LcAccInterface in OnLoaded, and given
        /// scene-load data and cache clears by the handlers above.
        /// </summary>
        internal AccInterface AccInterface { get; private set; }
        private static WatcherPlugin _instance;

        #endregion
    }
}
