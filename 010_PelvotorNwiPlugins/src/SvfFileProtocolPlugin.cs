/*
 * Presents model-set derivative files reached through the nwbim360 and nwacc URL schemes as remote
 * files that Pelvotor can open. GetFileInfo parses an .svf model URL, fetches and caches the model
 * set's models (optionally filtered to a view), resolves the viewable's derivative URL from its
 * bubble, reads its size with a HEAD request, and stores the result in the per-URL cache.
 * OpenFile, TryResolveRelative and TryGetDisplayName then read that cache, and OpenFile queues the
 * model in `_incoming`. When the model appears in the document, Models_CollectionChanged applies
 * its transform and loads grids and levels. On idle, PostProcess appends the set's remaining
 * models, and all caches are cleared once no model URL is loaded.
 */
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Plugins;
using Autodesk.Pelvotor.Api.Interop;
using Autodesk.Pelvotor.Api.DocumentParts;
using Pelvotor.Nwi.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Threading.Tasks;

namespace Pelvotor.Nwi.Plugins {

  /// <summary>
  /// Registered with Pelvotor as a file protocol plugin; OnLoaded publishes the loaded plugin
  /// through Instance and OnUnloading clears it.
  /// </summary>
  [Plugin("Nwi.SvfFileProtocolPlugin", "ADSK")]
  public class SvfFileProtocolPlugin : FileProtocolPlugin {

    // Singleton instance.
    public static SvfFileProtocolPlugin Instance { get; private set; } = null;

    /// <summary>
    /// Model sets already fetched by GetFileInfo, keyed by model set id, so later models of the
    /// same set skip the service call.
    /// </summary>
    private Dictionary<Guid, ModelsData> _modelsDataCache = new Dictionary<Guid, ModelsData>();

    // Cache of url to cache data for Pelvotor file protocols.
    private Dictionary<string, UrlCacheData> _urlCache = new Dictionary<string, UrlCacheData>();

    // List of ModelData for models being opened.
    // Each is removed once its model appears in the document and its transform and grids are applied.
    private List<ModelData> _incoming = new List<ModelData>();

    // Urns of the AEC model data for which we have loaded grids and levels.
    private HashSet<string> _loadedGrids = new HashSet<string>();

    /// <summary>
    /// Scopes from the most recent GetFileInfo call on an .svf URL; later OpenFile handles and HEAD
    /// size requests send them, so each call overwrites what those use.
    /// </summary>
    private String _acmScopes = null;

    /// <summary>
    /// True only while PostProcess appends files, so the GetFileInfo calls that appending triggers
    /// do not queue another postprocess.
    /// </summary>
    bool _openingFromOnIdle = false;

    /// <summary>
    /// FIFO work run one item per Idle event; a tag may appear at most once in the queue (see
    /// EnqueuePendingAction).
    /// </summary>
    private Queue<PendingAction> _pendingActions = new Queue<PendingAction>();
    private class PendingAction {
      public Action Action;
      public string Tag;
    }

    // The file extension for SVF files.
    private static readonly string SVF_EXT = ".svf";

    // Url scheme constants.
    private static readonly string HTTPS_TAG = "https://";
    /// <summary>
    /// Only this scheme is swapped for https in ToHttps and restored in FromHttps.
    /// </summary>
    private static readonly string SCHEME_TAG = "nwbim360://";
    private static readonly string[] SUPPORTED_SCHEMES = new string[] { "nwbim360", "nwacc" };

    // Name of the add-in plugin used for loading grids and levels into Pelvotor.
    private static readonly string GRID_IMPORT_PLUGIN_NAME = "NativeExportPluginAdaptor_bim::GridImportPlugin_Import.Pelvotor";

    /// <summary>
    /// Remote, with no cache of its own, opened directly and without whole-file get/put; reads go
    /// through the handle OpenFile returns.
    /// </summary>
    public override bool IsRemote { get { return true; } }
    public override bool SupportsOwnCache { get { return false; } }
    public override bool SupportsDirectOpen { get { return true; } }
    public override bool SupportsGetPut { get { return false; } }
    public override IEnumerable<string> SupportedSchemes { get { return SUPPORTED_SCHEMES; } }

