using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Plugins;
using Pelvotor.Nwi.Common;

namespace Pelvotor.Nwi.Plugins
{
    /// <summary>
    /// 
    /// Implementation of input capture logic such that a mouse
    /// event could select the nearest Issue Marker. InputPlugin was
    /// implemented such that it would consistently capture events
    /// from PushpinCategoryPlugin even when the active tool is not
    /// the PushPinTool.
    /// 
    /// <para>
    /// Issue Markers are references to PushPins in the PushpinCategoryPlugin.
    /// </para>
    /// 
    /// <para>
    /// When hovered this plugin sets the cursor to HandOpen.  Clicking this plugin
    /// will open the associated Issue Card of the Issue Marker. Also, the order in
    /// which the plugins are loaded matter in the determining the priority of
    /// the events captured.
    /// </para>
    ///  
    /// </summary>
    [Plugin(_pluginId, _developerId)]
    [AddInPlugin(AddInLocation.AddIn)]
    public class MyInputPlugin : InputPlugin
    {
        private const string _pluginId = "Nwi.MyInputPlugin";
        private const string _developerId = "JALRANIX";
        /// <summary>
        /// Compared against the integer value of the active tool; while that tool is active this
        /// plugin stays out of the way so the pushpin tool gets the events.
        /// </summary>
        private const int _pushPinToolId = 700;

        #region Support Check
        /// <summary>
        /// Enumeration that will be used to determine if the event
        /// could be caught be the InputPlugin.
        /// </summary>
        private enum Support
        {
            None,
            MouseDown,
        }

        /// <summary>
        /// Method to check for which tool is the active tool.
        /// </summary>
        private Support CheckSupport()
        {
            // With pushpin rendering disabled there are no markers to hit, so no event is taken.
            if (!PushpinRenderPlugin.Instance.Enabled)
            {
                return Support.None;
            }

            var activeTool = Autodesk.Pelvotor.Api.Application.MainDocument.Tool;
            if ((int)activeTool.Value == _pushPinToolId)
            {
                return Support.None;
            }

            return Support.MouseDown;
        }
        #endregion


        #region MouseHandling
        private bool _captured;
        private Cursor _cursor;
        private string _mouseDownPushPinId;
        private string _mouseDragPushPinId;

