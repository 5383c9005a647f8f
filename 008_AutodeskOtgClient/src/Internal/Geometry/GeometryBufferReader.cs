using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Otg.Client.Entities.Model.Geometry;
using Autodesk.Otg.Client.Entities.Stream;

namespace Autodesk.Otg.Client.Internal.Geometry
{
    internal abstract class GeometryBufferReader<TGeometryType> : IGeometryBufferReader
        where TGeometryType : IOtgGeometry, new()
    {
        /// <summary>
        /// Called to optimize geometry after load.
        /// </summary>
        /// <param name="geometry"> The geometry to be finalized. </param>
        protected abstract void FinalizeGeometry(TGeometryType geometry);

        /// <summary>
        /// Read an attribute from a buffer.
        /// </summary>
        /// <param name="geometry"> The geometry to read into. </param>
        /// <param name="attribute"> Description of the attribute to be read. </param>
        /// <param name="reader"> Binary reader for the stream, the stream is left positioned at the beginning of the next attribute in the sequence. </param>
        internal abstract void ReadAttribute(TGeometryType geometry, OtgAttributeStorage attribute, BinaryReader reader);

        /// <inheritdoc />
        public IOtgGeometry ReadGeometry(IReadOnlyDictionary<byte, List<OtgAttributeStorage>> attributes, ReadOnlySpan<MemoryStream> buffers)
        {
            var geometry = new TGeometryType();

            foreach (var bufferIndex in attributes.Keys)
            {
                var buffer = buffers[bufferIndex];
                buffer.Position = 0; // Place our internal cursor at the beginning of the buffer
                using var reader = new BinaryReader(buffer, System.Text.Encoding.ASCII, leaveOpen: true);
                while (buffer.Position < buffer.Length)
                {
                    foreach (var attribute in attributes[bufferIndex])
                    {
                        ReadAttribute(geometry, attribute, reader);
                    }
                }
            }

            FinalizeGeometry(geometry);

            return geometry;
        }
    }
}
