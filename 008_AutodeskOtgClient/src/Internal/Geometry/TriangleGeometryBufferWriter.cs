/*
 * Turns triangle geometry into a descriptor with one buffer per non-empty attribute list, in the
 * order positions, normals, UVs, colors, indices and edge indices. Each Write method records an
 * attribute whose BufferIndex is the buffer count before its own buffer is added, so a skipped
 * list shifts every later index down by one. Triangle indices are reordered and delta encoded so
 * that every stored value is non-negative, while edge indices are written as they are. The formats
 * chosen match the checks in TriangleGeometryBufferReader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Extensions.Numerics.Vectors;
using Autodesk.Otg.Client.Entities.Model.Geometry;
using Autodesk.Otg.Client.Entities.Stream;

namespace Autodesk.Otg.Client.Internal.Geometry
{
    internal sealed class TriangleGeometryBufferWriter : GeometryBufferWriter<OtgTriangleGeometry>
    {
        /// <summary>
        /// A cyclic shift left that keeps the triangle's winding: 5,2,7 becomes 2,7,5.
        /// </summary>
        private static void Rotate(IList<int> tri)
        {
            var first = tri[0];
            tri[0] = tri[1];
            tri[1] = tri[2];
            tri[2] = first;
        }

        /// <summary>
        /// Applies the delta encoding of triangle indices expected by the geometry decoder.
        /// </summary>
        /// <param name="indexBuffer"> The buffer of 3 index tuples representing each triangle. </param>
        private static void DeltaEncodeIndexBuffer3(IList<int> indexBuffer)
        {
            // Expects a non-empty buffer whose count is a multiple of three; WriteIndices is only
            // called when indices exist. The buffer is rewritten in place.
            var tris = new List<int[]>();

            for (var i = 0; i < indexBuffer.Count; i += 3)
            {
                tris.Add(new[] { indexBuffer[i], indexBuffer[i + 1], indexBuffer[i + 2] });
            }

            foreach (var tri in tris)
            {
                // Rotates until the first index is the smallest of the three, so the two
                // in-triangle deltas cannot be negative. When two values tie for smallest, the
                // loop stops as soon as one of them is in front.
                while (tri[0] > tri[1] || tri[0] > tri[2])
                {
                    Rotate(tri);
                }
            }

            // Sorting by first index keeps each delta between consecutive first indices
            // non-negative, and OrderBy is stable, so ties keep their input order. This changes
            // the order of the triangles but not which triangles exist. For example, triangles
            // 3,5,7 and 2,3,5 become 2,3,5 then 3,5,7, which encode to 2,1,3,1,2,4.
            tris = tris.OrderBy(x => x[0]).ToList();

            var tri0 = tris[0];
            indexBuffer[0] = tri0[0];
            indexBuffer[1] = tri0[1] - tri0[0];
            indexBuffer[2] = tri0[2] - tri0[0];

            var j = 3;
            for (var i = 1; i < tris.Count; i++)
            {
                var tri1 = tris[i];
                indexBuffer[j] = tri1[0] - tris[i-1][0];
                indexBuffer[j+1] = tri1[1] - tri1[0];
                indexBuffer[j+2] = tri1[2] - tri1[0];
                j += 3;
            }
        }

        protected override OtgGeometryDescriptor CreateGeometryDescriptor(OtgTriangleGeometry geometry)
        {
            var geometryDescriptor = new OtgGeometryDescriptor();
            // Call order sets buffer indices: with vertices, normals and indices only, buffers 0,
            // 1 and 2 go to those three.
            if (geometry.Vertices.Any())
            {
                WriteVertices(geometry, geometryDescriptor);
            }

            if (geometry.Normals.Any())
            {
                WriteNormals(geometry, geometryDescriptor);
            }

            if (geometry.UVs.Any())
            {
                WriteUVs(geometry, geometryDescriptor);
            }

            if (geometry.Colors.Any())
            {
                WriteColors(geometry, geometryDescriptor);
            }

            if (geometry.Indexes.Any())
            {
                WriteIndices(geometry, geometryDescriptor);
            }

            if (geometry.EdgeIndexes.Any())
            {
                WriteEdgeIndices(geometry, geometryDescriptor);
            }

            return geometryDescriptor;
        }

        private static void WriteEdgeIndices(OtgTriangleGeometry geometry, OtgGeometryDescriptor descriptor)
        {
            // 32-bit indices once a vertex index no longer fits in 16 bits.
            var wide = geometry.Vertices.Count > ushort.MaxValue + 1;
            // With 65536 vertices the largest index is 65535, which still fits UShort; with 65537
            // vertices UInt is used. A stride and offset of 0 are accepted because the reader
            // keeps index attributes whatever their offset and stride.
            descriptor.Attributes.Add(new OtgAttributeStorage
            {
                BufferIndex = (byte)descriptor.Buffers.Count,
                Name = OtgAttributeName.IndexEdges,
                TypeMarshaled = wide ? OtgAttributeType.UInt : OtgAttributeType.UShort,
                SizeMarshaled = 1,
                ItemOffset = 0,
                ItemStride = 0
            });
            var stream = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the writer is disposed, since the
            // descriptor still holds it for WriteDescriptor to copy.
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
            {
                foreach (var i in geometry.EdgeIndexes)
                {
                    // Edge indices are written without delta encoding, and the reader adds them
                    // back unchanged.
                    if (wide)
                        writer.Write((uint)i);
                    else
                        writer.Write((ushort)i);
                }
            }

            descriptor.Buffers.Add(stream);
        }

        private static void WriteIndices(OtgTriangleGeometry geometry, OtgGeometryDescriptor descriptor)
        {
            // 32-bit indices once a vertex index no longer fits in 16 bits.
            var wide = geometry.Vertices.Count > ushort.MaxValue + 1;
            descriptor.Attributes.Add(new OtgAttributeStorage
            {
                BufferIndex = (byte)descriptor.Buffers.Count,
                Name = OtgAttributeName.Index,
                TypeMarshaled = wide ? OtgAttributeType.UInt : OtgAttributeType.UShort,
                SizeMarshaled = 1,
                ItemOffset = 0,
                ItemStride = 0
            });

            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
            {
                // A copy is encoded so that the geometry's own index list is left untouched.
                var buffer = geometry.Indexes.ToList();

                DeltaEncodeIndexBuffer3(buffer);

                foreach (var index in buffer)
                {
                    if (wide)
                        writer.Write((uint)index);
                    else
                        writer.Write((ushort)index);
                }
            }

            descriptor.Buffers.Add(stream);
        }

        private static void WriteUVs(OtgTriangleGeometry geometry, OtgGeometryDescriptor descriptor)
        {
            // These values are in 4-byte units, so offset 4 and stride 6 mean 16 and 24 bytes. The
            // reader ignores them except that it requires the offset to be below the stride, which
            // these keep; otherwise the attribute would be dropped on read.
            descriptor.Attributes.Add(new OtgAttributeStorage
            {
                BufferIndex = (byte)descriptor.Buffers.Count,
                Name = OtgAttributeName.TextureUv,
                TypeMarshaled = OtgAttributeType.Float,
                SizeMarshaled = 2,
                ItemOffset = 4,
                ItemStride = 6
            });

            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
            {
                foreach (var uv in geometry.UVs)
                {
                    writer.Write(uv.X);
                    writer.Write(uv.Y);
                }
            }

            descriptor.Buffers.Add(stream);
        }

        private static void WriteColors(OtgTriangleGeometry geometry, OtgGeometryDescriptor descriptor)
        {
            descriptor.Attributes.Add(new OtgAttributeStorage
            {
                BufferIndex = (byte)descriptor.Buffers.Count,
                Name = OtgAttributeName.Color,
                TypeMarshaled = OtgAttributeType.Float,
                SizeMarshaled = 3,
                ItemOffset = 0,
                ItemStride = 3
            });

            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
            {
                // Writes each color's float components in the order ToArray yields them; the
                // reader takes them back as one Vector3 of three floats per color.
                foreach (var color in geometry.Colors.SelectMany(x => x.ToArray()))
                {
                    writer.Write(color);
                }
            }

            descriptor.Buffers.Add(stream);
        }

        private static void WriteNormals(OtgTriangleGeometry geometry, OtgGeometryDescriptor descriptor)
        {
            descriptor.Attributes.Add(new OtgAttributeStorage
            {
                BufferIndex = (byte)descriptor.Buffers.Count,
                Name = OtgAttributeName.Normal,
                TypeMarshaled = OtgAttributeType.UShortNorm,
                SizeMarshaled = 2,
                ItemStride = 6,
                ItemOffset = 3
            });

            var stream = new MemoryStream();
            foreach (var normal in geometry.Normals)
            {
                // Each normal is packed through OtgPackedNormal, the same struct the reader
                // unpacks. The attribute declares UShortNorm with two components because that is
                // the only normal format the reader accepts.
                stream.WriteStruct(new OtgPackedNormal
                {
                    Unpacked = normal
                });
            }

            descriptor.Buffers.Add(stream);
        }

        private static void WriteVertices(OtgTriangleGeometry geometry, OtgGeometryDescriptor descriptor)
        {
            descriptor.Attributes.Add(new OtgAttributeStorage
            {
                BufferIndex = (byte)descriptor.Buffers.Count,
                Name = OtgAttributeName.Position,
                TypeMarshaled = OtgAttributeType.Float,
                SizeMarshaled = 3,
                ItemStride = 6,
                ItemOffset = 0
            });

            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
            {
                // Position data is declared as Float with three components per vertex so that it
                // passes the reader's position check.
                foreach (var pos in geometry.Vertices.SelectMany( x => x.ToArray()))
                {
                    writer.Write(pos);
                }
            }

            descriptor.Buffers.Add(stream);
        }
    }
}
