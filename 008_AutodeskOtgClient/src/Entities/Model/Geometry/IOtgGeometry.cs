using Autodesk.Otg.Client.Entities.Stream;

namespace Autodesk.Otg.Client.Entities.Model.Geometry
{
    /// <summary>
    /// A public interface of all OtgGeometry classes.
    /// </summary>
    public interface IOtgGeometry
    {
        /// <summary>
        /// The geometry type.
        /// </summary>
        OtgGeometryType Type { get; }
    }
}
