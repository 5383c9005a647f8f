/*
 * Holds an inflated model made of its version, its fragments and the shared geometry, material and
 * bounding-box arrays. The top-level properties have private setters, so only code inside OtgModel
 * can replace them. The constructor sets only Version, so SharedAssets and Fragments stay null
 * until the class assigns them.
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
    public sealed class OtgModel
    {
        #region Fields

        /// <summary>
        /// Version of the OTG stream.
        /// </summary>
        public Version Version { get; private set; }

        /// <summary>
        /// Shared assets for all fragments.
        /// </summary>
        public OtgModelSharedAssets SharedAssets { get; private set; }

        /// <summary>
        /// An array of fragments (geometry + transform + material.)
        /// </summary>
        public OtgFragment[] Fragments { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// An empty constructor.
        /// </summary>
        public OtgModel()
        {
            // Version comes from the entry assembly, which is the running application and not this
            // library. GetEntryAssembly returns null when no managed entry point exists, and the
            // null-conditional then leaves Version null.
            Version = Assembly.GetEntryAssembly()?.GetName().Version;
        }

        #endregion
    }

    /// <summary>
    /// A class that contain shared assets for all fragments.
    /// </summary>
    public sealed class OtgModelSharedAssets
    {
        #region Properties

        /// <summary>
        /// An array of IOtgGeometry objects.
        /// </summary>
        public IOtgGeometry[] Geometries { get; set; }

        /// <summary>
        /// An array of OtgMaterialManifest objects.
        /// </summary>
        public OtgMaterialManifest[] Materials { get; set; }

        /// <summary>
        /// An array of OtgBoundingBox objects.
        /// </summary>
        public OtgBoundingBox[] BoundingBoxes { get; set; }

        #endregion
    }
}
