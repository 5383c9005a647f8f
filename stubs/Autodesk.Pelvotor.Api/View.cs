// Stand-in for the Pelvotor host API's view, viewpoint (camera), clip planes and overlay graphics:
// a plain pinhole camera over the document description's items, drawn with System.Drawing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Autodesk.Pelvotor.Api.Interop;

namespace Autodesk.Pelvotor.Api
{
    public enum ViewpointProjection { Perspective, Orthographic }
    public enum ViewChange { None, JumpTo, Animated }
    [Flags] public enum ViewRedrawRequests { None = 0, RenderOverlay = 1, Final = 2, All = 3 }
    public enum ImageGenerationStyle { Rendered, ScenePlusOverlay }
    public enum Cursor { Default, HandOpen, HandClosed, Pushpin, OrbitCursor }
    [Flags] public enum KeyModifiers { None = 0, Shift = 1, Control = 2, Alt = 4 }
    public enum ClipPlaneSetMode { ExplicitPlanesMode, CropBoxMode }
    public enum ClipPlaneAlignment { Custom, Top, Bottom, Front, Back, Left, Right }

    public class ProjectionResult
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Depth { get; set; }
    }

    public class PickItemResult
    {
        public ModelItem ModelItem { get; set; }
        public Point3D Point { get; set; }
    }

    public class ClipPlane
    {
        public bool Enabled { get; set; }
        public ClipPlaneAlignment Alignment { get; private set; } = ClipPlaneAlignment.Custom;
        public LcLPlane3f Plane { get; private set; } = new LcLPlane3f(new UnitVector3D(0, 0, 1), 0);

        public void Initialize(ClipPlaneAlignment alignment, UnitVector3D normal, double distance)
        {
            Alignment = alignment;
            Plane = new LcLPlane3f(normal, distance);
        }

        internal ClipPlane Copy() => new ClipPlane { Enabled = Enabled, Alignment = Alignment, Plane = new LcLPlane3f(Plane.GetNormal(), Plane.GetDistance()) };
    }

    public class ClipPlaneSet
    {
        private readonly List<ClipPlane> _planes = Enumerable.Range(0, 6).Select(_ => new ClipPlane()).ToList();

        public ClipPlaneSetMode Mode { get; set; } = ClipPlaneSetMode.ExplicitPlanesMode;
        public bool Enabled { get; set; }
        public BoundingBox3D Box { get; set; } = new BoundingBox3D(new Point3D(-1, -1, -1), new Point3D(1, 1, 1));
        public Transform3D BoxTransform { get; set; } = Transform3D.CreateIdentity();
        public int Size() => _planes.Count;
        public ClipPlane Get(int index) => _planes[index];

        internal ClipPlaneSet Copy()
        {
            var copy = new ClipPlaneSet { Mode = Mode, Enabled = Enabled, Box = Box, BoxTransform = BoxTransform };
            for (int i = 0; i < _planes.Count; i++) copy._planes[i] = _planes[i].Copy();
            return copy;
        }
    }

    /// <summary>A camera: position, rotation (local -Z looks forward, local Y is up), projection and height field.</summary>
    public class Viewpoint
    {
        private Vector3D _worldUp;
        private double? _focalDistance;

        public Point3D Position { get; set; } = new Point3D(0, -10, 0);
        public Rotation3D Rotation { get; set; } = Rotation3D.FromMatrix(Matrix3.FromRows(new Vector3D(1, 0, 0), new Vector3D(0, 0, 1), new Vector3D(0, -1, 0)));
        public double AspectRatio { get; set; } = 4.0 / 3.0;
        public ViewpointProjection Projection { get; set; } = ViewpointProjection.Perspective;
        /// <summary>Vertical field of view in radians (perspective) or visible height (orthographic).</summary>
        public double HeightField { get; set; } = Math.PI / 3;
        public ClipPlaneSet ClipPlanes { get; private set; } = new ClipPlaneSet();

        public bool HasWorldUpVector => _worldUp != null;
        public UnitVector3D WorldUpVector
        {
            get => _worldUp == null ? null : new UnitVector3D(_worldUp);
            set => _worldUp = value;
        }

        public bool HasFocalDistance => _focalDistance.HasValue;
        public double FocalDistance
        {
            get => _focalDistance ?? 1;
            set => _focalDistance = value;
        }

        public Vector3D ViewDirection => new Vector3D(0, 0, -1).Multiply(new Matrix3(Rotation));
        public Vector3D UpDirection => new Vector3D(0, 1, 0).Multiply(new Matrix3(Rotation));

        public void PointAt(Point3D target)
        {
            var dir = target - Position;
            if (dir.Length == 0) return;
            SetOrientation(dir, _worldUp ?? new Vector3D(0, 0, 1));
        }

        public void AlignUp(Vector3D up)
        {
            if (up == null) return;
            SetOrientation(ViewDirection, up);
        }

        private void SetOrientation(Vector3D direction, Vector3D up)
        {
            var z = direction.Normalize().Negate();
            var x = up.Cross(z);
            if (x.Length < 1e-9) x = (Math.Abs(z.Z) < 0.9 ? new Vector3D(0, 0, 1) : new Vector3D(0, 1, 0)).Cross(z);
            x = x.Normalize();
            var y = z.Cross(x);
            Rotation = Rotation3D.FromMatrix(Matrix3.FromRows(x, y, z));
        }

        public void ZoomBox(BoundingBox3D box)
        {
            if (box == null || box.IsEmpty) return;
            var center = box.Center;
            var radius = Math.Max((box.Max - box.Min).Length / 2, 1e-6);
            double distance;
            if (Projection == ViewpointProjection.Orthographic)
            {
                HeightField = 2 * radius;
                distance = 2 * radius;
            }
            else
            {
                distance = radius / Math.Sin(HeightField / 2);
            }
            Position = center.Add(ViewDirection.Normalize().Multiply(-distance));
            FocalDistance = distance;
        }

        public Viewpoint CreateCopy()
        {
            var copy = (Viewpoint)MemberwiseClone();
            copy.ClipPlanes = ClipPlanes.Copy();
            return copy;
        }

        /// <summary>World point to camera space (camera looks along local -Z).</summary>
        internal Vector3D ToCamera(Point3D p) => (p - Position).Multiply(new Matrix3(Rotation).Transpose());
    }

    /// <summary>The document's view: a camera over the document description, with pixel size Width x Height.</summary>
    public partial class View
    {
        private Viewpoint _viewpoint = new Viewpoint();
        private readonly Document _document;

        internal View(Document document, int width, int height)
        {
            _document = document;
            Width = width;
            Height = height;
            _viewpoint.AspectRatio = (double)width / height;
            Viewer = new LcOpKernelViewer(this);
        }

        public int Width { get; set; }
        public int Height { get; set; }
        public object Viewer { get; }
        /// <summary>Where the camera pivots; set through LcRmAutoCAM.SetPivot.</summary>
        public Point3D Pivot { get; set; }
        /// <summary>Redraw requests since the last RenderOverlay.</summary>
        public ViewRedrawRequests PendingRedraw { get; private set; }
        public int RedrawRequestCount { get; private set; }

        public Viewpoint CreateViewpointCopy() => _viewpoint.CreateCopy();

        public void CopyViewpointFrom(Viewpoint viewpoint, ViewChange change)
        {
            _viewpoint = viewpoint.CreateCopy();
        }

        public void RequestDelayedRedraw(ViewRedrawRequests requests)
        {
            PendingRedraw |= requests;
            RedrawRequestCount++;
        }

        public ProjectionResult ProjectPoint(Point3D point, bool clipToView, bool includeDepth) => Project(_viewpoint, point, Width, Height);

        internal static ProjectionResult Project(Viewpoint vp, Point3D point, int width, int height)
        {
            var c = vp.ToCamera(point);
            if (vp.Projection == ViewpointProjection.Orthographic)
            {
                var scale = height / vp.HeightField;
                return new ProjectionResult { X = width / 2.0 + c.X * scale, Y = height / 2.0 - c.Y * scale, Depth = -c.Z };
            }
            if (c.Z >= 0) return null; // behind the camera
            var f = height / 2.0 / Math.Tan(vp.HeightField / 2);
            return new ProjectionResult { X = width / 2.0 + f * c.X / -c.Z, Y = height / 2.0 - f * c.Y / -c.Z, Depth = -c.Z };
        }

        /// <summary>The item whose pick rectangle (view pixels, moved with the camera) holds the point: the smallest such visible item; the point under the pixel at the item's depth.</summary>
        public PickItemResult PickItemFromPoint(int x, int y)
        {
            var item = _document.Models.SelectMany(m => m.RootItem.DescendantsAndSelf)
                .Where(i => PickRectangleOf(i)?.Contains(x, y) == true && !i.IsHiddenInTree)
                .OrderBy(i => i.PickRectangle.Value.Width * i.PickRectangle.Value.Height)
                .FirstOrDefault();
            if (item == null) return null;
            return new PickItemResult { ModelItem = item, Point = Unproject(x, y, (item.Point != null ? Project(_viewpoint, item.Point, Width, Height)?.Depth : null) ?? _viewpoint.FocalDistance) };
        }

        /// <summary>The world point at the given distance along the ray through a view pixel.</summary>
        public Point3D Unproject(double x, double y, double distance)
        {
            var m = new Matrix3(_viewpoint.Rotation);
            Vector3D local;
            if (_viewpoint.Projection == ViewpointProjection.Orthographic)
            {
                var scale = Height / _viewpoint.HeightField;
                local = new Vector3D((x - Width / 2.0) / scale, (Height / 2.0 - y) / scale, -distance);
            }
            else
            {
                var f = Height / 2.0 / Math.Tan(_viewpoint.HeightField / 2);
                local = new Vector3D((x - Width / 2.0) / f * distance, (Height / 2.0 - y) / f * distance, -distance);
            }
            return _viewpoint.Position.Add(local.Multiply(m));
        }

        /// <summary>Draws the visible items' pick rectangles and names, seen from this view's camera.</summary>
        public Bitmap GenerateImage(ImageGenerationStyle style, int width, int height, bool antiAlias) =>
            Render(_viewpoint, width, height, style == ImageGenerationStyle.ScenePlusOverlay);

        internal Bitmap Render(Viewpoint viewpoint, int width, int height, bool withOverlay)
        {
            var bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height));
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
            {
                g.Clear(System.Drawing.Color.LightGray);
                double sx = (double)width / Width, sy = (double)height / Height;
                foreach (var item in _document.Models.SelectMany(m => m.RootItem.DescendantsAndSelf).Where(i => !i.IsHiddenInTree))
                {
                    RectangleF? rect = null;
                    if (viewpoint == _viewpoint && PickRectangleOf(item).HasValue)
                    {
                        var r = PickRectangleOf(item).Value;
                        rect = new RectangleF((float)(r.X * sx), (float)(r.Y * sy), (float)(r.Width * sx), (float)(r.Height * sy));
                    }
                    else if (item.Point != null && Project(viewpoint, item.Point, width, height) is ProjectionResult p)
                    {
                        rect = new RectangleF((float)p.X - 5, (float)p.Y - 5, 10, 10);
                    }
                    if (rect == null) continue;
                    g.FillRectangle(Brushes.SteelBlue, rect.Value);
                    g.DrawString(item.DisplayName ?? "", SystemFonts.DefaultFont, Brushes.Black, rect.Value.X, rect.Value.Y);
                }
            }
            if (withOverlay)
            {
                RenderOverlay(bitmap);
            }
            return bitmap;
        }

        /// <summary>Calls every loaded render plug-in's OverlayRender into a bitmap of the view's size (or the given one).</summary>
        public Graphics RenderOverlay(Bitmap target = null)
        {
            var graphics = new Graphics(target ?? new Bitmap(Width, Height));
            // Render plug-ins load on demand, the first time the view renders.
            foreach (var record in Application.Plugins.Records.Where(r => typeof(Plugins.RenderPlugin).IsAssignableFrom(r.PluginType) && r.IsEnabled).ToList())
            {
                ((Plugins.RenderPlugin)record.LoadPlugin()).OverlayRender(this, graphics);
            }
            PendingRedraw = ViewRedrawRequests.None;
            return graphics;
        }
    }

    [Flags] public enum TextFormattingFlags { None = 0, Left = 1, Center = 2, Right = 4 }

    public class TextFontInfo
    {
        public TextFontInfo(string fontFace, int size, TextFormattingFlags flags, bool bold, bool italic)
        {
            FontFace = fontFace; Size = size; Flags = flags; Bold = bold; Italic = italic;
        }
        public string FontFace { get; }
        public int Size { get; }
        public TextFormattingFlags Flags { get; }
        public bool Bold { get; }
        public bool Italic { get; }
        internal Font ToFont() => new Font(FontFace, Size, (Bold ? FontStyle.Bold : 0) | (Italic ? FontStyle.Italic : 0), GraphicsUnit.Pixel);
    }

    public class TextExtents
    {
        public BoundingBox2D Bounds { get; set; }
    }

    /// <summary>Overlay drawing into a bitmap; each call is also kept as a line in Operations.</summary>
    public partial class Graphics
    {
        private System.Drawing.Color _color = System.Drawing.Color.White;
        private float _lineWidth = 1;

        public Graphics(Bitmap bitmap) { Bitmap = bitmap; }

        public Bitmap Bitmap { get; }
        public List<string> Operations { get; } = new List<string>();

        private void Draw(Action<System.Drawing.Graphics> draw)
        {
            using (var g = System.Drawing.Graphics.FromImage(Bitmap)) { draw(g); }
        }

        public void Color(Color color, double alpha)
        {
            _color = color.ToDrawingColor(alpha);
            Operations.Add($"color {color} {alpha:0.##}");
        }

        public void LineWidth(double width)
        {
            _lineWidth = (float)width;
            Operations.Add($"linewidth {width:0.##}");
        }

        public void Circle(Point2D center, double radius, bool filled)
        {
            var r = new RectangleF((float)(center.X - radius), (float)(center.Y - radius), (float)(2 * radius), (float)(2 * radius));
            Draw(g => { if (filled) g.FillEllipse(new SolidBrush(_color), r); else g.DrawEllipse(new Pen(_color, _lineWidth), r); });
            Operations.Add($"circle {center} r={radius:0.##} {(filled ? "filled" : "outline")}");
        }

        public void Rectangle(Point2D corner1, Point2D corner2, bool filled)
        {
            var r = RectangleF.FromLTRB((float)Math.Min(corner1.X, corner2.X), (float)Math.Min(corner1.Y, corner2.Y), (float)Math.Max(corner1.X, corner2.X), (float)Math.Max(corner1.Y, corner2.Y));
            Draw(g => { if (filled) g.FillRectangle(new SolidBrush(_color), r); else g.DrawRectangle(new Pen(_color, _lineWidth), r.X, r.Y, r.Width, r.Height); });
            Operations.Add($"rectangle {corner1} {corner2} {(filled ? "filled" : "outline")}");
        }

        public void Line(Point2D from, Point2D to)
        {
            Draw(g => g.DrawLine(new Pen(_color, _lineWidth), (float)from.X, (float)from.Y, (float)to.X, (float)to.Y));
            Operations.Add($"line {from} {to}");
        }

        public void Triangle(Point2D a, Point2D b, Point2D c, bool filled)
        {
            var points = new[] { new PointF((float)a.X, (float)a.Y), new PointF((float)b.X, (float)b.Y), new PointF((float)c.X, (float)c.Y) };
            Draw(g => { if (filled) g.FillPolygon(new SolidBrush(_color), points); else g.DrawPolygon(new Pen(_color, _lineWidth), points); });
            Operations.Add($"triangle {a} {b} {c}");
        }

        public TextExtents Text2DExtents(TextFontInfo font, string text)
        {
            SizeF size;
            using (var f = font.ToFont())
            using (var g = System.Drawing.Graphics.FromImage(Bitmap)) { size = g.MeasureString(text, f); }
            return new TextExtents { Bounds = new BoundingBox2D(new Point2D(0, 0), new Point2D(size.Width, size.Height)) };
        }

        public void Text2D(TextFontInfo font, string text, Point2D position, int offsetX, int offsetY)
        {
            Draw(g => { using (var f = font.ToFont()) g.DrawString(text, f, new SolidBrush(_color), (float)position.X + offsetX, (float)position.Y + offsetY); });
            Operations.Add($"text \"{text}\" {position}");
        }
    }
}
