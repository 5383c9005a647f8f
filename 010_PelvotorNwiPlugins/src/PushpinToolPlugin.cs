/*
 * Runs a one-shot interactive pick of a point on an issue model and hands the result back through
 * a TaskCompletionSource. Start saves the current tool, installs this plugin as the custom tool,
 * puts the pushpin renderer in picking mode and returns the pending task. A left click on an
 * applicable model moves the state from Picking to Picked, shows a temporary pushpin and completes
 * the task with captured pushpin data; the next mouse-up calls Stop, which restores the saved
 * tool. Cancel is reached from a non-left mouse-up or from a tool change mid-pick; it cancels any
 * pending task, clears temporary pushpins and stops.
 */
using System.Threading.Tasks;
using Autodesk.BIM360.DesktopIssues.DTO;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Plugins;
using Model = Autodesk.Pelvotor.Api.Model;

namespace Pelvotor.Nwi.Plugins
{
    [Plugin("Nwi.PushpinToolPlugin",
            "ADSK"
    )]
    public class PushpinToolPlugin : ToolPlugin
    {
        /// <summary>
        /// Only this button value makes a pick; releasing any other button while picking cancels
        /// the pick.
        /// </summary>
        private const ushort LeftMouseButton = 1;
        private string _previousCustomToolPluginId = string.Empty;
        private TaskCompletionSource<PushPinData> _tcs = null;
        /// <summary>
        /// This is the tool Stop restores. When it equals the custom-tool value,
        /// _previousCustomToolPluginId says which plugin to reload.
        /// </summary>
        private Autodesk.Pelvotor.Api.Tool _previousTool = 0;
        private State _state = State.Inactive;
        private Cursor _currentCursor = Autodesk.Pelvotor.Api.Cursor.Pushpin;
        /// <summary>
        /// Set in OnLoaded, so it stays null until the plugin host loads this plugin; Instance
        /// forces that load.
        /// </summary>
        static PushpinToolPlugin _instance = null;
        public PushpinToolPlugin()
        {
        }

        protected override void OnLoaded()
        {
            _instance = this;
            Autodesk.Pelvotor.Api.Application.MainDocument.Tool.Changed += Tool_Changed;
        }

        void Tool_Changed(object sender, System.EventArgs e)
        {
            if (State.Inactive != _state)
            {
                // If any other tool or another custom tool plugin becomes active while a pick is
                // in progress, the pending task is cancelled so the caller is not left waiting.
                // The new tool is kept: it becomes the one Stop restores.
                if ((Autodesk.Pelvotor.Api.Tool.CustomTool != Autodesk.Pelvotor.Api.Application.MainDocument.Tool) || (Instance.Id != Autodesk.Pelvotor.Api.Application.MainDocument.Tool.CustomToolPluginId))
                {
                    _previousTool = Autodesk.Pelvotor.Api.Application.MainDocument.Tool;
                    _previousCustomToolPluginId = Autodesk.Pelvotor.Api.Application.MainDocument.Tool.CustomToolPluginId;
                    Cancel();
                }
            }
        }

        /// <summary>
        /// Returns a pair that is either both null or both set. It is null when nothing lies under
        /// the point, or when the item's model is not one BrowserApplication treats as an issue
        /// model.
        /// </summary>
        public (PickItemResult pickItem, Model model) PickItemInApplicableModelFromPoint(View view, int x, int y)
        {
            PickItemResult pickItemResult = view.PickItemFromPoint(x, y);
            if (pickItemResult == null)
            {
                return (null, null);
            }

            Model model = Utils.GetModelForItem(pickItemResult.ModelItem);
            if (!BrowserApplication.Instance.IsIssueModel(model))
            {
                return (null, null);
            }

            return (pickItemResult, model);
        }

        public override bool MouseDown(View view, KeyModifiers modifiers, ushort button, int x, int y, double timeOffset)
        {
            if ((_state == State.Picking) && (LeftMouseButton == button))
            {
                (PickItemResult pickItemResult, Model model) = PickItemInApplicableModelFromPoint(view, x, y);
                if (pickItemResult != null)
                {
                    _state = State.Picked;
                    PushpinRenderPlugin.Instance.SetTemporaryPushPinsLocation(new[] { pickItemResult.Point });
                    PushPinData data = PushPinDataConvertor.CapturePushPinData(view.CreateViewpointCopy(), pickItemResult.Point, pickItemResult.ModelItem, model);
                    // The task is completed here and then _tcs is cleared. The following MouseUp
                    // therefore sees null and calls Stop rather than Cancel, leaving the temporary
                    // pushpin shown.
                    _tcs.SetResult(data);
                    _tcs = null;
                }
            }

            return true; // Event handled
        }