    /// <summary>
    /// Whole-file transfer and absolute resolution are declined by returning false, consistent with
    /// SupportsGetPut being false.
    /// </summary>
    public override bool GetFile(System.Uri uri, string localPath, Autodesk.Pelvotor.Api.Progress progress) { return false; }
    public override bool TryResolveAbsolute(string originalParent, string originalChild, string resolvedParent, out string resolvedChild) { resolvedChild = null; return false; }
    public override bool PutFile(string localPath, System.Uri uri, Autodesk.Pelvotor.Api.Progress progress) { return false; }
    public override bool GetFileToCache(System.Uri uri, Autodesk.Pelvotor.Api.Progress progress, out string cachePath) { cachePath = null; return false; }

    /// <summary>
    /// Subscribes the application events this plugin relies on, caps concurrent HTTP connections
    /// per host at 4, and publishes Instance last.
    /// </summary>
    protected override void OnLoaded() {
      Worker.Initialise();
      Autodesk.Pelvotor.Api.Application.FileInteractiveResolving += Application_FileInteractiveResolving;
      Autodesk.Pelvotor.Api.Application.Idle += Application_Idle;
      Autodesk.Pelvotor.Api.Application.MainDocumentChanged += Application_MainDocumentChanged;
      Autodesk.Pelvotor.Api.Application.MainDocumentChanging += Application_MainDocumentChanging;
      Autodesk.Pelvotor.Api.Application.ProgressErrorReporting += Application_ProgressErrorReporting;
      ServicePointManager.DefaultConnectionLimit = 4;
      Instance = this;
    }

    /// <summary>
    /// Clears Instance first, then detaches every handler attached in OnLoaded.
    /// </summary>
    protected override void OnUnloading() {
      Instance = null;
      // Detaches the open document's handler, as a change of document would.
      Application_MainDocumentChanging(this, EventArgs.Empty);
      Autodesk.Pelvotor.Api.Application.ProgressErrorReporting -= Application_ProgressErrorReporting;
      Autodesk.Pelvotor.Api.Application.MainDocumentChanging -= Application_MainDocumentChanging;
      Autodesk.Pelvotor.Api.Application.MainDocumentChanged -= Application_MainDocumentChanged;
      Autodesk.Pelvotor.Api.Application.Idle -= Application_Idle;
      Autodesk.Pelvotor.Api.Application.FileInteractiveResolving -= Application_FileInteractiveResolving;
    }

    private void Application_ProgressErrorReporting(object sender, ProgressErrorReportingEventArgs e)
    {
    }

