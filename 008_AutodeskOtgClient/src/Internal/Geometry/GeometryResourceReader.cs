using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Otg.Client.Entities.Model.Geometry;
using Autodesk.Otg.Client.Entities.Stream;

namespace Autodesk.Otg.Client.Internal.Geometry
{
    /// <summary>
    ///     Reads geometry from the .otg format used by the Manifold backend.
    /// </summary>
    public sealed class GeometryResourceReader
    {
        /// <summary>
        ///     Maps geometry types to geometry reader factory methods.
        /// </summary>
        private readonly IDictionary<OtgGeometryType, Func<IGeometryBufferReader>> _geometryBufferReaderFactories =
            new Dictionary<OtgGeometryType, Func<IGeometryBufferReader>>
            {
                { OtgGeometryType.Triangles, () => new TriangleGeometryBufferReader() }
            };

        private static readonly Lazy<GeometryResourceReader> RESOURCE_READER =
            new Lazy<GeometryResourceReader>(() => new GeometryResourceReader());

        /// <summary>
        ///    Ensures we only ever have one of these reader, so that reader implementations can
        ///    register new geometry types.
        /// </summary>
        public static GeometryResourceReader Instance => RESOURCE_READER.Value;

        /// <summary>
        ///     Reads the OTG geometry header.
        /// </summary>
        /// <param name="stream">Stream to read from.</param>
        internal OtgGeometryHeader ReadGeometryHeader(Stream stream)
        {
            var header = stream.ReadStruct<OtgGeometryHeader>();
            if (!header.IsValid)
            {
                var expected = string.Join(",",
                    OtgGeometryHeader.ExpectedOtgHeader.Select(x => (byte)x));
                var current = string.Join(",", header.OtgHeader.Select(x => (byte)x));
                throw new InvalidOperationException($"Invalid OTG header, was expecting {expected} but got {current}");
            }

            return header;
        }

        /// <summary>
        ///     The buffer index specifies which buffer geometry attribute data is read from.
        ///
        ///     The offsets of these buffers are specified in the following section of .otg.
        /// </summary>
        internal ReadOnlySpan<uint> ReadBufferOffsets(Stream stream, OtgGeometryHeader header)
        {
            var bufferOffsets = new uint[header.NumBuffers];
            if (bufferOffsets.Length == 0)
            {
                return bufferOffsets;
            }

            bufferOffsets[0] = 0;

            using (var reader = new BinaryReader(stream, System.Text.Encoding.ASCII, leaveOpen: true))
            {
                for (var i = 1; i < header.NumBuffers; i++)
                {
                    bufferOffsets[i] = reader.ReadUInt32();
                }

                return bufferOffsets;
            }
        }

        /// <summary>
        ///     The attribute struct specifies how geometry data is laid out inside of a given geometry buffer.
        /// </summary>
        internal IReadOnlyDictionary<byte, List<OtgAttributeStorage>> ReadAttributes(Stream stream, OtgGeometryHeader header)
        {
            var result = new Dictionary<byte, List<OtgAttributeStorage>>();
            for (var j = 0; j < header.NumAttrs; j++)
            {
                var attribute = stream.ReadUnmanaged<OtgAttributeStorage>();
                if (attribute.BufferIndex >= header.NumBuffers)
                {
                    throw new InvalidOperationException($"Invalid OTG attribute buffer index {attribute.BufferIndex}, geometry has {header.NumBuffers} buffers");
                }

                // Unused slots are skipped; index buffers are never interleaved (stride 0), other
                // attributes must start inside their stride.
                if (attribute.Name != OtgAttributeName.Unused
                    && (attribute.Name == OtgAttributeName.Index
                    || attribute.Name == OtgAttributeName.IndexEdges
                    || attribute.ItemOffsetMarshaled < attribute.ItemStrideMarshaled))
                {
                    if (!result.TryGetValue(attribute.BufferIndex, out var attributes))
                    {
                        attributes = new List<OtgAttributeStorage>();
                        result[attribute.BufferIndex] = attributes;
                    }

                    attributes.Add(attribute);
                }
            }

            return result;
        }

        private ReadOnlySpan<MemoryStream> ReadBuffers(Stream stream, ReadOnlySpan<uint> bufferOffsets)
        {
            var buffers = new MemoryStream[bufferOffsets.Length];

            //Ensure 4 byte alignment of buffer start
            while (stream.Position % 4 != 0)
                stream.Position += 1;

            var baseOffset = (int)stream.Position;
            for (var i = 0; i < bufferOffsets.Length; i++)
            {
                var startOffset = baseOffset + bufferOffsets[i];
                var endOffset =
                    i < bufferOffsets.Length - 1 ? baseOffset + bufferOffsets[i + 1] : stream.Length;
                var length = endOffset - startOffset;
                if (length < 0 || endOffset > stream.Length)
                {
                    throw new InvalidOperationException($"Invalid OTG buffer offsets for buffer {i}");
                }

                buffers[i] = stream.ReadMemoryStream(length);
            }

            return buffers;
        }

        /// <summary>
        ///     Reads the geometry stream in the optimized triangle geometry stream format (v3).
        /// </summary>
        /// <param name="stream">Stream to read from.</param>
        /// <returns>Geometry read from stream.</returns>
        public IOtgGeometry Read(Stream stream)
        {
            //Read geometry header; verify geometry header is as expected
            var geometryHeader = ReadGeometryHeader(stream);

            var bufferOffsets = ReadBufferOffsets(stream, geometryHeader);

            var attributes = ReadAttributes(stream, geometryHeader);

            var buffers = ReadBuffers(stream, bufferOffsets);

            var geometry = ReadGeometry(geometryHeader, attributes, buffers);

            foreach (var buffer in buffers)
            {
                buffer.Dispose();
            }

            return geometry;
        }

        private IOtgGeometry ReadGeometry(OtgGeometryHeader geometryHeader, IReadOnlyDictionary<byte, List<OtgAttributeStorage>> attributes, ReadOnlySpan<MemoryStream> buffers)
        {
            if (_geometryBufferReaderFactories.TryGetValue(geometryHeader.GeometryType, out var geometryBufferReaderFactory))
            {
                return geometryBufferReaderFactory().ReadGeometry(attributes, buffers);
            }

            return new NotImplementedGeometry(geometryHeader.GeometryType);
        }
    }
}
