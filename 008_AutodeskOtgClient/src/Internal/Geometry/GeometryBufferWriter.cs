/*
 * Serializes a geometry into the layout GeometryResourceReader parses: the header, the buffer
 * offsets, the attribute records, padding to four bytes, then the buffers back to back.
 * WriteGeometry casts the geometry to the writer's type, a subclass builds the descriptor, and
 * WriteDescriptor emits its parts in that fixed order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Autodesk.Otg.Client.Entities.Model.Geometry;
using Autodesk.Otg.Client.Entities.Stream;

namespace Autodesk.Otg.Client.Internal.Geometry
{
    /// <summary>
    /// Base class for a geometry stream writer.
    /// </summary>
    /// <typeparam name="TGeometryType">Type of geometry written by this writer.</typeparam>
    internal abstract class GeometryBufferWriter<TGeometryType> : IGeometryBufferWriter where TGeometryType: class, IOtgGeometry
    {
        protected abstract OtgGeometryDescriptor CreateGeometryDescriptor(TGeometryType geometry);

        /// <inheritdoc />
        public void WriteGeometry(IOtgGeometry otgGeometry, Stream stream)
        {
            WriteDescriptor(stream, CreateGeometryDescriptor(otgGeometry as TGeometryType) );
        }

        private void WriteDescriptor(Stream stream, OtgGeometryDescriptor geometryDescriptor)
        {
            stream.WriteStruct(new OtgGeometryHeader
            {
                GeometryType = geometryDescriptor.GeometryType,
                NumAttrs = (byte)geometryDescriptor.Attributes.Count,
                NumBuffers = (byte)geometryDescriptor.Buffers.Count,
                OtgHeader = OtgGeometryHeader.ExpectedOtgHeader
            });

            using (var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
            {
                // Offsets are running totals of buffer lengths, and only the first count minus one
                // are written, because the reader fixes buffer 0 at offset 0. Lengths 12, 8 and 6
                // give 12, 20 and 26, so 12 and 20 are written as the starts of buffers 1 and 2.
                var offsets = new List<uint>();
                uint offset = 0;
                foreach (var buffer in geometryDescriptor.Buffers)
                {
                    offset += (uint)buffer.Length;
                    offsets.Add(offset);
                }

                for (var i = 0; i < offsets.Count - 1; i++)
                {
                    writer.Write(offsets[i]);
                }
            }

            for (byte i = 0; i < geometryDescriptor.Attributes.Count; i++)
            {
                // Each attribute names its own buffer; interleaved attributes share one.
                stream.WriteStruct(geometryDescriptor.Attributes[i]);
            }

            // Padding to a four-byte boundary matches the reader, which skips to the same boundary
            // before applying the buffer offsets.
            while (stream.Position % 4 != 0)
                stream.Position += 1;

            foreach (var buffer in geometryDescriptor.Buffers)
            {
                // The triangle writers leave each buffer positioned at its end after filling it,
                // so it has to be rewound before copying.
                buffer.Position = 0;
                buffer.CopyTo(stream);
            }
        }
    }
}