    /// <summary>
    /// Fills size, revision and modification time for an .svf model URL, or only the size for any
    /// other URL. Returns false, with a log line, at each failed step; on success the .svf data is
    /// cached so repeat calls return at once.
    /// </summary>
    public override bool GetFileInfo(Uri uri, FileMetadata info) {

      // Only URLs ending in ".svf" take the model-set path; the else branch handles plain scheme
      // URLs.
      if (uri.ToString().EndsWith(SVF_EXT)) {

        ModelUrl modelConnectUrl;
        if (!ModelUrl.TryFromUrl(uri, out modelConnectUrl)) {
          BrowserApplication.Instance.Application.LogLine($"GetFileInfo returning false. Skipping bad url.  uri = {uri}");
          return false;
        }

        var ssoHost = TokenSource.GetCommonServicesHost();

        // A cache hit returns the stored metadata without any network call.
        UrlCacheData urlCacheData = GetUrlCacheData(uri);
        if (urlCacheData != null) {
          // Already have cached data for this url, so return that.
          info.Size = urlCacheData.Size;
          info.RevisionId = urlCacheData.RevisionId;
          info.ModificationTime = urlCacheData.ModificationTime;
          return true;
        }

        // Skipped when PostProcess itself or the picker is opening files. The tag dedupes, so
        // opening several models before the next Idle still queues a single postprocess.
        if (!_openingFromOnIdle && !BrowserCommandHandlerPlugin.OpeningFromPicker) {
          // Add a postprocessing action for after all FileInteractiveEvents have completed
          // so we can open the remaining models of the set.
          EnqueuePendingAction("postprocess", this.PostProcess);
        }

        // On a cache miss the latest model set version is fetched. If the URL names a view, its
        // models are narrowed to that view's definition.
        if (!_modelsDataCache.TryGetValue(modelConnectUrl.ModelSet, out var modelsData)) {
          try {
            // Retrieve all the model versions for this model set
            var modelSetVersionData = ModelSetService.GetLatestModelSetVersion(modelConnectUrl.Container, modelConnectUrl.ModelSet).Data;
            var models = modelSetVersionData.Models;
            if (modelConnectUrl.ViewId != null) {
              // Runs the async call on the thread pool and blocks for its result, so its
              // continuations never need the calling thread.
              var modelSetViewData = Task.Run(async () => {
                return await Worker.Instance.GetModelSetView(
                  TokenSource.GetToken(),
                  ssoHost,
                  modelConnectUrl.Container,
                  modelConnectUrl.ModelSet,
                  modelConnectUrl.ViewId.Value).ConfigureAwait(false);
              }).Result;
              models = SvfFileProtocolPluginHelper.FilterModelsToView(models, modelSetViewData.Definition);
            }
            // Each model gets a URL that copies host, account, project, container, model set, view
            // and explicit flag from the requested URL, but takes lineage urn and viewable name
            // from the model itself.
            modelsData = new ModelsData() {
              ModelSetId = modelSetVersionData.ModelSetId,
              ModelSetVersion = modelSetVersionData.Version,
              Models = models.Select(m => new ModelData() {
                Url = new ModelUrl() { 
                  Host = modelConnectUrl.Host, 
                  Account = modelConnectUrl.Account, 
                  Project = modelConnectUrl.Project,
                  Container = modelConnectUrl.Container,
                  ModelSet = modelConnectUrl.ModelSet,
                  LineageUrn = m.ModelIdentifier.LineageUrn,
                  ViewableName = m.ModelIdentifier.ViewableName,
                  ViewId = modelConnectUrl.ViewId,
                  IsExplicit = modelConnectUrl.IsExplicit
                },
                Model = m
              }).ToList(),
              IsExplicit = modelConnectUrl.IsExplicit
            };
            // Cached under the id the service returned; TryGetCachedModelData later looks it up by
            // the URL's ModelSet.
            _modelsDataCache.Add(modelsData.ModelSetId, modelsData);
          }
          catch (Exception ex) {
            BrowserApplication.Instance.Application.LogLine($"GetFileInfo returning false. uri = {uri}, exception = {ex}");
            return false;
          }
        }

        // Reached only if the cache held a null entry for this set.
        if (modelsData == null) {
          return false;
        }

        // The url we are opening might not be in the cached models data,
        // in which case we fall back to matching on the lineage urn.
        ModelData modelData = modelsData.Models.FirstOrDefault(m => m.Url.ToString() == modelConnectUrl.ToString());
        // Marks that the URL did not match exactly and a model with the same lineage urn is used
        // instead.
        bool isNewModel = false;
        if (modelData == null) {
          // Not found by url. Now we try comparing lineage urns.
          modelData = modelsData.Models.FirstOrDefault(m => m.Model.ModelIdentifier.LineageUrn == modelConnectUrl.LineageUrn && SvfFileProtocolPluginHelper.HasAppropriateFileName(m.Model.FileName));
          if (modelData == null) {
            BrowserApplication.Instance.Application.LogLine($"GetFileInfo returning false. url is not in set. uri = {uri}");
            return false;
          }
          isNewModel = true;
        }

        // Region, derivative config and scopes are resolved for this account and project before
        // the bubble request, which needs all three.
        var region = AdminService.GetRegion(modelConnectUrl.Account);
        var config = AdminService.GetDerivativeServiceConfig(region, modelData.Model.BubbleUrn);
        _acmScopes = AdminService.GetAcmScopes(modelConnectUrl.Account, modelConnectUrl.Project);

        var getBubbleResponse = Task.Run(async () => {
          return await Worker.Instance.GetBubbleAsync(
          TokenSource.GetToken(),
          ssoHost,
          region,
          config,
          modelData.Model.BubbleUrn,
          _acmScopes).ConfigureAwait(false);
        }).Result;

        // Both a failed status and a null payload abort without caching anything.
        if (getBubbleResponse.Status != ResponseStatus.Success) {
          BrowserApplication.Instance.Application.LogLine($"GetFileInfo returning false. GetFileInfo>>GetBubbleAsync failed. uri = {uri}, exception = {getBubbleResponse.Exception}");
          return false;
        }
        var bubble = getBubbleResponse.Data;
        if (bubble == null) {
          BrowserApplication.Instance.Application.LogLine($"GetFileInfo returning false. Bubble is null. uri = {uri}");
          return false;
        }

        // The viewable is chosen by name within the bubble; its resource urn becomes the
        // derivative URL that OpenFile opens and relative parts resolve against.
        var viewable = Utils.FindViewableInBubble(bubble, modelData.Model.ModelIdentifier.ViewableName);
        if (viewable == null) {
          BrowserApplication.Instance.Application.LogLine($"GetFileInfo returning false. Viewable is null. uri = {uri}");
          return false;
        }
        String svfUrn = Utils.MakeDerivativeServiceUrl(config, viewable.ResourceUrn, null);

        ulong fileSize;
        // The HEAD request sends the scopes just stored in _acmScopes.
        if (!TryGetFileSize(new System.Uri(svfUrn), out fileSize)) {
          BrowserApplication.Instance.Application.LogLine($"GetFileInfo returning false. GetFileInfo>>TryGetFileSize failed. uri = {uri}");
          return false;
        }
        
        // Kept for LoadGridsAndLevels, which runs once the model appears in the document.
        modelData.AecModelData = bubble.AecModelData;

        // The matched entry is cloned under the requested URL and added to the set, so
        // TryGetCachedModelData's exact-URL match in OpenFile finds it.
        if (isNewModel) {
          // We need to add a new modelData for this in case the guessed model is used.
          modelData = modelData.Clone();
          modelData.Url = modelConnectUrl;
          modelsData.Models.Add(modelData);
        }

        UrlCacheData newUrlCacheData = new UrlCacheData();
        newUrlCacheData.DisplayName = modelData.Model.DisplayName;
        newUrlCacheData.SvfUrn = svfUrn;
        // Use the model package revision number as the revision id.
        newUrlCacheData.RevisionId = $"{bubble.RevisionNumber}";
        newUrlCacheData.ModificationTime = modelData.Model.CreateTime.UtcDateTime;
        newUrlCacheData.Size = fileSize;

        // The key is new, because the lookup at the top of the method returned null for it.
        _urlCache.Add(uri.ToString(), newUrlCacheData);
        info.ModificationTime = newUrlCacheData.ModificationTime;
        info.RevisionId = newUrlCacheData.RevisionId;
        info.Size = newUrlCacheData.Size;
      } else {
        // This is the nwbim360 url path. We need a url for the api to get the file size
        // so we simply replace the nwbim360 scheme with https.
        Uri uriPath = Common.Utils.ApiHostSetting != null ? new Uri(ToHttps(uri.ToString())) : new System.UriBuilder(uri) { Scheme = HTTPS_TAG }.Uri;
        ulong fileSize;
        if (!TryGetFileSize(uriPath, out fileSize)) {
          BrowserApplication.Instance.Application.LogLine($"GetFileInfo returning false. GetFileInfo>>TryGetFileSize failed. uri = {uri}");
          return false;
        }
        info.Size = fileSize;
      }

      return true;
    }

