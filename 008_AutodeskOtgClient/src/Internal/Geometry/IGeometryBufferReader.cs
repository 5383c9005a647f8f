using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Otg.Client.Entities.Model.Geometry;
using Autodesk.Otg.Client.Entities.Stream;

namespace Autodesk.Otg.Client.Internal.Geometry
{
    /// <summary>
    /// Template interface for StreamToGeometryReader.
    /// </summary>
    internal interface IGeometryBufferReader
    {
        /// <summary>
        /// Inflate a (one or more) IOtgGeometry object. This function is a template function that provides the inflate behavior 
        /// for various geometry types. The streams are forwarded directly from [AttributeStorage](--).Buffers.
        /// </summary>
        /// <param name="attributes">Attributes about geometry.</param>
        /// <param name="buffers">Geometry memory span buffers (GPU memory).</param>
        /// <returns>Inflated IOtgGeometry object.</returns>
        public IOtgGeometry ReadGeometry(IReadOnlyDictionary<byte, List<OtgAttributeStorage>> attributes, 
            ReadOnlySpan<MemoryStream> buffers);
    }
}