        public override bool MouseUp(View view, KeyModifiers modifiers, ushort button, int x, int y, double timeOffset)
        {
            // The tool is released on the mouse-up that follows a successful pick, or when a
            // non-left button is released during picking, which cancels the pending pick so the
            // caller is not left waiting; a left click on empty space keeps picking active.
            if ((_state == State.Picked) || ((State.Picking == _state && (LeftMouseButton != button))))
            {
                // _tcs is still set only when picking was interrupted by a non-left button, so the
                // pending task is cancelled; after a successful pick it is already null.
                if (_tcs != null)
                {
                    Cancel();
                }
                else
                {
                    Stop();
                }
            }

            return true; // Event handled
        }

        public override bool MouseMove(View view, KeyModifiers modifiers, int x, int y, double timeOffset)
        {
            // Outside Picking, the cursor last chosen here stays in effect for GetCursor.
            if (State.Picking == _state)
            {
                // Check if the cursor is over an applicable model. 
                Model model = PickItemInApplicableModelFromPoint(view, x, y).model;
                if (model != null)
                {
                    _currentCursor = Autodesk.Pelvotor.Api.Cursor.Pushpin;
                }
                else
                {
                    _currentCursor = Autodesk.Pelvotor.Api.Cursor.OrbitCursor;
                }
            }

            return true; // Event handled
        }

        public TaskCompletionSource<PushPinData> Start()
        {
            _state = State.Picking;

            // Record the current tool so that it can be restored later. 
            if ((Autodesk.Pelvotor.Api.Tool.CustomTool != Autodesk.Pelvotor.Api.Application.MainDocument.Tool) || (Instance.Id != Autodesk.Pelvotor.Api.Application.MainDocument.Tool.CustomToolPluginId))
            {
                _previousTool = Autodesk.Pelvotor.Api.Application.MainDocument.Tool;
                _previousCustomToolPluginId = Autodesk.Pelvotor.Api.Application.MainDocument.Tool.CustomToolPluginId;
            }

            // _state is already Picking when this switch fires Tool_Changed, but the new tool is
            // this plugin, so the check there does not cancel.
            Autodesk.Pelvotor.Api.Application.MainDocument.Tool.SetCustomToolPlugin(Instance);
            PushpinRenderPlugin.Instance.Mode = PushpinRenderPlugin.RenderMode.Picking;

            // Create the task 
            _tcs = new TaskCompletionSource<PushPinData>();
            return _tcs;
        }

        public void Stop()
        {
            if (State.Inactive == _state)
            {
                return;
            }

            // Set before the tool is restored so that the tool change it causes is ignored by
            // Tool_Changed instead of calling Cancel again.
            _state = State.Inactive;

            // Restore the saved tool. 
            if (Autodesk.Pelvotor.Api.Tool.CustomTool == _previousTool)
            {
                // A saved custom tool is reloaded by its plugin id through the plugin registry and
                // reinstalled; a built-in tool is set directly below.
                ToolPlugin previousTool = (ToolPlugin)Autodesk
                    .Pelvotor
                    .Api
                    .Application
                    .Plugins
                    .FindPlugin(_previousCustomToolPluginId)
                    .LoadPlugin();
                Autodesk.Pelvotor.Api.Application.MainDocument.Tool.SetCustomToolPlugin(previousTool);
            }
            else
            {
                Autodesk.Pelvotor.Api.Application.MainDocument.Tool.Set(_previousTool);
            }

            // Cleared so the next Start records the tool active at that time; 0 is also the
            // field's initial value.
            _previousTool = 0;
            _previousCustomToolPluginId = string.Empty;
            _tcs = null;
        }

        /// <summary>
        /// Cancel can run with no pending task, for example on a tool change after a pick; it then
        /// only clears pushpins and stops.
        /// </summary>
        public void Cancel()
        {
            if (_tcs != null)
            {
                _tcs.SetCanceled();
            }
            PushpinRenderPlugin.Instance.ClearTemporaryPushPins();
            Stop();
        }

        public override Cursor GetCursor(View view, KeyModifiers modifier)
        {
            return _currentCursor;
        }

        public static PushpinToolPlugin Instance
        {
            get
            {
                // If OnLoaded has not run, loading the plugin by its registered id runs it and
                // sets _instance; the returned object is discarded.
                if (_instance == null)
                {
                    _ = Autodesk.Pelvotor.Api.Application.Plugins.FindPlugin($"{nameof(Nwi)}.{nameof(PushpinToolPlugin)}.ADSK").LoadPlugin();
                }
                return _instance;
            }
        }

        enum State
        {
            Inactive,   // Inactive: Not in use. 
            Picking,    // Picking: waiting for the first point. 
            Picked     // Picked: point picked. 
        }
    }
}