    /// <summary>
    /// Imports the AEC grids and levels of a model once per AEC urn. It fetches the AEC JSON, bakes
    /// the model transform and unit scale into "refPointTransformation", writes it to a temporary
    /// file for the grid import add-in, then deletes the file.
    /// </summary>
    private void LoadGridsAndLevels(ModelData modelData, Units modelUnits, Units worldUnits) {
      // Models without AEC data, or whose AEC urn is already loaded, are skipped.
      if (modelData.AecModelData == null || _loadedGrids.Contains(modelData.AecModelData.Urn)) {
        return;
      }

      string gridFolderPath = System.IO.Path.Combine(BrowserApplication.Instance.CachePath, "AecModelDataCache");

      // Invalid filename characters become underscores and any extension is replaced, e.g. "Site:
      // A.rvt" becomes "Site_ A.json".
      string filename = System.IO.Path.ChangeExtension(
        String.Join("_", modelData.AecModelData.DisplayName.Split(System.IO.Path.GetInvalidFileNameChars())),
        ".json");
      // Use the CachePath folder that is unique to each instance.
      string gridFilePath = System.IO.Path.Combine(gridFolderPath, filename);

      try {
        if(!System.IO.Directory.Exists(gridFolderPath)) {
          System.IO.Directory.CreateDirectory(gridFolderPath);
        }

        // Retrieve the AEC metadata
        var ssoHost = TokenSource.GetCommonServicesHost();
        var region = AdminService.GetRegion(modelData.Url.Account);
        var config = AdminService.GetDerivativeServiceConfig(region, modelData.Model.BubbleUrn);
        var acmScopes = AdminService.GetAcmScopes(modelData.Url.Account, modelData.Url.Project);

        var aecJson = Task.Run(async () => {
          return await Worker.Instance.GetDerivativeAsync(
            TokenSource.GetToken(),
            ssoHost,
            region,
            config,
            modelData.AecModelData.Urn,
            acmScopes).ConfigureAwait(false);
        }).Result;

        // A usable transform has exactly 16 values, a 4×4 matrix.
        bool hasTransform = modelData.Model.Transform != null && modelData.Model.Transform.Count() == 16;
        bool hasUnits = modelUnits != worldUnits;
        // The JSON is parsed and rewritten only when something must change; otherwise it is passed
        // to the import unchanged.
        if (hasTransform || hasUnits) {
          JObject json = JObject.Parse(aecJson);
          string name = "refPointTransformation";
          if (hasTransform) {
            double[] transform = modelData.Model.Transform.ToArray();
            // Drops every fourth value (indices 3, 7, 11, 15), leaving the 12 values this property
            // holds.
            double[] refPointValues = new double[] {
              transform[0], transform[1], transform[2], 
              transform[4], transform[5], transform[6], 
              transform[8], transform[9], transform[10], 
              transform[12], transform[13], transform[14]};
            var refPointTransformation = json.Property(name);
            if (refPointTransformation == null) {
              json.Add(name, new JArray(refPointValues));
            } else {
              refPointTransformation.Value = new JArray(refPointValues);
            }
          }
          // Runs after the transform is written, so unit scaling applies on top of it.
          if (hasUnits) {
            var modelToWorldUnitsScale = LcOaUnit.ScaleFactor(modelUnits, worldUnits);
            var transformProperty = json.Property(name);
            if(transformProperty == null) {
              // With no transform, a uniform scale with zero translation is added; e.g. scale
              // 0.3048 puts 0.3048 on the diagonal.
              double[] transform = new double[] {
                modelToWorldUnitsScale, 0.0, 0.0,
                0.0, modelToWorldUnitsScale, 0.0,
                0.0, 0.0, modelToWorldUnitsScale,
                0.0, 0.0, 0.0
              };
              json.Add(name, new JArray(transform));
            } else {
              // An existing transform has every value multiplied by the scale, translation
              // included.
              var trans = transformProperty.Value.ToObject<IEnumerable<double>>().Select(x => x * modelToWorldUnitsScale);
              transformProperty.Value = new JArray(trans);
            }
          }
          aecJson = json.ToString();
        }

        System.IO.File.WriteAllText(gridFilePath, aecJson);
        // The add-in receives the path of the file just written.
        Autodesk.Pelvotor.Api.Application.Plugins.ExecuteAddInPlugin(GRID_IMPORT_PLUGIN_NAME, new string[] { gridFilePath });

      } catch (Exception e) {
        BrowserApplication.Instance.Application.LogLine($"Failed to load grid and levels: {e}");
      } finally {
        // Just do it once
        _loadedGrids.Add(modelData.AecModelData.Urn);

        try {
          System.IO.File.Delete(gridFilePath);
        } catch(Exception ex) {
          BrowserApplication.Instance.Application.LogLine($"Failed to delete {gridFilePath}: {ex}");
        }
      }
    }


