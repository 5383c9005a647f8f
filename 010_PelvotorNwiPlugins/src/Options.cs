/*
 * Registers the add-in's user options with the host option store, reads them back through
 * properties, and removes them again. Initialise must run before any getter, since every property
 * reads a path that Initialise defines, and Terminate undefines those same paths. Paths are built
 * from two root strings, with nested sets joined by dots. Colours are stored as nested sets of
 * red, green and blue floats. The stored server choice drives GetHost when it builds the service
 * address, and one shared instance is reached through Instance.
 */
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.ApplicationParts;
using Autodesk.Pelvotor.Api.Interop;
using Autodesk.Pelvotor.Api.Plugins;

namespace Pelvotor.Nwi.Plugins
{
    public class Options
    {
        private bool _defaultDebuggingEnabled = false;
        private bool _defaultShowAllFiles = false;

        /// <summary>
        /// Options under this root are all defined with the admin flag except the clash-issue
        /// highlighting switch.
        /// </summary>
        private static string s_hiddenOptionsRoot = "tools.bim360issues";
        /// <summary>
        /// Root for the visible option group; Initialise gives it a title string and a help id.
        /// </summary>
        private static string s_normalOptionsRoot = "tools.coordination";

        /// <summary>
        /// Instance fields holding full option paths; a plain root is joined with a dot and a leaf
        /// name, so this one becomes "tools.bim360issues.debugging_enabled".
        /// </summary>
        private string _optionBrowserDebuggingEnabled = $"{Options.s_hiddenOptionsRoot}.debugging_enabled";
        private string _optionUIServer = $"{Options.s_hiddenOptionsRoot}.ui_server";
        private string _optionShowAllFiles = $"{Options.s_hiddenOptionsRoot}.show_all_files";
        private string _optionCreateClashIssuesWithModelCoordinationHighlighting = $"{Options.s_hiddenOptionsRoot}.create_clash_issues_with_model_coordination_highlighting";
        private bool _defaultCreateClashIssuesWithModelCoordinationHighlighting = true;

        private static string _optionCullRadius = $"{Options.s_normalOptionsRoot}.cull_radius";

        private static string _optionClashHighlighting = $"{Options.s_normalOptionsRoot}.clash_highlighting";
        private static string _clashHighlightingEnabledName = "enable";
        private bool _defaultClashHighlightingEnabled = true;
        private static string _clashHighlightingPrimaryColorName = "primary_color";
        private Autodesk.Pelvotor.Api.Color _defaultClashHighlightingPrimaryColor
          = new Autodesk.Pelvotor.Api.Color(1.0, 0.25, 0.25);
        private static string _clashHighlightingSecondaryColorName = "secondary_color";
        private Autodesk.Pelvotor.Api.Color _defaultClashHighlightingSecondaryColor
          = new Autodesk.Pelvotor.Api.Color(0.25, 1.0, 0.2);

        private static string _optionStatusSyncing = $"{Options.s_normalOptionsRoot}.status_syncing";
        private static string _statusSyncingEnabledName = "enable";
        private bool _defaultStatusSyncingEnabled = true;

        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        private static Options _instance;

