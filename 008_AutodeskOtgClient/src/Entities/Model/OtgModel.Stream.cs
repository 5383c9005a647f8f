/*
 * Adds to OtgModel (read from the model JSON) the inflated stream parts: its fragments and the
 * shared geometry and bounding-box arrays. OtgModel's properties have private setters, so only
 * code inside OtgModel can replace them, and the JSON reader leaves them null.
 */
using System;
using System.Reflection;
using Autodesk.Otg.Client.Entities.Model.Geometry;
using Autodesk.Otg.Client.Entities.Model.Materials;
using Autodesk.Otg.Client.Entities.Stream;

namespace Autodesk.Otg.Client.Entities.Model
{
    /// <summary>
    /// A class containing an inflated OTG stream file.
    /// </summary>
    public sealed partial class OtgModel
    {
        #region Fields

        /// <summary>
        /// Shared assets for all fragments.
        /// </summary>
        public OtgModelSharedAssets SharedAssets { get; private set; }

        /// <summary>
        /// An array of fragments (geometry + transform + material.)
        /// </summary>
        public OtgFragment[] Fragments { get; private set; }

        #endregion
    }

    /// <summary>
    /// A class that contain shared assets for all fragments.
    /// </summary>
    public sealed partial class OtgModelSharedAssets
    {
        #region Properties

        /// <summary>
        /// An array of IOtgGeometry objects.
        /// </summary>
        public IOtgGeometry[] Geometries { get; set; }

        /// <summary>
        /// An array of OtgBoundingBox objects.
        /// </summary>
        public OtgBoundingBox[] BoundingBoxes { get; set; }

        #endregion
    }
}