    // Open a derivatives svf file.
    public override FileProtocolHandle OpenFile(Uri uri, FileProtocolOpenMode mode) {

      // Returns a handle on the real HTTP address. For .svf URLs this is the derivative URL cached
      // by GetFileInfo, so GetFileInfo must have run for the same URI first.
      string openUrl = uri.ToString();

      // If been asked to open an svf file, then look up its urn and carry on.
      if (openUrl.EndsWith(SVF_EXT)) {
        openUrl = GetUrlCacheData(new Uri(uri.ToString())).SvfUrn;
        ModelData modelData;
        // Queued so Models_CollectionChanged can apply its transform and grids once it appears in
        // the document.
        if(TryGetCachedModelData(uri, out modelData)) {
          _incoming.Add(modelData);
        }
      } else {
        //...else it's the nwbim360 scheme, so just carry on
        openUrl = ToHttps(openUrl);
      }

      // The handle gets the scopes from the latest GetFileInfo call.
      return new SvfFileProtocolHandle(openUrl, _acmScopes);
    }

    // Get the display name for a file.
    public override bool TryGetDisplayName(Uri uri, out string displayName) {

      UrlCacheData urlCacheData = GetUrlCacheData(uri);
      if (urlCacheData != null) {
        displayName = urlCacheData.DisplayName ?? "";
        return true;
      }

      ModelUrl mcUrl;
      if (ModelUrl.TryFromUrl(uri, out mcUrl)) {
        displayName = mcUrl.DisplayName ?? "";
        return true;
      }

      displayName = string.Empty;
      return false;
    }

