using System.IO;
using Autodesk.Otg.Client.Entities.Model.Geometry;

namespace Autodesk.Otg.Client.Internal.Geometry
{
    /// <summary>
    /// Template interface for GeometryToBufferWriter.
    /// </summary>
    internal interface IGeometryBufferWriter
    {
        /// <summary>
        /// Write the contents of an IOtgGeometry object to stream.
        /// </summary>
        /// <param name="otgGeometry">An IOtgGeometry object</param>
        /// <param name="stream">Stream to serialize onto.</param>
        public void WriteGeometry(IOtgGeometry otgGeometry, Stream stream);
    }
}