        /// <summary>
        /// Method to determine what action to take when
        /// the mouse button is clicked. It is in this method
        /// that selection of Issue Markers occurs. Check for
        /// fall through to the next InputPlugin in the order.
        /// </summary>
        public override bool MouseDown(View view, KeyModifiers modifiers, ushort button, int x, int y, double timeOffset)
        {
            // Reset on every press so a capture or cursor left from an earlier gesture cannot leak
            // into this one.
            _captured = false;
            _cursor = Cursor.Default;

            if (Support.MouseDown == CheckSupport())
            {
                var pushPinId = PushpinRenderPlugin.Instance.HitTest(x, y);
                if (pushPinId != null)
                {
                    // Only the pin that is already active can start a drag; a click on any other
                    // pin selects that pin's issue instead.
                    if (pushPinId == PushpinRenderPlugin.Instance.GetActivePushPinId())
                    {
                        if (PushpinRenderPlugin.Instance.CanDragPushPin(pushPinId))
                        {
                            // Select and drag Pushpin in app.
                            _mouseDownPushPinId = pushPinId;
                        }
                    }
                    else
                    {
                        // Select Pushpin and open BIM360 content.
                        BrowserDockPanePlugin.Instance?.SelectIssue(pushPinId);
                    }

                    // Any hit on a pin consumes the press, so later input plugins in the load
                    // order never see it.
                    _captured = true;
                }
            }
            // Returning true stops the event here; false lets it fall through to the next input
            // plugin.
            return _captured;
        }
        public override bool MouseMove(View view, KeyModifiers modifiers, int x, int y, double timeOffset)
        {
            _cursor = Cursor.Default;
            // While a press is captured the hand cursor is kept without hit testing again.
            if (_captured)
            {
                _cursor = Cursor.HandOpen;
            }
            else if (Support.MouseDown == CheckSupport())
            {
                var pushPinId = PushpinRenderPlugin.Instance.HitTest(x, y);
                if (pushPinId != null)
                {
                    _cursor = Cursor.HandOpen;
                }
            }
            // Hover alone never captures, so plain mouse moves still reach other plugins.
            return _captured;
        }
        public override Cursor GetCursor(View view, KeyModifiers modifier)
        {
            return _cursor;
        }
        public override bool MouseDrag(View view, KeyModifiers modifiers, int x, int y, double timeOffset)
        {
            // Set only when the press landed on a draggable active pin, so drags that start
            // elsewhere do nothing here.
            if (_mouseDownPushPinId != null) // drag started on active pushpin
            {
                // for the drag to work, screen point must be 'picked' in app. Otherwise _cursor wont change during this method call - no visual feedback in app.
                _mouseDragPushPinId = _mouseDownPushPinId;

                var (item, model) = PushpinToolPlugin.Instance.PickItemInApplicableModelFromPoint(view, x, y);
                // A null model means the point did not land on an applicable model, and the pin
                // stays where it last moved to.
                if (model != null)
                {
                    var worldToModelTransform = PushPinDataConvertor.GetWorldToModelTransform(model);
                    var location = PushPinDataConvertor.GetLocation(item.Point, worldToModelTransform);
                    PushpinRenderPlugin.Instance.DragPushPin(_mouseDragPushPinId, model, location);
                }
            }
            return _captured;
        }
        public override bool MouseUp(View view, KeyModifiers modifiers, ushort button, int x, int y, double timeOffset)
        {
            // The drag id is set only once MouseDrag has run, so a click without movement saves
            // nothing.
            if (_mouseDragPushPinId != null) // end of PushPin drag operation
            {
                var (item, model) = PushpinToolPlugin.Instance.PickItemInApplicableModelFromPoint(view, x, y);
                if (model != null)
                {
                    // The position is taken again at release, so the saved data matches where the
                    // button was let go.
                    var data = PushPinDataConvertor.CapturePushPinData(view.CreateViewpointCopy(), item.Point, item.ModelItem, model);
                    BrowserDockPanePlugin.Instance?.UpdatePushPin(_mouseDragPushPinId, data);
                }
            }
            // Both ids are cleared on every release, including drags that ended off the model.
            _mouseDragPushPinId = null;
            _mouseDownPushPinId = null;

            // The old value is returned so the release is consumed exactly when the press was.
            var wasCaptured = _captured;
            _captured = false;
            _cursor = Cursor.Default;
            return wasCaptured;
        }
        public override bool MouseLeave(View view, double timeOffset)
        {
            // Leaving the view drops the capture but keeps the pin ids, so a later release still
            // finishes a pending drag.
            var wasCaptured = _captured;
            _captured = false;
            _cursor = Cursor.Default;
            return wasCaptured;
        }

        #endregion


        /// <summary>
        /// The methods below are override pass-throughs.
        /// </summary>
        #region Keyboard Methods

        public override bool KeyDown(View view, KeyModifiers modifier, ushort key, double timeOffset)
        {
            // Key events are consumed only during a captured mouse gesture.
            return _captured;
        }

        public override bool KeyDrag(View view, KeyModifiers modifier, double timeOffset)
        {
            return _captured;
        }

        public override bool KeyUp(View view, KeyModifiers modifier, ushort key, double timeOffset)
        {

            return _captured;
        }

        public override bool ModifierKeyDown(View view, KeyModifiers modifier, double timeOffset)
        {
            return _captured;
        }

        public override bool ModifierKeyUp(View view, KeyModifiers modifier, double timeOffset)
        {
            return _captured;
        }

        #endregion

        #region Wheel Methods

        public override bool WheelDrag(View view, KeyModifiers modifier, int x, int y, ushort wheel, double len, double timeOffset)
        {

            return _captured;
        }
        #endregion
    }
}
