// Stand-in for the Pelvotor host API's grids and levels: grid systems of straight grid lines (in
// plan) and levels (by elevation), the active system, and the grid intersection closest to a point.
//
// Document description: "grids": { "active": "<system name>", "systems": [ { "name": "...",
//   "lines": [ { "name": "A", "start": [x,y], "end": [x,y] } ], "levels": [ { "name": "L1", "elevation": 0 } ] } ] }
// The active system defaults to the first one.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Pelvotor.Api
{
    public class GridLine
    {
        public string DisplayName { get; set; }
        public Point2D Start { get; set; }
        public Point2D End { get; set; }
        public override string ToString() => DisplayName;
    }

    public class GridLevel
    {
        public string DisplayName { get; set; }
        public double Elevation { get; set; }
        public override string ToString() => DisplayName;
    }

    public class GridIntersection
    {
        /// <summary>"line1-line2 : level", or "line1-line2" when the system has no levels.</summary>
        public string DisplayName { get; set; }
        public GridLevel Level { get; set; }
        public GridLine Line1 { get; set; }
        public GridLine Line2 { get; set; }
        public Point3D Position { get; set; }
        public override string ToString() => DisplayName;
    }

    public class GridSystem
    {
        public string DisplayName { get; set; }
        public List<GridLine> Lines { get; } = new List<GridLine>();
        public List<GridLevel> Levels { get; } = new List<GridLevel>();

        /// <summary>
        /// The crossing of two (non-parallel) grid lines nearest the point in plan, on the highest
        /// level at or below the point (the lowest level when the point is below them all); null
        /// when no two lines cross.
        /// </summary>
        public GridIntersection ClosestIntersection(Point3D point)
        {
            GridIntersection best = null;
            var bestDistance = double.MaxValue;
            for (var i = 0; i < Lines.Count; i++)
            {
                for (var j = i + 1; j < Lines.Count; j++)
                {
                    var crossing = Cross(Lines[i], Lines[j]);
                    if (crossing == null) continue;
                    var distance = Math.Sqrt(Math.Pow(crossing.X - point.X, 2) + Math.Pow(crossing.Y - point.Y, 2));
                    if (distance >= bestDistance) continue;
                    bestDistance = distance;
                    best = new GridIntersection { Line1 = Lines[i], Line2 = Lines[j] };
                }
            }
            if (best == null) return null;
            var ordered = Levels.OrderBy(l => l.Elevation).ToList();
            best.Level = ordered.LastOrDefault(l => l.Elevation <= point.Z) ?? ordered.FirstOrDefault();
            var crossingPoint = Cross(best.Line1, best.Line2);
            best.Position = new Point3D(crossingPoint.X, crossingPoint.Y, best.Level?.Elevation ?? point.Z);
            best.DisplayName = best.Line1.DisplayName + "-" + best.Line2.DisplayName + (best.Level != null ? " : " + best.Level.DisplayName : "");
            return best;
        }

        private static Point2D Cross(GridLine a, GridLine b)
        {
            double dax = a.End.X - a.Start.X, day = a.End.Y - a.Start.Y, dbx = b.End.X - b.Start.X, dby = b.End.Y - b.Start.Y;
            var det = dax * dby - day * dbx;
            if (Math.Abs(det) < 1e-12) return null;
            var t = ((b.Start.X - a.Start.X) * dby - (b.Start.Y - a.Start.Y) * dbx) / det;
            return new Point2D(a.Start.X + t * dax, a.Start.Y + t * day);
        }
    }

    public partial class Document
    {
        public Autodesk.Pelvotor.Api.DocumentParts.DocumentGrids Grids { get; private set; } = new Autodesk.Pelvotor.Api.DocumentParts.DocumentGrids();

        /// <summary>
        /// The host has one grids part for its main document, as it has one clash part: a document opened as
        /// the main one takes the previous main document's part, holding this document's own grid systems.
        /// </summary>
        internal void TakeMainGridsPart(Document previous)
        {
            if (previous == null || previous == this) return;
            var part = previous.Grids;
            part.Systems.Clear();
            part.Systems.AddRange(Grids.Systems);
            part.ActiveSystem = Grids.ActiveSystem;
            Grids = part;
        }
    }
}

namespace Autodesk.Pelvotor.Api.DocumentParts
{
    public class DocumentGrids
    {
        private GridSystem _activeSystem;

        public List<GridSystem> Systems { get; } = new List<GridSystem>();

        public event EventHandler Changed;

        /// <summary>Null when the document has no grids; setting it raises Changed.</summary>
        public GridSystem ActiveSystem
        {
            get => _activeSystem;
            set
            {
                _activeSystem = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Adds a system; the first one added becomes active. Raises Changed.</summary>
        public void AddSystem(GridSystem system)
        {
            Systems.Add(system);
            if (_activeSystem == null) _activeSystem = system;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        internal void ReadDescription(JToken grids)
        {
            if (grids == null) return;
            foreach (var s in grids["systems"] ?? new JArray())
            {
                var system = new GridSystem { DisplayName = (string)s["name"] };
                foreach (var l in s["lines"] ?? new JArray())
                {
                    system.Lines.Add(new GridLine
                    {
                        DisplayName = (string)l["name"],
                        Start = new Point2D((double)l["start"][0], (double)l["start"][1]),
                        End = new Point2D((double)l["end"][0], (double)l["end"][1]),
                    });
                }
                foreach (var l in s["levels"] ?? new JArray())
                {
                    system.Levels.Add(new GridLevel { DisplayName = (string)l["name"], Elevation = (double?)l["elevation"] ?? 0 });
                }
                Systems.Add(system);
            }
            _activeSystem = Systems.FirstOrDefault(s => s.DisplayName == (string)grids["active"]) ?? Systems.FirstOrDefault();
        }
    }
}