        /// <summary>
        /// Defines every option and its display strings. It must run once before any property
        /// getter, and Terminate undoes the option definitions it makes.
        /// </summary>
        public void Initialise()
        {
            // The lookup of index 0 guards the loop, so running Initialise again does not register
            // the server names a second time.
            if (string.IsNullOrEmpty(LcUResource.FindString("nwissues-options-server:0")))
            {
                // Each ServerSelect value is stored as an indexed string under
                // "nwissues-options-server", the same key that the name option below and
                // SelectedServer use.
                foreach (int value in System.Enum.GetValues(typeof(ServerSelect)))
                {
                    LcUResource.AddEnumString("nwissues-options-server", value, System.Enum.GetName(typeof(ServerSelect), value));
                }
            }

            LcUOption.DefineBoolean(this._optionBrowserDebuggingEnabled, this._defaultDebuggingEnabled, LcUOptionSetProfile.eDefaultProfile, LcUOptionSetFlag.eAdmin);

            LcUOption.DefineBoolean(this._optionShowAllFiles, this._defaultShowAllFiles, LcUOptionSetProfile.eDefaultProfile, LcUOptionSetFlag.eAdmin);

            // The server option holds a named constant whose default index is 0, the first enum
            // entry registered above.
            LcUOption.DefineName(this._optionUIServer, new NamedConstant(0, "nwissues-options-server"), LcUOptionSetProfile.eDefaultProfile, LcUOptionSetFlag.eAdmin);

            // Unlike the other hidden options, this one has no admin flag.
            LcUOption.DefineBoolean(this._optionCreateClashIssuesWithModelCoordinationHighlighting, this._defaultCreateClashIssuesWithModelCoordinationHighlighting, LcUOptionSetProfile.eDefaultProfile);

            WatcherPlugin plugin = WatcherPlugin.Instance;

            // Each display string is stored under the option path with an "lcuopt." prefix, so
            // these keys must change whenever an option path changes.
            LcUResource.AddString("lcuopt." + Options.s_normalOptionsRoot, plugin.GetString("options.title"));
            LcUResource.AddString("lcuopt." + Options._optionCullRadius, plugin.GetString("options.cull_radius"));
            LcUResource.AddString("lcuopt." + Options._optionClashHighlighting, plugin.GetString("options.clash_highlighting"));
            LcUResource.AddString("lcuopt." + Options._optionClashHighlighting + "." + Options._clashHighlightingEnabledName, plugin.GetString("options.clash_highlighting.enable"));
            LcUResource.AddString("lcuopt." + Options._optionClashHighlighting + "." + Options._clashHighlightingPrimaryColorName, plugin.GetString("options.clash_highlighting.primary_color"));
            LcUResource.AddString("lcuopt." + Options._optionClashHighlighting + "." + Options._clashHighlightingSecondaryColorName, plugin.GetString("options.clash_highlighting.secondary_color"));

            LcUResource.AddString("lcuopt." + Options._optionStatusSyncing, plugin.GetString("options.status_syncing"));
            LcUResource.AddString("lcuopt." + Options._optionStatusSyncing + "." + Options._statusSyncingEnabledName, plugin.GetString("options.status_syncing.enable"));

            // Cull radius is a top-level linear float with a default of 0.0. It has no set of its
            // own, and CullRadius reads it directly.
            LcUOption.DefineLinearFloat(Options._optionCullRadius, 0.0);

            LcUExOptionSet clashHighlighting = new LcUExOptionSet();
            // Members are defined on the set before it is attached with DefineSet, so the set is
            // complete when it is registered.
            clashHighlighting.SetMyFlags(LcUOptionSetMyFlag.eOnlyMyMembers);
            clashHighlighting.DefineBoolean(Options._clashHighlightingEnabledName, this._defaultClashHighlightingEnabled);
            this.DefineColorOption(
              clashHighlighting,
              Options._clashHighlightingPrimaryColorName,
              this._defaultClashHighlightingPrimaryColor,
              LcUOptionSetProfile.eGlobalProfile);
            this.DefineColorOption(
              clashHighlighting,
              Options._clashHighlightingSecondaryColorName,
              this._defaultClashHighlightingSecondaryColor,
              LcUOptionSetProfile.eGlobalProfile);
            // Attaching the set at this path lets the nested names resolve as
            // "tools.coordination.clash_highlighting.enable", ".primary_color" and
            // ".secondary_color".
            LcUOption.DefineSet(
              Options._optionClashHighlighting,
              clashHighlighting,
              LcUOptionSetProfile.eGlobalProfile,
              LcUOptionSetFlag.eOptional);

            LcUExOptionSet statusSyncing = new LcUExOptionSet();
            statusSyncing.SetMyFlags(LcUOptionSetMyFlag.eOnlyMyMembers);
            statusSyncing.DefineBoolean(Options._statusSyncingEnabledName, this._defaultStatusSyncingEnabled);
            LcUOption.DefineSet(
              Options._optionStatusSyncing,
              statusSyncing,
              LcUOptionSetProfile.eGlobalProfile,
              LcUOptionSetFlag.eOptional);

            LcUOption.SetHelpIdForSet(Options.s_normalOptionsRoot, "OPTION_TOOLS_COORD_ISSUES_ADDIN");
        }

        /// <summary>
        /// Undefines every path that Initialise defined. Nested colour and enable entries go with
        /// their parent sets, and the registered resource strings are left in place.
        /// </summary>
        public void Terminate()
        {
            LcUOption.Undefine(Options._optionCullRadius);

            LcUOption.Undefine(Options._optionStatusSyncing);

            LcUOption.Undefine(Options._optionClashHighlighting);

            LcUOption.Undefine(this._optionCreateClashIssuesWithModelCoordinationHighlighting);
            LcUOption.Undefine(this._optionUIServer);
            LcUOption.Undefine(this._optionShowAllFiles);
            LcUOption.Undefine(this._optionBrowserDebuggingEnabled);
        }

        /// <summary>
        /// Builds a set of three floats named red, green and blue from the colour's components and
        /// registers it with the "color" tag. With a null parent it becomes a top-level option at
        /// name; otherwise it is nested inside parent.
        /// </summary>
        public void DefineColorOption(LcUExOptionSet parent, string name, Autodesk.Pelvotor.Api.Color defaultValue, LcUOptionSetProfile profile)
        {
            LcUExOptionSet set = new LcUExOptionSet();
            set.SetMyFlags(LcUOptionSetMyFlag.eOnlyMyMembers);
            set.DefineFloat("red", defaultValue.R);
            set.DefineFloat("green", defaultValue.G);
            set.DefineFloat("blue", defaultValue.B);

            if (parent != null)
            {
                parent.DefineSet(name, set, profile, LcUOptionSetFlag.eOptional, "color");
            }
            else
            {
                LcUOption.DefineSet(name, set, profile, LcUOptionSetFlag.eOptional, "color");
            }
        }