    public override bool TryGetVerboseDisplayName(Uri uri, out string displayName) {
      return TryGetDisplayName(uri, out displayName);
    }

    // Get our unique location path for this file.
    public override bool TryGetPhysicalPath(Uri uri, out string physicalPath) {
      // Returns false even though physicalPath is set to the URI text.
      physicalPath = uri.ToString();
      return false;
    }

    // Get our MRU information for this uri,
    public override bool TryGetMRUPath(Uri uri, out string mruPath) {
      mruPath = uri.ToString();
      return false;
    }


    // This is used to resolve the file system path for the part files in an svf file
    // so that we can subsequently download the required files from the relative file system path in APS.
    public override bool TryResolveRelative(string resolvedParent, string relativeChild, out string resolvedChild) {

      resolvedChild = string.Empty;

      string parentPath = resolvedParent;

      // If we're being asked to resolve the urn for a svf file, then do so, otherwise just carry on.
      if (parentPath.EndsWith(SVF_EXT)) {
        UrlCacheData urlCacheData = GetUrlCacheData(new Uri(parentPath));
        // An .svf parent not seen by GetFileInfo cannot be resolved.
        if (urlCacheData == null) {
          Utils.AssertAndLog("TryResolveRelative failed. urlCacheData was null. resolvedParent = " + resolvedParent + ", relativeChild = " + relativeChild);
          return false;
        }
        parentPath = urlCacheData.SvfUrn;
      } else {
        // ...else it's the nwbim360 scheme, so just carry on
        parentPath = ToHttps(parentPath);
      }

      string resolvedResult;
      if (!SvfFileProtocolPluginHelper.TryResolveUrl(parentPath, relativeChild, out resolvedResult)) {
        Utils.AssertAndLog("TryResolveRelative failed. resolvedParent = " + resolvedParent + ", relativeChild = " + relativeChild);
        return false;
      }
      resolvedChild = FromHttps(resolvedResult);
      return true;
    }

    // NWI_API_HOST (e.g. http://127.0.0.1:5080), when set, replaces the https address (scheme and host) a model url is rewritten to.
    private static string ToHttps(string url) {
      string apiHost = Common.Utils.ApiHostSetting;
      return apiHost == null ? url.Replace(SCHEME_TAG, HTTPS_TAG) : apiHost + new Uri(url).PathAndQuery;
    }

    // ...and an address on NWI_API_HOST becomes a model url again.
    private static string FromHttps(string url) {
      string apiHost = Common.Utils.ApiHostSetting;
      return apiHost != null && url.StartsWith(apiHost) ? SCHEME_TAG + new Uri(apiHost).Authority + url.Substring(apiHost.Length) : url.Replace(HTTPS_TAG, SCHEME_TAG);
    }

    /// <summary>
    /// Listens for model changes on each new main document; MainDocumentChanging detaches from the
    /// outgoing one.
    /// </summary>
    void Application_MainDocumentChanged(object sender, EventArgs e) {
      if (Autodesk.Pelvotor.Api.Application.MainDocument != null) {
        Autodesk.Pelvotor.Api.Application.MainDocument.Models.CollectionChanged += Models_CollectionChanged;
      }
    }

    void Application_MainDocumentChanging(object sender, EventArgs e) {
      if (Autodesk.Pelvotor.Api.Application.MainDocument != null) {
        Autodesk.Pelvotor.Api.Application.MainDocument.Models.CollectionChanged -= Models_CollectionChanged;
      }
    }

    /// <summary>
    /// Result of IsAnySvfModelLoaded at the previous collection change, used to detect the switch
    /// to none loaded.
    /// </summary>
    private bool _lastIsAnySvfModelLoaded;

