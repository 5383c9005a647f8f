/*
 * Data for a push pin: identifiers, object id and name, label and title, a location, camera fields
 * such as eye, target and up vectors with either a field of view or an orthographic height, a
 * color, the list of ViewableDocument entries forming its view context, and clip planes.
 */
using System.Collections.Generic;

namespace Autodesk.BIM360.DesktopIssues.DTO
{
    public class ViewableDocument
    {
        public string Urn { get; set; }
        public string ViewableName { get; set; }
        public string ViewableId { get; set; }
    }

    public class PushPinData
    {
        public string Identifier { get; set; }
        public string ExternalId { get; set; }
        public int ObjectId { get; set; }
        public string ObjectName { get; set; }
        public string Label { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Vectors are double arrays whose length no code here fixes or checks.
        /// </summary>
        public double[] Location { get; set; }
        public double[] Eye { get; set; }
        public double[] Target { get; set; }
        public double[] Up { get; set; }
        public double[] WorldUpVector { get; set; }
        public bool IsOrthographic { get; set; }
        public double AspectRatio { get; set; }
        /// <summary>
        /// FieldOfView and OrthographicHeight are nullable, so either may be null; nothing here
        /// ties them to IsOrthographic.
        /// </summary>
        public double? FieldOfView { get; set; }
        public double? OrthographicHeight { get; set; }
        public string Color { get; set; }
        public double DistanceToOrbit { get; set; }
        public string ModelId { get; set; }
        public List<ViewableDocument> ViewContext { get; set; }
        public string ScreenShotDataId { get; set; }
        /// <summary>
        /// Jagged array in which each element is its own double array.
        /// </summary>
        public double[][] ClipPlanes { get; set; }
    }
}