        /// <summary>
        /// The path must name a set made by DefineColorOption. For example, the primary colour path
        /// holds 1.0, 0.25 and 0.25, which come back as the same Color. A new lock is created for
        /// each read.
        /// </summary>
        public Autodesk.Pelvotor.Api.Color GetColorOption(string path)
        {
            LcUOptionLock @lock = new LcUOptionLock();
            LcUOptionSet set = LcUOption.GetSet(path, @lock);
            return new Autodesk.Pelvotor.Api.Color(set.GetFloat("red"), set.GetFloat("green"), set.GetFloat("blue"));
        }

        public bool ModelCoordinationSupport
        {
            get
            {
                ApplicationVersion version = Autodesk.Pelvotor.Api.Application.Version;
                // True for runtime 17.2 and later 17.x releases and for any 18 or above. Runtime
                // 17.1 and anything 16 or below give false.
                return (version.RuntimeMajor == 17 && version.RuntimeMinor >= 2)
                  || (version.RuntimeMajor >= 18);
            }
        }

        public bool DebuggingEnabled
        {
            get
            {
                return LcUOption.GetBoolean(this._optionBrowserDebuggingEnabled);
            }
        }

        public bool ShowAllFiles
        {
            get
            {
                return LcUOption.GetBoolean(this._optionShowAllFiles);
            }
        }

        public bool CreateClashIssuesWithModelCoordinationHighlighting
        {
            get
            {
                return LcUOption.GetBoolean(this._optionCreateClashIssuesWithModelCoordinationHighlighting);
            }
        }

        public double CullRadius
        {
            get
            {
                return LcUOption.GetLinearFloat(Options._optionCullRadius);
            }
        }

        public bool ClashHighlightingEnabled
        {
            get
            {
                // Reads the boolean "tools.coordination.clash_highlighting.enable" from inside the
                // set.
                return LcUOption.GetBoolean(Options._optionClashHighlighting + "." + Options._clashHighlightingEnabledName);
            }
        }

        public Autodesk.Pelvotor.Api.Color ClashHighlightingPrimaryColor
        {
            get
            {
                return GetColorOption(Options._optionClashHighlighting + "." + Options._clashHighlightingPrimaryColorName);
            }
        }

        public Autodesk.Pelvotor.Api.Color ClashHighlightingSecondaryColor
        {
            get
            {
                return GetColorOption(Options._optionClashHighlighting + "." + Options._clashHighlightingSecondaryColorName);
            }
        }

        public bool StatusSyncingEnabled
        {
            get
            {
                return LcUOption.GetBoolean(Options._optionStatusSyncing + "." + Options._statusSyncingEnabledName);
            }
        }

        /// <summary>
        /// Adds 2003 to the API major version, so an ApiMajor of 20 gives 2023.
        /// </summary>
        public int PelvotorReleaseNumber
        {
            get
            {
                return 2003 + Autodesk.Pelvotor.Api.Application.Version.ApiMajor;
            }
        }

        public ServerSelect SelectedServer
        {
            get
            {
                // The pointer value of the stored named constant is the index registered in
                // Initialise, which is the enum's numeric value, so the cast returns the chosen
                // ServerSelect.
                return (ServerSelect)LcUOption.GetName(this._optionUIServer).GetPtr().Value;
            }
        }

        /// <summary>
        /// Maps the server type to a flag that is true only for Production.
        /// </summary>
        public HostConfig GetHost(ServerType ssoServer)
        {
            return GetHost(ssoServer == ServerType.Production);
        }

        /// <summary>
        /// Inserts an environment suffix into the service address pattern based on the stored
        /// server choice. The production flag only matters for Default.
        /// </summary>
        public HostConfig GetHost(bool isProduction)
        {
            HostConfig host = new HostConfig();
            string urlFormat = "https://issues-service{0}.example/";
            string env = "";

            // The label is the enum name of the chosen server, set before the switch; only the
            // Local case replaces it.
            host.Label = SelectedServer.ToString();

            switch (SelectedServer)
            {
                case ServerSelect.Default:
                    if (!isProduction) { env = "-staging"; }
                    break;
                case ServerSelect.Staging:
                    env = "-staging"; break;
                case ServerSelect.QA:
                    env = "-qa"; break;
                case ServerSelect.Dev:
                    env = "-dev"; break;
                case ServerSelect.Local:
                    // Local returns its own config, so the address pattern is never applied.
                    return new HostConfig()
                    {
                        Url = "https://local-issues-service.example/",
                        Label = "local-server"
                    };
            }
            host.Url = string.Format(urlFormat, env);

            return host;
        }

        /// <summary>
        /// Created on first read, after which every caller shares the same object and its option
        /// paths.
        /// </summary>
        public static Options Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Options();
                }
                return _instance;
            }
        }
    }
}
