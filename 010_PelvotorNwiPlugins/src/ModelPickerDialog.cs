/*
 * Shows a web-based picker where the user chooses an account, project and model set, plus either
 * models or a saved view, then opens or appends that choice in the main document. One lazily
 * created instance keeps the last picker state as JSON in the application cache folder and passes
 * it to the dialog. On OK it saves the returned state with the dialog's client size, then loads
 * it. When exactly one issue was chosen, its id is held until the issues panel reports Ready; the
 * status handler then selects it once. ShowModal returns Abort when forced sign-in fails.
 */
using Autodesk.BIM360.DesktopIssues.DTO;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Plugins;
using Pelvotor.Nwi.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Pelvotor.Nwi.Plugins
{
    public class ModelPickerDialog
    {
        public enum PickerMode
        {
            OPEN,
            APPEND
        }

        /// <summary>
        /// Created on the first read of Instance; its constructor subscribes to issues panel status
        /// changes for the life of the instance.
        /// </summary>
        private static ModelPickerDialog _instance;
        private PickerData m_cachedData;
        /// <summary>
        /// Issue waiting for the issues panel to become ready; set by LoadPickerData and cleared
        /// after one selection attempt.
        /// </summary>
        private string m_selectedIssueId;

        private ModelPickerDialog()
        {
            BrowserApplication.Instance.IssuesPanelStatusChanged += IssuesPanelStatusChangedEventHandler;
        }

        ~ModelPickerDialog()
        {
            BrowserApplication.Instance.IssuesPanelStatusChanged -= IssuesPanelStatusChangedEventHandler;
        }

        public static ModelPickerDialog Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ModelPickerDialog();

                return _instance;
            }
        }

        private static string CachedDataPath
        {
            get
            {
                // The file holds the JSON form of PickerData.
                return Path.Combine(BrowserApplication.Instance.CachePath, "MCPicker.txt");
            }
        }

        /// <summary>
        /// The file is read only while nothing is cached. A missing file or a failed read or parse
        /// returns null, and the next call tries again.
        /// </summary>
        public PickerData GetCachedData()
        {
            if (m_cachedData == null)
            {
                if (File.Exists(CachedDataPath))
                {
                    try
                    {
                        var cachedDataJson = File.ReadAllText(CachedDataPath);
                        m_cachedData = Json.Deserialise<PickerData>(cachedDataJson);
                    }
                    catch (Exception ex)
                    {
                        BrowserApplication.Instance.Application.LogLine($"Failed to load picker data from file: {ex}");
                    }
                }
            }

            return m_cachedData;
        }

        public void SaveCachedData(PickerData data)
        {
            // The memory copy is updated first, so it holds the new state even if writing the file
            // fails.
            m_cachedData = data;

            try
            {
                var dir = Path.GetDirectoryName(CachedDataPath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // The issues tab is not remembered. Because data is the cached object, the memory
                // copy also loses it.
                if (data.SelectedTabName == "issues")
                {
                    data.SelectedTabName = null;
                }

                File.WriteAllText(CachedDataPath, Json.Serialise(data));
            }
            catch (Exception ex)
            {
                BrowserApplication.Instance.Application.LogLine($"Failed to save picker data to file: {ex}");
            }
        }

        public DialogResult ShowModal(PickerMode mode)
        {
            if (Utils.TryForceSignIn() == false)
                return DialogResult.Abort;

            // The form loads the mcPicker UI location and gets an error page built from that
            // location's host for offline use.
            var url = BrowserApplication.Instance.Application.BuildUILocation("mcPicker", false);
            var offline_html = Utils.GetErrorHtml(url.Host);

            using (var dialog = new ModelSetPickerForm(url, offline_html))
            {
                var picker_data = GetCachedData();
                dialog.Data = Json.Serialise(picker_data);
                // The form receives the mode as "open" or "append".
                dialog.Mode = mode.ToString().ToLower();
                dialog.StartPosition = FormStartPosition.CenterParent;
                try
                {
                    // The size is restored only when both Width and Height hold int values; a
                    // failure is logged and the dialog opens at its default size.
                    if (picker_data?.Layout?.Width is int && picker_data?.Layout?.Height is int)
                    {
                        dialog.ClientSize = new System.Drawing.Size((int)picker_data.Layout.Width, (int)picker_data.Layout.Height);
                    }
                }
                catch (Exception e)
                {
                    Utils.AssertAndLog($"Failed to restore picker dialog layout: {e}");
                }

                BrowserApplication.Instance.Application.LogLine("Showing Picker. Data = " + dialog.Data);
                DialogResult result = dialog.ShowDialog(Autodesk.Pelvotor.Api.Application.Gui.MainWindow);
                BrowserApplication.Instance.Application.LogLine($"Picker {result} - Data = {dialog.Data}");
                // On OK, Data holds the chosen state. The current client size is stored so the
                // next ShowModal reopens at the same size. The state is saved before loading, so
                // it persists even if loading stops early.
                if (DialogResult.OK == result)
                {
                    var chosenData = Json.Deserialise<PickerData>(dialog.Data);
                    if (chosenData.Layout == null)
                    {
                        chosenData.Layout = new PickerLayout();
                    }
                    chosenData.Layout.Width = dialog.ClientSize.Width;
                    chosenData.Layout.Height = dialog.ClientSize.Height;
                    SaveCachedData(chosenData);
                    LoadPickerData(chosenData);
                }

                return result;
            }
        }

        public void LoadPickerData(PickerData data)
        {
            // Any "b." is removed before parsing; for example "b.<guid>" becomes "<guid>".
            // Guid.Parse throws on any other format, and nothing here catches it.
            Guid accountId = Guid.Parse(data.SelectedAccountId.Replace("b.", ""));
            Guid projectId = Guid.Parse(data.SelectedProjectId.Replace("b.", ""));
            Guid modelSetId = Guid.Parse(data.SelectedModelSetId);

            var selectedIssueIds = data.SelectedIssueIds;
            // Only a single issue is remembered for automatic selection; with several issues the
            // panel is still shown below, but none is selected.
            if (selectedIssueIds != null && selectedIssueIds.Count == 1)
            {
                // Will load this issue once the issues panel has loaded
                m_selectedIssueId = selectedIssueIds[0];
            }

            // A saved view is opened as an aggregate file in the model set's root folder, named
            // after the view with ".nwfacc" added.
            if (data.SelectedViewId != null)
            {
                Guid viewId = Guid.Parse(data.SelectedViewId);
                var apiResult = ModelSetService.GetModelSet(projectId, modelSetId);
                // On failure the user sees the view name in an error and loading stops; any
                // pending issue id stays set.
                if (apiResult.Status != ResponseStatus.Success)
                {
                    MessageBox.Show(string.Format(BrowserApplication.Instance.StringProvider.GetString("SelectedViewCouldNotBeLoaded"), data.ViewDisplayName),
                        Autodesk.Pelvotor.Api.Application.Version.RuntimeProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                var aggregateUrl = new AggregateUrl
                {
                    AccountId = accountId,
                    ProjectId = projectId,
                    FolderUrn = apiResult.Data.RootFolder,
                    AggregateId = viewId,
                    FileName = data.ViewDisplayName + ".nwfacc"
                };

                Autodesk.Pelvotor.Api.Application.MainDocument.TryOpenFile(aggregateUrl.ToString());
            }
            else
            {
                IList<PickerDataModel> models = data.SelectedModels;

                // Append works only into the model set that is already open; any other set is
                // logged and ignored.
                if (data.SelectionType == "append")
                {
                    var modelCollection = BrowserApplication.Instance.Application.GetModels();
                    if (data.SelectedModelSetId != modelCollection.ModelSetId)
                    {
                        BrowserApplication.Instance.Application.LogLine($"Skipped attempt to append models from a different model set");
                        return;
                    }

                    // Remove those matching open models (based on URN)
                    models = models.Where(selectedModel =>
                        !modelCollection.Models.Any(openModel =>
                            selectedModel.LineageUrn == openModel.LineageUrn &&
                            selectedModel.ViewableName == openModel.ViewableName
                        )
                    )
                    .ToArray();
                }
                else
                {
                    // In open mode, unsaved changes prompt the user, and any answer but Yes leaves
                    // the document untouched.
                    if (Autodesk.Pelvotor.Api.Application.MainDocument.IsModified)
                    {
                        string caption = Autodesk.Pelvotor.Api.Application.Version.RuntimeProductName;
                        string text = BrowserApplication.Instance.StringProvider.GetString("ModifiedDocumentWarning");

                        DialogResult dialogResult = MessageBox.Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (DialogResult.Yes != dialogResult)
                        {
                            return;
                        }
                    }
                    // Clearing first makes the append below act as an open that replaces the
                    // current models.
                    Autodesk.Pelvotor.Api.Application.MainDocument.Clear();
                }

                var progress = Autodesk.Pelvotor.Api.Application.BeginProgress();
                // Open and append use the same AppendModels call; each model is identified only by
                // its lineage URN and viewable name.
                var modelIdentifiers = models.Select(model => new ModelIdentifier
                {
                    LineageUrn = model.LineageUrn,
                    ViewableName = model.ViewableName
                }).ToList();
                // The file protocol then opens only the models picked, queuing no opening of the rest of the set.
                BrowserCommandHandlerPlugin.OpeningFromPicker = true;
                try
                {
                    WatcherPlugin.Instance.AccInterface.AppendModels(accountId, projectId, modelSetId, modelIdentifiers);
                }
                finally
                {
                    BrowserCommandHandlerPlugin.OpeningFromPicker = false;
                    var isCancelled = progress.IsCanceled;
                    Autodesk.Pelvotor.Api.Application.EndProgress();
                }

                // When issues were chosen, the issues pane is shown. With no dock pane instance
                // yet, ShowIssues creates it; otherwise the pane is made visible. A single issue
                // is selected later by the status handler once the panel is Ready.
                if (selectedIssueIds != null && selectedIssueIds.Count > 0)
                {
                    var dockPanePlugin = BrowserDockPanePlugin.Instance;
                    if (dockPanePlugin == null)
                    {
                        BrowserCommandHandlerPlugin.ShowIssues(true);
                        return;
                    }

                    if (!dockPanePlugin.Visible)
                    {
                        dockPanePlugin.Visible = true;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Acts only when an issue id is waiting and the panel is Ready. The id is cleared in
        /// finally, so selection is tried once even if SelectIssue throws or the pane instance is
        /// null.
        /// </summary>
        void IssuesPanelStatusChangedEventHandler(object sender, EventArgs args)
        {
            if (!string.IsNullOrWhiteSpace(m_selectedIssueId) && BrowserApplication.Instance.IssuesPanelStatus == IssuesPanelStatus.Ready)
            {
                try
                {
                    BrowserDockPanePlugin.Instance?.SelectIssue(m_selectedIssueId);
                }
                catch (Exception ex)
                {
                    Utils.AssertAndLog($"Failed to select issue: {ex}");
                }
                finally
                {
                    m_selectedIssueId = null;
                }
            }
        }
    }
}