    /// <summary>
    /// On each model collection change, clears every cache when the last model URL disappears.
    /// While model URLs are loaded, it finishes any queued `_incoming` model now present in the
    /// document.
    /// </summary>
    void Models_CollectionChanged(object sender, EventArgs e) {
      var isAnySvfModelLoaded = IsAnySvfModelLoaded();
      if (!isAnySvfModelLoaded && _lastIsAnySvfModelLoaded) {
        // We've gone from having some files loaded to having no more files loaded,
        // so we can clear the cache at this point. 
        ClearUrlDataCache();
      }
      _lastIsAnySvfModelLoaded = isAnySvfModelLoaded;

      if (isAnySvfModelLoaded) {
        var documentModels = Autodesk.Pelvotor.Api.Application.MainDocument.Models;
        var worldunits = Autodesk.Pelvotor.Api.Application.MainDocument.Units;
        // Iterates a copy because matched entries are removed inside the loop.
        foreach (ModelData modelData in _incoming.ToList()) {
          // Matched by source file name against the model URL string.
          var model = documentModels.FirstOrDefault(m => m.SourceFileName == modelData.Url.ToString());
          if (model != null) {
            // The transform is built with the model-to-world unit scale; a null result leaves the
            // model's transform unchanged.
            var scale = LcOaUnit.ScaleFactor(model.Units, worldunits);
            var transform = LinearUtils.ArrayToTransform3D(modelData.Model.Transform, scale);
            if(transform != null) {
              documentModels.SetModelUnitsAndTransform(model, model.Units, transform, false);
            }
            // Runs after the transform is set, and only once per model, since the entry is then
            // removed.
            LoadGridsAndLevels(modelData, model.Units, worldunits);

            _incoming.Remove(modelData);
          }
        }
      }
    }

    /// <summary>
    /// Copies the current view, then takes the home view's camera if there is one, or zooms to the
    /// document's bounding box.
    /// </summary>
    private Viewpoint CreateSensibleDefaultViewpoint() {
      var currentView = Autodesk.Pelvotor.Api.Application.MainDocument.ActiveView;
      var newView = currentView.CreateViewpointCopy();
      var homeView = Autodesk.Pelvotor.Api.Application.MainDocument.HomeView;
      if (homeView != null) {
        newView.Position = homeView.Position;
        newView.Rotation = homeView.Rotation;
        newView.Projection = homeView.Projection;
        newView.HeightField = homeView.HeightField;
        if (homeView.HasWorldUpVector) {
          newView.WorldUpVector = homeView.WorldUpVector;
        }
        if (homeView.HasFocalDistance) {
          newView.FocalDistance = homeView.FocalDistance;
        }
      } else {
        newView.ZoomBox(Autodesk.Pelvotor.Api.Application.MainDocument.GetBoundingBox(true));
      }
      return newView;
    }

    /// <summary>
    /// Appends the remaining models of each non-explicit cached set that are not already in the
    /// document. It sets a default view when the document was empty before the append.
    /// </summary>
    private void PostProcess() {

      foreach (ModelsData modelsData in _modelsDataCache.Values) {

        // We don't do post processing of explicitly opened urls
        // such as via CreateOpenSession for drop or paste functions.
        if (modelsData == null || modelsData.IsExplicit) {
          continue;
        }

        var documentModels = Autodesk.Pelvotor.Api.Application.MainDocument.Models;
        // Captured before appending so the view is reset only for a first load.
        var docModelsIsEmpty = Autodesk.Pelvotor.Api.Application.MainDocument.Models.Count == 0;
        // A URL is skipped if a document model has the same file name, or is an .svf whose parsed
        // URL matches exactly. It is also skipped if such an .svf shares its lineage urn and has
        // an appropriate file name.
        var rawUrlsToAppend = modelsData.Models.Select(d => d.Url).
          Where(x => null == documentModels.FirstOrDefault(m => m.FileName == x.ToString())). // ... that have not been opened already
          Where(u => null == documentModels.FirstOrDefault(m => m.FileName.EndsWith(SVF_EXT) && ModelUrl.TryFromUrl(m.FileName, out var x) && x.ToString() == u.ToString())). // ... and not a svf file already opened with the same url
          Where(u => null == documentModels.FirstOrDefault(m => m.FileName.EndsWith(SVF_EXT) && ModelUrl.TryFromUrl(m.FileName, out var x) && x.LineageUrn == u.LineageUrn && SvfFileProtocolPluginHelper.HasAppropriateFileName(x.FileName))). // ... and not a svf file already opened with the same element group
          Select(x => x.ToString());

        if (rawUrlsToAppend.Count() > 0) {
          // Set around TryAppendFiles so the GetFileInfo calls it triggers do not queue another
          // postprocess.
          _openingFromOnIdle = true;
          var progress = Autodesk.Pelvotor.Api.Application.BeginProgress();
          BrowserApplication.Instance.Application.LogLine($"Post process opening of models. rawUrls = " + String.Join(",", rawUrlsToAppend));
          var success = Autodesk.Pelvotor.Api.Application.MainDocument.TryAppendFiles(rawUrlsToAppend);
          var cancel = progress.IsCanceled;
          Autodesk.Pelvotor.Api.Application.EndProgress();
          _openingFromOnIdle = false;
          if (success && docModelsIsEmpty) {
            var newView = CreateSensibleDefaultViewpoint();
            Autodesk.Pelvotor.Api.Application.MainDocument.ActiveView.CopyViewpointFrom(newView, ViewChange.JumpTo);
          }
        }
      }

      // If nothing from a model URL ended up loaded, the caches are dropped.
      if (!IsAnySvfModelLoaded()) {
        ClearUrlDataCache();
      }
    }

