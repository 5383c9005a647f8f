using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Otg.Client.Entities.Stream;
using Autodesk.Otg.Client.Entities.Model.Geometry;

namespace Autodesk.Otg.Client.Internal.Geometry
{
    /// <summary>
    ///     Writes geometry into the .otg format used by the Manifold backend.
    /// </summary>
    [Obsolete("Experimental class: Not for production use", false)]
    public sealed class GeometryResourceWriter
    {
        /// <summary>
        ///     Maps geometry types to geometry writer factory methods.
        /// </summary>
        private readonly IDictionary<OtgGeometryType, Func<IGeometryBufferWriter>> _geometryBufferWriterFactories =
            new Dictionary<OtgGeometryType, Func<IGeometryBufferWriter>>
            {
                { OtgGeometryType.Triangles, () => new TriangleGeometryBufferWriter() }
            };

        private static readonly Lazy<GeometryResourceWriter> RESOURCE_WRITER =
            new Lazy<GeometryResourceWriter>(() => new GeometryResourceWriter());

        /// <summary>
        ///    Ensures we only ever have one of these writer, so that writer implementations can
        ///    register new geometry types.
        /// </summary>
        public static GeometryResourceWriter Instance => RESOURCE_WRITER.Value;

        public void WriteGeometry(Stream stream, IOtgGeometry geometry)
        {
            if (geometry == null)
            {
                throw new ArgumentNullException(nameof(geometry));
            }

            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (_geometryBufferWriterFactories.TryGetValue(geometry.Type, out var geometryBufferWriterFactory))
            {
                geometryBufferWriterFactory().WriteGeometry(geometry, stream);
            }
            else
            {
                throw new NotImplementedException($"Unsupported geometry: {geometry.Type}");
            }
        }
    }
}
