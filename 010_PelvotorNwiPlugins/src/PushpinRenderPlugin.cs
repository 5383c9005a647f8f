/*
 * Draws issue pushpins as a 2D overlay on the view and answers clicks on them. Callers store pins
 * in a dictionary keyed by identifier, choose one as active, or switch to Picking mode with
 * temporary locations; state changes request a delayed overlay redraw. On each redraw
 * OverlayRender skips, in Normal mode, pins whose model is hidden or that lie beyond the cull
 * radius. It then projects the rest to the screen, sorts them and draws the active or temporary
 * ones last as selected. HitTest searches the projected list kept from the last redraw, and the
 * static Instance is set only while the plugin is loaded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Autodesk.BIM360.DesktopIssues.DTO;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Plugins;
using Autodesk.Pelvotor.Api.Clash;
using Pelvotor.Nwi.Common;

using Color = Autodesk.Pelvotor.Api.Color;

namespace Pelvotor.Nwi.Plugins
{
    [Plugin("Nwi.PushpinRenderPlugin", "JALRANIX")]
    public class PushpinRenderPlugin : RenderPlugin
    {
        // This class draws the pushpins as an overlay of the scene.

        // Pushpins are projected and sorted by depth so that we draw back-to-front.
        // Pushpins further from the camera than the cull radius are skipped
        // (see ShouldCullPushPin).

        // Toggle visibility happens in this renderer plugin.

        public PushpinRenderPlugin()
        {
            // The label font is built once here and reused by RenderItem both to measure and to
            // draw labels.
            _labelFont = new TextFontInfo(LabelFontFace, LabelFontSize, TextFormattingFlags.Center, bold: false, italic: false);
        }

        /// <summary>
        /// Data for drawing one pin: Location is in world coordinates, Color is an HTML hex string
        /// resolved by GetColor, and IssueIdentifier stays null for temporary pins.
        /// </summary>
        private class PushPinRenderInfo
        {
            public string IssueIdentifier { get; set; }
            public Autodesk.Pelvotor.Api.Point3D Location { get; set; }
            public string Label { get; set; }
            public string Color { get; set; }

            /// <summary>
            /// Taken from CanDragPushPin when the render info is built; RenderItem draws the move
            /// handle only when it is true.
            /// </summary>
            public bool Draggable { get; set; }
        }


        // So we can keep a pre-projected pushpins sorted by depth
        private class PushPinProjectedInfo
        {
            public PushPinRenderInfo RenderInfo { get; set; }
            public ProjectionResult ProjectionResult { get; set; }
        }

        /// <summary>
        /// Set in OnLoaded and cleared in OnUnloading, so callers must allow for null while the
        /// plugin is not loaded.
        /// </summary>
        public static PushpinRenderPlugin Instance { get; private set; }

        public enum RenderMode
        {
            Normal,  // Drawing the pushpins in the list
            Picking, // Drawing temp pushpins 
        }

        public RenderMode Mode
        {
            get => _mode;

            // Changing mode requests a redraw; SetActivePushPin, ClearPushPins and
            // ClearTemporaryPushPins reset the mode to Normal by writing the field directly and
            // then request their own redraw.
            set
            {
                _mode = value;
                Autodesk.Pelvotor.Api.Application.MainDocument.ActiveView?.RequestDelayedRedraw(ViewRedrawRequests.RenderOverlay);
            }
        }

        /// <summary>
        /// Both the dock pane and the pushpin toggle must be on; when false, OverlayRender returns
        /// before touching the projected list or the visibility cache.
        /// </summary>
        public bool Enabled => _paneVisible && _pushPinsEnabled;

        public void SetPaneVisible(bool visible)
        {
            _paneVisible = visible;
            Autodesk.Pelvotor.Api.Application.MainDocument.ActiveView?.RequestDelayedRedraw(ViewRedrawRequests.RenderOverlay);
        }

        public bool GetPushPinsEnabled() => _pushPinsEnabled;

        public void SetPushPinsEnabled(bool enabled)
        {
            _pushPinsEnabled = enabled;
            Autodesk.Pelvotor.Api.Application.MainDocument.ActiveView?.RequestDelayedRedraw(ViewRedrawRequests.RenderOverlay);
        }

        public string GetActivePushPinId() => _activePushPinId;

        /// <summary>
        /// Null or empty clears the selection and ends clash highlighting, while an id found in the
        /// dictionary moves the camera to that pin and starts highlighting. An unknown id still
        /// becomes active but does neither. In every case temporary pins are dropped and the mode
        /// returns to Normal.
        /// </summary>
        public void SetActivePushPin(string pushPinId)
        {
            _activePushPinId = pushPinId;
            _tempPushPins.Clear();

            if (string.IsNullOrEmpty(pushPinId))
            {
                ClashHighlightingManager.Instance.EndClashHighlighting();
            }
            else
            {
                if (_pushPins.TryGetValue(pushPinId, out PushPinData pushPin))
                {
                    ApplyPushPin(pushPin);
                    ClashHighlightingManager.Instance.BeginClashHighlighting(pushPin);
                }
            }

            _mode = RenderMode.Normal;
            Autodesk.Pelvotor.Api.Application.MainDocument.ActiveView?.RequestDelayedRedraw(ViewRedrawRequests.RenderOverlay);
        }

        /// <summary>
        /// Only the active pin can be dragged, and only when a document model whose id matches the
        /// pin's ModelId exists and ModelIsNwd accepts it; every other case returns false.
        /// </summary>
        public bool CanDragPushPin(PushPinData pushPin)
        {
            if (_activePushPinId != null && pushPin != null && pushPin.Identifier == _activePushPinId)
            {
                var model = Autodesk.Pelvotor.Api.Application.MainDocument.Models
                    .FirstOrDefault(m => ModelUtils.IdForModel(m) == pushPin.ModelId);
                if (model != null)
                {
                    return PushPinDataConvertor.ModelIsNwd(model);
                }
            }

            return false;
        }

        public bool CanDragPushPin(string pushPinId)
        {
            // Checks the key first so the indexer cannot throw for an unknown id.
            return pushPinId != null && _pushPins.ContainsKey(pushPinId) && CanDragPushPin(_pushPins[pushPinId]);
        }

        /// <summary>
        /// The raw location is in the given model's coordinates and is converted with that model's
        /// model-to-world transform before being stored on the existing pin. Unknown ids and a null
        /// model are ignored, and whether the pin may be dragged is not checked here.
        /// </summary>
        public void DragPushPin(string pushPinId, Autodesk.Pelvotor.Api.Model model, double[] location)
        {
            if (pushPinId != null && _pushPins.ContainsKey(pushPinId) && model != null)
            {
                var matrix = PushPinDataConvertor.GetModelToWorldTransform(model);
                _pushPins[pushPinId].Location = PushPinDataConvertor.GetLocation(location, matrix);
                Autodesk.Pelvotor.Api.Application.MainDocument.ActiveView?.RequestDelayedRedraw(ViewRedrawRequests.RenderOverlay);
            }
        }

        /// <summary>
        /// Returns to the starting state: no active pin (empty string), no stored or temporary
        /// pins, no highlighting and Normal mode.
        /// </summary>
        public void ClearPushPins()
        {
            _activePushPinId = "";
            _pushPins.Clear();
            _tempPushPins.Clear();
            ClashHighlightingManager.Instance.EndClashHighlighting();
            _mode = RenderMode.Normal;
            Autodesk.Pelvotor.Api.Application.MainDocument.ActiveView?.RequestDelayedRedraw(ViewRedrawRequests.RenderOverlay);
        }

        /// <summary>
        /// Each pin is converted on its own, so one bad entry does not stop the rest. Pins the
        /// converter rejects are skipped quietly, while exceptions are counted and only the last is
        /// logged. Entries are keyed by the converted identifier, so a repeated identifier replaces
        /// the earlier pin. Pins not in the list are kept.
        /// </summary>
        public void AddOrUpdatePushPins(List<PushPinData> pushPins)
        {
            var errorCount = 0;
            Exception lastError = null;
            
            foreach (var pushPin in pushPins)
            {
                try
                {
                    if (PushPinDataConvertor.TryTransformPushPinData(pushPin, out var transformed))
                    {
                        _pushPins[transformed.Identifier] = transformed;
                    }
                }
                catch (Exception exception)
                {
                    errorCount++;
                    lastError = exception;
                }
            }

            if (errorCount > 0 && lastError != null)
            {
                Utils.AssertAndLog($"Failed to add or update {errorCount} pushPins. Last error was:\n{lastError}");
            }

            Autodesk.Pelvotor.Api.Application.MainDocument.ActiveView?.RequestDelayedRedraw(ViewRedrawRequests.RenderOverlay);
        }

        public void RemovePushPin(string pushPinId)
        {
            // The redraw is requested only when a pin was actually removed.
            if (pushPinId != null && _pushPins.Remove(pushPinId))
            {
                Autodesk.Pelvotor.Api.Application.MainDocument.ActiveView?.RequestDelayedRedraw(ViewRedrawRequests.RenderOverlay);
            }
        }

        private void EnsureModelVisible(string modelId)
        {
            // Find the model with the corresponding data sources
            var model = Autodesk.Pelvotor.Api.Application.MainDocument.Models
                .FirstOrDefault(m => ModelUtils.IdForModel(m) == modelId);

            // Only the model's root item is unhidden, and only if it is hidden; a ModelId with no
            // matching model is ignored.
            if (model != null && model.RootItem.IsHidden)
            {
                var items = new List<ModelItem> { model.RootItem };
                Autodesk.Pelvotor.Api.Application.MainDocument.Models.SetHidden(items, false);
            }
        }

        /// <summary>
        /// Restores the pin's saved viewpoint on the active view first, then makes sure the pin's
        /// model is shown.
        /// </summary>
        public void ApplyPushPin(PushPinData pushPin)
        {
            // Move the camera to the right place
            PushPinDataConvertor.RestorePushPinViewpoint(Autodesk.Pelvotor.Api.Application.MainDocument.ActiveView, pushPin);
            EnsureModelVisible(pushPin.ModelId);
        }

        /// <summary>
        /// Replaces the temporary pins with unlabeled, id-less ones in the default color; they are
        /// drawn only while Mode is Picking, and then always as selected.
        /// </summary>
        public void SetTemporaryPushPinsLocation(IEnumerable<Autodesk.Pelvotor.Api.Point3D> locations)
        {
            _tempPushPins = locations.Select(x => new PushPinRenderInfo()
            {
                Location = x,
                Color = HtmlColours.DefaultPushPin,
            }).ToList();

            Autodesk.Pelvotor.Api.Application.MainDocument.ActiveView?.RequestDelayedRedraw(ViewRedrawRequests.RenderOverlay);
        }

        public void ClearTemporaryPushPins()
        {
            _tempPushPins.Clear();
            _mode = RenderMode.Normal;
            Autodesk.Pelvotor.Api.Application.MainDocument.ActiveView?.RequestDelayedRedraw(ViewRedrawRequests.RenderOverlay);
        }

        public string HitTest(int x, int y)
        {
            // PushPin icons are 14px radius.  We only have the
            // x,y of the click, so we test against a square
            // slightly smaller than the icon.
            const int kRadius = 14;
           
            // The threshold is 14 × 0.75 = 10.5 px on each axis, so a click at (105, 200) hits a
            // pin projected at (100, 200), while one at (111, 200) misses. The list keeps the last
            // render's order, furthest first, so where pins overlap the furthest one under the
            // click is returned. A hit on a temporary pin also returns null, since those carry no
            // identifier.
            const double hitScale = 0.75;
            foreach (var pushPinInfo in _pushPinInfoList)
            {
                var projectionResult = pushPinInfo.ProjectionResult;
                if (projectionResult == null) continue;
                
                if (Math.Abs(x - projectionResult.X) < kRadius * hitScale &&
                    Math.Abs(y - projectionResult.Y) < kRadius * hitScale)
                {
                    return pushPinInfo.RenderInfo.IssueIdentifier;
                }
            }

            return null;
        }

        /// <summary>
        /// Built afresh on every Normal-mode render, so Label, Color and Draggable follow the pin's
        /// current data and the active id at draw time.
        /// </summary>
        private PushPinRenderInfo MakeRenderInfo(PushPinData pushPin)
        {
            return new PushPinRenderInfo()
            {
                IssueIdentifier = pushPin.Identifier,
                Location = LinearUtils.ArrayToPoint3D(pushPin.Location),
                Color = pushPin.Color,
                Label = pushPin.Label,
                Draggable = CanDragPushPin(pushPin),
            };
        }


        /// <summary>
        /// Each ModelId is looked up at most once per render, because OverlayRender clears
        /// _modelVisibilities first. An id with no matching model counts as hidden, so its pins are
        /// skipped.
        /// </summary>
        private bool IsModelVisible(string modelId)
        {
            if (_modelVisibilities.TryGetValue(modelId, out var visible))
            {
                return visible;
            }

            var model = Autodesk.Pelvotor.Api.Application.MainDocument.Models
                .FirstOrDefault(m => ModelUtils.IdForModel(m) == modelId);

            visible = model != null && !model.RootItem.IsHidden;
            _modelVisibilities.Add(modelId, visible);
            return visible;
        }

        private bool ShouldCullPushPin(Autodesk.Pelvotor.Api.Viewpoint vp, PushPinData pushPin)
        {
            // Cull the pushpin if it's too far away

            double cullRadius = Options.Instance.CullRadius;
            // A zero or negative CullRadius turns culling off. Example: a radius of 50 in a
            // document measured in feet becomes about 164 feet, so a pin 200 feet from the camera
            // is culled and one at 150 feet is kept.
            if (cullRadius > 0)
            {
                var cameraPosition = vp.Position;

                var pushPinPosition = LinearUtils.ArrayToPoint3D(pushPin.Location);

                var distanceFromCamera = cameraPosition.DistanceTo(pushPinPosition);

                var units = Autodesk.Pelvotor.Api.Application.MainDocument.Units;

                // Cull radius is stored in meters, but the distance is computed in the current model units
                var cullDistanceMaxInModelUnits = Autodesk.Pelvotor.Api.Interop.LcOaUnit.Convert(cullRadius, Autodesk.Pelvotor.Api.Units.Meters, units);

                if (distanceFromCamera > cullDistanceMaxInModelUnits)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A pin whose projection throws or returns null is left out of _pushPinInfoList, so in
        /// that frame it is neither drawn nor found by HitTest.
        /// </summary>
        private void ProjectRenderInfo(Autodesk.Pelvotor.Api.View view, PushPinRenderInfo renderInfo)
        {
            ProjectionResult projectionResult = null;
            try
            {
                projectionResult = view.ProjectPoint(renderInfo.Location, true, true);
            }
            catch (Exception)
            {
                // This will fail during 3d mouse mode due to the viewpoint being invalid.
            }

            if (projectionResult != null)
            {
                _pushPinInfoList.Add(new PushPinProjectedInfo()
                {
                    ProjectionResult = projectionResult,
                    RenderInfo = renderInfo
                });
            }
        }

        protected override void OnLoaded()
        {
            Instance = this;
        }

        protected override void OnUnloading()
        {
            Instance = null;
        }
        
        public override void OverlayRender(Autodesk.Pelvotor.Api.View view, Autodesk.Pelvotor.Api.Graphics graphics)
        {
            if (!Enabled) return;

            // The projected list and the visibility cache are rebuilt from nothing every frame;
            // HitTest reads the list between frames.
            _pushPinInfoList.Clear();
            _modelVisibilities.Clear();
            // One viewpoint copy is taken per frame and shared by every cull test.
            var vp = view.CreateViewpointCopy();

            if (_mode == RenderMode.Normal)
            {
                foreach (var pushPin in _pushPins.Values)
                {
                    // During overlay render, geometry will not be loaded.
                    // This means we cannot hide pushpins if their corresponding model is not visible.
                    // So we record model visibility before this render operation, in an pre-processing
                    // step, so that the visibility information is valid throughout.
                    if (!IsModelVisible(pushPin.ModelId) || ShouldCullPushPin(vp, pushPin)) continue;
                    ProjectRenderInfo(view, MakeRenderInfo(pushPin));
                }
            }
            else
            {
                // Picking mode draws only the temporary pins, so stored pins are neither culled
                // nor shown.
                foreach (var pushPinRenderInfo in _tempPushPins)
                {
                    ProjectRenderInfo(view, pushPinRenderInfo);
                }
            }
            
            // Sort the pushPins into the render order we want
            _pushPinInfoList.Sort((PushPinProjectedInfo a, PushPinProjectedInfo b) =>
            {
                // Furthest first
                return b.ProjectionResult.Depth.CompareTo(a.ProjectionResult.Depth);
            });

            // The counter starts at zero and the loop breaks once it exceeds 10000, so at most
            // 10001 sorted entries are drawn or queued.
            const int PushPinCullThreshold = 10000;
            // Pick out the active pushPin since we have to do it outside the sort
            // so that it renders on top.
            var activeProjectionInfos = new List<PushPinProjectedInfo>();
            int i = 0;
            foreach (var pushPinInfo in _pushPinInfoList)
            {
                if (i > PushPinCullThreshold) break;
                i++;

                // Contains compares by reference, since PushPinRenderInfo does not override
                // equality, so it matches only the temporary objects themselves; Normal-mode infos
                // are always new objects and never match.
                if (_tempPushPins.Contains(pushPinInfo.RenderInfo))
                {
                    activeProjectionInfos.Add(pushPinInfo);
                }
                else if (pushPinInfo.RenderInfo.IssueIdentifier == _activePushPinId)
                {
                    activeProjectionInfos.Add(pushPinInfo);
                }
                else
                {
                    RenderItem(graphics, pushPinInfo, false);
                }
            }

            // Active and temporary pins are drawn after all others, still in depth order, so they
            // appear on top.
            foreach (var pushPinInfo in activeProjectionInfos)
            {
                RenderItem(graphics, pushPinInfo, true);
            }
        }

        /// <summary>
        /// Draws a filled outer disc and then a filled inner disc in the pin color. Selected pins
        /// use radii 20 and 14 instead of 14 and 10 and gain outlines, an optional label above the
        /// pin and, if draggable, a four-way move handle.
        /// </summary>
        private void RenderItem(Autodesk.Pelvotor.Api.Graphics graphics, PushPinProjectedInfo info, bool selected)
        {
            var pushPinColor = info.RenderInfo.Color;
            var pushPinLabel = info.RenderInfo.Label;
            var draggable = info.RenderInfo.Draggable;

            var projectionResult = info.ProjectionResult;
            var x = projectionResult.X;
            var y = projectionResult.Y;

            var outerRadius = selected ? LabelMargin : 14;
            var innerRadius = selected ? 14 : 10;

            // An empty or white pin color gets the fallback outer color; otherwise the outer disc
            // is white, or the highlight color when selected. An empty color also fills the inner
            // disc white, because GetColor maps empty to white.
            if (string.IsNullOrEmpty(pushPinColor) || pushPinColor.Equals(HtmlColours.White, StringComparison.OrdinalIgnoreCase))
            {
                graphics.Color(GetColor(HtmlColours.FallbackPushPin), 1.0);
            }
            else
            {
                graphics.Color(GetColor(selected ? HtmlColours.SelectedPushPinHightlight : HtmlColours.White), 1.0);
            }

            // This is the pushpin with the exlamation point
            graphics.Circle(new Autodesk.Pelvotor.Api.Point2D(x, y), outerRadius, true);
            graphics.Color(GetColor(pushPinColor), 1.0);
            graphics.Circle(new Autodesk.Pelvotor.Api.Point2D(x, y), innerRadius, true);

            if (selected)
            {
                graphics.Color(GetColor(HtmlColours.SelectedPushPinOutline), 1.0);
                graphics.Circle(new Autodesk.Pelvotor.Api.Point2D(x, y), outerRadius, false);
                graphics.Circle(new Autodesk.Pelvotor.Api.Point2D(x, y), outerRadius - 1, false);
                graphics.Color(Autodesk.Pelvotor.Api.Color.White, 1.0);
                graphics.Circle(new Autodesk.Pelvotor.Api.Point2D(x, y), innerRadius, false);

                if (!string.IsNullOrEmpty(pushPinLabel))
                {
                    var textWidthAndHeight = graphics.Text2DExtents(_labelFont, pushPinLabel);

                    if (textWidthAndHeight != null)
                    {
                        Autodesk.Pelvotor.Api.Vector2D textSize = textWidthAndHeight.Bounds.Size;

                        var labelBackgroundWidth = Math.Max(textSize.X, MinLabelWidth);
                        var labelBackgroundHeight = textSize.Y;

                        // Draw the label background
                        var labelCenter = new Autodesk.Pelvotor.Api.Point2D(x, y - outerRadius - LabelMargin);

                        var labelXLeft = labelCenter.X - labelBackgroundWidth / 2 - LabelPadding;
                        var labelXRight = labelCenter.X + labelBackgroundWidth / 2 + LabelPadding;
                        var labelYBottom = labelCenter.Y;
                        var labelYTop = labelCenter.Y - labelBackgroundHeight - LabelPadding * 2;

                        var textPosition = new Autodesk.Pelvotor.Api.Point2D(labelCenter.X - textSize.X / 2, labelYTop + LabelPadding);

                        graphics.Color(GetColor(HtmlColours.LabelBackground), LabelBackgroundAlpha);
                        graphics.Rectangle(new Autodesk.Pelvotor.Api.Point2D(labelXLeft, labelYTop), new Autodesk.Pelvotor.Api.Point2D(labelXRight, labelYBottom), true);

                        graphics.LineWidth(LabelBorderWidth);
                        graphics.Color(Autodesk.Pelvotor.Api.Color.White, 1.0);
                        graphics.Rectangle(new Autodesk.Pelvotor.Api.Point2D(labelXLeft, labelYTop), new Autodesk.Pelvotor.Api.Point2D(labelXRight, labelYBottom), false);


                        // Draw the text
                        graphics.Text2D(_labelFont, pushPinLabel, textPosition, LabelTextOffsetX, LabelTextOffsetY);
                    }
                }

                if (draggable)
                {
                    graphics.Color(Autodesk.Pelvotor.Api.Color.White, 1.0);

                    // The handle is a white cross with 8 px arms plus four filled triangles, one
                    // per direction, each with its point 12 px out and a 6 px wide base 6 px from
                    // the centre.
                    var extent = 8;
                    var lineWidth = 2;
                    graphics.LineWidth(lineWidth);
                    graphics.Line(new Autodesk.Pelvotor.Api.Point2D(x - extent, y), new Autodesk.Pelvotor.Api.Point2D(x + extent, y));
                    graphics.Line(new Autodesk.Pelvotor.Api.Point2D(x, y - extent), new Autodesk.Pelvotor.Api.Point2D(x, y + extent));
                    
                    var triExtent = 12;
                    var triTip = 6;
                    var triHalfWidth = 3;
                    graphics.Triangle(
                        new Autodesk.Pelvotor.Api.Point2D(x + triExtent, y),
                        new Autodesk.Pelvotor.Api.Point2D(x + triTip, y - triHalfWidth),
                        new Autodesk.Pelvotor.Api.Point2D(x + triTip, y + triHalfWidth), true);
                    graphics.Triangle(
                        new Autodesk.Pelvotor.Api.Point2D(x - triExtent, y),
                        new Autodesk.Pelvotor.Api.Point2D(x - triTip, y - triHalfWidth),
                        new Autodesk.Pelvotor.Api.Point2D(x - triTip, y + triHalfWidth), true);
                    graphics.Triangle(
                        new Autodesk.Pelvotor.Api.Point2D(x, y + triExtent),
                        new Autodesk.Pelvotor.Api.Point2D(x - triHalfWidth, y + triTip),
                        new Autodesk.Pelvotor.Api.Point2D(x + triHalfWidth, y + triTip), true);
                    graphics.Triangle(
                        new Autodesk.Pelvotor.Api.Point2D(x, y - triExtent),
                        new Autodesk.Pelvotor.Api.Point2D(x - triHalfWidth, y - triTip),
                        new Autodesk.Pelvotor.Api.Point2D(x + triHalfWidth, y - triTip), true);
                }
            }
        }

        /// <summary>
        /// Parses an HTML hex color once and caches it by the exact string, so spellings that
        /// differ only in case get separate entries; null or empty falls back to white and any
        /// alpha is dropped. A string ColorTranslator cannot parse throws here.
        /// </summary>
        private Autodesk.Pelvotor.Api.Color GetColor(string hexColor)
        {
            var hex = string.IsNullOrEmpty(hexColor) ? HtmlColours.White : hexColor;

            if (!_colorDict.TryGetValue(hex, out var xColor))
            {
                var drawColor = ColorTranslator.FromHtml(hex);
                xColor = Autodesk.Pelvotor.Api.Color.FromByteRGB(drawColor.R, drawColor.G, drawColor.B);
                _colorDict.Add(hex, xColor);
            }

            return xColor;
        }

        const string LabelFontFace = "Arial";
        const int LabelFontSize = 16;
        // Used for label positioning
        const int LabelPadding = 8;
        /// <summary>
        /// Besides the gap between a pin and its label, this is also the selected pin's outer
        /// radius in RenderItem.
        /// </summary>
        const int LabelMargin = 20;
        // In pixels
        const int MinLabelWidth = 45;
        /// <summary>
        /// Opacity passed with the label background color; the border and the pin discs are drawn
        /// fully opaque.
        /// </summary>
        const double LabelBackgroundAlpha = 0.8;
        const double LabelBorderWidth = 2;
        const int LabelTextOffsetX = -1;
        const int LabelTextOffsetY = -2;

        private static class HtmlColours
        {
            public const string LabelBackground = "#050505";
            public const string DefaultPushPin = "#ffba0c";
            public const string FallbackPushPin = "#696969";
            public const string SelectedPushPinOutline = "#808080";
            public const string SelectedPushPinHightlight = "#cdeaf7";
            public const string White = "#ffffff";
        }

        private bool _paneVisible = false;
        private readonly Dictionary<string, Autodesk.Pelvotor.Api.Color> _colorDict = new Dictionary<string, Autodesk.Pelvotor.Api.Color>();
        private TextFontInfo _labelFont;
        private RenderMode _mode = RenderMode.Normal;

        // cache of ModelId -> IsVisible
        private Dictionary<string, bool> _modelVisibilities = new Dictionary<string, bool>();
        /// <summary>
        /// Stored pins in world coordinates, keyed by identifier; the source for Normal-mode
        /// rendering, activation and dragging.
        /// </summary>
        private Dictionary<string, PushPinData> _pushPins = new Dictionary<string, PushPinData>();
        /// <summary>
        /// Projected, depth-sorted entries from the last overlay render, read by HitTest.
        /// </summary>
        private List<PushPinProjectedInfo> _pushPinInfoList = new List<PushPinProjectedInfo>();
        private bool _pushPinsEnabled = true;

        /// <summary>
        /// Empty string means no active pin; SetActivePushPin may also set it to null.
        /// </summary>
        private string _activePushPinId = "";

        private List<PushPinRenderInfo> _tempPushPins = new List<PushPinRenderInfo>();
    }
}
