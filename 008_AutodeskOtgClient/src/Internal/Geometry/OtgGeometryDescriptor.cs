/*
 * Carries a geometry type, its attribute records and their buffers from a subclass to
 * WriteDescriptor; each attribute's BufferIndex indexes Buffers.
 */
using System.Collections.Generic;
using System.IO;
using Autodesk.Otg.Client.Entities.Stream;

namespace Autodesk.Otg.Client.Internal.Geometry
{
    internal sealed class OtgGeometryDescriptor
    {
        public OtgGeometryType GeometryType { get; set; }
        public IList<OtgAttributeStorage> Attributes { get; } = new List<OtgAttributeStorage>();
        public IList<Stream> Buffers { get; } = new List<Stream>();
    }
}