    /// <summary>
    /// Runs at most one queued action per Idle event, oldest first.
    /// </summary>
    void Application_Idle(object sender, EventArgs ea) {
      if (_pendingActions.Count() > 0) {
        _pendingActions.Dequeue().Action();
      }
    }

    /// <summary>
    /// Clears the URL, model set, incoming and loaded-grid caches; _acmScopes and the queued
    /// actions are left as they are.
    /// </summary>
    public void ClearUrlDataCache() {
      _urlCache.Clear();
      _modelsDataCache.Clear();
      _incoming.Clear();
      _loadedGrids.Clear();
    }

    // This is something we do to quieten Pelvotor when it wants to ask us for a url to use.
    void Application_FileInteractiveResolving(object sender, FileInteractiveResolvingEventArgs e) {
      if (ModelUrl.IsValid(e.FileReference)) {
        BrowserApplication.Instance.Application.LogLine("Suppressing interactive file resolution. FileReference = " + e.FileReference);
        e.Handled = true;
      }
    }

    // Returns the cached data after we've done the metadata lookup, or null if there is none.
    private UrlCacheData GetUrlCacheData(Uri uri) {
      UrlCacheData urlCacheData;
      _urlCache.TryGetValue(uri.ToString(), out urlCacheData);
      return urlCacheData;
    }

    /// <summary>
    /// True if any document model's file name parses as a valid model URL, .svf or not.
    /// </summary>
    private bool IsAnySvfModelLoaded() {
      foreach (Model model in Autodesk.Pelvotor.Api.Application.MainDocument.Models) {
        if (ModelUrl.IsValid(model.FileName)) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Finds the cached model whose URL string equals the given URI's parsed URL, within the set
    /// named by that URL.
    /// </summary>
    bool TryGetCachedModelData(Uri svfUri, out ModelData modelData) {
      ModelUrl modelConnectUrl;
      ModelsData modelsData;
      if(ModelUrl.TryFromUrl(svfUri, out modelConnectUrl) &&_modelsDataCache.TryGetValue(modelConnectUrl.ModelSet, out modelsData)) {
        modelData = modelsData.Models.FirstOrDefault(m => m.Url.ToString() == modelConnectUrl.ToString());
        return modelData != null;
      }

      modelData = null;
      return false;
    }

    /// <summary>
    /// Reads a file's size from the Content-Length of a HEAD request, sending the bearer token and
    /// any stored scopes. The factory builds a fresh request on each call. On any exception it logs
    /// and returns false with size 0.
    /// </summary>
    bool TryGetFileSize(Uri uriPath, out ulong fileSize) {
      ulong sz = 0;

      WebRequestRetry webRequestRetry = new WebRequestRetry("TryGetFileSize",
        BrowserApplication.Instance.Application,
        () => {
          WebRequest wr = WebRequest.Create(uriPath);
          wr.Method = "HEAD";
          wr.Headers.Add("Authorization", "Bearer " + TokenSource.GetToken());
          if (!String.IsNullOrWhiteSpace(_acmScopes)) {
            wr.Headers.Add("x-ads-acm-scopes", _acmScopes);
          }
          return wr;
        },
        (webResponse) => {
          sz = UInt64.Parse(webResponse.Headers.Get(@"Content-Length"));
        });

      bool success = false;
      try {
        success = webRequestRetry.MakeRequest().Result;
      }
      catch(Exception e) {
        BrowserApplication.Instance.Application.LogLine("Error in TryGetFileSize : " + e.ToString());
      }
      fileSize = sz;
      return success;
    }

    /// <summary>
    /// Queues the action unless one with the same tag is already waiting; returns false in that
    /// case. Once dequeued, the tag can be queued again.
    /// </summary>
    bool EnqueuePendingAction(string tag, Action action) {
      if (_pendingActions.FirstOrDefault(a => a.Tag == tag) == null) {
        _pendingActions.Enqueue(new PendingAction() { Action = action, Tag = tag });
        return true;
      }
      return false;
    }
  }
}
